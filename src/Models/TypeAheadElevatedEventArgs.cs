using System;
namespace SelsaFen.Models
{
    /// <summary>
    /// Is utilized to alert parents that a Typeahead should be escalated to a fullscreen experience.
    /// </summary>
    public class TypeAheadElevatedEventArgs : EventArgs
    {
        public string SearchTerm { get; set; }
    }
}
