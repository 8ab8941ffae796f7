/*
 * Shows a full-screen page telling the user the Android WebView or Chrome is missing or too old,
 * with a link to the Play Store and a button back to the app. The constructor sets the title and
 * link text for the given support state, places the controls with proportional bounds and wires
 * the taps. Going back pops the modal and checks support again, then either shows the prompt again
 * or loads the app's initial URL and clears the App flags. OnSizeChanged draws the borders around
 * the two buttons in pixels once their backgrounds have been laid out.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using SelsaFen.Enums;
using SelsaFen.Helpers;
using SelsaFen.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaFen.Views
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class UnsupportedWebviewPrompt : ContentPage
    {
        public UnsupportedWebviewPrompt (WebViewSupportEnum supportType)
        {
            InitializeComponent ();
            // The default label falls through into WebviewOldVersion, so any unlisted value gets
            // the upgrade text; Supported keeps whatever text the XAML set.
            switch(supportType)
            {
                default:
                case WebViewSupportEnum.WebviewOldVersion:
                    lblTitle.Text = "Upgrade Required";
                    lnkToWebview.Text = "Upgrade from Google Play";
                    break;
                case WebViewSupportEnum.WebviewNotInstalled:
                    lblTitle.Text = "Unable to Open";
                    lnkToWebview.Text = "Install from Google Play";
                    break;
                case WebViewSupportEnum.ChromeOldVersion:
                    lblTitle.Text = "Update Chrome";
                    lnkToWebview.Text = "Upgrade from Google Play";
                    break;
                case WebViewSupportEnum.Supported:
                    break;
            }
            // The border bounds depend on where the backgrounds end up after layout, so they are
            // set on each size change rather than here.
            this.SizeChanged += OnSizeChanged;
            AbsoluteLayout.SetLayoutBounds(lblTitle, new Rectangle(.5, .05, .9, .2));
            AbsoluteLayout.SetLayoutFlags(lblTitle, AbsoluteLayoutFlags.All);
            // The link and its background rectangle get the same bounds, so the label sits on the
            // rectangle at 70% width and 7% height, centred 30% down the page.
            AbsoluteLayout.SetLayoutBounds(lnkToWebview, new Rectangle(.5, .3, .7, .07));
            AbsoluteLayout.SetLayoutFlags(lnkToWebview, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(bgrectLnkToWebview, new Rectangle(.5, .3, .7, .07));
            AbsoluteLayout.SetLayoutFlags(bgrectLnkToWebview, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(bgrectBackToApp, new Rectangle(.5, .9, .9, .1));
            AbsoluteLayout.SetLayoutFlags(bgrectBackToApp, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(lblBackToApp, new Rectangle(.5, .9, .9, .1));
            AbsoluteLayout.SetLayoutFlags(lblBackToApp, AbsoluteLayoutFlags.All);
            TapGestureRecognizer tapGestureRecognizerUpdate = new TapGestureRecognizer();
            tapGestureRecognizerUpdate.Tapped += (s, o) =>
            {
                // Only WebviewNotInstalled opens the Chrome listing; every other state,
                // ChromeOldVersion included, opens the Android System WebView listing.
                if (supportType == WebViewSupportEnum.WebviewNotInstalled)
                    _ = Launcher.TryOpenAsync(new Uri("market://details?id=com.google.android.apps.chrome"));
                else
                    _ = Launcher.TryOpenAsync(new Uri("market://details?id=com.google.android.webview"));
            };
            TapGestureRecognizer tapGestureRecognizerGoBack = new TapGestureRecognizer();
            tapGestureRecognizerGoBack.Tapped += async (sender, e) =>
            {
                // Graying the label gives tap feedback; Reset sets it back to white.
                lblBackToApp.TextColor = Color.Gray;
                await Application.Current.MainPage.Navigation.PopModalAsync();
                // Support is checked again after the pop, so a user who installed or upgraded in
                // the store gets back to the app.
                var webViewSupport = DependencyService.Get<IPlatformService>().GetWebViewSupport();
                if (webViewSupport != WebViewSupportEnum.Supported)
                {
                    DependencyService.Get<IWebBrowserService>().StopLoading();
                    App.OverloadBackButton = true;
                    App.OverloadDefaultURL = true;
                    App.IsModalShowing = true;
                    DependencyService.Get<IPlatformService>().ShowUnsupportedWebviewPrompt(webViewSupport);
                }
                else
                {
                    // Loading the initial URL and clearing the three App flags undoes the state
                    // set when the prompt is shown.
                    DependencyService.Get<IWebBrowserService>().SetUrl(App.InitialUrl);
                    await App.HybridWebBrowser.TransformHeader(new Uri(App.InitialUrl));
                    App.OverloadBackButton = false;
                    App.OverloadDefaultURL = false;
                    App.IsModalShowing = false;
                }
            };
            lnkToWebview.GestureRecognizers.Add(tapGestureRecognizerUpdate);
            bgrectBackToApp.GestureRecognizers.Add(tapGestureRecognizerGoBack);
            // The border, background and label all share one recognizer, so a tap anywhere on the
            // button goes back.
            borderBackToApp.GestureRecognizers.Add(tapGestureRecognizerGoBack);
            lblBackToApp.GestureRecognizers.Add(tapGestureRecognizerGoBack);
        }

        public void Reset()
        {
            lblBackToApp.TextColor = Color.White;
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            try
            {
                // Each border is 2 units larger on every side than its background; a background at
                // (100, 200) sized 300×50 gives a border at (98, 198) sized 304×54. The flags are
                // None because these values are absolute.
                AbsoluteLayout.SetLayoutBounds(borderLnkToWebview, new Rectangle(bgrectLnkToWebview.X - 2, bgrectLnkToWebview.Y - 2, bgrectLnkToWebview.Width + 4, bgrectLnkToWebview.Height + 4));
                AbsoluteLayout.SetLayoutFlags(borderLnkToWebview, AbsoluteLayoutFlags.None);
                AbsoluteLayout.SetLayoutBounds(borderBackToApp, new Rectangle(bgrectBackToApp.X - 2, bgrectBackToApp.Y - 2, bgrectBackToApp.Width + 4, bgrectBackToApp.Height + 4));
                AbsoluteLayout.SetLayoutFlags(borderBackToApp, AbsoluteLayoutFlags.None);
                // A width of 700 or more gives a title size of 30, 375 to 699 gives 26 and
                // anything narrower gives 22; a 414-wide page gets 26.
                if (Application.Current.MainPage.Width >= 700)
                { lblTitle.FontSize = 30; }
                else if (Application.Current.MainPage.Width >= 375)
                { lblTitle.FontSize = 26; }
                else
                { lblTitle.FontSize = 22; }
            }
            catch (Exception ex)
            {
                // Exceptions are reported to Rollbar and not rethrown from the event handler.
                RollbarHelper.SendRollbarData(ex);
            }
        }
    }
}
