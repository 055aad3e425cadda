/*
 * String prefixes for input-injector and web-client connection ids.
 */
namespace Kiosk.Touchless.Share.Constants;

public static class PrefixConstant
{
    public static string InputInjectorConnectionIdPrefix = "InputInjector_";
    public static string WebClientConnectionIdPrefix = "WebClient_";
}
