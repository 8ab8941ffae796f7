// Code-behind generated from UnsupportedWebviewPrompt.xaml, as Xamarin.Forms' build writes it.
namespace SelsaFen.Views
{
    public partial class UnsupportedWebviewPrompt : global::Xamarin.Forms.ContentPage
    {
        private global::Xamarin.Forms.Label lblTitle;
        private global::Xamarin.Forms.BoxView borderLnkToWebview;
        private global::Xamarin.Forms.BoxView bgrectLnkToWebview;
        private global::Xamarin.Forms.Label lnkToWebview;
        private global::Xamarin.Forms.BoxView borderBackToApp;
        private global::Xamarin.Forms.BoxView bgrectBackToApp;
        private global::Xamarin.Forms.Label lblBackToApp;

        private void InitializeComponent()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(UnsupportedWebviewPrompt));
            lblTitle = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lblTitle");
            borderLnkToWebview = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.BoxView>(this, "borderLnkToWebview");
            bgrectLnkToWebview = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.BoxView>(this, "bgrectLnkToWebview");
            lnkToWebview = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lnkToWebview");
            borderBackToApp = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.BoxView>(this, "borderBackToApp");
            bgrectBackToApp = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.BoxView>(this, "bgrectBackToApp");
            lblBackToApp = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lblBackToApp");
        }
    }
}
