/*
 * Event data for OnPageInit, carrying the page address as a Uri.
 */
using System;

namespace SelsaFen.UIControls
{
    public class OnPageInitEventArgs : EventArgs
    {
        private Uri _Url;

        public Uri Url
        {
            set { this._Url = value; }
            get { return _Url; }
        }
    }
}
