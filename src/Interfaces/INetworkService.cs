/*
 * Platform service that reports the device's IP address as a string.
 */
namespace SelsaFen.Interfaces
{
    public interface INetworkService
    {
        string GetIpAddress();
    }
}
