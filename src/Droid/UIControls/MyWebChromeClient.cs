/*
 * Adds full-screen video, pop-up window and file-picker handling to an Android WebView.
 * OnShowCustomView attaches the page's full-screen view over the base WebView, unlocks rotation
 * and wires native video or page script so that the end of playback reaches OnHideCustomView.
 * OnHideCustomView posts the teardown steps to the UI thread in order, restores portrait
 * orientation and refreshes the header. _customViewShowing, _videoViewContainer and
 * _customViewCallback carry state from show to hide.
 */
using System;
using Android.App;
using Android.Media;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Views;
using Android.Webkit;
using System.Threading;
using Android.Content.PM;
using Android.Widget;
using SelsaFen.Helpers;
using FrameLayout = Android.Widget.FrameLayout;

namespace SelsaFen.Droid.UIControls
{
    /// <summary>
    /// Each instance serves one base WebView, passed to the constructor, which hosts both the
    /// full-screen view and any pop-up WebViews.
    /// </summary>
    public class MyWebChromeClient : WebChromeClient
    {
        #region -- Member Variables -

        private readonly WebView _baseWebView;
        /// <summary>
        /// Set only when a full-screen FrameLayout is attached, and cleared at the end of
        /// OnHideCustomView, so teardown runs only while a custom view is shown.
        /// </summary>
        private bool _customViewShowing;
        private FrameLayout _videoViewContainer;
        /// <summary>
        /// Kept so the WebView can be told the custom view is gone once teardown has run.
        /// </summary>
        private ICustomViewCallback _customViewCallback;

        #endregion

        #region -- Constructor ---

        public MyWebChromeClient(WebView baseWebView)
        {
            _baseWebView = baseWebView;
            _customViewShowing = false;
        }

        #endregion

        #region -- Public properties ---

        private WebView BaseWebView
        {
            get { return _baseWebView; }
        }

        private bool CustomViewShowing
        {
            get { return _customViewShowing; }
            set { _customViewShowing = value; }
        }

        private FrameLayout VideoViewContainer
        {
            get { return _videoViewContainer; }
            set { _videoViewContainer = value; }
        }
        #endregion

        /// <summary>
        /// Returning true tells the WebView that the pop-up request is handled. The new WebView is
        /// added as a child of the calling view and handed back through the transport object in
        /// resultMessage. If a step throws, the error is reported and true is still returned.
        /// </summary>
        public override bool OnCreateWindow(WebView webView, bool isDialog, bool isUserGesture, Message resultMessage)
        {
            try
            {
                var newWebView = new WebView(MainActivity.AppContext);

                var webSetting = newWebView.Settings;
                webSetting.JavaScriptEnabled = true;
                webSetting.SetSupportZoom(false);
                webSetting.BuiltInZoomControls = false;
                webSetting.SetPluginState(WebSettings.PluginState.On);
                webSetting.SetSupportMultipleWindows(true);
                newWebView.Settings.AllowContentAccess = true;
                newWebView.Settings.SetEnableSmoothTransition(true);
                //enabling document storage
                //this can be neccessary to auto fill login
                newWebView.Settings.DomStorageEnabled = true;

                //To Solve ERROR_EINPROGRESS error
                //https://stackoverflow.com/questions/24028116/error-java-net-socketexception-econnrefused-try-again-using-webkit-webview-tel/24058819#24058819
                newWebView.SetWebChromeClient(new WebChromeClient());
                // The pop-up gets a plain WebChromeClient rather than this class, so full-screen
                // handling stays with the base WebView.
                newWebView.SetWebViewClient(new MyWebViewClient());

                ((ViewGroup)webView).AddView(newWebView);
                // The transport object must receive the new WebView before SendToTarget, or the
                // WebView has nothing to load the pop-up into.
                var webViewTransport = (WebView.WebViewTransport)resultMessage.Obj;
                webViewTransport.WebView = newWebView;
                resultMessage.SendToTarget();
            }
            catch (Exception ex)
            {
                ex.SendRollbarData();
            }

            return true;
        }

        /// <summary>
        /// Handles only FrameLayout views; any other view gets just the base call. The focused
        /// child chooses the end-of-playback path: a VideoView gets native event handlers, and a
        /// SurfaceView gets a script hook if JavaScript is on.
        /// </summary>
        public override void OnShowCustomView(View view, ICustomViewCallback callback)
        {
            try
            {
                base.OnShowCustomView(view, callback);

                if (view is FrameLayout)
                {
                    var frameLayout = (FrameLayout)view;
                    View focusedChild = frameLayout.FocusedChild;
                    _customViewShowing = true;
                    VideoViewContainer = frameLayout;
                    _customViewCallback = callback;

                    // Lets the full-screen video rotate freely; OnHideCustomView puts it back to
                    // portrait.
                    MainActivity.Instance.RequestedOrientation = ScreenOrientation.FullSensor;

                    BaseWebView.Visibility = ViewStates.Invisible;
                    // -1 for both sizes is MATCH_PARENT, so the container fills the base WebView.
                    // It is added while the WebView is hidden and then shown again.
                    BaseWebView.AddView(VideoViewContainer, new ViewGroup.LayoutParams(-1, -1));
                    BaseWebView.Visibility = ViewStates.Visible;

                    // The background thread only posts back to the UI thread, where the header is
                    // rebuilt from the base WebView's current URL.
                    new Thread(() =>
                    {
                        MainActivity.Instance.RunOnUiThread(async () =>
                        {
                            await
                                App.HybridWebBrowser.TransformHeader(new Uri(BaseWebView.Url));
                        });
                    }).Start();


                    if (focusedChild is VideoView)
                    {
                        var videoView = (VideoView)focusedChild;
                        // Playback starts as soon as the video is prepared. Completion and error
                        // both lead to OnHideCustomView, through OnCompletion and the OnError
                        // wrapper.
                        videoView.Prepared += (s, e) => videoView.Start();
                        videoView.Completion += OnCompletion;
                        videoView.Error += OnError;
                    }
                    else if (BaseWebView != null && BaseWebView.Settings.JavaScriptEnabled && focusedChild is SurfaceView)
                    {
                        // The script tracks the first video element on the page in a global. It
                        // adds an 'ended' listener only when that element differs from the last
                        // one hooked, so running it again does not stack listeners. On end, the
                        // listener removes itself and calls EndOfVideoLink through HTMLOUT.
                        String js = "javascript:";
                        js += "var _ytrp_html5_video_last;";
                        js += "var _ytrp_html5_video = document.getElementsByTagName('video')[0];";
                        js += "if (_ytrp_html5_video != undefined && _ytrp_html5_video != _ytrp_html5_video_last) {";
                        js += "_ytrp_html5_video_last = _ytrp_html5_video;";
                        js += "function _ytrp_html5_video_ended() {";
                        js += "_ytrp_html5_video.removeEventListener('ended', _ytrp_html5_video_ended);HTMLOUT.EndOfVideoLink();";
                        js += "}";
                        js += "_ytrp_html5_video.addEventListener('ended', _ytrp_html5_video_ended);";
                        js += "}";
                        BaseWebView.LoadUrl(js);
                    }
                }
            }
            catch (Exception ex)
            {
                ex.SendRollbarData();
            }
        }

        // The page's script calls HTMLOUT.EndOfVideoLink() when a full-screen video ends.
        [JavascriptInterface]
        [Java.Interop.Export("EndOfVideoLink")]
        public void EndOfVideoLink()
        {
            // Uses the same teardown as native video completion.
            OnHideCustomView();
        }

        /// <summary>
        /// Does nothing and returns false; the media error handler calls it.
        /// </summary>
        public bool OnError()
        {
            return false;
        }

        /// <summary>
        /// Does nothing unless a custom view is showing, so a second end-of-video signal after
        /// teardown is ignored. Each step is posted separately to the UI thread, so they run in
        /// order: hide, remove the container, show, notify the callback, then set portrait.
        /// </summary>
        public override void OnHideCustomView()
        {
            try
            {
                if (_customViewShowing)
                {
                    MainActivity.Instance.RunOnUiThread(HideBaseWebView);
                    MainActivity.Instance.RunOnUiThread(RemoveVideoView);
                    MainActivity.Instance.RunOnUiThread(ResetVisibility);
                    // The callback is copied into a local so the posted lambda uses the callback
                    // stored when the view was shown.
                    var callback = _customViewCallback;
                    MainActivity.Instance.RunOnUiThread(() => callback?.OnCustomViewHidden());

                    MainActivity.Instance.RunOnUiThread(() => MainActivity.Instance.RequestedOrientation = ScreenOrientation.Portrait);

                    new Thread(RefreshHeader).Start();

                    _customViewShowing = false;
                }
            }
            catch (Exception ex)
            {
                ex.SendRollbarData();
            }
        }

        /// <summary>
        /// The callback is stored on MainActivity before any permission check so it can be answered
        /// later. Returning true means the app takes charge of calling it. Without camera
        /// permission, the picker is not opened here; permission is requested, with a Snackbar
        /// first if the user has already denied it once.
        /// </summary>
        public override bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams)
        {
            MainActivity.MUploadMessage = filePathCallback;
            if (ContextCompat.CheckSelfPermission(MainActivity.Instance.ApplicationContext, Android.Manifest.Permission.Camera) != Android.Content.PM.Permission.Granted)
            {
                //Show an expanation to user
                if (ActivityCompat.ShouldShowRequestPermissionRationale(MainActivity.Instance, Android.Manifest.Permission.Camera))
                {
                    //user already denied,so show explaination
                    Snackbar.Make(webView, "Camera access is required to use file picker", Snackbar.LengthIndefinite).SetAction("OK", obj => ActivityCompat.RequestPermissions(MainActivity.Instance, new string[] { Android.Manifest.Permission.Camera }, MainActivity.CameraPermissionRequest)).Show();
                }
                else
                {
                    //Permission has not been granted yet. Request it directly.
                    ActivityCompat.RequestPermissions(MainActivity.Instance, new string[] { Android.Manifest.Permission.Camera }, MainActivity.CameraPermissionRequest);
                }
            }
            else
            {
                MainActivity.Instance.CreateFileChooserIntent();
            }
            return true;
        }

        #region -- Private helpers --

        private void OnCompletion(object sender, EventArgs e)
        {
            OnHideCustomView();
        }

        private void OnError(object sender, MediaPlayer.ErrorEventArgs e)
        {
            OnError();
        }

        private void HideBaseWebView()
        {
            BaseWebView.Visibility = ViewStates.Invisible;
        }

        private void RemoveVideoView()
        {
            // Clearing the container reference after removing it keeps a finished video view from
            // being kept alive by this client.
            BaseWebView.RemoveView(VideoViewContainer);
            VideoViewContainer = null;
        }

        private void ResetVisibility()
        {
            BaseWebView.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Called on a background thread from OnHideCustomView; like the show path, it does its
        /// work by posting to the UI thread.
        /// </summary>
        private void RefreshHeader()
        {
            MainActivity.Instance.RunOnUiThread(async () =>
            {
                await
                    App.HybridWebBrowser.TransformHeader(new Uri(BaseWebView.Url));
            });
        }
        #endregion
    }
}
