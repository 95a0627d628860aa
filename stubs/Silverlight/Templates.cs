// Stand-in of Silverlight 4's styles, templates, resource dictionaries and visual state manager
// (System.Windows): templates keep their XAML and build a new element tree each time they are used.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml.Linq;

namespace System.Windows
{
    [ContentProperty("Setters")]
    public class Style
    {
        public Style() { Setters = new List<Setter>(); }
        public Type TargetType { get; set; }
        public List<Setter> Setters { get; private set; }
    }

    /// <summary>
    /// Unlike Silverlight, where Setter.Property holds a DependencyProperty, this stub keeps only
    /// the name.
    /// </summary>
    [ContentProperty("Value")]
    public class Setter
    {
        /// <summary>The property's name as the XAML gives it; resolved on the styled element's type.</summary>
        public string Property { get; set; }
        public object Value { get; set; }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
        static readonly Dictionary<Assembly, ResourceDictionary> GenericThemes = new Dictionary<Assembly, ResourceDictionary>();

        /// <summary>Themes/generic.xaml of the assembly, read once.</summary>
        internal static ResourceDictionary GenericTheme(Assembly assembly)
        {
            ResourceDictionary theme;
            if (!GenericThemes.TryGetValue(assembly, out theme))
            {
                var stream = assembly.GetManifestResourceStream("Themes/generic.xaml");
                theme = stream == null ? new ResourceDictionary() : (ResourceDictionary)XamlReader.Build(XDocument.Load(stream).Root, assembly, new Dictionary<string, object>(), null);
                GenericThemes[assembly] = theme;
            }
            return theme;
        }
    }

    public abstract class FrameworkTemplate
    {
        internal XElement Content;
        internal Assembly Assembly;

        internal FrameworkElement Build(FrameworkElement templatedParent, out Dictionary<string, object> nameScope)
        {
            nameScope = new Dictionary<string, object>();
            if (Content == null)
                return null;
            var root = (FrameworkElement)XamlReader.Build(Content, Assembly, nameScope, templatedParent);
            root.NameScope = nameScope;
            return root;
        }
    }

    public class ControlTemplate : FrameworkTemplate
    {
        public Type TargetType { get; set; }
    }

    public class DataTemplate : FrameworkTemplate
    {
        public DependencyObject LoadContent()
        {
            Dictionary<string, object> nameScope;
            return Build(null, out nameScope);
        }
    }

    public class VisualState : DependencyObject
    {
        public string Name { get; set; }
    }

    [ContentProperty("States")]
    public class VisualStateGroup : DependencyObject
    {
        public VisualStateGroup() { States = new List<VisualState>(); }
        public string Name { get; set; }
        public System.Collections.IList States { get; private set; }
        public VisualState CurrentState { get; internal set; }
    }

    public class VisualStateManager : DependencyObject
    {
        public static readonly DependencyProperty VisualStateGroupsProperty = DependencyProperty.RegisterAttached("VisualStateGroups", typeof(Collection<VisualStateGroup>), typeof(VisualStateManager), null);

        public static System.Collections.IList GetVisualStateGroups(FrameworkElement obj)
        {
            var groups = (Collection<VisualStateGroup>)obj.GetValue(VisualStateGroupsProperty);
            if (groups == null)
            {
                groups = new Collection<VisualStateGroup>();
                obj.SetValue(VisualStateGroupsProperty, groups);
            }
            return groups;
        }

        /// <summary>
        /// Finds the state among the groups of the control's template root and makes it its
        /// group's current state; false when the template has no such state.
        /// </summary>
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            if (control == null || control.TemplateRoot == null)
                return false;
            foreach (VisualStateGroup group in GetVisualStateGroups(control.TemplateRoot))
                foreach (VisualState state in group.States)
                    if (state.Name == stateName)
                    {
                        // Only CurrentState changes here: no storyboard runs and useTransitions is
                        // ignored, whereas Silverlight starts the state's storyboard, with
                        // transitions when asked.
                        group.CurrentState = state;
                        return true;
                    }
            return false;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TemplateVisualStateAttribute : Attribute
    {
        public string Name { get; set; }
        public string GroupName { get; set; }
    }

}

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }
}
