/*
 * Kinds of menu item: a URL link, an app function, settings, a sub-item, section headers, and the
 * brand letters.
 */
namespace SelsaFen.Enums
{
    public enum MenuItemTypeEnum
    {
        NavigateToUrl,
        InAppFunction,
        SettingsPage,
        SubMenuItem,
        ShopByBrandHeader,
        ShopeByDepartmentHeader,
        MoreWaysToShopHeader,
        MoreWaysToSaveHeader,
        ShopByBrandLetterLayout
    }
}
