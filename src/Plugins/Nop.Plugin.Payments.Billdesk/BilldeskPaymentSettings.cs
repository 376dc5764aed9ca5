using System.Diagnostics.CodeAnalysis;
using Nop.Core.Configuration;

namespace Nop.Plugin.Payments.Billdesk;
/// <summary>
/// Stored through ISettings. The four fields checked by ServiceManager.IsConfigured must all be
/// non-empty before the method shows at checkout. The UTF-8 bytes of MerchantKey are the HS256 key
/// for requests and replies. Environment must equal "UAT" exactly to use UatUrl, which needs a
/// trailing slash.
/// </summary>
public class BilldeskPaymentSettings : ISettings
{
    /// <summary>
    /// Gets or sets a value indicating merchant id
    /// </summary>
    public string MerchantId { get; set; }

    /// <summary>
    /// Gets or sets a value indicating merchant key
    /// </summary>
    public string MerchantKey { get; set; }

    /// <summary>
    /// Gets or sets a value indicating client id
    /// </summary>
    public string ClientId { get; set; }

    /// <summary>
    /// Gets or sets a value indicating item code
    /// </summary>
    public string Itemcode { get; set; }

    /// <summary>
    /// Gets or sets a value indicating merchant logo
    /// </summary>
    public string MerchantLogo { get; set; }

    /// <summary>
    /// Gets or sets a value indicating payment category
    /// </summary>
    public string PaymentCategory { get; set; }

    /// <summary>
    /// Gets or sets a value indicating environment
    /// </summary>
    public string Environment { get; set; }

    /// <summary>
    /// Gets or sets a value indicating payment gateway retry count
    /// </summary>
    public int Retrycount { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to child window
    /// </summary>
    public bool ChildWindow { get; set; }

    /// <summary>
    /// Gets or Sets a value indicating PG_Connectivity
    /// </summary>
    public string pg_connectivity { get; set; }    

    /// <summary>
    /// Gets or sets a value indicating the address of the UAT gateway
    /// </summary>
    public string UatUrl { get; set; } = "https://uat1.billdesk.com/";
}
