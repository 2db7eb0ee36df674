// Stands in for the GYUIL control library's CommandButton, which can't be had.
using System;
using System.Windows.Controls;

namespace GYUIL
{
    /// <summary>
    /// A button with a minimize mark that raises ClickEvent when it is clicked.
    /// </summary>
    public class CommandButton : Button
    {
        // ButtonBase already holds a static field ClickEvent, so this event hides it.
        public new event EventHandler ClickEvent;

        public CommandButton()
        {
            Content = "_";
        }

        protected override void OnClick()
        {
            base.OnClick();
            var handler = ClickEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
