/*
 * Which header a page shows: full, without search, or none.
 */
namespace SelsaFen.Enums
{
    public enum HeaderType
    {
        FullHeader,
        HeaderNoSearch,
        NoHeader
    }
}
