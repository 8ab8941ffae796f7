/*
 * Prompt text in which {0} takes the free storage in megabytes.
 */
namespace SelsaFen.Helpers
{
    public static class AppResources
    {
        public const string Message_Low_Storage_Prompt = "Only {0} MB of storage is free on your device.";
    }
}
