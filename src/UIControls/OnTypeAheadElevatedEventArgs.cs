/*
 * Event data for OnTypeAheadElevated, carrying the current search term as a string.
 */
using System;

namespace SelsaFen.UIControls
{
    public class OnTypeAheadElevatedEventArgs : EventArgs
    {
        private string _searchTerm;

        public string SearchTerm
        {
            set { this._searchTerm = value; }
            get { return _searchTerm; }
        }
    }
}
