// Stand-in for nopCommerce's Nop.Services: the service interfaces and payment types the Billdesk plugin uses,
// with plain in-memory implementations of the services its jobs call.
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Http;
using Nop.Core.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Services.Orders;

namespace Nop.Services
{
    /// <summary>
    /// Stands for the services the plugin only takes in its constructors and never calls
    /// </summary>
    public class UnusedService : Common.IGenericAttributeService, Common.IAddressService, Catalog.IProductService,
        Customers.ICustomerService, Tax.ITaxService, Directory.ICountryService, Directory.IStateProvinceService,
        Localization.ILanguageService, ICheckoutAttributeParser, Payments.IPaymentService, Payments.IPaymentPluginManager,
        Web.Factories.ICheckoutModelFactory
    {
    }
}

namespace Nop.Services.Common
{
    public interface IGenericAttributeService { }

    public interface IAddressService { }
}

namespace Nop.Services.Catalog
{
    public interface IProductService { }
}

namespace Nop.Services.Customers
{
    public interface ICustomerService { }
}

namespace Nop.Services.Tax
{
    public interface ITaxService { }
}

namespace Nop.Services.Directory
{
    public interface ICurrencyService
    {
        Task<Currency> GetCurrencyByIdAsync(int currencyId);
    }

    /// <summary>
    /// INR is the primary store currency, with id 1
    /// </summary>
    public class CurrencyService : ICurrencyService
    {
        public Task<Currency> GetCurrencyByIdAsync(int currencyId) =>
            Task.FromResult(currencyId == 1 ? new Currency { Id = 1, CurrencyCode = "INR" } : null);
    }

    public interface ICountryService { }

    public interface IStateProvinceService { }
}

namespace Nop.Services.Configuration
{
    public interface ISettingService
    {
        Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new();
        Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new();
        Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector,
            bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new();
        Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0)
            where T : ISettings, new();
        Task DeleteSettingAsync<T>() where T : ISettings, new();
        Task ClearCacheAsync();
    }

    /// <summary>
    /// Settings kept in memory as "settingsclass.property" per store; store 0 holds the values for all stores
    /// </summary>
    public class SettingService : ISettingService
    {
        private readonly ConcurrentDictionary<(string key, int storeId), string> _settings = new();

        private static string GetKey<T>(string propertyName) => $"{typeof(T).Name}.{propertyName}".ToLowerInvariant();

        private static string GetKey<T, TPropType>(Expression<Func<T, TPropType>> keySelector) =>
            GetKey<T>(((MemberExpression)keySelector.Body).Member.Name);

        private void SetSetting(string key, Type type, object value, int storeId) =>
            _settings[(key, storeId)] = TypeDescriptor.GetConverter(type).ConvertToInvariantString(value) ?? "";

        public Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new()
        {
            var settings = new T();
            foreach (var property in typeof(T).GetProperties())
            {
                var key = GetKey<T>(property.Name);
                if (_settings.TryGetValue((key, storeId), out var value) || _settings.TryGetValue((key, 0), out value))
                    property.SetValue(settings, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(value));
            }

            return Task.FromResult(settings);
        }

        public Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new()
        {
            foreach (var property in typeof(T).GetProperties())
                SetSetting(GetKey<T>(property.Name), property.PropertyType, property.GetValue(settings), storeId);
            return Task.CompletedTask;
        }

        public Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector,
            bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new()
        {
            if (overrideForStore || storeId == 0)
                SetSetting(GetKey(keySelector), typeof(TPropType), keySelector.Compile()(settings), storeId);
            else
                _settings.TryRemove((GetKey(keySelector), storeId), out _);
            return Task.CompletedTask;
        }

        public Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0)
            where T : ISettings, new() => Task.FromResult(_settings.ContainsKey((GetKey(keySelector), storeId)));

        public Task DeleteSettingAsync<T>() where T : ISettings, new()
        {
            foreach (var key in _settings.Keys.Where(key => key.key.StartsWith(GetKey<T>(""))))
                _settings.TryRemove(key, out _);
            return Task.CompletedTask;
        }

        public Task ClearCacheAsync() => Task.CompletedTask;
    }
}

namespace Nop.Services.Localization
{
    public interface ILocalizationService
    {
        Task<string> GetResourceAsync(string resourceKey);
        Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources);
        Task DeleteLocaleResourcesAsync(string resourceNamePrefix);
    }

    /// <summary>
    /// Locale strings of the one language, kept in memory
    /// </summary>
    public class LocalizationService : ILocalizationService
    {
        private readonly ConcurrentDictionary<string, string> _resources = new(StringComparer.OrdinalIgnoreCase);

        public Task<string> GetResourceAsync(string resourceKey) =>
            Task.FromResult(_resources.TryGetValue(resourceKey, out var value) ? value : resourceKey);

        public Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources)
        {
            foreach (var resource in resources)
                _resources[resource.Key] = resource.Value;
            return Task.CompletedTask;
        }

        public Task DeleteLocaleResourcesAsync(string resourceNamePrefix)
        {
            foreach (var key in _resources.Keys.Where(key => key.StartsWith(resourceNamePrefix, StringComparison.OrdinalIgnoreCase)))
                _resources.TryRemove(key, out _);
            return Task.CompletedTask;
        }
    }

    public interface ILanguageService { }
}

namespace Nop.Services.Logging
{
    public interface ILogger
    {
        Task InformationAsync(string message);
    }

    public class DefaultLogger : ILogger
    {
        public Task InformationAsync(string message)
        {
            // Writes to the console only, unlike nopCommerce's logger, which stores the entry in
            // its log table.
            Console.WriteLine($"info: {message}");
            return Task.CompletedTask;
        }
    }
}

namespace Nop.Services.Messages
{
    public interface INotificationService
    {
        void SuccessNotification(string message);
    }

    public class NotificationService : INotificationService
    {
        /// <summary>
        /// Prints the message at once, where nopCommerce keeps it to be shown on the next page.
        /// </summary>
        public void SuccessNotification(string message) => Console.WriteLine($"success: {message}");
    }
}

namespace Nop.Services.Security
{
    public interface IPermissionService
    {
        Task<bool> AuthorizeAsync(string permission);
    }

    public static class StandardPermissionProvider
    {
        public const string ManagePaymentMethods = "ManagePaymentMethods";
    }

    /// <summary>
    /// Grants every permission: sign-in is not rebuilt in this stand-in
    /// </summary>
    public class PermissionService : IPermissionService
    {
        public Task<bool> AuthorizeAsync(string permission) => Task.FromResult(true);
    }
}

namespace Nop.Services.Orders
{
    public interface IOrderService
    {
        Task<Order> GetOrderByIdAsync(int orderId);
        Task<Order> GetOrderByGuidAsync(Guid orderGuid);
        Task<Order> GetOrderByCustomOrderNumberAsync(string customOrderNumber);
        Task<IList<Order>> SearchOrdersAsync();
        Task InsertOrderAsync(Order order);
        Task UpdateOrderAsync(Order order);
        Task<IList<OrderNote>> GetOrderNotesByOrderIdAsync(int orderId);
        Task InsertOrderNoteAsync(OrderNote orderNote);
    }

    /// <summary>
    /// Orders and their notes, kept in memory
    /// </summary>
    public class OrderService : IOrderService
    {
        private readonly List<Order> _orders = new();
        private readonly List<OrderNote> _orderNotes = new();

        private Task<Order> FindAsync(Func<Order, bool> predicate)
        {
            lock (_orders)
                return Task.FromResult(_orders.FirstOrDefault(predicate));
        }

        public Task<Order> GetOrderByIdAsync(int orderId) => FindAsync(order => order.Id == orderId);

        public Task<Order> GetOrderByGuidAsync(Guid orderGuid) => FindAsync(order => order.OrderGuid == orderGuid);

        public Task<Order> GetOrderByCustomOrderNumberAsync(string customOrderNumber) =>
            FindAsync(order => order.CustomOrderNumber == customOrderNumber);

        public Task<IList<Order>> SearchOrdersAsync()
        {
            // Takes no filters and returns every order as a plain list, unlike nopCommerce's
            // search, which filters and pages.
            lock (_orders)
                return Task.FromResult<IList<Order>>(_orders.ToList());
        }

        public Task InsertOrderAsync(Order order)
        {
            lock (_orders)
            {
                // Ids come from the list's count, 1 for the first order, where nopCommerce takes
                // the database's identity.
                order.Id = _orders.Count + 1;
                _orders.Add(order);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Does nothing in this stub. The list holds the callers' own Order instances, so their
        /// changes already show, whereas nopCommerce writes the order to the database.
        /// </summary>
        public Task UpdateOrderAsync(Order order) => Task.CompletedTask;

        public Task<IList<OrderNote>> GetOrderNotesByOrderIdAsync(int orderId)
        {
            lock (_orderNotes)
                return Task.FromResult<IList<OrderNote>>(_orderNotes.Where(note => note.OrderId == orderId).ToList());
        }

        public Task InsertOrderNoteAsync(OrderNote orderNote)
        {
            lock (_orderNotes)
            {
                orderNote.Id = _orderNotes.Count + 1;
                _orderNotes.Add(orderNote);
            }
            return Task.CompletedTask;
        }
    }

    public interface IOrderProcessingService
    {
        bool CanMarkOrderAsPaid(Order order);
        Task MarkOrderAsPaidAsync(Order order);
    }

    public class OrderProcessingService : IOrderProcessingService
    {
        private readonly IOrderService _orderService;

        public OrderProcessingService(IOrderService orderService)
        {
            _orderService = orderService;
        }

        /// <summary>
        /// Looks at the payment status only, unlike nopCommerce, which also refuses a cancelled
        /// order.
        /// </summary>
        public bool CanMarkOrderAsPaid(Order order) =>
            order.PaymentStatus is not (PaymentStatus.Paid or PaymentStatus.Refunded or PaymentStatus.Voided);

        /// <summary>
        /// Sets the status and adds a note without first checking CanMarkOrderAsPaid, unlike
        /// nopCommerce, which throws when that check fails and does more work on payment.
        /// </summary>
        public async Task MarkOrderAsPaidAsync(Order order)
        {
            order.PaymentStatus = PaymentStatus.Paid;
            await _orderService.UpdateOrderAsync(order);
            await _orderService.InsertOrderNoteAsync(new OrderNote
            {
                OrderId = order.Id,
                Note = "Order has been marked as paid",
                CreatedOnUtc = DateTime.UtcNow
            });
        }
    }

    public interface IOrderTotalCalculationService
    {
        Task<(decimal taxTotal, SortedDictionary<decimal, decimal> taxRates)> GetTaxTotalAsync(IList<ShoppingCartItem> cart, bool usePaymentMethodAdditionalFee = true);
        Task<decimal?> GetShoppingCartShippingTotalAsync(IList<ShoppingCartItem> cart);
        Task<(decimal? shoppingCartTotal, decimal discountAmount, decimal giftCardsAmount, decimal taxTotal, int redeemedRewardPoints, decimal redeemedRewardPointsAmount)>
            GetShoppingCartTotalAsync(IList<ShoppingCartItem> cart);
    }

    /// <summary>
    /// Totals of a cart: 18% tax on the lines, a flat shipping rate, no discounts, gift cards or reward points
    /// </summary>
    public class OrderTotalCalculationService : IOrderTotalCalculationService
    {
        private const decimal TaxRate = 18m;
        private const decimal ShippingRate = 50m;

        /// <summary>
        /// Prices each line from CustomerEnteredPrice, where nopCommerce prices lines from their
        /// products. For the fixed cart: 2 × 450 + 1 × 199.50 = 1099.50; tax is 1099.50 × 18 / 100
        /// = 197.91; adding 50 shipping gives a total of 1347.41.
        /// </summary>
        private static decimal GetSubTotal(IList<ShoppingCartItem> cart) => cart.Sum(item => item.Quantity * item.CustomerEnteredPrice);

        public Task<(decimal taxTotal, SortedDictionary<decimal, decimal> taxRates)> GetTaxTotalAsync(IList<ShoppingCartItem> cart, bool usePaymentMethodAdditionalFee = true)
        {
            var tax = Math.Round(GetSubTotal(cart) * TaxRate / 100, 2);
            return Task.FromResult((tax, new SortedDictionary<decimal, decimal> { [TaxRate] = tax }));
        }

        public Task<decimal?> GetShoppingCartShippingTotalAsync(IList<ShoppingCartItem> cart) =>
            Task.FromResult<decimal?>(cart.Any() ? ShippingRate : 0);

        public async Task<(decimal? shoppingCartTotal, decimal discountAmount, decimal giftCardsAmount, decimal taxTotal, int redeemedRewardPoints, decimal redeemedRewardPointsAmount)>
            GetShoppingCartTotalAsync(IList<ShoppingCartItem> cart)
        {
            var (tax, _) = await GetTaxTotalAsync(cart);
            return (GetSubTotal(cart) + tax + await GetShoppingCartShippingTotalAsync(cart), 0, 0, tax, 0, 0);
        }
    }

    public interface IShoppingCartService
    {
        Task<IList<ShoppingCartItem>> GetShoppingCartAsync(Customer customer, ShoppingCartType? shoppingCartType = null, int storeId = 0);
    }

    /// <summary>
    /// The one customer's cart of two lines
    /// </summary>
    public class ShoppingCartService : IShoppingCartService
    {
        /// <summary>
        /// Ignores the customer, cart type and store and always returns the same two lines, unlike
        /// nopCommerce, which filters the stored cart items by those arguments.
        /// </summary>
        public Task<IList<ShoppingCartItem>> GetShoppingCartAsync(Customer customer, ShoppingCartType? shoppingCartType = null, int storeId = 0) =>
            Task.FromResult<IList<ShoppingCartItem>>(new List<ShoppingCartItem>
            {
                new() { Id = 1, Quantity = 2, CustomerEnteredPrice = 450m },
                new() { Id = 2, Quantity = 1, CustomerEnteredPrice = 199.50m }
            });
    }

    public interface ICheckoutAttributeParser { }
}

namespace Nop.Services.Plugins
{
    public abstract class BasePlugin
    {
        public virtual string GetConfigurationPageUrl() => null;
        public virtual Task InstallAsync() => Task.CompletedTask;
        public virtual Task UninstallAsync() => Task.CompletedTask;
        public virtual Task UpdateAsync(string currentVersion, string targetVersion) => Task.CompletedTask;
    }
}

namespace Nop.Services.Payments
{
    public interface IPaymentService { }

    public interface IPaymentPluginManager { }

    public enum RecurringPaymentType
    {
        NotSupported = 0
    }

    public enum PaymentMethodType
    {
        Redirection = 15
    }

    public interface IPaymentMethod
    {
        Task<ProcessPaymentResult> ProcessPaymentAsync(ProcessPaymentRequest processPaymentRequest);
        Task PostProcessPaymentAsync(PostProcessPaymentRequest postProcessPaymentRequest);
        Task<bool> HidePaymentMethodAsync(IList<ShoppingCartItem> cart);
        Task<decimal> GetAdditionalHandlingFeeAsync(IList<ShoppingCartItem> cart);
        Task<CapturePaymentResult> CaptureAsync(CapturePaymentRequest capturePaymentRequest);
        Task<RefundPaymentResult> RefundAsync(RefundPaymentRequest refundPaymentRequest);
        Task<VoidPaymentResult> VoidAsync(VoidPaymentRequest voidPaymentRequest);
        Task<ProcessPaymentResult> ProcessRecurringPaymentAsync(ProcessPaymentRequest processPaymentRequest);
        Task<CancelRecurringPaymentResult> CancelRecurringPaymentAsync(CancelRecurringPaymentRequest cancelPaymentRequest);
        Task<bool> CanRePostProcessPaymentAsync(Order order);
        Task<IList<string>> ValidatePaymentFormAsync(IFormCollection form);
        Task<ProcessPaymentRequest> GetPaymentInfoAsync(IFormCollection form);
        string GetPublicViewComponentName();
        Task<string> GetPaymentMethodDescriptionAsync();
        bool SupportCapture { get; }
        bool SupportPartiallyRefund { get; }
        bool SupportRefund { get; }
        bool SupportVoid { get; }
        RecurringPaymentType RecurringPaymentType { get; }
        PaymentMethodType PaymentMethodType { get; }
        bool SkipPaymentInfo { get; }
    }

    public class ProcessPaymentRequest
    {
        public Dictionary<string, object> CustomValues { get; set; } = new();
    }

    public class ProcessPaymentResult
    {
        public IList<string> Errors { get; set; } = new List<string>();
        public PaymentStatus NewPaymentStatus { get; set; } = PaymentStatus.Pending;
    }

    public class PostProcessPaymentRequest
    {
        public Order Order { get; set; }
    }

    public class CapturePaymentRequest { }

    public class CapturePaymentResult
    {
        public IList<string> Errors { get; set; } = new List<string>();
    }

    public class VoidPaymentRequest { }

    public class VoidPaymentResult
    {
        public IList<string> Errors { get; set; } = new List<string>();
    }

    public class RefundPaymentRequest
    {
        public Order Order { get; set; }
        public decimal AmountToRefund { get; set; }
    }

    public class RefundPaymentResult
    {
        public IList<string> Errors { get; set; } = new List<string>();
        public PaymentStatus NewPaymentStatus { get; set; } = PaymentStatus.Pending;
    }

    public class CancelRecurringPaymentRequest { }

    public class CancelRecurringPaymentResult
    {
        public IList<string> Errors { get; set; } = new List<string>();
    }
}
