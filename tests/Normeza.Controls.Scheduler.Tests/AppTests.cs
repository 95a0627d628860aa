/*
 * Drives the sample app's scheduler page as a user would, with one test per feature. Each test
 * starts a fresh page with Start. It then acts through Driver clicks, mouse presses, typing, wheel
 * and spin steps, or direct calls handed to Driver.Input. Afterwards it checks the resulting
 * elements, found by type and name. The expected values rest on the app's sample data: a current
 * date of 01.03.2011, John Doe as the only row shown at start, and 24 half-hour intervals per day
 * from 6:00, each 60 wide. That layout lets margins be checked as exact numbers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Normeza.Controls.Scheduler.Testing;
using SilverlightStandIn;
using Xunit;
using static Normeza.Controls.Scheduler.Tests.Ui;

namespace Normeza.Controls.Scheduler.Tests
{
    /// <summary>One test for each thing a user does with the scheduler of app Normeza.Controls.Scheduler.Testing, through its MainPage.</summary>
    public class AppTests
    {
        [Fact]
        public void StartShowsJohnDoesWeekWithTheSelectedAppointment()
        {
            var s = Start();
            // The start date 01.03.2011 is a Tuesday, so the week view runs from Monday 28.02 to
            // Sunday 06.03.
            Assert.Equal("28.02.2011 - 06.03.2011", DateText(s));
            Assert.Equal(new[] { "Montag", "Sonntag" }, new[] { 0, 6 }.Select(i => Named<TextBlock>(All<DayHeader>(s).ElementAt(i), "TextBlockDay").Text));
            Assert.Equal(7, All<DayHeader>(s).Count());
            // 168 intervals of width 60 are 7 days times 24 intervals per day.
            Assert.Equal(168, All<IntervalPresenter>(s).Count(p => p.Width == 60));
            var headers = All<IntervalHeader>(Named<StackPanel>(s, "IntervalHeaderContainerTimeline")).ToList();
            // Header 0 reads 6:00 and header 23 reads 17:30, which is 6:00 plus 23 half-hour
            // steps. So each day's intervals cover 6:00 to 18:00.
            Assert.Equal(new[] { " 6", "00", "17", "30" }, new[] { headers[0], headers[23] }
                .SelectMany(h => new[] { Named<TextBlock>(h, "TextBlockHours").Text, Named<TextBlock>(h, "TextBlockMinutes").Text }));
            Assert.Equal("John Doe", All<SeriesHeader>(s).Single().Header);
            var shown = All<AppointmentPresenter>(All<SeriesPresenter>(s).Single()).ToList();
            Assert.Equal(4, shown.Count);
            Assert.All(shown, p => Assert.Equal(0, Grid.GetRow(p)));
            var selected = shown.Single(Selected);
            Assert.Equal("Work Programming of Silverlight Scheduler Control", Text(selected));
            // Left 2310 is 38.5 intervals of 60: one full day of 24 plus 14.5, which is Tuesday
            // 13:15. Right 7320 leaves the last 122 intervals free, so the appointment ends at
            // interval 46, Tuesday 17:00.
            Assert.Equal(new Thickness(2310, 0, 7320, 0), selected.Margin);
            var list = Named<ListBox>(Named<Expander>(s, "ExpanderVisibleSeries"), "ListBoxVisibleDataSeries");
            // Only the row shown at start is checked in the list of visible series.
            Assert.Equal(new[] { "John Doe True", "Richard Jameson False", "James Smith False", "Steve Samualson False" },
                All<CheckBox>(list).Select(c => c.Content + " " + c.IsChecked));
        }

        [Fact]
        public void RowsAreShownAndHiddenByMethodsAndBoxes()
        {
            var s = Start();
            Driver.Input(() => s.ShowRow("James Smith"));
            // ShowRow adds James Smith after the row already shown.
            Assert.Equal("John Doe,James Smith", Rows(s));
            Driver.Input(() => s.HideRow("John Doe"));
            Assert.Equal("James Smith", Rows(s));
            Driver.Input(s.ShowAllRows);
            Assert.Equal("John Doe,Richard Jameson,James Smith,Steve Samualson", Rows(s));
            Driver.Input(s.HideAllRows);
            Assert.Equal("", Rows(s));
            // The check-all box shows all four rows on the first click and hides them all on the
            // second.
            Driver.Click(Named<CheckBox>(s, "CheckBoxCheckAll"));
            Assert.Equal(4, All<SeriesPresenter>(s).Count());
            Driver.Click(Named<CheckBox>(s, "CheckBoxCheckAll"));
            Assert.Empty(All<SeriesPresenter>(s));
            Driver.Click(Box(s, "Steve Samualson"));
            Assert.Equal("Steve Samualson", Rows(s));
            // Steve Samualson's row holds two appointments in this week.
            Assert.Equal(2, All<AppointmentPresenter>(s).Count());
        }

        [Fact]
        public void ViewModeButtonsSwitchTimelineAndCalendar()
        {
            var s = Start();
            Click("Timeline day");
            Assert.Equal("01.03.2011", DateText(s));
            Assert.Equal("01.03.2011", Named<TextBlock>(All<DayHeader>(s).Single(), "TextBlockDate").Text);
            Assert.Equal(24, All<IntervalPresenter>(s).Count(p => p.Width == 60));
            // This is the same appointment as in the week view. 870 is 14.5 intervals after 6:00,
            // and 120 leaves the last two intervals, 17:00 to 18:00, free.
            Assert.Equal(new Thickness(870, 0, 120, 0), All<AppointmentPresenter>(s).Single(Selected).Margin);

            Click("Calendar day");
            var day = All<DayPresenter>(s).Single();
            Assert.Equal("01", Named<TextBlock>(All<DayHeader>(s).Single(), "TextBlockDay").Text);
            // The day header goes into the Calendar state of its ViewModes group.
            Assert.Contains("ViewModes=Calendar", Driver.CurrentStates(All<DayHeader>(s).Single()));
            Assert.Equal(24, All<IntervalPresenter>(s).Count(p => p.Height == 40));
            Assert.Equal(24, All<IntervalHeader>(Named<StackPanel>(s, "IntervalHeaderContainerCalendar")).Count(h => h.Height == 40));
            foreach (var name in new[] { "ExpanderVisibleSeries", "StackPanelOrderButtons", "IntervalHeaderContainerTimeline" })
                Assert.Equal(Visibility.Collapsed, Named<FrameworkElement>(s, name).Visibility);
            // The calendar layout turns the same offsets vertical: 580 is 14.5 intervals of height
            // 40, and 80 is two intervals.
            Assert.Equal(new Thickness(0, 580, 0, 80), All<AppointmentPresenter>(day).Single(Selected).Margin);
            var menu = Menu(day);
            // In calendar mode the context menu offers interval-height fitting instead of
            // row-height fitting.
            Assert.Equal(Visibility.Visible, Item(menu, "Intervallhöhe automatisch anpassen").Visibility);
            Assert.Equal(Visibility.Collapsed, Item(menu, "Zeilenhöhe automatisch anpassen").Visibility);

            Click("Calendar week");
            var days = All<DayPresenter>(s).ToList();
            Assert.Equal(Enumerable.Range(0, 7), days.Select(Grid.GetColumn));
            // These are the counts per weekday, Monday to Sunday. Tuesday holds the appointments
            // of the start date.
            Assert.Equal(new[] { 0, 3, 1, 1, 0, 0, 0 }, days.Select(d => All<AppointmentPresenter>(d).Count()));
            Assert.Equal("Work Meeting with James Smith", Text(All<AppointmentPresenter>(days[1]).First()));

            Click("Timeline week");
            Assert.Equal(168, All<IntervalPresenter>(s).Count(p => p.Width == 60));
            Assert.Equal(Visibility.Visible, Named<Expander>(s, "ExpanderVisibleSeries").Visibility);
            Assert.Equal(Visibility.Visible, Item(Menu(s), "Zeilenhöhe automatisch anpassen").Visibility);
            Assert.Equal(Visibility.Visible, Item(Menu(s), "Intervallbreite automatisch anpassen").Visibility);
        }

        [Fact]
        public void NavigationMovesByDayOrWeekAndToThePickedDate()
        {
            var s = Start();
            Driver.Click(Named<Button>(s, "ButtonNextDate"));
            // In week mode the next button moves by one whole week.
            Assert.Equal("07.03.2011 - 13.03.2011", DateText(s));
            Assert.Equal("07.03.2011", Named<TextBlock>(All<DayHeader>(s).First(), "TextBlockDate").Text);
            // John Doe has no appointments in the following week.
            Assert.Empty(All<AppointmentPresenter>(s));
            Driver.PickDate(Named<DatePicker>(s, "DatePicker"), new DateTime(2011, 3, 6));
            // Picking 06.03 shows the week that contains it again.
            Assert.Equal("28.02.2011 - 06.03.2011", DateText(s));
            Click("Timeline day");
            Driver.Click(Named<Button>(s, "ButtonPreviousDate"));
            // Day mode shows the picked 06.03, so the previous button moves one day back, to
            // 05.03.
            Assert.Equal("05.03.2011", DateText(s));
            Driver.PickDate(Named<DatePicker>(s, "DatePicker"), new DateTime(2011, 3, 1));
            Assert.Equal("01.03.2011", DateText(s));
            // Three of John Doe's appointments fall on 01.03.
            Assert.Equal(3, All<AppointmentPresenter>(s).Count());
        }

        [Fact]
        public void ClickingSelectsAppointmentsAndHighlightsTheSeries()
        {
            var s = Start();
            var changes = new List<SelectedItemChangedEventArgs>();
            // Every change is recorded, so that both the new and the old value of each event can
            // be checked.
            s.SelectedItemChanged += (o, e) => changes.Add(e);
            var pause = Shown(s, "Pause");
            var work = s.SelectedItem;
            // Pressing the appointment's header text selects it and replaces the appointment that
            // was selected at start.
            Driver.LeftMouseDown(Named<TextBlock>(pause, "TextBlockHeader"));
            Assert.Same(pause.Appointment, s.SelectedItem);
            Assert.Equal(new[] { pause.Appointment, work }, new[] { changes[0].NewValue, changes[0].OldValue });
            Assert.True(Selected(pause));
            Assert.False(Selected(Shown(s, "Work Programming of Silverlight Scheduler Control")));
            // Selecting an appointment also marks its row and the row's header as selected.
            Assert.True(Selected(All<SeriesPresenter>(s).Single()) && Selected(All<SeriesHeader>(s).Single()));

            // Pressing the row's empty container clears the selection and raises one more change.
            Driver.LeftMouseDown(Named<Grid>(All<SeriesPresenter>(s).Single(), "AppointmentPresenterContainer"));
            Assert.Null(s.SelectedItem);
            Assert.Equal(2, changes.Count);
            Assert.False(Selected(pause));

            Click("Calendar week");
            var days = All<DayPresenter>(s).ToList();
            // The trip spans Wednesday and Thursday. Pressing its Wednesday part marks only that
            // day as selected, yet the Thursday part also shows as selected.
            Driver.LeftMouseDown(Named<TextBlock>(Shown(days[2], "Holiday Trip to Vienna"), "TextBlockHeader"));
            Assert.Equal(new[] { false, false, true, false, false, false, false }, days.Select(Selected));
            Assert.True(Selected(Shown(days[3], "Holiday Trip to Vienna")));
        }

        [Fact]
        public void SeriesHeaderDeleteButtonHidesTheRow()
        {
            var s = Start();
            // Richard Jameson is shown first, so that a row is left after John Doe's row is
            // removed.
            Driver.Click(Box(s, "Richard Jameson"));
            Driver.Click(Named<Button>(Header(s, "John Doe"), "ButtonDelete"));
            Assert.Equal("Richard Jameson", Rows(s));
            // The header's delete button also unchecks the row's box in the list.
            Assert.False(Box(s, "John Doe").IsChecked);
        }

        [Fact]
        public void OrderButtonsMoveTheSelectedRow()
        {
            var s = Start();
            Driver.Click(Named<CheckBox>(s, "CheckBoxCheckAll"));
            // Pressing a row header selects that row for the order buttons.
            Driver.LeftMouseDown(Header(s, "Steve Samualson"));
            Driver.Click(Named<Button>(s, "ButtonOrderFirst"));
            // First moves Steve Samualson to the top. Down, Last and Up then move the row one step
            // down, to the end, and one step up.
            Assert.Equal("Steve Samualson,John Doe,Richard Jameson,James Smith", Rows(s));
            Driver.Click(Named<Button>(s, "ButtonOrderDown"));
            Assert.Equal("John Doe,Steve Samualson,Richard Jameson,James Smith", Rows(s));
            Driver.Click(Named<Button>(s, "ButtonOrderLast"));
            Assert.Equal("John Doe,Richard Jameson,James Smith,Steve Samualson", Rows(s));
            Driver.Click(Named<Button>(s, "ButtonOrderUp"));
            Assert.Equal("John Doe,Richard Jameson,Steve Samualson,James Smith", Rows(s));
        }

        [Fact]
        public void ContextMenuItemsAutoSizeBoxesAndPickers()
        {
            var s = Start();
            var row = All<SeriesPresenter>(s).Single();
            var menu = Menu(row);
            string[] appointmentItems = { "Eintrag kopieren", "Tag kopieren", "Tag löschen", "Zeitraum löschen" };
            // Opened on an empty row, the appointment items are present but disabled. Opened on an
            // appointment, they are the only enabled items with text headers.
            Assert.All(All<MenuItem>(menu).Where(m => appointmentItems.Contains(m.Header as string)), m => Assert.False(m.IsEnabled));
            menu = Menu(Named<TextBlock>(Shown(s, "Pause"), "TextBlockHeader"));
            Assert.Equal(appointmentItems, All<MenuItem>(menu).Where(m => m.IsEnabled && m.Header is string).Select(m => (string)m.Header));

            // Rows start at a height of 100. Fitting the row height makes the row exactly as tall
            // as the appointment container.
            Assert.Equal(100, row.ActualHeight);
            Driver.Click((CheckBox)Item(menu, "Zeilenhöhe automatisch anpassen").Header);
            Assert.Equal(Named<Grid>(s, "AppointmentPresenterContainer").ActualHeight, All<SeriesPresenter>(s).Single().ActualHeight);
            Assert.NotEqual(100, All<SeriesPresenter>(s).Single().ActualHeight);
            Driver.Click((CheckBox)Item(menu, "Intervallbreite automatisch anpassen").Header);
            double width = All<IntervalPresenter>(s).First().Width;
            // Fitting the interval width shrinks all intervals to one equal width below 60. The
            // selected appointment still starts 38.5 intervals in.
            Assert.InRange(width, 1, 59);
            Assert.All(All<IntervalPresenter>(s), p => Assert.Equal(width, p.Width));
            Assert.Equal(38.5 * width, All<AppointmentPresenter>(s).Single(Selected).Margin.Left);

            Driver.TypeText(Box(Picker(menu, "Beginn:")), "8");
            Driver.TypeText(Box(Picker(menu, "Intervall:")), "1:00");
            Driver.TypeText(Box(Picker(menu, "Ende:")), "12");
            var headers = All<IntervalHeader>(Named<StackPanel>(s, "IntervalHeaderContainerTimeline")).ToList();
            // Begin 8, interval 1:00 and end 12 leave 4 one-hour intervals a day, 28 for the week.
            // So the fifth header starts Tuesday again at 8.
            Assert.Equal(28, headers.Count);
            Assert.Equal(new[] { " 8", " 9", "10", "11", " 8" }, headers.Take(5).Select(h => Named<TextBlock>(h, "TextBlockHours").Text));
        }

        [Fact]
        public void TimePickerStepsParsesAndWraps()
        {
            var s = Start();
            var menu = Menu(s);
            var begin = Box(Picker(menu, "Beginn:"));
            Driver.TypeText(begin, "8:30");
            // Typed text is shown as hh:mm, and the first interval header now starts at minute 30.
            Assert.Equal("08:30", begin.Text);
            Assert.Equal("30", Named<TextBlock>(All<IntervalHeader>(s).First(), "TextBlockMinutes").Text);
            // Each spin or wheel step moves the time by one minute. One step up gives 08:31, and
            // two wheel steps down give 08:29.
            Driver.Spin(Named<ButtonSpinner>(Picker(menu, "Beginn:"), "ButtonSpinner"), SpinDirection.Increase);
            Assert.Equal("08:31", begin.Text);
            Driver.Wheel(begin, -120);
            Driver.Wheel(begin, -120);
            Assert.Equal("08:29", begin.Text);
            Driver.TypeText(begin, "Mittag");
            // Text that is not a time resets the picker to 00:00.
            Assert.Equal("00:00", begin.Text);
            var end = Box(Picker(menu, "Ende:"));
            Driver.TypeText(end, "24");
            // An end of 24 is kept as 24:00, and one wheel step up from there wraps to 00:00.
            Assert.Equal("24:00", end.Text);
            Driver.Wheel(end, 120);
            Assert.Equal("00:00", end.Text);
        }

        [Fact]
        public void AppointmentDeleteButtonReportsThatAppointment()
        {
            var s = Start();
            var deleted = new List<IAppointment>();
            s.OnDeleteClicked += (o, e) => deleted.Add(e.Appointment);
            Driver.Click(Named<Button>(Shown(s, "Pause"), "ButtonDelete"));
            // The event reports the Pause item found in the bound collection.
            Assert.Equal(new[] { Items(s).Single(a => a.Header == "Pause") }, deleted);
        }

        [Fact]
        public void BoundCollectionChangesAreShown()
        {
            var s = Start();
            var items = Items(s);
            // The new item is Friday 04.03 from 8:00 to 10:00. Left 6000 is 100 intervals: four
            // days plus 4 intervals, which is two hours after 6:00. Right 3840 leaves 64 intervals
            // free, so the item ends at interval 104, 10:00.
            var added = new Appointment { GroupingMember = "John Doe", Header = "Call", Begin = new DateTime(2011, 3, 4, 8, 0, 0), End = new DateTime(2011, 3, 4, 10, 0, 0) };
            Driver.Input(() => items.Add(added));
            Assert.Equal(new Thickness(6000, 0, 3840, 0), Shown(s, "Call").Margin);
            Driver.Input(() => items.Remove(items.Single(a => a.Header == "Pause")));
            Assert.Equal(4, All<AppointmentPresenter>(s).Count());
            Assert.DoesNotContain(All<AppointmentPresenter>(s), p => Text(p) == "Pause");
            // Changing a shown item's properties moves it. A 9:00 begin adds two intervals, giving
            // 6120.
            Driver.Input(() => { added.Header = "Review"; added.Begin = new DateTime(2011, 3, 4, 9, 0, 0); });
            Assert.Equal(new Thickness(6120, 0, 3840, 0), Shown(s, "Review").Margin);
            Driver.Input(() => items.Add(new Appointment { GroupingMember = "Anna Berg", Header = "New", Begin = added.Begin, End = added.End }));
            // An item with a new grouping member adds an unchecked box to the list but no row.
            Assert.False(Box(s, "Anna Berg").IsChecked);
            // Replacing an item by index shows the new item at the same margin and drops the old
            // one.
            Driver.Input(() => items[items.IndexOf(added)] = new Appointment { GroupingMember = "John Doe", Header = "Swap", Begin = added.Begin, End = added.End });
            Assert.Equal(new Thickness(6120, 0, 3840, 0), Shown(s, "Swap").Margin);
            Assert.DoesNotContain(All<AppointmentPresenter>(s), p => Text(p) == "Review");
            // Setting ItemsSource to null removes every row. Clearing the restored collection
            // removes both the rows and the list's boxes.
            Driver.Input(() => s.ItemsSource = null);
            Assert.Empty(All<SeriesPresenter>(s));
            Driver.Input(() => { s.ItemsSource = items; s.ShowRow("John Doe"); });
            Driver.Input(items.Clear);
            Assert.Empty(All<SeriesPresenter>(s));
            Assert.Empty(All<ListBoxItem>(s));
        }

        [Fact]
        public void ExceptionFromAnInputIsReportedToThePage()
        {
            var s = Start();
            s.OnDeleteClicked += (o, e) => throw new InvalidOperationException("Löschen fehlgeschlagen");
            var error = new StringWriter();
            var standardError = Console.Error;
            // Console.Error is redirected to capture the page's report. It is put back in the
            // finally block, even if the click throws.
            Console.SetError(error);
            // A Silverlight XamlParseException also reports the line number and position of the
            // error in the XAML. This one carries only a message.
            try
            {
                Driver.Click(Named<Button>(Shown(s, "Pause"), "ButtonDelete"));
            }
            finally
            {
                Console.SetError(standardError);
            }
            // The click itself does not throw. Instead, the handler's exception text appears in
            // the report written to the error stream.
            Assert.StartsWith("HtmlPage.Window.Eval: throw new Error(\"Unhandled Error in Silverlight Application Löschen fehlgeschlagen", error.ToString());
        }
    }
}
