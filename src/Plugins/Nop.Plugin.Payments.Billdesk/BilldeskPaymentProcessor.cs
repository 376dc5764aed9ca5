/*
 * Connects nopCommerce's checkout, order and refund flow to the Billdesk gateway as a redirection
 * payment method. Placing an order charges nothing; PostProcessPaymentAsync then redirects the
 * browser to the plugin's ProcessOrder route with the order number and total, and
 * GetPaymentInfoAsync turns the gateway's signed transaction response form into custom values on
 * the payment request. Refunds go straight to the gateway API as an HS256-signed JWS built from
 * the transaction row the tracker service holds for the order, and a successful status writes the
 * gateway refund id back onto that row. Signing and verification use the merchant key from
 * settings, and the method stays hidden at checkout until merchant id, key, client id and item
 * code are filled in.
 */
using System.Globalization;
using System.Net;
using System.Text;
using Jose;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Routing;
using Newtonsoft.Json.Linq;
using Nop.Core;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Plugin.Payments.Billdesk.Domain;
using Nop.Plugin.Payments.Billdesk.Services;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Plugins;
using Nop.Services.Tax;
using IOrderService = Nop.Services.Orders.IOrderService;
using PaymentSettings = Nop.Core.Domain.Payments.PaymentSettings;

namespace Nop.Plugin.Payments.Billdesk;

/// <summary>
/// Billdesk payment processor
/// </summary>
public class BilldeskPaymentProcessor : BasePlugin, IPaymentMethod
{
    #region Fields

    private readonly CurrencySettings _currencySettings;
    private readonly IAddressService _addressService;
    private readonly ICheckoutAttributeParser _checkoutAttributeParser;
    private readonly ICountryService _countryService;
    private readonly ICurrencyService _currencyService;
    private readonly ICustomerService _customerService;
    private readonly IGenericAttributeService _genericAttributeService;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly ILocalizationService _localizationService;
    private readonly IOrderService _orderService;
    private readonly IPaymentService _paymentService;
    private readonly Nop.Services.Catalog.IProductService _productService;
    private readonly ISettingService _settingService;
    private readonly IStateProvinceService _stateProvinceService;
    private readonly ITaxService _taxService;
    private readonly IWebHelper _webHelper;
    private readonly IUrlHelperFactory _urlHelperFactory;
    private readonly IActionContextAccessor _actionContextAccessor;
    private readonly PaymentSettings _paymentSettings;
    private readonly WidgetSettings _widgetSettings;
    private readonly BilldeskPaymentSettings _BilldeskPaymentSettings;
    private readonly IOrderTotalCalculationService _orderTotalCalculationService;
    private readonly ILogger _logger;
    /// <summary>
    /// Read for the merchant key, which is the HMAC secret for every token signed or verified here,
    /// and for the merchant id, client id, environment and UAT base address.
    /// </summary>
    private readonly BilldeskPaymentSettings _billdeskPaymentSettings;
    private readonly IOrderProcessingService _orderProcessingService;
    /// <summary>
    /// Holds the per-order gateway transaction rows that RefundAsync reads and then updates with
    /// the refund id.
    /// </summary>
    private readonly IBilldeskDataTrackerService _billdeskDataTrackerService;
    #endregion

    #region Ctor

    /// <summary>
    /// Resolved by dependency injection; the constructor only stores the services and settings and
    /// does no other work.
    /// </summary>
    public BilldeskPaymentProcessor(
        CurrencySettings currencySettings,
        IAddressService addressService,
        ICheckoutAttributeParser checkoutAttributeParser,
        ICountryService countryService,
        ICurrencyService currencyService,
        ICustomerService customerService,
        IGenericAttributeService genericAttributeService,
        IHttpContextAccessor httpContextAccessor,
        ILocalizationService localizationService,
        IOrderService orderService,
        IPaymentService paymentService,
        Nop.Services.Catalog.IProductService productService,
        ISettingService settingService,
        IStateProvinceService stateProvinceService,
        ITaxService taxService,
        IWebHelper webHelper,
        IUrlHelperFactory urlHelperFactory,
        IActionContextAccessor actionContextAccessor,
        PaymentSettings paymentSettings,
        WidgetSettings widgetSettings,
        BilldeskPaymentSettings BilldeskPaymentSettings,
        IOrderTotalCalculationService orderTotalCalculationService,
        ILogger logger,
        BilldeskPaymentSettings billdeskPaymentSettings,
        IOrderProcessingService orderProcessingService,
        IBilldeskDataTrackerService billdeskDataTrackerService)
    {
        _currencySettings = currencySettings;
        _addressService = addressService;
        _checkoutAttributeParser = checkoutAttributeParser;
        _countryService = countryService;
        _currencyService = currencyService;
        _customerService = customerService;
        _genericAttributeService = genericAttributeService;
        _httpContextAccessor = httpContextAccessor;
        _localizationService = localizationService;
        _orderService = orderService;
        _paymentService = paymentService;
        _productService = productService;
        _settingService = settingService;
        _stateProvinceService = stateProvinceService;
        _taxService = taxService;
        _webHelper = webHelper;
        _urlHelperFactory = urlHelperFactory;
        _actionContextAccessor = actionContextAccessor;
        _paymentSettings = paymentSettings;
        _widgetSettings = widgetSettings;
        _BilldeskPaymentSettings = BilldeskPaymentSettings;
        _orderTotalCalculationService = orderTotalCalculationService;
        _logger = logger;
        _billdeskPaymentSettings = billdeskPaymentSettings;
        _orderProcessingService = orderProcessingService;
        _billdeskDataTrackerService = billdeskDataTrackerService;
    }
    #endregion
    #region Methods

    /// <summary>
    /// Process a payment
    /// </summary>
    /// <param name="processPaymentRequest">Payment info required for an order processing</param>
    /// <returns>Process payment result</returns>
    public Task<ProcessPaymentResult> ProcessPaymentAsync(ProcessPaymentRequest processPaymentRequest)
    {
        // Nothing is charged here: the order is placed with no errors, and payment happens on the
        // gateway side after the redirect in PostProcessPaymentAsync.
        return Task.FromResult(new ProcessPaymentResult());
    }

    /// <summary>
    /// Post process payment (used by payment gateways that require redirecting to a third-party URL)
    /// </summary>
    /// <param name="postProcessPaymentRequest">Payment info required for an order processing</param>
    public async Task PostProcessPaymentAsync(PostProcessPaymentRequest postProcessPaymentRequest)
    {
        await _logger.InformationAsync("Inside PostProcessPaymentAsync method");
        // The ProcessOrder route receives the custom order number, not the database id.
        var customorderid = postProcessPaymentRequest.Order.CustomOrderNumber;
        // Invariant culture keeps a dot as the decimal separator, so a total of 1234.50 is sent as
        // "1234.50" even on a server whose culture would write "1234,50".
        var shoppingCartTotal = postProcessPaymentRequest.Order.OrderTotal.ToString(CultureInfo.InvariantCulture);
        await _logger.InformationAsync("Cart total: " + shoppingCartTotal);

        // The store location is used as the base of the redirect address and is also passed along
        // in the query string.
        var storeLocation = _webHelper.GetStoreLocation();
        var url = $"{storeLocation}Plugins/Billdesk/ProcessOrder?customorderid={customorderid}&shippingcarttotal={shoppingCartTotal}&storeLocation={storeLocation}";
        // Sends the browser to the plugin's own ProcessOrder route rather than to the gateway
        // directly.
        _httpContextAccessor.HttpContext.Response.Redirect(url);
    }

    /// <summary>
    /// Returns a value indicating whether payment method should be hidden during checkout
    /// </summary>
    /// <param name="cart">Shoping cart</param>
    /// <returns>true - hide; false - display.</returns>
    public Task<bool> HidePaymentMethodAsync(IList<ShoppingCartItem> cart)
    {
        //you can put any logic here
        //for example, hide this payment method if all products in the cart are downloadable
        //or hide this payment method if current customer is from certain country

        var hidePaymentMethod = !ServiceManager.IsConfigured(_billdeskPaymentSettings);

        // InstallAsync saves these four settings empty, so a fresh install stays hidden at
        // checkout until the admin enters merchant id, merchant key, client id and item code.
        return Task.FromResult(hidePaymentMethod);
    }

    /// <summary>
    /// Captures payment
    /// </summary>
    /// <param name="capturePaymentRequest">Capture payment request</param>
    /// <returns>Capture payment result</returns>
    public Task<CapturePaymentResult> CaptureAsync(CapturePaymentRequest capturePaymentRequest)
    {
        // Matches SupportCapture being false; the error is returned in the result instead of being
        // thrown.
        return Task.FromResult(new CapturePaymentResult
        {
            Errors = new[] { "Capture method not supported" }
        });
    }

    /// <summary>
    /// Gets additional handling fee
    /// </summary>
    /// <param name="cart">Shoping cart</param>
    /// <returns>Additional handling fee</returns>
    public Task<decimal> GetAdditionalHandlingFeeAsync(IList<ShoppingCartItem> cart)
    {
        // No extra fee is added to the order total for this method.
        return Task.FromResult(decimal.Zero);
    }

    /// <summary>
    /// Voids a payment
    /// </summary>
    /// <param name="voidPaymentRequest">Request</param>
    /// <returns>Result</returns>
    public Task<VoidPaymentResult> VoidAsync(VoidPaymentRequest voidPaymentRequest)
    {
        // Matches SupportVoid being false; the error is returned rather than thrown.
        return Task.FromResult(new VoidPaymentResult
        {
            Errors = new[] { "Void method not supported" }
        });
    }

    /// <summary>
    /// Gets a value indicating whether customers can complete a payment after order is placed but not completed (for redirection payment methods)
    /// </summary>
    /// <param name="order">Order</param>
    /// <returns>Result</returns>
    public Task<bool> CanRePostProcessPaymentAsync(Order order)
    {
        //here you can put some validation code
        //to show or hide 'Pay Now' link on the order details page
        return Task.FromResult(true);
    }

    /// <summary>
    /// Process recurring payment
    /// </summary>
    /// <param name="processPaymentRequest">Payment info required for an order processing</param>
    /// <returns>Process payment result</returns>
    public Task<ProcessPaymentResult> ProcessRecurringPaymentAsync(ProcessPaymentRequest processPaymentRequest)
    {
        // Matches RecurringPaymentType.NotSupported.
        return Task.FromResult(new ProcessPaymentResult { Errors = new[] { "Recurring payment not supported" } });
    }

    /// <summary>
    /// Refunds a payment
    /// </summary>
    /// <param name="refundPaymentRequest">Request</param>
    /// <returns>Result</returns>
    public async Task<RefundPaymentResult> RefundAsync(RefundPaymentRequest refundPaymentRequest)
    {
        // Uses the newest tracker row for the order. These lookups run outside the try block, so
        // their exceptions reach the caller as they are and are not wrapped in a NopException.
        var billdeskdata = await _billdeskDataTrackerService.GetByOrderId(refundPaymentRequest.Order.Id);
        if (billdeskdata == null)
            throw new ArgumentException("No record found with the specified id");

        var order = await _orderService.GetOrderByIdAsync(refundPaymentRequest.Order.Id);

        if (order == null)
            throw new ArgumentException("No order found with the specified id");

        string MerchantId = _billdeskPaymentSettings.MerchantId;

        try
        {
            using var client = new HttpClient();
            // Sets TLS 1.2 through the process-wide ServicePointManager setting before the request
            // is made.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // The transaction id, gateway order id, date, amount and currency come from the
            // tracker row; refund_amount is the amount nopCommerce asks to refund, and
            // merc_refund_ref_no is "ORD" followed by the current Unix time in milliseconds.
            var payload = new
            {
                transactionid = billdeskdata.transactionid,
                orderid = billdeskdata.orderid,
                mercid = MerchantId,
                transaction_date = billdeskdata.transaction_date,
                txn_amount = billdeskdata.amount,
                refund_amount = refundPaymentRequest.AmountToRefund,
                currency = billdeskdata.currency,
                merc_refund_ref_no = "ORD" + DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString()
            };
            // The client id travels in the JWS header, not in the payload.
            var headers = new Dictionary<string, object>
            {
                { "clientid", _billdeskPaymentSettings.ClientId }
            };
            var secretKey = _billdeskPaymentSettings.MerchantKey;
            // The UTF-8 bytes of the merchant key form the symmetric HMAC key, so this same key
            // signs the request and verifies the gateway's reply.
            var key = new Jwk(Encoding.UTF8.GetBytes(secretKey));
            // Produces a compact JWS signed with HS256; the request body is this token text, not
            // plain JSON.
            string token = JWT.Encode(payload, key, JwsAlgorithm.HS256, headers);
            // Accept and Content-Type both use application/jose because the request and the
            // response bodies are both signed tokens.
            client.DefaultRequestHeaders.Add("Accept", "application/jose");
            var _Body = new StringContent(token);
            _Body.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/jose");
            // BD-Traceid reuses the Unix time in milliseconds, and BD-Timestamp is local time
            // written as 14 digits, from year down to seconds.
            var traceid = DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString();
            var bdTimestamp = DateTime.Now.ToString("yyyyMMddHHmmss");
            _Body.Headers.Add("BD-Traceid", traceid);
            _Body.Headers.Add("BD-Timestamp", bdTimestamp);
            string url = "";
            // Exact, case-sensitive match: only "UAT" selects the test gateway; any other value,
            // including the empty value saved at install, goes to the fixed production address.
            if (_billdeskPaymentSettings.Environment == "UAT")
            {
                // UatUrl is concatenated directly with the path, so it must end with a slash, as
                // its default does.
                url = _billdeskPaymentSettings.UatUrl + "u2/payments/ve1_2/refunds/create";
            }
            else
            {
                url = "https://api.billdesk.com/payments/ve1_2/refunds/create";
            }

            var response = await client.PostAsync(url, _Body);

            // The body is decoded whatever the HTTP status; a body that is not a token signed with
            // the same key makes Decode throw, and the catch below handles that.
            var result = response.Content.ReadAsStringAsync().Result;
            var pgresponse = JWT.Decode(result, key, JwsAlgorithm.HS256);

            JObject jobject = JObject.Parse(pgresponse);

            // A reply without refundid or refund_status makes the indexer return null and ToString
            // throw, which also ends in the catch.
            var refundid = jobject["refundid"].ToString();
            var refund_status = jobject["refund_status"].ToString();

            await _logger.InformationAsync("refundid: " + refundid);
            await _logger.InformationAsync("refund_status: " + refund_status);

            // Only this exact status string counts as a completed refund; any other value leaves
            // the order Paid and puts the status in the error message.
            if (refund_status == "0699")
            {
                // The row is read again and copied into a new entity with the same Id, so the
                // update overwrites that row with the copied fields plus the new
                // refund_transactionid.
                var refunddata = await _billdeskDataTrackerService.GetByOrderId(refundPaymentRequest.Order.Id);

                var record = new StoreBilldeskTransationData()
                {
                    Id = refunddata.Id,
                    noporderid = refunddata.noporderid,
                    orderid = refunddata.orderid,
                    transactionid = refunddata.transactionid,
                    transaction_date = refunddata.transaction_date,
                    currency = refunddata.currency,
                    amount = refunddata.amount,
                    refund_transactionid = refundid
                };

                await _billdeskDataTrackerService.UpdateBilldeskData(record);

                await _logger.InformationAsync("Response received from refund transation: " + pgresponse);


                // Refunded is the status for the whole order, which fits SupportPartiallyRefund
                // being false.
                return new RefundPaymentResult { NewPaymentStatus = PaymentStatus.Refunded };
            }
            else
            {
                // Returning errors instead of throwing lets nopCommerce report the failure while
                // the payment status stays Paid.
                return new RefundPaymentResult { NewPaymentStatus = PaymentStatus.Paid, Errors = new[] { "Refund failed with refund status " + refund_status } };
            }
        }
        catch (Exception e)
        {
            // Any failure in the gateway call, the decoding or the tracker update is logged at
            // information level and rethrown as a NopException that carries the full exception
            // text.
            await _logger.InformationAsync("Exception occured on refund order: " + e?.ToString());
            throw new NopException("Exception occured on refund order: " + e?.ToString());
        }
    }

    /// <summary>
    /// Cancels a recurring payment
    /// </summary>
    /// <param name="cancelPaymentRequest">Request</param>
    /// <returns>Result</returns>
    public Task<CancelRecurringPaymentResult> CancelRecurringPaymentAsync(CancelRecurringPaymentRequest cancelPaymentRequest)
    {
        return Task.FromResult(
            new CancelRecurringPaymentResult { Errors = new[] { "Recurring payment not supported" } });
    }

    /// <summary>
    /// Gets a list of validating errors from payment info model
    /// </summary>
    /// <param name="form">Form collection</param>
    /// <returns>Validating errors list</returns>
    public Task<IList<string>> ValidatePaymentFormAsync(IFormCollection form)
    {
        // No fields are checked because SkipPaymentInfo is true; only a null form is rejected.
        if (form == null)
            throw new ArgumentNullException(nameof(form));

        return Task.FromResult<IList<string>>(new List<string>());
    }
    /// <summary>
    /// Gets a payment info
    /// </summary>
    /// <param name="form">Form collection</param>
    /// <returns>Payment info</returns>
    public Task<ProcessPaymentRequest> GetPaymentInfoAsync(IFormCollection form)
    {
        var paymentInfo = new ProcessPaymentRequest();

        if (form == null)
            throw new ArgumentNullException(nameof(form));

        var pgtransaction_response = "";
        var status = "";
        bool hide_window = true;

        // Scans the posted form for the gateway's signed transaction_response and for a status
        // field; a field with several values becomes one comma-joined string through the
        // StringValues conversion.
        foreach (var keyval in form)
        {
            if (keyval.Key == "transaction_response")
            {
                pgtransaction_response = keyval.Value;
            }
            if (keyval.Key == "status")
            {
                status = keyval.Value;
            }
        }
        // A status of "111" or a missing token stops processing with the "Model closed by user."
        // exception before any decoding happens.
        if (status == "111" || pgtransaction_response == "")
        {
            throw new NopException("Model closed by user.");
        }

        string secretKey = _billdeskPaymentSettings.MerchantKey;
        var key = new Jwk(Encoding.UTF8.GetBytes(secretKey));
        // Decode checks the HS256 signature against the merchant key and throws on a mismatch, so
        // only responses signed with this merchant's key get past this line.
        string pgresponse = JWT.Decode(pgtransaction_response, key, JwsAlgorithm.HS256);

        JObject json = JObject.Parse(pgresponse);

        // Each field is required: a missing key gives a null token and ToString throws.
        var auth_status = json["auth_status"].ToString();
        var orderid = json["orderid"].ToString();
        var transactionid = json["transactionid"].ToString();
        var transaction_date = json["transaction_date"].ToString();
        var currency = json["currency"].ToString();
        var amount = json["charge_amount"].ToString();
        var status_name = "";

        // Maps three auth_status codes to display labels, e.g. "0300" becomes "Payment Success";
        // any other code leaves the status empty and does not fail.
        if (auth_status == "0300")
        {
            status_name = "Payment Success";
        }
        else if (auth_status == "0002")
        {
            status_name = "Payment Pending";
        }
        else if (auth_status == "0399")
        {
            status_name = "Payment Cancelled";
        }

        // These labels become the keys of the request's custom values, and Add throws on a key
        // already present, so each label must stay distinct.
        paymentInfo.CustomValues.Add("Status", status_name);
        paymentInfo.CustomValues.Add("Order Id", orderid);
        paymentInfo.CustomValues.Add("Transaction Id", transactionid);
        paymentInfo.CustomValues.Add("Transaction Date", transaction_date);
        paymentInfo.CustomValues.Add("Currency", currency);
        paymentInfo.CustomValues.Add("Amount", amount);
        // Window is always true here.
        paymentInfo.CustomValues.Add("Window", hide_window);

        return Task.FromResult(paymentInfo);
    }

    /// <summary>
    /// Gets a configuration page URL
    /// </summary>
    public override string GetConfigurationPageUrl()
    {
        // Builds the URL of the route named in BilldeskConstant.ConfigurationRouteName, which
        // needs the current MVC action context to be present.
        return _urlHelperFactory.GetUrlHelper(_actionContextAccessor.ActionContext)
            .RouteUrl(BilldeskConstant.ConfigurationRouteName);
    }

    /// <summary>
    /// Gets name of a view component for displaying plugin in public store
    /// </summary>
    /// <returns>View component name</returns>
    public string GetPublicViewComponentName()
    {
        // Returned as is; nopCommerce looks up the public view component by this name.
        return "Billdesk";
    }

    /// <summary>
    /// Installs the plugin
    /// </summary>
    /// <returns>A task that represents the asynchronous operation</returns>
    public override async Task InstallAsync()
    {
        //settings
        var settings = new BilldeskPaymentSettings
        {
            MerchantId = "",
            MerchantKey = "",
            ClientId = "",
            Itemcode = "",
            MerchantLogo = "",
            PaymentCategory = "",
            Environment = "",
            Retrycount = 0,
            ChildWindow = false
        };

        // Empty credentials keep HidePaymentMethodAsync returning true until the admin configures
        // the plugin; UatUrl is not set here, so it keeps its property default.
        await _settingService.SaveSettingAsync(settings);

        //locales
        await _localizationService.AddOrUpdateLocaleResourceAsync(new Dictionary<string, string>
        {
            ["Plugins.Payments.Billdesk.Fields.MerchantId"] = "Merchant Id: ",
            ["Plugins.Payments.Billdesk.Fields.MerchantId.Hint"] = "Enter your merchant id.",
            ["Plugins.Payments.Billdesk.Fields.MerchantId.Required"] = "Merchant Id is required",

            ["Plugins.Payments.Billdesk.Fields.MerchantKey"] = "Merchant Key: ",
            ["Plugins.Payments.Billdesk.Fields.MerchantKey.Hint"] = "Enter your Merchant key.",
            ["Plugins.Payments.Billdesk.Fields.MerchantKey.Required"] = "Merchant key is required",

            ["Plugins.Payments.Billdesk.Fields.ClientId"] = "Client Id: ",
            ["Plugins.Payments.Billdesk.Fields.ClientId.Hint"] = "Enter your Client Id.",
            ["Plugins.Payments.Billdesk.Fields.ClientId.Required"] = "Client Id is required",

            ["Plugins.Payments.Billdesk.Fields.Itemcode"] = "Item Code: ",
            ["Plugins.Payments.Billdesk.Fields.Itemcode.Hint"] = "Enter your Item Code.",
            ["Plugins.Payments.Billdesk.Fields.Itemcode.Required"] = "Itemcode is required",

            ["Plugins.Payments.Billdesk.Fields.MerchantLogo"] = "Merchant Logo: ",
            ["Plugins.Payments.Billdesk.Fields.MerchantLogo.Hint"] = "Entert your Merchant Logo.",

            ["Plugins.Payments.Billdesk.Fields.PaymentCategory"] = "Payment Category: ",
            ["Plugins.Payments.Billdesk.Fields.PaymentCategory.Hint"] = "Enter Payment Category.",

            ["Plugins.Payments.Billdesk.Fields.Environment"] = "Environment: ",
            ["Plugins.Payments.Billdesk.Fields.Environment.Hint"] = "Select Environment.",

            ["Plugins.Payments.Billdesk.Fields.Retrycount"] = "Retry Count: ",
            ["Plugins.Payments.Billdesk.Fields.Retrycount.Hint"] = "Select Retry Count.",

            ["Plugins.Payments.Billdesk.Fields.ChildWindow"] = "Child Window: ",
            ["Plugins.Payments.Billdesk.Fields.ChildWindow.Hint"] = "Select Child Window mode.",

            ["Plugins.Payments.Billdesk.TestPgConnectivity"] = "TEST PG CONNECTIVITY: ",

            ["Plugins.Payments.Billdesk.OrderId"] = "Billdesk order ID",
        });
        await base.InstallAsync();
    }

    /// <summary>
    /// Uninstall the plugin
    /// </summary>
    /// <returns>A task that represents the asynchronous operation</returns>
    public override async Task UninstallAsync()
    {
        // Removes the stored settings, then every locale resource whose key starts with the plugin
        // prefix, and only then runs the base uninstall.
        await _settingService.DeleteSettingAsync<BilldeskPaymentSettings>();

        //locales
        await _localizationService.DeleteLocaleResourcesAsync("Plugins.Payments.Billdesk");

        await base.UninstallAsync();
    }

    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        // A version string that fails to parse falls back to 1.00, which is below 1.09 and so
        // triggers the re-save; for example "1.05" re-saves and "1.10" skips it.
        var current = decimal.TryParse(currentVersion, NumberStyles.Any, CultureInfo.InvariantCulture, out var v)
            ? v : 1.00M;

        if (current < 1.09M)
        {
            // Loading and then saving writes every property of the settings class, so properties
            // added later, such as UatUrl, get stored with their default values.
            var settings = await _settingService.LoadSettingAsync<BilldeskPaymentSettings>();
            await _settingService.SaveSettingAsync(settings);

        }
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets a value indicating whether capture is supported
    /// </summary>
    public bool SupportCapture => false;

    /// <summary>
    /// Gets a value indicating whether partial refund is supported
    /// </summary>
    public bool SupportPartiallyRefund => false;

    /// <summary>
    /// Gets a value indicating whether refund is supported
    /// </summary>
    public bool SupportRefund => true;

    /// <summary>
    /// Gets a value indicating whether void is supported
    /// </summary>
    public bool SupportVoid => false;

    /// <summary>
    /// Gets a recurring payment type of payment method
    /// </summary>
    public RecurringPaymentType RecurringPaymentType => RecurringPaymentType.NotSupported;

    /// <summary>
    /// Gets a payment method type
    /// </summary>
    public PaymentMethodType PaymentMethodType => PaymentMethodType.Redirection;

    /// <summary>
    /// Gets a value indicating whether we should display a payment information page for this plugin
    /// </summary>
    public bool SkipPaymentInfo => true;

    /// <summary>
    /// Gets a payment method description that will be displayed on checkout pages in the public store
    /// </summary>
    public async Task<string> GetPaymentMethodDescriptionAsync()
    {
        // The literal text is passed to the localization service as a resource key.
        return await _localizationService.GetResourceAsync("Pay With Billdesk ");
    }

    /// <summary>
    /// Gets a value indicating whether to hide this plugin on the widget list page in the admin area
    /// </summary>
    public bool HideInWidgetList => true;

    #endregion
}
