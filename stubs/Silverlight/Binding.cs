// Stand-in of Silverlight 4's data binding (System.Windows.Data): a path on an explicit Source or
// the inherited DataContext, OneWay/TwoWay, converters, updates from INotifyPropertyChanged and
// from dependency property changes.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows;

namespace System.Windows.Data
{
    /// <summary>
    /// This stub's BindingMode has no OneTime member, which Silverlight's BindingMode has.
    /// </summary>
    public enum BindingMode { OneWay, TwoWay }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public class Binding
    {
        public Binding() { }
        public Binding(string path) { Path = new PropertyPath(path); }
        public PropertyPath Path { get; set; }
        public object Source { get; set; }
        public BindingMode Mode { get; set; }
        public IValueConverter Converter { get; set; }
        /// <summary>Set by the XAML reader for {TemplateBinding}: the source is the templated parent.</summary>
        internal bool IsTemplateBinding { get; set; }
    }

    public class BindingExpressionBase
    {
    }

    /// <summary>
    /// Joins one target property to one source path. The source is re-resolved when the inherited
    /// DataContext changes; a TwoWay binding writes target changes back to the source.
    /// </summary>
    public class BindingExpression : BindingExpressionBase
    {
        readonly Binding _binding;
        object _source;
        object _leaf;
        string _leafName;
        bool _updatingTarget, _updatingSource;
        INotifyPropertyChanged[] _notifiers = new INotifyPropertyChanged[0];
        DependencyObject[] _dependencyObjects = new DependencyObject[0];

        internal BindingExpression(FrameworkElement target, DependencyProperty property, Binding binding)
        {
            Target = target; Property = property; _binding = binding;
            // A TwoWay binding here writes back to the source on every change of the target
            // property, while Silverlight's TextBox.Text by default writes back only when the box
            // loses focus.
            if (binding.Mode == BindingMode.TwoWay)
                target.PropertyValueChanged += OnTargetChanged;
        }

        internal FrameworkElement Target { get; private set; }
        internal DependencyProperty Property { get; private set; }

        internal void Detach()
        {
            Target.PropertyValueChanged -= OnTargetChanged;
            Unhook();
        }

        void Unhook()
        {
            foreach (var n in _notifiers) n.PropertyChanged -= OnSourcePropertyChanged;
            foreach (var d in _dependencyObjects) d.PropertyValueChanged -= OnSourceDependencyPropertyChanged;
            _notifiers = new INotifyPropertyChanged[0];
            _dependencyObjects = new DependencyObject[0];
        }

        object ResolveSource()
        {
            if (_binding.Source != null)
                return _binding.Source;
            if (_binding.IsTemplateBinding)
                return Target.TemplatedParent;
            return Property == FrameworkElement.DataContextProperty ? (Target.ParentElement as FrameworkElement)?.DataContext : Target.DataContext;
        }

        /// <summary>Resolves the source and the path again and pushes the value to the target.</summary>
        internal void Refresh()
        {
            Unhook();
            _source = ResolveSource();
            _leaf = null;
            _leafName = null;
            string path = _binding.Path == null ? "" : _binding.Path.Path;
            object current = _source;
            var notifiers = new System.Collections.Generic.List<INotifyPropertyChanged>();
            var dependencyObjects = new System.Collections.Generic.List<DependencyObject>();
            // Paths are split only on dots here. Indexers and parenthesized attached-property
            // steps, which Silverlight's property paths accept, are looked up as plain property
            // names.
            string[] steps = path.Length == 0 || path == "." ? new string[0] : path.Split('.');
            bool resolved = current != null;
            for (int i = 0; i < steps.Length && resolved; i++)
            {
                if (current is DependencyObject)
                    dependencyObjects.Add((DependencyObject)current);
                if (current is INotifyPropertyChanged)
                    notifiers.Add((INotifyPropertyChanged)current);
                if (i == steps.Length - 1)
                {
                    _leaf = current;
                    _leafName = steps[i];
                }
                object next;
                resolved = TryRead(current, steps[i], out next);
                current = next;
            }
            _notifiers = notifiers.ToArray();
            _dependencyObjects = dependencyObjects.ToArray();
            foreach (var n in _notifiers) n.PropertyChanged += OnSourcePropertyChanged;
            foreach (var d in _dependencyObjects) d.PropertyValueChanged += OnSourceDependencyPropertyChanged;
            if (!resolved)
                return;
            if (_binding.Converter != null)
                current = _binding.Converter.Convert(current, Property.PropertyType, null, CultureInfo.CurrentCulture);
            _updatingTarget = true;
            try
            {
                if (current == null && Property.PropertyType.IsValueType && Nullable.GetUnderlyingType(Property.PropertyType) == null)
                    current = Property.DefaultValue;
                Target.SetValue(Property, current);
            }
            finally
            {
                _updatingTarget = false;
            }
        }

        static bool TryRead(object source, string name, out object value)
        {
            value = null;
            if (source == null)
                return false;
            var dependencyObject = source as DependencyObject;
            if (dependencyObject != null)
            {
                var dp = DependencyProperty.Find(source.GetType(), name);
                if (dp != null)
                {
                    value = dependencyObject.GetValue(dp);
                    return true;
                }
            }
            var property = source.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (property == null)
                return false;
            value = property.GetValue(source, null);
            return true;
        }

        void OnSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!_updatingSource && (string.IsNullOrEmpty(e.PropertyName) || Array.IndexOf((_binding.Path == null ? "" : _binding.Path.Path).Split('.'), e.PropertyName) >= 0))
                Refresh();
        }

        void OnSourceDependencyPropertyChanged(DependencyObject sender, DependencyProperty dp)
        {
            if (!_updatingSource && Array.IndexOf((_binding.Path == null ? "" : _binding.Path.Path).Split('.'), dp.Name) >= 0)
                Refresh();
        }

        void OnTargetChanged(DependencyObject sender, DependencyProperty dp)
        {
            if (dp != Property || _updatingTarget || _updatingSource)
                return;
            UpdateSource();
        }

        /// <summary>Writes the target's value back to the source, then shows the source's value again.</summary>
        public void UpdateSource()
        {
            if (_leaf == null || _leafName == null)
                return;
            object value = Target.GetValue(Property);
            var dependencyObject = _leaf as DependencyObject;
            var dp = dependencyObject == null ? null : DependencyProperty.Find(_leaf.GetType(), _leafName);
            var property = dp == null ? _leaf.GetType().GetProperty(_leafName, BindingFlags.Public | BindingFlags.Instance) : null;
            Type sourceType = dp != null ? dp.PropertyType : property != null ? property.PropertyType : typeof(object);
            if (_binding.Converter != null)
                value = _binding.Converter.ConvertBack(value, sourceType, null, CultureInfo.CurrentCulture);
            if (value == null && sourceType.IsValueType && Nullable.GetUnderlyingType(sourceType) == null)
                return;
            _updatingSource = true;
            try
            {
                if (dp != null)
                    dependencyObject.SetValue(dp, value);
                else if (property != null && property.CanWrite)
                    property.SetValue(_leaf, value is IConvertible && !sourceType.IsInstanceOfType(value) ? Markup.XamlConverter.ChangeType(value, sourceType) : value, null);
            }
            finally
            {
                _updatingSource = false;
            }
            Refresh();
        }
    }
}

namespace System.Windows
{
    public class PropertyPath
    {
        public PropertyPath(string path) { Path = path; }
        public string Path { get; private set; }
    }
}
