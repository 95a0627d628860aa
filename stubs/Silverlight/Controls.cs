// Stand-in of Silverlight 4's core controls (System.Windows.Controls and .Primitives): templated
// Control, content, panels, text, buttons, check boxes, items controls and scroll viewers. The
// stand-in's own controls are lookless: their children are their content.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }
    public enum ScrollBarVisibility { Disabled, Auto, Hidden, Visible }
    public enum TextWrapping { NoWrap, Wrap }
    public enum GridUnitType { Auto, Pixel, Star }

    public class Control : FrameworkElement
    {
        public static readonly DependencyProperty TemplateProperty = DependencyProperty.Register("Template", typeof(ControlTemplate), typeof(Control), null);
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(Control), new PropertyMetadata(true));
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(Control), null);

        public ControlTemplate Template { get { return (ControlTemplate)GetValue(TemplateProperty); } set { SetValue(TemplateProperty, value); } }
        public bool IsEnabled { get { return (bool)GetValue(IsEnabledProperty); } set { SetValue(IsEnabledProperty, value); } }
        public Thickness Padding { get { return (Thickness)GetValue(PaddingProperty); } set { SetValue(PaddingProperty, value); } }

        /// <summary>The type whose Style in Themes/generic.xaml of its assembly gives the template.</summary>
        protected object DefaultStyleKey { get; set; }

        internal FrameworkElement TemplateRoot;
        internal bool TemplateApplied;
        Dictionary<string, object> _templateNames;

        protected DependencyObject GetTemplateChild(string childName)
        {
            object child;
            return _templateNames != null && _templateNames.TryGetValue(childName, out child) ? child as DependencyObject : null;
        }

        /// <summary>
        /// Applies the default style, builds the template and calls OnApplyTemplate; the layout
        /// pass calls it once for each control.
        /// </summary>
        public bool ApplyTemplate()
        {
            if (TemplateApplied)
                return false;
            TemplateApplied = true;
            var key = DefaultStyleKey as Type;
            object style;
            if (key != null && ResourceDictionary.GenericTheme(key.Assembly).TryGetValue(key, out style))
                ApplyStyle((Style)style);
            if (Template == null)
                return false;
            TemplateRoot = Template.Build(this, out _templateNames);
            AttachChild(TemplateRoot);
            OnApplyTemplate();
            return true;
        }

        void ApplyStyle(Style style)
        {
            foreach (var setter in style.Setters)
            {
                var dp = DependencyProperty.Find(GetType(), setter.Property);
                if (dp == null)
                    throw new InvalidOperationException("Style setter: no property " + setter.Property + " on " + GetType().Name);
                if (!HasLocalValue(dp))
                    SetValue(dp, setter.Value is string ? XamlConverter.ConvertString((string)setter.Value, dp.PropertyType, null) : setter.Value);
            }
        }

        internal override IEnumerable<UIElement> ChildElements
        {
            get { return TemplateRoot != null ? new UIElement[] { TemplateRoot } : LooklessChildren; }
        }

        /// <summary>Children of a stand-in control that has no template.</summary>
        internal virtual IEnumerable<UIElement> LooklessChildren { get { return Enumerable.Empty<UIElement>(); } }

        protected virtual void OnMouseLeftButtonDown(MouseButtonEventArgs e) { }
        protected virtual void OnMouseRightButtonDown(MouseButtonEventArgs e) { }
        protected virtual void OnMouseWheel(MouseWheelEventArgs e) { }
        protected virtual void OnMouseEnter(MouseEventArgs e) { }
        protected virtual void OnMouseMove(MouseEventArgs e) { }
        protected virtual void OnMouseLeave(MouseEventArgs e) { }

        internal void OnMouseLeftButtonDownInternal(MouseButtonEventArgs e) { OnMouseLeftButtonDown(e); }
        internal void OnMouseRightButtonDownInternal(MouseButtonEventArgs e) { OnMouseRightButtonDown(e); }
        internal void OnMouseWheelInternal(MouseWheelEventArgs e) { OnMouseWheel(e); }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentControl), null);
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentControl), null);

        public object Content { get { return GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }
        public DataTemplate ContentTemplate { get { return (DataTemplate)GetValue(ContentTemplateProperty); } set { SetValue(ContentTemplateProperty, value); } }

        UIElement _contentElement;

        internal override void OnPropertyValueChanged(DependencyProperty dp, object oldValue, object newValue)
        {
            base.OnPropertyValueChanged(dp, oldValue, newValue);
            if (dp == ContentProperty || dp == ContentTemplateProperty)
            {
                DetachChild(_contentElement);
                _contentElement = Content as UIElement;
                // In this stub, content that is not an element and has no ContentTemplate shows
                // nothing, while Silverlight shows the content's ToString text.
                if (_contentElement == null && Content != null && ContentTemplate != null)
                {
                    var generated = (FrameworkElement)ContentTemplate.LoadContent();
                    generated.DataContext = Content;
                    _contentElement = generated;
                }
                AttachChild(_contentElement);
            }
        }

        internal override IEnumerable<UIElement> LooklessChildren
        {
            get { return ElementsOf(_contentElement); }
        }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(UIElement), typeof(UserControl), null);

        public UIElement Content { get { return (UIElement)GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }

        internal override void OnPropertyValueChanged(DependencyProperty dp, object oldValue, object newValue)
        {
            base.OnPropertyValueChanged(dp, oldValue, newValue);
            if (dp == ContentProperty)
                ReplaceChild(oldValue, newValue);
        }

        internal override IEnumerable<UIElement> LooklessChildren
        {
            get { return ElementsOf(Content); }
        }
    }

    public class UIElementCollection : Collection<UIElement>
    {
        readonly UIElement _owner;

        internal UIElementCollection(UIElement owner) { _owner = owner; }

        protected override void InsertItem(int index, UIElement item)
        {
            _owner.AttachChild(item);
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            _owner.DetachChild(item);
        }

        protected override void SetItem(int index, UIElement item)
        {
            _owner.DetachChild(this[index]);
            _owner.AttachChild(item);
            base.SetItem(index, item);
        }

        protected override void ClearItems()
        {
            var items = this.ToList();
            base.ClearItems();
            foreach (var item in items)
                _owner.DetachChild(item);
        }
    }

    [ContentProperty("Children")]
    public abstract class Panel : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Panel), null);

        protected Panel() { Children = new UIElementCollection(this); }

        public UIElementCollection Children { get; private set; }
        public Brush Background { get { return (Brush)GetValue(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }

        internal override IEnumerable<UIElement> ChildElements { get { return Children; } }
    }

    public class StackPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(StackPanel), null);

        public Orientation Orientation { get { return (Orientation)GetValue(OrientationProperty); } set { SetValue(OrientationProperty, value); } }
    }

    public struct GridLength
    {
        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel) { }
        public GridLength(double value, GridUnitType type) : this() { Value = value; GridUnitType = type; }
        public static GridLength Auto { get { return new GridLength(1, GridUnitType.Auto); } }
        public double Value { get; private set; }
        public GridUnitType GridUnitType { get; private set; }
        public bool IsAuto { get { return GridUnitType == GridUnitType.Auto; } }
        public bool IsStar { get { return GridUnitType == GridUnitType.Star; } }
        public bool IsAbsolute { get { return GridUnitType == GridUnitType.Pixel; } }
        public override string ToString() { return IsAuto ? "Auto" : IsStar ? Value + "*" : Value.ToString(); }
    }

    public class RowDefinition : DependencyObject
    {
        public RowDefinition() { Height = new GridLength(1, GridUnitType.Star); }
        /// <summary>
        /// Height is a plain property in this stub, so it cannot be bound or styled. In
        /// Silverlight, RowDefinition.Height and ColumnDefinition.Width are dependency properties.
        /// </summary>
        public GridLength Height { get; set; }
    }

    public class ColumnDefinition : DependencyObject
    {
        public ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star); }
        public GridLength Width { get; set; }
    }

    public class RowDefinitionCollection : Collection<RowDefinition> { }
    public class ColumnDefinitionCollection : Collection<ColumnDefinition> { }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty RowSpanProperty = DependencyProperty.RegisterAttached("RowSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));
        public static readonly DependencyProperty ColumnSpanProperty = DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));

        public Grid()
        {
            RowDefinitions = new RowDefinitionCollection();
            ColumnDefinitions = new ColumnDefinitionCollection();
        }

        public RowDefinitionCollection RowDefinitions { get; private set; }
        public ColumnDefinitionCollection ColumnDefinitions { get; private set; }

        public static int GetRow(FrameworkElement element) { return (int)element.GetValue(RowProperty); }
        public static void SetRow(FrameworkElement element, int value) { element.SetValue(RowProperty, value); }
        public static int GetColumn(FrameworkElement element) { return (int)element.GetValue(ColumnProperty); }
        public static void SetColumn(FrameworkElement element, int value) { element.SetValue(ColumnProperty, value); }
        public static int GetRowSpan(FrameworkElement element) { return (int)element.GetValue(RowSpanProperty); }
        public static void SetRowSpan(FrameworkElement element, int value) { element.SetValue(RowSpanProperty, value); }
        public static int GetColumnSpan(FrameworkElement element) { return (int)element.GetValue(ColumnSpanProperty); }
        public static void SetColumnSpan(FrameworkElement element, int value) { element.SetValue(ColumnSpanProperty, value); }
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(UIElement), typeof(Border), null);
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Border), null);
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(Border), null);
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(Border), null);
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(Border), null);
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(Border), null);

        public UIElement Child { get { return (UIElement)GetValue(ChildProperty); } set { SetValue(ChildProperty, value); } }
        public Brush Background { get { return (Brush)GetValue(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }
        public Brush BorderBrush { get { return (Brush)GetValue(BorderBrushProperty); } set { SetValue(BorderBrushProperty, value); } }
        public Thickness BorderThickness { get { return (Thickness)GetValue(BorderThicknessProperty); } set { SetValue(BorderThicknessProperty, value); } }
        public CornerRadius CornerRadius { get { return (CornerRadius)GetValue(CornerRadiusProperty); } set { SetValue(CornerRadiusProperty, value); } }
        public Thickness Padding { get { return (Thickness)GetValue(PaddingProperty); } set { SetValue(PaddingProperty, value); } }

        internal override void OnPropertyValueChanged(DependencyProperty dp, object oldValue, object newValue)
        {
            base.OnPropertyValueChanged(dp, oldValue, newValue);
            if (dp == ChildProperty)
                ReplaceChild(oldValue, newValue);
        }

        internal override IEnumerable<UIElement> ChildElements
        {
            get { return ElementsOf(Child); }
        }
    }

    [ContentProperty("Text")]
    public class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBlock), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(TextBlock), new PropertyMetadata(11.0));
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(TextBlock), null);
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(TextBlock), null);

        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public double FontSize { get { return (double)GetValue(FontSizeProperty); } set { SetValue(FontSizeProperty, value); } }
        public FontWeight FontWeight { get { return (FontWeight)GetValue(FontWeightProperty); } set { SetValue(FontWeightProperty, value); } }
        public TextWrapping TextWrapping { get { return (TextWrapping)GetValue(TextWrappingProperty); } set { SetValue(TextWrappingProperty, value); } }
    }

    public class TextBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBox), new PropertyMetadata(string.Empty));

        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
    }

    public class Button : ButtonBase
    {
    }

    public class CheckBox : ToggleButton
    {
    }

    public class ListBoxItem : ContentControl
    {
    }

    public class ItemCollection : ObservableCollection<object>
    {
    }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ItemsControl), null);
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(ItemsControl), null);

        readonly List<UIElement> _containers = new List<UIElement>();

        public ItemsControl()
        {
            Items = new ItemCollection();
            // A change to Items while ItemsSource is set is ignored here, while Silverlight throws
            // InvalidOperationException.
            Items.CollectionChanged += (s, e) => { if (ItemsSource == null) Regenerate(); };
        }

        public ItemCollection Items { get; private set; }
        public IEnumerable ItemsSource { get { return (IEnumerable)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
        public DataTemplate ItemTemplate { get { return (DataTemplate)GetValue(ItemTemplateProperty); } set { SetValue(ItemTemplateProperty, value); } }

        internal override void OnPropertyValueChanged(DependencyProperty dp, object oldValue, object newValue)
        {
            base.OnPropertyValueChanged(dp, oldValue, newValue);
            if (dp == ItemsSourceProperty)
            {
                if (oldValue is INotifyCollectionChanged)
                    ((INotifyCollectionChanged)oldValue).CollectionChanged -= OnItemsSourceCollectionChanged;
                if (newValue is INotifyCollectionChanged)
                    ((INotifyCollectionChanged)newValue).CollectionChanged += OnItemsSourceCollectionChanged;
            }
            if (dp == ItemsSourceProperty || dp == ItemTemplateProperty)
                Regenerate();
        }

        void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Regenerate();
        }

        /// <summary>One container a shown item, made anew after each change of the items.</summary>
        void Regenerate()
        {
            // Every change rebuilds all containers here, so an item's container is replaced even
            // when that item did not change. Silverlight's ItemsControl adds and removes only the
            // containers of the changed items.
            foreach (var c in _containers)
                DetachChild(c);
            _containers.Clear();
            foreach (var item in ItemsSource ?? Items)
            {
                var container = ContainerFor(item);
                AttachChild(container);
                _containers.Add(container);
            }
        }

        /// <summary>The items of the stand-in's menus are elements themselves.</summary>
        internal virtual UIElement ContainerFor(object item)
        {
            // An item that is not a UIElement throws InvalidCastException in this stub, while
            // Silverlight's ItemsControl wraps such an item in a ContentPresenter.
            return (UIElement)item;
        }

        internal override IEnumerable<UIElement> LooklessChildren { get { return _containers; } }
    }

    public class ListBox : ItemsControl
    {
        internal override UIElement ContainerFor(object item)
        {
            if (item is UIElement)
                return (UIElement)item;
            var container = new ListBoxItem { DataContext = item, ContentTemplate = ItemTemplate };
            container.Content = item;
            return container;
        }
    }

    [ContentProperty("Content")]
    public class ScrollViewer : ContentControl
    {
        public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(ScrollViewer), null);
        public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.Register("VerticalOffset", typeof(double), typeof(ScrollViewer), null);
        public static readonly DependencyProperty ViewportWidthProperty = DependencyProperty.Register("ViewportWidth", typeof(double), typeof(ScrollViewer), null);
        public static readonly DependencyProperty ViewportHeightProperty = DependencyProperty.Register("ViewportHeight", typeof(double), typeof(ScrollViewer), null);
        public static readonly DependencyProperty ExtentWidthProperty = DependencyProperty.Register("ExtentWidth", typeof(double), typeof(ScrollViewer), null);
        public static readonly DependencyProperty ExtentHeightProperty = DependencyProperty.Register("ExtentHeight", typeof(double), typeof(ScrollViewer), null);
        public static readonly DependencyProperty ComputedHorizontalScrollBarVisibilityProperty = DependencyProperty.Register("ComputedHorizontalScrollBarVisibility", typeof(Visibility), typeof(ScrollViewer), new PropertyMetadata(Visibility.Collapsed));
        public static readonly DependencyProperty ComputedVerticalScrollBarVisibilityProperty = DependencyProperty.Register("ComputedVerticalScrollBarVisibility", typeof(Visibility), typeof(ScrollViewer), new PropertyMetadata(Visibility.Collapsed));
        public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty = DependencyProperty.Register("HorizontalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), new PropertyMetadata(ScrollBarVisibility.Disabled));
        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty = DependencyProperty.Register("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), new PropertyMetadata(ScrollBarVisibility.Visible));

        public double HorizontalOffset { get { return (double)GetValue(HorizontalOffsetProperty); } }
        public double VerticalOffset { get { return (double)GetValue(VerticalOffsetProperty); } }
        public double ViewportWidth { get { return (double)GetValue(ViewportWidthProperty); } }
        public double ViewportHeight { get { return (double)GetValue(ViewportHeightProperty); } }
        public double ExtentWidth { get { return (double)GetValue(ExtentWidthProperty); } }
        public double ExtentHeight { get { return (double)GetValue(ExtentHeightProperty); } }
        public Visibility ComputedHorizontalScrollBarVisibility { get { return (Visibility)GetValue(ComputedHorizontalScrollBarVisibilityProperty); } }
        public Visibility ComputedVerticalScrollBarVisibility { get { return (Visibility)GetValue(ComputedVerticalScrollBarVisibilityProperty); } }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get { return (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); } set { SetValue(HorizontalScrollBarVisibilityProperty, value); } }
        public ScrollBarVisibility VerticalScrollBarVisibility { get { return (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); } set { SetValue(VerticalScrollBarVisibilityProperty, value); } }

        /// <summary>Offsets stay within 0 .. extent - viewport.</summary>
        public void ScrollToHorizontalOffset(double offset)
        {
            SetValue(HorizontalOffsetProperty, Math.Max(0, Math.Min(offset, ExtentWidth - ViewportWidth)));
        }

        public void ScrollToVerticalOffset(double offset)
        {
            SetValue(VerticalOffsetProperty, Math.Max(0, Math.Min(offset, ExtentHeight - ViewportHeight)));
        }
    }

    public class Image : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(ImageSource), typeof(Image), null);

        public ImageSource Source { get { return (ImageSource)GetValue(SourceProperty); } set { SetValue(SourceProperty, value); } }
    }

    public static class ToolTipService
    {
        public static readonly DependencyProperty ToolTipProperty = DependencyProperty.RegisterAttached("ToolTip", typeof(object), typeof(ToolTipService), null);

        public static object GetToolTip(DependencyObject element) { return element.GetValue(ToolTipProperty); }
        public static void SetToolTip(DependencyObject element, object value) { element.SetValue(ToolTipProperty, value); }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        /// <summary>A button takes the mouse down for itself, as Silverlight's buttons do.</summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            e.Handled = true;
        }

        protected virtual void OnClick()
        {
            if (Click != null)
                Click(this, new RoutedEventArgs());
        }

        internal void PerformClick() { OnClick(); }
    }

    public class ToggleButton : ButtonBase
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleButton), new PropertyMetadata(false, OnIsCheckedChanged));

        public bool? IsChecked { get { return (bool?)GetValue(IsCheckedProperty); } set { SetValue(IsCheckedProperty, value); } }

        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;
        public event RoutedEventHandler Indeterminate;

        static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (ToggleButton)d;
            var handler = e.NewValue == null ? button.Indeterminate : (bool)e.NewValue ? button.Checked : button.Unchecked;
            if (handler != null)
                handler(button, new RoutedEventArgs());
        }

        /// <summary>Checked goes to unchecked, unchecked to checked, indeterminate to unchecked.</summary>
        protected override void OnClick()
        {
            // This stub has no IsThreeState, so checked always goes to unchecked. A three-state
            // Silverlight toggle goes from checked to indeterminate instead.
            IsChecked = IsChecked == false;
            base.OnClick();
        }
    }
}

