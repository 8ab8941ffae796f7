/*
 * Handles cookies between the native web view and the API store. It syncs in each direction, sets
 * single cookies, and creates the session, display, cart and channel cookies.
 */
using System.Net;
using System.Threading.Tasks;

namespace SelsaFen.Interfaces
{
    public interface ICookieCollectionService
    {
        Task RemoveAuthorizationCookieData();
        void SyncCookiesFromNativeToApi();
        void SyncCookiesFromApiToNative();
        void CreateDisplayCookies();
        void SetCookie(Cookie cookie);
        void CreateSessionCookies();
        void AddCartCookie(string cartId);
        void CreateChannelCookie(string channelId);
    }
}
