/*
 * Handles taps on the browser page's header: opening and closing search, running a search, and
 * loading the home, account, cart, help or menu-link pages through LoadUrl. Search state lives in
 * IsSearchOpen, and each change to it is followed by LayoutHeader so the icons match. A type-ahead
 * raised by the page's script opens search before searching.
 */
using System;
using System.Linq;
using SelsaFen.Interfaces;
using SelsaFen.UIControls;
using Xamarin.Forms;

namespace SelsaFen.Views
{
    public partial class HybridWebBrowser : ContentPage
    {
        private int searchSite;

        void OnSearchTapped(object sender, EventArgs e)
        {
            if (IsSearchOpen)
                CloseSearch();
            else
                OpenSearch();
        }

        private void OpenSearch()
        {
            // Set before LayoutHeader runs, because it reads this flag to choose between the help
            // and close icons.
            IsSearchOpen = true;
            LayoutHeader(HeaderKind);
        }

        private void CloseSearch()
        {
            IsSearchOpen = false;
            LayoutHeader(HeaderKind);
        }

        void OnSearch(object sender, EventArgs e)
        {
            // Whitespace-only text is ignored; otherwise the term is passed as both the old and
            // the new text.
            if (!string.IsNullOrWhiteSpace(searchEntry.Text))
                NavigateToSearch(new TextChangedEventArgs(searchEntry.Text, searchEntry.Text));
        }

        // Typing only edits the term: return (OnSearch) searches.
        void OnSearchTextChanged(object sender, TextChangedEventArgs e)
        {
        }

        void OnClearTapped(object sender, EventArgs e)
        {
            // This only empties the box; search stays open.
            searchEntry.Text = string.Empty;
        }

        void HybridWebOnOnTypeAheadElevated(object sender, OnTypeAheadElevatedEventArgs e)
        {
            // Opens search first, so the search header is laid out before the term is applied.
            if (!IsSearchOpen)
                OpenSearch();
            ApplySearchTerm(e);
            OnSearch(sender, e);
        }

        private void ApplySearchSite(int site)
        {
            searchSite = site;
        }

        void OnShareTapped(object sender, EventArgs e)
        {
            ShareCurrentUrl(sender, e);
        }

        void OnHomeTapped(object sender, EventArgs e)
        {
            LoadUrl(App.BaseUrl);
        }

        void OnAccountTapped(object sender, EventArgs e)
        {
            // TrimStart drops the route's leading slash, so a base URL ending in '/' plus
            // '/account' yields one slash, not two.
            LoadUrl(App.BaseUrl + App.AccountRoute.TrimStart('/'));
        }

        void OnCartTapped(object sender, EventArgs e)
        {
            LoadUrl(App.BaseUrl + App.Cart.TrimStart('/'));
        }

        // Help, close and the search hint share this place in the header.
        void OnHelpTapped(object sender, EventArgs e)
        {
            if (IsSearchOpen)
                CloseSearch();
            else
                LoadUrl(App.HelpCenterUrl);
        }

        void OnSecondMenuTapped(object sender, EventArgs e)
        {
            LoadMenuLink(secondMenuLabel.Text);
        }

        void OnThirdMenuTapped(object sender, EventArgs e)
        {
            LoadMenuLink(thirdMenuLabel.Text);
        }

        // A header button opens the menu link that its label names.
        private void LoadMenuLink(string displayName)
        {
            // Takes the first exact DisplayName match; with no menu or no match, nothing loads.
            // NavigateUrl is appended as it stands, untrimmed.
            var item = HamburgerMenu?.MenuItems.FirstOrDefault(menuItem => menuItem.DisplayName == displayName);
            if (item != null)
                LoadUrl(App.BaseUrl + item.NavigateUrl);
        }

        void OnSettingsToggled(object sender, ToggledEventArgs e)
        {
            var urbanAirshipService = DependencyService.Get<IUrbanAirshipService>();
            // Sets the new state first, then calls the override, in that order.
            urbanAirshipService.ToggleNotificationsEnabled(e.Value);
            urbanAirshipService.OverrideNotificationsEnabled();
        }
    }
}
