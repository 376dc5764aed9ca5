// Example host: does nopCommerce's part for the Billdesk plugin. It registers the stand-in services of stubs/Nop,
// loads the plugin's controllers, views and routes, runs its migration on a fresh SQLite database, installs it,
// and serves the few store pages around a payment method (Controllers.cs). It starts the BillDesk stand-in
// (stubs/Billdesk) with itself and points the plugin's UAT address at it.
using FluentMigrator.Runner;
using LinqToDB;
using LinqToDB.DataProvider.SQLite;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.FileProviders;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Data;
using Nop.Plugin.Payments.Billdesk;
using Nop.Plugin.Payments.Billdesk.Infrastructure;
using Nop.Services;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Security;
using Nop.Web.Framework.Mvc.ModelBinding;
using Example;

var builder = WebApplication.CreateBuilder(args);
// The "urls" key also covers --urls and ASPNETCORE_URLS, so the loopback default applies only when
// neither is given.
if (builder.Configuration["urls"] == null)
    builder.WebHost.UseUrls("http://127.0.0.1:5000");

// A new GUID in "N" form (32 hex digits, no dashes) names the file, so each start gets its own
// empty database.
var connectionString = $"Data Source={Path.Combine(Path.GetTempPath(), $"nop-billdesk-{Guid.NewGuid():N}.db")}";
var services = builder.Services;
services.AddSingleton(new DataOptions().UseSQLite(connectionString, SQLiteProvider.Microsoft));
// Scoped, so each request scope gets its own repository and with it its own connection.
services.AddScoped(typeof(IRepository<>), typeof(EntityRepository<>));
services.AddFluentMigratorCore().ConfigureRunner(runner => runner.AddSQLite()
    .WithGlobalConnectionString(connectionString).ScanIn(typeof(BilldeskPaymentProcessor).Assembly).For.Migrations());

services.AddHttpContextAccessor();
services.AddSingleton<IActionContextAccessor, ActionContextAccessor>();
services.AddSingleton<ISettingService, SettingService>();
services.AddSingleton<ILocalizationService, LocalizationService>();
services.AddSingleton<Nop.Services.Logging.ILogger, DefaultLogger>();
services.AddSingleton<INotificationService, NotificationService>();
services.AddSingleton<IPermissionService, PermissionService>();
services.AddSingleton<IStoreContext, StoreContext>();
services.AddSingleton<IWorkContext, WorkContext>();
services.AddSingleton<IWebHelper, WebHelper>();
services.AddSingleton<ICurrencyService, CurrencyService>();
services.AddSingleton<IShoppingCartService, ShoppingCartService>();
services.AddSingleton<IOrderTotalCalculationService, OrderTotalCalculationService>();
services.AddSingleton<IOrderService, OrderService>();
services.AddSingleton<IOrderProcessingService, OrderProcessingService>();
// Each interface of UnusedService gets its own registration, so each resolves to a separate
// singleton instance.
foreach (var type in typeof(UnusedService).GetInterfaces())
    services.AddSingleton(type, typeof(UnusedService));

//settings are loaded for the current store at each request
void AddSettings<TSettings>() where TSettings : class, ISettings, new() =>
    services.AddScoped(provider => provider.GetRequiredService<ISettingService>().LoadSettingAsync<TSettings>(1).Result);
// Each call loads settings for store id 1 and blocks on the task, and registers them scoped, so a
// value saved during one request shows up in the next.
AddSettings<BilldeskPaymentSettings>();
AddSettings<CurrencySettings>();
AddSettings<ShoppingCartSettings>();
AddSettings<PaymentSettings>();
AddSettings<WidgetSettings>();
AddSettings<OrderSettings>();

// Kept in a variable because its Configure must run on the built app further down.
var startup = new NopStartup();
startup.ConfigureServices(services, builder.Configuration);
services.AddScoped<BilldeskPaymentProcessor>();

// The file provider lets views copied to the output folder compile at run time.
services.AddControllersWithViews()
    .AddRazorRuntimeCompilation(options => options.FileProviders.Add(new PhysicalFileProvider(AppContext.BaseDirectory)));
// Added through options configuration because the provider needs ILocalizationService from the
// container.
services.AddOptions<MvcOptions>().Configure<ILocalizationService>((options, localizationService) =>
    options.ModelMetadataDetailsProviders.Add(new NopMetadataProvider(localizationService)));

var app = builder.Build();

var gateway = await Billdesk.Gateway.StartAsync(app.Configuration.GetSection("Billdesk"));
app.Lifetime.ApplicationStopped.Register(() => gateway.DisposeAsync().AsTask().Wait());
// The gateway's first address with "/" appended, set before the plugin is installed and before any
// request.
app.Configuration["Billdesk:UatUrl"] = gateway.Urls.First() + "/";

// Repositories and settings are scoped, so installation needs a scope of its own.
using (var scope = app.Services.CreateScope())
{
    // Saved first so currency lookups during installation find currency 1.
    await scope.ServiceProvider.GetRequiredService<ISettingService>().SaveSettingAsync(new CurrencySettings { PrimaryStoreCurrencyId = 1 });
    await AdminController.InstallPluginAsync(scope.ServiceProvider);
}

startup.Configure(app);
// The area route is mapped ahead of the default route so that admin URLs keep their area.
app.MapControllerRoute("areaRoute", "{area:exists}/{controller=Home}/{action=Index}/{id?}");
// A URL such as checkout/completed/5 calls Checkout.Completed with orderId 5.
app.MapControllerRoute("CheckoutCompleted", "checkout/completed/{orderId}", new { controller = "Checkout", action = "Completed" });
app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");
new RouteProvider().RegisterRoutes(app);

app.Run();
