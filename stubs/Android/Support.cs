// Stand-in for the Xamarin Android support libraries (CustomTabs, V4 compat, Design Snackbar): custom tabs started as recorded intents, permission helpers, snackbars the host can read and tap.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;

namespace Android.Support.CustomTabs
{
    public class CustomTabsIntent : Java.Lang.Object
    {
        CustomTabsIntent(Intent intent) { Intent = intent; }
        public Intent Intent { get; }

        // Opens the URL in the tab intent's browser (a copy of the intent is recorded, so later launches do not change it).
        public void LaunchUrl(Context context, Android.Net.Uri url) => context.StartActivity(new Intent(Intent.SetData(url)));

        public sealed class Builder : Java.Lang.Object
        {
            readonly Intent intent = new Intent(Intent.ActionView);
            public Builder SetToolbarColor(int color) { intent.extras["android.support.customtabs.extra.TOOLBAR_COLOR"] = color; return this; }
            public Builder SetShowTitle(bool showTitle) { intent.extras["android.support.customtabs.extra.TITLE_VISIBILITY"] = showTitle ? 1 : 0; return this; }
            public CustomTabsIntent Build() => new CustomTabsIntent(new Intent(intent));
        }
    }

    public static class CustomTabsHelper
    {
        const string ChromePackage = "com.android.chrome";

        // Chrome when it is installed and enabled, else null (the system browser is used).
        public static string GetPackageNameToUse(Context context)
        {
            try { return context.PackageManager.GetPackageInfo(ChromePackage, 0).ApplicationInfo.Enabled ? ChromePackage : null; }
            catch (PackageManager.NameNotFoundException) { return null; }
        }
    }
}

namespace Android.Support.V4.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
    }
}

namespace Android.Support.V4.App
{
    public class ActivityCompat : Android.Support.V4.Content.ContextCompat
    {
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) => activity.ShouldShowRequestPermissionRationale(permission);
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => activity.RequestPermissions(permissions, requestCode);
    }
}

namespace Android.Support.Design.Widget
{
    public sealed class Snackbar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2;
        public static List<Snackbar> Shown { get; } = new List<Snackbar>(); // host: every snackbar shown, in order
        readonly View view;
        Action<View> action;

        Snackbar(View view, string text, int duration) { this.view = view; Text = text; Duration = duration; }
        public string Text { get; } // host
        public string ActionText { get; private set; } // host
        public int Duration { get; }
        public static Snackbar Make(View view, string text, int duration) => new Snackbar(view, text, duration);
        public Snackbar SetAction(string text, Action<View> clickHandler) { ActionText = text; action = clickHandler; return this; }
        public void Show() => Shown.Add(this);
        public void PerformAction() => action?.Invoke(view); // host: the person taps the snackbar's action
    }
}
