/*
 * Event data carrying the Url of an external link to open.
 */
using System;
namespace SelsaFen.Models
{
    public class OpenExternalLinkEventArgs : EventArgs
    {
        public OpenExternalLinkEventArgs()
        {
        }
        public string Url { get; set; }
    }
}
