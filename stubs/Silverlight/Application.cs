// Stand-in of Silverlight 4's application model (System.Windows, System.Windows.Browser): the
// Application with its events, resources read from "/Assembly;component/Path" URIs, the
// deployment's dispatcher, and an HTML page bridge that has no page to talk to.
using System;
using System.IO;
using System.Reflection;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Xml.Linq;

namespace System.Windows
{
    public class StartupEventArgs : EventArgs
    {
    }

    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled) { ExceptionObject = ex; Handled = handled; }
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
            Resources = new ResourceDictionary();
        }

        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; set; }
        public UIElement RootVisual { get; set; }

        public event StartupEventHandler Startup;
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        internal void RaiseStartup()
        {
            if (Startup != null)
                Startup(this, new StartupEventArgs());
        }

        /// <summary>Hands an exception that escaped an input to UnhandledException; true when a handler took it.</summary>
        internal bool RaiseUnhandledException(Exception exception)
        {
            var e = new ApplicationUnhandledExceptionEventArgs(exception, false);
            if (UnhandledException != null)
                UnhandledException(this, e);
            return e.Handled;
        }

        /// <summary>Fills the component from the XAML resource that the URI names.</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            Assembly assembly;
            using (var stream = OpenResource(resourceLocator, out assembly))
            {
                if (stream == null)
                    throw new FileNotFoundException("XAML resource not found: " + resourceLocator);
                XamlReader.LoadComponent(component, XDocument.Load(stream).Root, assembly);
            }
        }

        internal static Stream OpenResource(Uri uri)
        {
            Assembly assembly;
            return OpenResource(uri, out assembly);
        }

        /// <summary>Opens "/Assembly;component/Path": the resource named Path in that assembly.</summary>
        internal static Stream OpenResource(Uri uri, out Assembly assembly)
        {
            string text = uri.OriginalString.TrimStart('/');
            int split = text.IndexOf(";component/", StringComparison.Ordinal);
            assembly = Assembly.Load(new AssemblyName(text.Substring(0, split)));
            return assembly.GetManifestResourceStream(text.Substring(split + ";component/".Length));
        }
    }

    public class Deployment : DependencyObject
    {
        static readonly Deployment _current = new Deployment();
        readonly Dispatcher _dispatcher = new Dispatcher();

        public static Deployment Current { get { return _current; } }
        public Dispatcher Dispatcher { get { return _dispatcher; } }
    }
}

namespace System.Windows.Browser
{
    public class HtmlWindow
    {
        /// <summary>There is no HTML page here: the script goes to standard error.</summary>
        public object Eval(string code)
        {
            Console.Error.WriteLine("HtmlPage.Window.Eval: " + code);
            return null;
        }
    }

    public static class HtmlPage
    {
        static readonly HtmlWindow _window = new HtmlWindow();
        public static HtmlWindow Window { get { return _window; } }
    }
}
