/*
 * Shows a modal page saying device storage is low, with the available space passed in formatted
 * into a message. The constructor places each element with proportional bounds and attaches tap
 * recognizers: one set for the button and one set that opens device settings. PageSizeChanged then
 * frames the button and message with outer boxes and scales the space text to the main page width.
 * Tapping the button dims its label and pops the modal. It then either calls ShowLowStoragePrompt
 * again while storage is still low, or loads the initial URL and clears the App flags.
 */
using System;
using SelsaFen.Helpers;
using SelsaFen.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LowStoragePrompt : ContentPage
    {
        public LowStoragePrompt(long availableSpace)
        {
            InitializeComponent();

            // Set lookup values in the prompt
            lblAvailableSpace.Text = string.Format(AppResources.Message_Low_Storage_Prompt, availableSpace);

            // Add responsive layout
            AbsoluteLayout.SetLayoutBounds(lblLabel1, new Rectangle(0.5, 0.05, 0.9, 0.1));
            // With AbsoluteLayoutFlags.All every Rectangle value is proportional, so 0.5, 0.05,
            // 0.9, 0.1 centres a label 90% wide and 10% tall near the top.
            AbsoluteLayout.SetLayoutFlags(lblLabel1, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(lblAvailableSpace, new Rectangle(0.5, 0.25, 0.9, 0.3));
            AbsoluteLayout.SetLayoutFlags(lblAvailableSpace, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(boxMessage, new Rectangle(0.5, 0.75, 0.9, 0.1));
            AbsoluteLayout.SetLayoutFlags(boxMessage, AbsoluteLayoutFlags.All);
            // Same bounds as boxMessage, so the label is drawn over its box; the button label and
            // background below pair up the same way.
            AbsoluteLayout.SetLayoutBounds(lblMessage, new Rectangle(0.5, 0.75, 0.9, 0.1));
            AbsoluteLayout.SetLayoutFlags(lblMessage, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(boxBtnBG, new Rectangle(0.5, 0.9, 0.9, 0.1));
            AbsoluteLayout.SetLayoutFlags(boxBtnBG, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(lblBtn, new Rectangle(0.5, 0.9, 0.9, 0.1));
            AbsoluteLayout.SetLayoutFlags(lblBtn, AbsoluteLayoutFlags.All);
            // Outer frames depend on rendered positions, so they are computed on size changes
            // rather than here.
            SizeChanged += PageSizeChanged;

            // Gesture handler for button
            var btnClick = new TapGestureRecognizer();
            btnClick.Tapped += (s, e) => { this.PromptSelection(); };

            // Gesture handler for the message, opens the device settings
            var openSettings = new TapGestureRecognizer();
            openSettings.Tapped += (s, e) => { DependencyService.Get<IPlatformService>().OpenSettings(); };

            // Associate gesture handler with components
            boxBtnBG.GestureRecognizers.Add(btnClick);
            lblBtn.GestureRecognizers.Add(btnClick);
            // The outer frame is tappable too, so a tap on the border still triggers the button.
            boxBtnOuter.GestureRecognizers.Add(btnClick);
            boxMessage.GestureRecognizers.Add(openSettings);
            lblMessage.GestureRecognizers.Add(openSettings);
            boxMessageOuter.GestureRecognizers.Add(openSettings);
        }

        /// <summary>
        /// Undoes the gray set in PromptSelection, so a reused page shows the button in its normal
        /// colour.
        /// </summary>
        public void Reset()
        {
            // Restore label text color to default
            lblBtn.TextColor = Color.White;
        }

        // Resize the prompt when device is rotated
        private void PageSizeChanged(object sender, EventArgs e)
        {
            try
            {
                // Copies the rendered button box and grows it by 2 on every side, e.g. X 20 and
                // Width 100 give X 18 and Width 104, leaving a 2-unit border.
                AbsoluteLayout.SetLayoutBounds(boxBtnOuter, new Rectangle(
                    boxBtnBG.X - 2,
                    boxBtnBG.Y - 2,
                    boxBtnBG.Width + 4,
                    boxBtnBG.Height + 4
                ));
                // None because these values are absolute units taken from the rendered child, not
                // fractions.
                AbsoluteLayout.SetLayoutFlags(boxBtnOuter, AbsoluteLayoutFlags.None);

                AbsoluteLayout.SetLayoutBounds(boxMessageOuter, new Rectangle(
                    boxMessage.X - 2,
                    boxMessage.Y - 2,
                    boxMessage.Width + 4,
                    boxMessage.Height + 4
                ));
                AbsoluteLayout.SetLayoutFlags(boxMessageOuter, AbsoluteLayoutFlags.None);

                // Main page width picks the size: 800 gives 30, 400 gives 26, 320 gives 22.
                if (Application.Current.MainPage.Width >= 700)
                {
                    lblAvailableSpace.FontSize = 30;
                }
                else if (Application.Current.MainPage.Width >= 375)
                {
                    lblAvailableSpace.FontSize = 26;
                }
                else
                {
                    lblAvailableSpace.FontSize = 22;
                }
            }
            catch (Exception ex)
            {
                RollbarHelper.SendRollbarData(ex);
            }
        }

        // Handle button clicks
        private async void PromptSelection()
        {
            // Delayed modal dismissal to indicate the item was highlighted
            try
            {
                // Gray shows the tap registered before the modal disappears.
                lblBtn.TextColor = Color.Gray;
                await Application.Current.MainPage.Navigation.PopModalAsync();

                // Check storage and (re)try load if it is sufficient
                if (DependencyService.Get<IPlatformService>().IsLowStorage())
                {
                    // Storage is still low, so loading stops and the override and modal flags are
                    // set before the prompt is requested again.
                    DependencyService.Get<IWebBrowserService>().StopLoading();
                    App.OverloadBackButton = true;
                    App.OverloadDefaultURL = true;
                    App.IsModalShowing = true;
                    DependencyService.Get<IPlatformService>().ShowLowStoragePrompt();
                }
                else
                {
                    // Enough space: the initial URL is reloaded and its header transformed before
                    // the override and modal flags are cleared.
                    DependencyService.Get<IWebBrowserService>().SetUrl(App.InitialUrl);
                    await App.HybridWebBrowser.TransformHeader(new Uri(App.InitialUrl));
                    App.OverloadBackButton = false;
                    App.OverloadDefaultURL = false;
                    App.IsModalShowing = false;
                }
            }
            catch (Exception ex)
            {
                RollbarHelper.SendRollbarData(ex);
            }
        }
    }
}
