using System;
namespace SelsaFen.Models
{
    /// <summary>
    /// This is an event args class that is fired when the mobile backend needs to perform an authenticated 
    /// method. The backend sends the Android device an action to execute the method, along with the parameters 
    /// and a callback URL for the method to call back to the backend when complete.
    /// </summary>
    public class PerformAppLoginEventArgs : EventArgs
    {
        public PerformAppLoginEventArgs()
        {

        }

        /// <summary>
        /// Gets or sets the redirect URL - where the Android code should call back to with the results of this 
        /// backend call.
        /// </summary>
        public string RedirectUrl { get; set; }
        /// <summary>
        /// Gets or sets the authentication value - aka the Service Ticket the backend needs to verify the validity of 
        /// our login.
        /// </summary>
        public string AuthValue { get; set; }
        /// <summary>
        /// Gets or sets the cookies - aka - the Service Ticket that we need to pass back to the backend.
        /// </summary>
        public string Cookies { get; set; }
    }
}
