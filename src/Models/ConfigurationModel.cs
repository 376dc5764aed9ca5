/*
 * View models for the plugin's configuration page. ConfigurationModel carries each Billdesk
 * setting next to a matching _OverrideForStore flag, which pairs with
 * ActiveStoreScopeConfiguration for per-store editing. OnboardingModel holds the same settings
 * without flags or validation and is nested in ConfigurationModel.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Nop.Plugin.Payments.Billdesk.Models;

public record ConfigurationModel : BaseNopModel
{
    #region Properties

    /// <summary>
    /// Store whose settings the page edits; the _OverrideForStore flags matter only when a single
    /// store is selected rather than the shared scope.
    /// </summary>
    public int ActiveStoreScopeConfiguration { get; set; }

    /// <summary>
    /// The display attribute takes the field label from this localization resource key rather than
    /// from the property name.
    /// </summary>
    [NopResourceDisplayName("Plugins.Payments.Billdesk.Fields.MerchantId")]
    public string MerchantId { get; set; }
    /// <summary>
    /// Each _OverrideForStore flag marks whether the property before it keeps a store-specific
    /// value instead of the shared one.
    /// </summary>
    public bool MerchantId_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Payments.Billdesk.Fields.MerchantKey")]
    public string MerchantKey { get; set; }
    public bool MerchantKey_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Payments.Billdesk.Fields.ClientId")]
    public string ClientId { get; set; }
    public bool ClientId_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Payments.Billdesk.Fields.Itemcode")]
    public string Itemcode { get; set; }
    public bool Itemcode_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Payments.Billdesk.Fields.MerchantLogo")]
    public string MerchantLogo { get; set; }
    public bool MerchantLogo_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Payments.Billdesk.Fields.PaymentCategory")]
    public string PaymentCategory { get; set; }
    public bool PaymentCategory_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Payments.Billdesk.Fields.Environment")]
    public string Environment { get; set; }
    public bool Environment_OverrideForStore { get; set; }

    /// <summary>
    /// Range validation rejects values outside 0 to 10; for example, 11 makes the model state
    /// invalid.
    /// </summary>
    [NopResourceDisplayName("Plugins.Payments.Billdesk.Fields.Retrycount")]
    [Range(0, 10)]
    public int Retrycount { get; set; }
    public bool Retrycount_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Payments.Billdesk.Fields.ChildWindow")]
    public bool ChildWindow { get; set; }
    public bool ChildWindow_OverrideForStore { get; set; }

    /// <summary>
    /// Unlike the other fields, the resource key here is not under the Fields prefix.
    /// </summary>
    [NopResourceDisplayName("Plugins.Payments.Billdesk.TestPgConnectivity")]
    public string pg_connectivity { get; set; }
    public bool pg_connectivity_OverrideForStore { get; set; }

    /// <summary>
    /// Carries the onboarding copy of the settings alongside the editable ones.
    /// </summary>
    public OnboardingModel OnboardingModel { get; set; }
    #endregion
}

/// <summary>
/// Mirrors the ConfigurationModel settings as plain values, with no display names or per-store
/// flags.
/// </summary>
public record OnboardingModel : BaseNopModel
{
    #region Properties

    public string MerchantId { get; set; }

    public string MerchantKey { get; set; }

    public string ClientId { get; set; }

    public string Itemcode { get; set; }

    public string MerchantLogo { get; set; }

    public string PaymentCategory { get; set; }

    public string Environment { get; set; }

    /// <summary>
    /// No Range attribute here, so values outside 0 to 10 pass model validation.
    /// </summary>
    public int Retrycount { get; set; }

    public bool ChildWindow { get; set; }

    #endregion
}
