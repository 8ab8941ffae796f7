/*
 * Implements the Android side of the shared platform interface and registers it with the
 * Xamarin.Forms dependency service. It reads package and device details, decides whether the app's
 * data folder should be wiped after a version change, deletes that folder's contents, checks the
 * installed Chrome or WebView version, and shows modal prompts. The cache decision compares the
 * installed version with the version recorded by SetVersionOfCacheLastCleared in default shared
 * preferences and with a minimum version fetched from the server. Failures are reported through
 * RollbarHelper and turned into neutral return values.
 */
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Preferences;
using SelsaFen.Enums;
using SelsaFen.Helpers;
using SelsaFen.Interfaces;
using SelsaFen.Views;
using Xamarin.Forms;
using File = Java.IO.File;

[assembly: Dependency(typeof(SelsaFen.Droid.Services.PlatformService))]

namespace SelsaFen.Droid.Services
{
    public class PlatformService : IPlatformService
    {
        #region Fields

        const string app_version = "2.1.6";

        #endregion

        #region IPlatformService Method Implementation

        public void Initialize()
        {
            App.ResourcePrefix = "_droid";
        }

        public string GetUniqueDeviceId()
        {
            try
            {
                // If the serial is "unknown", GetSerial is tried; if that throws, the id becomes
                // empty. A null serial throws at ToLower and also ends as an empty string.
                var id = Build.Serial;
                if (id.ToLower().Trim() == "unknown")
                {
                    try
                    {
                        id = Build.GetSerial();
                    }
                    catch
                    {
                        id = string.Empty;
                    }
                }

                return id;
            }
            catch (Exception e)
            {
                RollbarHelper.SendRollbarData(e);
                return string.Empty;
            }
        }

        public string GetVersion()
        {
            try
            {
                var appContext = Android.App.Application.Context;
                var packageManager = appContext.PackageManager;

                return packageManager.GetPackageInfo(appContext.PackageName, 0).VersionName;
            }
            catch (Exception e)
            {
                RollbarHelper.SendRollbarData(e);
                return string.Empty;
            }
        }

        /// <summary>
        /// Reads the same VersionCode as GetBuild, which returns it as text and returns an empty
        /// string on failure instead of 0.
        /// </summary>
        public int GetVersionCode()
        {
            try
            {
                var appContext = Android.App.Application.Context;
                var packageManager = appContext.PackageManager;

                return packageManager.GetPackageInfo(appContext.PackageName, 0).VersionCode;
            }
            catch (Exception e)
            {
                RollbarHelper.SendRollbarData(e);
                return 0;
            }
        }

        public string GetBuild()
        {
            try
            {
                var appContext = Android.App.Application.Context;
                var packageManager = appContext.PackageManager;

                return packageManager.GetPackageInfo(appContext.PackageName, 0).VersionCode.ToString();
            }
            catch (Exception e)
            {
                RollbarHelper.SendRollbarData(e);
                return string.Empty;
            }
        }

        /// <summary>
        /// A blank stored value or one that Version cannot parse both give 0.0, whose Major of 0
        /// tells ShouldClearAppCache that no version was ever recorded.
        /// </summary>
        public Version GetVersionOfCacheLastCleared()
        {
            try
            {
				var prefs = PreferenceManager.GetDefaultSharedPreferences(global::Android.App.Application.Context);
				var version = prefs.GetString("version", string.Empty);
                if (string.IsNullOrWhiteSpace(version))
                {
                    return new Version("0.0");
                }
                return new Version(version);
            }
            catch (Exception e)
            {
                RollbarHelper.SendRollbarData(e);
            }
            return new Version("0.0");
        }

        public void SetVersionOfCacheLastCleared()
        {
            try
            {
				var prefs = PreferenceManager.GetDefaultSharedPreferences(global::Android.App.Application.Context);
				var prefEditor = prefs.Edit();
				// Stores the current VersionName under the same "version" key that
				// GetVersionOfCacheLastCleared reads. It is written with Apply, so the write
				// completes in the background.
				prefEditor.PutString("version", GetVersion());
				prefEditor.Apply();
            }
            catch (Exception e)
            {
                RollbarHelper.SendRollbarData(e);
            }
        }

        /// <summary>
        /// Deciding does not record anything; the stored version changes only when
        /// SetVersionOfCacheLastCleared runs. An empty or unparsable VersionName throws here and
        /// the method returns false.
        /// </summary>
        public bool ShouldClearAppCache()
        {
            try
            {
                // Retrieve the latest versions.
                var currentVersion = new Version(GetVersion());
                var lastCachedVersion = GetVersionOfCacheLastCleared();

                // Compare the current version with the last cached version.
                var compareResult = currentVersion.CompareTo(lastCachedVersion);
                if (compareResult == 0) // Current version and last cached version are the same.
                {
                    return false;
                }

                // Current version and last cached version are different.  Either an upgrade or a revert.
                // Pull the desired version from the server.
                var minimumRequiredVersion = string.Empty;
                // A synchronous network call, so the calling thread waits for the server's reply.
                using (var request = new ApiRequest())
                {
                    minimumRequiredVersion = request.GetSynchronous<string>(App.BaseUrl + "selsafenAppCacheLastClearedVersion");
                }

                if (string.IsNullOrWhiteSpace(minimumRequiredVersion))
                {
                    return false;
                }

                var validMinimumRequiredVersion = new Version(minimumRequiredVersion);
                // With no recorded version, clearing is needed once the installed version reaches
                // the minimum. For example, 2.1.6 against a minimum of 2.1.5 gives true.
                if (lastCachedVersion.Major <= 0)
                    return currentVersion.CompareTo(validMinimumRequiredVersion) >= 0;

                // Clearing is needed only if the recorded version is below the server minimum and
                // older than the installed one. For example, recorded 2.1.0, minimum 2.1.5 and
                // installed 2.1.6 give true, while recorded 2.1.5 gives false.
                return lastCachedVersion.CompareTo(validMinimumRequiredVersion) < 0 && lastCachedVersion.CompareTo(currentVersion) < 0;
            }
            catch (Exception e)
            {
                RollbarHelper.SendRollbarData(e);
            }
            return false;
        }

        public void ClearAppCache()
        {
            try
            {
                // The parent of the cache directory is the app's data folder. Its top-level
                // entries are compared case-insensitively, and every entry except app_webview,
                // cache and lib is deleted.
                var androidCacheDir = MainActivity.Instance.CacheDir;
                var parent = new File(androidCacheDir.Parent);
                if (parent.Exists())
                {
                    var fileNames = parent.List();
                    foreach (var fileName in fileNames)
                    {
                        var fileNameToLower = fileName.ToLower();
                        // maintain cookies and local storage
                        if (fileNameToLower == "app_webview")
                            continue;
                        if (fileNameToLower == "cache")
                            continue;
                        if (fileNameToLower == "lib")
                            continue;

                        DeleteFile(new File(parent, fileName));
                    }
                }
            }
            catch (Exception e)
            {
                RollbarHelper.SendRollbarData(e);
            }
        }

        /// <summary>
        /// Chrome takes precedence: when it is installed and enabled, its version alone decides the
        /// result, even if WebView is newer. Only a version strictly above 66.0.0 counts as
        /// supported, so 65.x gives ChromeOldVersion.
        /// </summary>
        public WebViewSupportEnum GetWebViewSupport()
        {
            var isChromeInstalled = false;
            var isWebviewInstalled = false;
            var chromeVersion = new Version("1.0.0");
            var webviewVersion = new Version("1.0.0");

            try
            {
                // GetPackageInfo throws when the package is not installed. The catch also clears
                // the flag when VersionName cannot be parsed, so the package is then treated as
                // absent.
                var packInfo = Android.App.Application.Context.PackageManager.GetPackageInfo("com.android.chrome", 0);
                if (packInfo.ApplicationInfo.Enabled)
                {
                    isChromeInstalled = true;
                }
                chromeVersion = new Version(packInfo.VersionName);
            }
            catch (Exception)
            {
                isChromeInstalled = false;
            }

            try
            {
                var packInfo = Android.App.Application.Context.PackageManager.GetPackageInfo("com.android.webview", 0);
                if (packInfo.ApplicationInfo.Enabled)
                {
                    isWebviewInstalled = true;
                }
                webviewVersion = new Version(packInfo.VersionName);
            }
            catch (Exception)
            {
                isWebviewInstalled = false;
            }

            // If Chrome is installed check if it has a supported version
            if (isChromeInstalled)
            {
                if (chromeVersion.CompareTo(new Version("66.0.0")) > 0)
                {
                    return WebViewSupportEnum.Supported;
                }
                return WebViewSupportEnum.ChromeOldVersion;
            }

            // If the device has no Chrome, check WebView
            if (isWebviewInstalled)
            {
                if (webviewVersion.CompareTo(new Version("66.0.0")) > 0)
                {
                    return WebViewSupportEnum.Supported;
                }
                return WebViewSupportEnum.WebviewOldVersion;
            }

            // If the device has neither Chrome or WebView installed
            return WebViewSupportEnum.WebviewNotInstalled;
        }

        public async void ShowLowStoragePrompt()
        {
            try
            {
                var availableMemory = GetAvailableInternalMemorySize();
                var prompt = new LowStoragePrompt(availableMemory);
                // With no modal shown, the prompt is pushed; with one, that page is reset instead.
                // The cast throws and is reported if that page is not a LowStoragePrompt. With two
                // or more, one modal is popped and the new prompt is not shown.
                if (Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack.Count == 0)
                {
                    await Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync(prompt, false);
                }
                else if (Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack.Count == 1)
                {
                    ((LowStoragePrompt)Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack[0]).Reset();
                }
                else if (Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack.Count > 0)
                {
                    await Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync(false);
                }
            }
            catch(Exception e)
            {
                RollbarHelper.SendRollbarData(e);
            }
		}

        /// <summary>
        /// Follows the same modal-stack rules as ShowLowStoragePrompt, but animated. In the default
        /// branch the count is always 2 or more, so its check always passes.
        /// </summary>
        public async void ShowUnsupportedWebviewPrompt(WebViewSupportEnum supportEnum)
        {
            try
            {
                var prompt = new UnsupportedWebviewPrompt(supportEnum);
                switch (Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack.Count)
                {
                    case 0:
                        await Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync(prompt);
                        break;
                    case 1:
                        ((UnsupportedWebviewPrompt)Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack[0]).Reset();
                        break;
                    default:
                        if (Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack.Count > 0)
                        {
                            await Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();
                        }
                        break;
                }
            }
            catch(Exception e)
            {
                RollbarHelper.SendRollbarData(e);
            }
        }

        public bool IsLowStorage()
        {
            try
            {
                var availableMemory = GetAvailableInternalMemorySize();
                // Threshold is in whole megabytes. Because the size helper returns 101 on failure,
                // a failed reading never counts as low storage.
                return availableMemory <= 100;
            }
            catch (Exception e)
            {
                RollbarHelper.SendRollbarData(e);
                return false;
            }
        }

        public void OpenSettings()
        {
            // The request code 0 is passed to the main activity; no result handling for it appears
            // here.
            MainActivity.Instance.StartActivityForResult(new Intent(Android.Provider.Settings.ActionSettings), 0);
        }
        #endregion

        #region Methods

        public void SendAppToBackground()
        {
            var homeIntent = new Intent("android.intent.action.MAIN");
            homeIntent.AddCategory("android.intent.category.HOME");
            // NewTask is required because the home intent is started from the application context
            // rather than from an activity.
            homeIntent.SetFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(homeIntent);
        }

        /// <summary>
        /// Deletes depth-first, because a directory can only be deleted once it is empty. In each
        /// &amp;&amp; the recursive call or Delete comes first, so a failure does not stop the
        /// remaining entries from being deleted. The result is false if any deletion failed.
        /// </summary>
        static bool DeleteFile(File fi)
        {
            var success = true;
            try
            {
                if (fi != null)
                {
                    if (fi.IsDirectory)
                    {
                        var files = fi.List();
                        foreach (var file in files)
                            success = DeleteFile(new File(fi, file)) && success;
                    }
                    success = fi.Delete() && success;
                }
            }
            catch (Exception e)
            {
                RollbarHelper.SendRollbarData(e);
            }
            return success;
        }

        long GetAvailableInternalMemorySize()
        {
            try
            {
                var path = Android.OS.Environment.DataDirectory;
                var stat = new StatFs(path.Path);
                var blockSize = stat.BlockSizeLong;
                var availableBlocks = stat.AvailableBlocksLong;
                // Integer division by 1048576 (bytes per MB) truncates. For example, 25600 blocks
                // of 4096 bytes give exactly 100 MB.
                return availableBlocks * blockSize / 1048576;
            }
            catch (Exception e)
            {
                RollbarHelper.SendRollbarData(e);
                return 101;
            }
        }

        #endregion
    }
}
