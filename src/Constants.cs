/*
 * Holds the app's fixed strings in nested static classes: a deep-link scheme, site paths and
 * names, a host name, a cookie name and preference keys. Callers reach them by full name, as in
 * Constants.Cookies.CartId.
 */
namespace SelsaFen
{
    public static class Constants
    {
        public const string DeepLinkScheme = "melbelia://";
        public const string StartPage = "";
        public const string Manifest = "apps/manifest";
        public const string WikiUrl = "/wiki";
        public const string PassportHost = "s2.passport2.sylelia.com";
        public const string TermsUrl = "/terms";
        public const string KnowledgeNet = "knowledgenet";
        public const string UrlCredentialsRehash = "credentialsrehash";

        public static class Cookies
        {
            public const string CartId = "CartId";
        }

        public static class PreferenceKeys
        {
            public const string OnInitCompleted = "OnInitCompleted";
            /// <summary>
            /// The stored key text differs from the member's name.
            /// </summary>
            public const string AuthValue = "UserAuthToken";
        }
    }
}
