/*
 * A menu item that moves to its Disabled or Normal visual state when it is enabled or disabled,
 * and does no base hover handling.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Normeza.Controls
{
    public class MenuItem : System.Windows.Controls.MenuItem
    {
        /// <summary>
        /// This hides the base IsEnabled with new. The visual state changes only when the property
        /// is set through this type, not through a base-class reference.
        /// </summary>
        new public bool IsEnabled { 
            get { return base.IsEnabled; } 
            set 
            {
                base.IsEnabled = value;
                VisualStateManager.GoToState(this, (base.IsEnabled) ? "Normal" : "Disabled", true);
            }
        }

        /// <summary>
        /// Empty mouse overrides skip the base hover behaviour.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
        }
    }
}
