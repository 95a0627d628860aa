using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Normeza.Controls.Testing;
using SilverlightStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Normeza.Controls.Tests
{
    /// <summary>App Normeza.Controls.Testing started as the plug-in starts it, with a few ways to find what its page shows.</summary>
    sealed class Page
    {
        public readonly App App = new App();
        public readonly Scheduler Scheduler;

        public Page()
        {
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            Driver.Start(App);
            Scheduler = Driver.Descendants(App.RootVisual).OfType<Scheduler>().Single();
        }

        public IEnumerable<T> All<T>() { return Driver.Screen().OfType<T>(); }

        public T Named<T>(string name) where T : FrameworkElement { return All<T>().First(e => e.Name == name); }

        public T Find<T>(UIElement root, string name = null) where T : FrameworkElement
        {
            return Driver.Descendants(root).OfType<T>().First(e => name == null || e.Name == name);
        }

        public UIElement Label(string label) { return Driver.FindByLabel(label); }

        /// <summary>Clicks the Button or MenuItem with this x:Name, Content or Header.</summary>
        public void Click(string label) { Driver.Click(Label(label)); }

        public ObservableCollection<IAppointment> Items { get { return (ObservableCollection<IAppointment>)Scheduler.ItemsSource; } }

        public string CurrentDate { get { return Named<TextBlock>("TextBlockCurrentDate").Text; } }

        public CheckBox CheckAll { get { return Named<CheckBox>("CheckBoxCheckAll"); } }

        /// <summary>The check boxes of the visible-series list, and the one of a row.</summary>
        public List<CheckBox> ListBoxes { get { return Driver.Descendants(Named<ListBox>("ListBoxVisibleDataSeries")).OfType<CheckBox>().ToList(); } }

        public CheckBox ListBox(string row) { return ListBoxes.First(c => (string)c.Content == row); }

        /// <summary>The distinct heights of the shown rows and their headers.</summary>
        public IEnumerable<double> RowHeights
        {
            get { return All<DataSeriesPresenter>().Select(p => p.Height).Concat(All<DataSeriesHeader>().Select(h => h.Height)).Distinct(); }
        }

        public List<string> Headers { get { return All<DataSeriesHeader>().Select(h => h.Header).ToList(); } }

        /// <summary>The rows' keys top to bottom, as the appointments' rows show them.</summary>
        public List<string> Rows { get { return All<DataSeriesPresenter>().Select(p => (string)p.DataSeries.Key).ToList(); } }

        public DataSeriesPresenter Row(string row) { return All<DataSeriesPresenter>().First(p => (string)p.DataSeries.Key == row); }

        public DataSeriesHeader Header(string row) { return All<DataSeriesHeader>().First(h => h.Header == row); }

        public List<AppointmentPresenter> Appointments(string row)
        {
            return Driver.Descendants(Row(row)).OfType<AppointmentPresenter>().ToList();
        }

        /// <summary>Left,Right (timeline) or Top,Bottom (calendar) of the row's appointments, as "l,r l,r".</summary>
        public string Margins(string row)
        {
            return string.Join(" ", Appointments(row).Select(a => a.Margin).Select(m => m.Left + m.Top + "," + (m.Right + m.Bottom)));
        }

        /// <summary>The controls' current visual states, "SelectionStates=" left out.</summary>
        public static string States(params Control[] controls)
        {
            return string.Join(" ", controls.SelectMany(Driver.CurrentStates)).Replace("SelectionStates=", "");
        }

        public static DateTime At(string text) { return DateTime.Parse(text, CultureInfo.InvariantCulture); }
    }
}
