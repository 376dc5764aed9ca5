using Microsoft.AspNetCore.Http;
using Nop.Web.Framework.Models;

namespace Nop.Plugin.Payments.Billdesk.Models;

/// <summary>
/// Represents a Billdesk model
/// </summary>
public record BilldeskModel : BaseNopModel
{
    #region Properties

    /// <summary>
    /// Holds the raw posted form, whose fields are read by key rather than bound.
    /// </summary>
    public IFormCollection Form { get; set; }
    #endregion
}
