/*
 * Holds the file names of the app's icons and opens them as embedded resources of the app
 * assembly.
 */
using System.IO;

namespace SelsaFen.Helpers
{
    public static class ImageHelper
    {
        public const string BackIcon = "backicon.png";
        public const string CloseIcon = "closeicon.png";
        public const string HelpIcon = "helpicon.png";
        public const string AccountIcon = "profileicon.png";
        public const string CartIcon = "carticon.png";
        public const string CartIconAndroid = "carticonandroid.png";
        public const string SearchIcon = "searchicon.png";
        public const string MenuIcon = "menuicon.png";
        public const string HomeIcon = "homeicon.png";
        public const string ClearIcon = "clearicon.png";

        public static Stream GetImageStream(string name)
        {
            // The name is prefixed with "SelsaFen.Images.", so "carticon.png" is read as
            // "SelsaFen.Images.carticon.png". A name with no such resource gives null.
            return App.Assembly.GetManifestResourceStream($"SelsaFen.Images.{name}");
        }
    }
}
