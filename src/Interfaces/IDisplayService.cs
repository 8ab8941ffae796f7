/*
 * Platform service for menu scroll positions and header height.
 */
namespace SelsaFen.Interfaces
{
    public interface IDisplayService
    {
        double GetMenuScrollToPosition(double currentY, double offset);
        double GetMenuHeaderHeightRequest();
    }
}
