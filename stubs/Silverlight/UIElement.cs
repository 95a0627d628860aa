// Stand-in of Silverlight 4's element base classes (System.Windows): the element tree, inherited
// DataContext, bindings, sizes and routed mouse events. No rendering.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }

    public struct Thickness
    {
        public Thickness(double uniformLength) : this(uniformLength, uniformLength, uniformLength, uniformLength) { }
        public Thickness(double left, double top, double right, double bottom) : this() { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public override string ToString() { return Left + "," + Top + "," + Right + "," + Bottom; }
    }

    public struct CornerRadius
    {
        public CornerRadius(double uniformRadius) : this() { TopLeft = TopRight = BottomRight = BottomLeft = uniformRadius; }
        public double TopLeft { get; set; }
        public double TopRight { get; set; }
        public double BottomRight { get; set; }
        public double BottomLeft { get; set; }
    }

    public struct Size
    {
        /// <summary>
        /// Negative sizes are accepted here, unlike Silverlight's Size, which throws
        /// ArgumentException for them.
        /// </summary>
        public Size(double width, double height) : this() { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public class RoutedEvent
    {
        internal RoutedEvent() { }
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    /// <summary>
    /// Empty in this stub, whereas Silverlight's SizeChangedEventArgs carry PreviousSize and
    /// NewSize.
    /// </summary>
    public class SizeChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public abstract class UIElement : DependencyObject
    {
        public static readonly RoutedEvent MouseLeftButtonDownEvent = new RoutedEvent();
        public static readonly RoutedEvent MouseLeftButtonUpEvent = new RoutedEvent();
        public static readonly RoutedEvent MouseRightButtonDownEvent = new RoutedEvent();
        public static readonly RoutedEvent MouseWheelEvent = new RoutedEvent();

        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), null);

        readonly List<KeyValuePair<RoutedEvent, KeyValuePair<Delegate, bool>>> _handlers = new List<KeyValuePair<RoutedEvent, KeyValuePair<Delegate, bool>>>();

        public Visibility Visibility { get { return (Visibility)GetValue(VisibilityProperty); } set { SetValue(VisibilityProperty, value); } }

        public event MouseButtonEventHandler MouseLeftButtonDown { add { AddHandler(MouseLeftButtonDownEvent, value, false); } remove { RemoveHandler(MouseLeftButtonDownEvent, value); } }
        public event MouseButtonEventHandler MouseLeftButtonUp { add { AddHandler(MouseLeftButtonUpEvent, value, false); } remove { RemoveHandler(MouseLeftButtonUpEvent, value); } }
        public event MouseButtonEventHandler MouseRightButtonDown { add { AddHandler(MouseRightButtonDownEvent, value, false); } remove { RemoveHandler(MouseRightButtonDownEvent, value); } }

        public void AddHandler(RoutedEvent routedEvent, Delegate handler, bool handledEventsToo)
        {
            _handlers.Add(new KeyValuePair<RoutedEvent, KeyValuePair<Delegate, bool>>(routedEvent, new KeyValuePair<Delegate, bool>(handler, handledEventsToo)));
        }

        public void RemoveHandler(RoutedEvent routedEvent, Delegate handler)
        {
            int i = _handlers.FindIndex(h => h.Key == routedEvent && Equals(h.Value.Key, handler));
            if (i >= 0)
                _handlers.RemoveAt(i);
        }

        /// <summary>
        /// One step of a bubbling mouse event: the control's OnXxx override runs always, handlers
        /// added with += only while the event is unhandled, handlers added with handledEventsToo always.
        /// </summary>
        internal void RaiseRouted(RoutedEvent routedEvent, RoutedEventArgs e)
        {
            var control = this as Control;
            if (control != null)
            {
                if (routedEvent == MouseLeftButtonDownEvent) control.OnMouseLeftButtonDownInternal((MouseButtonEventArgs)e);
                else if (routedEvent == MouseRightButtonDownEvent) control.OnMouseRightButtonDownInternal((MouseButtonEventArgs)e);
                else if (routedEvent == MouseWheelEvent) control.OnMouseWheelInternal((MouseWheelEventArgs)e);
            }
            foreach (var h in _handlers.Where(h => h.Key == routedEvent).ToList())
                if (!((MouseButtonEventArgs)e).Handled || h.Value.Value)
                    ((MouseButtonEventHandler)h.Value.Key)(this, (MouseButtonEventArgs)e);
        }

        #region Tree

        internal UIElement ParentElement;

        /// <summary>The children the stand-in walks for layout, input and the dump.</summary>
        internal virtual IEnumerable<UIElement> ChildElements { get { return Enumerable.Empty<UIElement>(); } }

        internal void AttachChild(UIElement child)
        {
            if (child == null)
                return;
            if (child.ParentElement != null && child.ParentElement != this)
                throw new InvalidOperationException("Element is already the child of another element.");
            child.ParentElement = this;
            child.OnAncestorChanged();
        }

        /// <summary>A child-valued property changed: its old element leaves the tree, the new one joins it.</summary>
        internal void ReplaceChild(object oldValue, object newValue)
        {
            DetachChild(oldValue as UIElement);
            AttachChild(newValue as UIElement);
        }

        /// <summary>The value as a child list: one element, or none when it is not an element.</summary>
        internal static IEnumerable<UIElement> ElementsOf(object value)
        {
            return value is UIElement ? new[] { (UIElement)value } : Enumerable.Empty<UIElement>();
        }

        internal void DetachChild(UIElement child)
        {
            if (child != null && child.ParentElement == this)
            {
                child.ParentElement = null;
                child.OnAncestorChanged();
            }
        }

        /// <summary>The inherited DataContext may differ now: bindings below re-resolve.</summary>
        internal virtual void OnAncestorChanged()
        {
            foreach (var b in Bindings.Values.ToList())
                b.Refresh();
            foreach (var c in ChildElements.ToList())
                c.OnAncestorChanged();
        }

        #endregion

        public void UpdateLayout()
        {
            LayoutManager.UpdateLayout(this);
        }
    }

    public class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty DataContextProperty = DependencyProperty.Register("DataContext", typeof(object), typeof(FrameworkElement), null);
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty MinWidthProperty = DependencyProperty.Register("MinWidth", typeof(double), typeof(FrameworkElement), null);
        public static readonly DependencyProperty MarginProperty = DependencyProperty.Register("Margin", typeof(Thickness), typeof(FrameworkElement), null);
        public static readonly DependencyProperty HorizontalAlignmentProperty = DependencyProperty.Register("HorizontalAlignment", typeof(HorizontalAlignment), typeof(FrameworkElement), new PropertyMetadata(HorizontalAlignment.Stretch));
        public static readonly DependencyProperty VerticalAlignmentProperty = DependencyProperty.Register("VerticalAlignment", typeof(VerticalAlignment), typeof(FrameworkElement), new PropertyMetadata(VerticalAlignment.Stretch));
        public static readonly DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(FrameworkElement), new PropertyMetadata(string.Empty));

        internal Dictionary<string, object> NameScope;
        /// <summary>The control whose template created this element, for TemplateBinding.</summary>
        internal FrameworkElement TemplatedParent;

        public object DataContext { get { return GetValue(DataContextProperty); } set { SetValue(DataContextProperty, value); } }
        public double Width { get { return (double)GetValue(WidthProperty); } set { SetValue(WidthProperty, value); } }
        public double Height { get { return (double)GetValue(HeightProperty); } set { SetValue(HeightProperty, value); } }
        public double MinWidth { get { return (double)GetValue(MinWidthProperty); } set { SetValue(MinWidthProperty, value); } }
        public Thickness Margin { get { return (Thickness)GetValue(MarginProperty); } set { SetValue(MarginProperty, value); } }
        public HorizontalAlignment HorizontalAlignment { get { return (HorizontalAlignment)GetValue(HorizontalAlignmentProperty); } set { SetValue(HorizontalAlignmentProperty, value); } }
        public VerticalAlignment VerticalAlignment { get { return (VerticalAlignment)GetValue(VerticalAlignmentProperty); } set { SetValue(VerticalAlignmentProperty, value); } }
        public string Name { get { return (string)GetValue(NameProperty); } set { SetValue(NameProperty, value); } }
        public DependencyObject Parent { get { return ParentElement; } }

        public double ActualWidth { get; internal set; }
        public double ActualHeight { get; internal set; }

        public event SizeChangedEventHandler SizeChanged;

        internal void RaiseSizeChanged()
        {
            if (SizeChanged != null)
                SizeChanged(this, new SizeChangedEventArgs());
        }

        internal override object GetInheritedOrDefault(DependencyProperty dp)
        {
            if (dp == DataContextProperty)
            {
                for (UIElement p = ParentElement; p != null; p = p.ParentElement)
                {
                    var fe = p as FrameworkElement;
                    if (fe != null && fe.HasLocalValue(DataContextProperty))
                        return fe.GetValue(DataContextProperty);
                }
                return null;
            }
            return base.GetInheritedOrDefault(dp);
        }

        internal override void OnPropertyValueChanged(DependencyProperty dp, object oldValue, object newValue)
        {
            if (dp == DataContextProperty)
            {
                foreach (var b in Bindings.Values.ToList())
                    if (b.Target != this || b.Property != DataContextProperty)
                        b.Refresh();
                foreach (var c in ChildElements.ToList())
                    c.OnAncestorChanged();
            }
        }

        public BindingExpressionBase SetBinding(DependencyProperty dp, Binding binding)
        {
            BindingExpression old;
            if (Bindings.TryGetValue(dp, out old))
                old.Detach();
            var expression = new BindingExpression(this, dp, binding);
            Bindings[dp] = expression;
            expression.Refresh();
            return expression;
        }

        /// <summary>
        /// Walks up through every enclosing name scope and returns the first match, so a name
        /// missing from a template can still be found in the page's scope; Silverlight keeps
        /// template and page name scopes apart.
        /// </summary>
        public object FindName(string name)
        {
            for (UIElement e = this; e != null; e = e.ParentElement)
            {
                var fe = e as FrameworkElement;
                object found;
                if (fe != null && fe.NameScope != null && fe.NameScope.TryGetValue(name, out found))
                    return found;
            }
            return null;
        }

        public virtual void OnApplyTemplate()
        {
        }
    }
}
