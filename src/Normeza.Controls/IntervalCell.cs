/*
 * A template-styled cell that holds a DateTime as a dependency property, so styles and bindings
 * can set or read it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Normeza.Controls
{
    public class IntervalCell : Control
    {
        public IntervalCell()
        {
            this.DefaultStyleKey = typeof(IntervalCell);
        }
        public DateTime Date
        {
            get { return (DateTime)GetValue(DateProperty); }
            set { SetValue(DateProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Date.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DateProperty =
            DependencyProperty.Register("Date", typeof(DateTime), typeof(IntervalCell), new PropertyMetadata(OnDatePropertyChanged));

        /// <summary>
        /// The change callback is empty, so a new Date causes no action here beyond the property
        /// system's own notification.
        /// </summary>
        private static void OnDatePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
