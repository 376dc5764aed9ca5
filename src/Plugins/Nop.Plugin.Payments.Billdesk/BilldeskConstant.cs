namespace Nop.Plugin.Payments.Billdesk;

/// <summary>
/// Fixed identifiers for the Billdesk plugin. They are matched as plain strings, so a change here
/// only works if everything that registers or reads the same name changes with it.
/// ConfigurationRouteName is resolved by GetConfigurationPageUrl. UserAgent is a fixed label and is
/// not derived from the running platform.
/// </summary>
public class BilldeskConstant
{
    /// <summary>
    /// PaymentInfo ViewComponent name
    /// </summary>
    public const string PAYMENT_INFO_VIEW_COMPONENT_NAME = "BilldeskPaymentInfo";

    /// <summary>
    /// Script ViewComponent name
    /// </summary>
    public const string SCRIPT_VIEW_COMPONENT_NAME = "BilldeskScript";

    /// <summary>
    /// Gets a static value that provides access to the system name for the Billdesk payment method.
    /// </summary>
    /// <remarks>Use this property to retrieve the unique system identifier for Billdesk when configuring
    /// or interacting with payment plugins in the system. The value returned is suitable for programmatic
    /// identification and should not be displayed to end users.</remarks>
    public static string SystemName => "Payments.Billdesk";

    /// <summary>
    /// A user agent is defined as computer software or program which defines a user's actions on the World Wide Web.
    /// A user agent is a software program, which runs on the client-or server-side to send, fetch and display the result.
    /// A web user agents are typically first web browsers, media players, plug-ins, and a few other programs.
    /// https://www.newscatcherapi.com/blog/what-is-a-user-agent
    /// </summary>
    public static string UserAgent => "nopCommerce-4.50";

    /// <summary>
    /// Gets the route name used to configure Billdesk payment plugin settings in the application.
    /// </summary>
    /// <remarks>Use this route name when constructing URLs or configuring routing for Billdesk payment plugin
    /// setup pages. This value must match the route registered for Billdesk configuration; using a different name may
    /// result in broken navigation or routing errors.</remarks>
    public static string ConfigurationRouteName => "Plugin.Payments.Billdesk.Configure";

    /// <summary>
    /// Gets the name of the attribute used to store the Billdesk refund identifier.
    /// </summary>
    public static string RefundIdAttributeName => "BilldeskRefundId";
}
