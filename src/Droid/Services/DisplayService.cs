/*
 * Android menu layout values: the scroll target is currentY minus offset minus 10 (200 and 30 give
 * 160), and the header height is fixed at 50.
 */
using SelsaFen.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(SelsaFen.Droid.Services.DisplayService))]

namespace SelsaFen.Droid.Services
{
  public class DisplayService : IDisplayService
  {
    public double GetMenuScrollToPosition(double currentY, double offset)
    {
      return currentY - (offset + 10);
    }

    public double GetMenuHeaderHeightRequest()
    {
      return 50.0;
    }
  }
}
