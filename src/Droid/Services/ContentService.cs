/*
 * Loads the bundled scripts/jsLoader.js asset as the HTML of a web view source, with the html
 * asset folder as base URL so relative paths in that markup resolve to bundled files.
 */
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
      using var reader = new StreamReader( MainActivity.Instance.Assets.Open( "scripts/jsLoader.js" ) );
      var jsContent = reader.ReadToEnd();

      var webViewSource = new HtmlWebViewSource
      {
        BaseUrl = "file:///android_asset/html/",
        Html = jsContent
      };
      return webViewSource;
    }
  }
}
