using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace Nop.Plugin.Payments.Billdesk.Tests;

/// <summary>
/// The example host, started afresh for a test, with a browser that does not follow redirects
/// </summary>
public class Host : WebApplicationFactory<Program>
{
    private HttpClient _browser;

    public HttpClient Browser => _browser ??= CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

    public T Get<T>() => Services.CreateScope().ServiceProvider.GetRequiredService<T>();

    public Task<HttpResponseMessage> PostAsync(string url, params (string name, string value)[] form) =>
        Browser.PostAsync(url, new FormUrlEncodedContent(form.Select(field => KeyValuePair.Create(field.name, field.value))));

    /// <summary>
    /// Saves the settings on the plugin's configure page
    /// </summary>
    public Task<HttpResponseMessage> ConfigureAsync(params (string name, string value)[] settings) =>
        PostAsync("/Admin/Billdesk/Configure", settings.Append(("save", "")).ToArray());

    public Task<HttpResponseMessage> ConfigureAsync() => ConfigureAsync(
        ("MerchantId", "BDMERCID"), ("MerchantKey", "merchant-secret-key"), ("ClientId", "bdclientid"), ("Itemcode", "DIRECT"), ("Environment", "UAT"));
}
