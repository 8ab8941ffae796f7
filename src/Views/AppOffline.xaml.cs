/*
 * Shows an offline page with an embedded image and a reload control. Tapping the reload box, its
 * border or its label greys the label and asks the platform web browser service to stop loading
 * and reload. The constructor places the labels and reload box with proportional bounds.
 * OnSizeChanged then sizes the border and image in absolute units from those laid-out positions,
 * and picks a font size. Reset turns the label back to white after a tap greyed it. Errors in the
 * constructor, resize handler and reload are sent to Rollbar instead of being thrown.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SelsaFen.Helpers;
using SelsaFen.Interfaces;

namespace SelsaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppOffline : ContentPage
    {
        public AppOffline()
        {
            try
            {
                InitializeComponent();

                Image_Offline.Source = ImageSource.FromStream(() => App.Assembly.GetManifestResourceStream(App.ResourcePrefix + @"TurnNotifyOffline.png"));
                // With AbsoluteLayoutFlags.All these values are proportions: the view is centred
                // horizontally, 90% wide and 10% tall. The reload box and its label share the same
                // bounds, so the label sits on the box.
                AbsoluteLayout.SetLayoutBounds(Label_ReloadPage, new Rectangle(.5, .65, .9, .1));
                AbsoluteLayout.SetLayoutFlags(Label_ReloadPage, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(BoxView_Reload, new Rectangle(.5, .8, .9, .1));
                AbsoluteLayout.SetLayoutFlags(BoxView_Reload, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(Label_Reload, new Rectangle(.5, .8, .9, .1));
                AbsoluteLayout.SetLayoutFlags(Label_Reload, AbsoluteLayoutFlags.All);

                // The border and image are placed from other views' laid-out positions, which are
                // only known after layout.
                SizeChanged += OnSizeChanged;

                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += ButtonReloadOnClick;
                BoxView_Reload.GestureRecognizers.Add(tapGestureRecognizer);
                // One recognizer is shared, so tapping any of the three views runs the same
                // reload.
                Label_Reload.GestureRecognizers.Add(tapGestureRecognizer);
                BoxView_ReloadBorder.GestureRecognizers.Add(tapGestureRecognizer);
            }
            catch (Exception exception)
            {
                RollbarHelper.SendRollbarData(exception, null, Rollbar.ErrorLevel.Error);
            }
        }

        public void Reset()
        {
            Label_Reload.TextColor = Color.White;
        }

        private void OnSizeChanged(object pSender, EventArgs pArgs)
        {
            try
            {
                // The border is 2 units larger on each side; a box at (20,300) sized 200x40 gives
                // a border at (18,298) sized 204x44.
                AbsoluteLayout.SetLayoutBounds(BoxView_ReloadBorder, new Rectangle(BoxView_Reload.X - 2, BoxView_Reload.Y - 2, BoxView_Reload.Width + 4, BoxView_Reload.Height + 4));
                AbsoluteLayout.SetLayoutFlags(BoxView_ReloadBorder, AbsoluteLayoutFlags.None);
                Image_Offline.WidthRequest = Width / 2;
                Image_Offline.HeightRequest = Image_Offline.WidthRequest * 1.415;
                // Centres the image horizontally, with its bottom edge at the top of the
                // reload-page label; on a 400-wide page it is 200 by 283.
                AbsoluteLayout.SetLayoutBounds(Image_Offline, new Rectangle((Width / 2) - (Image_Offline.WidthRequest / 2), Label_ReloadPage.Y - Image_Offline.HeightRequest, Image_Offline.WidthRequest, Image_Offline.HeightRequest));
                AbsoluteLayout.SetLayoutFlags(Image_Offline, AbsoluteLayoutFlags.None);

                // Uses the main page width: 700 or more gives 30, 375 to 699 gives 26, and
                // narrower gives 22.
                if (Application.Current.MainPage.Width >= 700)
                {
                    Label_ReloadPage.FontSize = 30;
                }
                else if (Application.Current.MainPage.Width >= 375)
                {
                    Label_ReloadPage.FontSize = 26;
                }
                else
                {
                    Label_ReloadPage.FontSize = 22;
                }
            }
            catch (Exception exception)
            {
                RollbarHelper.SendRollbarData(exception, null, Rollbar.ErrorLevel.Error);
            }
        }

        private void ButtonReloadOnClick()
        {
            try
            {
                Label_Reload.TextColor = Color.Gray;
                // Stops any load in progress before reloading.
                DependencyService.Get<IWebBrowserService>().StopLoading();
                DependencyService.Get<IWebBrowserService>().Reload();
            }
            catch (Exception exception)
            {
                RollbarHelper.SendRollbarData(exception, null, Rollbar.ErrorLevel.Error);
            }
        }

        /// <summary>
        /// Matches the Tapped event signature.
        /// </summary>
        void ButtonReloadOnClick(object pSender, EventArgs pEventArgs)
        {
            ButtonReloadOnClick();
        }
    }
}
