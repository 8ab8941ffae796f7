namespace SelsaFen.Helpers
{
    public static class StringExtensions
    {
        // Is not null or empty.
        public static bool IsNotNoE(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }
    }
}
