/*
 * Holds the browser page's controls and cart count, reacts to web view events, and lays out the
 * header. A page-init event shows the waiting modal, records CurrentUrl and refreshes the header
 * through TransformHeader; page-complete hides the modal. Every load request goes to
 * IWebBrowserService through LoadUrl. NavigateUrl keeps PendingUrl, CurrentUrl and HistoryItems in
 * step, while SetMenu and LayoutHeader set icon visibility from the URL and HeaderKind.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SelsaFen.Enums;
using SelsaFen.Interfaces;
using SelsaFen.Models;
using SelsaFen.UIControls;
using Xamarin.Forms;

namespace SelsaFen.Views
{
    public partial class HybridWebBrowser : ContentPage
    {
        private Image menuButtonIcon, homeIcon, searchIcon, shareIcon, cartIcon, accountIcon, helpIcon, closeIcon, clearIcon, backIcon;
        private Label searchHintLabel, firstMenuLabel, secondMenuLabel, thirdMenuLabel;
        private CustomEntry searchEntry;
        private BoxView firstDivider, secondDivider, thirdDivider;
        private CustomSwitch settingsSwitch;
        private HybridWebView hybridWebView;
        private WebView webView;
        private ContentView menuOverlay;
        private Grid rootGrid;
        private RowDefinition headerRow;
        private ColumnDefinition firstColumn, secondColumn;
        private StackLayout leftStack, rightStack, backButtonStack;
        private CustomLabel titleLabel;

        /// <summary>
        /// Static, so it is shared by every instance and readable without one; SetMenu shows it on
        /// the badge.
        /// </summary>
        public static int CartVolume { get; set; }

        void OnPageSizeChanged(object sender, EventArgs e)
        {
            LayoutObjectsAsync();
        }

        // At the start and when a page above closes (Settings may have changed notifications).
        protected override void OnAppearing()
        {
            settingsSwitch.IsToggled = DependencyService.Get<IUrbanAirshipService>().NotificationsEnabled();
        }

        async void HybridWebOnOnPageInit(object sender, OnPageInitEventArgs e)
        {
            // Shown before the await, so it covers the header refresh; HybridWebOnOnPageCompleted
            // hides it.
            ShowWaitingModal();
            CurrentUrl = e.Url;
            await TransformHeader(e.Url);
        }

        void HybridWebOnOnPageCompleted(object sender, OnPageCompletedEventArgs e)
        {
            HideWaitingModal();
        }

        async void HybridWebOnOnForceCartCountUpdate(object sender, EventArgs e)
        {
            // Reruns the header refresh for the current page without loading anything.
            await TransformHeader(CurrentUrl);
        }

        void HybridWebOnOnOpenExternalLink(object sender, OnOpenExternalLinkEventArgs e)
        {
            DependencyService.Get<IWebBrowserService>().OpenCustomTab(e.Url);
        }

        public async Task TransformHeader(Uri uri)
        {
            await CheckAuthenticationStatus(uri);
        }

        private void LoadUrl(string url)
        {
            DependencyService.Get<IWebBrowserService>().SetUrl(url);
        }

        /// <summary>
        /// GotoWVPage, NavigateTo and NavigateToUrlTapCommand each only call LoadUrl.
        /// </summary>
        private void GotoWVPage(string url)
        {
            LoadUrl(url);
        }

        private void NavigateTo(string url)
        {
            LoadUrl(url);
        }

        private void NavigateToUrlTapCommand(string url)
        {
            LoadUrl(url);
        }

        private void HideLoader()
        {
            HideWaitingModal();
        }

        // Runs while the URL loads: the page it leaves goes to history, unless GoBack brought us here.
        private void NavigateUrl(Uri uri)
        {
            // A repeat of the pending URL is ignored, so a duplicate load event adds no history.
            if (uri == null || uri == PendingUrl) return;
            // Example: with A pending, loading B records A in history. If B equals
            // LastNavigatedUrl, the marker is cleared and nothing is recorded. Uri's == compares
            // values.
            if (uri == LastNavigatedUrl)
                LastNavigatedUrl = null;
            else if (PendingUrl != null)
                HistoryItems.Add(new HistoryItem(PendingUrl, DateTime.Now));
            PendingUrl = uri;
            CurrentUrl = uri;
        }

        // The header icons for the page, and the menu's cart badge.
        private void SetMenu()
        {
            // The path is lower-cased, so SharePathBlacklist entries only match when written in
            // lower case.
            var path = CurrentUrl.AbsolutePath.ToLower();
            homeIcon.IsVisible = path != new Uri(App.BaseUrl).AbsolutePath;
            shareIcon.IsVisible = !App.SharePathBlacklist.Any(blacklisted => path.StartsWith(blacklisted));
            // The icons are set even when the badge layout is absent. Example: CartVolume 0 hides
            // the badge, and 3 shows it reading "3".
            if (CartBadgeLayout == null) return;
            CartBadgeLayout.IsVisible = CartVolume > 0;
            CartBadgeLabel.Text = CartVolume.ToString();
        }

        private void ShowHeader(bool hideSearch = false)
        {
            LayoutHeader(hideSearch ? HeaderType.HeaderNoSearch : HeaderType.FullHeader);
        }

        private void HideHeader()
        {
            LayoutHeader(HeaderType.NoHeader);
        }

        // Shows the header rows of that kind and sizes the web view below them.
        private void LayoutHeader(HeaderType kind)
        {
            HeaderKind = kind;
            foreach (var icon in new View[] { menuButtonIcon, searchIcon, cartIcon, accountIcon })
                icon.IsVisible = kind != HeaderType.NoHeader;
            // Example: FullHeader with search closed shows help, entry, clear and the menu items.
            // HeaderNoSearch with search open shows close, hint, entry and clear; with search
            // closed, the entry hides.
            helpIcon.IsVisible = kind != HeaderType.NoHeader && !IsSearchOpen;
            closeIcon.IsVisible = searchHintLabel.IsVisible = kind != HeaderType.NoHeader && IsSearchOpen;
            // Reads closeIcon.IsVisible, so it must come after the line above.
            searchEntry.IsVisible = clearIcon.IsVisible = kind == HeaderType.FullHeader || closeIcon.IsVisible;
            foreach (var view in new View[] { firstDivider, settingsSwitch, firstMenuLabel, secondDivider, secondMenuLabel, thirdDivider, thirdMenuLabel })
                view.IsVisible = kind == HeaderType.FullHeader;
            // Home and share are only forced off here; for the other kinds, SetMenu decides them.
            if (kind == HeaderType.NoHeader)
                homeIcon.IsVisible = shareIcon.IsVisible = false;
            AdjustForKeyboard(false);
        }

        public void ShowAboutModal()
        {
            ClosePage();
            IsBackPending = false;
            LoadUrl(App.BaseUrl + "aboutus");
        }
    }
}
