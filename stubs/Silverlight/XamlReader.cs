// Stand-in of Silverlight 4's XAML reader (System.Windows.Markup): builds objects of the stand-in's
// types and of clr-namespace types from XAML, with attribute values converted to the target type,
// attached properties, property elements, content properties, x:Name, styles, templates, visual
// state groups, {Binding}, {TemplateBinding} and event handlers of the component.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    public static class XamlReader
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        static readonly string[] PresentationNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Shapes",
            "System.Windows.Media", "System.Windows.Media.Imaging", "System.Windows.Data"
        };

        class Context
        {
            public Assembly Assembly;
            public Dictionary<string, object> NameScope;
            public FrameworkElement TemplatedParent;
            public object EventTarget;
        }

        /// <summary>
        /// Silverlight's XamlReader offers a public Load(string). In this stub, objects are built
        /// only through these internal methods, and they start from already parsed XElements.
        /// </summary>
        internal static object Build(XElement element, Assembly assembly, Dictionary<string, object> nameScope, FrameworkElement templatedParent)
        {
            var context = new Context { Assembly = assembly, NameScope = nameScope, TemplatedParent = templatedParent };
            var result = Create(element, context, null);
            var fe = result as FrameworkElement;
            if (fe != null && fe.NameScope == null)
                fe.NameScope = nameScope;
            return result;
        }

        /// <summary>Application.LoadComponent: the root element's content goes into the existing component.</summary>
        internal static void LoadComponent(object component, XElement root, Assembly assembly)
        {
            var context = new Context { Assembly = assembly, NameScope = new Dictionary<string, object>(), EventTarget = component };
            var fe = component as FrameworkElement;
            if (fe != null)
                fe.NameScope = context.NameScope;
            Create(root, context, component);
        }

        /// <summary>A clr-namespace type from the assembly that the namespace names, else a type of the stand-in.</summary>
        internal static Type ResolveType(XName name)
        {
            string ns = name.NamespaceName;
            if (ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                var parts = ns.Substring("clr-namespace:".Length).Split(';');
                var type = Assembly.Load(new AssemblyName(parts[1].Substring("assembly=".Length))).GetType(parts[0] + "." + name.LocalName);
                if (type != null)
                    return type;
            }
            foreach (var presentation in PresentationNamespaces)
            {
                var type = typeof(XamlReader).Assembly.GetType(presentation + "." + name.LocalName);
                if (type != null && type.IsPublic)
                    return type;
            }
            throw new XamlParseException("Unknown XAML type " + name);
        }

        static object Create(XElement element, Context context, object existing)
        {
            var type = existing != null ? existing.GetType() : ResolveType(element.Name);
            if (typeof(FrameworkTemplate).IsAssignableFrom(type))
                return CreateTemplate(element, type, context);

            object instance = existing ?? Activator.CreateInstance(type);
            var fe = instance as FrameworkElement;
            if (fe != null && context.TemplatedParent != null)
                fe.TemplatedParent = context.TemplatedParent;

            foreach (var attribute in element.Attributes())
            {
                if (attribute.IsNamespaceDeclaration || attribute.Name == X + "Class")
                    continue;
                if (attribute.Name == X + "Name")
                {
                    // In this stub, a repeated x:Name simply replaces the earlier entry.
                    // Silverlight instead reports a name that already exists in the same namescope
                    // as a parse error.
                    context.NameScope[attribute.Value] = instance;
                    if (fe != null)
                        fe.Name = attribute.Value;
                    else
                    {
                        var nameProperty = type.GetProperty("Name");
                        if (nameProperty != null && nameProperty.CanWrite)
                            nameProperty.SetValue(instance, attribute.Value, null);
                    }
                    continue;
                }
                string local = attribute.Name.LocalName;
                if (local.Contains('.'))
                {
                    var ownerType = ResolveType(attribute.Name.Namespace == XNamespace.None ? element.GetDefaultNamespace() + local.Split('.')[0] : attribute.Name.Namespace + local.Split('.')[0]);
                    var dp = DependencyProperty.Find(ownerType, local.Split('.')[1]);
                    if (dp == null)
                        throw new XamlParseException("Unknown attached property " + local);
                    ((DependencyObject)instance).SetValue(dp, ConvertString(attribute.Value, dp.PropertyType, element));
                    continue;
                }
                SetMember(instance, local, attribute.Value, element, context);
            }

            foreach (var node in element.Nodes())
            {
                var child = node as XElement;
                if (child != null && child.Name.LocalName.Contains('.'))
                {
                    SetPropertyElement(instance, child, context);
                    continue;
                }
                object value = child != null ? Create(child, context, null) : node is XText ? ((XText)node).Value.Trim() : null;
                if (value == null || (value is string && ((string)value).Length == 0))
                    continue;
                var content = type.GetCustomAttributes(typeof(ContentPropertyAttribute), true).OfType<ContentPropertyAttribute>().FirstOrDefault();
                if (instance is IDictionary)
                    AddToDictionary((IDictionary)instance, value);
                else if (content == null)
                    throw new XamlParseException(type.Name + " takes no content");
                else
                    AssignOrAdd(instance, content.Name, value, child);
            }
            return instance;
        }

        static object CreateTemplate(XElement element, Type type, Context context)
        {
            var template = (FrameworkTemplate)Activator.CreateInstance(type);
            template.Assembly = context.Assembly;
            template.Content = element.Elements().FirstOrDefault(e => !e.Name.LocalName.Contains('.'));
            var targetType = element.Attribute("TargetType");
            if (targetType != null && template is ControlTemplate)
                ((ControlTemplate)template).TargetType = (Type)ConvertString(targetType.Value, typeof(Type), element);
            return template;
        }

        /// <summary>A style goes into a resource dictionary under its TargetType.</summary>
        static void AddToDictionary(IDictionary dictionary, object value)
        {
            // In this stub, every item must be a Style and is keyed by its TargetType, and an
            // x:Key is not read. A Silverlight ResourceDictionary holds objects of any type under
            // their x:Key.
            dictionary[((Style)value).TargetType] = value;
        }

        static void SetPropertyElement(object instance, XElement propertyElement, Context context)
        {
            var parts = propertyElement.Name.LocalName.Split('.');
            var values = propertyElement.Elements().Select(e => Create(e, context, null)).ToList();
            if (values.Count == 0 && propertyElement.Value.Trim().Length > 0)
                values.Add(propertyElement.Value.Trim());

            var ownerType = ResolveType(propertyElement.Name.Namespace + parts[0]);
            if (ownerType == typeof(VisualStateManager) && parts[1] == "VisualStateGroups")
            {
                var groups = VisualStateManager.GetVisualStateGroups((FrameworkElement)instance);
                foreach (var value in values)
                    groups.Add(value);
                return;
            }
            if (!ownerType.IsInstanceOfType(instance))
            {
                var dp = DependencyProperty.Find(ownerType, parts[1]);
                if (dp == null)
                    throw new XamlParseException("Unknown attached property " + propertyElement.Name.LocalName);
                ((DependencyObject)instance).SetValue(dp, values.Single());
                return;
            }
            foreach (var value in values)
                AssignOrAdd(instance, parts[1], value, null);
        }

        /// <summary>Adds to a collection property, or sets the property.</summary>
        static void AssignOrAdd(object instance, string member, object value, XElement valueElement)
        {
            var property = instance.GetType().GetProperty(member, BindingFlags.Public | BindingFlags.Instance);
            if (property == null)
                throw new XamlParseException("Unknown member " + member + " on " + instance.GetType().Name);
            var current = property.GetValue(instance, null);
            if (current is IDictionary && !(value is IDictionary))
            {
                AddToDictionary((IDictionary)current, value);
                return;
            }
            if (current is IList && !(value is IList) && !property.PropertyType.IsInstanceOfType(value))
            {
                ((IList)current).Add(value);
                return;
            }
            if (value is string && property.PropertyType != typeof(object) && property.PropertyType != typeof(string))
                value = ConvertString((string)value, property.PropertyType, valueElement);
            var dp = instance is DependencyObject ? DependencyProperty.Find(instance.GetType(), member) : null;
            if (dp != null)
                ((DependencyObject)instance).SetValue(dp, value);
            else
                property.SetValue(instance, value, null);
        }

        static void SetMember(object instance, string member, string text, XElement element, Context context)
        {
            var type = instance.GetType();
            var eventInfo = type.GetEvent(member);
            if (eventInfo != null)
            {
                var method = context.EventTarget == null ? null : context.EventTarget.GetType().GetMethod(text, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (method == null)
                    throw new XamlParseException("No handler " + text + " for event " + member);
                eventInfo.AddEventHandler(instance, Delegate.CreateDelegate(eventInfo.EventHandlerType, context.EventTarget, method));
                return;
            }
            var dp = instance is DependencyObject ? DependencyProperty.Find(type, member) : null;
            // In this stub, a value that starts with "{}" keeps those two characters and is used
            // as plain text. XAML removes the "{}" escape and uses only the rest as the literal.
            if (text.StartsWith("{", StringComparison.Ordinal) && !text.StartsWith("{}", StringComparison.Ordinal))
            {
                string body = text.Trim('{', '}').Trim();
                string kind = body.Split(' ', ',')[0];
                if (dp == null || !(instance is FrameworkElement))
                    throw new XamlParseException("Markup extension on a member that cannot be bound: " + member);
                var binding = new Binding();
                string rest = body.Substring(kind.Length).Trim();
                if (kind == "TemplateBinding")
                {
                    binding.Path = new PropertyPath(rest);
                    binding.IsTemplateBinding = true;
                }
                else if (kind == "Binding")
                {
                    // Only Path, named or positional, and Mode are read. Any other setting, such
                    // as ElementName, Source or Converter, throws here, whereas Silverlight's
                    // Binding markup extension accepts them.
                    foreach (var part in rest.Split(',').Select(p => p.Trim()).Where(p => p.Length > 0))
                    {
                        var pair = part.Split('=');
                        if (pair.Length == 1 || pair[0].Trim() == "Path")
                            binding.Path = new PropertyPath(pair[pair.Length - 1].Trim());
                        else if (pair[0].Trim() == "Mode")
                            binding.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), pair[1].Trim());
                        else
                            throw new XamlParseException("Unsupported binding setting " + part);
                    }
                }
                else
                    throw new XamlParseException("Unsupported markup extension " + text);
                ((FrameworkElement)instance).SetBinding(dp, binding);
                return;
            }
            if (dp != null)
            {
                ((DependencyObject)instance).SetValue(dp, ConvertString(text, dp.PropertyType, element));
                return;
            }
            var property = type.GetProperty(member, BindingFlags.Public | BindingFlags.Instance);
            if (property == null || !property.CanWrite)
                throw new XamlParseException("Unknown member " + member + " on " + type.Name);
            property.SetValue(instance, ConvertString(text, property.PropertyType, element), null);
        }

        internal static object ConvertString(string text, Type type, XElement element)
        {
            return XamlConverter.ConvertString(text, type, element);
        }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message) { }
    }

    /// <summary>Converts XAML attribute text and bound values to a property's type.</summary>
    internal static class XamlConverter
    {
        static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        internal static object ChangeType(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value;
            if (value is string)
                return ConvertString((string)value, type, null);
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (underlying.IsEnum)
                return Enum.ToObject(underlying, value);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(underlying))
                return Convert.ChangeType(value, underlying, Invariant);
            if (type == typeof(string))
                return value.ToString();
            throw new ArgumentException("Cannot convert " + value.GetType().Name + " to " + type.Name);
        }

        internal static object ConvertString(string text, Type type, XElement element)
        {
            var underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
                return ConvertString(text, underlying, element);
            if (type == typeof(string) || type == typeof(object))
                return text;
            if (type == typeof(double))
                return double.Parse(text, Invariant);
            if (type == typeof(int))
                return int.Parse(text, Invariant);
            if (type == typeof(bool))
                return bool.Parse(text);
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            if (type == typeof(TimeSpan))
                return TimeSpan.Parse(text, Invariant);
            if (type == typeof(Thickness))
            {
                var n = Numbers(text);
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(CornerRadius))
                return new CornerRadius(Numbers(text)[0]);
            if (type == typeof(GridLength))
            {
                if (text == "Auto")
                    return GridLength.Auto;
                if (text.EndsWith("*"))
                    return new GridLength(text == "*" ? 1 : double.Parse(text.TrimEnd('*'), Invariant), GridUnitType.Star);
                return new GridLength(double.Parse(text, Invariant));
            }
            if (type == typeof(Brush) || type == typeof(SolidColorBrush))
                return new SolidColorBrush(ParseColor(text));
            if (type == typeof(FontWeight))
                return typeof(FontWeights).GetProperty(text).GetValue(null, null);
            if (type == typeof(Type))
            {
                var parts = text.Split(':');
                XNamespace ns = parts.Length == 2 ? element.GetNamespaceOfPrefix(parts[0]) : element.GetDefaultNamespace();
                return XamlReader.ResolveType(ns + parts[parts.Length - 1]);
            }
            throw new XamlParseException("Cannot convert \"" + text + "\" to " + type.Name);
        }

        static double[] Numbers(string text)
        {
            return text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(s => double.Parse(s, Invariant)).ToArray();
        }

        static Color ParseColor(string text)
        {
            if (text.StartsWith("#"))
            {
                string hex = text.Substring(1);
                if (hex.Length == 6)
                    hex = "FF" + hex;
                uint argb = uint.Parse(hex, NumberStyles.HexNumber, Invariant);
                return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
            }
            var named = typeof(Colors).GetProperty(text, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (named == null)
                throw new XamlParseException("Unknown colour " + text);
            return (Color)named.GetValue(null, null);
        }
    }
}
