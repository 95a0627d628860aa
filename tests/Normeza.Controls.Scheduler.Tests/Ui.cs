using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Normeza.Controls.Scheduler.Testing;
using SilverlightStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Normeza.Controls.Scheduler.Tests
{
    /// <summary>Starts app Normeza.Controls.Scheduler.Testing and finds what its screen shows.</summary>
    static class Ui
    {
        public static Scheduler Start()
        {
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
            var app = new App();
            Driver.Start(app);
            return All<Scheduler>(app.RootVisual).Single();
        }

        public static IEnumerable<T> All<T>(UIElement root) where T : UIElement
        {
            return Driver.Descendants(root).OfType<T>();
        }

        public static T Named<T>(UIElement root, string name) where T : FrameworkElement
        {
            return All<T>(root).First(e => e.Name == name);
        }

        public static ObservableCollection<IAppointment> Items(Scheduler s)
        {
            return (ObservableCollection<IAppointment>)s.ItemsSource;
        }

        public static string DateText(Scheduler s)
        {
            return Named<TextBlock>(s, "TextBlockCurrentDate").Text;
        }

        /// <summary>The box of that person in the visible-series list.</summary>
        public static CheckBox Box(Scheduler s, string key)
        {
            return All<CheckBox>(Named<ListBox>(s, "ListBoxVisibleDataSeries")).Single(c => (string)c.Content == key);
        }

        public static SeriesHeader Header(Scheduler s, string key)
        {
            return All<SeriesHeader>(s).Single(h => h.Header == key);
        }

        public static void Click(string label)
        {
            Driver.Click(Driver.FindByLabel(label));
        }

        /// <summary>The appointment presenter whose header and description read as given ("Work Meeting with James Smith").</summary>
        public static AppointmentPresenter Shown(UIElement root, string text)
        {
            return All<AppointmentPresenter>(root).Single(p => Text(p) == text);
        }

        public static string Text(AppointmentPresenter p)
        {
            return (Named<TextBlock>(p, "TextBlockHeader").Text + " " + Named<TextBlock>(p, "TextBlockDescription").Text).Trim();
        }

        public static bool Selected(Control c)
        {
            return Driver.CurrentStates(c).Contains("SelectionStates=Selected");
        }

        /// <summary>The series keys from the top row down: the rows and, checked to match, their headers.</summary>
        public static string Rows(Scheduler s)
        {
            string rows = string.Join(",", All<SeriesPresenter>(s).OrderBy(Grid.GetRow).Select(p => p.Series.Key));
            Assert.Equal(rows, string.Join(",", All<SeriesHeader>(s).OrderBy(Grid.GetRow).Select(h => h.Header)));
            return rows;
        }

        /// <summary>Opens the context menu with a right click on the element and gives its contents.</summary>
        public static ContextMenu Menu(UIElement on)
        {
            Driver.RightMouseDown(on);
            return Driver.Screen().OfType<ContextMenu>().Single(m => m.IsOpen);
        }

        /// <summary>The menu item whose header, or the check box in it, reads as given.</summary>
        public static MenuItem Item(ContextMenu menu, string text)
        {
            return All<MenuItem>(menu).Single(m => (m.Header as string ?? (m.Header as ContentControl)?.Content as string) == text);
        }

        /// <summary>The menu's time picker with that header ("Beginn:").</summary>
        public static TimeSpanPicker Picker(ContextMenu menu, string header)
        {
            return All<TimeSpanPicker>(menu).Single(p => p.Header == header);
        }

        public static TextBox Box(TimeSpanPicker picker)
        {
            return Named<TextBox>(picker, "TextBox");
        }

        /// <summary>Replaces the bound appointments by John Doe's given ones ("1.3. 8:00-1.3. 10:00") and shows his row.</summary>
        public static Appointment[] Load(Scheduler s, params string[] spans)
        {
            var loaded = spans.Select((span, i) => new Appointment
            {
                GroupingMember = "John Doe",
                Header = "A" + i,
                Begin = Time(span.Split('-')[0]),
                End = Time(span.Split('-')[1])
            }).ToArray();
            Driver.Input(() =>
            {
                Items(s).Clear();
                foreach (var a in loaded)
                    Items(s).Add(a);
                s.ShowRow("John Doe");
            });
            return loaded;
        }

        public static DateTime Time(string text)
        {
            return DateTime.ParseExact(text.Trim() + ".2011", "d.M. H:mm.yyyy", CultureInfo.InvariantCulture);
        }
    }
}
