namespace SelsaFen.Models
{
    /// <summary>
    /// Use this for generic menu links with display names and Urls.
    /// </summary>
    public class AppMenuLink
    {
        public AppMenuLink() {}

        public AppMenuLink(string displayName, string url)
        {
            DisplayName = displayName;
            Url = url;
        }
        public string DisplayName { get; set; }
        public string Url { get; set; }
    }
}
