// Part of the Silverlight stand-in, not of Silverlight: the input driver and the screen of the
// stand-in. It starts an Application as the browser plug-in would, raises user input as
// Silverlight raises it, runs the dispatcher's queued work and the layout pass after each input,
// hands exceptions that escape an input to Application.UnhandledException, and prints the visual
// tree as text, one line per element.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace SilverlightStandIn
{
    public static class Driver
    {
        /// <summary>Raises Startup, gives the root visual the host's size and runs the layout pass.</summary>
        public static void Start(Application application, double width = 1024, double height = 768)
        {
            LayoutManager.HostSize = new Size(width, height);
            ContextMenu.OpenMenus.Clear();
            Input(application.RaiseStartup);
        }

        /// <summary>Runs one input, then the queued dispatcher work and the layout pass.</summary>
        public static void Input(Action action)
        {
            Guard(action);
            Guard(Deployment.Current.Dispatcher.RunQueued);
            Guard(() => LayoutManager.UpdateLayout(null));
            Guard(Deployment.Current.Dispatcher.RunQueued);
        }

        static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                while (exception is TargetInvocationException && exception.InnerException != null)
                    exception = exception.InnerException;
                if (Application.Current == null || !Application.Current.RaiseUnhandledException(exception))
                    throw;
            }
        }

        /// <summary>A user's click: the mouse down bubbles from the element, then a button, check box or menu item is clicked.</summary>
        public static void Click(UIElement element)
        {
            var control = element as Control;
            if (control != null && !control.IsEnabled)
                return;
            Input(() =>
            {
                Route(element, UIElement.MouseLeftButtonDownEvent, new MouseButtonEventArgs());
                if (element is ButtonBase)
                    ((ButtonBase)element).PerformClick();
                else if (element is MenuItem)
                    ((MenuItem)element).PerformClick();
            });
        }

        public static void LeftMouseDown(UIElement element)
        {
            Input(() => Route(element, UIElement.MouseLeftButtonDownEvent, new MouseButtonEventArgs()));
        }

        public static void RightMouseDown(UIElement element)
        {
            Input(() => Route(element, UIElement.MouseRightButtonDownEvent, new MouseButtonEventArgs()));
        }

        public static void Wheel(UIElement element, int delta)
        {
            Input(() => Route(element, UIElement.MouseWheelEvent, new MouseWheelEventArgs(delta)));
        }

        public static void Spin(Spinner spinner, SpinDirection direction)
        {
            Input(() => spinner.PerformSpin(direction));
        }

        /// <summary>Types the text into the box and leaves it, so a binding of its Text takes the text.</summary>
        public static void TypeText(TextBox textBox, string text)
        {
            Input(() => textBox.Text = text);
        }

        public static void PickDate(DatePicker datePicker, DateTime? date)
        {
            Input(() => datePicker.SelectedDate = date);
        }

        static void Route(UIElement element, RoutedEvent routedEvent, RoutedEventArgs e)
        {
            for (var current = element; current != null; current = current.ParentElement)
                current.RaiseRouted(routedEvent, e);
        }

        /// <summary>The element and all below it: panels' children, content, headers, items and template content.</summary>
        public static IEnumerable<UIElement> Descendants(UIElement root)
        {
            return LayoutManager.Walk(root);
        }

        /// <summary>Everything on the screen: the root visual and the open context menus.</summary>
        public static IEnumerable<UIElement> Screen()
        {
            return LayoutManager.Roots(null).SelectMany(LayoutManager.Walk);
        }

        /// <summary>The Button, MenuItem or CheckBox on the screen whose x:Name, Content or Header is the label.</summary>
        public static UIElement FindByLabel(string label)
        {
            return Screen().FirstOrDefault(e => (e is ButtonBase || e is MenuItem) && (((FrameworkElement)e).Name == label
                || (e is ContentControl && Text(((ContentControl)e).Content) == label)
                || (e is HeaderedItemsControl && Text(((HeaderedItemsControl)e).Header) == label)));
        }

        static string Text(object content)
        {
            if (content is ContentControl)
                return Text(((ContentControl)content).Content);
            return content == null || content is UIElement ? null : Convert.ToString(content, CultureInfo.CurrentCulture).Trim();
        }

        /// <summary>The current state of each visual state group of the control's template, as "Group=State".</summary>
        public static IList<string> CurrentStates(Control control)
        {
            if (control.TemplateRoot == null)
                return new string[0];
            return VisualStateManager.GetVisualStateGroups(control.TemplateRoot).Cast<VisualStateGroup>()
                .Where(g => g.CurrentState != null).Select(g => g.Name + "=" + g.CurrentState.Name).ToList();
        }

        /// <summary>The stand-in's screen: the root visual, then each open context menu.</summary>
        public static string Dump()
        {
            var text = new StringBuilder();
            foreach (var root in LayoutManager.Roots(null))
                Dump(root, 0, text);
            return text.ToString();
        }

        static void Dump(UIElement element, int depth, StringBuilder text)
        {
            text.Append(' ', depth * 2).AppendLine(Describe(element));
            foreach (var child in element.ChildElements)
                Dump(child, depth + 1, text);
        }

        /// <summary>Type, x:Name, text, size and margin when set, grid cell, and states of one element.</summary>
        static string Describe(UIElement element)
        {
            var line = new StringBuilder(element.GetType().Name);
            var fe = element as FrameworkElement;
            if (fe != null && !string.IsNullOrEmpty(fe.Name))
                line.Append(" #").Append(fe.Name);
            string shown = element is TextBlock ? ((TextBlock)element).Text
                : element is TextBox ? ((TextBox)element).Text
                : element is ContentControl ? Text(((ContentControl)element).Content)
                : element is HeaderedItemsControl ? Text(((HeaderedItemsControl)element).Header)
                : element is DatePicker && ((DatePicker)element).SelectedDate.HasValue ? ((DatePicker)element).SelectedDate.Value.ToString("d", CultureInfo.CurrentCulture)
                : element is Image && ((Image)element).Source is BitmapImage ? ((BitmapImage)((Image)element).Source).UriSource.OriginalString
                : null;
            if (element is HeaderedContentControl && Text(((HeaderedContentControl)element).Header) != null)
                shown = Text(((HeaderedContentControl)element).Header);
            if (shown != null)
                line.Append(" \"").Append(shown).Append('"');
            if (fe != null)
            {
                if (!double.IsNaN(fe.Width)) line.Append(" W=").Append(Number(fe.Width));
                if (!double.IsNaN(fe.Height)) line.Append(" H=").Append(Number(fe.Height));
                var m = fe.Margin;
                if (m.Left != 0 || m.Top != 0 || m.Right != 0 || m.Bottom != 0)
                    line.Append(" Margin=").Append(Number(m.Left)).Append(',').Append(Number(m.Top)).Append(',').Append(Number(m.Right)).Append(',').Append(Number(m.Bottom));
                if (fe.ParentElement is Grid)
                {
                    line.Append(" Row=").Append(Grid.GetRow(fe)).Append(" Col=").Append(Grid.GetColumn(fe));
                    if (Grid.GetRowSpan(fe) != 1) line.Append(" RowSpan=").Append(Grid.GetRowSpan(fe));
                    if (Grid.GetColumnSpan(fe) != 1) line.Append(" ColSpan=").Append(Grid.GetColumnSpan(fe));
                }
                var tip = ToolTipService.GetToolTip(fe) as string;
                if (tip != null) line.Append(" ToolTip=\"").Append(tip).Append('"');
            }
            if (element.Visibility == Visibility.Collapsed) line.Append(" Collapsed");
            var control = element as Control;
            if (control != null && !control.IsEnabled) line.Append(" disabled");
            if (element is ToggleButton)
            {
                var isChecked = ((ToggleButton)element).IsChecked;
                line.Append(" IsChecked=").Append(isChecked.HasValue ? isChecked.Value.ToString() : "null");
            }
            if (element is ContextMenu) line.Append(((ContextMenu)element).IsOpen ? " open" : " closed");
            if (control != null)
                foreach (var state in CurrentStates(control))
                    line.Append(" [").Append(state).Append(']');
            return line.ToString();
        }

        static string Number(double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
