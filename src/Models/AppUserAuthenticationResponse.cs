/*
 * Holds whether the user is signed in and their first name.
 */
namespace SelsaFen.Models
{
    public class AppUserAuthenticationResponse
    {
        public bool IsAuthenticated { get; set; }

        public string FirstName { get; set; }
    }
}
