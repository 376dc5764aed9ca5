/*
 * Registers the plugin's data-tracker service in dependency injection with a scoped lifetime, one
 * instance per request scope, and adds no middleware.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Nop.Plugin.Payments.Billdesk.Services;
namespace Nop.Plugin.Payments.Billdesk.Infrastructure
{
    public class NopStartup : INopStartup
    {
        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            services.AddScoped<IBilldeskDataTrackerService, BilldeskDataTrackerService>();
        }

        public void Configure(IApplicationBuilder application)
        {
        }
        /// <summary>
        /// Sets where this startup runs relative to other INopStartup classes.
        /// </summary>
        public int Order => 3000;
    }
}
