// Code-behind generated from AppOffline.xaml, as Xamarin.Forms' build writes it.
namespace SelsaFen.Views
{
    public partial class AppOffline : global::Xamarin.Forms.ContentPage
    {
        private global::Xamarin.Forms.Image Image_Offline;
        private global::Xamarin.Forms.Label Label_ReloadPage;
        private global::Xamarin.Forms.BoxView BoxView_ReloadBorder;
        private global::Xamarin.Forms.BoxView BoxView_Reload;
        private global::Xamarin.Forms.Label Label_Reload;

        private void InitializeComponent()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(AppOffline));
            Image_Offline = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "Image_Offline");
            Label_ReloadPage = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "Label_ReloadPage");
            BoxView_ReloadBorder = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.BoxView>(this, "BoxView_ReloadBorder");
            BoxView_Reload = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.BoxView>(this, "BoxView_Reload");
            Label_Reload = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "Label_Reload");
        }
    }
}
