// Stand-in for Mono.Android's Android.App, Android.Runtime and the Android namespace: activities (lifecycle driven by host calls), the application context, ids.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android
{
    public sealed class Manifest { public sealed class Permission { public const string Camera = "android.permission.CAMERA"; } }
    public sealed class Resource { public sealed class Id { public const int Content = 16908290; } }
}

namespace Android.Runtime
{
    // Resource ids here are the constants of Resource.Designer.cs: there is nothing to update.
    public static class ResourceIdManager { public static void UpdateIdValues() { } }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }
}

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; } = ScreenOrientation.Unspecified;
        public ConfigChanges ConfigurationChanges { get; set; }
        public bool ResizeableActivity { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
        public bool AutoVerify { get; set; }
    }

    public class Application : Context
    {
        static Application device;
        public static Context Context => device ??= new Application();
    }

    public class Activity : Context
    {
        static readonly HashSet<string> denied = new HashSet<string>();
        View content;
        int pendingRequestCode;

        public Intent Intent { get; set; }
        public Window Window { get; } = new Window();
        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;
        public bool IsFinishing { get; private set; }
        public string[] PendingPermissions { get; private set; } // host: the permissions of the unanswered RequestPermissions, or null

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }
        public virtual void OnBackPressed() => Finish();
        /// <summary>
        /// Only sets IsFinishing. Android also takes the activity through its pause, stop and
        /// destroy callbacks.
        /// </summary>
        public void Finish() => IsFinishing = true;
        /// <summary>
        /// Runs the action at once on the calling thread. Android posts it to the UI thread when
        /// called from another thread.
        /// </summary>
        public void RunOnUiThread(Action action) => action();

        /// <summary>
        /// Only the content id gives a view, a single FrameLayout the size of the display. Any
        /// other id gives null, where Android searches the view hierarchy.
        /// </summary>
        public View FindViewById(int id) =>
            id != Android.Resource.Id.Content ? null : content ??= new Android.Widget.FrameLayout(this)
            { Width = Resources.DisplayMetrics.WidthPixels, Height = Resources.DisplayMetrics.HeightPixels };

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            intent.RequestCode = requestCode;
            StartActivity(intent);
        }

        /// <summary>
        /// Only records the request; no dialog appears. The host answers later through
        /// AnswerPermissionRequest, which calls OnRequestPermissionsResult.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode) => (PendingPermissions, pendingRequestCode) = (permissions, requestCode);
        public bool ShouldShowRequestPermissionRationale(string permission) => denied.Contains(permission) && !GrantedPermissions.Contains(permission);

        // host: the launcher starts the app: creates the [Activity(MainLauncher = true)] class of the assembly and runs OnCreate
        public static Activity LaunchMainLauncher(Assembly appAssembly, Intent intent = null)
        {
            var type = appAssembly.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent ?? new Intent("android.intent.action.MAIN").AddCategory("android.intent.category.LAUNCHER");
            activity.RequestedOrientation = type.GetCustomAttribute<ActivityAttribute>().ScreenOrientation;
            activity.OnCreate(null);
            return activity;
        }

        public void DeliverNewIntent(Intent intent) => OnNewIntent(intent); // host: an intent for the running activity
        public void DeliverActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data); // host

        // host: the person answers the pending permission request
        public void AnswerPermissionRequest(bool granted)
        {
            var permissions = PendingPermissions ?? throw new InvalidOperationException("No permission request is pending.");
            PendingPermissions = null;
            foreach (var p in permissions)
            {
                if (granted) { GrantedPermissions.Add(p); denied.Remove(p); }
                else { GrantedPermissions.Remove(p); denied.Add(p); }
            }
            OnRequestPermissionsResult(pendingRequestCode, permissions, permissions.Select(_ => granted ? Permission.Granted : Permission.Denied).ToArray());
        }

        public void ShowKeyboard(int heightPixels) => SetKeyboard(heightPixels); // host: the soft keyboard opens
        public void HideKeyboard() => SetKeyboard(0); // host

        void SetKeyboard(int height)
        {
            View.KeyboardHeight = height;
            FindViewById(Android.Resource.Id.Content).ViewTreeObserver.DispatchOnGlobalLayout();
        }
    }
}
