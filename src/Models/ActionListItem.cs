using System;
using SelsaFen.Enums;

namespace SelsaFen.Models
{
    // This class is a sweet impersonator to the iOS UIAlertAction:
    // https://developer.apple.com/library/ios/documentation/UIKit/Reference/UIAlertAction_Class
    public class ActionListItem
    {
        public DateTime CreatedAt { get; set; }

        // The text to use for the Title of the UIButton created for the UIAlertAction.
        public string DisplayName { get; set; }

        public MenuItemTypeEnum PrimaryActionType { get; set; }

        public MenuItemTypeEnum SecondActionType { get; set; }

        public string ImagePath { get; set; }

        public string ImagePathSelected { get; set; }

        /// <summary>
        /// This is the url for images loaded from the tenant catalog API.
        /// </summary>
        public string ImageLocation { get; set; }

        /// <summary>
        /// Whether or not an item has been selected in the Action Sheet, 
        /// whether the button should be disabled and other interaction related factors.
        /// </summary>
        public MenuItemState State { get; set; }

        public string NavigateUrl { get; set; }
    }
}
