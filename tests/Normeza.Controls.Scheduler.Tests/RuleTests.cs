using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Normeza.Controls.Scheduler.Testing;
using SilverlightStandIn;
using Xunit;
using static Normeza.Controls.Scheduler.Tests.Ui;

namespace Normeza.Controls.Scheduler.Tests
{
    /// <summary>The rules the app tests rest on, each with its edge cases.</summary>
    public class RuleTests
    {
        /// <summary>Margins count shown time only: hidden hours and days outside the view add nothing (-1: not drawn).</summary>
        [Theory]
        [InlineData("Timeline week", "1.3. 17:00-2.3. 8:00", 2760, 6960)]
        [InlineData("Timeline week", "1.3. 19:00-1.3. 23:00", -1, -1)]
        [InlineData("Calendar week", "5.3. 22:00-6.3. 7:30", 0, 840)]
        public void MarginsLeaveOutHiddenHours(string mode, string span, double before, double after)
        {
            // The span uses the day.month. hour:minute form of the inline data.
            var s = Start();
            Load(s, span);
            // The mode is switched after loading, so the margins are measured in the chosen view.
            Click(mode);
            // At most one presenter is expected; SingleOrDefault gives null when the appointment
            // lies wholly in hidden time.
            var shown = All<AppointmentPresenter>(s).SingleOrDefault();
            // A negative before is the marker for an undrawn appointment; after is not read in
            // that case.
            if (before < 0)
            {
                Assert.Null(shown);
                return;
            }
            var m = shown.Margin;
            // The timeline runs time along x, so its margins sit left and right; the calendar runs
            // time along y, so they sit top and bottom.
            Assert.Equal(mode.StartsWith("Timeline") ? new Thickness(before, 0, after, 0) : new Thickness(0, before, 0, after), m);
        }

        /// <summary>
        /// Overlapping appointments (hours of 1 March, in order of begin) take separate lanes: rows in the
        /// timeline, columns in the calendar; the lanes each one covers as "first-last".
        /// </summary>
        [Theory]
        [InlineData("Timeline day", "8-12 9-10 11-13", "0-0 1-2 1-2")]
        [InlineData("Timeline day", "8-10 9-12 11-13", "0-0 1-2 0-0")]
        [InlineData("Calendar day", "8-10 10-12", "0-0 0-0")]
        [InlineData("Calendar day", "8-12 9-10 11-13", "0-0 1-2 1-2")]
        public void OverlappingAppointmentsTakeSeparateLanes(string mode, string hours, string lanes)
        {
            var s = Start();
            // Each "8-12" becomes "1.3. 8:00-1.3. 12:00": Replace turns "-" into ":00-1.3. ", and
            // the appended ":00" closes the end time.
            var loaded = Load(s, hours.Split(' ').Select(h => "1.3. " + h.Replace("-", ":00-1.3. ") + ":00").ToArray());
            Click(mode);
            bool timeline = mode.StartsWith("Timeline");
            // Presenters are matched back to the loaded appointments, so the lane string keeps the
            // order of begin rather than the order of the visual tree.
            var shown = loaded.Select(a => All<AppointmentPresenter>(s).Single(p => p.Appointment == a)).ToList();
            // The lane definitions are read from the grid holding the first presenter; all
            // presenters are taken to share it.
            var grid = (Grid)shown[0].Parent;
            int count = timeline ? grid.RowDefinitions.Count : grid.ColumnDefinitions.Count;
            Func<AppointmentPresenter, int> lane = p => timeline ? Grid.GetRow(p) : Grid.GetColumn(p);
            // The end is clamped to the lane count. Example: row 1 with a span of 5 in a grid of 3
            // rows gives min(3, 6) = 3, printed as "1-2".
            Func<AppointmentPresenter, int> end = p => Math.Min(count, lane(p) + (timeline ? Grid.GetRowSpan(p) : Grid.GetColumnSpan(p)));
            Assert.Equal(lanes, string.Join(" ", shown.Select(p => lane(p) + "-" + (end(p) - 1))));
        }

        /// <summary>The shown day ends at the last whole interval after the begin time.</summary>
        [Theory]
        [InlineData("6:00", "18:00", "0:30", "18:00", 24)]
        [InlineData("8:00", "17:30", "1:00", "17:00", 9)]
        [InlineData("0:00", "24", "1:00", "1.00:00", 24)]
        public void VisibleEndTimeIsTheLastWholeInterval(string begin, string end, string interval, string visibleEnd, int slots)
        {
            // Example: begin 8:00, end 17:30 and interval 1:00 fit nine whole hours, so the
            // visible end is 17:00. Begin 6:00, end 18:00 and interval 0:30 give 12 / 0.5 = 24
            // slots.
            var s = Start();
            Click("Timeline day");
            var menu = Menu(s);
            Driver.TypeText(Box(Picker(menu, "Intervall:")), interval);
            Driver.TypeText(Box(Picker(menu, "Beginn:")), begin);
            Driver.TypeText(Box(Picker(menu, "Ende:")), end);
            // The invariant parse reads "1.00:00" as one day, that is 24:00.
            Assert.Equal(TimeSpan.Parse(visibleEnd, CultureInfo.InvariantCulture), s.VisibleEndTime);
            Assert.Equal(slots, All<IntervalPresenter>(s).Count());
            var last = All<IntervalHeader>(Named<StackPanel>(s, "IntervalHeaderContainerTimeline")).Last();
            // The last header starts one interval before the visible end, for example 17:00 - 1:00
            // = 16:00.
            Assert.Equal(s.VisibleEndTime - s.Interval, last.Time);
        }

        /// <summary>A calendar day takes a late appointment while its shown hours reach it, up to 24:00 (-1: not drawn).</summary>
        [Theory]
        [InlineData("24", 1360, 40)]
        [InlineData("23:30", 1360, 0)]
        [InlineData("23:00", -1, -1)]
        public void CalendarDayEndingAtMidnightTakesLateAppointments(string end, double top, double bottom)
        {
            // Between the "24" and "23:30" cases only the bottom margin changes; the time after
            // the 23:30 end drops to nothing once the day ends there.
            var s = Start();
            Load(s, "1.3. 23:00-1.3. 23:30");
            Click("Calendar day");
            Driver.TypeText(Box(Picker(Menu(s), "Ende:")), end);
            // The search is limited to the single DayPresenter, so the calendar day view must
            // build exactly one.
            var shown = All<AppointmentPresenter>(All<DayPresenter>(s).Single()).SingleOrDefault();
            if (top < 0)
                Assert.Null(shown);
            else
                Assert.Equal(new Thickness(0, top, 0, bottom), shown.Margin);
        }

        /// <summary>Only the clicked series is highlighted, row and header, also after the rows are rebuilt.</summary>
        [Fact]
        public void SelectionHighlightsOnlyTheClickedSeriesOrDay()
        {
            var s = Start();
            // All rows are shown first, so every series has both a row and a header to check.
            Driver.Click(Named<CheckBox>(s, "CheckBoxCheckAll"));
            Action<string> highlighted = key =>
            {
                // Both checks compare against exactly one key; a second highlighted row or header
                // would add a comma-joined name and fail.
                Assert.Equal(key, string.Join(",", All<SeriesPresenter>(s).Where(Selected).Select(p => p.Series.Key)));
                Assert.Equal(key, string.Join(",", All<SeriesHeader>(s).Where(Selected).Select(h => h.Header)));
            };
            Func<string, SeriesPresenter> row = key => All<SeriesPresenter>(s).Single(p => (string)p.Series.Key == key);
            // Selection is tried in four ways: a header, an empty row container, an appointment's
            // border, and the header again.
            Driver.LeftMouseDown(Header(s, "Steve Samualson"));
            highlighted("Steve Samualson");
            Driver.LeftMouseDown(Named<Grid>(row("John Doe"), "AppointmentPresenterContainer"));
            highlighted("John Doe");
            Driver.LeftMouseDown(Named<Border>(All<AppointmentPresenter>(row("Richard Jameson")).First(), "Border"));
            highlighted("Richard Jameson");
            Driver.LeftMouseDown(Header(s, "James Smith"));
            highlighted("James Smith");
            // Toggling another row's box rebuilds the rows, yet the earlier selection must stay on
            // James Smith.
            Driver.Click(Box(s, "Steve Samualson"));
            highlighted("James Smith");
            Driver.LeftMouseDown(Named<Grid>(row("John Doe"), "AppointmentPresenterContainer"));
            highlighted("John Doe");
        }

        /// <summary>A person is found by the value of the grouping member, as the first grouping finds them, not by the string instance.</summary>
        [Fact]
        public void RowsAreFoundByTheValueOfTheGroupingMember()
        {
            var s = Start();
            // string.Concat builds a new instance equal to "John Doe", so the lookup cannot rest
            // on reference equality.
            string john = string.Concat("John ", "Doe");
            var added = new Appointment { GroupingMember = john, Header = "Call", Begin = new DateTime(2011, 3, 4, 8, 0, 0), End = new DateTime(2011, 3, 4, 10, 0, 0) };
            Driver.Input(() => Items(s).Add(added));
            // The list boxes stay at four, so the added appointment joins John Doe's existing row
            // instead of opening a fifth.
            Assert.Equal(4, All<ListBoxItem>(s).Count());
            Assert.Equal(5, All<AppointmentPresenter>(All<SeriesPresenter>(s).Single()).Count());
            Driver.Input(() => Items(s).Remove(added));
            Assert.Equal(4, All<AppointmentPresenter>(s).Count());
            // ShowRow and HideRow also get freshly built strings and must still find their rows by
            // value.
            Driver.Input(() => s.ShowRow(string.Concat("James ", "Smith")));
            Driver.Input(() => s.HideRow(john));
            Assert.Equal("James Smith", Rows(s));
        }

        /// <summary>Containers dropped by paging let go of their appointments; only the shown one redraws on an edit.</summary>
        [Fact]
        public void DroppedPresentersLetGoOfTheirAppointments()
        {
            var s = Start();
            var pause = (Appointment)Shown(s, "Pause").Appointment;
            // Each forward and back page drops the shown containers and builds new ones for the
            // same appointment.
            for (int i = 0; i < 6; i++)
            {
                Driver.Click(Named<Button>(s, "ButtonNextDate"));
                Driver.Click(Named<Button>(s, "ButtonPreviousDate"));
            }
            Driver.Input(() => pause.Header = "Kaffee");
            // Reads the private delegate field behind the PropertyChanged event by reflection, to
            // count its subscribers.
            var listeners = (Delegate)typeof(Appointment).GetField("PropertyChanged", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(pause);
            // Exactly one listener remains, the presenter now shown; any dropped presenter still
            // subscribed would add one per page.
            Assert.Single(listeners.GetInvocationList());
            Assert.Equal("Kaffee", Named<TextBlock>(All<AppointmentPresenter>(s).Single(p => p.Appointment == pause), "TextBlockHeader").Text);
        }

        /// <summary>Up from the first row and down from the last leave the order; first and last count shown rows only.</summary>
        [Theory]
        [InlineData("Richard Jameson James Smith Steve Samualson", "John Doe", "ButtonOrderUp", "John Doe,Richard Jameson,James Smith,Steve Samualson")]
        [InlineData("Richard Jameson James Smith Steve Samualson", "Steve Samualson", "ButtonOrderDown", "John Doe,Richard Jameson,James Smith,Steve Samualson")]
        [InlineData("Steve Samualson", "John Doe", "ButtonOrderLast", "Steve Samualson,John Doe")]
        [InlineData("Steve Samualson", "Steve Samualson", "ButtonOrderFirst", "Steve Samualson,John Doe")]
        public void RowMovesStopAtTheEnds(string alsoShown, string selected, string button, string order)
        {
            var s = Start();
            // alsoShown.Contains is a substring test on the space-joined names; John Doe's row is
            // shown from the start.
            foreach (var key in new[] { "Richard Jameson", "James Smith", "Steve Samualson" }.Where(alsoShown.Contains))
                Driver.Click(Box(s, key));
            var header = Header(s, selected);
            Driver.LeftMouseDown(header);
            Driver.Click(Named<Button>(s, button));
            Assert.Equal(order, Rows(s));
            // The moved header keeps its selection even when the move leaves the order unchanged.
            Assert.True(Selected(header));
        }

        /// <summary>
        /// Whole days count as hours and seconds are dropped: one day shows as "24:00", and 1:30:45
        /// shows as "01:30".
        /// </summary>
        [Theory]
        [InlineData("1.00:00", "24:00")]
        [InlineData("01:30:45", "01:30")]
        public void ConverterShowsHoursAndMinutes(string value, string text)
        {
            Assert.Equal(text, new TimeSpanPicker.TimeSpanConverter().Convert(TimeSpan.Parse(value, CultureInfo.InvariantCulture), typeof(string), null, CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// A bare "24" reads as one day, "8:30" as eight and a half hours, and unreadable text or
        /// null as zero.
        /// </summary>
        [Theory]
        [InlineData("24", "1.00:00")]
        [InlineData("8:30", "08:30")]
        [InlineData("Mittag", "00:00")]
        [InlineData(null, "00:00")]
        public void ConverterReadsTypedTimes(string text, string value)
        {
            Assert.Equal(TimeSpan.Parse(value, CultureInfo.InvariantCulture), new TimeSpanPicker.TimeSpanConverter().ConvertBack(text, typeof(TimeSpan), null, CultureInfo.CurrentCulture));
        }

        /// <summary>A step past Maximum gives Minimum, a step below Minimum gives Maximum (interval 00:05..12:00, end 00:00..24:00).</summary>
        [Theory]
        [InlineData("Intervall:", "0:05", SpinDirection.Decrease, "12:00")]
        [InlineData("Intervall:", "11:59", SpinDirection.Increase, "12:00")]
        [InlineData("Beginn:", "0:01", SpinDirection.Decrease, "00:00")]
        public void PickerWrapsAtItsLimits(string header, string typed, SpinDirection direction, string shown)
        {
            // Example: interval 0:05 stepped down falls below its minimum and shows the maximum
            // 12:00; 11:59 stepped up reaches exactly 12:00; Beginn 0:01 stepped down reaches
            // 00:00 without passing its minimum.
            var s = Start();
            var picker = Picker(Menu(s), header);
            Driver.TypeText(Box(picker), typed);
            Driver.Spin(Named<ButtonSpinner>(picker, "ButtonSpinner"), direction);
            Assert.Equal(shown, Box(picker).Text);
        }

        /// <summary>Typed intervals outside Minimum..Maximum are kept within them, in the box and in the scheduler.</summary>
        [Theory]
        [InlineData("0:01", "00:05", 5)]
        [InlineData("13", "12:00", 720)]
        [InlineData("Mittag", "00:05", 5)]
        public void PickerKeepsTypedValuesWithinItsLimits(string typed, string shown, int minutes)
        {
            // "13" reads as thirteen hours and is lowered to 12:00; "Mittag" reads as zero and is
            // raised to 00:05, as the interval in the scheduler shows.
            var s = Start();
            var picker = Picker(Menu(s), "Intervall:");
            Driver.TypeText(Box(picker), typed);
            Assert.Equal(shown, Box(picker).Text);
            Assert.Equal(TimeSpan.FromMinutes(minutes), s.Interval);
        }
    }
}
