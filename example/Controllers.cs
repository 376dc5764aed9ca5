// The example host's own pages, plain HTML: only what nopCommerce does around a payment plugin.
using System.Net;
using System.Text.Json;
using FluentMigrator.Runner;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Plugin.Payments.Billdesk;
using Nop.Services.Configuration;
using Nop.Services.Orders;
using Nop.Services.Payments;

namespace Example;

public abstract class HostController : Controller
{
    /// <summary>
    /// Base of the host's pages: Page wraps a body in one HTML shell with the same three navigation
    /// links, and Encode HTML-encodes a value's ToString, so a null value shows as an empty string
    /// once interpolated.
    /// </summary>
    protected static string Encode(object value) => WebUtility.HtmlEncode(value?.ToString());

    /// <summary>
    /// The title is encoded in both places it appears, but body goes in as it is, so each caller
    /// must encode any stored or user text it puts there, as the order notes and plugin fields
    /// below do.
    /// </summary>
    protected ContentResult Page(string title, string body) => Content(
        $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{Encode(title)}</title></head><body>" +
        $"<p><a href=\"/\">Home</a> | <a href=\"/Checkout\">Checkout</a> | <a href=\"/Admin\">Admin</a></p><h1>{Encode(title)}</h1>{body}</body></html>",
        "text/html");
}

public class HomeController : HostController
{
    public IActionResult Index() => Page("Store", "<p>The cart holds two lines; go to the checkout to pay for them.</p>");
}

public class CheckoutController : HostController
{
    private readonly BilldeskPaymentProcessor _paymentMethod;
    private readonly IOrderService _orderService;
    private readonly IOrderTotalCalculationService _orderTotalCalculationService;
    private readonly IShoppingCartService _shoppingCartService;
    private readonly IWorkContext _workContext;

    public CheckoutController(BilldeskPaymentProcessor paymentMethod, IOrderService orderService,
        IOrderTotalCalculationService orderTotalCalculationService, IShoppingCartService shoppingCartService, IWorkContext workContext)
    {
        _paymentMethod = paymentMethod;
        _orderService = orderService;
        _orderTotalCalculationService = orderTotalCalculationService;
        _shoppingCartService = shoppingCartService;
        _workContext = workContext;
    }

    /// <summary>
    /// Reads the current customer's cart in store 1 and adds the payment method's handling fee to
    /// the calculated total. A null cart total counts as 0, so such a cart is charged the fee
    /// alone.
    /// </summary>
    private async Task<(IList<ShoppingCartItem> cart, decimal total)> GetCartAsync()
    {
        var cart = await _shoppingCartService.GetShoppingCartAsync(await _workContext.GetCurrentCustomerAsync(), ShoppingCartType.ShoppingCart, 1);
        var (cartTotal, _, _, _, _, _) = await _orderTotalCalculationService.GetShoppingCartTotalAsync(cart);
        return (cart, cartTotal.GetValueOrDefault() + await _paymentMethod.GetAdditionalHandlingFeeAsync(cart));
    }

    /// <summary>
    /// A null order gives false without asking the plugin: null?.PaymentStatus is null, so
    /// &amp;&amp; stops there. Otherwise the order must still be pending and the plugin must allow
    /// posting the payment again.
    /// </summary>
    private async Task<bool> CanPayNowAsync(Order order) =>
        order?.PaymentStatus == PaymentStatus.Pending && await _paymentMethod.CanRePostProcessPaymentAsync(order);

    public async Task<IActionResult> Index()
    {
        var (cart, total) = await GetCartAsync();
        // The radio button carries no value and Confirm reads no form field, because the only
        // method on offer is this plugin. The page shows no form at all when the plugin asks to be
        // hidden.
        var method = await _paymentMethod.HidePaymentMethodAsync(cart)
            ? "<p>No payment method is available.</p>"
            : $"<form method=\"post\" action=\"/Checkout/Confirm\"><p><label><input type=\"radio\" name=\"paymentmethod\" checked> " +
              $"{Encode(await _paymentMethod.GetPaymentMethodDescriptionAsync())}</label></p><button>Confirm</button></form>";
        return Page("Checkout", $"<p>Order total: {total:0.00}</p>{method}");
    }

    [HttpPost]
    public async Task<IActionResult> Confirm()
    {
        // The cart and total are worked out again rather than taken from the page, and the hidden
        // check is repeated. A post made while the method is hidden only goes back to the
        // checkout.
        var (cart, total) = await GetCartAsync();
        if (await _paymentMethod.HidePaymentMethodAsync(cart))
            return RedirectToAction("Index");

        var order = new Order { OrderGuid = Guid.NewGuid(), OrderTotal = total, PaymentStatus = PaymentStatus.Pending };
        // The order is inserted before anything else so that it has an Id, from which its custom
        // number is set: id 3 gives number "3".
        await _orderService.InsertOrderAsync(order);
        order.CustomOrderNumber = order.Id.ToString();
        // The status that ProcessPaymentAsync reports replaces the initial Pending before the
        // order is saved again. The request carries no order data.
        order.PaymentStatus = (await _paymentMethod.ProcessPaymentAsync(new ProcessPaymentRequest())).NewPaymentStatus;
        await _orderService.UpdateOrderAsync(order);

        // EmptyResult adds nothing to the response, so the browser gets only what
        // PostProcessPaymentAsync itself wrote.
        await _paymentMethod.PostProcessPaymentAsync(new PostProcessPaymentRequest { Order = order });
        return new EmptyResult();
    }

    public async Task<IActionResult> Completed(int orderId)
    {
        var order = await _orderService.GetOrderByIdAsync(orderId);
        if (order == null)
            return NotFound();

        // Notes are HTML-encoded because their text can carry exception messages written by
        // Refund.
        var notes = (await _orderService.GetOrderNotesByOrderIdAsync(order.Id)).Select(note => $"<li>{Encode(note.Note)}</li>");
        // The Pay now form shows only while CanPayNowAsync holds, and PayNow checks it again when
        // the form is posted.
        var payNow = await CanPayNowAsync(order)
            ? $"<form method=\"post\" action=\"/Checkout/PayNow?orderId={order.Id}\"><button>Pay now</button></form>"
            : "";
        return Page($"Order {order.CustomOrderNumber}",
            $"<p>Total: {order.OrderTotal:0.00}</p><p>Payment status: {order.PaymentStatus}</p><ul>{string.Concat(notes)}</ul>{payNow}");
    }

    [HttpPost]
    public async Task<IActionResult> PayNow(int orderId)
    {
        var order = await _orderService.GetOrderByIdAsync(orderId);
        // This is checked again because the form can be posted for any id. A missing order, or one
        // that is no longer payable, goes back to its Completed page, which answers 404 for a
        // missing id.
        if (!await CanPayNowAsync(order))
            return RedirectToAction("Completed", new { orderId });

        await _paymentMethod.PostProcessPaymentAsync(new PostProcessPaymentRequest { Order = order });
        return new EmptyResult();
    }
}

public class AdminController : HostController
{
    private readonly BilldeskPaymentProcessor _paymentMethod;
    private readonly IOrderService _orderService;

    public AdminController(BilldeskPaymentProcessor paymentMethod, IOrderService orderService)
    {
        _paymentMethod = paymentMethod;
        _orderService = orderService;
    }

    /// <summary>
    /// Installs the plugin as nopCommerce does: its migrations, then its InstallAsync; then points its UAT
    /// address at the BillDesk stand-in
    /// </summary>
    public static async Task InstallPluginAsync(IServiceProvider services)
    {
        // MigrateUp comes first so that the plugin's tables exist before its InstallAsync runs.
        services.GetRequiredService<IMigrationRunner>().MigrateUp();
        await services.GetRequiredService<BilldeskPaymentProcessor>().InstallAsync();

        var settingService = services.GetRequiredService<ISettingService>();
        var settings = await settingService.LoadSettingAsync<BilldeskPaymentSettings>();
        // If the Billdesk:UatUrl configuration key is missing, UatUrl is saved as null.
        settings.UatUrl = services.GetRequiredService<IConfiguration>()["Billdesk:UatUrl"];
        await settingService.SaveSettingAsync(settings);
    }

    public async Task<IActionResult> Index()
    {
        // plugin.json is read from the build output on every request, so a missing or malformed
        // file makes this page throw. The listing offers Refund only for orders in Paid status.
        var plugin = JsonDocument.Parse(System.IO.File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Plugins", "Payments.Billdesk", "plugin.json"))).RootElement;
        var orders = (await _orderService.SearchOrdersAsync()).Select(order =>
            $"<tr><td>{Encode(order.CustomOrderNumber)}</td><td>{order.OrderTotal:0.00}</td><td>{order.PaymentStatus}</td><td>" +
            (order.PaymentStatus == PaymentStatus.Paid ? $"<form method=\"post\" action=\"/Admin/Refund?orderId={order.Id}\"><button>Refund</button></form>" : "") +
            $" <a href=\"/Checkout/Completed?orderId={order.Id}\">notes</a></td></tr>");
        return Page("Admin",
            $"<h2>{Encode(plugin.GetProperty("FriendlyName"))} {Encode(plugin.GetProperty("Version"))}</h2>" +
            $"<p><a href=\"{Encode(_paymentMethod.GetConfigurationPageUrl())}\">Configure</a></p>" +
            "<form method=\"post\" action=\"/Admin/Install\"><button>Install</button></form>" +
            "<form method=\"post\" action=\"/Admin/Uninstall\"><button>Uninstall</button></form>" +
            $"<h2>Orders</h2><table><tr><th>Order</th><th>Total</th><th>Payment status</th><th></th></tr>{string.Concat(orders)}</table>");
    }

    [HttpPost]
    public async Task<IActionResult> Install()
    {
        // Runs with this request's services. Because InstallPluginAsync is static, it can equally
        // take a service provider from outside any request.
        await InstallPluginAsync(HttpContext.RequestServices);
        return RedirectToAction("Index");
    }

    [HttpPost]
    public async Task<IActionResult> Uninstall()
    {
        // Only the plugin's UninstallAsync runs: no migration is run down here, and the orders
        // stay.
        await _paymentMethod.UninstallAsync();
        return RedirectToAction("Index");
    }

    /// <summary>
    /// Refunds a paid order's whole total, as nopCommerce's admin refund does: the payment method's errors leave it paid
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> Refund(int orderId)
    {
        var order = await _orderService.GetOrderByIdAsync(orderId);
        // A missing order, or one not in Paid status, goes back to the list with no note.
        if (order?.PaymentStatus != PaymentStatus.Paid)
            return RedirectToAction("Index");

        string note;
        try
        {
            // The whole order total is asked for, so a partial refund never starts from here.
            var result = await _paymentMethod.RefundAsync(new RefundPaymentRequest { Order = order, AmountToRefund = order.OrderTotal });
            // Reported errors are thrown so that they reach the same catch as exceptions, which
            // leaves the order's status as it was.
            if (result.Errors.Any())
                throw new NopException(string.Join("; ", result.Errors));
            order.PaymentStatus = result.NewPaymentStatus;
            await _orderService.UpdateOrderAsync(order);
            note = $"Refund of {order.OrderTotal:0.00}: payment status {result.NewPaymentStatus}";
        }
        catch (Exception exception)
        {
            note = $"Unable to refund order: {exception.Message}";
        }

        // A note is written on both paths, for example "Refund of 100.00: payment status Refunded"
        // or "Unable to refund order: " followed by the errors joined with semicolons.
        await _orderService.InsertOrderNoteAsync(new OrderNote { OrderId = order.Id, Note = note, CreatedOnUtc = DateTime.UtcNow });
        return RedirectToAction("Index");
    }
}
