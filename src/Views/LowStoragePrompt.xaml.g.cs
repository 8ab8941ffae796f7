// Code-behind generated from LowStoragePrompt.xaml, as Xamarin.Forms' build writes it.
namespace SelsaFen.Views
{
    public partial class LowStoragePrompt : global::Xamarin.Forms.ContentPage
    {
        private global::Xamarin.Forms.Label lblLabel1;
        private global::Xamarin.Forms.Label lblAvailableSpace;
        private global::Xamarin.Forms.BoxView boxMessageOuter;
        private global::Xamarin.Forms.BoxView boxMessage;
        private global::Xamarin.Forms.Label lblMessage;
        private global::Xamarin.Forms.BoxView boxBtnOuter;
        private global::Xamarin.Forms.BoxView boxBtnBG;
        private global::Xamarin.Forms.Label lblBtn;

        private void InitializeComponent()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(LowStoragePrompt));
            lblLabel1 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lblLabel1");
            lblAvailableSpace = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lblAvailableSpace");
            boxMessageOuter = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.BoxView>(this, "boxMessageOuter");
            boxMessage = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.BoxView>(this, "boxMessage");
            lblMessage = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lblMessage");
            boxBtnOuter = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.BoxView>(this, "boxBtnOuter");
            boxBtnBG = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.BoxView>(this, "boxBtnBG");
            lblBtn = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lblBtn");
        }
    }
}
