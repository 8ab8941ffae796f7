/*
 * Data holders for menu results: AppMenuResult carries link lists, cart count and sign-in state,
 * while AppHeaderDetailResponse nests sign-in state in an AppUserAuthenticationResponse.
 */
using System.Collections.Generic;

namespace SelsaFen.Models
{
    public class AppMenuResult
    {
        public bool Success { get; set; }

        /// <summary>
        /// Each list starts empty, not null, so callers can iterate or add without checks.
        /// </summary>
        public List<AppMenuLink> Brands { get; set; } = new List<AppMenuLink>();

        public List<AppMenuLink> Departments { get; set; } = new List<AppMenuLink>();

        public List<AppMenuLink> MoreWaysToShop { get; set; } = new List<AppMenuLink>();

        public List<AppMenuLink> MoreWaysToSave { get; set; } = new List<AppMenuLink>();

        public int CartCount { get; set; }

        public bool IsAuthenticated { get; set; }

        public string FirstName { get; set; }

    }

    public class AppHeaderDetailResponse
    {
        public int CartCount { get; set; }

        /// <summary>
        /// Created up front, so it is non-null unless reassigned.
        /// </summary>
        public AppUserAuthenticationResponse Authentication { get; set; } = new AppUserAuthenticationResponse();
    }
}
