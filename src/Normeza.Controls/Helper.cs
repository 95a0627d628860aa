/*
 * Static date and binding helpers for the controls. GetMonday finds the start of a Monday-based
 * week. RegisterForNotification lets code react to changes of any bindable property on an element.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Data;

namespace Normeza.Controls
{
    internal class Helper
    {
        /// <summary>
        /// Steps back to the Monday of the same week and keeps the time of day. For example, a
        /// Sunday is moved back 6 days, so the week is treated as running Monday to Sunday. Every
        /// DayOfWeek value has a case, so the MinValue start value is always replaced.
        /// </summary>
        internal static DateTime GetMonday(DateTime date)
        {
            DateTime dt = DateTime.MinValue;
            switch (date.DayOfWeek)
            {
                case System.DayOfWeek.Monday:
                    dt = date;
                    break;
                case System.DayOfWeek.Tuesday:
                    dt = date.Subtract(TimeSpan.FromDays(1));
                    break;
                case System.DayOfWeek.Wednesday:
                    dt = date.Subtract(TimeSpan.FromDays(2));
                    break;
                case System.DayOfWeek.Thursday:
                    dt = date.Subtract(TimeSpan.FromDays(3));
                    break;
                case System.DayOfWeek.Friday:
                    dt = date.Subtract(TimeSpan.FromDays(4));
                    break;
                case System.DayOfWeek.Saturday:
                    dt = date.Subtract(TimeSpan.FromDays(5));
                    break;
                case System.DayOfWeek.Sunday:
                    dt = date.Subtract(TimeSpan.FromDays(6));
                    break;
            }
            return dt;
        }


        /// <summary>
        /// This creates a new attached property named "ListenAttached" plus the property name. It
        /// then binds that property to the named property on the element itself. When the source
        /// changes, the binding updates the attached property and its metadata runs OnCallBack with
        /// the old and new values.
        /// </summary>
        public static void RegisterForNotification(string property, FrameworkElement frameworkElement, PropertyChangedCallback OnCallBack)
        {
            Binding b = new Binding(property);
            b.Source = frameworkElement;
            DependencyProperty prop =
                DependencyProperty.RegisterAttached("ListenAttached" + property,
                typeof(object), typeof(UserControl),
                new PropertyMetadata(OnCallBack));
            frameworkElement.SetBinding(prop, b);
        }
    }
}
