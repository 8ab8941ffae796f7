// Code-behind generated from SettingsPage.xaml, as Xamarin.Forms' build writes it.
namespace SelsaFen.Views
{
    public partial class SettingsPage : global::Xamarin.Forms.ContentPage
    {
        private global::Xamarin.Forms.Image settingsLogoImage;
        private global::Xamarin.Forms.Label settingsTitleLabel;
        private global::Xamarin.Forms.StackLayout notificationsStack;
        private global::Xamarin.Forms.Label notificationsLabel;
        private global::Xamarin.Forms.Switch enableNotificationsSwitch;
        private global::Xamarin.Forms.StackLayout settingsProfileImageStack;
        private global::Xamarin.Forms.Label settingsVersionLabel;

        private void InitializeComponent()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(SettingsPage));
            settingsLogoImage = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "settingsLogoImage");
            settingsTitleLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "settingsTitleLabel");
            notificationsStack = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "notificationsStack");
            notificationsLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "notificationsLabel");
            enableNotificationsSwitch = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Switch>(this, "enableNotificationsSwitch");
            settingsProfileImageStack = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "settingsProfileImageStack");
            settingsVersionLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "settingsVersionLabel");
        }
    }
}
