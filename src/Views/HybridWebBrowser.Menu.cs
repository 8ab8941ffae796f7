/*
 * Builds and drives the page's slide-in menu. It loads menu data from apps/menu into AppMenuData,
 * fills sub-menu layouts with link rows, brand letters and brand rows, and slides the overlay in
 * and out. Each row keeps its link in an ActionListItem for the tap handlers, and a letter tap
 * rebuilds the brand list beneath it. Sub-menu layouts are ActionLayout children of leftStack
 * marked ShopByBrandLetterLayout. Errors from loading and closing go to Rollbar at Info level
 * instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelsaFen.Enums;
using SelsaFen.Helpers;
using SelsaFen.Models;
using SelsaFen.UIControls;
using Rollbar;
using Xamarin.Forms;

namespace SelsaFen.Views
{
    public partial class HybridWebBrowser : ContentPage
    {
        async void OnMenuButtonTapped(object sender, EventArgs e)
        {
            await ShowMenu();
        }

        void MenuIconTapped(object sender, EventArgs e)
        {
            CloseMenu();
        }

        void CloseMenuTapped(object sender, EventArgs e)
        {
            CloseMenu();
        }

        void ItemSelected(object sender, EventArgs e)
        {
            HandleMenuItemSelect(sender);
        }

        // The menu overlay, shown beside the screen for ShowMenu to slide it in.
        private void ShowMenuItems()
        {
            // Placed one full page width past the left edge, out of view, before it is shown.
            menuOverlay.TranslationX = -Width;
            menuOverlay.IsVisible = true;
        }

        private async void CloseMenu()
        {
            // Being async void, this method catches its own errors, since none could reach a
            // caller.
            try
            {
                // Slides left by the page width over 200 ms, or jumps there when animations are
                // off. The overlay is hidden only afterwards, so the slide stays visible.
                if (App.DoAnimations)
                    await menuOverlay.TranslateTo(-Width, 0, 200, Easing.Linear);
                else
                    menuOverlay.TranslationX = -Width;
                menuOverlay.IsVisible = false;
            }
            catch (Exception ex)
            {
                RollbarHelper.SendRollbarData(ex, null, ErrorLevel.Info);
            }
        }

        private void UpdateUserMenu(AppUserAuthenticationResponse authentication)
        {
            AppMenuData.IsAuthenticated = authentication.IsAuthenticated;
            AppMenuData.FirstName = authentication.FirstName;
            // Looks only one level down: MenuLabels that are direct children of the ActionLayout
            // rows in leftStack.
            var accountLabel = leftStack.Children.OfType<ActionLayout>().SelectMany(row => row.Children.OfType<MenuLabel>())
                .FirstOrDefault(label => label.ActionListItem.NavigateUrl == "/account");
            if (accountLabel != null)
                accountLabel.Text = authentication.IsAuthenticated && authentication.FirstName.IsNotNoE() ? $"Hi, {authentication.FirstName}" : accountLabel.ActionListItem.DisplayName;
        }

        private async Task LoadMenuDataAsync()
        {
            try
            {
                using (var request = new ApiRequest())
                {
                    var menuData = await request.Get<AppMenuResult>(App.BaseUrl + "apps/menu");
                    // A null result keeps the old AppMenuData and skips the button refresh.
                    if (menuData == null) return;
                    AppMenuData = menuData;
                }
                // Runs after the request is disposed, and only when new data arrived.
                RefreshActionButtons();
            }
            catch (Exception ex)
            {
                RollbarHelper.SendRollbarData(ex, null, ErrorLevel.Info);
            }
        }

        // The hidden sub-menu layout that BuildMenu made under the header row of that layout type.
        private StackLayout GetSubMenuLayout(Type layoutType)
        {
            // First throws InvalidOperationException if no matching layout exists.
            return leftStack.Children.OfType<ActionLayout>().First(layout => layout.GetType() == layoutType && layout.MenuItemType == MenuItemTypeEnum.ShopByBrandLetterLayout);
        }

        // The brand letters, six a row; a letter's tap lists the brands starting with it.
        private void AddBrandLetters(StackLayout layout)
        {
            StackLayout letterRow = null;
            // Each letter is a brand's first character, upper-cased, deduplicated and sorted.
            // Example: 14 distinct letters fill rows of 6, 6 and 2.
            foreach (var letter in AppMenuData.Brands.Select(brand => brand.DisplayName.Substring(0, 1).ToUpper()).Distinct().OrderBy(letter => letter))
            {
                // A new row starts with the first letter and whenever the current row already
                // holds six.
                if (letterRow == null || letterRow.Children.Count == 6)
                {
                    letterRow = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
                    layout.Children.Add(letterRow);
                }
                var letterLabel = new MenuLetterLabel
                {
                    Text = letter,
                    WidthRequest = AlphabetSquareSize,
                    HeightRequest = AlphabetSquareSize,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = AccentColor,
                    BackgroundColor = HeaderColor,
                    ActionListItem = { DisplayName = letter, CreatedAt = DateTime.Now }
                };
                var tap = new TapGestureRecognizer();
                tap.Tapped += (sender, e) =>
                {
                    // Removes only the MenuLabels sitting directly in the layout, which are the
                    // old brand rows; the letter rows are StackLayouts and stay. ToList takes a
                    // snapshot, so the removals don't alter the collection being looped over.
                    foreach (var brandRow in layout.Children.OfType<MenuLabel>().ToList())
                        layout.Children.Remove(brandRow);
                    AddBrandRows(layout, letter, SubMenuFontSize);
                };
                letterLabel.GestureRecognizers.Add(tap);
                letterRow.Children.Add(letterLabel);
            }
        }

        private void AddBrandRows(StackLayout layout, string letter, int size)
        {
            // The match is ordinal and case-insensitive, so an upper-cased letter still finds
            // brands written in lower case.
            AddMenuRows(layout, AppMenuData.Brands.Where(brand => brand.DisplayName.StartsWith(letter, StringComparison.OrdinalIgnoreCase)), size);
        }

        private void AddDepartmentRows(StackLayout layout, int size)
        {
            AddMenuRows(layout, AppMenuData.Departments, size);
        }

        private void AddMoreWaysToShopRows(StackLayout layout, int size)
        {
            AddMenuRows(layout, AppMenuData.MoreWaysToShop, size);
        }

        private void AddMoreWaysToSaveRows(StackLayout layout, int size)
        {
            AddMenuRows(layout, AppMenuData.MoreWaysToSave, size);
        }

        // A row for each link; its tap goes to the link's page.
        private void AddMenuRows(StackLayout layout, IEnumerable<AppMenuLink> links, int size)
        {
            foreach (var link in links)
            {
                // Each row carries its link's name and URL in an ActionListItem of type
                // NavigateToUrl, for the tap handler to use.
                var row = new MenuLabel
                {
                    Text = link.DisplayName,
                    FontSize = size,
                    TextColor = Color.FromHex(ColorsHex.CoalBlack),
                    Margin = new Thickness(10, 5),
                    ActionListItem = new ActionListItem
                    {
                        DisplayName = link.DisplayName,
                        NavigateUrl = link.Url,
                        PrimaryActionType = MenuItemTypeEnum.NavigateToUrl,
                        CreatedAt = DateTime.Now
                    }
                };
                var tap = new TapGestureRecognizer();
                tap.Tapped += (sender, e) => HandleSubMenuItemSelect(sender);
                row.GestureRecognizers.Add(tap);
                layout.Children.Add(row);
            }
        }

        // The sub-menu layout that follows the header row of this label, if it has one.
        private StackLayout GetSecondaryStackLayout(MenuLabel label)
        {
            // label.Parent is the row that holds the label. IndexOf gives -1 when that row isn't
            // in leftStack, which leads to null.
            var index = leftStack.Children.IndexOf(label.Parent as View);
            var next = index >= 0 && index + 1 < leftStack.Children.Count ? leftStack.Children[index + 1] as ActionLayout : null;
            // Example: a header row at index 3 of 5 checks child 4. The last row, or a next child
            // that isn't a marked ActionLayout, gives null.
            return next?.MenuItemType == MenuItemTypeEnum.ShopByBrandLetterLayout ? next : null;
        }
    }
}
