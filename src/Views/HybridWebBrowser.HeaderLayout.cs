/*
 * Lays out the browser page's header once and provides its navigation, search, share and menu
 * helpers. LayoutObjectsAsync sizes the web view and first column from the page width. It picks
 * font sizes and margins from the main page's width in three bands, loads icon images and places
 * each control with proportional AbsoluteLayout bounds in three header rows. It then attaches tap
 * handlers and ends by building the menu and loading its data. The other methods share static
 * state (the laid-out flag, CurrentUrl, AppMenuData) and Application properties, and the methods
 * with a try block report caught exceptions to Rollbar rather than rethrowing them.
 */
namespace SelsaFen.Views {
    using global::Xamarin.Forms.Xaml;
    using global::Xamarin.Forms;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::System.Threading;
    using global::System.Reflection;
    using global::System.Diagnostics;
    using global::System.Globalization;
    using global::System.Resources;
    using global::SelsaFen.Helpers;
    using global::SelsaFen.ViewModels;
    using global::Xamarin.Essentials;
    using global::Plugin.DeviceInfo;
    using SelsaFen.Models;
    using SelsaFen.UIControls;
    
    
    public partial class HybridWebBrowser : global::Xamarin.Forms.ContentPage {

        /// <summary>
        /// Being async void, callers cannot await it or observe its failures, so every exception is
        /// caught and reported below.
        /// </summary>
        private async void LayoutObjectsAsync() {
            try {
                // The flag is static and is set before any layout work, so once it is set a later
                // instance of the page skips this block. An exception partway through also leaves
                // it true, so layout is not retried.
                if ((HybridWebBrowser.ObjectsLaidOut == false)) {
                    HybridWebBrowser.ObjectsLaidOut = true;
                    this.hybridWebView.WidthRequest = this.Width;
                    // The column width is 60% of the page width rounded to an int, e.g. a 400-wide
                    // page gives 240, and the AlphabetSquareSize below becomes 240 / 6 = 40.
                    this.firstColumn.Width = System.Convert.ToInt32((0.6 * this.Width));
                    // Proportional Y position of the first header row; it moves to 0.09 for the
                    // second row and a fixed 0.17 is used for the third.
                    double row = 0.03;
                    HybridWebBrowser.AlphabetSquareSize = System.Convert.ToInt32((this.firstColumn.Width.Value / 6));
                    // The size bands key off the main page's width, not this page's. For example,
                    // 414 falls in the middle band, giving menu 16, submenu 18, margin 30 and
                    // badge 14.
                    if ((global::Xamarin.Forms.Application.Current.MainPage.Width >= 700)) {
                        this.MenuFontSize = 24;
                        this.SubMenuFontSize = 22;
                        this.LargeMargin = 32;
                        this.CartBadgeFontSize = 16;
                    }
                    else if ((global::Xamarin.Forms.Application.Current.MainPage.Width >= 375)) {
                        this.MenuFontSize = 16;
                        this.SubMenuFontSize = 18;
                        this.LargeMargin = 30;
                        this.CartBadgeFontSize = 14;
                    }
                    else {
                        this.MenuFontSize = 14;
                        this.SubMenuFontSize = 12;
                        this.LargeMargin = 24;
                        this.CartBadgeFontSize = 10;
                    }
                    // FromStream takes a factory, so the stream is opened when the image source
                    // loads rather than here.
                    this.backIcon.Source = global::Xamarin.Forms.ImageSource.FromStream(() => SelsaFen.Helpers.ImageHelper.GetImageStream(global::SelsaFen.Helpers.ImageHelper.BackIcon));
                    this.closeIcon.Source = global::Xamarin.Forms.ImageSource.FromStream(() => SelsaFen.Helpers.ImageHelper.GetImageStream(global::SelsaFen.Helpers.ImageHelper.CloseIcon));
                    this.helpIcon.Source = global::Xamarin.Forms.ImageSource.FromStream(() => SelsaFen.Helpers.ImageHelper.GetImageStream(global::SelsaFen.Helpers.ImageHelper.HelpIcon));
                    this.accountIcon.Source = global::Xamarin.Forms.ImageSource.FromStream(() => SelsaFen.Helpers.ImageHelper.GetImageStream(global::SelsaFen.Helpers.ImageHelper.AccountIcon));
                    // With AbsoluteLayoutFlags.All, all four values are fractions of the parent. X
                    // places the child over the free space, so on a 400-wide parent the 0.08-wide
                    // (32 px) icon sits at (400 - 32) * 0.825 = 303.6.
                    global::Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(this.accountIcon, new global::Xamarin.Forms.Rectangle(0.825, row, 0.08, 0.05));
                    global::Xamarin.Forms.AbsoluteLayout.SetLayoutFlags(this.accountIcon, global::Xamarin.Forms.AbsoluteLayoutFlags.All);
                    // The platform check runs once and the lambda captures the chosen name, so
                    // Android gets its own cart icon.
                    string image = (CrossDeviceInfo.Current.Platform == Plugin.DeviceInfo.Abstractions.Platform.Android ? global::SelsaFen.Helpers.ImageHelper.CartIconAndroid : global::SelsaFen.Helpers.ImageHelper.CartIcon);
                    this.cartIcon.Source = global::Xamarin.Forms.ImageSource.FromStream(() => SelsaFen.Helpers.ImageHelper.GetImageStream(image));
                    global::Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(this.cartIcon, new global::Xamarin.Forms.Rectangle(0.7, row, 0.08, 0.05));
                    global::Xamarin.Forms.AbsoluteLayout.SetLayoutFlags(this.cartIcon, global::Xamarin.Forms.AbsoluteLayoutFlags.All);
                    this.searchIcon.Source = global::Xamarin.Forms.ImageSource.FromStream(() => SelsaFen.Helpers.ImageHelper.GetImageStream(global::SelsaFen.Helpers.ImageHelper.SearchIcon));
                    global::Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(this.searchIcon, new global::Xamarin.Forms.Rectangle(0.18, row, 0.2, 0.06));
                    global::Xamarin.Forms.AbsoluteLayout.SetLayoutFlags(this.searchIcon, global::Xamarin.Forms.AbsoluteLayoutFlags.All);
                    this.menuButtonIcon.Source = global::Xamarin.Forms.ImageSource.FromStream(() => SelsaFen.Helpers.ImageHelper.GetImageStream(global::SelsaFen.Helpers.ImageHelper.MenuIcon));
                    // The menu and home icons get identical bounds and overlap in the top-left
                    // slot.
                    global::Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(this.menuButtonIcon, new global::Xamarin.Forms.Rectangle(0.02, row, 0.08, 0.05));
                    global::Xamarin.Forms.AbsoluteLayout.SetLayoutFlags(this.menuButtonIcon, global::Xamarin.Forms.AbsoluteLayoutFlags.All);
                    this.homeIcon.Source = global::Xamarin.Forms.ImageSource.FromStream(() => SelsaFen.Helpers.ImageHelper.GetImageStream(global::SelsaFen.Helpers.ImageHelper.HomeIcon));
                    global::Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(this.homeIcon, new global::Xamarin.Forms.Rectangle(0.02, row, 0.08, 0.05));
                    global::Xamarin.Forms.AbsoluteLayout.SetLayoutFlags(this.homeIcon, global::Xamarin.Forms.AbsoluteLayoutFlags.All);
                    // Help icon, close icon and search hint label all share the same top-right
                    // slot.
                    global::Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(this.helpIcon, new global::Xamarin.Forms.Rectangle(0.96, row, 0.08, 0.05));
                    global::Xamarin.Forms.AbsoluteLayout.SetLayoutFlags(this.helpIcon, global::Xamarin.Forms.AbsoluteLayoutFlags.All);
                    global::Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(this.closeIcon, new global::Xamarin.Forms.Rectangle(0.96, row, 0.08, 0.05));
                    global::Xamarin.Forms.AbsoluteLayout.SetLayoutFlags(this.closeIcon, global::Xamarin.Forms.AbsoluteLayoutFlags.All);
                    global::Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(this.searchHintLabel, new global::Xamarin.Forms.Rectangle(0.96, row, 0.08, 0.05));
                    global::Xamarin.Forms.AbsoluteLayout.SetLayoutFlags(this.searchHintLabel, global::Xamarin.Forms.AbsoluteLayoutFlags.All);
                    row = 0.09;
                    this.searchEntry.HorizontalTextAlignment = global::Xamarin.Forms.TextAlignment.Start;
                    // The search entry spans 68% of the width near the left of the second row.
                    global::Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(this.searchEntry, new global::Xamarin.Forms.Rectangle(0.04, row, 0.68, 0.07));
                    global::Xamarin.Forms.AbsoluteLayout.SetLayoutFlags(this.searchEntry, global::Xamarin.Forms.AbsoluteLayoutFlags.All);
                    this.clearIcon.Source = global::Xamarin.Forms.ImageSource.FromStream(() => SelsaFen.Helpers.ImageHelper.GetImageStream(global::SelsaFen.Helpers.ImageHelper.ClearIcon));
                    global::Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(this.clearIcon, new global::Xamarin.Forms.Rectangle(0.02, row, 0.08, 0.05));
                    global::Xamarin.Forms.AbsoluteLayout.SetLayoutFlags(this.clearIcon, global::Xamarin.Forms.AbsoluteLayoutFlags.All);
                    // Each recognizer is created inside the once-only block, so handlers are not
                    // attached twice by repeated calls.
                    global::Xamarin.Forms.TapGestureRecognizer tapClear = new TapGestureRecognizer();
                    tapClear.Tapped += this.OnClearTapped;
                    this.clearIcon.GestureRecognizers.Add(tapClear);
                    global::Xamarin.Forms.TapGestureRecognizer tapBack = new TapGestureRecognizer();
                    tapBack.Tapped += this.OnBackTapped;
                    this.backIcon.GestureRecognizers.Add(tapBack);
                    global::Xamarin.Forms.TapGestureRecognizer tapHome = new TapGestureRecognizer();
                    tapHome.Tapped += this.OnHomeTapped;
                    this.homeIcon.GestureRecognizers.Add(tapHome);
                    global::Xamarin.Forms.TapGestureRecognizer tapSearch = new TapGestureRecognizer();
                    tapSearch.Tapped += this.OnSearchTapped;
                    this.searchIcon.GestureRecognizers.Add(tapSearch);
                    global::Xamarin.Forms.TapGestureRecognizer tapShare = new TapGestureRecognizer();
                    tapShare.Tapped += this.OnShareTapped;
                    this.shareIcon.GestureRecognizers.Add(tapShare);
                    global::Xamarin.Forms.TapGestureRecognizer tapAccount = new TapGestureRecognizer();
                    tapAccount.Tapped += this.OnAccountTapped;
                    this.accountIcon.GestureRecognizers.Add(tapAccount);
                    global::Xamarin.Forms.TapGestureRecognizer tapCart = new TapGestureRecognizer();
                    tapCart.Tapped += this.OnCartTapped;
                    this.cartIcon.GestureRecognizers.Add(tapCart);
                    // One recognizer instance serves three views, so tapping the help icon, close
                    // icon or search hint label all run OnHelpTapped.
                    global::Xamarin.Forms.TapGestureRecognizer tapHelp = new TapGestureRecognizer();
                    tapHelp.Tapped += this.OnHelpTapped;
                    this.helpIcon.GestureRecognizers.Add(tapHelp);
                    this.closeIcon.GestureRecognizers.Add(tapHelp);
                    this.searchHintLabel.GestureRecognizers.Add(tapHelp);
                    global::Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(this.firstDivider, new global::Xamarin.Forms.Rectangle(0.96, row, 0.3, 0.07));
                    global::Xamarin.Forms.AbsoluteLayout.SetLayoutFlags(this.firstDivider, global::Xamarin.Forms.AbsoluteLayoutFlags.All);
                    global::Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(this.settingsSwitch, new global::Xamarin.Forms.Rectangle(0.96, row, 0.3, 0.05));
                    global::Xamarin.Forms.AbsoluteLayout.SetLayoutFlags(this.settingsSwitch, global::Xamarin.Forms.AbsoluteLayoutFlags.All);
                    this.settingsSwitch.Toggled += this.OnSettingsToggled;
                    // 0.09 - 0.028 = 0.062 lifts the label above the switch it sits beside, and
                    // the label is 0.1 tall against the switch's 0.05.
                    global::Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(this.firstMenuLabel, new global::Xamarin.Forms.Rectangle(0.96, (row - 0.028), 0.3, 0.1));
                    global::Xamarin.Forms.AbsoluteLayout.SetLayoutFlags(this.firstMenuLabel, global::Xamarin.Forms.AbsoluteLayoutFlags.All);
                    this.searchHintLabel.FontAttributes = global::Xamarin.Forms.FontAttributes.Bold;
                    // Same width bands as above, now choosing text sizes for the entry and menu
                    // labels.
                    if ((global::Xamarin.Forms.Application.Current.MainPage.Width >= 700)) {
                        this.searchEntry.FontSize = 32;
                        this.firstMenuLabel.FontSize = 16;
                        this.secondMenuLabel.FontSize = 24;
                        this.secondMenuLabel.FontAttributes = global::Xamarin.Forms.FontAttributes.Bold;
                        this.thirdMenuLabel.FontSize = 24;
                        this.thirdMenuLabel.FontAttributes = global::Xamarin.Forms.FontAttributes.Bold;
                        this.searchHintLabel.FontSize = 16;
                    }
                    else if ((global::Xamarin.Forms.Application.Current.MainPage.Width >= 375)) {
                        this.searchEntry.FontSize = 16;
                        this.firstMenuLabel.FontSize = 10;
                        this.secondMenuLabel.FontSize = 16;
                        this.secondMenuLabel.FontAttributes = global::Xamarin.Forms.FontAttributes.Bold;
                        this.thirdMenuLabel.FontSize = 16;
                        this.thirdMenuLabel.FontAttributes = global::Xamarin.Forms.FontAttributes.Bold;
                        this.searchHintLabel.FontSize = 14;
                    }
                    else {
                        this.searchEntry.FontSize = 14;
                        this.firstMenuLabel.FontSize = 8;
                        this.secondMenuLabel.FontSize = 12;
                        this.secondMenuLabel.FontAttributes = global::Xamarin.Forms.FontAttributes.Bold;
                        this.thirdMenuLabel.FontSize = 12;
                        this.thirdMenuLabel.FontAttributes = global::Xamarin.Forms.FontAttributes.Bold;
                        this.searchHintLabel.FontSize = 12;
                    }
                    // Second and third menu items split the third row: the left pair at X 0.04 and
                    // the right pair at X 0.96, each 47% wide with its divider and label sharing
                    // bounds.
                    global::Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(this.secondDivider, new global::Xamarin.Forms.Rectangle(0.04, 0.17, 0.47, 0.05));
                    global::Xamarin.Forms.AbsoluteLayout.SetLayoutFlags(this.secondDivider, global::Xamarin.Forms.AbsoluteLayoutFlags.All);
                    global::Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(this.secondMenuLabel, new global::Xamarin.Forms.Rectangle(0.04, 0.17, 0.47, 0.05));
                    global::Xamarin.Forms.AbsoluteLayout.SetLayoutFlags(this.secondMenuLabel, global::Xamarin.Forms.AbsoluteLayoutFlags.All);
                    global::Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(this.thirdDivider, new global::Xamarin.Forms.Rectangle(0.96, 0.17, 0.47, 0.05));
                    global::Xamarin.Forms.AbsoluteLayout.SetLayoutFlags(this.thirdDivider, global::Xamarin.Forms.AbsoluteLayoutFlags.All);
                    global::Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(this.thirdMenuLabel, new global::Xamarin.Forms.Rectangle(0.96, 0.17, 0.47, 0.05));
                    global::Xamarin.Forms.AbsoluteLayout.SetLayoutFlags(this.thirdMenuLabel, global::Xamarin.Forms.AbsoluteLayoutFlags.All);
                    // The menu is built before its data is loaded, and the method awaits the load
                    // as its last step.
                    this.BuildMenu();
                    await this.LoadMenuDataAsync();
                }
            }
            catch (Exception ex) {
                // The error is reported and swallowed, so the page continues with whatever layout
                // was applied before the failure.
                RollbarHelper.SendRollbarData(ex, null, global::Rollbar.ErrorLevel.Error);
            }
        }

        /// <summary>
        /// Reads the static CurrentUrl at tap time and shares it as text prefixed with "Here: ".
        /// This is outside a try, so failures are not reported to Rollbar.
        /// </summary>
        private async void ShareCurrentUrl(object sender, EventArgs e) {
            await global::Xamarin.Essentials.Share.RequestAsync(new ShareTextRequest { Text = "Here: " + HybridWebBrowser.CurrentUrl.ToString() });
        }

        private void NavigateToSearch(global::Xamarin.Forms.TextChangedEventArgs args) {
            // The typed text is trimmed and then URL-escaped as one path segment, e.g. " red shoes
            // " becomes BaseUrl + "/search/red%20shoes".
            this.NavigateTo((App.BaseUrl + ("/search/" + System.Uri.EscapeDataString(args.NewTextValue.Trim()))));
        }

        /// <summary>
        /// Takes a Task so it fits as a continuation; the task is ignored and GoBack is always
        /// called with false.
        /// </summary>
        private void GoBackOnTap(Task t) {
            this.GoBack(false);
        }

        /// <summary>
        /// Ensures menu data exists, refreshes the user section from stored properties, then slides
        /// the overlay in and widens the menu icon.
        /// </summary>
        private async Task ShowMenu() {
            try {
                // Menu data is loaded lazily here only when no departments are present; a
                // non-empty list is reused as is.
                if ((HybridWebBrowser.AppMenuData.Departments.Count == 0)) {
                    await this.LoadMenuDataAsync();
                }
                System.Collections.Generic.IDictionary<string,object> properties = Application.Current.Properties;
                // The token defaults to empty and stays empty if the key is missing. A stored null
                // yields null, and both count as not authenticated below.
                string authToken = string.Empty;
                if (properties.ContainsKey(App.UserAuthTokenKey)) {
                    authToken = properties[App.UserAuthTokenKey]?.ToString();
                }
                // Only FirstName and IsAuthenticated are filled in; the user is treated as signed
                // in whenever a non-empty token string is stored.
                AppUserAuthenticationResponse authentication = new AppUserAuthenticationResponse
                {
                    FirstName = (properties.ContainsKey(App.UserFirstNameKey) ? properties[App.UserFirstNameKey]?.ToString() : string.Empty),
                    IsAuthenticated = !(string.IsNullOrEmpty(authToken))};
                this.UpdateUserMenu(authentication);
                this.ShowMenuItems();
                // With animations on, the overlay slides to its resting position over 200 ms;
                // otherwise its translation is set directly to zero.
                if (App.DoAnimations) {
                    await this.menuOverlay.TranslateTo(0, 0, 200, Easing.Linear);
                }
                else {
                    this.menuOverlay.TranslationX = 0;
                    this.menuOverlay.TranslationY = 0;
                }
                if (App.DoAnimations) {
                    // Animates MenuIcon's WidthRequest from its current value to half of
                    // leftStack's width minus 10, e.g. a 300-wide stack gives 140.
                    global::Xamarin.Forms.Animation resize = new global::Xamarin.Forms.Animation(this.SetPlaceholderWidth, this.MenuIcon.WidthRequest, (this.leftStack.Width / 2) - 10);
                    // Steps every 16 ms for 200 ms, keyed on MenuIcon by the given animation name.
                    resize.Commit(this.MenuIcon, "CategoryFrameResize", 16, 200, Easing.Linear);
                }
                else {
                    // Without animations the same target width is applied at once.
                    this.MenuIcon.WidthRequest = (this.leftStack.Width / 2) - 10;
                }
            }
            catch (Exception ex) {
                RollbarHelper.SendRollbarData(ex, null, global::Rollbar.ErrorLevel.Error);
            }
        }

        /// <summary>
        /// Fetches the search site number from the API and applies it. If the request or parsing
        /// fails, ApplySearchSite is not called and the error is only reported.
        /// </summary>
        private async void GetSearchSite() {
            try {
                int site;
                // The request is disposed as soon as the value arrives, before the result is
                // applied.
                using (SelsaFen.Helpers.ApiRequest request = new ApiRequest()) {
                    site = await request.Get<int>((App.BaseUrl + "/search/site"));
                }
                this.ApplySearchSite(site);
            }
            catch (Exception ex) {
                RollbarHelper.SendRollbarData(ex, null, global::Rollbar.ErrorLevel.Error);
            }
        }

        /// <summary>
        /// Copies the term chosen in the type-ahead control into the search entry, replacing
        /// whatever was typed.
        /// </summary>
        private void ApplySearchTerm(SelsaFen.UIControls.OnTypeAheadElevatedEventArgs args) {
            this.searchEntry.Text = args.SearchTerm;
        }
    }
}
