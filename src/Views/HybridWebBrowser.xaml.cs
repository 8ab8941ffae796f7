/*
 * Code-behind for a Xamarin.Forms page that hosts a hybrid web view, with a second view (webView)
 * used as a waiting overlay. The overlay is shown by resetting its translation and fading it in,
 * and hidden by fading it out and pushing it far off to the side. Navigation state is held in
 * static fields, so every instance of the page shares it: the history list, the current, pending
 * and last URLs, and the header kind. GoBack pops the newest history entry and reloads it.
 * AdjustForKeyboard resizes the web view with proportional bounds picked by header kind.
 * PerformAppLogin stores an auth value, copies cookies into the platform cookie store, then loads
 * the redirect path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static SelsaFen.Constants;
using SelsaFen.Enums;
using SelsaFen.Helpers;
using SelsaFen.Interfaces;
using SelsaFen.Models;
using SelsaFen.UIControls;
using SelsaFen.ViewModels;
using Rollbar;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaFen.Views
{
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class HybridWebBrowser : ContentPage
{
    /// <summary>
    /// One token per page instance; HideWaitingModal cancels it, and once cancelled it stays
    /// cancelled for the life of the page.
    /// </summary>
    private readonly CancellationTokenSource loadCancellation = new CancellationTokenSource();
    private int subMenuFontSize = 10;
    private int menuFontSize = 12;
    private int largeMargin = 12;
    private readonly Color headerColor = Color.FromHex("#e0e4e8");
    private readonly Color accentColor = Color.FromHex("#677582");
    /// <summary>
    /// Static backing fields from here on are shared by all HybridWebBrowser instances, unlike the
    /// instance fields for fonts, colours and menu items.
    /// </summary>
    private static Models.AppMenuResult appMenuData;
    private int cartBadgeFontSize = 16;
    private static int cachedAlphabetSquareSize;
    private static Uri cachedCurrentUrl;
    private static bool waitingModalHidden;
    private static bool modalLoaderShown;
    private static Uri pendingUrl;
    private static Uri lastNavigatedUrl;
    private static string pageHeaderText;
    private static readonly List<HistoryItem> historyItems = new List<HistoryItem>();
    private static bool objectsLaidOut;
    private static HeaderType headerKind;
    private MenuLetterLabel menuLetterLabel;
    private HamburgerMenuViewModel hamburgerMenuViewModel;
    private ActionListItem shopByBrandItem;
    private ActionListItem shopByDepartmentItem;
    private ActionListItem moreWaysToShopItem;
    private ActionListItem moreWaysToSaveItem;
    private AbsoluteLayout cartBadgeLayout;
    private MenuLabel cartBadgeLabel;
    private Image menuIcon;
    private StackLayout headerStack;
    private bool searchOpen;
    private bool backPending;
    
        public HybridWebBrowser()
        {
            try
            {
                // Must run before the handlers below are attached, because the named XAML elements
                // are only assigned here.
                InitializeComponent();
                hybridWebView.OnPageCompleted += HybridWebOnOnPageCompleted;
                hybridWebView.OnPageInit += HybridWebOnOnPageInit;
                hybridWebView.OnTypeAheadElevated += HybridWebOnOnTypeAheadElevated;
                hybridWebView.OnForceCartCountUpdate += HybridWebOnOnForceCartCountUpdate;
                hybridWebView.OnOpenExternalLink += HybridWebOnOnOpenExternalLink;
                SizeChanged += OnPageSizeChanged;

                var menuTap = new TapGestureRecognizer();
                menuTap.Tapped += OnMenuButtonTapped;
                menuButtonIcon.GestureRecognizers.Add(menuTap);
                
                var backTap = new TapGestureRecognizer();
                backTap.Tapped += OnBackTapped;
                backButtonStack.GestureRecognizers.Add(backTap);
                // The same recognizer is attached to the overlay, so tapping outside the menu acts
                // the same as tapping the back button.
                menuOverlay.GestureRecognizers.Add(backTap);
                
                var secondMenuTap = new TapGestureRecognizer();
                secondMenuTap.Tapped += OnSecondMenuTapped;
                secondDivider.GestureRecognizers.Add(secondMenuTap);
                secondMenuLabel.GestureRecognizers.Add(secondMenuTap);

                var thirdMenuTap = new TapGestureRecognizer();
                thirdMenuTap.Tapped += OnThirdMenuTapped;
                thirdDivider.GestureRecognizers.Add(thirdMenuTap);
                thirdMenuLabel.GestureRecognizers.Add(thirdMenuTap);
                
                searchEntry.Completed += OnSearch;
                
            }
            catch (Exception ex)
            {
                // Any construction failure is reported at Info level and swallowed, so the page
                // can still appear with only part of its handlers attached.
                RollbarHelper.SendRollbarData(ex, null, ErrorLevel.Info);
            }
        }
        
        public void ShowWaitingModal()
        {
            try
            {
                // Resetting the translation undoes the off-screen offset that HideWaitingModal
                // applies.
                webView.IsVisible = true;
                webView.TranslationX = 0;
                webView.TranslationY = 0;
                if (App.DoAnimations)
                {
                    webView.Opacity = 0;
                    // The fade is not awaited, so the method returns while the 300 ms fade-in is
                    // still running.
                    webView.FadeTo(1, 300);
                }
            }
            catch (Exception ex)
            {
                RollbarHelper.SendRollbarData(ex, null, ErrorLevel.Info);
            }
        }

        public void SetLoaderContent()
        {
            webView.Source = DependencyService.Get<IContentService>().GetLoaderContent();
        }
        
        /// <summary>
        /// Async void means callers cannot await the hide or observe its errors; all exceptions are
        /// caught and reported below.
        /// </summary>
        public async void HideWaitingModal()
        {
            try
            {
                if (!loadCancellation.IsCancellationRequested)
                    loadCancellation.Cancel();
                
                // The preference defaults to true when unset. When it is stored as false, the
                // method returns after cancelling, leaving the overlay and WaitingModalHidden
                // untouched.
                if (!Xamarin.Essentials.Preferences.Get(PreferenceKeys.OnInitCompleted, true)) return;

                waitingModalHidden = true;
                
                // Below full opacity with no fade running means the overlay is already faded out,
                // so nothing more is done. A fade-in still in progress does not stop here, and the
                // overlay is faded back out.
                if (webView.Opacity < 1 && !webView.AnimationIsRunning(nameof(ViewExtensions.FadeTo))) return;
                
                if (App.DoAnimations) 
                    await webView.FadeTo(0, 200);
                // Moves the overlay far off-screen so it no longer sits over the web content, even
                // when animations are off.
                webView.TranslationX = int.MaxValue;
            }
            catch (Exception ex)
            {
                RollbarHelper.SendRollbarData(ex, null, ErrorLevel.Info);
            }
        }
        
    public void GoBack(bool sendToBackground)
        {
            try
            {
                // A pending back closes the page on the UI thread and clears the flag, without
                // touching the history list.
                if (IsBackPending)
                {
                    Device.BeginInvokeOnMainThread(ClosePage);
                    IsBackPending = false;
                    return;
                }
                if (HistoryItems.Count > 0)
                {
                    // Picks the entry with the latest VisitDateTime. For visits at 10:00 and
                    // 10:05, the 10:05 entry is removed and reloaded. OrderBy is stable, so with
                    // equal times the entry later in the list wins.
                    var lastHistoryResult = HistoryItems.OrderBy(a => a.VisitDateTime).LastOrDefault();
                    if (lastHistoryResult != null)
                    {
                        HistoryItems.Remove(lastHistoryResult);
                        // Recorded before LoadUrl so the reload can be matched against the entry
                        // that was just popped.
                        LastNavigatedUrl = lastHistoryResult.Uri;
                        LoadUrl(lastHistoryResult.Uri.OriginalString);
                    }
                    else
                    {
                        LoadUrl(App.BaseUrl + "/apps/utility/appBack");
                    }
                }
                else if (sendToBackground)
                {
                    // With empty history and sendToBackground set, the app is backgrounded and no
                    // page is loaded.
                    DependencyService.Get<IPlatformService>().SendAppToBackground();
                    return;
                }
                else
                {
                    // Empty history without backgrounding loads the site's appBack utility path
                    // under App.BaseUrl and then calls HideLoader.
                    LoadUrl(App.BaseUrl + "/apps/utility/appBack");
                    HideLoader();
                }
            }
            catch (Exception ex)
            {
                RollbarHelper.SendRollbarData(ex, null, ErrorLevel.Info);
            }
        }
        
        /// <summary>
        /// Bounds are proportional (flags All): x = 1 right-aligns the view, and y/height are
        /// fractions of the page. The height fraction is chosen first and stays 1 for any header
        /// kind not listed.
        /// </summary>
        public void AdjustForKeyboard(bool isKeyBoardShown)
        {
            var keyboard = 1d;

            switch (HeaderKind)
            {
                case HeaderType.FullHeader:
                    keyboard = .4;
                    break;
                case HeaderType.NoHeader:
                    keyboard = .6;
                    break;
                case HeaderType.HeaderNoSearch:
                    keyboard = .5;
                    break;
            }

            double keyboardData;
            if (isKeyBoardShown)
            {
                double anchor;
                switch (HeaderKind)
                {
                    case HeaderType.FullHeader:
                        anchor = .365;
                        break;
                    case HeaderType.NoHeader:
                        anchor = 0.0;
                        break;
                    case HeaderType.HeaderNoSearch:
                        anchor = 0.17;
                        break;
                    default:
                        anchor = 1;
                        break;
                }
                // Example with FullHeader and the keyboard shown: y = .365 and height = .4, so the
                // web view takes 40% of the page, placed 36.5% of the way down the free space.
                AbsoluteLayout.SetLayoutBounds(hybridWebView, new Rectangle(1, anchor, 1, keyboard));
            }
            else
            {
                switch (HeaderKind)
                {
                    case HeaderType.FullHeader:
                        keyboardData = .78;
                        break;
                    case HeaderType.NoHeader:
                        keyboardData = 1;
                        break;
                    case HeaderType.HeaderNoSearch:
                        keyboardData = .916;
                        break;
                    default:
                        keyboardData = 1;
                        break;
                }
                // With the keyboard hidden, y = 1 bottom-aligns the view. FullHeader height .78
                // leaves the top 22% for the header, and NoHeader fills the whole page.
                AbsoluteLayout.SetLayoutBounds(hybridWebView, new Rectangle(1, 1, 1, keyboardData));
            }
            // Flags are set after the bounds; both take effect on the next layout pass, so the
            // order between them does not matter.
            AbsoluteLayout.SetLayoutFlags(hybridWebView, AbsoluteLayoutFlags.All);
        }
        
        #region Global Properties

        /// <summary>
        /// Public static accessors let other code read and set shared page state without holding a
        /// page instance.
        /// </summary>
        public static Models.AppMenuResult AppMenuData { get { return appMenuData; } set { appMenuData = value; } }
        public static int AlphabetSquareSize { get { return cachedAlphabetSquareSize; } set { cachedAlphabetSquareSize = value; } }
        public static Uri CurrentUrl { get { return cachedCurrentUrl; } set { cachedCurrentUrl = value; } }
        public static bool WaitingModalHidden { get { return waitingModalHidden; } set { waitingModalHidden = value; } }

        #endregion Global Properties

        private static bool ModalLoaderShown { get { return modalLoaderShown; } set { modalLoaderShown = value; } }
        private static Uri PendingUrl { get { return pendingUrl; } set { pendingUrl = value; } }
        private static Uri LastNavigatedUrl { get { return lastNavigatedUrl; } set { lastNavigatedUrl = value; } }
        private static string PageHeaderText { get { return pageHeaderText; } set { pageHeaderText = value; } }
        /// <summary>
        /// Getter only: the list object is fixed and shared, but its contents are changed in place
        /// by GoBack and by any code that adds history.
        /// </summary>
        private static List<HistoryItem> HistoryItems { get { return historyItems; } }
        private static bool ObjectsLaidOut { get { return objectsLaidOut; } set { objectsLaidOut = value; } }
        private static HeaderType HeaderKind { get { return headerKind; } set { headerKind = value; } }
        private int SubMenuFontSize { get { return subMenuFontSize; } set { subMenuFontSize = value; } }
        private int MenuFontSize { get { return menuFontSize; } set { menuFontSize = value; } }
        private int LargeMargin { get { return largeMargin; } set { largeMargin = value; } }
        private Color HeaderColor { get { return headerColor; } }
        private Color AccentColor { get { return accentColor; } }
        private MenuLetterLabel MenuLetter { get { return menuLetterLabel; } set { menuLetterLabel = value; } }
        private HamburgerMenuViewModel HamburgerMenu { get { return hamburgerMenuViewModel; } set { hamburgerMenuViewModel = value; } }
        private ActionListItem ShopByBrandItem { get { return shopByBrandItem; } set { shopByBrandItem = value; } }
        private ActionListItem ShopByDepartmentItem { get { return shopByDepartmentItem; } set { shopByDepartmentItem = value; } }
        private ActionListItem MoreWaysToShopItem { get { return moreWaysToShopItem; } set { moreWaysToShopItem = value; } }
        private ActionListItem MoreWaysToSaveItem { get { return moreWaysToSaveItem; } set { moreWaysToSaveItem = value; } }
        private AbsoluteLayout CartBadgeLayout { get { return cartBadgeLayout; } set { cartBadgeLayout = value; } }
        private MenuLabel CartBadgeLabel { get { return cartBadgeLabel; } set { cartBadgeLabel = value; } }
        private int CartBadgeFontSize { get { return cartBadgeFontSize; } set { cartBadgeFontSize = value; } }
        private Image MenuIcon { get { return menuIcon; } set { menuIcon = value; } }
        private StackLayout HeaderStack { get { return headerStack; } set { headerStack = value; } }
        private bool IsSearchOpen { get { return searchOpen; } set { searchOpen = value; } }
        private bool IsBackPending { get { return backPending; } set { backPending = value; } }

        public void PerformAppLogin(string authValue, string redirectUrl, string cookieString)
        {
            try
            {
                // The auth value is kept in application properties as well as in a cookie below.
                Application.Current.Properties[PreferenceKeys.AuthValue] = authValue;
                // Saving is started but not awaited, so the cookie and navigation steps run before
                // the properties are written.
                Application.Current.SavePropertiesAsync().ConfigureAwait(false);

                // The auth cookie is set on the full cookie domain, while cookies parsed from the
                // header below use the base domain.
                DependencyService.Get<ICookieCollectionService>().SetCookie(new System.Net.Cookie
                {
                        Name = PreferenceKeys.AuthValue,
                        Value = authValue,
                        Domain = App.FullCookieDomain
                });

                var cookies = CookieHelper.GetAllCookiesFromHeader(cookieString,
                        App.BaseCookieDomain, false);

                foreach (var c in cookies)
                {
                    // Cookies with no name are skipped rather than passed to the cookie store.
                    if (string.IsNullOrEmpty(c.Name)) continue;
                    
                    DependencyService.Get<ICookieCollectionService>().SetCookie(c);
                }

                // redirectUrl is appended directly, so it must be a path such as "/account", which
                // gives App.BaseUrl + "/account".
                LoadUrl(App.BaseUrl + redirectUrl);
            }
            catch (Exception ex)
            {
                // Failures anywhere in the login sequence are reported and swallowed, so the steps
                // already done remain in place.
                RollbarHelper.SendRollbarData(ex, null, ErrorLevel.Info);
            }
        }
}
}
