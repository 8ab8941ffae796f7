/*
 * The direction of a sync: update the API side or the native side.
 */
namespace SelsaFen.Enums
{
    public enum SyncTypeEnum
    {
        UpdateApi,
        UpdateNative
    }
}
