/*
 * Thin Xamarin.Forms control subclasses for menus and forms. Several carry extra data that travels
 * with the control, such as an ActionListItem or a menu item type. Others add nothing and exist
 * only as distinct types. MenuImage and CustomSwitch expose their own events, raised by calling
 * OnPressed, OnReleased or DoToggled. Each of these reports handler exceptions through
 * RollbarHelper and does not throw.
 */
using System;
using SelsaFen.Enums;
using SelsaFen.Helpers;
using SelsaFen.Models;
using Rollbar;
using Xamarin.Forms;

namespace SelsaFen.UIControls
{
    public class MenuImage : Image
    {
        /// <summary>
        /// Declared by this class and raised only when OnPressed or OnReleased is called.
        /// </summary>
        public new event EventHandler Pressed;
        public new event EventHandler Released;

        private string selectedImage;
        public string SelectedImage { get => selectedImage; set => selectedImage = value; }

        public virtual void OnPressed()
        {
            try
            {
                if (Pressed != null)
                    Pressed(this, EventArgs.Empty);
            }
            catch(Exception ex)
            {
                RollbarHelper.SendRollbarData(ex, null, ErrorLevel.Info);
            }
        }

        public virtual void OnReleased()
        {
            try
            {
                if (Released != null)
                    Released(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                RollbarHelper.SendRollbarData(ex, null, ErrorLevel.Info);
            }
        }
    }

    public class MenuLetterLabel : Label
    {
        /// <summary>
        /// Starts as an empty item, so ActionListItem is never null unless null is assigned.
        /// </summary>
        private ActionListItem actionListItem = new ActionListItem();
        public ActionListItem ActionListItem { get => actionListItem; set => actionListItem = value; }
    }

    public class MenuLabel : Label
    {
        private ActionListItem actionListItem = new ActionListItem();
        public ActionListItem ActionListItem { get => actionListItem; set => actionListItem = value; }
    }

    public class CustomLabel : Label
    {
        /// <summary>
        /// Unlike the two menu labels, this starts null until assigned.
        /// </summary>
        private ActionListItem actionListItem;
        public ActionListItem ActionListItem { get => actionListItem; set => actionListItem = value; }
    }

    public class CartCustomLabel : Label
    {
    }

    public class CustomEntry : Entry
    {
    }

    public class CustomSwitch : Switch
    {
        /// <summary>
        /// Raises the event when toggled
        /// </summary>
        /// <param name="e">Event arguments</param>
        public void DoToggled(ToggledEventArgs e)
        {
            try
            {
                // Setting IsToggled first updates the switch, which also raises the base Toggled
                // event when the value changes. OnToggled is a separate event, fired afterward
                // with the same arguments.
                this.IsToggled = e.Value;
                if (OnToggled != null)
                    OnToggled(this, e);
            }
            catch (Exception ex)
            {
                RollbarHelper.SendRollbarData(ex, null, ErrorLevel.Info);
            }
        }

        /// <summary>
        /// Occurs when switch state changes
        /// </summary>
        public new event EventHandler<ToggledEventArgs> OnToggled;
    }

    public class CustomScrollView : ScrollView
    {

    }

    internal class ActionLayout : StackLayout
    {
        /// <summary>
        /// Records the menu item type. The empty subclasses below differ from this class only by
        /// type.
        /// </summary>
        private MenuItemTypeEnum menuItemType;
        public MenuItemTypeEnum MenuItemType { get => menuItemType; set => menuItemType = value; }
    }

    internal class ActionSectionLayout : ActionLayout
    {

    }

    internal class ActionHeaderLayout : ActionLayout
    {

    }

    internal class ActionDividerLayout : ActionLayout
    {

    }

    internal class ActionFooterLayout : ActionLayout
    {

    }
}
