// Stand-in for nopCommerce's Nop.Web.Framework and Nop.Web: the controller bases, filters, model types and
// routing interface the Billdesk plugin uses.
using System.ComponentModel;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.ModelBinding.Metadata;
using Microsoft.AspNetCore.Routing;
using Nop.Services.Localization;
using Nop.Web.Framework.Controllers;

namespace Nop.Web.Framework
{
    public static class AreaNames
    {
        public const string Admin = "Admin";
    }
}

namespace Nop.Web.Framework.Controllers
{
    public abstract class BaseController : Controller
    {
        protected virtual IActionResult AccessDeniedView() => StatusCode(403);
    }

    public abstract class BasePaymentController : BaseController { }
}

namespace Nop.Web.Controllers
{
    public abstract class BasePublicController : BaseController { }
}

namespace Nop.Web.Factories
{
    public interface ICheckoutModelFactory { }
}

namespace Nop.Web.Framework.Mvc.Filters
{
    /// <summary>
    /// Marks an action for the admin area. Sign-in is not rebuilt in this stand-in, so it lets every request through.
    /// </summary>
    public class AuthorizeAdminAttribute : Attribute
    {
        public AuthorizeAdminAttribute(bool ignore = false) { }
    }

    /// <summary>
    /// Selects the action only for a posted form holding one of the named submit buttons
    /// </summary>
    public class FormValueRequiredAttribute : ActionMethodSelectorAttribute
    {
        private readonly string[] _submitButtonNames;

        public FormValueRequiredAttribute(params string[] submitButtonNames)
        {
            _submitButtonNames = submitButtonNames;
        }

        public override bool IsValidForRequest(RouteContext routeContext, ActionDescriptor action)
        {
            var request = routeContext.HttpContext.Request;
            return HttpMethods.IsPost(request.Method) && request.HasFormContentType
                && _submitButtonNames.Any(name => request.Form.ContainsKey(name));
        }
    }
}

namespace Nop.Web.Framework.Models
{
    public record BaseNopModel { }
}

namespace Nop.Web.Framework.Mvc.ModelBinding
{
    public class NopResourceDisplayNameAttribute : DisplayNameAttribute
    {
        public NopResourceDisplayNameAttribute(string resourceKey) : base(resourceKey)
        {
            ResourceKey = resourceKey;
        }

        public string ResourceKey { get; }
    }

    /// <summary>
    /// Gives a model property marked with NopResourceDisplayName the locale string of its resource key
    /// </summary>
    public class NopMetadataProvider : IDisplayMetadataProvider
    {
        private readonly ILocalizationService _localizationService;

        public NopMetadataProvider(ILocalizationService localizationService)
        {
            _localizationService = localizationService;
        }

        public void CreateDisplayMetadata(DisplayMetadataProviderContext context)
        {
            if (context.Attributes.OfType<NopResourceDisplayNameAttribute>().FirstOrDefault() is { } attribute)
                context.DisplayMetadata.DisplayName = () => _localizationService.GetResourceAsync(attribute.ResourceKey).Result;
        }
    }
}

namespace Nop.Web.Framework.Mvc.Routing
{
    public interface IRouteProvider
    {
        void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder);
        int Priority { get; }
    }
}
