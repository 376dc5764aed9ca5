/*
 * Admin side of the payment plugin. The GET Configure action loads the plugin settings for the
 * active store scope into a ConfigurationModel and, for a specific store, records which values are
 * stored for that store. The POST Configure writes the form back per store and redirects to the
 * GET. TestCreateOrder lets an admin try credentials: it signs a fixed-amount order-create request
 * as an HS256 JWS, posts it to the UAT or production endpoint, and returns the verified response
 * payload as JSON. Settings loaded per request drive configuration, while the injected settings
 * object supplies only the UAT base URL.
 */
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Security;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Net.Http;
using Nop.Plugin.Payments.Billdesk.Models;
using System.Text;
using System.Net;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Services.Directory;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using System.Threading.Tasks; 


namespace Nop.Plugin.Payments.Billdesk.Controllers
{
    /// <summary>
    /// Every action here is marked AuthorizeAdmin and Area Admin, so all of them sit in the admin
    /// area.
    /// </summary>
    public class BilldeskController : BasePaymentController
    {
        private readonly IGenericAttributeService _genericAttributeService;
        private readonly IOrderProcessingService _orderProcessingService;
        private readonly IOrderService _orderService;
        private readonly IPaymentPluginManager _paymentPluginManager;
        private readonly IPermissionService _permissionService;
 	    private readonly ILocalizationService _localizationService;
        private readonly ILogger _logger;
        private readonly INotificationService _notificationService;
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;
        private readonly IWebHelper _webHelper;
        private readonly IWorkContext _workContext;
        private readonly ShoppingCartSettings _shoppingCartSettings;
        private readonly ILanguageService _languageService;
        /// <summary>
        /// Injected settings instance, resolved apart from the store-scope loading in Configure;
        /// TestCreateOrder reads only UatUrl from it.
        /// </summary>
        private readonly BilldeskPaymentSettings _billdeskPaymentSettings;
        private readonly ICurrencyService _currencyService;
        private readonly CurrencySettings _currencySettings;

        public BilldeskController(IGenericAttributeService genericAttributeService,
              IOrderProcessingService orderProcessingService,
              IOrderService orderService,
              IPaymentPluginManager paymentPluginManager,
              IPermissionService permissionService,
              ILocalizationService localizationService,
              ILogger logger,
              INotificationService notificationService,
              ISettingService settingService,
              IStoreContext storeContext,
              IWebHelper webHelper,
              IWorkContext workContext,
              ShoppingCartSettings shoppingCartSettings,
              ILanguageService languageService,
              BilldeskPaymentSettings billdeskPaymentSettings,
              ICurrencyService currencyService,
              CurrencySettings currencySettings
            )
        {
            _genericAttributeService = genericAttributeService;
            _orderProcessingService = orderProcessingService;
            _orderService = orderService;
            _paymentPluginManager = paymentPluginManager;
            _permissionService = permissionService;
		    _localizationService = localizationService;
            _logger = logger;
            _notificationService = notificationService;
            _settingService = settingService;
            _storeContext = storeContext;
            _webHelper = webHelper;
            _workContext = workContext;
            _shoppingCartSettings = shoppingCartSettings;
            _languageService = languageService;
            _billdeskPaymentSettings = billdeskPaymentSettings;
            _currencyService = currencyService;
            _currencySettings = currencySettings;

        }
        /// <summary>
        /// Renders the configuration page; a store scope of 0 skips the per-store override flags,
        /// so the model then carries only the loaded values.
        /// </summary>
        [AuthorizeAdmin]
        [Area(AreaNames.Admin)]
        public async Task<IActionResult> Configure()
        {
            //Load settings for a chosen store scope
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            // The local variable has the same name as its type; it holds the values resolved for
            // this scope, separate from the injected _billdeskPaymentSettings.
            var BilldeskPaymentSettings = await _settingService.LoadSettingAsync<BilldeskPaymentSettings>(storeScope);

            var model = new ConfigurationModel
            {
                MerchantId = BilldeskPaymentSettings.MerchantId,
                MerchantKey = BilldeskPaymentSettings.MerchantKey,
                ClientId = BilldeskPaymentSettings.ClientId,
                Itemcode = BilldeskPaymentSettings.Itemcode,
                PaymentCategory = BilldeskPaymentSettings.PaymentCategory,
                Environment = BilldeskPaymentSettings.Environment,
                Retrycount = BilldeskPaymentSettings.Retrycount,
                ChildWindow = BilldeskPaymentSettings.ChildWindow,
                pg_connectivity = BilldeskPaymentSettings.pg_connectivity,
                MerchantLogo = BilldeskPaymentSettings.MerchantLogo,

                ActiveStoreScopeConfiguration = storeScope
            };
            if (storeScope > 0)
            {
                // Each flag records whether a value is saved under this exact store id rather than
                // inherited from the shared setting.
                model.MerchantId_OverrideForStore = await _settingService.SettingExistsAsync(BilldeskPaymentSettings, x => x.MerchantId, storeScope);
                model.MerchantKey_OverrideForStore = await _settingService.SettingExistsAsync(BilldeskPaymentSettings, x => x.MerchantKey, storeScope);
                model.ClientId_OverrideForStore = await _settingService.SettingExistsAsync(BilldeskPaymentSettings, x => x.ClientId, storeScope);
                model.Itemcode_OverrideForStore = await _settingService.SettingExistsAsync(BilldeskPaymentSettings, x => x.Itemcode, storeScope);
                model.MerchantLogo_OverrideForStore = await _settingService.SettingExistsAsync(BilldeskPaymentSettings, x => x.MerchantLogo, storeScope);
                model.PaymentCategory_OverrideForStore = await _settingService.SettingExistsAsync(BilldeskPaymentSettings, x => x.PaymentCategory, storeScope);
                model.Environment_OverrideForStore = await _settingService.SettingExistsAsync(BilldeskPaymentSettings, x => x.Environment, storeScope);
                model.Retrycount_OverrideForStore = await _settingService.SettingExistsAsync(BilldeskPaymentSettings, x => x.Retrycount, storeScope);
                model.ChildWindow_OverrideForStore = await _settingService.SettingExistsAsync(BilldeskPaymentSettings, x => x.ChildWindow, storeScope);
                model.pg_connectivity_OverrideForStore = await _settingService.SettingExistsAsync(BilldeskPaymentSettings, x => x.pg_connectivity, storeScope);
            }




            // A full path is given because the view lives in the plugin folder rather than a
            // default view location.
            return View("~/Plugins/Payments.Billdesk/Views/Configure.cshtml", model);
        }

        /// <summary>
        /// Runs only when the posted form has a value named save (FormValueRequired), and shares
        /// the action name Configure with the GET.
        /// </summary>
        [HttpPost]
        [AuthorizeAdmin]
        [Area(AreaNames.Admin)]
        [ActionName("Configure")]
        [FormValueRequired("save")]
        public async Task<IActionResult> Configure(ConfigurationModel model)
        {
            // Saving also needs the ManagePaymentMethods permission; without it the access-denied
            // view is returned and nothing is stored.
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManagePaymentMethods))
                return AccessDeniedView();

            // On invalid input the GET action re-renders from stored settings, so the posted
            // values are dropped.
            if (!ModelState.IsValid)
                return await Configure();

            //Load settings for a chosen store scope
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            // The assignments below only change this in-memory object; nothing persists until the
            // save calls that follow.
            var BilldeskPaymentSettings = await _settingService.LoadSettingAsync<BilldeskPaymentSettings>(storeScope);

            //save settings

            BilldeskPaymentSettings.MerchantId = model.MerchantId;
            BilldeskPaymentSettings.MerchantKey = model.MerchantKey;
            BilldeskPaymentSettings.ClientId = model.ClientId;
            BilldeskPaymentSettings.Itemcode = model.Itemcode;
            BilldeskPaymentSettings.MerchantLogo = model.MerchantLogo;
            BilldeskPaymentSettings.PaymentCategory = model.PaymentCategory;
            BilldeskPaymentSettings.Environment = model.Environment;
            BilldeskPaymentSettings.Retrycount = model.Retrycount;
            BilldeskPaymentSettings.ChildWindow = model.ChildWindow;
            BilldeskPaymentSettings.pg_connectivity = model.pg_connectivity;


            // For each field: with a store scope and its flag set, the value is saved for that
            // store; with the flag cleared, the store value is deleted; at scope 0 it is saved as
            // the shared value. The final false defers cache clearing to the single
            // ClearCacheAsync below.
            await _settingService.SaveSettingOverridablePerStoreAsync(BilldeskPaymentSettings, x => x.MerchantId, model.MerchantId_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(BilldeskPaymentSettings, x => x.MerchantKey, model.MerchantKey_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(BilldeskPaymentSettings, x => x.ClientId, model.ClientId_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(BilldeskPaymentSettings, x => x.Itemcode, model.Itemcode_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(BilldeskPaymentSettings, x => x.MerchantLogo, model.MerchantLogo_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(BilldeskPaymentSettings, x => x.PaymentCategory, model.PaymentCategory_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(BilldeskPaymentSettings, x => x.Environment, model.Environment_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(BilldeskPaymentSettings, x => x.Retrycount, model.Retrycount_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(BilldeskPaymentSettings, x => x.ChildWindow, model.ChildWindow_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(BilldeskPaymentSettings, x => x.pg_connectivity, model.pg_connectivity_OverrideForStore, storeScope, false);

            // Clears cached settings once, so the next LoadSettingAsync sees the new values.
            await _settingService.ClearCacheAsync();
            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));
            
            // Redirect after post, so refreshing the browser re-runs the GET instead of
            // resubmitting the form.
            return RedirectToAction("Configure");
        }

        /// <summary>
        /// Takes credentials as request parameters rather than reading saved settings, so values
        /// can be tried before they are stored.
        /// </summary>
        [AuthorizeAdmin]
        [Area(AreaNames.Admin)]
        public async Task<IActionResult> TestCreateOrder(string MerchantId,string MerchantKey,string ClientId,string Itemcode,string Environment)
        {
              
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManagePaymentMethods))
                return AccessDeniedView();
             await _logger.InformationAsync("Inside TestCreateOrder method");
             // Base address of the store, used below to build the return URL.
             string storeLocation = _webHelper.GetStoreLocation();

             // The currency code comes from the primary store currency; if that cannot be loaded,
             // the action fails with NopException before any request is sent.
             var currency = await _currencyService.GetCurrencyByIdAsync(_currencySettings.PrimaryStoreCurrencyId) ?? throw new NopException("Primary store currency cannot be loaded");


            // Stays empty when the store currency code is not among the keys below, and that empty
            // value is then sent in the payload.
            string currency_val = "";

             
            // Maps three-letter codes to ISO 4217 numeric codes; for example, a store currency of
            // INR yields "356".
            Dictionary<string, int> arr = new Dictionary<string, int>();

            arr.Add("INR", 356);
            arr.Add("USD", 840);
            arr.Add("EUR", 978);
            arr.Add("JPY", 392);
            arr.Add("AUD", 36);
            arr.Add("HKD", 344);
            arr.Add("MYR", 458);
            arr.Add("SGD", 702);
            arr.Add("NZD", 554);
       
            foreach (KeyValuePair<string, int> c in arr)
            {
                if(c.Key==currency.CurrencyCode)
                {
                    currency_val=c.Value.ToString();
                }
               
            }

            // Return URL ru points at the BilldeskAutoClose route, whose page closes the window it
            // loads in.
            string returnurl = storeLocation + "Plugins/Billdesk/BilldeskAutoClose";
              
             try{
                 using (HttpClient client=new HttpClient())
                {

                    // This sets a process-wide static, so it reaches beyond this one client.
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

                    // Order body: a fixed amount of "100", an orderid of "ORD" plus current Unix
                    // milliseconds so repeated tests differ, order_date in UTC with a literal Z,
                    // and a fixed sample device block.
                    var payload= new{
                        mercid = MerchantId,
                        orderid = "ORD"+DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString(),
                        amount= "100",
                        order_date= DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
                        currency=currency_val,
                        ru = returnurl,
                        itemcode=Itemcode,
                        device = new {
                            init_channel= "internet",
                            ip= "203.0.113.10",
                            mac= "11-AC-58-21-1B-AA",
                            imei= "990000112233445",
                            user_agent= "Mozilla/5.0",
                            accept_header= "text/html",
                            fingerprintid= "61b12c18b5d0cf901be34a23ca64bb19"
                        }  
                    };
                        

                   // clientid goes into the JOSE protected header next to alg, not into the
                   // payload.
                   var headers = new Dictionary<string, Object>() { {"clientid", ClientId} };
                   var secretKey=MerchantKey;
                   // The HMAC key is the UTF-8 bytes of the merchant key; the same key signs the
                   // request and verifies the reply.
                   Jose.Jwk key = new Jose.Jwk(Encoding.UTF8.GetBytes(secretKey));
                   // Produces a compact JWS: base64url header, payload and HS256 signature joined
                   // by dots.
                   String token = Jose.JWT.Encode(payload, key, Jose.JwsAlgorithm.HS256,headers);

                    client.DefaultRequestHeaders.Add("Accept", "application/jose");

                    // The body is the raw token; its content type is replaced next because
                    // StringContent defaults to text/plain.
                    HttpContent _Body=new StringContent(token);
   
                    _Body.Headers.ContentType= new System.Net.Http.Headers.MediaTypeHeaderValue("application/jose");
                    // The trace id is read from the clock separately from orderid, so the two can
                    // differ; BD-Timestamp is local server time as 14 digits in yyyyMMddHHmmss
                    // form.
                    var traceid = DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString();
                    var bdTimestamp = DateTime.Now.ToString("yyyyMMddHHmmss");
                   
                    _Body.Headers.Add("BD-Traceid", traceid);
                    _Body.Headers.Add("BD-Timestamp", bdTimestamp);
                    var url="";

                    // Only the exact string UAT selects the test gateway, with the path appended
                    // to UatUrl, so UatUrl must end with a slash; any other value, null included,
                    // goes to production.
                    if (Environment=="UAT")
                    {
                        url=_billdeskPaymentSettings.UatUrl + "u2/payments/ve1_2/orders/create";
                    }
                    else
                    {
                        url="https://api.billdesk.com/payments/ve1_2/orders/create";
                    }
                   
                   HttpResponseMessage response = await client.PostAsync(url,_Body);
                   // The body is read by blocking on Result, whatever the HTTP status, so an error
                   // body also reaches Decode.
                   string result = response.Content.ReadAsStringAsync().Result;
                   // Decode checks the HS256 signature with the merchant key and returns the
                   // payload JSON text; a bad signature or a non-JWS body throws and lands in the
                   // catch.
                   var pgresponse= Jose.JWT.Decode(result, key, Jose.JwsAlgorithm.HS256);
                   
                    // The payload is a string, so the caller receives it as a JSON-encoded string
                    // rather than an object.
                    return Json(pgresponse);
                
                }
             }catch(Exception e){
                 // Any failure, decoding included, is logged at information level and rethrown as
                 // NopException with the full exception text in the message, not as an inner
                 // exception.
                 await _logger.InformationAsync("Exception occured on test create order: "+e);
                 throw new NopException("Exception occured on test create order: "+e);
             }
                                
        }

    }
}
