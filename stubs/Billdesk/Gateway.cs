// Stand-in for the BillDesk payment gateway (REST API v1.2) on 127.0.0.1, for one merchant: create order and
// create refund with HS256-signed JWS bodies, the browser SDK script, and a payment page that posts the signed
// transaction_response back to the order's return address. Payments answer not paid (0399) unless a test's own
// call to POST stub/auth_status has set another auth status.
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Jose;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace Billdesk;

public class Gateway
{
    private readonly string _merchantId;
    private readonly string _clientId;
    private readonly Jwk _key;
    private readonly ConcurrentDictionary<string, (JsonObject order, string token)> _orders = new();
    private readonly ConcurrentDictionary<string, JsonObject> _transactions = new();
    /// <summary>
    /// Every payment made on the pay page takes whatever this holds at that moment: 0399 until a
    /// post to stub/auth_status changes it. This is unlike BillDesk, where a transaction's status
    /// follows the customer's actual payment.
    /// </summary>
    private string _authStatus = "0399";

    private Gateway(IConfiguration settings)
    {
        _merchantId = settings["MerchantId"];
        _clientId = settings["ClientId"];
        _key = new Jwk(Encoding.UTF8.GetBytes(settings["Key"]));
    }

    /// <summary>
    /// Starts the gateway on 127.0.0.1 at the port of its settings (5001 unless set; 0 takes a free one),
    /// apart from the caller's execution context: a test factory starting the caller's host would otherwise
    /// take the gateway's web host for one it builds
    /// </summary>
    public static Task<WebApplication> StartAsync(IConfiguration settings)
    {
        using (ExecutionContext.SuppressFlow())
            return Task.Run(() => RunAsync(settings));
    }

    private static async Task<WebApplication> RunAsync(IConfiguration settings)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls($"http://127.0.0.1:{settings["Port"] ?? "5001"}");
        var app = builder.Build();
        var gateway = new Gateway(settings);
        app.MapPost("u2/payments/ve1_2/orders/create", gateway.CreateOrderAsync);
        app.MapPost("u2/payments/ve1_2/refunds/create", gateway.CreateRefundAsync);
        app.MapGet("merchant-uat/sdk/dist/billdesksdk/billdesksdk.esm.js", (HttpResponse response) =>
        {
            //a module script, loaded by the merchant's pages from their own origin
            response.Headers.AccessControlAllowOrigin = "*";
            return Results.File(Path.Combine(AppContext.BaseDirectory, "Billdesk", "billdesksdk.esm.js"), "text/javascript");
        });
        app.MapGet("pay", gateway.PaymentPage);
        app.MapPost("pay", gateway.PayAsync);
        // BillDesk has no such route. The posted value is stored as it is, and a form without
        // auth_status clears it, so later payments are reported as Transaction Failed.
        app.MapPost("stub/auth_status", async (HttpRequest request) => gateway._authStatus = (await request.ReadFormAsync())["auth_status"]);
        await app.StartAsync();
        return app;
    }

    private static string NewId(string prefix) => prefix + RandomNumberGenerator.GetHexString(12);

    private static string Now() => DateTimeOffset.Now.ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);

    private static decimal Amount(JsonNode amount) => decimal.Parse(amount.ToString(), CultureInfo.InvariantCulture);

    private static string Format(decimal amount) => amount.ToString("0.00", CultureInfo.InvariantCulture);

    private static IResult Error(int status, string code, string message) =>
        Results.Json(new { status, error_type = "invalid_request", error_code = code, message }, statusCode: status);

    private string Sign(JsonObject body) => JWT.Encode(body.ToJsonString(), _key, JwsAlgorithm.HS256);

    private IResult Signed(JsonObject body) => Results.Text(Sign(body), "application/jose");

    /// <summary>
    /// Reads a request's JWS body: signed with the merchant's key, named by its clientid header, for its mercid
    /// </summary>
    private async Task<JsonObject> ReadAsync(HttpRequest request)
    {
        var token = await new StreamReader(request.Body).ReadToEndAsync();
        try
        {
            if (JWT.Headers(token).TryGetValue("clientid", out var clientId) && clientId?.ToString() == _clientId
                && JsonNode.Parse(JWT.Decode(token, _key, JwsAlgorithm.HS256)) is JsonObject payload
                && payload["mercid"]?.ToString() == _merchantId)
                return payload;
        }
        catch (JoseException)
        {
        }

        return null;
    }

    private async Task<IResult> CreateOrderAsync(HttpRequest request)
    {
        if (await ReadAsync(request) is not { } payload)
            return Error(401, "GNAUE0001", "Authentication failed");

        var gateway = $"{request.Scheme}://{request.Host}/";
        var bdorderid = NewId("BD");
        var token = NewId("");
        var order = new JsonObject
        {
            ["objectid"] = "order",
            ["orderid"] = payload["orderid"]?.DeepClone(),
            ["bdorderid"] = bdorderid,
            ["mercid"] = _merchantId,
            ["order_date"] = payload["order_date"]?.DeepClone(),
            ["amount"] = Format(Amount(payload["amount"])),
            ["currency"] = payload["currency"]?.DeepClone(),
            ["ru"] = payload["ru"]?.DeepClone(),
            ["additional_info"] = payload["additional_info"]?.DeepClone(),
            ["itemcode"] = payload["itemcode"]?.DeepClone(),
            ["createdon"] = Now(),
            ["status"] = "ACTIVE",
            ["links"] = new JsonArray(
                new JsonObject { ["href"] = $"{gateway}payments/ve1_2/orders/{bdorderid}", ["rel"] = "self", ["method"] = "GET" },
                new JsonObject
                {
                    ["href"] = $"{gateway}pay",
                    ["rel"] = "redirect",
                    ["method"] = "POST",
                    ["parameters"] = new JsonObject { ["mercid"] = _merchantId, ["bdorderid"] = bdorderid, ["rdata"] = NewId("") },
                    ["headers"] = new JsonObject { ["authorization"] = "OToken " + token }
                })
        };
        _orders[bdorderid] = (order, "OToken " + token);
        return Signed(order);
    }

    private JsonObject FindOrder(string bdorderid, string token) =>
        bdorderid != null && _orders.TryGetValue(bdorderid, out var entry) && entry.token == token ? entry.order : null;

    private IResult PaymentPage(string bdorderid, string token, string logo)
    {
        if (FindOrder(bdorderid, token) is not { } order)
            return Error(404, "PGORE0001", "Order not found");

        var fields = $"<input type=\"hidden\" name=\"bdorderid\" value=\"{WebUtility.HtmlEncode(bdorderid)}\">" +
                     $"<input type=\"hidden\" name=\"token\" value=\"{WebUtility.HtmlEncode(token)}\">";
        return Results.Content(
            "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>BillDesk</title></head><body>" +
            (string.IsNullOrEmpty(logo) ? "" : $"<img src=\"{WebUtility.HtmlEncode(logo)}\" alt=\"merchant\" height=\"60\">") +
            $"<h1>BillDesk payment</h1><p>Amount: {order["amount"]} (currency {order["currency"]})</p>" +
            $"<form method=\"post\">{fields}<button name=\"action\" value=\"pay\">Pay</button> <button name=\"action\" value=\"close\">Close</button></form>" +
            "</body></html>", "text/html");
    }

    /// <summary>
    /// Pay keeps the transaction and posts its signed transaction_response to the order's return address,
    /// handing it to the opener first in a child window; Close posts status=111
    /// </summary>
    private async Task<IResult> PayAsync(HttpRequest request)
    {
        var form = await request.ReadFormAsync();
        if (FindOrder(form["bdorderid"], form["token"]) is not { } order)
            return Error(404, "PGORE0001", "Order not found");

        string field, value, script = "";
        if (form["action"] == "pay")
        {
            var authStatus = _authStatus;
            var transaction = new JsonObject
            {
                ["objectid"] = "transaction",
                ["transactionid"] = NewId("TX"),
                ["orderid"] = order["orderid"]?.DeepClone(),
                ["mercid"] = _merchantId,
                ["transaction_date"] = Now(),
                ["amount"] = order["amount"]?.DeepClone(),
                ["charge_amount"] = order["amount"]?.DeepClone(),
                ["currency"] = order["currency"]?.DeepClone(),
                ["additional_info"] = order["additional_info"]?.DeepClone(),
                ["auth_status"] = authStatus,
                ["transaction_error_desc"] = authStatus switch
                {
                    "0300" => "Transaction Successful",
                    "0002" => "Transaction Pending",
                    _ => "Transaction Failed"
                }
            };
            _transactions[transaction["transactionid"].ToString()] = transaction;
            (field, value) = ("transaction_response", Sign(transaction));
            script = $"if (window.opener) window.opener.postMessage({{ transaction_response: '{value}' }}, '*');";
        }
        else
            (field, value) = ("status", "111");

        return Results.Content(
            "<!DOCTYPE html><html><body>" +
            $"<form id=\"response\" method=\"post\" action=\"{WebUtility.HtmlEncode(order["ru"]?.ToString())}\">" +
            $"<input type=\"hidden\" name=\"{field}\" value=\"{value}\"></form>" +
            $"<script>{script} document.getElementById('response').submit();</script></body></html>", "text/html");
    }

    private async Task<IResult> CreateRefundAsync(HttpRequest request)
    {
        if (await ReadAsync(request) is not { } payload)
            return Error(401, "GNAUE0001", "Authentication failed");
        if (!_transactions.TryGetValue(payload["transactionid"]?.ToString() ?? "", out var transaction)
            || transaction["orderid"]?.ToString() != payload["orderid"]?.ToString())
            return Error(404, "RFNFE0001", "Transaction not found");

        var refundAmount = Amount(payload["refund_amount"]);
        var refunded = transaction["auth_status"]?.ToString() == "0300" && refundAmount <= Amount(transaction["amount"]);
        return Signed(new JsonObject
        {
            ["objectid"] = "refund",
            ["refundid"] = NewId("RF"),
            ["transactionid"] = transaction["transactionid"]?.DeepClone(),
            ["orderid"] = transaction["orderid"]?.DeepClone(),
            ["mercid"] = _merchantId,
            ["refund_date"] = Now(),
            ["txn_amount"] = transaction["amount"]?.DeepClone(),
            ["refund_amount"] = Format(refundAmount),
            ["currency"] = transaction["currency"]?.DeepClone(),
            ["merc_refund_ref_no"] = payload["merc_refund_ref_no"]?.DeepClone(),
            ["refund_status"] = refunded ? "0699" : "0799"
        });
    }
}
