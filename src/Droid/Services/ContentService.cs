[assembly: Xamarin.Forms.Dependency(typeof(SelsaFen.Droid.Services.ContentService))]
namespace SelsaFen.Droid.Services
{
  using System.IO ;

  using SelsaFen.Interfaces ;

  using Xamarin.Forms ;

  public class ContentService : IContentService
  {
    public HtmlWebViewSource GetLoaderContent()
    {
      string jsStr = string.Empty;
      string jsContent;
      using var  reader_s1 = new StreamReader( MainActivity.Instance.Assets.Open( "scripts/jsLoader.js" ) );
      jsContent = reader_s1.ReadToEnd();

      var webViewSource = new HtmlWebViewSource
      {
        BaseUrl = "file:///android_asset/html/",
        Html = jsContent
      };
      return webViewSource;
    }
  }
}
