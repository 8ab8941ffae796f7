using SelsaFen.Interfaces;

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
