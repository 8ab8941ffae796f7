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
            AppMenuData2 = new AppMenuResult();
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
            AnimateMenu();
        }

        void ClosePage()
        {
            Navigation.PopModalAsync(false);
        }

        //methods
        async void AnimateMenu()
        {
            try
            {

                var w = Application.Current.MainPage.Width;
                if (App.DoAnimations)
                {
                    await Task.Delay(1000);
                    webView.Opacity = 1;
                    await webView.FadeTo(0, 300, null);

                }
                else
                {
                    webView.TranslationX = w;
                    webView.TranslationY = 0;
                }
                webView.IsVisible = false;
            }
            catch (Exception exc)
            {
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

                var PropertyDictionary = Application.Current.Properties;
                string AuthCookieValue = string.Empty;
                string CartVolume = string.Empty;

                if (PropertyDictionary.ContainsKey(App.KBN_Metro_Session_Cookie_Name))
                {
                    AuthCookieValue = PropertyDictionary[App.KBN_Metro_Session_Cookie_Name].ToString();
                }
                var cart_volume = PropertyDictionary.ContainsKey(App.CartVolumeCookieKey) ? PropertyDictionary[App.CartVolumeCookieKey]?.ToString() : null;
                if (cart_volume.IsNotNoE())
                    CartVolume = cart_volume;
                else
                {
                    using (var request = new ApiRequest())
                    {
                        int? cart_count = await request.Get<int?>(App.BaseUrl + App.CartWidgetDetails);
                        if (cart_count.HasValue) CartVolume = cart_count.ToString();
                    }

                }
                var AppMenuData = new AppHeaderDetailResponse()
                {
                    Authentication = {
                        FirstName = PropertyDictionary.ContainsKey(App.KBN_Metro_Session_First_Name) ? PropertyDictionary[App.KBN_Metro_Session_First_Name]?.ToString() : string.Empty,
                        IsAuthenticated = !string.IsNullOrEmpty(AuthCookieValue)

                    },
                    CartCount = !string.IsNullOrEmpty(CartVolume) ? Convert.ToInt32(CartVolume) : 0
                };

                HybridWebBrowser.AppMenuData.IsAuthenticated = AppMenuData.Authentication.IsAuthenticated;
                HybridWebBrowser.AppMenuData.FirstName = AppMenuData.Authentication.FirstName;
                HybridWebBrowser.CartVolume = AppMenuData.CartCount;
                var url = System.Net.WebUtility.UrlDecode(uri.PathAndQuery.ToLower());

                BuildMenu();
                NavigateUrl(uri);
                SetMenu();
                if (url.Contains(App.LogInRoute))
                {
                    var routeSplit = uri.Query.Split('&')[0].Split('=');
                    if (AppMenuData.Authentication.IsAuthenticated)
                    {
                        if (PropertyDictionary.ContainsKey(App.KBN_Metro_Session_Cookie_Name))
                        {
                            var _cookie = new System.Net.Cookie()
                            {
                                Name = App.KBN_Metro_Session_Cookie_Name,
                                Value = PropertyDictionary[App.KBN_Metro_Session_Cookie_Name].ToString(),
                                Expired = false,
                                Expires = DateTime.Now.AddDays(7),
                                Domain = App.FullCookieDomain,
                                Path = "/"
                            };
                            DependencyService.Get<ICookieCollectionService>().SetCookie(_cookie);
                            DependencyService.Get<IWebBrowserService>().StopLoading();
                            Uri NewLocation = new System.Uri($"{App.BaseUrl}{System.Net.WebUtility.UrlDecode(routeSplit.Length > 1 ? routeSplit[1] : string.Empty).TrimStart('/')}");
                            GotoWVPage(NewLocation.OriginalString);
                        }
                    }

                }
                else if (url.Contains(App.MyGHome) && (!url.Contains(App.paymethods) && !url.Contains(App.Myginfo)) && !AppMenuData.Authentication.IsAuthenticated)
                {
                    WebViewNavigationStarted_Stage1(please_hide_myg_menu: true);
                }
                else
                if (url == App.paymethods)
                {
                    WebViewNavigationStarted_Stage2();
                    GotoWVPage($"{App.BaseUrl}{App.Myginfo}");
                }
                else
                if (url.Contains(App.Cart) && !url.Contains(App.emptycart))
                {
                    WebViewNavigationStarted_Stage1(please_hide_myg_menu: true);
                }
                else if (url.Contains(App.BillDetail) || url.Contains(App.ServiceOrder))
                {
                    WebViewNavigationStarted_Stage1(please_hide_myg_menu: true);
                }
                else if (url.Contains(App.NewServiceRoute) || url.Contains(App.customerservice))
                {
                    WebViewNavigationStarted_Stage2();
                }
                else
                if (url == App.emptycart)
                {
                    HistoryItems.Clear();
                    WebViewNavigationStarted_Stage2();
                    modalLoaderShown = false;
                }

                else if (IsSearchOpen)
                    WebViewNavigationStarted_Stage1();
                else
                {
                    WebViewNavigationStarted_Stage1();
                    BuildMenu();
                }


                PropertyDictionary = null;
                AuthCookieValue = null;
                CartVolume = null;
            }
            catch (Exception exc)
            {
                RollbarHelper.SendRollbarData(exc);
            }
        }
    }
}
