/*
 * Code-behind for a settings page that shows the app version and an embedded logo image, reports
 * whether notifications are on, and lets the user switch them. The constructor reads the current
 * notification state from a platform service resolved through DependencyService and copies it into
 * the label and the switch. Tapping the profile stack opens the about view through the app's
 * hybrid browser, and tapping the logo pops this page off the modal stack. The toggle handler
 * sends the switch's new state to the service and rewrites the label to match.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        public SettingsPage(string version)
        {
            InitializeComponent();
            BindingContext = this;

            this.settingsVersionLabel.Text = "Version " + version;
            // FromStream takes a factory, so the embedded resource stream is opened when the image
            // loads, not here.
            this.settingsLogoImage.Source = ImageSource.FromStream(() => App.Assembly.GetManifestResourceStream(App.ResourcePrefix + "Assets.Assets.xcassets.garrotor.imageset.garrotorLogo_2018_07_11.png"));
            TapGestureRecognizer settingsProfileImageTap = new TapGestureRecognizer();
            TapGestureRecognizer settingsLogoImageTap = new TapGestureRecognizer();
            settingsProfileImageTap.Tapped += AboutTapped;
            settingsLogoImageTap.Tapped += CloseTapped;
            this.settingsProfileImageStack.GestureRecognizers.Add(settingsProfileImageTap);
            settingsLogoImage.GestureRecognizers.Add(settingsLogoImageTap);

            // If resolving or calling the service throws, the exception is only logged and
            // NotificationsEnabled keeps its default false, so the page shows notifications as
            // off.
            try
            { 
                NotificationsEnabled = DependencyService.Get<SelsaFen.Interfaces.IUrbanAirshipService>().NotificationsEnabled();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            NotificationsText = (NotificationsEnabled ? "App is able to receive notifications." : "App can't receive notifications.");
            this.notificationsLabel.Text = NotificationsText;
            this.enableNotificationsSwitch.IsToggled = NotificationsEnabled;
        }

        String notificationsText;
        /// <summary>
        /// These properties raise no change notification, so the constructor sets the label and
        /// switch directly instead of relying on bindings.
        /// </summary>
        public String NotificationsText
        {
            get { return notificationsText; }
            set { notificationsText = value; }
        }

        bool notificationsEnabled;

        public bool NotificationsEnabled
        {
            get { return notificationsEnabled; }
            set { notificationsEnabled = value; }
        }

        private void EnableNotificationsSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            SelsaFen.Interfaces.IUrbanAirshipService urbanAirshipService = DependencyService.Get<SelsaFen.Interfaces.IUrbanAirshipService>();
            urbanAirshipService.ToggleNotificationsEnabled(enableNotificationsSwitch.IsToggled);
            // The label follows the switch position, not any state read back from the service.
            this.notificationsLabel.Text = (this.enableNotificationsSwitch.IsToggled ? "App is able to receive notifications." : "App can't receive notifications.");
            DependencyService.Get<SelsaFen.Interfaces.IUrbanAirshipService>().OverrideNotificationsEnabled();
        }

        void CloseTapped(object sender, EventArgs e)
        {
            // The null-conditional skips the pop when the page has no Navigation, and false turns
            // off the animation.
            Navigation?.PopModalAsync(false);
        }

        void AboutTapped(object sender, EventArgs e)
        {
            App.HybridWebBrowser.ShowAboutModal();
        }
    }
}
