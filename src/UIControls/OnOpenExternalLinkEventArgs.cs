/*
 * Event data for OnOpenExternalLink, holding the link address as a plain string.
 */
using System;

namespace SelsaFen.UIControls
{
    public class OnOpenExternalLinkEventArgs : EventArgs
    {
        private string _Url;

        public string Url
        {
            set { this._Url = value; }
            get { return _Url; }
        }
    }
}
