/*
 * Tests that build a fresh Page per case, change its items or scheduler settings inside
 * Driver.Input, act through Driver clicks, typing and spins, then compare what is drawn as
 * strings, counts and widths. Helper.GetMonday and the picker's TimeSpanConverter are called
 * directly. No state is shared between cases.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using Normeza.Controls.Testing;
using SilverlightStandIn;
using Xunit;

namespace Normeza.Controls.Tests
{
    /// <summary>The rules that the app tests rest on, each with its edge cases.</summary>
    public class RuleTests
    {
        /// <summary>An appointment in a new row of the week of 28 Feb 2011, 06:00 to the end time in 30-minute slots of 60 px ("": not drawn).</summary>
        [Theory]
        [InlineData("2011-02-28 06:00", "2011-03-06 18:00", "18:00", "0,0")]
        [InlineData("2011-02-27 10:00", "2011-02-28 08:00", "18:00", "0,9840")]
        [InlineData("2011-03-06 10:00", "2011-03-07 08:00", "18:00", "9120,0")]
        [InlineData("2011-03-03 19:00", "2011-03-05 05:00", "18:00", "5760,2880")]
        [InlineData("2011-03-01 19:00", "2011-03-02 05:00", "18:00", "")]
        [InlineData("2011-02-28 17:40", "2011-03-01 10:00", "17:45", "1380,7800")]
        public void MarginsLeaveOutTheHiddenHoursBeforeAndAfter(string begin, string end, string endTime, string margins)
        {
            // Slots are 60 px for 30 minutes, so 06:00 to 18:00 gives 24 slots, 1440 px per day
            // and 10080 px per week. An item ending Mon 08:00 covers 240 px, leaving a right
            // margin of 10080 - 240 = 9840.
            var page = new Page();
            Driver.Input(() =>
            {
                // With an end time of 17:45 the visible day stops at 17:30, which gives 1380 px
                // per day. A begin of 17:40 is then hidden and counts as the next day's start:
                // left margin 1380. An end of Tue 10:00 is at 1380 + 480 = 1860, so the right
                // margin is 9660 - 1860 = 7800.
                page.Scheduler.EndTime = TimeSpan.Parse(endTime, CultureInfo.InvariantCulture);
                page.Items.Add(new Zeitdatensatz { GroupingMember = "Neu", Begin = Page.At(begin), End = Page.At(end) });
            });
            // Clicking the row's list box makes the "Neu" row shown before its margins are read.
            // An item lying wholly in hidden hours, such as 19:00 to 05:00, yields an empty
            // string.
            Driver.Click(page.ListBox("Neu"));
            Assert.Equal(margins, page.Margins("Neu"));
        }

        /// <summary>Appointments on 1 Mar given as "begin-end" hours; the lanes each one covers as "first-last".</summary>
        [Theory]
        [InlineData("9-12 10-11 13-14", 2, "0-0 1-1 0-1")]
        [InlineData("9-10 9-10 9-10", 3, "0-0 1-1 2-2")]
        [InlineData("9-11 10-12 11-13", 3, "0-0 1-2 0-0")]
        [InlineData("9-13 10-11 11-12", 3, "0-0 1-2 1-2")]
        [InlineData("9-10 9.5-11 10.5-12 11.5-13", 3, "0-0 1-2 0-0 1-2")]
        public void OverlappingAppointmentsGetSeparateLanes(string spans, int lanes, string expected)
        {
            var page = new Page();
            // Hours are parsed with the invariant culture, so "9.5" becomes 09:30 on 1 Mar
            // whatever the current culture is.
            var items = spans.Split(' ').Select(s => s.Split('-').Select(h => new DateTime(2011, 3, 1).AddHours(double.Parse(h, CultureInfo.InvariantCulture))).ToArray())
                .Select(t => new Zeitdatensatz { GroupingMember = "Neu", Begin = t[0], End = t[1] }).ToList();
            Driver.Input(() => items.ForEach(page.Items.Add));
            Driver.Click(page.ListBox("Neu"));
            // The lane count is read as the number of row definitions in the row's
            // AppointmentPresenterContainer grid.
            Assert.Equal(lanes, page.Find<Grid>(page.Row("Neu"), "AppointmentPresenterContainer").RowDefinitions.Count);
            var shown = page.Appointments("Neu");
            // Each item is matched to its single presenter. Its lanes are written as first row to
            // last row, with the span capped at the lane count. In "9-12 10-11 13-14", 13-14
            // overlaps nothing and spans both lanes, giving "0-1".
            Assert.Equal(expected, string.Join(" ", items.Select(i => shown.Single(a => a.Appointment == i))
                .Select(a => Grid.GetRow(a) + "-" + (Math.Min(Grid.GetRow(a) + Grid.GetRowSpan(a), lanes) - 1))));
        }

        /// <summary>
        /// The visible end is the last whole interval boundary. For example, 08:00 to 17:30 in 1 h
        /// steps ends at 17:00 with 9 slots, which means 63 interval headers and 540 px per day
        /// header.
        /// </summary>
        [Theory]
        [InlineData("06:00", "18:00", "00:30", "18:00", 24)]
        [InlineData("08:00", "17:30", "01:00", "17:00", 9)]
        [InlineData("00:00", "1.00:00", "01:00", "1.00:00", 24)]
        public void VisibleEndTimeEndsTheLastWholeInterval(string start, string end, string interval, string visibleEnd, int slots)
        {
            var page = new Page();
            Driver.Input(() =>
            {
                page.Scheduler.Interval = TimeSpan.Parse(interval, CultureInfo.InvariantCulture);
                page.Scheduler.StartTime = TimeSpan.Parse(start, CultureInfo.InvariantCulture);
                page.Scheduler.EndTime = TimeSpan.Parse(end, CultureInfo.InvariantCulture);
            });
            Assert.Equal(TimeSpan.Parse(visibleEnd, CultureInfo.InvariantCulture), page.Scheduler.VisibleEndTime);
            Assert.Equal(7 * slots, page.All<IntervalHeader>().Count());
            Assert.All(page.All<DayHeader>(), d => Assert.Equal(slots * 60, d.Width));
        }

        /// <summary>
        /// GetMonday keeps the time of day. Sunday counts as the last day of the week, so 6 Mar
        /// maps to 28 Feb, and 1 Mar 2012 maps back across 29 Feb to 27 Feb.
        /// </summary>
        [Theory]
        [InlineData("2011-02-28 10:30", "2011-02-28 10:30")]
        [InlineData("2011-03-01 00:00", "2011-02-28 00:00")]
        [InlineData("2011-03-05 23:59", "2011-02-28 23:59")]
        [InlineData("2011-03-06 10:00", "2011-02-28 10:00")]
        [InlineData("2012-03-01 12:00", "2012-02-27 12:00")]
        public void GetMondayGivesTheMondayOfTheWeekEndingOnSunday(string date, string monday)
        {
            Assert.Equal(Page.At(monday), Helper.GetMonday(Page.At(date)));
        }

        /// <summary>Typed text as the picker reads it (ConvertBack) and then shows it (Convert).</summary>
        [Theory]
        [InlineData("24", "24:00")]
        [InlineData("8:30", "08:30")]
        [InlineData("halb neun", "00:00")]
        [InlineData(null, "00:00")]
        public void TimeSpanConverterReadsAndShowsTimes(string text, string shown)
        {
            // ConvertBack reads the typed text and Convert shows the result. Text that cannot be
            // read and null both come back as 00:00, while "24" stays 24:00.
            var converter = new TimeSpanPicker.TimeSpanConverter();
            object value = converter.ConvertBack(text, typeof(TimeSpan), null, CultureInfo.CurrentCulture);
            Assert.Equal(shown, converter.Convert(value, typeof(string), null, CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// At the Minimum 0:05 a decrease jumps to the Maximum 06:00. From 5:59 an increase stops
        /// at 06:00, and from 0:06 a decrease stops at 00:05.
        /// </summary>
        [Theory]
        [InlineData("0:05", SpinDirection.Decrease, "06:00")]
        [InlineData("5:59", SpinDirection.Increase, "06:00")]
        [InlineData("0:06", SpinDirection.Decrease, "00:05")]
        public void PickerStepsWrapAtTheBounds(string text, SpinDirection direction, string shown)
        {
            var page = new Page();
            // The picker is only looked for after a right mouse press on the scheduler, and it is
            // found by its header "Intervall:".
            Driver.RightMouseDown(page.Scheduler);
            var timePicker = page.All<TimeSpanPicker>().First(p => p.Header == "Intervall:");
            Driver.TypeText(page.Find<TextBox>(timePicker), text);
            Driver.Spin(page.Find<ButtonSpinner>(timePicker), direction);
            Assert.Equal(shown, page.Find<TextBox>(timePicker).Text);
        }

        /// <summary>Typed values outside Minimum..Maximum (5 minutes .. 6 hours) are kept in, also in the scheduler's Interval.</summary>
        [Theory]
        [InlineData("0:01", "00:05")]
        [InlineData("nix", "00:05")]
        public void PickerKeepsTypedValuesWithinTheBounds(string text, string shown)
        {
            var page = new Page();
            Driver.RightMouseDown(page.Scheduler);
            var box = page.Find<TextBox>(page.All<TimeSpanPicker>().First(p => p.Header == "Intervall:"));
            Driver.TypeText(box, text);
            Assert.Equal(shown, box.Text);
            // The clamped value must also reach the scheduler's Interval, not only the text box.
            Assert.Equal(TimeSpan.Parse(shown, CultureInfo.InvariantCulture), page.Scheduler.Interval);
        }

        /// <summary>
        /// The up button on the first row, the down button on the last row, and the first button
        /// with nothing selected must all leave the order 1 to 7 unchanged.
        /// </summary>
        [Theory]
        [InlineData("Zeile 1", "ButtonOrderUp")]
        [InlineData("Zeile 7", "ButtonOrderDown")]
        [InlineData(null, "ButtonOrderFirst")]
        public void RowsStayAtTheEnds(string selected, string button)
        {
            var page = new Page();
            // Checking all first shows every row, so headers and rows can be compared one to one.
            Driver.Click(page.CheckAll);
            if (selected != null)
                Driver.LeftMouseDown(page.Header(selected));
            page.Click(button);
            Assert.Equal(page.Headers, page.Rows);
            // Substring(6) drops the six characters of "Zeile " and leaves only the row number.
            Assert.Equal("1 2 3 4 5 6 7", string.Join(" ", page.Headers.Select(h => h.Substring(6))));
        }

        /// <summary>A click on the indeterminate check-all box hides all rows.</summary>
        [Fact]
        public void CheckAllBoxClickedWhenIndeterminateHidesAllRows()
        {
            var page = new Page();
            // Clicking one row's box leaves a mix of checked and unchecked rows, which puts
            // check-all in the indeterminate (null) state.
            Driver.Click(page.ListBox("Zeile 2"));
            Assert.Null(page.CheckAll.IsChecked);
            // From the indeterminate state the click must go to false, not true.
            Driver.Click(page.CheckAll);
            Assert.False(page.CheckAll.IsChecked);
            Assert.Empty(page.Rows);
            Assert.DoesNotContain(page.ListBoxes, c => c.IsChecked == true);
        }

        /// <summary>Edits of a shown appointment redraw it without piling up listeners (each used to double them).</summary>
        [Fact]
        public void EditsRedrawWithoutPilingUpListeners()
        {
            var page = new Page();
            Driver.Click(page.CheckAll);
            var item = (Zeitdatensatz)page.Items[0];
            for (int i = 0; i < 12; i++)
                Driver.Input(() => item.Description = "Text " + i);
            Assert.Equal("Text 11", page.Find<TextBlock>(page.Appointments("Zeile 1")[0], "TextBlockDescription").Text);
            // Reflection reads the delegate behind the PropertyChanged event field. One or two
            // entries are allowed, whereas a count that grew with each of the 12 edits would lie
            // far above 2.
            var listeners = (Delegate)typeof(Zeitdatensatz).GetField("PropertyChanged", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(item);
            Assert.InRange(listeners.GetInvocationList().Length, 1, 2);
        }
    }
}
