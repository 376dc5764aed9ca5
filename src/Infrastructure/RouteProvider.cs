/*
 * Registers the plugin's URL routes. These are the admin configuration and test routes, plus the
 * storefront routes the payment flow uses for order creation, payment processing, the gateway
 * response and the auto-closing return page. Each route maps a fixed path to a controller and
 * action by name, so renaming either one changes which code the path reaches.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Nop.Web.Framework.Mvc.Routing;

namespace Nop.Plugin.Payments.Billdesk.Infrastructure
{
    public class RouteProvider : IRouteProvider
    {
        public void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder)
        {
            // The route name comes from BilldeskConstant rather than a literal, unlike the routes
            // below.
            endpointRouteBuilder.MapControllerRoute(BilldeskConstant.ConfigurationRouteName,
                 "Admin/Billdesk/Configure",
                 new { controller = "Billdesk", action = "Configure" });

            endpointRouteBuilder.MapControllerRoute("Plugin.Payments.Billdesk.CreateOrder",
                 "Plugins/Billdesk/CreateOrder",
                 new { controller = "BilldeskCreateOrder", action = "CreateOrder" });

            endpointRouteBuilder.MapControllerRoute("Plugin.Payments.Billdesk.TestCreateOrder",
                 "Admin/Billdesk/TestCreateOrder",
                 new { controller = "BilldeskTestCreateOrder", action = "TestCreateOrder" });

            endpointRouteBuilder.MapControllerRoute("Plugin.Payments.Billdesk.CreateOrderChildwindow",
                 "Plugins/Billdesk/CreateOrderChildwindow",
                 new { controller = "BilldeskCreateOrder", action = "CreateOrderChildwindow" });

            // This is the path TestCreateOrder appends to the store location and sends as the
            // return URL ru.
            endpointRouteBuilder.MapControllerRoute("Plugin.Payments.Billdesk.BilldeskAutoClose",
                  "Plugins/Billdesk/BilldeskAutoClose",
                  new { controller = "BilldeskAutoClose", action = "Autoclose" });

            endpointRouteBuilder.MapControllerRoute("Plugin.Payments.Billdesk.ProcessPayment",
                 "Plugins/Billdesk/ProcessPayment",
                 new { controller = "BilldeskCreateOrder", action = "ProcessPayment" });

            endpointRouteBuilder.MapControllerRoute("Plugin.Payments.Billdesk.ProcessOrder",
                 "Plugins/Billdesk/ProcessOrder",
                 new { controller = "BilldeskCreateOrder", action = "ProcessOrder" });

            // Path name and action differ here: this URL runs the GetData action.
            endpointRouteBuilder.MapControllerRoute("Plugin.Payments.Billdesk.ProcessPaymentWithoutChildWindow",
                 "Plugins/Billdesk/ProcessPaymentWithoutChildWindow",
                 new { controller = "BilldeskCreateOrder", action = "GetData" });
            
            endpointRouteBuilder.MapControllerRoute("Plugin.Payments.Billdesk.procespaymentresponse",
                 "Plugins/Billdesk/procespaymentresponse",
                 new { controller = "BilldeskCreateOrder", action = "procespaymentresponse" });
        }

        /// <summary>
        /// Priority 0 gives this provider the default position among route providers.
        /// </summary>
        public int Priority => 0;
    }
}
