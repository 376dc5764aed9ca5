using System.Globalization;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Orders;

namespace Nop.Plugin.Payments.Billdesk.Tests;

/// <summary>
/// The example host, started afresh for a test with the BillDesk stand-in on a free loopback port,
/// and a browser that does not follow redirects
/// </summary>
public class Host : WebApplicationFactory<Program>
{
    /// <summary>
    /// One client per host keeps its cookies, so every request in a test is the same customer with
    /// the same cart.
    /// </summary>
    private HttpClient _browser;

    /// <summary>
    /// Port 0 lets the system pick a free port, so hosts started side by side do not clash.
    /// </summary>
    protected override void ConfigureWebHost(IWebHostBuilder builder) => builder.UseSetting("Billdesk:Port", "0");

    public HttpClient Browser => _browser ??= CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

    /// <summary>
    /// Each call resolves from a new scope, so scoped services hold no state between calls.
    /// </summary>
    public T Get<T>() => Services.CreateScope().ServiceProvider.GetRequiredService<T>();

    /// <summary>
    /// Serves the calling test's requests in the named culture, as nopCommerce does for a working language
    /// </summary>
    public void UseCulture(string name)
    {
        // TestServer then runs the request in the caller's execution context, which carries the
        // culture set next into the request.
        Server.PreserveExecutionContext = true;
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo(name);
    }

    public static FormUrlEncodedContent Form(params (string name, string value)[] fields) =>
        new(fields.Select(field => KeyValuePair.Create(field.name, field.value)));

    public Task<HttpResponseMessage> PostAsync(string url, params (string name, string value)[] form) => Browser.PostAsync(url, Form(form));

    /// <summary>
    /// Saves the settings on the plugin's configure page
    /// </summary>
    public Task<HttpResponseMessage> ConfigureAsync(params (string name, string value)[] settings) =>
        PostAsync("/Admin/Billdesk/Configure", settings.Append(("save", "")).ToArray());

    /// <summary>
    /// Saves the credentials of the stand-in's merchant (example/appsettings.json), UAT environment
    /// </summary>
    public Task<HttpResponseMessage> ConfigureAsync(bool childWindow = false) => ConfigureAsync(
        ("MerchantId", "BDUATMERC"), ("MerchantKey", "uat-merchant-secret-key"), ("ClientId", "bduatclient"), ("Itemcode", "DIRECT"),
        ("Environment", "UAT"), ("ChildWindow", childWindow.ToString()));

    /// <summary>
    /// Creates the gateway order for a placed order as the payment page does, and pays it at the gateway with
    /// the given auth status (for the order's total unless another is given); gives the return address and the
    /// transaction_response the gateway posts there
    /// </summary>
    public async Task<(string returnUrl, string transactionResponse)> PayAtGatewayAsync(string authStatus, int orderId = 1, decimal? total = null)
    {
        var order = await Get<IOrderService>().GetOrderByIdAsync(orderId);
        // The total is written invariantly so a de-DE or fi-FI test culture cannot put a comma in
        // the query.
        var gatewayOrder = JsonNode.Parse(await Browser.GetFromJsonAsync<string>(
            $"/Plugins/Billdesk/CreateOrderChildwindow?orderid={order.OrderGuid}&total={(total ?? order.OrderTotal).ToString(CultureInfo.InvariantCulture)}&noporderid={order.Id}"));
        using var gateway = new HttpClient { BaseAddress = new Uri(Get<BilldeskPaymentSettings>().UatUrl) };
        // This sets the auth status the gateway gives the next payment, so it must come before
        // "pay".
        await gateway.PostAsync("stub/auth_status", Form(("auth_status", authStatus)));

        var page = await (await gateway.PostAsync("pay", Form(("bdorderid", gatewayOrder["bdorderid"].ToString()),
            ("token", gatewayOrder["links"][1]["headers"]["authorization"].ToString()), ("action", "pay")))).Content.ReadAsStringAsync();
        // Without Singleline, "." stops at line breaks, so the form's action and the
        // transaction_response input must sit on one line.
        var answer = Regex.Match(page, "action=\"([^\"]+)\".*name=\"transaction_response\" value=\"([^\"]+)\"");
        // Only the path and query are kept, so Browser posts the answer to this test host.
        return (new Uri(answer.Groups[1].Value).PathAndQuery, answer.Groups[2].Value);
    }
}
