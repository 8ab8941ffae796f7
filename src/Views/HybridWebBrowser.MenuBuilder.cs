/*
 * Builds the browser's slide-out menu once per instance. It fills a hamburger-menu view model with
 * fourteen ActionListItem entries, then walks that list in order and builds one tappable row per
 * entry in leftStack, each wired to the ItemSelected handler. Each of the four section headers
 * also gets a hidden sub-menu panel directly below it. A menu icon and a Close header follow the
 * rows, and the height of rightStack comes from a platform display service. Any exception is sent
 * to Rollbar and swallowed, so whatever rows were already added stay on screen.
 */
using System;
using System.Reflection;
using Xamarin.Forms;

namespace SelsaFen.Views {
    public partial class HybridWebBrowser {
        /// <summary>
        /// Reads HamburgerMenu, the four header fields, MenuFontSize, CartBadgeFontSize, leftStack,
        /// rightStack and App.Current.MainPage.Width. Sets HamburgerMenu, the header fields,
        /// CartBadgeLayout, CartBadgeLabel, MenuIcon and HeaderStack, which the tap handlers and
        /// other members of this partial class can then use.
        /// </summary>
        private void BuildMenu()
        {
            // The whole build runs inside one try, so a failure at any step stops the rest of the
            // menu from being built but never throws out of this method.
            try {
                // A non-null view model means the menu was already built, so a second call adds no
                // duplicate rows. The view model is assigned before any row exists, so a call made
                // after an earlier failed attempt also returns here.
                if (HamburgerMenu != null) return;
                HamburgerMenu = new SelsaFen.ViewModels.HamburgerMenuViewModel();

                // NavigateToUrl entries carry a path starting with a slash, which the selection
                // handler is expected to combine with the site; this entry uses the same image for
                // its normal and selected states.
                var accountMenu = new SelsaFen.Models.ActionListItem
                {
                    NavigateUrl = "/account",
                    PrimaryActionType = Enums.MenuItemTypeEnum.NavigateToUrl,
                    CreatedAt = DateTime.Now,
                    DisplayName = "Account",
                    ImagePath = "profileicon.png",
                    ImagePathSelected = "profileicon.png",
                };

                HamburgerMenu.MenuItems.Add(accountMenu);

                // InAppFunction marks an action handled inside the app rather than by page
                // navigation. The loop below finds this entry by its display name "Search" and
                // gives its row the extra badge.
                HamburgerMenu.MenuItems.Add(
                    new Models.ActionListItem {
                        NavigateUrl = "Search",
                        PrimaryActionType = Enums.MenuItemTypeEnum.InAppFunction,
                        CreatedAt = DateTime.Now,
                        DisplayName = "Search",
                        ImagePath = "searchicon.png",
                        ImagePathSelected = "searchiconselected.png"
                    });

                HamburgerMenu.MenuItems.Add(
                    new Models.ActionListItem {
                        NavigateUrl = "/orderandreturns",
                        PrimaryActionType = Enums.MenuItemTypeEnum.NavigateToUrl,
                        CreatedAt = DateTime.Now,
                        DisplayName = "Order & Returns",
                        ImagePath = "ordersicon.png",
                        ImagePathSelected = "ordersiconselected.png"
                    });

                HamburgerMenu.MenuItems.Add(
                    new Models.ActionListItem {
                        NavigateUrl = "/help-and-support",
                        PrimaryActionType = Enums.MenuItemTypeEnum.NavigateToUrl,
                        CreatedAt = DateTime.Now,
                        DisplayName = "Help",
                        ImagePath = "helpicon.png",
                        ImagePathSelected = "helpiconselected.png"
                    });

                HamburgerMenu.MenuItems.Add(
                    new Models.ActionListItem {
                        NavigateUrl = "/customerservice",
                        PrimaryActionType = Enums.MenuItemTypeEnum.NavigateToUrl,
                        CreatedAt = DateTime.Now,
                        DisplayName = "Signout",
                        ImagePath = "exiticon.png",
                        ImagePathSelected = "exiticonSelected.png"
                    });

                // SettingsPage is its own action type, so selecting this entry is dispatched
                // differently from the URL entries.
                HamburgerMenu.MenuItems.Add(new Models.ActionListItem
                {
                    NavigateUrl = "Settings",
                    PrimaryActionType = Enums.MenuItemTypeEnum.SettingsPage,
                    CreatedAt = DateTime.Now,
                    DisplayName = "Settings",
                    ImagePath = "settingsicon.png",
                    ImagePathSelected = "settingsiconSelected.png"
                });

                // The four section headers are kept in fields as well as added to the list, so
                // other code can reach them directly. They have no NavigateUrl or selected image,
                // start in the Init state, and are the only entries here whose SecondActionType is
                // SubMenuItem, which is what gives them a sub-menu panel below.
                ShopByBrandItem = new Models.ActionListItem {
                    State = Enums.MenuItemState.Init,
                    PrimaryActionType = Enums.MenuItemTypeEnum.ShopByBrandHeader,
                    SecondActionType = Enums.MenuItemTypeEnum.SubMenuItem,
                    CreatedAt = DateTime.Now,
                    DisplayName = "Shop By Brand",
                    ImagePath = "downarrow.png",
                };

                ShopByDepartmentItem = new Models.ActionListItem
                {
                    State = Enums.MenuItemState.Init,
                    PrimaryActionType = Enums.MenuItemTypeEnum.ShopeByDepartmentHeader,
                    SecondActionType = Enums.MenuItemTypeEnum.SubMenuItem,
                    CreatedAt = DateTime.Now,
                    DisplayName = "Shope By Department",
                    ImagePath = "downarrow.png",
                };

                MoreWaysToShopItem = new Models.ActionListItem
                {
                    State = Enums.MenuItemState.Init,
                    PrimaryActionType = Enums.MenuItemTypeEnum.MoreWaysToShopHeader,
                    SecondActionType = Enums.MenuItemTypeEnum.SubMenuItem,
                    CreatedAt = DateTime.Now,
                    DisplayName = "More Ways To Shop",
                    ImagePath = "downarrow.png",
                };

                MoreWaysToSaveItem = new Models.ActionListItem
                {
                    State = Enums.MenuItemState.Init,
                    PrimaryActionType = Enums.MenuItemTypeEnum.MoreWaysToSaveHeader,
                    SecondActionType = Enums.MenuItemTypeEnum.SubMenuItem,
                    CreatedAt = DateTime.Now,
                    DisplayName = "More Ways To Save",
                    ImagePath = "downarrow.png",
                };

                // Row order on screen follows insertion order: six plain entries, these four
                // headers, then four more plain entries.
                HamburgerMenu.MenuItems.Add(ShopByBrandItem);
                HamburgerMenu.MenuItems.Add(ShopByDepartmentItem);
                HamburgerMenu.MenuItems.Add(MoreWaysToShopItem);
                HamburgerMenu.MenuItems.Add(MoreWaysToSaveItem);

                HamburgerMenu.MenuItems.Add(
                    new Models.ActionListItem {
                        NavigateUrl = "/TouchOffSale/TechnologyDeals/DEALTECH/2771?navpath=EAF_PC_DPTMNU_TECHNOLOGY",
                        PrimaryActionType = Enums.MenuItemTypeEnum.NavigateToUrl,
                        CreatedAt = DateTime.Now,
                        DisplayName = "Deals",
                        ImagePath = "todayssaleicon.png",
                        ImagePathSelected = "todayssaleiconselected.png"
                    });

                HamburgerMenu.MenuItems.Add(
                    new Models.ActionListItem {
                        NavigateUrl = "/TouchOffSale/TechnologyDeals/DEALTECH/2771?navpath=EAF_PC_DPTMNU_TECHNOLOGY",
                        PrimaryActionType = Enums.MenuItemTypeEnum.NavigateToUrl,
                        CreatedAt = DateTime.Now,
                        DisplayName = "Save a Trip",
                        ImagePath = "savetripicon.png",
                        ImagePathSelected = "savetripiconSelected.png"
                    });

                HamburgerMenu.MenuItems.Add(
                    new Models.ActionListItem {
                        NavigateUrl = "/GeneralCatalog/TouchOffCategoryTemplate/TechnologyDepartmentPage/514?navpath=EAF_PC_DPTMNU_HOMEPAGE",
                        PrimaryActionType = Enums.MenuItemTypeEnum.NavigateToUrl,
                        CreatedAt = DateTime.Now,
                        DisplayName = "Store Details",
                        ImagePath = "storelistIcon.png",
                        ImagePathSelected = "storelisticonSelected.png"
                    });

                HamburgerMenu.MenuItems.Add(
                    new Models.ActionListItem {
                        NavigateUrl = "/aboutus",
                        PrimaryActionType = Enums.MenuItemTypeEnum.NavigateToUrl,
                        CreatedAt = DateTime.Now,
                        DisplayName = "About Us",
                        ImagePath = "Ahppicoff.png",
                        ImagePathSelected= "Ahppicoff.png",
                    });

                // Each entry becomes one row; the layout classes chosen, the image side and the
                // extra views all depend on the entry's action types and name.
                foreach (var item in HamburgerMenu.MenuItems)
                {
                    // Both views are typed dynamic so that any of the ActionLayout variants can be
                    // assigned and their properties set without a shared static type; member
                    // lookups are resolved at run time.
                    dynamic contentView = new UIControls.ActionLayout();
                    dynamic subMenuView = new UIControls.ActionLayout();

                    // Only the four header types swap in a specific layout class; every other
                    // entry keeps the plain ActionLayout pair created above.
                    switch (item.PrimaryActionType) {
                        case Enums.MenuItemTypeEnum.ShopByBrandHeader:
                            contentView = new UIControls.ActionDividerLayout();
                            subMenuView = new UIControls.ActionDividerLayout();
                            subMenuView.MenuItemType = Enums.MenuItemTypeEnum.ShopByBrandHeader;
                            contentView.MenuItemType = Enums.MenuItemTypeEnum.ShopByBrandHeader;
                            break;
                        case Enums.MenuItemTypeEnum.ShopeByDepartmentHeader:
                            contentView = new UIControls.ActionHeaderLayout();
                            subMenuView = new UIControls.ActionHeaderLayout();
                            subMenuView.MenuItemType = Enums.MenuItemTypeEnum.ShopeByDepartmentHeader;
                            contentView.MenuItemType = Enums.MenuItemTypeEnum.ShopeByDepartmentHeader;
                            break;
                        case Enums.MenuItemTypeEnum.MoreWaysToShopHeader:
                            contentView = new UIControls.ActionFooterLayout();
                            subMenuView = new UIControls.ActionFooterLayout();
                            subMenuView.MenuItemType = Enums.MenuItemTypeEnum.MoreWaysToShopHeader;
                            contentView.MenuItemType = Enums.MenuItemTypeEnum.MoreWaysToShopHeader;
                            break;
                        case Enums.MenuItemTypeEnum.MoreWaysToSaveHeader:
                            contentView = new UIControls.ActionSectionLayout();
                            subMenuView = new UIControls.ActionSectionLayout();
                            subMenuView.MenuItemType = Enums.MenuItemTypeEnum.MoreWaysToSaveHeader;
                            contentView.MenuItemType = Enums.MenuItemTypeEnum.MoreWaysToSaveHeader;
                            break;
                    }

                    // The sub-menu panel is a vertical, transparent stack that fills the width; it
                    // is built for every entry but only placed on screen for headers.
                    subMenuView.Orientation = StackOrientation.Vertical;
                    subMenuView.HorizontalOptions = LayoutOptions.FillAndExpand;
                    subMenuView.VerticalOptions = LayoutOptions.StartAndExpand;
                    subMenuView.BackgroundColor = Color.Transparent;
                    subMenuView.Margin = 6;

                    // Margin steps by page width, in device-independent units: a 768-wide page
                    // gets 22, 412 gets 8, 380 gets 5 and 360 gets 3.
                    if (App.Current.MainPage.Width >= 700) {
                        subMenuView.Margin = 22;
                    } else if (App.Current.MainPage.Width >= 410) {
                        subMenuView.Margin = 8;
                    } else if (App.Current.MainPage.Width >= 375) {
                        subMenuView.Margin = 5;
                    } else {
                        subMenuView.Margin = 3;
                    }

                    subMenuView.MenuItemType = Enums.MenuItemTypeEnum.ShopByBrandLetterLayout;
                    // Sub-menu panels start hidden, so all sections first appear collapsed.
                    subMenuView.IsVisible = false;

                    // The row is a horizontal strip with no spacing or padding; the final margin
                    // leaves only a 20-unit gap above each row.
                    contentView.Orientation = StackOrientation.Horizontal;
                    contentView.Spacing = 0;
                    contentView.Margin = 0;
                    contentView.Padding = 0;
                    contentView.Margin = new Thickness(0, 20, 0, 0);

                    // Each row gets its own recognizer, but all rows share the ItemSelected
                    // handler.
                    var tap = new TapGestureRecognizer();
                    tap.Tapped += ItemSelected;
                    
                    // The row icon is loaded from an embedded resource named SelsaFen.Images plus
                    // the file name. The selected image is preferred and the normal one is used
                    // when it is null, so the headers, which set no selected image, load
                    // downarrow.png.
                    var itemImage = new Image {
                        Source = ImageSource.FromStream(() => {
                            // The lambda runs when the image loads, not now; because a foreach
                            // variable is fresh on each pass, it still reads this row's item.
                            return this.GetType().GetTypeInfo().Assembly.GetManifestResourceStream($"SelsaFen.Images.{ item.ImagePathSelected ?? item.ImagePath}");
                        }) ,
                        Margin = new Thickness(10, 0, 0, 0),
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.FillAndExpand
                    };

                    itemImage.BackgroundColor = Color.White;
                    itemImage.HeightRequest = 30;

                    // The label keeps a reference to its ActionListItem, which links the visible
                    // row back to its menu entry.
                    var menuLabel = new UIControls.MenuLabel
                    {
                        BackgroundColor = Color.White,
                        TextColor = Color.FromHex(Enums.ColorsHex.CoalBlack),
                        Text = item.DisplayName,
                        ActionListItem = item,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        MinimumHeightRequest = 100,
                        Margin = new Thickness(20, 0, 0, 0),
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment = TextAlignment.Center,
                        FontSize = MenuFontSize
                    };

                    // Plain entries show the icon first and the label next to it on the left.
                    if (item.SecondActionType != Enums.MenuItemTypeEnum.SubMenuItem)
                    {
                        var rowLayout = (StackLayout)contentView;
                        menuLabel.Margin = new Thickness(10, 0, 0, 0);
                        rowLayout.Children.Add(itemImage);
                        rowLayout.Children.Add(menuLabel);
                    }
                    else
                    {
                        // The cast requires the chosen layout class to derive from StackLayout; if
                        // it does not, the InvalidCastException ends the build in the catch below.
                        var rowLayout = (StackLayout)contentView;
                        // Header rows put a bold label first and push the arrow image to the right
                        // edge with EndAndExpand.
                        menuLabel.HorizontalTextAlignment = TextAlignment.Start;
                        menuLabel.Margin = new Thickness(10, 0, 0, 0);
                        menuLabel.FontAttributes = FontAttributes.Bold;
                        rowLayout.Children.Add(menuLabel);
                        itemImage.HorizontalOptions = LayoutOptions.EndAndExpand;
                        itemImage.Margin = new Thickness(0, 0, 10, 0);
                        rowLayout.Children.Add(itemImage);
                    }

                    // Only the Search entry gets this badge, matched by its display name, so
                    // renaming that entry removes the badge.
                    if (item.DisplayName == "Search")
                    {
                        var rowLayout = (StackLayout)contentView;
                        // The badge starts hidden and is kept in CartBadgeLayout so other code can
                        // show it later; if more than one entry matched, the field would hold the
                        // last one built.
                        var cartBadge = new AbsoluteLayout()
                        {
                            WidthRequest = 40,
                            HeightRequest = 30,
                            Margin = new Thickness(0, 0, 10, 0),
                            IsVisible = false
                        };
                        CartBadgeLayout = cartBadge;

                        // The badge image uses the entry's selected image with no fallback; for
                        // the Search entry that is searchiconselected.png.
                        var cartImage = new Image()
                        {
                            HeightRequest = 30,
                            WidthRequest = 30,
                            Source = ImageSource.FromStream(() => {
                                return this.GetType().GetTypeInfo().Assembly.GetManifestResourceStream($"SelsaFen.Images.{ item.ImagePathSelected}");
                            }),
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.Center,
                        };

                        // The badge label starts empty and is kept in CartBadgeLabel so its text
                        // can be set later; it is transparent with white text so it reads over the
                        // image.
                        CartBadgeLabel = new UIControls.MenuLabel
                        {
                            BackgroundColor = Color.Transparent,
                            TextColor = Color.White,
                            Text = string.Empty,
                            HeightRequest = 30,
                            WidthRequest = 30,
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = CartBadgeFontSize
                        };

                        // Neither child is given layout bounds, so both sit at the
                        // AbsoluteLayout's origin, and the label, added second, is drawn over the
                        // image.
                        CartBadgeLayout.Children.Add(cartImage);
                        CartBadgeLayout.Children.Add(CartBadgeLabel);
                        CartBadgeLayout.HorizontalOptions = LayoutOptions.EndAndExpand;
                        CartBadgeLayout.VerticalOptions = LayoutOptions.Center;
                        CartBadgeLayout.Margin = new Thickness(0, 0, 10, 0);

                        // Added after the icon and label, with EndAndExpand, so the badge sits at
                        // the right end of the Search row.
                        rowLayout.Children.Add(CartBadgeLayout);
                    }

                    // The recognizer is attached to the whole row, so a tap on the icon, the label
                    // or the blank space between them all select the entry.
                    contentView.GestureRecognizers.Add(tap);

                    // For headers, the hidden sub-menu panel is inserted directly after its header
                    // row, so expanding it opens space right under that header.
                    if (item.SecondActionType == Enums.MenuItemTypeEnum.SubMenuItem)
                    {
                        this.leftStack.Children.Add((StackLayout)contentView);
                        this.leftStack.Children.Add((StackLayout)subMenuView);
                    }
                    else
                    {
                        this.leftStack.Children.Add((StackLayout)contentView);
                    }
                }

                // The menu icon and the Close header are appended after all fourteen rows and four
                // sub-menu panels.
                var menuIconStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Margin = new Thickness(0, 20, 0, 30)
                };

                var menuIconImage = new Image
                {
                    Source = ImageSource.FromStream(() => {
                        return typeof(HybridWebBrowser).GetTypeInfo().Assembly.GetManifestResourceStream("SelsaFen.Images.menuicon.png");
                    })
                };
                menuIconImage.WidthRequest = 1;
                menuIconImage.HorizontalOptions = LayoutOptions.CenterAndExpand;
                // The icon is kept in MenuIcon so the tap handler and other members can reach it.
                MenuIcon = menuIconImage;

                var menuIconTap = new TapGestureRecognizer();
                menuIconTap.Tapped += MenuIconTapped;
                MenuIcon.GestureRecognizers.Add(menuIconTap);
                menuIconStack.Children.Add(MenuIcon);
                this.leftStack.Children.Add(menuIconStack);

                // HeaderStack holds the close icon and the Close label, aligned toward the end of
                // leftStack.
                HeaderStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    Margin = new Thickness(0, 10, 10, 15)
                };

                var closeImage = new Image
                {
                    Source = ImageSource.FromStream(() => {
                        return typeof(HybridWebBrowser).GetTypeInfo().Assembly.GetManifestResourceStream("SelsaFen.Images.closeicon.png");
                    })
                };
                closeImage.HeightRequest = 30;
                closeImage.Margin = new Thickness(0, 0, 3, 0);
                closeImage.VerticalOptions = LayoutOptions.CenterAndExpand;

                var closeLabel = new Label
                {
                    Text = "Close",
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = MenuFontSize
                };

                HeaderStack.Children.Add(closeImage);
                HeaderStack.Children.Add(closeLabel);
                this.leftStack.Children.Add(HeaderStack);

                // One recognizer is shared by the icon and the label, so a tap on either calls
                // CloseMenuTapped.
                var closeTap = new TapGestureRecognizer();
                closeTap.Tapped += CloseMenuTapped;
                closeImage.GestureRecognizers.Add(closeTap);
                closeLabel.GestureRecognizers.Add(closeTap);

                // The height of rightStack is taken from the platform's IDisplayService
                // implementation, obtained through DependencyService.
                this.rightStack.HeightRequest = DependencyService.Get<Interfaces.IDisplayService>().GetMenuHeaderHeightRequest();

            } catch(Exception ex) {
                // Any failure in the build is reported at Info level and swallowed. Views already
                // added to leftStack stay there, and HamburgerMenu stays set.
                Helpers.RollbarHelper.SendRollbarData(ex, null, Rollbar.ErrorLevel.Info);
            }
        }
    }
}
