// Stand-in of Silverlight 4's dependency property system (System.Windows), for running the parts
// on .NET without Silverlight: local values, defaults, change callbacks and change listeners.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) { DefaultValue = defaultValue; HasDefault = true; }
        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback) { PropertyChangedCallback = propertyChangedCallback; }
        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback) : this(defaultValue) { PropertyChangedCallback = propertyChangedCallback; }
        public object DefaultValue { get; private set; }
        internal bool HasDefault { get; private set; }
        public PropertyChangedCallback PropertyChangedCallback { get; private set; }
    }

    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        internal DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
        {
            Property = property; OldValue = oldValue; NewValue = newValue;
        }
        public DependencyProperty Property { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    /// <summary>
    /// A registered property. Every Register call makes a new property, even under a name that is
    /// already registered for the same owner, as Silverlight allowed.
    /// </summary>
    public class DependencyProperty
    {
        DependencyProperty(string name, Type propertyType, PropertyMetadata metadata)
        {
            Name = name; PropertyType = propertyType; Metadata = metadata;
        }

        internal string Name { get; private set; }
        internal Type PropertyType { get; private set; }
        internal PropertyMetadata Metadata { get; private set; }

        internal object DefaultValue
        {
            get
            {
                if (Metadata != null && Metadata.HasDefault)
                    return Metadata.DefaultValue;
                return PropertyType.IsValueType && Nullable.GetUnderlyingType(PropertyType) == null ? Activator.CreateInstance(PropertyType) : null;
            }
        }

        /// <summary>
        /// ownerType is ignored and no argument is checked, so a null name, property type or owner
        /// type is accepted here, whereas Silverlight throws ArgumentNullException for each of
        /// them.
        /// </summary>
        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty(name, propertyType, typeMetadata);
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return new DependencyProperty(name, propertyType, defaultMetadata);
        }

        /// <summary>Finds the property that a type declares as the static field NameProperty.</summary>
        internal static DependencyProperty Find(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                var field = t.GetField(name + "Property", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (field != null && field.FieldType == typeof(DependencyProperty))
                    return (DependencyProperty)field.GetValue(null);
            }
            return null;
        }
    }

    public abstract class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();
        internal readonly Dictionary<DependencyProperty, BindingExpression> Bindings = new Dictionary<DependencyProperty, BindingExpression>();
        /// <summary>Raised after any property of this object changed (bindings listen to it).</summary>
        internal event Action<DependencyObject, DependencyProperty> PropertyValueChanged;

        public object GetValue(DependencyProperty dp)
        {
            object value;
            if (_values.TryGetValue(dp, out value))
                return value;
            return GetInheritedOrDefault(dp);
        }

        internal virtual object GetInheritedOrDefault(DependencyProperty dp)
        {
            return dp.DefaultValue;
        }

        internal bool HasLocalValue(DependencyProperty dp) { return _values.ContainsKey(dp); }

        /// <summary>
        /// No thread check is made here, unlike Silverlight, which throws
        /// UnauthorizedAccessException when SetValue is called from a thread other than the
        /// dispatcher's.
        /// </summary>
        public void SetValue(DependencyProperty dp, object value)
        {
            // A value of another type is converted through XamlConverter in this stub, whereas
            // Silverlight's SetValue throws ArgumentException for a value that does not fit the
            // property type.
            if (value != null && !dp.PropertyType.IsInstanceOfType(value))
                value = Markup.XamlConverter.ChangeType(value, dp.PropertyType);
            object oldValue = GetValue(dp);
            _values[dp] = value;
            if (!Equals(oldValue, value))
                Changed(dp, oldValue, value);
        }

        internal void Changed(DependencyProperty dp, object oldValue, object newValue)
        {
            if (dp.Metadata != null && dp.Metadata.PropertyChangedCallback != null)
                dp.Metadata.PropertyChangedCallback(this, new DependencyPropertyChangedEventArgs(dp, oldValue, newValue));
            OnPropertyValueChanged(dp, oldValue, newValue);
            if (PropertyValueChanged != null)
                PropertyValueChanged(this, dp);
        }

        /// <summary>Lets the stand-in's own classes react to a property change.</summary>
        internal virtual void OnPropertyValueChanged(DependencyProperty dp, object oldValue, object newValue)
        {
        }
    }
}

namespace System.Windows.Threading
{
    /// <summary>Stand-in of the UI thread's dispatcher: BeginInvoke queues work that the host runs after the current input.</summary>
    public class Dispatcher
    {
        readonly Queue<Action> _queue = new Queue<Action>();

        /// <summary>
        /// Returns nothing in this stub, unlike Silverlight's BeginInvoke, which returns a
        /// DispatcherOperation for the queued work.
        /// </summary>
        public void BeginInvoke(Action a)
        {
            _queue.Enqueue(a);
        }

        /// <summary>Runs the queued work, including work queued while it runs.</summary>
        internal void RunQueued()
        {
            while (_queue.Count > 0)
                _queue.Dequeue()();
        }
    }
}
