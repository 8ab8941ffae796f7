/*
 * Handles taps on the hybrid browser's slide-out menu. A top-level row is a StackLayout holding a
 * MenuLabel and sometimes an arrow Image. Its primary action runs first: it navigates the web
 * view, opens an in-app feature or pushes the settings page. If the row has an image and a submenu
 * second action, the row then toggles its open state, rotates the arrow and shows or hides its
 * secondary layout, and after a short delay an opened submenu is scrolled into view. Submenu rows
 * only navigate. Exceptions are sent to Rollbar rather than escaping these async void handlers.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using SelsaFen.Interfaces;
using SelsaFen.Helpers;
using SelsaFen.UIControls;
using SelsaFen.Models;
using SelsaFen.Enums;
using Rollbar;

namespace SelsaFen.Views
{
    public partial class HybridWebBrowser : ContentPage
    {
        /// <summary>
        /// The sender is cast to StackLayout, so any other sender throws into the outer catch.
        /// Children are matched by exact type, so a subclass of MenuLabel or Image would not be
        /// found.
        /// </summary>
        async void HandleMenuItemSelect(object pSender)
        {
            try
            {
                var layout = (StackLayout)pSender;
                var pMenuLabel = layout.Children.FirstOrDefault(ch => ch.GetType() == typeof(MenuLabel)) as MenuLabel;
                var image = layout.Children.FirstOrDefault(ch => ch.GetType() == typeof(Image)) as Image;

                if(pMenuLabel != null)
                {
                    // Looked up once and reused for both toggling and scrolling. The code treats
                    // null as "no submenu".
                    var secondaryItems = GetSecondaryStackLayout(pMenuLabel);

                    switch(pMenuLabel.ActionListItem.PrimaryActionType)
                    {
                        case MenuItemTypeEnum.NavigateToUrl:
                            // Removal of the authorization cookie data is awaited, so it completes
                            // before the sign-out URL is navigated to.
                            if (pMenuLabel.ActionListItem.DisplayName == "Signout")
                                await DependencyService.Get<ICookieCollectionService>().RemoveAuthorizationCookieData();
                            // Help routes are compared exactly, trailing slash included.
                            // "/help-and-support/" opens the help center's new-request page, while
                            // "/help-and-support" opens the help center itself.
                            if (pMenuLabel.ActionListItem.NavigateUrl == "/help-and-support/")
                            {
                                NavigateToUrlTapCommand(App.HelpCenterUrl + "/requests/new");
                            }
                            else if (pMenuLabel.ActionListItem.NavigateUrl == "/help-and-support")
                            {
                                NavigateToUrlTapCommand(App.HelpCenterUrl);
                            }
                            else if (pMenuLabel.ActionListItem.NavigateUrl == "/help-and-support/awesome-discussions")
                            {
                                // This page opens in a custom tab instead of the web view. The
                                // inner catch keeps a failure here from skipping the delayed
                                // CloseMenu below.
                                try
                                {
                                    CloseMenu();
                                    DependencyService.Get<IWebBrowserService>().OpenCustomTab("https://community.example/support-7");
                                }
                                catch (Exception pe)
                                {
                                    RollbarHelper.SendRollbarData(pe);
                                }
                            }
                            else
                            {
                                // The path is appended with no separator added, so "/account"
                                // becomes App.BaseUrl + "/account".
                                NavigateToUrlTapCommand(App.BaseUrl + pMenuLabel.ActionListItem.NavigateUrl);
                            }

                            // The menu closes 100 ms after navigation has been started.
                            await System.Threading.Tasks.Task.Delay(100);
                            CloseMenu();
                            break;

                        case MenuItemTypeEnum.InAppFunction:
                            // NavigateUrl holds a marker value that picks the feature. Any value
                            // other than these two does nothing and leaves the menu open.
                            if (pMenuLabel.ActionListItem.NavigateUrl == "INBOX_URL")
                            {
                                CloseMenu();
                                // The inbox is shown only 500 ms after the menu starts closing.
                                await System.Threading.Tasks.Task.Delay(500);

                                DependencyService.Get<IUrbanAirshipService>().ShowInbox();
                            }
                            else if (pMenuLabel.ActionListItem.NavigateUrl == "Search")
                            {
                                CloseMenu();
                                OpenSearch();
                            }

                            break;

                        case MenuItemTypeEnum.SettingsPage:
                            try
                            {

                                await System.Threading.Tasks.Task.Delay(100);
                                CloseMenu();

                                var platformService = DependencyService.Get<IPlatformService>();
                                var appVersion = platformService.GetVersion();
                                var settingsPage = new SettingsPage(appVersion);
                                // The modal push is posted to the main thread and not awaited, so
                                // IsBackPending is set before the settings page appears.
                                Device.BeginInvokeOnMainThread(() =>
                                    {
                                        App.Current.MainPage.Navigation.PushModalAsync(settingsPage);
                                    });
                                IsBackPending = true;
                            }
                            catch (Exception ex)
                            {
                                // Clearing the flag on failure keeps a back action from staying
                                // pending when no settings page was pushed.
                                RollbarHelper.SendRollbarData(ex);
                                IsBackPending = false;
                            }
                            break;
                    }

                    // Toggling happens only for rows with an arrow image, and always after the
                    // primary action above has run.
                    if (image != null)
                    {
                        switch (pMenuLabel.ActionListItem.SecondActionType)
                        {
                            case MenuItemTypeEnum.SubMenuItem:
                                // Open becomes Closed with the arrow at 0°, and anything else
                                // becomes Open with the arrow at 180°. The 400 ms rotation is
                                // awaited before the secondary layout's visibility changes.
                                if (pMenuLabel.ActionListItem.State == MenuItemState.Open)
                                {
                                    pMenuLabel.ActionListItem.State = MenuItemState.Closed;

                                    if (App.DoAnimations)
                                    {
                                        await image.RotateTo(0, 400, Easing.Linear);
                                    }
                                    else
                                    {
                                        image.Rotation = 0;
                                    }

                                    if (secondaryItems != null)
                                    {
                                        secondaryItems.IsVisible = false;
                                    }
                                }
                                else
                                {
                                    pMenuLabel.ActionListItem.State = MenuItemState.Open;

                                    if (App.DoAnimations)
                                    {
                                        await image.RotateTo(180, 400, Easing.Linear);
                                    }
                                    else
                                    {
                                        image.Rotation = 180;
                                    }


                                    if (secondaryItems != null)
                                    {
                                        secondaryItems.IsVisible = true;
                                    }
                                }
                                break;
                        }
                    }

                    // The pause gives layout a moment after the visibility change, before
                    // secondaryItems.Y is read for scrolling.
                    await System.Threading.Tasks.Task.Delay(100);

                    // Scrolling happens only for an opened submenu with a positive Y. The
                    // horizontal offset is kept, and the vertical target comes from the display
                    // service, based on the row's Y and the label's height.
                    if (secondaryItems != null && secondaryItems.Y > 0 && pMenuLabel.ActionListItem.State == MenuItemState.Open)
                    {
                        var scrollView = ((CustomScrollView)menuOverlay.Content);
                            await scrollView.ScrollToAsync(scrollView.ScrollX,
                            DependencyService.Get<IDisplayService>().GetMenuScrollToPosition(secondaryItems.Y, pMenuLabel.Height), true);
                    }
                }
            }
            catch (Exception pe)
            {
                RollbarHelper.SendRollbarData(pe);
            }
        }

        /// <summary>
        /// A sender of any other type makes the cast throw into the catch, so the null check below
        /// only catches a null sender. Only NavigateToUrl items act, and unlike top-level rows they
        /// get no help-route or sign-out special cases.
        /// </summary>
        async void HandleSubMenuItemSelect(object pSender)
        {
            try
            {
                var menuLabel = (MenuLabel)pSender;

                if (menuLabel != null)
                {
                    switch (menuLabel.ActionListItem.PrimaryActionType)
                    {
                        case MenuItemTypeEnum.NavigateToUrl:
                            NavigateToUrlTapCommand(App.BaseUrl + menuLabel.ActionListItem.NavigateUrl);

                            await System.Threading.Tasks.Task.Delay(100);
                            CloseMenu();
                            break;
                    }
                }
            }
            catch (Exception pe)
            {
                RollbarHelper.SendRollbarData(pe);
            }
        }
    }
}
