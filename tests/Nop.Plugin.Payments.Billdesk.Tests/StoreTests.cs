/*
 * Checks the plugin's life cycle and checkout wiring, using a new host for each test. The tests
 * cover what installing, uninstalling and updating leave in the tracker table, the settings and
 * the locale strings, and when checkout offers the method. They also cover how Confirm and Pay now
 * send the customer to the payment page, and which operations answer with one not-supported error.
 * Settings are saved through the configure page with ConfigureAsync. The processor and the stores
 * are taken straight from the host's services.
 */
using System.Net;
using Nop.Core.Domain.Orders;
using Nop.Plugin.Payments.Billdesk.Domain;
using Nop.Plugin.Payments.Billdesk.Services;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Xunit;

namespace Nop.Plugin.Payments.Billdesk.Tests;

public class StoreTests
{
    /// <summary>
    /// The test installs nothing itself, so the freshly started host must already have the tracker
    /// table and the locale strings.
    /// </summary>
    [Fact]
    public async Task InstallCreatesTheTableAndTheStrings()
    {
        using var host = new Host();
        var store = host.Get<IBilldeskDataTrackerService>();
        await store.InsertBilldeskData(new StoreBilldeskTransationData
        {
            noporderid = 7, orderid = "ORD1", transactionid = "TX1", currency = "356", amount = "10.00",
            transaction_date = "2026-12-11T10:00:00+05:30", refund_transactionid = ""
        });

        // The record is read back through a fresh scope, so it has to come from the table rather
        // than from the service instance that inserted it.
        var record = await host.Get<IBilldeskDataTrackerService>().GetByOrderId(7);
        Assert.Equal(("TX1", "10.00", "2026-12-11T10:00:00+05:30"), (record.transactionid, record.amount, record.transaction_date));
        Assert.Equal("Merchant Id: ", await host.Get<ILocalizationService>().GetResourceAsync("Plugins.Payments.Billdesk.Fields.MerchantId"));
    }

    [Fact]
    public async Task UninstallRemovesTheSettingsAndTheStrings()
    {
        using var host = new Host();
        await host.ConfigureAsync();

        await host.PostAsync("/Admin/Uninstall");

        var settings = await host.Get<ISettingService>().LoadSettingAsync<BilldeskPaymentSettings>();
        Assert.Null(settings.MerchantId);
        // Once the string is deleted, the localization service answers with the resource key
        // itself, so getting the key back shows the string is gone.
        Assert.Equal("Plugins.Payments.Billdesk.Fields.MerchantId", await host.Get<ILocalizationService>().GetResourceAsync("Plugins.Payments.Billdesk.Fields.MerchantId"));
    }

    [Fact]
    public async Task UpdateFromAnOlderVersionKeepsTheSettings()
    {
        using var host = new Host();
        await host.ConfigureAsync();

        // Moving from "1.00" to "1.09" must carry over the merchant id, key and environment saved
        // just before.
        await host.Get<BilldeskPaymentProcessor>().UpdateAsync("1.00", "1.09");

        var settings = await host.Get<ISettingService>().LoadSettingAsync<BilldeskPaymentSettings>();
        Assert.Equal(("BDUATMERC", "uat-merchant-secret-key", "UAT"), (settings.MerchantId, settings.MerchantKey, settings.Environment));
    }

    [Fact]
    public async Task TheMethodIsHiddenUntilMerchantIdKeyClientIdAndItemcodeAreSet()
    {
        using var host = new Host();
        var fields = new[] { ("MerchantId", "BDMERCID"), ("MerchantKey", "key"), ("ClientId", "client"), ("Itemcode", "DIRECT") };
        // Each pass saves three of the four required fields, and whichever one is absent, checkout
        // offers no payment method. Only the save with all four brings up "Pay With Billdesk".
        foreach (var missing in fields)
        {
            await host.ConfigureAsync(fields.Where(field => field != missing).ToArray());
            Assert.Contains("No payment method is available", await host.Browser.GetStringAsync("/Checkout"));
        }

        await host.ConfigureAsync(fields);
        Assert.Contains("Pay With Billdesk", await host.Browser.GetStringAsync("/Checkout"));
    }

    [Fact]
    public async Task ConfirmPlacesTheOrderAndSendsTheCustomerToThePaymentPage()
    {
        using var host = new Host();
        host.UseCulture("de-DE");
        await host.ConfigureAsync();

        // Under de-DE the redirect still writes the total as 1347.41 with a dot. Order 1 is placed
        // pending with custom number 1 before the customer is sent to ProcessOrder.
        var response = await host.PostAsync("/Checkout/Confirm");

        var order = await host.Get<IOrderService>().GetOrderByIdAsync(1);
        Assert.Equal((PaymentStatus: Core.Domain.Payments.PaymentStatus.Pending, "1", 1347.41m), (order.PaymentStatus, order.CustomOrderNumber, order.OrderTotal));
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        Assert.Equal("http://localhost/Plugins/Billdesk/ProcessOrder?customorderid=1&shippingcarttotal=1347.41&storeLocation=http://localhost/",
            response.Headers.Location.ToString());
    }

    [Fact]
    public async Task PayNowSendsAPendingOrderToThePaymentPageAgain()
    {
        using var host = new Host();
        await host.ConfigureAsync();
        await host.PostAsync("/Checkout/Confirm");

        // A pending order's completed page offers Pay now, and posting that form leads back to
        // ProcessOrder for order 1.
        Assert.Contains("Pay now", await host.Browser.GetStringAsync("/Checkout/Completed?orderId=1"));
        var response = await host.PostAsync("/Checkout/PayNow?orderId=1");

        Assert.StartsWith("http://localhost/Plugins/Billdesk/ProcessOrder?customorderid=1&", response.Headers.Location.ToString());
    }

    [Fact]
    public async Task CaptureVoidAndRecurringPaymentsAreNotSupported()
    {
        using var host = new Host();
        var paymentMethod = host.Get<BilldeskPaymentProcessor>();

        // Each of the four unsupported operations answers with exactly one error message instead
        // of throwing.
        Assert.Equal("Capture method not supported", Assert.Single((await paymentMethod.CaptureAsync(new CapturePaymentRequest())).Errors));
        Assert.Equal("Void method not supported", Assert.Single((await paymentMethod.VoidAsync(new VoidPaymentRequest())).Errors));
        Assert.Equal("Recurring payment not supported", Assert.Single((await paymentMethod.ProcessRecurringPaymentAsync(new ProcessPaymentRequest())).Errors));
        Assert.Equal("Recurring payment not supported", Assert.Single((await paymentMethod.CancelRecurringPaymentAsync(new CancelRecurringPaymentRequest())).Errors));
    }
}
