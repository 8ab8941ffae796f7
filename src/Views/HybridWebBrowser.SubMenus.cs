/*
 * Rebuilds up to four sub-menu layouts, touching each one only while its menu item is still in the
 * Init state. Each branch finds its layout by type, clears it, then refills it at SubMenuFontSize.
 * One try block covers all four, so an exception ends the refresh and skips any later branches.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using SelsaFen.UIControls;
using SelsaFen.Models;
using SelsaFen.Helpers;
using SelsaFen.Enums;
using Xamarin.Essentials;
using Rollbar;

namespace SelsaFen.Views
{
    public partial class HybridWebBrowser : ContentPage
    {
        private void RefreshActionButtons()
        {
            try
            {
                // A null item makes the comparison false, so that layout is left as it is.
                if (ShopByBrandItem?.State == MenuItemState.Init)
                {
                    var brandLayout = GetSubMenuLayout(typeof(ActionDividerLayout));
                    // Clearing first keeps repeated refreshes from stacking duplicate rows.
                    brandLayout.Children.Clear();
                    // The letters are added before the brand rows, so they appear above them.
                    AddBrandLetters(brandLayout);
                    AddBrandRows(brandLayout, string.Empty, SubMenuFontSize);
                }
                if (ShopByDepartmentItem?.State == MenuItemState.Init)
                {
                    var departmentLayout = GetSubMenuLayout(typeof(ActionHeaderLayout));
                    departmentLayout.Children.Clear();
                    AddDepartmentRows(departmentLayout, SubMenuFontSize);
                }
                if (MoreWaysToShopItem?.State == MenuItemState.Init)
                {
                    var shopLayout = GetSubMenuLayout(typeof(ActionFooterLayout));
                    shopLayout.Children.Clear();
                    AddMoreWaysToShopRows(shopLayout, SubMenuFontSize);
                }
                if (MoreWaysToSaveItem?.State == MenuItemState.Init)
                {
                    var saveLayout = GetSubMenuLayout(typeof(ActionSectionLayout));
                    saveLayout.Children.Clear();
                    AddMoreWaysToSaveRows(saveLayout, SubMenuFontSize);
                }
            }
            catch (Exception ex)
            {
                // The exception is reported at Info level and not rethrown, so callers never see
                // it.
                RollbarHelper.SendRollbarData(ex, null, ErrorLevel.Info);
            }
        }
    }

}
