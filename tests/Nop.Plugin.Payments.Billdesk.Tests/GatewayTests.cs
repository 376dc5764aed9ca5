/*
 * Runs the plugin's gateway calls end to end against a freshly started host and the gateway it
 * serves on a loopback port. The tests create gateway orders from the admin connectivity test, the
 * cart and the child-window page, then post the gateway's answers back and refund. Most tests
 * first save the merchant credentials with ConfigureAsync and place order 1 through
 * /Checkout/Confirm, because payment and refund both look up that order and its tracker record.
 * Cultures whose decimal separator is a comma, fi-FI and de-DE, check that amounts like 1347.41
 * and the order date stay invariant.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Nop.Core.Domain.Payments;
using Nop.Plugin.Payments.Billdesk.Domain;
using Nop.Plugin.Payments.Billdesk.Services;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Orders;
using Nop.Services.Security;
using Xunit;

namespace Nop.Plugin.Payments.Billdesk.Tests;

public class GatewayTests
{
    //the order_date the gateway takes: invariant digits and separators, whatever the store's culture
    private const string OrderDate = @"^\d{4}-\d\d-\d\dT\d\d:\d\d:\d\dZ$";

    /// <summary>
    /// No settings are saved first, because the credentials travel in the query string. The amount
    /// comes back as "100.00" with a dot, although fi-FI would write "100,00".
    /// </summary>
    [Fact]
    public async Task TheConnectivityTestAnswersTheGatewaysOrderForTheTypedCredentialsAndFailsWithAWrongKey()
    {
        using var host = new Host();
        host.UseCulture("fi-FI");
        const string test = "/Admin/Billdesk/TestCreateOrder?MerchantId=BDUATMERC&ClientId=bduatclient&Itemcode=DIRECT&Environment=UAT&MerchantKey=";

        var order = JsonNode.Parse(await host.Browser.GetFromJsonAsync<string>(test + "uat-merchant-secret-key"));
        Assert.Equal(("order", "ACTIVE", "BDUATMERC", "100.00", "356"),
            (order["objectid"].ToString(), order["status"].ToString(), order["mercid"].ToString(), order["amount"].ToString(), order["currency"].ToString()));
        Assert.Matches(OrderDate, order["order_date"].ToString());

        // Only the key differs from the request above, and that alone turns the answer into a 500.
        Assert.Equal(HttpStatusCode.InternalServerError, (await host.Browser.GetAsync(test + "wrong-key")).StatusCode);

        // This builds a second host with the permission service replaced by NoPermission. Being
        // registered last, it is the one resolved, so the admin action answers 403 even with the
        // right key.
        using var visitor = host.WithWebHostBuilder(builder => builder.ConfigureTestServices(services => services.AddSingleton<IPermissionService, NoPermission>()));
        Assert.Equal(HttpStatusCode.Forbidden, (await visitor.CreateClient().GetAsync(test + "uat-merchant-secret-key")).StatusCode);
    }

    private class NoPermission : IPermissionService
    {
        public Task<bool> AuthorizeAsync(string permission) => Task.FromResult(false);
    }

    /// <summary>
    /// Under fi-FI the cart total still arrives as "1347.41". With the child window off, the return
    /// address is the same-window handler. The second link's authorization header holds the token
    /// that PayAtGatewayAsync later posts to the gateway's pay page.
    /// </summary>
    [Fact]
    public async Task CreateOrderMakesAGatewayOrderForTheCartTotal()
    {
        using var host = new Host();
        host.UseCulture("fi-FI");
        await host.ConfigureAsync();

        var response = await host.PostAsync("/Plugins/Billdesk/CreateOrder");

        var order = JsonNode.Parse(await response.Content.ReadFromJsonAsync<string>());
        Assert.Equal(("1347.41", "http://localhost/Plugins/Billdesk/ProcessPaymentWithoutChildWindow"), (order["amount"].ToString(), order["ru"].ToString()));
        Assert.StartsWith("OToken ", order["links"][1]["headers"]["authorization"].ToString());
        Assert.Matches(OrderDate, order["order_date"].ToString());
    }

    /// <summary>
    /// The placed order's GUID, total and id go in the query. The gateway order echoes the GUID and
    /// id back as additional_info1 and additional_info2, and it returns to BilldeskAutoClose.
    /// </summary>
    [Fact]
    public async Task CreateOrderChildwindowCarriesThePlacedOrdersGuidAndId()
    {
        using var host = new Host();
        host.UseCulture("fi-FI");
        await host.ConfigureAsync(childWindow: true);
        await host.PostAsync("/Checkout/Confirm");
        var placed = await host.Get<IOrderService>().GetOrderByIdAsync(1);

        var order = JsonNode.Parse(await host.Browser.GetFromJsonAsync<string>(
            $"/Plugins/Billdesk/CreateOrderChildwindow?orderid={placed.OrderGuid}&total=1347.41&noporderid=1"));

        Assert.Equal((placed.OrderGuid.ToString(), "1", "1347.41", "http://localhost/Plugins/Billdesk/BilldeskAutoClose"),
            (order["additional_info"]["additional_info1"].ToString(), order["additional_info"]["additional_info2"].ToString(),
             order["amount"].ToString(), order["ru"].ToString()));
        Assert.Matches(OrderDate, order["order_date"].ToString());
    }

    [Fact]
    public async Task APaidAnswerInTheSameWindowMarksTheOrderPaidAndARefundKeepsItsRefundId()
    {
        using var host = new Host();
        host.UseCulture("de-DE");
        await host.ConfigureAsync();
        await host.PostAsync("/Checkout/Confirm");
        // Auth status 0300 is the one these tests treat as paid. With the child window off, the
        // answer's target is ProcessPaymentWithoutChildWindow, which redirects to the completed
        // page.
        var (returnUrl, transactionResponse) = await host.PayAtGatewayAsync("0300");

        var response = await host.PostAsync(returnUrl, ("transaction_response", transactionResponse));

        Assert.Equal(("/Plugins/Billdesk/ProcessPaymentWithoutChildWindow", "/checkout/completed/1"), (returnUrl, response.Headers.Location.ToString()));
        var order = await host.Get<IOrderService>().GetOrderByIdAsync(1);
        Assert.Equal(PaymentStatus.Paid, order.PaymentStatus);
        Assert.Contains("Payment Success", (await host.Get<IOrderService>().GetOrderNotesByOrderIdAsync(1)).Select(note => note.Note));
        // The tracker record keeps the gateway's amount and a transaction id equal to the order's
        // AuthorizationTransactionId. Its refund id stays empty until a refund is made.
        var record = await host.Get<IBilldeskDataTrackerService>().GetByOrderId(1);
        Assert.Equal(("1347.41", order.AuthorizationTransactionId, ""), (record.amount, record.transactionid, record.refund_transactionid));

        await host.PostAsync("/Admin/Refund?orderId=1");

        Assert.Equal(PaymentStatus.Refunded, order.PaymentStatus);
        Assert.StartsWith("RF", (await host.Get<IBilldeskDataTrackerService>().GetByOrderId(1)).refund_transactionid);
    }

    /// <summary>
    /// Order 1 is tried twice, first with 0399 and then with 0300, and each try goes through a new
    /// gateway order. The refund must go to the paid try's transaction, which both the record and
    /// AuthorizationTransactionId hold afterwards.
    /// </summary>
    [Fact]
    public async Task ARefundAfterAFailedTryAndPayNowRefundsThePaidTransaction()
    {
        using var host = new Host();
        await host.ConfigureAsync();
        await host.PostAsync("/Checkout/Confirm");
        foreach (var authStatus in new[] { "0399", "0300" })
        {
            var (returnUrl, transactionResponse) = await host.PayAtGatewayAsync(authStatus);
            await host.PostAsync(returnUrl, ("transaction_response", transactionResponse));
        }
        var order = await host.Get<IOrderService>().GetOrderByIdAsync(1);

        await host.PostAsync("/Admin/Refund?orderId=1");

        Assert.Equal(PaymentStatus.Refunded, order.PaymentStatus);
        var record = await host.Get<IBilldeskDataTrackerService>().GetByOrderId(1);
        Assert.Equal(order.AuthorizationTransactionId, record.transactionid);
        Assert.StartsWith("RF", record.refund_transactionid);
    }

    [Fact]
    public async Task RefundsTheGatewayRefusesOrDoesNotKnowLeaveTheOrderPaid()
    {
        using var host = new Host();
        await host.ConfigureAsync();
        await host.PostAsync("/Checkout/Confirm");
        await host.PostAsync("/Checkout/Confirm");
        var orders = host.Get<IOrderService>();
        //order 1: paid at the gateway with 0399, then marked as paid by hand; order 2: a transaction the gateway never had
        var (returnUrl, transactionResponse) = await host.PayAtGatewayAsync("0399");
        await host.PostAsync(returnUrl, ("transaction_response", transactionResponse));
        // Order 2 gets a transaction id the gateway never issued. Order 1's record is the one its
        // failed answer left, so both orders have a refund id for the assertions below to read.
        await host.Get<IBilldeskDataTrackerService>().InsertBilldeskData(new StoreBilldeskTransationData
        {
            noporderid = 2, orderid = "ORD0", transactionid = "TX0", currency = "356", amount = "1347.41",
            transaction_date = "2026-12-11T10:00:00+05:30", refund_transactionid = ""
        });
        foreach (var orderId in new[] { 1, 2 })
        {
            var order = await orders.GetOrderByIdAsync(orderId);
            // Marking the order paid by hand sets the status that the refused refund must leave as
            // it is.
            await host.Get<IOrderProcessingService>().MarkOrderAsPaidAsync(order);

            await host.PostAsync($"/Admin/Refund?orderId={orderId}");

            // A refund the gateway refuses or cannot match changes neither the status nor the
            // stored refund id. It adds a note beginning "Unable to refund order".
            Assert.Equal(PaymentStatus.Paid, order.PaymentStatus);
            Assert.Equal("", (await host.Get<IBilldeskDataTrackerService>().GetByOrderId(orderId)).refund_transactionid);
            Assert.StartsWith("Unable to refund order", (await orders.GetOrderNotesByOrderIdAsync(orderId)).Last().Note);
        }
    }
}
