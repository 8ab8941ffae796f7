/*
 * Starts the Android side of a Xamarin.Forms app and bridges it to platform features. OnCreate
 * times startup, records the screen size and a config path, initializes Essentials and Forms, and
 * clears the cache when the platform service asks for it. It then loads the App, prepares the
 * hybrid web view and app links, builds a custom tab intent, and hooks both unhandled exceptions
 * and layout changes. For uploads, a granted camera request opens a file chooser, and
 * OnActivityResult passes the chosen Uri to the stored MUploadMessage callback. Static members
 * hold state that other code reads and sets.
 */
using System;
using System.Diagnostics;

using Android;
using Android.OS;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using Plugin.DeviceInfo;
using Java.Interop;
using Xamarin.Forms.Platform.Android.AppLinks;
using Android.Net;
using Java.Lang;
using Android.Support.CustomTabs;
using Android.Graphics;
using static Android.Support.CustomTabs.CustomTabsIntent;
using Xamarin.Essentials;
using Rollbar;
using SelsaFen.Helpers;

namespace SelsaFen.Droid
{
    /// <summary>
    /// SingleTask reuses the running instance when a link arrives instead of stacking a new one.
    /// Only the first intent filter asks Android to verify its host, so links to the second host
    /// may show an app chooser.
    /// </summary>
    [Activity(Label = "Trackside Parts", Icon = "@mipmap/ic_launcher", Theme = "@style/MainTheme", MainLauncher = true, LaunchMode = LaunchMode.SingleTask, ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize, ResizeableActivity = false)]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
    Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable },
    DataScheme = "https", DataHost = "www.trackside-parts.example", AutoVerify = true)
    ]

    [IntentFilter(new[] { Android.Content.Intent.ActionView },
    Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable },
    DataScheme = "https", DataHost = "help.trackside-parts.example", AutoVerify = false)
   ]


    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {

        #region public

        // StartActivityForResult sends this code, and OnActivityResult matches on it to route the
        // picker's result.
        public static int FileChooserResultCode { get; } = 1;
        // Code that requests camera permission must use this value, or the chooser won't open once
        // the permission is granted.
        public static int CameraPermissionRequest { get; } = 1;
        // Set by other code before the chooser opens; it receives the picked Uri array, or null,
        // once and is then cleared.
        public static IValueCallback MUploadMessage { get; set; }
        // Built once in InitializeCustomTab; it stays null if building throws.
        public static CustomTabsIntent CustomTabsIntent { get; set; }

        #endregion

        #region internal

        // Assigned at the start of OnCreate, before InitializeCustomTab reads it.
        internal static MainActivity Instance { get; private set; }
        internal static View ContentView { get; set; }
        // If FilesDir is null, the concatenation yields just "/.config".
        internal static string FilesDirectory { get; private set; }
        internal static Context AppContext { get; } = Android.App.Application.Context;

        #endregion

        #region private

        // Both flags are rewritten by OnGlobalLayout on every layout pass.
        private static bool isKeyboardOpened = true;
        private static bool wasKeyboardOpened = false;

        #endregion

        // Handle hardware back button
        public override void OnBackPressed()
        {
            // When the flag is true the press is ignored here, and default back navigation only
            // runs when it is false.
            if (App.OverloadBackButton == false)
                base.OnBackPressed();
        }

        // Open file chooser intent (used for photo uploads)
        public void CreateFileChooserIntent()
        {
            var i = new Intent(Intent.ActionGetContent);
            i.AddCategory(Intent.CategoryOpenable);
            i.SetType("*/*");
            var chooserIntent = new Intent(Intent.ActionChooser);
            chooserIntent.PutExtra(Intent.ExtraIntent, i);
            chooserIntent.PutExtra(Intent.ExtraTitle, "Upload Photo");
            StartActivityForResult(chooserIntent, MainActivity.FileChooserResultCode);
        }

        // Pick up camera request
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            // Essentials sees every result first, so its own permission requests can complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            if (requestCode == CameraPermissionRequest)
            {
                // Exactly one granted result is required. A denial leaves MUploadMessage untouched
                // and shows no chooser.
                if (grantResults.Length == 1 && grantResults[0] == Permission.Granted)
                    CreateFileChooserIntent();
            }
            else
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        // App init
        protected override void OnCreate(Bundle bundle)
        {
            // All startup steps share one try, so a failure logs and skips every later step,
            // including stopping the stopwatch.
            try
            {
                // Start startup stopwatch
                var startupStopWatch = App.StartupStopwatch;
                // The stopwatch is shared through App and is stopped at the end of this block only
                // on success.
                startupStopWatch.Start();

                // Set activity instance
                Instance = this;

                // Toolbar layout
                ToolbarResource = 2130968659;

                // Grab screen height in pixels
                App.ScreenHeight = this.Resources.DisplayMetrics.HeightPixels;
                // These are pixel sizes taken once at creation time.
                App.ScreenWidth = this.Resources.DisplayMetrics.WidthPixels;

                // Grab files dir
                FilesDirectory = Android.App.Application.Context.FilesDir?.ToString()+ "/.config";

                // Initialize activity
                base.OnCreate(bundle);

                // Initialize Xamarin Essentials
                Xamarin.Essentials.Platform.Init(this, bundle);

                // Forms feature flags
                Xamarin.Forms.Forms.SetFlags("AppTheme_Experimental");

                // Load forms
                Xamarin.Forms.Forms.Init(this, bundle);

                // Clear the app's cached data when the site asks this version to
                var platformService = Xamarin.Forms.DependencyService.Get<SelsaFen.Interfaces.IPlatformService>();
                // Clearing happens before LoadApplication, so the App is created after the cache
                // is gone.
                if (platformService.ShouldClearAppCache())
                {
                    platformService.ClearAppCache();
                    platformService.SetVersionOfCacheLastCleared();
                }

                // Load main app
                LoadApplication(new App());

                // Load html content and cookies into softwebview
                App.HybridWebBrowser.SetLoaderContent();
                // Both calls come after LoadApplication, so they run against the newly created
                // App.
                SelsaFen.Droid.UIControls.HybridWebViewRenderer.AllowCookies();

                // Intialize app links
                AndroidAppLinks.Init(this);

                // Start custom tab dev config
                InitializeCustomTab();

                // Catch unhandled exceptions
                AppDomain.CurrentDomain.UnhandledException -= HandleUnhandledExceptions;
                // Removing the handler before adding it keeps a single subscription if OnCreate
                // runs again in the same process, which avoids duplicate reports.
                AppDomain.CurrentDomain.UnhandledException += HandleUnhandledExceptions;

                // Adjust view keyboard adjustment mode
                Window.SetSoftInputMode(SoftInput.AdjustResize);

                // Grab android view ref
                ContentView = this.FindViewById(Android.Resource.Id.Content);
                // The handler fires on every layout pass, including the one caused by the keyboard
                // appearing.
                ContentView.ViewTreeObserver.GlobalLayout += OnGlobalLayout;

                // Check whether animations are enabled
                App.DoAnimations = InitializeAnimations();

                // Startup stopwatch completed
                startupStopWatch.Stop();
            }
            catch(System.Exception ex)
            {
                // The error is only reported and is not rethrown.
                RollbarHelper.SendRollbarData(ex);
            }
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Android.App.Result resultCode, Intent data)
        {
            if (requestCode == FileChooserResultCode)
            {
                if (null == MUploadMessage)
                    return;
                // A cancelled pick or missing data gives a null array. Success wraps the single
                // data.Data Uri, which is the only Uri read even when several items are picked.
                Android.Net.Uri[] result = data == null || resultCode != Result.Ok ? null : new Android.Net.Uri[] { data.Data };
                try
                {
                    // Errors from the callback are swallowed, so it is still cleared and base
                    // still runs.
                    MUploadMessage.OnReceiveValue(result);
                }
                catch (System.Exception) { }
                // Clearing the callback lets it fire once per chooser.
                MUploadMessage = null;
            }
            base.OnActivityResult(requestCode, resultCode, data);
        }

        private void OnGlobalLayout(object sender, EventArgs e)
        {
            try
            {
                // Keep screen height in pixels up to date as it will change when keyboard shows
                var screenHeight = ContentView.Height;
                var r = new Android.Graphics.Rect();
                ContentView.GetWindowVisibleDisplayFrame(r);
                // For example, a content height of 2000 and a visible bottom of 1200 give a
                // difference of 800, which is above 300 (15%), so the keyboard counts as shown. A
                // difference of 100 counts as hidden.
                int heightDiff = screenHeight - (r.Bottom);

                if (heightDiff > screenHeight * .15)
                {
                    wasKeyboardOpened = true;
                    isKeyboardOpened = false;
                    App.HybridWebBrowser.AdjustForKeyboard(true);
                }
                else
                {
                    isKeyboardOpened = true;
                    wasKeyboardOpened = false;
                    App.HybridWebBrowser.AdjustForKeyboard(false);
                }
            }
            catch (System.Exception ex)
            {
                SelsaFen.Helpers.RollbarHelper.SendRollbarData(ex);
            }
        }

        // Returns true only when all three global scales are above zero. Any scale set to zero, as
        // when animations are turned off, gives false.
        private bool InitializeAnimations()
        {
            // A missing setting defaults to 1, which is normal speed.
            var windowAnimationScale = Android.Provider.Settings.Global.GetFloat(AppContext.ContentResolver, "window_animation_scale", 1);
            var transitionAnimationScale = Android.Provider.Settings.Global.GetFloat(AppContext.ContentResolver, "transition_animation_scale", 1);
            var animatorDurationScale = Android.Provider.Settings.Global.GetFloat(AppContext.ContentResolver, "animator_duration_scale", 1);

            // Render animations only if all scale settings are above zero
            if (windowAnimationScale > 0 && transitionAnimationScale > 0 && animatorDurationScale > 0) { return true; } else { return false; }
        }

        private static void HandleUnhandledExceptions(object sender, UnhandledExceptionEventArgs e)
        {
            // Reporting is skipped once App.SavedCookiesOnSleep is true. The "as" cast passes null
            // for a thrown object that isn't an Exception, and any error during reporting is
            // swallowed.
            if (!App.SavedCookiesOnSleep) { try { SelsaFen.Helpers.RollbarHelper.SendRollbarData(e.ExceptionObject as System.Exception); } catch { } }
        }

        private void InitializeCustomTab()
        {
            try
            {
                var builder = new CustomTabsIntent.Builder();
                // CustomTabsHelper chooses the browser package, using the Instance set in
                // OnCreate.
                var packageName = CustomTabsHelper.GetPackageNameToUse(MainActivity.Instance);
                builder.SetToolbarColor(Android.Graphics.Color.Rgb(25,118,210));
                builder.SetShowTitle(true);
                CustomTabsIntent = builder.Build();
                // SetPackage pins tab launches to that package. A null name removes the
                // restriction, and Android then picks the handler as usual.
                CustomTabsIntent.Intent.SetPackage(packageName);
            }
            catch (System.Exception ex)
            {
                RollbarHelper.SendRollbarData(ex);
            }
            

        }

    }


}
