/*
 * Runs the gateway side of checkout. The create actions build an order-create request, sign it as
 * an HS256 JWS using the merchant key, post it to the gateway's create-order endpoint, and return
 * the decoded reply as JSON. ProcessOrder passes the payment view the order GUID, the order id and
 * the total. CreateOrderChildwindow puts the orderid and noporderid it receives into
 * additional_info1 and additional_info2, and the two response handlers later read these back as
 * the order GUID and order id. The response handlers are GetData, which reads the posted form, and
 * procespaymentresponse, which takes a parameter. Each decodes the signed transaction response
 * using the same merchant key and finds the order. Only when the charged amount and the order id
 * both match does it store a tracking record, add an order note and, on success, mark the order
 * paid.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using Nop.Web.Controllers;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Orders;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Nop.Plugin.Payments.Billdesk;
using Nop.Services.Logging;
using Nop.Core.Domain.Directory;
using Nop.Services.Directory;
using Nop.Core.Domain.Payments;
using Nop.Services.Payments;
using Nop.Services.Common;
using Jose;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Orders;
using Nop.Services.Catalog;
using Nop.Core.Domain.Customers;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using Nop.Plugin.Payments.Billdesk.Domain;
using Nop.Web.Factories;
using Nop.Services.Security;
using Nop.Web.Framework.Mvc.Filters;
using System.Net;
using Nop.Services.Localization;
using Microsoft.AspNetCore.Http;
using Nop.Services.Customers;
using Nop.Plugin.Payments.Billdesk.Services;

namespace Nop.Plugin.Payments.Billdesk.Controllers
{
    /// <summary>
    /// A public storefront controller. Every dependency is injected through the constructor and
    /// held in a readonly field, so an action reads each value from the injected settings and
    /// services on every request.
    /// </summary>
    public class BilldeskCreateOrder : BasePublicController
    {
        
        /// <summary>
        /// Supplies the merchant id, client id, merchant key, item code, environment name, UAT base
        /// URL, child-window flag and the view settings that ProcessOrder exposes.
        /// </summary>
        private readonly BilldeskPaymentSettings _billdeskPaymentSettings;
        private readonly ILogger _logger;
        private readonly IWorkContext _workContext;
        private readonly IOrderTotalCalculationService _orderTotalCalculationService;
        private readonly IShoppingCartService _shoppingCartService;
        private readonly IStoreContext _storeContext;
        private readonly IWebHelper _webHelper;
        private readonly IOrderService _orderService;
        private readonly IOrderProcessingService _orderProcessingService;
        private readonly IPaymentService _paymentService;
        private readonly ICurrencyService _currencyService;
        private readonly CurrencySettings _currencySettings;
        private readonly ICheckoutAttributeParser _checkoutAttributeParser;
        private readonly PaymentSettings _paymentSettings;
        private readonly ICheckoutModelFactory _checkoutModelFactory;
        private readonly IGenericAttributeService _genericAttributeService;
        private readonly IPaymentPluginManager _paymentPluginManager;
        private readonly OrderSettings _orderSettings;
        private readonly ILocalizationService _localizationService;
        private readonly ICustomerService _customerService;
        private readonly IHttpContextAccessor _httpContextAccessor;
        /// <summary>
        /// Persists one StoreBilldeskTransationData row for each response whose amount and order id
        /// match the stored order.
        /// </summary>
        private readonly IBilldeskDataTrackerService _billdeskDataTrackerService;

        /// <summary>
        /// Only assigns each injected dependency to its field; no argument is checked for null
        /// here, so a missing registration only shows up when an action uses that field.
        /// </summary>
        public BilldeskCreateOrder(BilldeskPaymentSettings billdeskPaymentSettings, ILogger logger, IWorkContext workContext, IOrderTotalCalculationService orderTotalCalculationService,
        IShoppingCartService shoppingCartService, IStoreContext storeContext, IWebHelper webHelper, IOrderService orderService, IOrderProcessingService orderProcessingService, IPaymentService paymentService, ICurrencyService currencyService, CurrencySettings currencySettings, ICheckoutAttributeParser checkoutAttributeParser, PaymentSettings paymentSettings, ICheckoutModelFactory checkoutModelFactory, IGenericAttributeService genericAttributeService, IPaymentPluginManager paymentPluginManager, OrderSettings orderSettings, ILocalizationService localizationService, ICustomerService customerService, IHttpContextAccessor httpContextAccessor, IBilldeskDataTrackerService billdeskDataTrackerService)
        {
            _billdeskPaymentSettings = billdeskPaymentSettings;
            _logger = logger;
            _workContext = workContext;
            _orderTotalCalculationService = orderTotalCalculationService;
            _shoppingCartService = shoppingCartService;
            _storeContext = storeContext;
            _webHelper = webHelper;
            _orderService = orderService;
            _orderProcessingService = orderProcessingService;
            _paymentService = paymentService;
            _currencyService = currencyService;
            _currencySettings = currencySettings;
            _checkoutAttributeParser = checkoutAttributeParser;
            _paymentSettings = paymentSettings;
            _checkoutModelFactory = checkoutModelFactory;
            _genericAttributeService = genericAttributeService;
            _paymentPluginManager = paymentPluginManager;
            _orderSettings = orderSettings;
            _localizationService = localizationService;
            _customerService = customerService;
            _httpContextAccessor = httpContextAccessor;
            _billdeskDataTrackerService = billdeskDataTrackerService;
        }
        
        /// <summary>
        /// Builds the gateway order from the current customer's live cart rather than from a placed
        /// order. Its additional_info holds fixed literal text instead of an order GUID and id. The
        /// response handlers need those two values to find the order, so only orders created
        /// through CreateOrderChildwindow can be completed by them.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> CreateOrder()
        {
            await _logger.InformationAsync("Inside CreateOrder method");
            // The primary store currency is required; if it cannot be loaded, the action stops
            // with a NopException before any cart or HTTP work.
            Currency currency = await _currencyService.GetCurrencyByIdAsync(_currencySettings.PrimaryStoreCurrencyId) ??
                                    throw new NopException("Primary store currency cannot be loaded");
            string currency_val = "";
            
            // Maps the alphabetic currency code to the numeric code string the gateway payload
            // carries. For example, a primary currency of "USD" yields "840". A code that is not
            // in the table leaves currency_val empty, and the request is still sent.
            var arr = new Dictionary<string, int>();
            arr.Add("INR", 356);
            arr.Add("USD", 840);
            arr.Add("EUR", 978);
            arr.Add("JPY", 392);
            arr.Add("AUD", 36);
            arr.Add("HKD", 344);
            arr.Add("MYR", 458);
            arr.Add("SGD", 702);
            arr.Add("NZD", 554);
            // The comparison uses == and is case-sensitive, so a store currency stored as "usd"
            // would not match "USD".
            foreach (KeyValuePair<string, int> c in arr)
            {
                if (c.Key == currency.CurrencyCode)
                    currency_val = c.Value.ToString();
            }

            Store store = await _storeContext.GetCurrentStoreAsync();
            var customer = await _workContext.GetCurrentCustomerAsync();
            // The cart is read for the current customer and current store only; items saved under
            // another store are not counted.
            var shoppingCart = (await _shoppingCartService.GetShoppingCartAsync(customer,
                ShoppingCartType.ShoppingCart, store.Id)).ToList();

            // Tax and shipping are fetched and rounded to two places here, but only orderTotal
            // goes into the payload below.
            var (tax, taxRates) = await _orderTotalCalculationService.GetTaxTotalAsync(shoppingCart, false);
            var taxTotal = Math.Round(tax, 2);

            var shippingTotal = Math.Round((await _orderTotalCalculationService.GetShoppingCartShippingTotalAsync(shoppingCart)) ?? 0, 2);

            // GetValueOrDefault turns a total that cannot be computed into 0, so the request would
            // then carry an amount of 0. Math.Round uses banker's rounding by default, so 10.125
            // becomes 10.12 and 10.135 becomes 10.14.
            var (shoppingCartTotal, _, _, _, _, _) = await _orderTotalCalculationService.GetShoppingCartTotalAsync(shoppingCart);
            var orderTotal = Math.Round(shoppingCartTotal.GetValueOrDefault(), 2);

            string storeLocation = _webHelper.GetStoreLocation();
            string returnurl = "";
            // The route segment is appended directly to the store location, so that location must
            // end with a slash for the return URL to be well formed.
            if (_billdeskPaymentSettings.ChildWindow)
            {
                returnurl = storeLocation + "Plugins/Billdesk/BilldeskAutoClose";
            }
            else
            {
                returnurl = storeLocation + "Plugins/Billdesk/ProcessPaymentWithoutChildWindow";
            }                

            try
            {
                // A new HttpClient is created for each call and disposed when the using block
                // ends.
                using (var client = new HttpClient())
                {
                    
                    // ServicePointManager.SecurityProtocol is static, so this assignment changes
                    // the setting for the whole process, not just this request.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    // orderid is "ORD" followed by the current Unix time in milliseconds, so two
                    // requests in the same millisecond would produce the same id. order_date is
                    // UTC time with a literal Z suffix. The device block is the same constant set
                    // of values on every request.
                    var payload = new 
                    {
                        mercid=_billdeskPaymentSettings.MerchantId,
                        orderid = "ORD"+DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString(),
                        amount = orderTotal,
                        order_date = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
                        currency = currency_val,
                        ru = returnurl,
                        additional_info = new {
                            additional_info1="Details1",
                            additional_info2="Details2",
                        },
                        itemcode = _billdeskPaymentSettings.Itemcode,
                        device=new {
                            init_channel="internet",
                            ip="203.0.113.92",
                            mac="11-AC-58-21-1B-AA",
                            imei="990000112233445",
                            user_agent="Mozilla/5.0",
                            accept_header="text/html",
                            fingerprintid="61b12c18b5d0cf901be34a23ca64bb19"
                        }
                    };                    
                    // These entries are added to the JWS protected header alongside the algorithm,
                    // so the gateway receives the client id inside the signed token.
                    var headers = new Dictionary<string, object>
                        {
                            { "clientid", _billdeskPaymentSettings.ClientId  }
                        };

                    string secretKey = _billdeskPaymentSettings.MerchantKey;
                    // HS256 is a symmetric HMAC, so the same UTF-8 bytes of the merchant key both
                    // sign this request and verify the gateway's reply below.
                    Jwk key = new Jwk(Encoding.UTF8.GetBytes(secretKey));

                    string token = JWT.Encode(payload, key, JwsAlgorithm.HS256, headers);
                                    
                    // The body is the compact JWS string itself, not JSON, which is why both
                    // Accept and Content-Type are set to application/jose.
                    client.DefaultRequestHeaders.Add("Accept", "application/jose");
                    HttpContent _Body = new StringContent(token);
                    _Body.Headers.ContentType = new MediaTypeHeaderValue("application/jose");
                    // The trace id is another millisecond timestamp. BD-Timestamp uses the
                    // server's local clock, while order_date above uses UTC, so the two differ on
                    // a server that is not set to UTC.
                    string traceid = DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString();
                    
                    string bdTimestamp = System.DateTime.Now.ToString("yyyyMMddHHmmss");                    
                    _Body.Headers.Add("BD-Traceid", traceid);
                    _Body.Headers.Add("BD-Timestamp", bdTimestamp);

                    string url ="";
                    // Environment must equal "UAT" exactly to use the configured UAT base URL,
                    // which must end with a slash. Any other value, including null or a different
                    // case, selects the production endpoint.
                    if(_billdeskPaymentSettings.Environment == "UAT"){
                        url = _billdeskPaymentSettings.UatUrl + "u2/payments/ve1_2/orders/create";
                    }else{
                       url = "https://api.billdesk.com/payments/ve1_2/orders/create"; 
                    }
                    // The HTTP status code is not checked. Whatever body comes back goes to
                    // JWT.Decode, which throws if the body is not a JWS or the signature fails,
                    // and the catch block below handles that.
                    HttpResponseMessage response = await client.PostAsync(url, _Body);
                    var result = response.Content.ReadAsStringAsync().Result;
                    
                    string pgresponse = JWT.Decode(result, key, JwsAlgorithm.HS256);
                    
                    // pgresponse is already JSON text, and passing it to Json serializes it again
                    // as a string, so the caller receives a quoted JSON string that it must parse
                    // a second time.
                    return Json(pgresponse);
                }
            }
            catch (Exception e)
            {
                // Only the exception's text is carried into the new NopException; the original
                // exception is not attached as an inner exception, so its stack trace survives
                // only inside the message.
                await _logger.InformationAsync("Exception occured on create order: " + e?.ToString());
                throw new NopException("Exception occured on create order: " + e?.ToString());
            }
        }

        /// <summary>
        /// The amount is taken as given in total and is not recomputed from the order. The handlers
        /// later compare the gateway's charge_amount with the stored order total, so a value that
        /// differs from that total makes them throw.
        /// </summary>
        public async Task<IActionResult> CreateOrderChildwindow(string orderid, decimal total, string noporderid)
        {
            
            await _logger.InformationAsync("Inside CreateOrderChildwindow method: "+noporderid);
            // As in CreateOrder, the primary currency must load and must be one of the mapped
            // codes for currency_val to be set.
            Currency currency = await _currencyService.GetCurrencyByIdAsync(_currencySettings.PrimaryStoreCurrencyId) ??
                                    throw new NopException("Primary store currency cannot be loaded");
            string currency_val = "";
            
            var arr = new Dictionary<string, int>();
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
                if (c.Key == currency.CurrencyCode)
                    currency_val = c.Value.ToString();
            }

            string storeLocation = _webHelper.GetStoreLocation();
            string returnurl = "";
            // The return URL again depends on the child-window flag, and the chosen route receives
            // the gateway's signed transaction response.
            if (_billdeskPaymentSettings.ChildWindow)
            {
                returnurl = storeLocation + "Plugins/Billdesk/BilldeskAutoClose";
            }
            else
            {
                returnurl = storeLocation + "Plugins/Billdesk/ProcessPaymentWithoutChildWindow";
            }

            

            try
            {
                using (var client = new HttpClient())
                {
                    
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    // These constant marker strings travel in additional_info3 to additional_info5
                    // and are not read back by either response handler.
                    var bd_version= "_bd_plugin_version_1.0.3";
                    var nopcommerce_version= "_bd_platform_nopcommerce_4.50.1";
                    
                    // additional_info1 and additional_info2 must round-trip unchanged. The
                    // handlers parse additional_info1 as a GUID and compare additional_info2 with
                    // the order's numeric id as text.
                    var payload = new 
                    {
                        mercid=_billdeskPaymentSettings.MerchantId,
                        orderid = "ORD"+DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString(),
                        amount = total,
                        order_date = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
                        currency = currency_val,
                        ru = returnurl,
                        additional_info = new {
                            additional_info1=orderid,
                            additional_info2=noporderid,
                            additional_info3=nopcommerce_version,
                            additional_info4=bd_version,
                            additional_info5="_bd_source_ecomplugin_nopcommerce",
                        },
                        itemcode = _billdeskPaymentSettings.Itemcode,
                        device=new {
                            init_channel="internet",
                            ip="203.0.113.92",
                            mac="11-AC-58-21-1B-AA",
                            imei="990000112233445",
                            user_agent="Mozilla/5.0",
                            accept_header="text/html",
                            fingerprintid="61b12c18b5d0cf901be34a23ca64bb19"
                        }
                    };          
                    var headers = new Dictionary<string, object>
                        {
                            { "clientid", _billdeskPaymentSettings.ClientId  }
                        };

                    string secretKey = _billdeskPaymentSettings.MerchantKey;
                    Jwk key = new Jwk(Encoding.UTF8.GetBytes(secretKey));

                    // Signed with the same key, algorithm and clientid header as in CreateOrder,
                    // so both paths produce tokens of the same shape.
                    string token = JWT.Encode(payload, key, JwsAlgorithm.HS256, headers);
                                    
                    client.DefaultRequestHeaders.Add("Accept", "application/jose");
                    HttpContent _Body = new StringContent(token);
                    _Body.Headers.ContentType = new MediaTypeHeaderValue("application/jose");
                    string traceid = DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString();
                    
                    string bdTimestamp = System.DateTime.Now.ToString("yyyyMMddHHmmss");                    
                    _Body.Headers.Add("BD-Traceid", traceid);
                    _Body.Headers.Add("BD-Timestamp", bdTimestamp);

                    // Endpoint selection follows the same exact-match rule on "UAT" as in
                    // CreateOrder.
                    string url ="";
                    if(_billdeskPaymentSettings.Environment == "UAT"){
                        url = _billdeskPaymentSettings.UatUrl + "u2/payments/ve1_2/orders/create";
                    }else{
                       url = "https://api.billdesk.com/payments/ve1_2/orders/create"; 
                    }
                    HttpResponseMessage response = await client.PostAsync(url, _Body);
                    var result = response.Content.ReadAsStringAsync().Result;
                    
                    // Decoding throws on a bad signature or a non-JWS body, and the catch below
                    // logs and rethrows that error.
                    string pgresponse = JWT.Decode(result, key, JwsAlgorithm.HS256);
                    
                    return Json(pgresponse);
                }
            }
            catch (Exception e)
            {
                await _logger.InformationAsync("Exception occured on create order: " + e?.ToString());
                throw new NopException("Exception occured on create order: " + e?.ToString());
            }
        }
        /// <summary>
        /// Looks up the order by its custom order number and hands the view the settings plus three
        /// values: the order GUID as "orderid", the numeric order id as "noporderid" and the total
        /// text exactly as it arrived in shippingcarttotal.
        /// </summary>
        [HttpGet]
        [AuthorizeAdmin(false)]
        public async Task<IActionResult> ProcessOrder(string customorderid, string shippingcarttotal, string storeLocation) 
        {
            // If no order is returned for customorderid, reading OrderGuid on the next line
            // throws.
            Order order = await _orderService.GetOrderByCustomOrderNumberAsync(customorderid);
            string txref = order.OrderGuid.ToString();
           
            ViewData["env"] = _billdeskPaymentSettings.Environment;
            ViewData["childwindow"] = _billdeskPaymentSettings.ChildWindow;
            ViewData["merchantid"] = _billdeskPaymentSettings.MerchantId;
            ViewData["merchantkey"] = _billdeskPaymentSettings.MerchantKey;
            ViewData["clientid"] = _billdeskPaymentSettings.ClientId;
            ViewData["merchantlogo"] = _billdeskPaymentSettings.MerchantLogo;
            ViewData["paymentcategory"] = _billdeskPaymentSettings.PaymentCategory;
            ViewData["retrycount"] = _billdeskPaymentSettings.Retrycount;
            ViewData["orderid"] = txref;            
            // The total is passed through as text without parsing or checking against the order.
            ViewData["total"] = shippingcarttotal;
            ViewData["url"] = storeLocation;
            ViewData["noporderid"] = order.Id;
            return View("~/Plugins/Payments.Billdesk/Views/PaymentInfochildwindow.cshtml");
        }

        /// <summary>
        /// Handles the form post from the gateway. The form must contain a transaction_response
        /// field holding the signed JWS.
        /// </summary>
        public async Task<IActionResult> GetData() 
        {
            string transaction_response = "";
            string status = "";
            // Each form field is logged. The status check sits inside the loop, so it throws as
            // soon as a status field equal to "111" has been read, even before later fields are
            // logged.
            foreach (var keyval in Request.Form)
            {
                await _logger.InformationAsync("keyval: "+keyval.Key+" keyvalue: "+keyval.Value);
                if (keyval.Key == "transaction_response") {
                    transaction_response = keyval.Value;
                } else if (keyval.Key == "status") {
                    status = keyval.Value;
                }

                if(status == "111"){
                    throw new NopException($"SDK Model closed by user.");
                }
            }
            await _logger.InformationAsync("Transation response: " + transaction_response);
            string secretKey = _billdeskPaymentSettings.MerchantKey;
            Jwk key = new Jwk(Encoding.UTF8.GetBytes(secretKey));
            // Verifies the HMAC with the merchant key before any field is trusted. A tampered,
            // empty or missing transaction_response makes Decode throw.
            string pgresponse = JWT.Decode(transaction_response, key, JwsAlgorithm.HS256);
            // The JObject indexer returns null for a missing key, so calling ToString on any
            // absent field, including a missing additional_info object, throws.
            JObject jobject = JObject.Parse(pgresponse);
            string auth_status=jobject["auth_status"].ToString();
            string orderId=jobject["orderid"].ToString();
            string transactionid=jobject["transactionid"].ToString();
            string transaction_date=jobject["transaction_date"].ToString();            
            string guid=jobject["additional_info"]["additional_info1"].ToString();
            string noporderid=jobject["additional_info"]["additional_info2"].ToString();
            await _logger.InformationAsync("noporderid: "+noporderid);
            string currency=jobject["currency"].ToString();
            string amount=jobject["charge_amount"].ToString();
            await _logger.InformationAsync("Amount: "+amount);
            await _logger.InformationAsync("transaction_date: "+transaction_date);
            // DateTimeOffset.Parse uses the current culture and throws a FormatException if
            // transaction_date cannot be parsed.
            DateTimeOffset dateTimeOffset = DateTimeOffset.Parse(transaction_date);
            
            ProcessPaymentRequest paymentRequest = new ProcessPaymentRequest();
            string status_mess = "";
            // Three auth_status values are mapped to messages; for any other value, status_mess
            // stays empty.
            if(auth_status == "0300"){
                status_mess = "Payment Success";
            }else if(auth_status == "0002"){
                status_mess = "Payment Pending";
            }else if(auth_status == "0399"){
                status_mess = "Payment Cancelled";
            }
            paymentRequest.CustomValues["Status"]=status_mess;
            paymentRequest.CustomValues["Order Id"]=orderId;
            paymentRequest.CustomValues["Transaction Id"]=transactionid;
            paymentRequest.CustomValues["Transaction Date"]=transaction_date;
            
            // additional_info1 must be a GUID string, and a malformed value is reported as a
            // NopException carrying the parse error text.
            Guid ownerIdGuid = Guid.Empty;
            try
                {
                    ownerIdGuid = new Guid(guid);
                }
                catch (Exception e)
                {
                    throw new NopException($"Could not find an GUID {e}");
                }
            // A GUID that matches no order ends the request with a NopException.
            var order = await _orderService.GetOrderByGuidAsync(ownerIdGuid) ?? throw new NopException($"Could not find an order {ownerIdGuid}");
        
            if (order == null)
            {
                    throw new NopException($"Could not find an order ");
            }
            // The order total is formatted with invariant culture and exactly two decimals, and
            // this text must equal charge_amount character for character. For example, an order
            // total of 1250.5 becomes "1250.50", so a charge_amount of "1250.50" matches while
            // "1250.5" does not and falls through to the final throw. The order's id must also
            // equal additional_info2.
            string samount= order.OrderTotal.ToString("0.00", CultureInfo.InvariantCulture);
            if(samount == amount && order.Id.ToString() == noporderid){
                // The stored date keeps the parsed clock time up to the seconds and then always
                // appends "+05:30", whatever offset the parsed value had. For example, a parsed
                // time of 10:15:30 is stored with a time part of "T10:15:30+05:30".
                StoreBilldeskTransationData record = new StoreBilldeskTransationData()
                {
                    noporderid = order.Id,
                    orderid = orderId,
                    transactionid = transactionid,
                    transaction_date = dateTimeOffset.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'+'")+"05:30",
                    currency = currency,
                    amount = amount,
                    refund_transactionid="",
                };

                // The record is inserted before the status is examined. Every response that
                // matches the order is therefore stored from here, including pending, failed and
                // unrecognized statuses.
                await _billdeskDataTrackerService.InsertBilldeskData(record);
                if(auth_status == "0300"){
                    await _orderService.InsertOrderNoteAsync(new OrderNote
                    {
                        OrderId =order.Id,
                        Note = "Payment Success",
                        DisplayToCustomer = false,
                        CreatedOnUtc = DateTime.UtcNow
                    });
                    // The order is only marked paid, and the transaction id only stored and saved,
                    // when CanMarkOrderAsPaid allows it; when it does not, the success note is
                    // still added.
                    if (_orderProcessingService.CanMarkOrderAsPaid(order))
                    {
                        await _orderProcessingService.MarkOrderAsPaidAsync(order);
                        order.AuthorizationTransactionId = transactionid;
                        await _orderService.UpdateOrderAsync(order);
                    }
                    // Success sends the customer to the CheckoutCompleted route for this order id.
                    return RedirectToRoute("CheckoutCompleted", new { orderId = order.Id });
                }else if(auth_status == "0002"){
                    // A pending response adds a private note and returns the customer to the home
                    // page instead of the completed page.
                    await _orderService.InsertOrderNoteAsync(new OrderNote
                    {
                        OrderId =order.Id,
                        Note = "Payment Pending",
                        DisplayToCustomer = false,
                        CreatedOnUtc = DateTime.UtcNow
                    });
                    order.AuthorizationTransactionId = transactionid;
                    return RedirectToAction("Index", "Home", new { area = string.Empty }); 
                    
                }else if(auth_status == "0399"){
                    // A cancelled response is noted as "Payment Fail" and also returns the
                    // customer to the home page.
                    await _orderService.InsertOrderNoteAsync(new OrderNote
                    {
                        OrderId =order.Id,
                        Note = "Payment Fail",
                        DisplayToCustomer = false,
                        CreatedOnUtc = DateTime.UtcNow
                    });
                    order.AuthorizationTransactionId = transactionid;
                    return RedirectToAction("Index", "Home", new { area = string.Empty }); 
                }
            }
            // Reached when the amount or order id does not match, or when auth_status is none of
            // the three handled values.
            throw new NopException("Could not find an transaction details ");
        }
        /// <summary>
        /// Follows the same verification, order lookup, amount and id matching, record insert and
        /// status branching as GetData. It takes transaction_response as a bound parameter instead
        /// of scanning the form, and it has no status "111" check.
        /// </summary>
        public async Task<IActionResult> procespaymentresponse(string transaction_response) 
        {
            
            // The raw signed token is logged before it is decoded.
            await _logger.InformationAsync("Transation response in procespaymentresponse function : " + transaction_response);
            string secretKey = _billdeskPaymentSettings.MerchantKey;
            Jwk key = new Jwk(Encoding.UTF8.GetBytes(secretKey));
            // The signature is verified with the merchant key, and an invalid token throws here
            // before any field is read.
            string pgresponse = JWT.Decode(transaction_response, key, JwsAlgorithm.HS256);
            JObject jobject = JObject.Parse(pgresponse);
            string auth_status=jobject["auth_status"].ToString();
            string orderId=jobject["orderid"].ToString();
            string transactionid=jobject["transactionid"].ToString();
            string transaction_date=jobject["transaction_date"].ToString();            
            string guid=jobject["additional_info"]["additional_info1"].ToString();
            string noporderid=jobject["additional_info"]["additional_info2"].ToString();
            await _logger.InformationAsync("noporderid: "+noporderid);
            string currency=jobject["currency"].ToString();
            string amount=jobject["charge_amount"].ToString();
            await _logger.InformationAsync("Amount: "+amount);
            await _logger.InformationAsync("transaction_date: "+transaction_date);
            // Parsing uses the current culture, as in GetData, so a value that cannot be parsed
            // throws.
            DateTimeOffset dateTimeOffset = DateTimeOffset.Parse(transaction_date);
            
            Guid ownerIdGuid = Guid.Empty;
            try
                {
                    ownerIdGuid = new Guid(guid);
                }
                catch (Exception e)
                {
                    throw new NopException($"Could not find an GUID {e}");
                }
            // The order is found only through the GUID carried in additional_info1.
            var order = await _orderService.GetOrderByGuidAsync(ownerIdGuid) ?? throw new NopException($"Could not find an order {ownerIdGuid}");
        
            if (order == null)
            {
                    throw new NopException($"Could not find an order ");
            }
            // The amount and id matching follows the same exact two-decimal text rule as in
            // GetData.
            string samount= order.OrderTotal.ToString("0.00", CultureInfo.InvariantCulture);
            if(samount == amount && order.Id.ToString() == noporderid){
                StoreBilldeskTransationData record = new StoreBilldeskTransationData()
                {
                    noporderid = order.Id,
                    orderid = orderId,
                    transactionid = transactionid,
                    transaction_date = dateTimeOffset.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'+'")+"05:30",
                    currency = currency,
                    amount = amount,
                    refund_transactionid="",
                };

                // As in GetData, the tracking record is inserted for every matched response before
                // the status is checked.
                await _billdeskDataTrackerService.InsertBilldeskData(record);
                if(auth_status == "0300"){
                    await _orderService.InsertOrderNoteAsync(new OrderNote
                    {
                        OrderId =order.Id,
                        Note = "Payment Success",
                        DisplayToCustomer = false,
                        CreatedOnUtc = DateTime.UtcNow
                    });
                    // Marking the order paid and saving the transaction id both depend on
                    // CanMarkOrderAsPaid returning true.
                    if (_orderProcessingService.CanMarkOrderAsPaid(order))
                    {
                        await _orderProcessingService.MarkOrderAsPaidAsync(order);
                        order.AuthorizationTransactionId = transactionid;
                        await _orderService.UpdateOrderAsync(order);
                    }
                    // Success redirects to the Completed action of the Checkout controller rather
                    // than to a named route.
                    return RedirectToAction("Completed", "Checkout", new { orderId = order.Id });
                }else if(auth_status == "0002"){
                    await _orderService.InsertOrderNoteAsync(new OrderNote
                    {
                        OrderId =order.Id,
                        Note = "Payment Pending",
                        DisplayToCustomer = false,
                        CreatedOnUtc = DateTime.UtcNow
                    });
                    order.AuthorizationTransactionId = transactionid;
                    return RedirectToAction("Index", "Home", new { area = string.Empty }); 
                    
                }else if(auth_status == "0399"){
                    await _orderService.InsertOrderNoteAsync(new OrderNote
                    {
                        OrderId =order.Id,
                        Note = "Payment Fail",
                        DisplayToCustomer = false,
                        CreatedOnUtc = DateTime.UtcNow
                    });
                    order.AuthorizationTransactionId = transactionid;
                    return RedirectToAction("Index", "Home", new { area = string.Empty }); 
                }
            }
            // Unmatched amounts or ids, and unrecognized statuses, end here with a NopException.
            throw new NopException("Could not find an transaction details ");
        }
    }
}
