/*
 * Base navigation event data that holds only a settable URL string.
 */
using System;

namespace SelsaFen.UIControls
{
	public class CookieNavigationEventArgs : EventArgs
	{
		private String url;

		public String Url { get => url; set => url = value; }

		public CookieNavigationEventArgs()
		{
		}
	}
}
