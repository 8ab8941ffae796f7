/*
 * Color constants as hex strings in the #RRGGBB form.
 */
namespace SelsaFen.Enums
{
    public static class ColorsHex
    {
        public const string CoalBlack = "#222222";
    }
}
