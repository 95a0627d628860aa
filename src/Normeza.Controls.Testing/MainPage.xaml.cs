/*
 * Sets up a test page: the constructor points scheduler1 at 1 March 2011 in a week timeline with
 * 30-minute steps from 6:00 to 18:00. It then fills an ObservableCollection with eight
 * Zeitdatensatz items and binds it as ItemsSource. The items sit around that day and the
 * 6:00–18:00 window so each view mode has edge cases to draw. Six click handlers then only swap
 * ViewMode, leaving the data and time settings from the constructor in place.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Normeza.Controls.Testing
{
    public partial class MainPage : UserControl
    {
        public MainPage()
        {
            InitializeComponent();
            var list = new ObservableCollection<IAppointment>();
            
            scheduler1.Date = new DateTime(2011, 3, 1);
            scheduler1.ViewMode = SchedulerViewMode.TimelineWeek;
            scheduler1.Interval = TimeSpan.FromMinutes(30);
            // This sets the visible day window; with 30-minute steps, 6:00 to 18:00 gives 24
            // slots.
            scheduler1.StartTime = TimeSpan.FromHours(6);
            scheduler1.EndTime = TimeSpan.FromHours(18);
            Brush brushGreen = new SolidColorBrush(Colors.Green);
            
            // This item runs 4:00 to 20:00, so it starts before StartTime and ends after EndTime;
            // the next two each cross only one edge (12:00–20:00 past the end, 4:00–10:00 before
            // the start).
            list.Add(new Zeitdatensatz { Background = brushGreen, GroupingMember = "Zeile 1", Begin = new DateTime(2011, 3, 1, 4, 0, 0), End = new DateTime(2011, 3, 1, 20, 0, 0) });
            list.Add(new Zeitdatensatz { Background = brushGreen, GroupingMember = "Zeile 2", Begin = new DateTime(2011, 3, 1, 12, 0, 0), End = new DateTime(2011, 3, 1, 20, 0, 0) });
            list.Add(new Zeitdatensatz { Background = brushGreen, GroupingMember = "Zeile 3", Begin = new DateTime(2011, 3, 1, 4, 0, 0), End = new DateTime(2011, 3, 1, 10, 0, 0) });
            // This item shares "Zeile 3" with the previous one and begins at exactly 10:00, when
            // that one ends, giving two touching items with the same grouping value.
            list.Add(new Zeitdatensatz { Background = brushGreen, GroupingMember = "Zeile 3", Begin = new DateTime(2011, 3, 1, 10, 0, 0), End = new DateTime(2011, 3, 1, 16, 0, 0) });
            // This and the following items test day edges: one from 28 February into the morning
            // of Date, one from Date into 2 March, one wholly inside 8:00–16:00, and one from 28
            // February to 2 March that covers all of Date.
            list.Add(new Zeitdatensatz { Background = brushGreen, GroupingMember = "Zeile 4", Begin = new DateTime(2011, 2, 28, 15, 0, 0), End = new DateTime(2011, 3, 1, 9, 0, 0) });
            list.Add(new Zeitdatensatz { Background = brushGreen, GroupingMember = "Zeile 5", Begin = new DateTime(2011, 3, 1, 15,0, 0), End = new DateTime(2011, 3, 2, 9, 0, 0) });
            list.Add(new Zeitdatensatz { Background = brushGreen, GroupingMember = "Zeile 6", Begin = new DateTime(2011, 3, 1, 8, 0, 0), End = new DateTime(2011, 3, 1, 16, 0, 0) });
            list.Add(new Zeitdatensatz { Background = brushGreen, GroupingMember = "Zeile 7", Begin = new DateTime(2011, 2, 28, 15, 0, 0), End = new DateTime(2011, 3, 2, 9, 0, 0) });
            scheduler1.ItemsSource = list;
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            scheduler1.ViewMode = SchedulerViewMode.CalendarDay;
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            scheduler1.ViewMode = SchedulerViewMode.CalendarWeek;
        }

        private void button3_Click(object sender, RoutedEventArgs e)
        {
            scheduler1.ViewMode = SchedulerViewMode.CalendarWorkweek;
        }

        private void button4_Click(object sender, RoutedEventArgs e)
        {
            scheduler1.ViewMode = SchedulerViewMode.TimelineDay;
        }

        private void button5_Click(object sender, RoutedEventArgs e)
        {
            scheduler1.ViewMode = SchedulerViewMode.TimelineWeek;
        }

        private void button6_Click(object sender, RoutedEventArgs e)
        {
            scheduler1.ViewMode = SchedulerViewMode.TimelineWorkweek;
        }
    }
}
