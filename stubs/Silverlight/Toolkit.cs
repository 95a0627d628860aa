// Stand-in of the Silverlight 4 SDK and Toolkit controls that the parts use (System.Windows.Controls):
// DatePicker, ButtonSpinner, ContextMenu, MenuItem, Separator, Expander and CatchallTimeParser;
// plus the mouse event arguments of System.Windows.Input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace System.Windows.Controls
{
    public class SelectionChangedEventArgs : RoutedEventArgs
    {
    }

    public class DatePicker : Control
    {
        public static readonly DependencyProperty SelectedDateProperty = DependencyProperty.Register("SelectedDate", typeof(DateTime?), typeof(DatePicker), new PropertyMetadata(OnSelectedDateChanged));

        public DateTime? SelectedDate { get { return (DateTime?)GetValue(SelectedDateProperty); } set { SetValue(SelectedDateProperty, value); } }

        public event EventHandler<SelectionChangedEventArgs> SelectedDateChanged;

        static void OnSelectedDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (DatePicker)d;
            if (picker.SelectedDateChanged != null)
                picker.SelectedDateChanged(picker, new SelectionChangedEventArgs());
        }
    }

    public enum SpinDirection { Increase, Decrease }

    public class SpinEventArgs : RoutedEventArgs
    {
        public SpinEventArgs(SpinDirection direction) { Direction = direction; }
        public SpinDirection Direction { get; private set; }
    }

    public abstract class Spinner : ContentControl
    {
        public event EventHandler<SpinEventArgs> Spin;

        protected virtual void OnSpin(SpinEventArgs e)
        {
            if (Spin != null)
                Spin(this, e);
        }

        internal void PerformSpin(SpinDirection direction) { OnSpin(new SpinEventArgs(direction)); }
    }

    public class ButtonSpinner : Spinner
    {
    }

    public class HeaderedContentControl : ContentControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(HeaderedContentControl), null);

        public object Header { get { return GetValue(HeaderProperty); } set { SetValue(HeaderProperty, value); } }

        internal override void OnPropertyValueChanged(DependencyProperty dp, object oldValue, object newValue)
        {
            base.OnPropertyValueChanged(dp, oldValue, newValue);
            if (dp == HeaderProperty)
                ReplaceChild(oldValue, newValue);
        }

        internal override IEnumerable<UIElement> LooklessChildren
        {
            get { return ElementsOf(Header).Concat(base.LooklessChildren); }
        }
    }

    public class Expander : HeaderedContentControl
    {
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), typeof(Expander), null);

        /// <summary>
        /// A plain flag in this stub: the content stays in the tree and in layout whatever its
        /// value, and no Expanded or Collapsed event is raised, unlike the Toolkit Expander.
        /// </summary>
        public bool IsExpanded { get { return (bool)GetValue(IsExpandedProperty); } set { SetValue(IsExpandedProperty, value); } }
    }

    public class HeaderedItemsControl : ItemsControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(HeaderedItemsControl), null);

        public object Header { get { return GetValue(HeaderProperty); } set { SetValue(HeaderProperty, value); } }

        internal override void OnPropertyValueChanged(DependencyProperty dp, object oldValue, object newValue)
        {
            base.OnPropertyValueChanged(dp, oldValue, newValue);
            if (dp == HeaderProperty)
                ReplaceChild(oldValue, newValue);
        }

        internal override IEnumerable<UIElement> LooklessChildren
        {
            get { return ElementsOf(Header).Concat(base.LooklessChildren); }
        }
    }

    public class MenuItem : HeaderedItemsControl
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(object), typeof(MenuItem), null);

        public object Icon { get { return GetValue(IconProperty); } set { SetValue(IconProperty, value); } }

        public event RoutedEventHandler Click;

        internal override void OnPropertyValueChanged(DependencyProperty dp, object oldValue, object newValue)
        {
            base.OnPropertyValueChanged(dp, oldValue, newValue);
            if (dp == IconProperty)
                ReplaceChild(oldValue, newValue);
        }

        internal override IEnumerable<UIElement> LooklessChildren
        {
            get { return ElementsOf(Icon).Concat(base.LooklessChildren); }
        }

        /// <summary>Raises Click and closes the context menu that holds the item.</summary>
        protected virtual void OnClick()
        {
            for (UIElement p = ParentElement; p != null; p = p.ParentElement)
                if (p is ContextMenu)
                {
                    ((ContextMenu)p).IsOpen = false;
                    break;
                }
            if (Click != null)
                Click(this, new RoutedEventArgs());
        }

        internal void PerformClick() { OnClick(); }
    }

    public class Separator : Control
    {
    }

    /// <summary>A popup menu: while IsOpen it is shown above the page and listed by the dump.</summary>
    public class ContextMenu : ItemsControl
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(ContextMenu), new PropertyMetadata(OnIsOpenChanged));

        /// <summary>
        /// Open menus are laid out as extra roots at the host size rather than inside a popup, as
        /// the Toolkit ContextMenu is.
        /// </summary>
        internal static readonly List<ContextMenu> OpenMenus = new List<ContextMenu>();

        public bool IsOpen { get { return (bool)GetValue(IsOpenProperty); } set { SetValue(IsOpenProperty, value); } }

        static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var menu = (ContextMenu)d;
            OpenMenus.Remove(menu);
            if ((bool)e.NewValue)
                OpenMenus.Add(menu);
        }
    }

    public abstract class TimeParser
    {
        public abstract bool TryParse(string text, CultureInfo culture, out DateTime? result);
    }

    /// <summary>
    /// Reads an hour ("8"), hour and minute ("8:30") or hhmm ("0830", "830") as a time of today;
    /// refuses other text and times outside 00:00 .. 23:59.
    /// </summary>
    public class CatchallTimeParser : TimeParser
    {
        public override bool TryParse(string text, CultureInfo culture, out DateTime? result)
        {
            result = null;
            if (text == null)
                return false;
            var match = Regex.Match(text.Trim(), @"^(?:(\d{1,2})(?::(\d{1,2}))?|(\d{1,2})(\d{2}))$");
            if (!match.Success)
                return false;
            int hour = int.Parse(match.Groups[1].Success ? match.Groups[1].Value : match.Groups[3].Value);
            int minute = match.Groups[2].Success ? int.Parse(match.Groups[2].Value) : match.Groups[4].Success ? int.Parse(match.Groups[4].Value) : 0;
            if (hour > 23 || minute > 59)
                return false;
            result = DateTime.Today.AddHours(hour).AddMinutes(minute);
            return true;
        }
    }
}

namespace System.Windows.Input
{
    public class MouseEventArgs : RoutedEventArgs
    {
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
        public bool Handled { get; set; }
    }

    public class MouseWheelEventArgs : MouseEventArgs
    {
        public MouseWheelEventArgs(int delta) { Delta = delta; }
        public int Delta { get; private set; }
        public bool Handled { get; set; }
    }

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
}
