/*
 * Gives the HTML source shown by the loader web view.
 */
using Xamarin.Forms;

namespace SelsaFen.Interfaces
{
    public interface IContentService
    {
        HtmlWebViewSource GetLoaderContent();
    }
}
