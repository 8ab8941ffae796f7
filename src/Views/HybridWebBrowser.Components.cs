/*
 * Builds the page's view tree in code; the menu overlay is added last, so it draws above both web
 * views.
 */
using System.Linq;
using Xamarin.Forms;
using Newtonsoft.Json;
using Xamarin.Essentials;
using SelsaFen.UIControls;
using static SelsaFen.Constants;
using SelsaFen.Helpers;
using System.ComponentModel.Design;
using System.Net.Http;

namespace SelsaFen.Views
{
    public partial class HybridWebBrowser : ContentPage
    {
        /// <summary>
        /// Visibility and alignment values are parsed at runtime from looked-up strings.
        /// </summary>
        private void InitializeComponent()
        {
            bool ToVisibility(string value) => (bool)new VisualElement.VisibilityConverter().ConvertFromInvariantString(value);
            TextAlignment ToAlignment(string value) => (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString(value);

            var chromeColor = Color.FromHex("#2167BB");
            var panelColor = Color.FromHex("#EFEFEF");

            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this, true);
            BackgroundColor = chromeColor;

            var layout = new AbsoluteLayout { BackgroundColor = chromeColor };
            AbsoluteLayout.SetLayoutBounds(layout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(layout, AbsoluteLayoutFlags.All);

            menuButtonIcon = new Image
            {
                AutomationId = StringLookup.a("", 62919),
                BackgroundColor = chromeColor
            };
            layout.Children.Add(menuButtonIcon);

            homeIcon = new Image
            {
                BackgroundColor = chromeColor,
                IsVisible = ToVisibility(StringLookup.a("", 62744))
            };
            layout.Children.Add(homeIcon);

            searchIcon = new Image { BackgroundColor = chromeColor };
            layout.Children.Add(searchIcon);

            shareIcon = new Image
            {
                BackgroundColor = chromeColor,
                IsVisible = ToVisibility(StringLookup.a("", 62744))
            };
            layout.Children.Add(shareIcon);

            cartIcon = new Image { BackgroundColor = chromeColor };
            layout.Children.Add(cartIcon);

            accountIcon = new Image { BackgroundColor = chromeColor };
            layout.Children.Add(accountIcon);

            helpIcon = new Image { BackgroundColor = Color.Transparent };
            layout.Children.Add(helpIcon);

            closeIcon = new Image { BackgroundColor = Color.Transparent };
            layout.Children.Add(closeIcon);

            searchHintLabel = new Label
            {
                Text = StringLookup.a("", 58318),
                TextColor = Color.White,
                HorizontalTextAlignment = ToAlignment(StringLookup.a("", 57994)),
                VerticalTextAlignment = ToAlignment(StringLookup.a("", 62968)),
                IsVisible = ToVisibility(StringLookup.a("", 62744))
            };
            layout.Children.Add(searchHintLabel);

            searchEntry = new CustomEntry
            {
                BackgroundColor = Color.White,
                TextColor = Color.Black,
                Text = "",
                Placeholder = StringLookup.a("", 63092)
            };
            searchEntry.TextChanged += OnSearchTextChanged;
            layout.Children.Add(searchEntry);

            clearIcon = new Image { BackgroundColor = Color.Transparent };
            layout.Children.Add(clearIcon);

            firstDivider = new BoxView { BackgroundColor = Color.FromHex("#E2E0E1") };
            layout.Children.Add(firstDivider);

            settingsSwitch = new CustomSwitch
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                IsEnabled = true
            };
            layout.Children.Add(settingsSwitch);

            firstMenuLabel = new Label
            {
                TextColor = Color.FromHex("#999999"),
                BackgroundColor = Color.Transparent,
                HorizontalTextAlignment = ToAlignment(StringLookup.a("", 57994)),
                VerticalTextAlignment = ToAlignment(StringLookup.a("", 57994)),
                Text = StringLookup.a("", 61571),
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            layout.Children.Add(firstMenuLabel);

            secondDivider = new BoxView { BackgroundColor = Color.FromHex("#FF0000") };
            layout.Children.Add(secondDivider);

            secondMenuLabel = new Label
            {
                TextColor = Color.White,
                Text = StringLookup.a("", 62272),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = ToAlignment(StringLookup.a("", 57994))
            };
            layout.Children.Add(secondMenuLabel);

            thirdDivider = new BoxView { BackgroundColor = Color.FromHex("#FF0000") };
            layout.Children.Add(thirdDivider);

            thirdMenuLabel = new Label
            {
                TextColor = Color.White,
                Text = StringLookup.a("", 59670),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = ToAlignment(StringLookup.a("", 57994))
            };
            layout.Children.Add(thirdMenuLabel);

            hybridWebView = new HybridWebView { AutomationId = StringLookup.a("", 62865) };
            AbsoluteLayout.SetLayoutBounds(hybridWebView, new Rectangle(1, 1, 1, 1));
            AbsoluteLayout.SetLayoutFlags(hybridWebView, AbsoluteLayoutFlags.All);
            layout.Children.Add(hybridWebView);

            webView = new WebView
            {
                IsVisible = ToVisibility(StringLookup.a("", 61337)),
                BackgroundColor = chromeColor,
                Opacity = 1.0
            };
            AbsoluteLayout.SetLayoutBounds(webView, new Rectangle(0, 1, 1, 1));
            AbsoluteLayout.SetLayoutFlags(webView, AbsoluteLayoutFlags.All);
            layout.Children.Add(webView);

            menuOverlay = new ContentView
            {
                AutomationId = StringLookup.a("", 60686),
                IsVisible = ToVisibility(StringLookup.a("", 62744)),
                BackgroundColor = Color.FromHex("#C0808080"),
                Padding = new Thickness(0)
            };
            AbsoluteLayout.SetLayoutBounds(menuOverlay, new Rectangle(0, 1, 1, 1));
            AbsoluteLayout.SetLayoutFlags(menuOverlay, AbsoluteLayoutFlags.All);

            rootGrid = new Grid
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                RowSpacing = 0,
                ColumnSpacing = 0,
                BackgroundColor = Color.Transparent
            };
            AbsoluteLayout.SetLayoutBounds(rootGrid, new Rectangle(0, 1, 1, 1));
            AbsoluteLayout.SetLayoutFlags(rootGrid, AbsoluteLayoutFlags.All);

            headerRow = new RowDefinition();
            firstColumn = new ColumnDefinition();
            secondColumn = new ColumnDefinition();
            rootGrid.RowDefinitions.Add(headerRow);
            rootGrid.ColumnDefinitions.Add(firstColumn);
            rootGrid.ColumnDefinitions.Add(secondColumn);

            leftStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0),
                Spacing = 0,
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };
            Grid.SetRow(leftStack, 0);
            Grid.SetColumn(leftStack, 0);

            rightStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = panelColor,
                HeightRequest = 50
            };

            var titleStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Padding = new Thickness(0, 0, 0, 5)
            };

            titleLabel = new CustomLabel
            {
                Text = StringLookup.a("", 58679),
                VerticalOptions = LayoutOptions.EndAndExpand,
                VerticalTextAlignment = ToAlignment(StringLookup.a("", 57994)),
                BackgroundColor = panelColor
            };
            titleStack.Children.Add(titleLabel);
            rightStack.Children.Add(titleStack);

            var backStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            backIcon = new Image
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = 25,
                Margin = new Thickness(0, 0, 10, 2)
            };
            backStack.Children.Add(backIcon);
            rightStack.Children.Add(backStack);

            leftStack.Children.Add(rightStack);
            rootGrid.Children.Add(leftStack);

            backButtonStack = new StackLayout
            {
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(backButtonStack, 0);
            Grid.SetColumn(backButtonStack, 1);
            rootGrid.Children.Add(backButtonStack);

            var scrollView = new CustomScrollView
            {
                BackgroundColor = Color.Transparent,
                Content = rootGrid
            };
            menuOverlay.Content = scrollView;
            layout.Children.Add(menuOverlay);

            Content = layout;
        }
    }
}
