/*
 * Maps fixed integer ids to the UI strings through one switch.
 */
namespace SelsaFen.Helpers
{
    // The UI strings by id; an unknown id gives back the text passed in.
    public static class StringLookup
    {
        /// <summary>
        /// The text is used only as the fallback. For example, a("x", 58318) gives "Cancel", while
        /// a("x", 1) gives "x".
        /// </summary>
        public static string a(string text, int id)
        {
            switch (id)
            {
                case 62744: return "False";
                case 61337: return "True";
                // These two ids give the same string.
                case 57994:
                case 62968: return "Center";
                case 62919: return "MenuButton";
                case 62865: return "HybridWebView";
                case 60686: return "MenuOverlay";
                case 63092: return "Search";
                case 58318: return "Cancel";
                case 61571: return "Notifications";
                case 62272: return "Deals";
                case 59670: return "Order & Returns";
                case 58679: return "Menu";
                default: return text;
            }
        }
    }
}
