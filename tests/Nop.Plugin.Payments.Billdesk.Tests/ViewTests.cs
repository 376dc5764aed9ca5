/*
 * Covers the plugin's pages and the handlers for the gateway's answers. That means the configure
 * page and its save rules, the values handed to the payment page's script, and how answers change
 * the order, its notes and the tracker record. The answers covered are paid, failed, pending,
 * wrong-amount and missing. PayAtGatewayAsync pays a gateway order for a placed order and returns
 * the return address and the transaction_response. Each test then posts that answer there or sends
 * it in the query to procespaymentresponse.
 */
using System.Net;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Nop.Core;
using Nop.Core.Domain.Payments;
using Nop.Plugin.Payments.Billdesk.Services;
using Nop.Services.Configuration;
using Nop.Services.Orders;
using Xunit;

namespace Nop.Plugin.Payments.Billdesk.Tests;

public class ViewTests
{
    [Fact]
    public async Task TheConfigurePageShowsTheSavedValuesUnderTheInstalledLabels()
    {
        using var host = new Host();
        await host.ConfigureAsync();

        var page = await host.Browser.GetStringAsync("/Admin/Billdesk/Configure");

        // The label text is the installed locale string, and the input shows the MerchantId that
        // ConfigureAsync saved.
        Assert.Contains("<label for=\"MerchantId\">Merchant Id: </label> <input type=\"text\" id=\"MerchantId\" name=\"MerchantId\" value=\"BDUATMERC\" />", page);
        Assert.Contains("<option value=\"UAT\" selected=\"selected\">UAT</option>", page);
        Assert.Contains("TEST PG CONNECTIVITY: ", page);
    }

    [Fact]
    public async Task SaveStoresTheSettingsWithinTheirRules()
    {
        using var host = new Host();
        var response = await host.ConfigureAsync(("MerchantId", "BDUATMERC"), ("MerchantKey", "key"), ("ClientId", "client"), ("Itemcode", "DIRECT"),
            ("MerchantLogo", "https://example.org/logo.png"), ("PaymentCategory", "card,upi"), ("Environment", "UAT"), ("Retrycount", "3"),
            ("ChildWindow", "true"), ("pg_connectivity", "Success"));

        // A save that is accepted redirects back to the configure page, and the redirect carries
        // every optional field along, including Retrycount 3 and ChildWindow true.
        Assert.Equal("/Admin/Billdesk/Configure", response.Headers.Location.ToString());
        var settings = await host.Get<ISettingService>().LoadSettingAsync<BilldeskPaymentSettings>();
        Assert.Equal(("https://example.org/logo.png", "card,upi", 3, true, "Success"),
            (settings.MerchantLogo, settings.PaymentCategory, settings.Retrycount, settings.ChildWindow, settings.pg_connectivity));

        // The second save posts Retrycount 11 with no key, client or item code. It is answered 200
        // instead of the redirect and leaves the stored MerchantId as it was.
        Assert.Equal(HttpStatusCode.OK, (await host.ConfigureAsync(("MerchantId", "other"), ("Retrycount", "11"))).StatusCode);
        Assert.Equal("BDUATMERC", (await host.Get<ISettingService>().LoadSettingAsync<BilldeskPaymentSettings>()).MerchantId);
    }

    [Fact]
    public async Task ThePaymentPageCarriesTheOrdersValuesButNotTheKey()
    {
        using var host = new Host();
        await host.ConfigureAsync();
        var placed = await host.PostAsync("/Checkout/Confirm");
        var order = await host.Get<IOrderService>().GetOrderByIdAsync(1);

        // This is the page Confirm redirects to. Its script must get the order's GUID, total and
        // id and load the SDK from the UAT address, and the merchant key must appear nowhere in
        // it.
        var page = await host.Browser.GetStringAsync(placed.Headers.Location);

        Assert.Contains($"orderid: \"{order.OrderGuid}\"", page);
        Assert.Contains("total: \"1347.41\"", page);
        Assert.Contains("noporderid: 1", page);
        Assert.Contains($"import(\"{host.Get<BilldeskPaymentSettings>().UatUrl}merchant-uat/sdk/dist/billdesksdk/billdesksdk.esm.js\")", page);
        Assert.DoesNotContain("uat-merchant-secret-key", page);
    }

    [Fact]
    public async Task APaidAnswerFromTheChildWindowMarksTheOrderPaid()
    {
        using var host = new Host();
        host.UseCulture("de-DE");
        await host.ConfigureAsync(childWindow: true);
        await host.PostAsync("/Checkout/Confirm");
        var (returnUrl, transactionResponse) = await host.PayAtGatewayAsync("0300");

        // With the child window on, posting the answer to the return address gets a page that
        // closes the window.
        var closing = await host.PostAsync(returnUrl, ("transaction_response", transactionResponse));
        // The same transaction_response sent to procespaymentresponse marks the order paid and
        // redirects to its completed page, which is compared in lower case.
        var response = await host.Browser.GetAsync($"/Plugins/Billdesk/procespaymentresponse?transaction_response={transactionResponse}");

        Assert.Contains("window.close()", await closing.Content.ReadAsStringAsync());
        Assert.Equal("/checkout/completed/1", response.Headers.Location.ToString().ToLowerInvariant());
        Assert.Equal(PaymentStatus.Paid, (await host.Get<IOrderService>().GetOrderByIdAsync(1)).PaymentStatus);
    }

    [Fact]
    public async Task UnpaidAnswersLeaveTheOrderPendingWithTheirNote()
    {
        using var host = new Host();
        await host.ConfigureAsync(childWindow: true);
        // Each pass places a new order, so the ids run 1 and then 2. Statuses 0399 and 0002 both
        // redirect home, keep the order pending and leave one note naming the outcome.
        foreach (var (orderId, authStatus, note) in new[] { (1, "0399", "Payment Fail"), (2, "0002", "Payment Pending") })
        {
            await host.PostAsync("/Checkout/Confirm");
            var (_, transactionResponse) = await host.PayAtGatewayAsync(authStatus, orderId);

            var response = await host.Browser.GetAsync($"/Plugins/Billdesk/procespaymentresponse?transaction_response={transactionResponse}");

            Assert.Equal("/", response.Headers.Location.ToString());
            Assert.Equal(PaymentStatus.Pending, (await host.Get<IOrderService>().GetOrderByIdAsync(orderId)).PaymentStatus);
            Assert.Equal(note, (await host.Get<IOrderService>().GetOrderNotesByOrderIdAsync(orderId)).Single().Note);
        }
    }

    [Fact]
    public async Task AClosedPaymentAndAnAnswerForAnotherAmountAreRefused()
    {
        using var host = new Host();
        await host.ConfigureAsync();
        await host.PostAsync("/Checkout/Confirm");
        // Order 1 totals 1347.41, but the gateway order is paid for 1.00.
        var (returnUrl, transactionResponse) = await host.PayAtGatewayAsync("0300", total: 1.00m);

        // Both a post without transaction_response and the answer for the wrong amount get a 500.
        // The order stays pending and no tracker record is written, so reading the record throws.
        Assert.Equal(HttpStatusCode.InternalServerError, (await host.PostAsync(returnUrl, ("status", "111"))).StatusCode);
        Assert.Equal(HttpStatusCode.InternalServerError, (await host.PostAsync(returnUrl, ("transaction_response", transactionResponse))).StatusCode);
        Assert.Equal(PaymentStatus.Pending, (await host.Get<IOrderService>().GetOrderByIdAsync(1)).PaymentStatus);
        await Assert.ThrowsAsync<InvalidOperationException>(() => host.Get<IBilldeskDataTrackerService>().GetByOrderId(1));
    }

    [Fact]
    public async Task PaymentInfoIsReadFromAPostedAnswer()
    {
        using var host = new Host();
        await host.ConfigureAsync();
        await host.PostAsync("/Checkout/Confirm");
        var (_, transactionResponse) = await host.PayAtGatewayAsync("0002");
        var paymentMethod = host.Get<BilldeskPaymentProcessor>();
        // The form is built by hand, so GetPaymentInfoAsync is called with no controller involved.
        var form = new FormCollection(new Dictionary<string, StringValues> { ["transaction_response"] = transactionResponse });

        var paymentInfo = await paymentMethod.GetPaymentInfoAsync(form);

        Assert.Empty(await paymentMethod.ValidatePaymentFormAsync(form));
        // Status 0002 comes out as "Payment Pending", with the amount, currency and a transaction
        // id beginning "TX" read from the answer.
        Assert.Equal(("Payment Pending", "1347.41", "356"), (paymentInfo.CustomValues["Status"], paymentInfo.CustomValues["Amount"], paymentInfo.CustomValues["Currency"]));
        Assert.StartsWith("TX", paymentInfo.CustomValues["Transaction Id"].ToString());
        // A form with no transaction_response makes GetPaymentInfoAsync throw NopException.
        await Assert.ThrowsAsync<NopException>(() => paymentMethod.GetPaymentInfoAsync(new FormCollection(new Dictionary<string, StringValues> { ["status"] = "111" })));
    }
}
