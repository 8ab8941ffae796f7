/*
 * View model holding the hamburger menu's items, starting as an empty list.
 */
using System.Collections.Generic;
using SelsaFen.Models;

namespace SelsaFen.ViewModels
{
    public class HamburgerMenuViewModel
    {
        private List<ActionListItem> menuItems = new List<ActionListItem>();
        public List<ActionListItem> MenuItems { get => menuItems; set => menuItems = value; }
    }
}
