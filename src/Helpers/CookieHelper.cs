/*
 * Turns cookie containers and cookie header strings into lists of Cookie, and removes the app's
 * stored session values. Header cookies all get path "/", the given domain and the given Secure
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Xamarin.Forms;

namespace SelsaFen.Helpers
{
    public static class CookieHelper
    {
        public static List<Cookie> GetAllCookies(CookieContainer cookieContainer)
        {
            return cookieContainer.GetAllCookies().Cast<Cookie>().ToList();
        }

        // Reads a cookie header ("a=1; b=2", as a web view or a page's document.cookie gives it) into cookies of that domain.
        public static List<Cookie> GetAllCookiesFromHeader(string header, string domain, bool secure)
        {
            var cookies = new List<Cookie>();
            foreach (var pair in (header ?? string.Empty).Split(';'))
            {
                // Only the first '=' splits the pair, so a value may itself contain '='. For
                // example, "a=b=c" gives name a and value "b=c".
                var separator = pair.IndexOf('=');
                // A piece with no '=' or with an empty name is skipped. This includes the empty
                // piece after a trailing ';' and the single piece of a null header.
                if (separator <= 0) continue;
                try
                {
                    cookies.Add(new Cookie(pair.Substring(0, separator).Trim(), pair.Substring(separator + 1).Trim(), "/", domain) { Secure = secure });
                }
                catch (CookieException ex)
                {
                    RollbarHelper.SendRollbarData(ex, null, Rollbar.ErrorLevel.Warning);
                }
            }
            return cookies;
        }

        public static void RemoveAllSessionDataFromLocalStorage()
        {
            var properties = Application.Current.Properties;
            // Keys match RemoveSessionCookieNameList ignoring case. They are copied to a list
            // first because the dictionary cannot change while it is being enumerated.
            foreach (var name in properties.Keys.Where(key => App.RemoveSessionCookieNameList.Contains(key, StringComparer.OrdinalIgnoreCase)).ToList())
            {
                properties.Remove(name);
            }
            properties.Remove(Constants.PreferenceKeys.AuthValue);
            // The save is not awaited, so the removals may not be on disk when this returns.
            Application.Current.SavePropertiesAsync();
        }
    }
}
