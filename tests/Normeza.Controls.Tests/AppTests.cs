/*
 * Drives the test app's Page end to end. Each test builds a fresh Page, whose scheduler starts on
 * the timeline week of 28 February 2011 with the rows "Zeile 1" to "Zeile 7" hidden. The tests
 * then act through Driver clicks, mouse downs, typing, spins and wheel turns, and read back
 * headers, rows, margins, visual states and raised events. Page helpers such as All, Find, Named,
 * Row, Header, Margins and States search the visual tree. Most tests first click CheckAll, so that
 * every row is drawn before appointments are inspected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Normeza.Controls.Testing;
using SilverlightStandIn;
using Xunit;

namespace Normeza.Controls.Tests
{
    /// <summary>One test for each thing a user does with the scheduler of app Normeza.Controls.Testing, through its page and the stand-in's driver.</summary>
    public class AppTests
    {
        /// <summary>
        /// The seven row keys in their default order, shared by the checks on list boxes, headers
        /// and rows.
        /// </summary>
        static readonly string[] Zeilen = Enumerable.Range(1, 7).Select(i => "Zeile " + i).ToArray();

        [Fact]
        public void StartShowsTheTimelineWeekWithHiddenRows()
        {
            var page = new Page();
            Assert.Equal("28 February - 6 March 2011", page.CurrentDate);
            Assert.Contains("ViewModes=TimeLine", Driver.CurrentStates(page.Scheduler));
            var days = page.All<DayHeader>().ToList();
            Assert.Equal(7, days.Count);
            // Each day header is 24 slots of 60 wide.
            Assert.All(days, d => Assert.Equal(24 * 60, d.Width));
            Assert.Equal("Monday 28.02.2011 Sunday 6.03.2011", string.Join(" ", new[] { days[0], days[6] }.SelectMany(Driver.Descendants).OfType<TextBlock>().Select(t => t.Text)));
            var slots = page.All<IntervalHeader>().Select(h => string.Join(":", Driver.Descendants(h).OfType<TextBlock>().Select(t => t.Text))).ToList();
            Assert.Equal(7 * 24, slots.Count);
            // Each header's text blocks are joined with ":". Slots run in half hours from 6:00, so
            // slot 23 is 17:30 and slot 24 starts the next day at 6:00 again.
            Assert.Equal(new[] { " 6:00", " 6:30", "17:30", " 6:00" }, new[] { slots[0], slots[1], slots[23], slots[24] });
            Assert.Equal(Zeilen, page.ListBoxes.Select(c => (string)c.Content));
            Assert.All(page.ListBoxes, c => Assert.False(c.IsChecked));
            Assert.False(page.CheckAll.IsChecked);
            // With no row checked, no series presenter or interval cell is built.
            Assert.Empty(page.All<DataSeriesPresenter>());
            Assert.Empty(page.All<IntervalCell>());
        }

        [Fact]
        public void CheckBoxesShowRowsWithPlacedAppointments()
        {
            var page = new Page();
            Driver.Click(page.CheckAll);
            Assert.Equal(Zeilen, page.Headers);
            Assert.Equal(Zeilen, page.Rows);
            Assert.True(page.CheckAll.IsChecked);
            Assert.Equal(7 * 24, Driver.Descendants(page.Row("Zeile 1")).OfType<IntervalCell>().Count(c => c.Width == 60));
            // Each pair is a presenter's before and after margin. With the appointment's own width
            // they fill the week's 7 * 24 * 60 = 10080, so 1440 + 7200 leaves 1440 for Zeile 1.
            Assert.Equal("1440,7200", page.Margins("Zeile 1"));
            Assert.Equal("1080,8280", page.Margins("Zeile 4"));
            Assert.Equal("2520,6840", page.Margins("Zeile 5"));
            // 4:00-10:00 and 10:00-16:00 only touch: one lane for both.
            Assert.Equal("1440,8160 1920,7440", page.Margins("Zeile 3"));
            Assert.All(page.Appointments("Zeile 3"), a => Assert.Equal(0, Grid.GetRow(a)));
            // The tooltip on the border shows the begin and end times.
            Assert.Equal("4:00 - 10:00", ToolTipService.GetToolTip(page.Find<Border>(page.Appointments("Zeile 3")[0], "Border")));

            Driver.Click(page.ListBox("Zeile 2"));
            Assert.Equal(Zeilen.Except(new[] { "Zeile 2" }), page.Headers);
            Assert.Equal(Zeilen.Except(new[] { "Zeile 2" }), page.Rows);
            // With some rows checked and some not, CheckAll becomes indeterminate, which reads as
            // null.
            Assert.Null(page.CheckAll.IsChecked);

            Driver.Click(page.ListBox("Zeile 2"));
            Assert.Equal(Zeilen, page.Rows);
            Assert.True(page.CheckAll.IsChecked);

            // Clicking a checked CheckAll unchecks every row and hides them all.
            Driver.Click(page.CheckAll);
            Assert.Empty(page.Headers);
            Assert.Empty(page.Rows);
            Assert.False(page.CheckAll.IsChecked);
            Assert.All(page.ListBoxes, c => Assert.False(c.IsChecked));
        }

        [Theory]
        [InlineData("Calendar day", 1, 40, "Calendar", "1 March 2011")]
        [InlineData("Calendar week", 7, 40, "Calendar", "28 February - 6 March 2011")]
        [InlineData("Calendar work week", 5, 40, "Calendar", "28 February - 4 March 2011")]
        [InlineData("Timeline day", 1, 60, "TimeLine", "1 March 2011")]
        [InlineData("Timeline week", 7, 60, "TimeLine", "28 February - 6 March 2011")]
        [InlineData("Timeline work week", 5, 60, "TimeLine", "28 February - 4 March 2011")]
        public void ModeButtonsSwitchTheView(string button, int days, double cell, string state, string text)
        {
            var page = new Page();
            Driver.Click(page.CheckAll);
            // A different mode is clicked first, so that the tested button causes a real switch
            // even when it names the mode already shown.
            page.Click(button == "Calendar day" ? "Timeline week" : "Calendar day");
            page.Click(button);
            Assert.Equal(days, page.All<DayHeader>().Count());
            Assert.Equal(days * 24, page.All<IntervalHeader>().Count(h => h.Width == cell));
            Assert.Equal(days * 24, Driver.Descendants(page.Row("Zeile 6")).OfType<IntervalCell>().Count(c => c.Width == cell));
            Assert.Equal("ViewModes=" + state, Page.States(page.Scheduler));
            Assert.Equal(text, page.CurrentDate);
            // Zeile 6, 1 Mar 8:00-16:00: 4 slots after 6:00 and before 18:00 of 1 Mar, across the time axis.
            double before = ((days == 1 ? 0 : 24) + 4) * cell, after = ((days == 1 ? 0 : (days - 2) * 24) + 4) * cell;
            // Example for the calendar week: before = (24 + 4) * 40 = 1120 and after = (5 * 24 +
            // 4) * 40 = 4960; for the timeline day both are 4 * 60 = 240.
            Assert.Equal(state == "TimeLine" ? new Thickness(before, 0, after, 0) : new Thickness(0, before, 0, after), page.Appointments("Zeile 6")[0].Margin);

            Driver.RightMouseDown(page.Scheduler);
            // The right click opens the context menu, whose row copy item is shown only in the
            // timeline.
            Assert.Equal(state == "TimeLine" ? Visibility.Visible : Visibility.Collapsed, page.Label("Zeile kopieren").Visibility);
        }

        [Fact]
        public void NextPreviousAndDatePickerMoveTheDate()
        {
            var page = new Page();
            // In the week view the buttons move by seven days.
            page.Click("ButtonNextDate");
            Assert.Equal("7 - 13 March 2011", page.CurrentDate);
            page.Click("ButtonPreviousDate");
            page.Click("ButtonPreviousDate");
            Assert.Equal("21 - 27 February 2011", page.CurrentDate);
            page.Click("Timeline day");
            page.Click("ButtonPreviousDate");
            Assert.Equal("21 February 2011", page.CurrentDate);
            // The work week from 21 February, moved forward, shows 28 February to 4 March.
            page.Click("Calendar work week");
            page.Click("ButtonNextDate");
            Assert.Equal("28 February - 4 March 2011", page.CurrentDate);
            // Picking Friday 30 December shows that work week; the full week then runs across the
            // new year.
            Driver.PickDate(page.Named<DatePicker>("DatePicker"), new DateTime(2011, 12, 30));
            Assert.Equal("26 - 30 December 2011", page.CurrentDate);
            page.Click("Calendar week");
            Assert.Equal("26 December 2011 - 1 January 2012", page.CurrentDate);
        }

        [Fact]
        public void ClicksSelectAppointmentsAndRows()
        {
            var page = new Page();
            var changes = new List<string>();
            // Each change is recorded as "new<-old" grouping keys; Key gives "" for null.
            page.Scheduler.SelectedItemChanged += (s, e) => changes.Add(Key(e.NewValue) + "<-" + Key(e.OldValue));
            Driver.Click(page.CheckAll);
            var first = page.Appointments("Zeile 1")[0];
            Driver.LeftMouseDown(page.Find<Border>(first, "Border"));
            Assert.Equal("Selected Selected Selected", Page.States(first, page.Row("Zeile 1"), page.Header("Zeile 1")));
            Assert.Same(first.Appointment, page.Scheduler.SelectedItem);

            var second = page.Appointments("Zeile 2")[0];
            Driver.LeftMouseDown(page.Find<Border>(second, "Border"));
            Assert.Equal("Normal Normal Normal", Page.States(first, page.Row("Zeile 1"), page.Header("Zeile 1")));
            Assert.Equal("Selected Selected Selected", Page.States(second, page.Row("Zeile 2"), page.Header("Zeile 2")));

            // A click on an empty cell clears SelectedItem but still selects row 3 and its header.
            Driver.LeftMouseDown(page.Find<IntervalCell>(page.Row("Zeile 3")));
            Assert.Null(page.Scheduler.SelectedItem);
            Assert.Equal("Normal Normal Selected Selected", Page.States(second, page.Row("Zeile 2"), page.Row("Zeile 3"), page.Header("Zeile 3")));

            Driver.LeftMouseDown(page.Header("Zeile 5"));
            Assert.Equal("Normal Selected Selected", Page.States(page.Header("Zeile 3"), page.Row("Zeile 5"), page.Header("Zeile 5")));
            // The header click adds no entry, because SelectedItem was already null and stays
            // null.
            Assert.Equal(new[] { "Zeile 1<-", "Zeile 2<-Zeile 1", "<-Zeile 2" }, changes);
        }

        static string Key(IAppointment appointment) { return appointment == null ? "" : (string)appointment.GroupingMember; }

        [Fact]
        public void HeaderDeleteButtonHidesTheRow()
        {
            var page = new Page();
            Driver.Click(page.CheckAll);
            Driver.Click(page.Find<Button>(page.Header("Zeile 3"), "ButtonDelete"));
            Assert.Equal(Zeilen.Except(new[] { "Zeile 3" }), page.Headers);
            Assert.Equal(Zeilen.Except(new[] { "Zeile 3" }), page.Rows);
            // Deleting through the header also unchecks the row's box, so CheckAll turns
            // indeterminate.
            Assert.False(page.ListBox("Zeile 3").IsChecked);
            Assert.Null(page.CheckAll.IsChecked);
        }

        [Fact]
        public void OrderButtonsMoveTheSelectedRowAndHeader()
        {
            var page = new Page();
            Driver.Click(page.CheckAll);
            Driver.LeftMouseDown(page.Header("Zeile 3"));
            // Example: Up swaps 3 with 2 (1 3 2). Down twice gives 1 2 3, then 1 2 4 3. First
            // moves 3 to the top, and Last to the bottom.
            page.Click("ButtonOrderUp");
            Assert.Equal("1 3 2 4 5 6 7", Order(page));
            page.Click("ButtonOrderDown");
            page.Click("ButtonOrderDown");
            Assert.Equal("1 2 4 3 5 6 7", Order(page));
            page.Click("ButtonOrderFirst");
            Assert.Equal("3 1 2 4 5 6 7", Order(page));
            page.Click("ButtonOrderLast");
            Assert.Equal("1 2 4 5 6 7 3", Order(page));
            Assert.Equal("Selected", Page.States(page.Row("Zeile 3")));
        }

        /// <summary>The row order as the headers show it, checked against the rows' order.</summary>
        static string Order(Page page)
        {
            Assert.Equal(page.Headers, page.Rows);
            // Substring(6) drops "Zeile " and leaves the row number.
            return string.Join(" ", page.Headers.Select(h => h.Substring(6)));
        }

        [Fact]
        public void ContextMenuEnablesItemsForAnAppointmentAndRaisesEvents()
        {
            var page = new Page();
            var raised = new List<string>();
            page.Scheduler.OnCopyClicked += (s, e) => raised.Add("copy");
            page.Scheduler.OnPasteClicked += (s, e) => raised.Add("paste");
            page.Scheduler.OnDeleteClicked += (s, e) => raised.Add("delete");
            string[] items = { "Eintrag kopieren", "Tag kopieren", "Zeile kopieren", "Einfügen", "Tag löschen", "Zeitraum löschen" };
            Func<string, bool> enabled = i => ((Control)page.Label(i)).IsEnabled;
            Driver.Click(page.CheckAll);
            var border = page.Find<Border>(page.Appointments("Zeile 2")[0], "Border");
            Driver.RightMouseDown(border);
            // On an appointment, both copy items for the entry and the day and both delete items
            // are enabled; row copy and paste are not.
            Assert.Equal(new[] { true, true, false, false, true, true }, items.Select(enabled));
            Driver.RightMouseDown(page.Row("Zeile 1"));
            Assert.Single(page.All<ContextMenu>(), m => m.IsOpen);
            // A right click on an empty row area opens a single menu with every item disabled.
            Assert.DoesNotContain(true, items.Select(enabled));
            // The menu is reopened on the border before each item. Copy items raise OnCopyClicked,
            // delete items raise OnDeleteClicked, and the disabled paste item raises nothing.
            foreach (var item in new[] { "Tag kopieren", "Zeitraum löschen", "Eintrag kopieren", "Tag löschen", "Einfügen" })
            {
                Driver.RightMouseDown(border);
                page.Click(item);
            }
            Assert.Equal(new[] { "copy", "delete", "copy", "delete" }, raised);
            // The click on the disabled paste item leaves the menu open.
            Assert.Single(page.All<ContextMenu>());
            // Nothing in Normeza.Controls enables the paste item; once enabled, it raises OnPasteClicked and closes the menu.
            page.Scheduler.ELEMENT_MenuItemPaste.IsEnabled = true;
            page.Click("Einfügen");
            Assert.Equal("paste", raised.Last());
            Assert.Empty(page.All<ContextMenu>());
        }

        [Fact]
        public void MenuSettingsSizeTheGridAndRebuildIt()
        {
            var page = new Page();
            Driver.Click(page.CheckAll);
            var viewport = page.Named<ScrollViewer>("ScrollViewerDataSeriesContainer");
            Driver.RightMouseDown(page.Scheduler);
            Driver.Click(MenuBox(page, "Intervallbreite automatisch anpassen"));
            Assert.True(page.Scheduler.AutoSizeIntervalWidth);
            // The automatic width is the viewport width over the week's 168 slots, rounded down.
            double cell = Math.Floor(viewport.ViewportWidth / (7 * 24));
            Assert.True(cell > 0 && cell < 60);
            Assert.Equal(new[] { cell }, page.All<IntervalHeader>().Select(h => h.Width).Concat(page.All<IntervalCell>().Select(c => c.Width)).Distinct());
            // Zeile 1 keeps 24 slots before and 120 after, now in the automatic width.
            Assert.Equal(24 * cell + "," + 5 * 24 * cell, page.Margins("Zeile 1"));

            Driver.RightMouseDown(page.Scheduler);
            Driver.Click(MenuBox(page, "Zeilenhöhe automatisch anpassen"));
            Assert.Equal(new[] { Math.Floor(viewport.ViewportHeight / 7) }, page.RowHeights);
            Driver.Click(page.ListBox("Zeile 7"));
            // Hiding Zeile 7 spreads the height over six rows instead of seven.
            Assert.Equal(new[] { Math.Floor(viewport.ViewportHeight / 6) }, page.RowHeights);

            Driver.Click(MenuBox(page, "Intervallbreite automatisch anpassen"));
            Assert.False(page.Scheduler.AutoSizeIntervalWidth);
            Driver.TypeText(Box(page, "Intervall:"), "1:00");
            Driver.TypeText(Box(page, "Beginn:"), "8");
            Driver.TypeText(Box(page, "Ende:"), "17:30");
            Assert.Equal(new[] { TimeSpan.FromHours(1), TimeSpan.FromHours(8), new TimeSpan(17, 30, 0) },
                new[] { page.Scheduler.Interval, page.Scheduler.StartTime, page.Scheduler.EndTime });
            var slots = page.All<IntervalHeader>().ToList();
            // With a 1:00 interval from 8:00 to 17:30, each day shows the nine whole hours 8 to
            // 16, so 7 * 9 = 63 slots, and slot 8 starts at 16:00.
            Assert.Equal(new[] { 7 * 9, 8, 16 }, new[] { slots.Count, slots[0].Date.Hour, slots[8].Date.Hour });
            // Example: 540 = 9 slots of 28 February at 60; then come the eight slots from 8:00 to
            // 16:00 and 46 after, so 9 + 8 + 46 = 63.
            Assert.Equal("540,2760", page.Margins("Zeile 6"));
        }

        /// <summary>The check box in a menu item's header: the user clicks the box, not the item.</summary>
        static CheckBox MenuBox(Page page, string text)
        {
            return page.All<CheckBox>().First(c => ((string)c.Content).Trim() == text);
        }

        static TextBox Box(Page page, string header)
        {
            return page.Find<TextBox>(page.All<TimeSpanPicker>().First(p => p.Header == header));
        }

        [Fact]
        public void TimePickerStepsWrapsParsesAndClamps()
        {
            var page = new Page();
            Driver.RightMouseDown(page.Scheduler);
            var picker = page.All<TimeSpanPicker>().First(p => p.Header == "Intervall:");
            var box = page.Find<TextBox>(picker);
            Assert.Equal("00:30", box.Text);
            // One step of the spinner is one minute, 00:30 to 00:31, and the scheduler's interval
            // follows.
            Driver.Spin(page.Find<ButtonSpinner>(picker), SpinDirection.Increase);
            Assert.Equal("00:31", box.Text);
            Assert.Equal(TimeSpan.FromMinutes(31), page.Scheduler.Interval);
            // Each wheel delta of -120 steps down one minute: 31 to 29.
            Driver.Wheel(box, -120);
            Driver.Wheel(box, -120);
            Assert.Equal("00:29", box.Text);
            Driver.TypeText(box, "6:00");
            // Here 6:00 is the interval's maximum: a step up wraps to the minimum 00:05, and
            // typing 8:30 is lowered to 06:00.
            Driver.Wheel(box, 120);
            Assert.Equal("00:05", box.Text);
            Driver.TypeText(box, "8:30");
            Assert.Equal("06:00", box.Text);

            Driver.TypeText(Box(page, "Beginn:"), "8:30");
            // "24" is read as one day and shown as 24:00.
            Driver.TypeText(Box(page, "Ende:"), "24");
            Assert.Equal("24:00", Box(page, "Ende:").Text);
            Assert.Equal(new[] { new TimeSpan(8, 30, 0), TimeSpan.FromDays(1) }, new[] { page.Scheduler.StartTime, page.Scheduler.EndTime });
            // Unreadable text reads as zero and sets the start time to zero.
            Driver.TypeText(Box(page, "Beginn:"), "kaffee");
            Assert.Equal("00:00", Box(page, "Beginn:").Text);
            Assert.Equal(TimeSpan.Zero, page.Scheduler.StartTime);
        }

        [Fact]
        public void AppointmentDeleteButtonRaisesOnDeleteClicked()
        {
            var page = new Page();
            int deletes = 0;
            page.Scheduler.OnDeleteClicked += (s, e) => deletes++;
            Driver.Click(page.CheckAll);
            Driver.Click(page.Find<Button>(page.Appointments("Zeile 6")[0], "ButtonDelete"));
            Assert.Equal(1, deletes);
        }

        [Fact]
        public void CollectionChangesAndPropertyChangesRedraw()
        {
            var page = new Page();
            Driver.Click(page.CheckAll);
            var extra = new Zeitdatensatz { GroupingMember = "Zeile 1", Begin = Page.At("2011-03-03 08:00"), End = Page.At("2011-03-03 10:00") };
            var newRow = new Zeitdatensatz { GroupingMember = "Zeile 8", Begin = Page.At("2011-03-01 08:00"), End = Page.At("2011-03-01 10:00") };
            Driver.Input(() => { page.Items.Add(extra); page.Items.Add(newRow); });
            // Example: 3 March 8:00 lies after 3 days of 24 slots plus 4 slots from 6:00, so (72 +
            // 4) * 60 = 4560 before and (168 - 76 - 4) * 60 = 5280 after.
            Assert.Equal("1440,7200 4560,5280", page.Margins("Zeile 1"));
            // The new row's box starts unchecked, so CheckAll turns indeterminate.
            Assert.False(page.ListBox("Zeile 8").IsChecked);
            Assert.Null(page.CheckAll.IsChecked);
            Driver.Click(page.ListBox("Zeile 8"));
            Assert.Equal("Zeile 8", page.Headers.Last());

            Driver.Input(() => { extra.Begin = Page.At("2011-03-03 09:00"); extra.Header = "neu"; });
            // A begin of 9:00 adds two half-hour slots before: 78 * 60 = 4680.
            Assert.Equal("4680,5280", page.Margins("Zeile 1").Split(' ')[1]);
            Assert.Equal("neu", page.Find<TextBlock>(page.Appointments("Zeile 1")[1], "TextBlockHeader").Text);

            Driver.Input(() => { page.Items.Remove(extra); page.Items.Remove(newRow); });
            Assert.Equal("1440,7200", page.Margins("Zeile 1"));
            Assert.Equal(Zeilen, page.Headers);
            Assert.Equal(7, page.ListBoxes.Count);
            // The indexer replaces Zeile 1's only original appointment with extra, and the row
            // redraws with extra alone.
            Driver.Input(() => page.Items[page.Items.IndexOf(page.Row("Zeile 1").DataSeries[0])] = extra);
            Assert.Equal("4680,5280", page.Margins("Zeile 1"));
            // Clearing the row's own series removes its presenters.
            Driver.Input(() => page.Row("Zeile 1").DataSeries.Clear());
            Assert.Empty(page.Appointments("Zeile 1"));

            // Clearing Items removes every row and list box; a row added afterwards starts
            // unchecked.
            Driver.Input(() => page.Items.Clear());
            Assert.Empty(page.Rows);
            Assert.Empty(page.ListBoxes);
            Driver.Input(() => page.Items.Add(newRow));
            Assert.False(page.ListBox("Zeile 8").IsChecked);
        }

        [Fact]
        public void ExceptionFromAnInputIsReportedThroughTheHtmlPage()
        {
            var page = new Page();
            // The handler throws a message containing double quotes, so the report's quoting can
            // be checked.
            page.Scheduler.OnDeleteClicked += (s, e) => { throw new InvalidOperationException("Kaputt \"hier\""); };
            Driver.Click(page.CheckAll);
            var error = new StringWriter();
            var before = Console.Error;
            // Console.Error is redirected to capture the report and is restored in finally even
            // when the click throws.
            Console.SetError(error);
            try
            {
                Driver.Click(page.Find<Button>(page.Appointments("Zeile 1")[0], "ButtonDelete"));
            }
            finally
            {
                Console.SetError(before);
            }
            // The report is a single line, and the double quotes of the message come out as single
            // quotes.
            Assert.StartsWith("HtmlPage.Window.Eval: throw new Error(\"Unhandled Error in Silverlight Application Kaputt 'hier'", error.ToString());
            Assert.DoesNotContain("\n", error.ToString().TrimEnd());
        }
    }
}
