// The start: does the Android host's part only. It launches the app's MainLauncher activity on the stand-in device
// (with an app-link intent when given a URL), lets the start finish, and prints what the app shows.
using System;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using SelsaFen.Droid.UIControls;
using Xamarin.Forms;

// The device has a current Android System WebView.
PackageManager.HostInstall("com.android.webview", "120.0.6099.230");
var intent = args.Length > 0 ? new Intent(Intent.ActionView, Android.Net.Uri.Parse(args[0])) : null;
Android.App.Activity.LaunchMainLauncher(typeof(SelsaFen.App).Assembly, intent);

// The start finishes: the page the web view was given loads.
Thread.Sleep(1000);
var webView = HybridWebViewRenderer.MyWebViewInstance;
webView?.FinishPageLoad();
Thread.Sleep(500);

var page = Application.Current.MainPage;
Console.WriteLine($"Main page: {page.GetType().Name}");
foreach (var modal in page.Navigation.ModalStack)
    Console.WriteLine($"Modal page: {modal.GetType().Name}");
Console.WriteLine($"Web view URL: {webView?.Url}");
Console.WriteLine($"Cart count: {SelsaFen.Views.HybridWebBrowser.CartVolume}");
var loader = page.Descendants().OfType<Xamarin.Forms.WebView>().First();
Console.WriteLine($"Loader page source:\n{(loader.Source as HtmlWebViewSource)?.Html}");
Console.WriteLine("Visible header controls:");
var header = (AbsoluteLayout)((ContentPage)page).Content;
foreach (var view in header.Children.Where(view => view.IsVisible && view is Image || view.IsVisible && view is Label || view.IsVisible && view is Entry || view.IsVisible && view is Switch))
{
    var bounds = AbsoluteLayout.GetLayoutBounds(view);
    var text = view is Label label ? $" \"{label.Text}\"" : view is Entry entry ? $" \"{entry.Placeholder}\"" : view is Switch toggle ? $" {(toggle.IsToggled ? "on" : "off")}" : "";
    Console.WriteLine($"  {view.GetType().Name}{text} at ({bounds.X}, {bounds.Y})");
}
