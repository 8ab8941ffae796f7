/*
 * Event data for a finished navigation, adding the cookies and a navigation mode to the inherited
 * URL.
 */
using System.Net;

namespace SelsaFen.UIControls
{
	public class CookieNavigatedEventArgs : CookieNavigationEventArgs
	{
		private CookieCollection cookies;
		private CookieNavigationMode navigationMode;

		public CookieCollection Cookies { get => cookies; set => cookies = value; }
		public CookieNavigationMode NavigationMode { get => navigationMode; set => navigationMode = value; }

		public CookieNavigatedEventArgs()
		{
		}
	}
}
