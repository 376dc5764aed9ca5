/*
 * Treats the plugin as configured only when merchant id, merchant key, client id and item code are
 * all non-empty; null settings count as not configured.
 */
namespace Nop.Plugin.Payments.Billdesk.Services;
public class ServiceManager
{
    public static bool IsConfigured(BilldeskPaymentSettings settings)
    {
        return !string.IsNullOrEmpty(settings?.MerchantId) && !string.IsNullOrEmpty(settings?.MerchantKey) &&
               !string.IsNullOrEmpty(settings?.ClientId) && !string.IsNullOrEmpty(settings?.Itemcode);
    }
}
