// Stand-in for nopCommerce's Nop.Core: only the types and members the Billdesk plugin uses.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Stores;

namespace Nop.Core
{
    public abstract class BaseEntity
    {
        public int Id { get; set; }
    }

    public class NopException : Exception
    {
        public NopException(string message) : base(message) { }
    }

    public interface IStoreContext
    {
        Task<Store> GetCurrentStoreAsync();
        Task<int> GetActiveStoreScopeConfigurationAsync();
    }

    public interface IWorkContext
    {
        Task<Customer> GetCurrentCustomerAsync();
    }

    public interface IWebHelper
    {
        string GetStoreLocation();
    }

    /// <summary>
    /// The one store, configured at store scope 0 (all stores)
    /// </summary>
    public class StoreContext : IStoreContext
    {
        /// <summary>
        /// Each call gives a new Store with Id 1 in this stub, whereas nopCommerce picks the store
        /// that matches the request host.
        /// </summary>
        public Task<Store> GetCurrentStoreAsync() => Task.FromResult(new Store { Id = 1 });

        /// <summary>
        /// This stub always gives 0 (all stores), whereas nopCommerce gives the scope the admin has
        /// chosen.
        /// </summary>
        public Task<int> GetActiveStoreScopeConfigurationAsync() => Task.FromResult(0);
    }

    /// <summary>
    /// The one customer (sign-in is not rebuilt)
    /// </summary>
    public class WorkContext : IWorkContext
    {
        public Task<Customer> GetCurrentCustomerAsync() => Task.FromResult(new Customer { Id = 1 });
    }

    public class WebHelper : IWebHelper
    {
        private readonly IHttpContextAccessor _httpContextAccessor;

        public WebHelper(IHttpContextAccessor httpContextAccessor)
        {
            _httpContextAccessor = httpContextAccessor;
        }

        public string GetStoreLocation()
        {
            var request = _httpContextAccessor.HttpContext.Request;
            return $"{request.Scheme}://{request.Host}{request.PathBase}/";
        }
    }
}

namespace Nop.Core.Caching
{
    public interface IStaticCacheManager { }

    public class CacheKey { }
}

namespace Nop.Core.Configuration
{
    public interface ISettings { }
}

namespace Nop.Core.Infrastructure
{
    public interface INopStartup
    {
        void ConfigureServices(IServiceCollection services, IConfiguration configuration);
        void Configure(IApplicationBuilder application);
        int Order { get; }
    }
}

namespace Nop.Core.Domain.Customers
{
    public class Customer : BaseEntity { }
}

namespace Nop.Core.Domain.Stores
{
    public class Store : BaseEntity { }
}

namespace Nop.Core.Domain.Cms
{
    public class WidgetSettings : ISettings { }
}

namespace Nop.Core.Domain.Directory
{
    public class Currency : BaseEntity
    {
        public string CurrencyCode { get; set; }
    }

    public class CurrencySettings : ISettings
    {
        public int PrimaryStoreCurrencyId { get; set; }
    }
}

namespace Nop.Core.Domain.Orders
{
    public class Order : BaseEntity
    {
        public Guid OrderGuid { get; set; }
        public string CustomOrderNumber { get; set; }
        public decimal OrderTotal { get; set; }
        public PaymentStatus PaymentStatus { get; set; }
        public string AuthorizationTransactionId { get; set; }
    }

    public class OrderNote : BaseEntity
    {
        public int OrderId { get; set; }
        public string Note { get; set; }
        public bool DisplayToCustomer { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public class ShoppingCartItem : BaseEntity
    {
        public int Quantity { get; set; }

        /// <summary>
        /// The line's unit price (this stand-in has no catalog)
        /// </summary>
        public decimal CustomerEnteredPrice { get; set; }
    }

    public enum ShoppingCartType
    {
        ShoppingCart = 1
    }

    public class ShoppingCartSettings : ISettings { }

    public class OrderSettings : ISettings { }
}

namespace Nop.Core.Domain.Payments
{
    public class PaymentSettings : ISettings { }

    /// <summary>
    /// This stub has only four statuses; nopCommerce also has Authorized (20) and PartiallyRefunded
    /// (35).
    /// </summary>
    public enum PaymentStatus
    {
        Pending = 10,
        Paid = 30,
        Refunded = 40,
        Voided = 50
    }
}
