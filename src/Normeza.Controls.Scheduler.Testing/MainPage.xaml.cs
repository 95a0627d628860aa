/*
 * Builds the test page for the scheduler. The constructor sets the time window, fills an
 * ObservableCollection with eleven appointments spread over four grouping members, and assigns it
 * as ItemsSource. Only then does it call ShowRow and set SelectedItem. The four button handlers
 * only switch ViewMode between two timeline and two calendar layouts, and leave the data and time
 * window unchanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Normeza.Controls.Scheduler.Testing
{
    public partial class MainPage : UserControl
    {
        public MainPage()
        {
            InitializeComponent();

            // Timeline view of this date's week; Interval, StartTime and EndTime give a 06:00
            // to 18:00 grid of 30-minute slots, that is 24 slots per day.
            this.scheduler1.Date = new DateTime(2011, 3, 1);
            this.scheduler1.ViewMode = ViewMode.TimelineWeek;
            this.scheduler1.Interval = TimeSpan.FromMinutes(30);
            this.scheduler1.StartTime = TimeSpan.FromHours(6);
            this.scheduler1.EndTime = TimeSpan.FromHours(18);

            // ObservableCollection reports adds and removes through CollectionChanged, so entries
            // added after ItemsSource is assigned would also reach the control. Each of the three
            // brushes is shared by several entries.
            System.Collections.ObjectModel.ObservableCollection<IAppointment> appointments = new System.Collections.ObjectModel.ObservableCollection<IAppointment>();            
            System.Windows.Media.Brush brushGreen = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green);
            System.Windows.Media.Brush brushRed = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
            System.Windows.Media.Brush brushPurple = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Purple);
            
            // The first member's day is three back-to-back entries that share boundaries at 12:30
            // and 13:15. Counted in 30-minute slots from the 06:00 StartTime, this one starts two
            // slots in and lasts 11 slots (5.5 hours).
            appointments.Add(new Appointment() { Background = brushGreen, GroupingMember = "John Doe", Header = "Work", Description = "Meeting with James Smith", Begin = new DateTime(2011, 3, 1, 7, 0, 0), End = new DateTime(2011, 3, 1, 12, 30, 0) });
            appointments.Add(new Appointment() { Background = brushRed, GroupingMember = "John Doe", Header = "Pause", Begin = new DateTime(2011, 3, 1, 12, 30, 0), End = new DateTime(2011, 3, 1, 13, 15, 0) });
            // Kept in a local so the same instance can be passed to SelectedItem once it is in the
            // collection.
            Appointment selectedAppt = new Appointment() { Background = brushGreen, GroupingMember = "John Doe", Header = "Work", Description = "Programming of Silverlight Scheduler Control", Begin = new DateTime(2011, 3, 1, 13, 15, 0), End = new DateTime(2011, 3, 1, 17, 0, 0) };
            appointments.Add(selectedAppt);
            // Starts at midnight one day after Date and ends at 23:59 the next day, so it covers
            // two whole days.
            appointments.Add(new Appointment() { Background = brushPurple, GroupingMember = "John Doe", Header = "Holiday", Description = "Trip to Vienna", Begin = new DateTime(2011, 3, 2, 0, 0, 0), End = new DateTime(2011, 3, 3, 23, 59, 0) });

            // The first entry runs two hours past EndTime, the second starts two hours before
            // StartTime, and the third overlaps the first from 12:00 to 16:00.
            appointments.Add(new Appointment() { Background = brushGreen, GroupingMember = "Richard Jameson", Header = "Test", Begin = new DateTime(2011, 3, 1, 12, 0, 0), End = new DateTime(2011, 3, 1, 20, 0, 0) });
            appointments.Add(new Appointment() { Background = brushGreen, GroupingMember = "Richard Jameson", Header = "Test", Begin = new DateTime(2011, 3, 1, 4, 0, 0), End = new DateTime(2011, 3, 1, 10, 0, 0) });
            appointments.Add(new Appointment() { Background = brushGreen, GroupingMember = "Richard Jameson", Header = "Test", Begin = new DateTime(2011, 3, 1, 10, 0, 0), End = new DateTime(2011, 3, 1, 16, 0, 0) });

            // Entries here begin the day before Date at 15:00, and the third one ends at 09:00 two
            // days later, so it spans the whole configured day.
            appointments.Add(new Appointment() { Background = brushGreen, GroupingMember = "James Smith", Header = "Test", Begin = new DateTime(2011, 2, 28, 15, 0, 0), End = new DateTime(2011, 3, 1, 9, 0, 0) });
            appointments.Add(new Appointment() { Background = brushGreen, GroupingMember = "James Smith", Header = "Test", Begin = new DateTime(2011, 3, 1, 9, 30, 0), End = new DateTime(2011, 3, 1, 16, 0, 0) });
            appointments.Add(new Appointment() { Background = brushGreen, GroupingMember = "James Smith", Header = "Test", Begin = new DateTime(2011, 2, 28, 15, 0, 0), End = new DateTime(2011, 3, 2, 9, 0, 0) });

            appointments.Add(new Appointment() { Background = brushGreen, GroupingMember = "Steve Samualson", Header = "Test", Begin = new DateTime(2011, 2, 28, 15, 0, 0), End = new DateTime(2011, 3, 1, 9, 0, 0) });
            appointments.Add(new Appointment() { Background = brushGreen, GroupingMember = "Steve Samualson", Header = "Test", Begin = new DateTime(2011, 3, 1, 15, 0, 0), End = new DateTime(2011, 3, 2, 9, 0, 0) });

            this.scheduler1.ItemsSource = appointments;
            // Passes the grouping value used by the first four entries, after ItemsSource has been
            // set.
            this.scheduler1.ShowRow("John Doe");
            this.scheduler1.SelectedItem = selectedAppt;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.scheduler1.ViewMode = ViewMode.TimelineDay;
        }

        private void Button1_Click(object sender, RoutedEventArgs e)
        {
            this.scheduler1.ViewMode = ViewMode.TimelineWeek;
        }

        private void Button2_Click(object sender, RoutedEventArgs e)
        {
            this.scheduler1.ViewMode = ViewMode.CalendarDay;
        }

        private void Button3_Click(object sender, RoutedEventArgs e)
        {
            this.scheduler1.ViewMode = ViewMode.CalendarWeek;
        }
    }
}
