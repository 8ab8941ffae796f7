/*
 * Immutable record of one visited Uri and its visit time, set once in the constructor and exposed
 * through read-only properties.
 */
using System;

namespace SelsaFen.Models
{
    public class HistoryItem
    {
        private readonly Uri uri;
        private readonly DateTime visitDateTime;

        public HistoryItem(Uri uri, DateTime dateTime)
        {
            this.uri = uri;
            visitDateTime = dateTime;
        }

        public Uri Uri
        {
            get { return uri; }
        }

        public DateTime VisitDateTime
        {
            get { return visitDateTime; }
        }
    }
}
