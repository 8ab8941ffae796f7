/*
 * The code hides the page's web view and works out the signed-in state and cart count from stored
 * app properties. It then updates the shared menu data, builds the menu, navigates to the given
 * URI and chooses header visibility by matching the decoded path and query against route
 * constants. On a login route with a stored token, it copies the token into a browser cookie,
 * stops the current load and redirects to the path from the first query parameter. Exceptions in
 * both async methods are sent to Rollbar and swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using SelsaFen.Droid;
using SelsaFen.Helpers;
using SelsaFen.Interfaces;
using SelsaFen.Models;
using SelsaFen.UIControls;
using Newtonsoft.Json;
using Rollbar;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaFen.Views
{
    public partial class HybridWebBrowser : ContentPage
    {

        //constructor
        static HybridWebBrowser()
        {
            // These fields are static, so every instance of the page shares them; both URL fields
            // start at App.BaseUrl.
            appMenuData = new AppMenuResult();
            cachedAlphabetSquareSize = 40;
            cachedCurrentUrl = new System.Uri(App.BaseUrl);
            waitingModalHidden = false;
            modalLoaderShown = true;
            pendingUrl = new System.Uri(App.BaseUrl);
            pageHeaderText = string.Empty;
            historyItems = new List<HistoryItem>();
        }

        //events
        void OnBackTapped(object sender, EventArgs e)
        {
            // FadeOutLoader is async void, so this handler returns before the fade finishes.
            FadeOutLoader();
        }

        void ClosePage()
        {
            // The returned task is not awaited, so ClosePage returns before the modal page is
            // removed.
            Navigation.PopModalAsync(false);
        }

        //methods
        async void FadeOutLoader()
        {
            try
            {

                // The width is needed by the non-animated branch, which moves the web view one
                // page width to the right, out of sight.
                var w = Application.Current.MainPage.Width;
                if (App.DoAnimations)
                {
                    // Opacity is forced to 1 so the 300 ms fade always starts from fully visible,
                    // one second after the call.
                    await Task.Delay(1000);
                    webView.Opacity = 1;
                    await webView.FadeTo(0, 300, null);

                }
                else
                {
                    webView.TranslationX = w;
                    webView.TranslationY = 0;
                }
                // Both branches end with the web view hidden.
                webView.IsVisible = false;
            }
            catch (Exception exc)
            {
                // As an async void method, its exceptions could not reach a caller, so they are
                // reported here.
                RollbarHelper.SendRollbarData(exc); 
            }
        }

        void SetPlaceholderWidth(double width)
        {
            MenuIcon.WidthRequest = width;
        }

        private async Task CheckAuthenticationStatus(System.Uri uri)
        {
            try
            {

                var properties = Application.Current.Properties;
                string authToken = string.Empty;
                string cartCount = string.Empty;

                if (properties.ContainsKey(App.UserAuthTokenKey))
                {
                    authToken = properties[App.UserAuthTokenKey].ToString();
                }
                // A stored cart count takes priority; the site is asked only when the stored value
                // fails IsNotNoE.
                var storedCartCount = properties.ContainsKey(App.CartVolumeCookieKey) ? properties[App.CartVolumeCookieKey]?.ToString() : null;
                if (storedCartCount.IsNotNoE())
                    cartCount = storedCartCount;
                else
                {
                    using (var request = new ApiRequest())
                    {
                        // A null result leaves cartCount empty, which becomes 0 below.
                        int? siteCartCount = await request.Get<int?>(App.BaseUrl + App.CartCountPath);
                        if (siteCartCount.HasValue) cartCount = siteCartCount.ToString();
                    }

                }
                // IsAuthenticated is true exactly when a non-empty token is stored. A non-numeric
                // cart count makes Convert.ToInt32 throw, which skips the menu and navigation.
                var headerDetails = new AppHeaderDetailResponse()
                {
                    Authentication = {
                        FirstName = properties.ContainsKey(App.UserFirstNameKey) ? properties[App.UserFirstNameKey]?.ToString() : string.Empty,
                        IsAuthenticated = !string.IsNullOrEmpty(authToken)

                    },
                    CartCount = !string.IsNullOrEmpty(cartCount) ? Convert.ToInt32(cartCount) : 0
                };

                HybridWebBrowser.AppMenuData.IsAuthenticated = headerDetails.Authentication.IsAuthenticated;
                HybridWebBrowser.AppMenuData.FirstName = headerDetails.Authentication.FirstName;
                HybridWebBrowser.CartVolume = headerDetails.CartCount;
                // The path is lowercased and decoded so that the route checks below can match
                // escaped characters regardless of case.
                var url = System.Net.WebUtility.UrlDecode(uri.PathAndQuery.ToLower());

                // The menu is built from the updated authentication data before the navigation
                // starts.
                BuildMenu();
                NavigateUrl(uri);
                SetMenu();
                if (url.Contains(App.LogInRoute))
                {
                    // Only the first query parameter is used. For example,
                    // "?returnUrl=%2Faccount&x=1" gives ["?returnUrl", "%2Faccount"], so the
                    // redirect is BaseUrl followed by "account". A query with no '=' redirects to
                    // BaseUrl.
                    var routeSplit = uri.Query.Split('&')[0].Split('=');
                    if (headerDetails.Authentication.IsAuthenticated)
                    {
                        if (properties.ContainsKey(App.UserAuthTokenKey))
                        {
                            // The cookie lasts seven days on FullCookieDomain with path "/", so
                            // every page on that domain receives the token.
                            var authCookie = new System.Net.Cookie()
                            {
                                Name = App.UserAuthTokenKey,
                                Value = properties[App.UserAuthTokenKey].ToString(),
                                Expired = false,
                                Expires = DateTime.Now.AddDays(7),
                                Domain = App.FullCookieDomain,
                                Path = "/"
                            };
                            DependencyService.Get<ICookieCollectionService>().SetCookie(authCookie);
                            // The load of the login page is stopped before moving to the redirect
                            // target.
                            DependencyService.Get<IWebBrowserService>().StopLoading();
                            Uri redirectUri = new System.Uri($"{App.BaseUrl}{System.Net.WebUtility.UrlDecode(routeSplit.Length > 1 ? routeSplit[1] : string.Empty).TrimStart('/')}");
                            GotoWVPage(redirectUri.OriginalString);
                        }
                    }

                }
                else if (url.Contains(App.AccountRoute) && (!url.Contains(App.PayMethodsRoute) && !url.Contains(App.AccountInfoRoute)) && !headerDetails.Authentication.IsAuthenticated)
                {
                    // Account pages other than pay methods and account info show the header
                    // without search only for signed-out users.
                    ShowHeader(hideSearch: true);
                }
                else
                if (url == App.PayMethodsRoute)
                {
                    // This needs an exact match, so a pay-methods URL with a query string falls
                    // through to the later checks.
                    HideHeader();
                    GotoWVPage($"{App.BaseUrl}{App.AccountInfoRoute}");
                }
                else
                if (url.Contains(App.Cart) && !url.Contains(App.EmptyCartRoute))
                {
                    ShowHeader(hideSearch: true);
                }
                else if (url.Contains(App.BillDetail) || url.Contains(App.ServiceOrder))
                {
                    ShowHeader(hideSearch: true);
                }
                else if (url.Contains(App.NewServiceRoute) || url.Contains(App.CustomerServiceRoute))
                {
                    HideHeader();
                }
                else
                if (url == App.EmptyCartRoute)
                {
                    // An empty cart clears the navigation history and hides the header.
                    HistoryItems.Clear();
                    HideHeader();
                    modalLoaderShown = false;
                }

                else if (IsSearchOpen)
                    ShowHeader();
                else
                {
                    // The fallback shows the full header and builds the menu a second time.
                    ShowHeader();
                    BuildMenu();
                }
            }
            catch (Exception exc)
            {
                // Any failure, including the cart request or the cookie service, ends here with
                // the header left unchanged.
                RollbarHelper.SendRollbarData(exc);
            }
        }
    }
}
