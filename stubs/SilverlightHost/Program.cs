// The host example of the Silverlight stand-in: it plays the browser plug-in and no more. It loads
// an app assembly by name, creates its Application, raises Startup, gives the root visual a size
// of 1024 x 768, runs the layout pass and prints the screen; then, for each further argument, it
// clicks the Button, MenuItem or CheckBox whose x:Name, Content or Header is that text and prints
// the screen again.
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using SilverlightStandIn;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: SilverlightHost <app assembly name> [label ...]");
            return 2;
        }
        var assembly = Assembly.Load(new AssemblyName(args[0]));
        var applicationType = assembly.GetTypes().Single(t => typeof(Application).IsAssignableFrom(t));
        var application = (Application)Activator.CreateInstance(applicationType);
        Driver.Start(application, 1024, 768);
        Console.Write(Driver.Dump());
        foreach (var label in args.Skip(1))
        {
            var element = Driver.FindByLabel(label);
            if (element == null)
            {
                Console.Error.WriteLine("No Button, MenuItem or CheckBox labelled \"" + label + "\" on the screen.");
                return 1;
            }
            Driver.Click(element);
            Console.WriteLine("--- after clicking \"" + label + "\"");
            Console.Write(Driver.Dump());
        }
        return 0;
    }
}
