/*
 * The three states of a menu item: initial, open and closed.
 */
namespace SelsaFen.Enums
{
    public enum MenuItemState
    {
        Init,
        Open,
        Closed
    }
}
