/*
 * Result of the web view support check: supported, or why not.
 */
namespace SelsaFen.Enums
{
    public enum WebViewSupportEnum
    {
        Supported,
        ChromeOldVersion,
        WebviewOldVersion,
        WebviewNotInstalled
    }
}
