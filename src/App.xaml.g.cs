// Code-behind generated from App.xaml, as Xamarin.Forms' build writes it.
namespace SelsaFen
{
    public partial class App : global::Xamarin.Forms.Application
    {
        private void InitializeComponent()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(App));
        }
    }
}
