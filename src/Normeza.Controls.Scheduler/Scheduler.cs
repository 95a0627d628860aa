/*
 * Implements a WPF scheduling control that groups the IAppointment items of ItemsSource into
 * Series by GroupingMember and shows them either as a timeline (one row per visible series, time
 * running left to right over one day or a week) or as a calendar (day columns with time running
 * downward). The change callbacks of Date, Interval, StartTime, EndTime, ViewMode and the two
 * auto-size flags each lead into a few Update methods that clear and rebuild the panels of the
 * control template. Template parts stay null until OnApplyTemplate fetches them, so the Update
 * methods return early or skip a part until then, and OnApplyTemplate ends with a full rebuild.
 * Changes of an observable ItemsSource are applied to the Series collection one item at a time,
 * and changes of that collection rebuild the rows through UpdateSeries. Selection lives in fields
 * and is pushed onto matching presenters and headers, while offset notifications keep the scroll
 * viewers in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Normeza.Controls.Scheduler.Resources;

namespace Normeza.Controls.Scheduler
{
    /// <summary>
    /// Holds the grouped Series, the current selection and references to the template parts, and
    /// recomputes the layout whenever a dependency property, the Series collection, the viewport
    /// size or the template changes.
    /// </summary>
    public class Scheduler : Control
    {
        #region Const

        /// <summary>
        /// Part names looked up in OnApplyTemplate; a name the template lacks leaves its field
        /// null, and a part of another type than the cast expects makes the cast throw.
        /// </summary>
        private const string TemplateChild_IntervalPresenterContainer = "IntervalPresenterContainer";
        private const string TemplateChild_AppointmentPresenterContainer = "AppointmentPresenterContainer";
        private const string TemplateChild_ButtonNextDate = "ButtonNextDate";
        private const string TemplateChild_ButtonPreviousDate = "ButtonPreviousDate";
        private const string TemplateChild_DatePicker = "DatePicker";
        private const string TemplateChild_TextBlockCurrentDate = "TextBlockCurrentDate";
        private const string TemplateChild_ListBoxVisibleDataSeries = "ListBoxVisibleDataSeries";
        private const string TemplateChild_CheckBoxCheckAll = "CheckBoxCheckAll";
        private const string TemplateChild_ScrollViewerIntervalPresenterContainer = "ScrollViewerIntervalPresenterContainer";
        private const string TemplateChild_ExpanderVisibleSeries = "ExpanderVisibleSeries";
        private const string TemplateChild_RectangleVerticalScrollBarFiller = "RectangleVerticalScrollBarFiller";
        private const string TemplateChild_RectangleHorizontalScrollBarFiller = "RectangleHorizontalScrollBarFiller";
        private const string TemplateChild_ScrollViewerDayHeaders = "ScrollViewerDayHeaders";
        private const string TemplateChild_DayHeaderContainer = "DayHeaderContainer";
        private const string TemplateChild_StackPanelOrderButtons = "StackPanelOrderButtons";
        private const string TemplateChild_ButtonOrderUp = "ButtonOrderUp";
        private const string TemplateChild_ButtonOrderDown = "ButtonOrderDown";
        private const string TemplateChild_ButtonOrderFirst = "ButtonOrderFirst";
        private const string TemplateChild_ButtonOrderLast = "ButtonOrderLast";
        private const string TemplateChild_IntervalHeaderContainerTimeline = "IntervalHeaderContainerTimeline";
        private const string TemplateChild_IntervalHeaderContainerCalendar = "IntervalHeaderContainerCalendar";
        private const string TemplateChild_DataSeriesHeaderContainer = "DataSeriesHeaderContainer";
        private const string TemplateChild_ScrollViewerSeriesHeaders = "ScrollViewerSeriesHeaders";
        private const string TemplateChild_GridIntervalPresenterContainer = "GridIntervalPresenterContainer";

        /// <summary>
        /// Pixel sizes used when auto-sizing is off: IntervalSize returns 40 per interval in
        /// calendar mode and 60 in timeline mode, and UpdateSeriesHeight gives each row 100 while
        /// AutoSizeSeriesHeight is false.
        /// </summary>
        const double DEFAULT_IntervalSizeCalendar = 40;
        const double DEFAULT_IntervalSizeTimeline = 60;
        const double DEFAULT_SeriesHeight = 100;

        #endregion

        #region Properties

        /// <summary>
        /// When true, every series row in both grids gets a star height so the rows share the
        /// available space; when false each row is DEFAULT_SeriesHeight high. The context menu
        /// offers this switch only in timeline mode.
        /// </summary>
        public bool AutoSizeSeriesHeight
        {
            get
            {
                return (bool)GetValue(AutoSizeSeriesHeightProperty);
            }

            set
            {
                SetValue(AutoSizeSeriesHeightProperty, value);
            }
        }

        private static void OnAutoSizeSeriesHeightPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Scheduler owner = (Scheduler)o;
            owner.UpdateSeriesHeight();
        }

        /// <summary>
        /// When true, IntervalSize follows the viewport computed by CalculateIntervalSize so all
        /// intervals fit without scrolling; when false the fixed default sizes apply.
        /// </summary>
        public bool AutoSizeInterval
        {
            get
            {
                return (bool)GetValue(AutoSizeIntervalProperty);
            }

            set
            {
                SetValue(AutoSizeIntervalProperty, value);
            }
        }

        private static void OnAutoSizeIntervalPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Scheduler owner = (Scheduler)o;
            owner.UpdateIntervalSize();
        }

        /// <summary>
        /// Appointments are grouped by GroupingMember into Series; if the assigned object also
        /// implements INotifyCollectionChanged, later adds, removes, replaces and resets are
        /// followed without reassigning the property.
        /// </summary>
        public IEnumerable<IAppointment> ItemsSource
        {
            get
            {
                return (IEnumerable<IAppointment>)GetValue(ItemsSourceProperty);
            }

            set
            {
                SetValue(ItemsSourceProperty, value);
            }
        }

        private static void OnItemsSourcePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Scheduler owner = (Scheduler)o;

            // The old collection is unhooked before the rebuild so its later changes no longer
            // reach OnItemsSourceCollectionChanged; a value that is not INotifyCollectionChanged
            // casts to null and both calls do nothing.
            owner.UnwireNotifyCollectionChangedEvent(e.OldValue as INotifyCollectionChanged);

            owner.InitializeSeries();

            owner.WireNotifyCollectionChangedEvent(e.NewValue as INotifyCollectionChanged);
        }

        /// <summary>
        /// Any time of day may be stored; BeginDate and EndDate use only its date part or the week
        /// derived from it.
        /// </summary>
        public DateTime Date
        {
            get
            {
                return (DateTime)GetValue(DateProperty);
            }

            set
            {
                SetValue(DateProperty, value);
            }
        }

        private static void OnDatePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Scheduler owner = (Scheduler)o;
            // Only day headers, the date text and appointments are refreshed; interval presenters
            // stay, because their count depends on view mode, StartTime, EndTime and Interval, not
            // on the date itself.
            owner.UpdateDate();
        }

        /// <summary>
        /// Step between interval presenters and headers; VisibleEndTime divides by its ticks, and
        /// the context menu picker limits it to between five minutes and twelve hours.
        /// </summary>
        public TimeSpan Interval
        {
            get
            {
                return (TimeSpan)GetValue(IntervalProperty);
            }

            set
            {
                SetValue(IntervalProperty, value);
            }
        }

        private static void OnIntervalPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Scheduler owner = (Scheduler)o;
            owner.UpdateInterval();
        }

        public ViewMode ViewMode
        {
            get
            {
                return (ViewMode)GetValue(ViewModeProperty);
            }

            set
            {
                SetValue(ViewModeProperty, value);
            }
        }

        private static void OnViewModePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Scheduler owner = (Scheduler)o;
            // Both timeline modes map to Timeline; both calendar modes and any other value map to
            // Calendar, so InternalViewMode is set before UpdateViewMode reads it.
            switch (owner.ViewMode)
            {
                case ViewMode.TimelineDay:
                case ViewMode.TimelineWeek:
                    owner.InternalViewMode = InternalViewMode.Timeline;
                    break;
                case ViewMode.CalendarDay:
                case ViewMode.CalendarWeek:
                default:
                    owner.InternalViewMode = InternalViewMode.Calendar;
                    break;
            }
            owner.UpdateViewMode();
        }

        /// <summary>
        /// First visible time of each day; changing it rebuilds all interval presenters and headers
        /// through UpdateInterval.
        /// </summary>
        public TimeSpan StartTime
        {
            get
            {
                return (TimeSpan)GetValue(StartTimeProperty);
            }

            set
            {
                SetValue(StartTimeProperty, value);
            }
        }

        private static void OnStartTimePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Scheduler owner = (Scheduler)o;
            owner.UpdateInterval();
        }

        /// <summary>
        /// Last visible time of each day before trimming; VisibleEndTime cuts it down to a whole
        /// number of intervals after StartTime.
        /// </summary>
        public TimeSpan EndTime
        {
            get
            {
                return (TimeSpan)GetValue(EndTimeProperty);
            }

            set
            {
                SetValue(EndTimeProperty, value);
            }
        }

        private static void OnEndTimePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Scheduler owner = (Scheduler)o;
            owner.UpdateInterval();
        }

        /// <summary>
        /// Backing field for SelectedItem; it is not a dependency property, so it cannot be bound
        /// or styled.
        /// </summary>
        private IAppointment _selectedItem;

        public IAppointment SelectedItem
        {
            get
            {
                return _selectedItem;
            }

            set
            {
                // Compared by reference, as operators on an interface type are never overloaded;
                // setting the same instance again does nothing and raises no event.
                if (value != _selectedItem)
                {
                    IAppointment lastSelectedItem = _selectedItem;

                    _selectedItem = value;

                    // The previous appointment is unmarked before the new one is marked, so an
                    // appointment shown in several presenters never stays highlighted after the
                    // selection moves on.
                    if (lastSelectedItem != null)
                        SelectAppointment(lastSelectedItem, false);

                    if (_selectedItem != null)
                        SelectAppointment(_selectedItem, true);

                    // The event carries the new selection first and the previous one second;
                    // either may be null.
                    if (SelectedItemChanged != null)
                        SelectedItemChanged(this, new SelectedItemChangedEventArgs(_selectedItem, lastSelectedItem));
                }
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Sets IsVisible on the first series with a matching key; an unknown key changes nothing.
        /// Unlike ShowAllRows it does not call UpdateSeries itself.
        /// </summary>
        public void ShowRow(object groupingMember)
        {
            // Keys are compared by value, as InitializeSeries groups them.
            Series series = Series.FirstOrDefault(s => Equals(s.Key, groupingMember));

            if (series != null)
                series.IsVisible = true;
        }

        public void HideRow(object groupingMember)
        {
            Series series = Series.FirstOrDefault(s => Equals(s.Key, groupingMember));

            if (series != null)
                series.IsVisible = false;
        }

        /// <summary>
        /// The flag makes every UpdateSeries call during the loop return at once, so the layout is
        /// rebuilt only by the single call after the loop instead of once per series.
        /// </summary>
        public void HideAllRows()
        {
            _checkBoxCheckAllCheckedChanged = true;

            foreach (Series series in Series)
                series.IsVisible = false;

            _checkBoxCheckAllCheckedChanged = false;

            UpdateSeries();
        }

        /// <summary>
        /// Mirrors HideAllRows: visibility is set on all series with rebuilds suppressed, followed
        /// by one rebuild.
        /// </summary>
        public void ShowAllRows()
        {
            _checkBoxCheckAllCheckedChanged = true;

            foreach (Series series in Series)
                series.IsVisible = true;

            _checkBoxCheckAllCheckedChanged = false;

            UpdateSeries();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Walks every AppointmentContainer in the appointment grid and, inside each, every
        /// AppointmentPresenter showing this exact appointment instance, setting IsSelected on all
        /// of them; before the template is applied nothing happens.
        /// </summary>
        private void SelectAppointment(IAppointment appointment, bool selectionState)
        {
            if (appointment == null || ELEMENT_AppointmentPresenterContainer == null)
                return;

            foreach (AppointmentContainer appointmentContainer in ELEMENT_AppointmentPresenterContainer.Children.OfType<AppointmentContainer>())
            {
                // A container whose own inner panel is still null has no presenters yet and is
                // skipped.
                if (appointmentContainer.ELEMENT_AppointmentPresenterContainer == null)
                    continue;

                foreach (AppointmentPresenter appointmentPresenter in appointmentContainer.ELEMENT_AppointmentPresenterContainer.Children.OfType<AppointmentPresenter>().Where(a => a.Appointment == appointment))
                    appointmentPresenter.IsSelected = selectionState;
            }
        }

        /// <summary>
        /// Create the right-click contextmenu
        /// </summary>
        private void CreateContextMenu()
        {
            // Each check box uses the control itself as DataContext, so the two-way bindings write
            // straight into AutoSizeInterval and AutoSizeSeriesHeight; the interval check box gets
            // its text later from UpdateViewMode, because the wording depends on the view mode.
            ELEMENT_CheckBoxAutoSizeInterval = new System.Windows.Controls.CheckBox();
            ELEMENT_CheckBoxAutoSizeInterval.DataContext = this;
            ELEMENT_CheckBoxAutoSizeInterval.Padding = new Thickness { Left = 12 };
            ELEMENT_CheckBoxAutoSizeInterval.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new Binding("AutoSizeInterval") { Mode = BindingMode.TwoWay });

            ELEMENT_CheckBoxAutoSizeRowHeight = new System.Windows.Controls.CheckBox();
            ELEMENT_CheckBoxAutoSizeRowHeight.DataContext = this;
            ELEMENT_CheckBoxAutoSizeRowHeight.Content = Strings.ContextMenuAutoSizeSeriesHeight;
            ELEMENT_CheckBoxAutoSizeRowHeight.Padding = new Thickness { Left = 12 };
            ELEMENT_CheckBoxAutoSizeRowHeight.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new Binding("AutoSizeSeriesHeight") { Mode = BindingMode.TwoWay });

            ELEMENT_MenuItemAutoSizeInterval = new MenuItem();
            ELEMENT_MenuItemAutoSizeInterval.Header = ELEMENT_CheckBoxAutoSizeInterval;
            ELEMENT_MenuItemAutoSizeInterval.Padding = new Thickness { Left = -24, Bottom = 2, Right = 2, Top = 2 };

            ELEMENT_MenuItemAutoSizeRowHeight = new MenuItem();
            ELEMENT_MenuItemAutoSizeRowHeight.Header = ELEMENT_CheckBoxAutoSizeRowHeight;
            ELEMENT_MenuItemAutoSizeRowHeight.Padding = new Thickness { Left = -24, Bottom = 2, Right = 2, Top = 2 };

            // The interval picker is limited to five minutes up to twelve hours, and its two-way
            // binding keeps it in step with Interval.
            ELEMENT_TimePickerInterval = new TimeSpanPicker();
            ELEMENT_TimePickerInterval.Header = Strings.Interval;
            ELEMENT_TimePickerInterval.Maximum = TimeSpan.FromHours(12);
            ELEMENT_TimePickerInterval.Minimum = new TimeSpan(0, 5, 0);
            ELEMENT_TimePickerInterval.DataContext = this;
            ELEMENT_TimePickerInterval.SetBinding(TimeSpanPicker.ValueProperty, new Binding("Interval") { Mode = BindingMode.TwoWay });

            // No range is set on the start time picker here, while the end time picker is capped
            // at one day.
            ELEMENT_TimePickerStartTime = new TimeSpanPicker();
            ELEMENT_TimePickerStartTime.Header = Strings.StartTime;
            ELEMENT_TimePickerStartTime.DataContext = this;
            ELEMENT_TimePickerStartTime.SetBinding(TimeSpanPicker.ValueProperty, new Binding("StartTime") { Mode = BindingMode.TwoWay });

            ELEMENT_TimePickerEndTime = new TimeSpanPicker();
            ELEMENT_TimePickerEndTime.Header = Strings.EndTime;
            ELEMENT_TimePickerEndTime.DataContext = this;
            ELEMENT_TimePickerEndTime.Maximum = TimeSpan.FromDays(1);
            ELEMENT_TimePickerEndTime.SetBinding(TimeSpanPicker.ValueProperty, new Binding("EndTime") { Mode = BindingMode.TwoWay });

            ELEMENT_ContextMenu = new ContextMenu();

            // The copy, paste and delete entries are created disabled, and this method attaches no
            // Click handler to them.
            ELEMENT_MenuItemCopyDataSeries = new MenuItem()
            {
                Header = "Zeile kopieren",
                Icon = ImageHelper.Copy
            };
            ELEMENT_MenuItemCopyDay = new MenuItem()
            {
                Header = "Tag kopieren",
                Icon = ImageHelper.Copy
            };
            ELEMENT_MenuItemCopyAppointment = new MenuItem()
            {
                Header = "Eintrag kopieren",
                Icon = ImageHelper.Copy
            };
            ELEMENT_MenuItemPaste = new MenuItem()
            {
                Header = "Einfügen",
                Icon = ImageHelper.Paste
            };
            ELEMENT_MenuItemDeleteDay = new MenuItem()
            {
                Header = "Tag löschen",
                Icon = ImageHelper.Delete
            };
            ELEMENT_MenuItemDeleteRange = new MenuItem()
            {
                Header = "Zeitraum löschen",
                Icon = ImageHelper.Delete
            };
            ELEMENT_MenuItemInterval = new MenuItem()
            {
                Header = ELEMENT_TimePickerInterval
            };
            ELEMENT_MenuItemStartTime = new MenuItem()
            {
                Header = ELEMENT_TimePickerStartTime
            };
            ELEMENT_MenuItemEndTime = new MenuItem()
            {
                Header = ELEMENT_TimePickerEndTime
            };

            ELEMENT_MenuItemCopyDay.IsEnabled = false;
            ELEMENT_MenuItemCopyAppointment.IsEnabled = false;
            ELEMENT_MenuItemCopyDataSeries.IsEnabled = false;
            ELEMENT_MenuItemPaste.IsEnabled = false;
            ELEMENT_MenuItemDeleteDay.IsEnabled = false;
            ELEMENT_MenuItemDeleteRange.IsEnabled = false;

            // Menu order: the two auto-size switches, the three copy entries, paste, the two
            // delete entries and the three time pickers, with separators between the groups.
            ELEMENT_ContextMenu.Items.Add(ELEMENT_MenuItemAutoSizeInterval);
            ELEMENT_ContextMenu.Items.Add(ELEMENT_MenuItemAutoSizeRowHeight);
            ELEMENT_ContextMenu.Items.Add(new Separator());
            ELEMENT_ContextMenu.Items.Add(ELEMENT_MenuItemCopyAppointment);
            ELEMENT_ContextMenu.Items.Add(ELEMENT_MenuItemCopyDay);
            ELEMENT_ContextMenu.Items.Add(ELEMENT_MenuItemCopyDataSeries);
            ELEMENT_ContextMenu.Items.Add(new Separator());
            ELEMENT_ContextMenu.Items.Add(ELEMENT_MenuItemPaste);
            ELEMENT_ContextMenu.Items.Add(new Separator());
            ELEMENT_ContextMenu.Items.Add(ELEMENT_MenuItemDeleteDay);
            ELEMENT_ContextMenu.Items.Add(ELEMENT_MenuItemDeleteRange);
            ELEMENT_ContextMenu.Items.Add(new Separator());
            ELEMENT_ContextMenu.Items.Add(ELEMENT_MenuItemInterval);
            ELEMENT_ContextMenu.Items.Add(ELEMENT_MenuItemStartTime);
            ELEMENT_ContextMenu.Items.Add(ELEMENT_MenuItemEndTime);
        }

        /// <summary>
        /// Gets called when the checked state of the check-all checkbox gets changed
        /// </summary>
        /// <param name="sender">The check-all checkbox</param>
        /// <param name="e"></param>
        private void ELEMENT_CheckBoxCheckAll_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // The indeterminate state leaves every series as it is; only a definite checked or
            // unchecked state is copied to all series.
            if (!ELEMENT_CheckBoxCheckAll.IsChecked.HasValue)
                return;

            // Suppresses the rebuild that each visibility change could trigger, so UpdateSeries
            // runs once after the loop.
            _checkBoxCheckAllCheckedChanged = true;

            foreach (Series series in Series)
                series.IsVisible = ELEMENT_CheckBoxCheckAll.IsChecked.Value;

            _checkBoxCheckAllCheckedChanged = false;
            UpdateSeries();
        }

        private void UnselectSeries(Series series)
        {
            SelectSeries(series, false);
        }

        private void SelectSeries(Series series)
        {
            SelectSeries(series, true);
        }

        /// <summary>
        /// Marks or unmarks the first AppointmentContainer and the first SeriesHeader bound to this
        /// series; either part is skipped while its grid is null, and a null series does nothing.
        /// </summary>
        private void SelectSeries(Series series, bool selectionState)
        {
            if (series == null)
                return;

            if (ELEMENT_AppointmentPresenterContainer != null)
            {
                AppointmentContainer appointmentContainer = ELEMENT_AppointmentPresenterContainer.Children.OfType<AppointmentContainer>().FirstOrDefault(a => a.Series == series);

                if (appointmentContainer != null)
                    appointmentContainer.IsSelected = selectionState;
            }

            if (ELEMENT_DataSeriesHeaderContainer != null)
            {
                SeriesHeader seriesHeader = ELEMENT_DataSeriesHeaderContainer.Children.OfType<SeriesHeader>().FirstOrDefault(a => a.Series == series);

                if (seriesHeader != null)
                    seriesHeader.IsSelected = selectionState;
            }
        }

        /// <summary>
        /// Update all the objects according to the selected view mode
        /// </summary>
        private void UpdateViewMode()
        {
            // Calendar mode stacks the interval presenters vertically, hides the series list,
            // order buttons and timeline headers, and disables horizontal scrolling so the day
            // columns fill the width.
            if (InternalViewMode == InternalViewMode.Calendar)
            {
                if (ELEMENT_IntervalPresenterContainer != null)
                {
                    ELEMENT_IntervalPresenterContainer.Orientation = Orientation.Vertical;

                    ELEMENT_IntervalPresenterContainer.HorizontalAlignment = HorizontalAlignment.Stretch;
                    ELEMENT_IntervalPresenterContainer.VerticalAlignment = VerticalAlignment.Top;
                }

                if (ELEMENT_ExpanderVisibleSeries != null)
                    ELEMENT_ExpanderVisibleSeries.Visibility = Visibility.Collapsed;

                if (ELEMENT_StackPanelOrderButtons != null)
                    ELEMENT_StackPanelOrderButtons.Visibility = Visibility.Collapsed;

                if (ELEMENT_IntervalHeaderContainerTimeline != null)
                    ELEMENT_IntervalHeaderContainerTimeline.Visibility = Visibility.Collapsed;

                if (ELEMENT_IntervalHeaderContainerCalendar != null)
                    ELEMENT_IntervalHeaderContainerCalendar.Visibility = Visibility.Visible;

                if (ELEMENT_GridIntervalPresenterContainer != null)
                {
                    ELEMENT_GridIntervalPresenterContainer.HorizontalAlignment = HorizontalAlignment.Stretch;
                    ELEMENT_GridIntervalPresenterContainer.VerticalAlignment = VerticalAlignment.Top;
                }

                if (ELEMENT_ScrollViewerIntervalPresenterContainer != null)
                {
                    ELEMENT_ScrollViewerIntervalPresenterContainer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                }

                // The row-height switch only matters for timeline rows, so it is hidden in
                // calendar mode.
                ELEMENT_MenuItemAutoSizeRowHeight.Visibility = Visibility.Collapsed;
                ELEMENT_CheckBoxAutoSizeInterval.Content = Strings.ContextMenuAutoSizeIntervalCalendar;
            }
            else if (InternalViewMode == InternalViewMode.Timeline)
            {
                // Timeline mode lays interval presenters side by side from the left, shows series
                // list, order buttons and timeline headers, and lets the main area scroll
                // horizontally.
                if (ELEMENT_IntervalPresenterContainer != null)
                {
                    ELEMENT_IntervalPresenterContainer.Orientation = Orientation.Horizontal;

                    ELEMENT_IntervalPresenterContainer.HorizontalAlignment = HorizontalAlignment.Left;
                    ELEMENT_IntervalPresenterContainer.VerticalAlignment = VerticalAlignment.Stretch;
                }

                if (ELEMENT_ExpanderVisibleSeries != null)
                    ELEMENT_ExpanderVisibleSeries.Visibility = Visibility.Visible;

                if (ELEMENT_StackPanelOrderButtons != null)
                    ELEMENT_StackPanelOrderButtons.Visibility = Visibility.Visible;

                if (ELEMENT_IntervalHeaderContainerTimeline != null)
                    ELEMENT_IntervalHeaderContainerTimeline.Visibility = Visibility.Visible;

                if (ELEMENT_IntervalHeaderContainerCalendar != null)
                    ELEMENT_IntervalHeaderContainerCalendar.Visibility = Visibility.Collapsed;

                if (ELEMENT_GridIntervalPresenterContainer != null)
                {
                    ELEMENT_GridIntervalPresenterContainer.HorizontalAlignment = HorizontalAlignment.Left;
                    ELEMENT_GridIntervalPresenterContainer.VerticalAlignment = VerticalAlignment.Stretch;
                }

                if (ELEMENT_ScrollViewerIntervalPresenterContainer != null)
                {
                    ELEMENT_ScrollViewerIntervalPresenterContainer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                }

                ELEMENT_MenuItemAutoSizeRowHeight.Visibility = Visibility.Visible;
                ELEMENT_CheckBoxAutoSizeInterval.Content = Strings.ContextMenuAutoSizeIntervalTimeline;
            }

            // UpdateSeries runs before UpdateInterval so that the appointment containers refreshed
            // at the end of UpdateInterval are the newly created ones for this mode.
            CalculateIntervalSize();
            UpdateSeries();
            UpdateInterval();
            UpdateTextBlockDate();
        }

        /// <summary>
        /// Updates the DayHeaders according the the specified ViewMode, Date and several other things
        /// </summary>
        private void UpdateDayHeaders()
        {
            // Rebuilds one DayHeader per day between BeginDate and EndDate; in timeline mode each
            // column has the fixed width DayHeaderSize so it spans exactly that day's interval
            // presenters, in calendar mode the columns share the width equally.
            if (ELEMENT_DayHeaderContainer == null)
                return;

            ELEMENT_DayHeaderContainer.Children.Clear();
            ELEMENT_DayHeaderContainer.ColumnDefinitions.Clear();

            // The day header strip never scrolls by itself in timeline mode; its offset is copied
            // from the main scroll viewer in
            // OnScrollViewerIntervalPresenterContainerHorizontalOffsetChanged.
            if (InternalViewMode == InternalViewMode.Timeline)
                ELEMENT_ScrollViewerDayHeaders.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            else
                ELEMENT_ScrollViewerDayHeaders.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;

            // The bound is inclusive: a day view has BeginDate equal to EndDate and gets one
            // header, while a week view, where EndDate lies six days after BeginDate, gets seven
            // (i = 0 to 6).
            for (int i = 0; i <= EndDate.Subtract(BeginDate).Days; i++)
            {
                //Create new ColumnDefinition
                if (InternalViewMode == InternalViewMode.Timeline)
                    ELEMENT_DayHeaderContainer.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(DayHeaderSize) });
                else
                    ELEMENT_DayHeaderContainer.ColumnDefinitions.Add(new ColumnDefinition());

                //Create new ColumnHeader with the calculated Date
                var columnHeader = new DayHeader() { Date = BeginDate.AddDays(i) };
                columnHeader.OwningScheduler = this;

                //Add headers
                ELEMENT_DayHeaderContainer.Children.Add(columnHeader);
                // Each header goes into the column just added, so header order and column order
                // match the day order.
                Grid.SetColumn(columnHeader, ELEMENT_DayHeaderContainer.ColumnDefinitions.Count - 1);
            }
        }

        /// <summary>
        /// Updates the IntervalPresenter and the intervalsHeader.
        /// Also recalcualte the visible time-span and updates the DayHeaders
        /// </summary>
        private void UpdateInterval()
        {
            // Needs all four panels; before OnApplyTemplate, or with a template lacking one of
            // them, the method returns without touching anything.
            if (ELEMENT_IntervalPresenterContainer == null || ELEMENT_DayHeaderContainer == null || ELEMENT_IntervalHeaderContainerTimeline == null || ELEMENT_IntervalHeaderContainerCalendar == null)
                return;

            CalculateIntervalSize();

            ELEMENT_IntervalHeaderContainerCalendar.Children.Clear();
            ELEMENT_IntervalHeaderContainerTimeline.Children.Clear();
            ELEMENT_IntervalPresenterContainer.Children.Clear();
            ELEMENT_DayHeaderContainer.Children.Clear();
            // Day headers are cleared here as well and recreated by UpdateDayHeaders below.
            ELEMENT_DayHeaderContainer.ColumnDefinitions.Clear();

            // Calendar mode creates the intervals of one day only, because the calendar columns
            // share a single set of interval rows; timeline mode repeats them for every visible
            // day.
            int dayCountToCreate = 0;

            if (InternalViewMode == InternalViewMode.Timeline)
                dayCountToCreate = EndDate.Subtract(BeginDate).Days;

            // Example: TimelineWeek with StartTime 8:00, EndTime 17:30 and Interval 1h gives
            // VisibleEndTime 17:00, so nine intervals per day times seven days make 63 presenters
            // and 63 headers in each header panel.
            for (int i = 0; i <= dayCountToCreate; i++)
                for (TimeSpan time = StartTime; time < VisibleEndTime; time = time.Add(Interval))
                {
                    ELEMENT_IntervalPresenterContainer.Children.Add(new IntervalPresenter() { OwningScheduler = this });
                    ELEMENT_IntervalHeaderContainerTimeline.Children.Add(new IntervalHeader() { OwningScheduler = this, Time = time });
                    ELEMENT_IntervalHeaderContainerCalendar.Children.Add(new IntervalHeader() { OwningScheduler = this, Time = time });
                }

            // Day headers are recreated after CalculateIntervalSize, so their widths use the
            // DayHeaderSize computed for the new intervals.
            UpdateDayHeaders();
            UpdateAppointmentPresenters();
        }

        /// <summary>
        /// Wires the CollectionChanged event from the specified collection
        /// </summary>
        /// <param name="collection">The object implemting the INotifyCollectionChanged</param>
        private void WireNotifyCollectionChangedEvent(INotifyCollectionChanged collection)
        {
            // A null collection, as for a plain IEnumerable, is ignored.
            if (collection != null)
                collection.CollectionChanged += new NotifyCollectionChangedEventHandler(OnItemsSourceCollectionChanged);
        }

        /// <summary>
        /// Unwires teh CollectionChanged event from the specified collection
        /// </summary>
        /// <param name="collection">The objecting implementing the INotifyCollectionChanged</param>
        private void UnwireNotifyCollectionChangedEvent(INotifyCollectionChanged collection)
        {
            // A new delegate for the same method and target equals the one added earlier, so this
            // removes the existing subscription.
            if (collection != null)
                collection.CollectionChanged -= new NotifyCollectionChangedEventHandler(OnItemsSourceCollectionChanged);
        }

        /// <summary>
        /// The Series change handler is detached while the collection is cleared and refilled. This
        /// prevents UpdateSeries from rebuilding the layout once per added series. The handler is
        /// attached again afterwards and a single rebuild follows, also when ItemsSource is null.
        /// </summary>
        private void InitializeSeries()
        {
            Series.CollectionChanged -= OnSeriesCollectionChanged;
            Series.Clear();

            if (ItemsSource != null)
            {
                // GroupBy uses default equality on GroupingMember and yields groups in order of
                // the first appearance of each key, which becomes the initial row order; a null
                // key forms its own group.
                foreach (IGrouping<Object, IAppointment> current in ItemsSource.GroupBy(a => a.GroupingMember))
                {
                    Series series = new Series(current.Key, current);
                    series.OwningScheduler = this;
                    // Each series reports changes of its own appointments to
                    // OnSeriesAppointmentsCollectionChanged, which refreshes only that series'
                    // containers.
                    series.CollectionChanged += new NotifyCollectionChangedEventHandler(OnSeriesAppointmentsCollectionChanged);
                    Series.Add(series);
                }
            }

            Series.CollectionChanged += new NotifyCollectionChangedEventHandler(OnSeriesCollectionChanged);

            UpdateSeries();
        }

        /// <summary>
        /// Adds Or Removes a new Appointment in the appropriate Series.
        /// Also initializes or cleans up the Series if needed.
        /// </summary>
        private void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Series series;

            switch (e.Action)
            {
                // Each new appointment goes to the series whose key equals its GroupingMember;
                // when none exists a series is created, filled and then added, so the rebuild
                // triggered by Series.Add already sees the appointment.
                case NotifyCollectionChangedAction.Add:
                    foreach (IAppointment appointment in e.NewItems.OfType<IAppointment>())
                    {
                        series = Series.FirstOrDefault(d => Equals(d.Key, appointment.GroupingMember));

                        if (series == null)
                        {
                            series = new Series(appointment.GroupingMember);
                            series.OwningScheduler = this;
                            series.CollectionChanged += new NotifyCollectionChangedEventHandler(OnSeriesAppointmentsCollectionChanged);
                            series.Add(appointment);
                            Series.Add(series);
                        }
                        else
                        {
                            series.Add(appointment);
                            // The existing series reports a Replace carrying the added appointment
                            // as the new item and no old item.
                            series.NotifyCollectionChanged(NotifyCollectionChangedAction.Replace, appointment, null);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (IAppointment appointment in e.OldItems.OfType<IAppointment>())
                    {
                        series = Series.FirstOrDefault(d => Equals(d.Key, appointment.GroupingMember));

                        // An appointment whose group has no series is skipped.
                        if (series == null)
                            continue;

                        series.Remove(appointment);
                        // The series reports a Replace with the removed appointment as the old
                        // item and no new item.
                        series.NotifyCollectionChanged(NotifyCollectionChangedAction.Replace, null, appointment);

                        // An emptied series is removed, which raises OnSeriesCollectionChanged and
                        // rebuilds the rows without it.
                        if (series.Count == 0)
                            Series.Remove(series);
                    }
                    break;
                // The new appointment is added before the old one is removed, so a row that keeps
                // its group stays where it is.
                case NotifyCollectionChangedAction.Replace:
                    OnItemsSourceCollectionChanged(sender, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, e.NewItems));
                    OnItemsSourceCollectionChanged(sender, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, e.OldItems));
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // A reset gives no item lists, so the whole grouping is rebuilt from
                    // ItemsSource.
                    InitializeSeries();
                    break;
            }
        }

        /// <summary>
        /// Any add, remove or move in the Series collection rebuilds all rows and headers.
        /// </summary>
        private void OnSeriesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateSeries();
        }

        private void OnSeriesAppointmentsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateSeriesAppointments(sender as Series);
        }

        /// <summary>
        /// Refreshes only the appointment containers showing the given series; a sender that is not
        /// a Series, or a missing template, does nothing.
        /// </summary>
        private void UpdateSeriesAppointments(Series series)
        {
            if (series == null || ELEMENT_IntervalPresenterContainer == null)
                return;

            foreach (AppointmentContainer appointmentContainer in ELEMENT_AppointmentPresenterContainer.Children.OfType<AppointmentContainer>().Where(a => a.Series == series))
                appointmentContainer.UpdateAppointmentContainer();
        }

        /// <summary>
        /// Updates the day headers, the date text and the appointments for the current date
        /// </summary>
        private void UpdateDate()
        {
            UpdateDayHeaders();
            UpdateTextBlockDate();
            UpdateAppointmentPresenters();
        }

        /// <summary>
        /// Asks every AppointmentContainer to redraw its appointments for the current date range
        /// and interval sizes.
        /// </summary>
        private void UpdateAppointmentPresenters()
        {
            if (ELEMENT_AppointmentPresenterContainer == null)
                return;

            foreach (AppointmentContainer appointmentContainer in ELEMENT_AppointmentPresenterContainer.Children.OfType<AppointmentContainer>())
                appointmentContainer.UpdateAppointmentContainer();
        }

        /// <summary>
        /// Goes forward one day or one week according the selected viewmode
        /// </summary>
        private void OnButtonNextDateClicked(object sender, RoutedEventArgs e)
        {
            // Setting Date raises OnDatePropertyChanged, which refreshes headers, text and
            // appointments.
            Date = Date.AddDays(GetDaysToChange());
        }

        /// <summary>
        /// Goes back one day or one week according the selected viewmode
        /// </summary>
        private void OnButtonPreviousDateClicked(object sender, RoutedEventArgs e)
        {
            Date = Date.AddDays(-GetDaysToChange());
        }

        /// <summary>
        /// Returns the number of days to move forward or backward.
        /// Number depends on view mode (like weekly or daily).
        /// </summary>
        /// <returns>Returns the number of days</returns>
        private int GetDaysToChange()
        {
            // One day for day views, seven for week views; any other mode gives 0, so the
            // navigation buttons leave Date unchanged.
            switch (ViewMode)
            {
                case ViewMode.TimelineDay:
                case ViewMode.CalendarDay:
                    return 1;
                case ViewMode.TimelineWeek:
                case ViewMode.CalendarWeek:
                    return 7;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Goes to the selected date in the datepicker
        /// </summary>
        private void OnDatePickerSelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared picker yields no value and leaves Date as it is.
            if (ELEMENT_DatePicker.SelectedDate.HasValue)
                Date = ELEMENT_DatePicker.SelectedDate.Value;
        }

        private void UpdateTextBlockDate()
        {
            if (ELEMENT_TextBlockCurrentDate == null)
                return;

            // Day views show the single date; week views show the range from BeginDateTime to six
            // days later. Any other mode leaves the text unchanged.
            switch (ViewMode)
            {
                case ViewMode.TimelineDay:
                case ViewMode.CalendarDay:
                    ELEMENT_TextBlockCurrentDate.Text = Date.ToShortDateString();
                    break;
                case ViewMode.TimelineWeek:
                case ViewMode.CalendarWeek:
                    // Example: a week whose BeginDate is the 3rd shows the 3rd and the 9th, each
                    // in the short date format of the current culture.
                    ELEMENT_TextBlockCurrentDate.Text = BeginDateTime.ToShortDateString() + " - " + BeginDateTime.AddDays(6).ToShortDateString();
                    break;
            }
        }

        /// <summary>
        /// Updates the height of the Series according to the value of the AutoSizeSeriesHeight property
        /// </summary>
        private void UpdateSeriesHeight()
        {
            // Applies the same height to every row of the appointment grid and of the series
            // header grid, so a series row and its header always have matching heights.
            if (ELEMENT_AppointmentPresenterContainer == null || ELEMENT_DataSeriesHeaderContainer == null)
                return;

            foreach (RowDefinition r in ELEMENT_AppointmentPresenterContainer.RowDefinitions)
            {
                if (AutoSizeSeriesHeight)
                    r.Height = new GridLength(1, GridUnitType.Star);
                else
                    r.Height = new GridLength(DEFAULT_SeriesHeight);
            }

            foreach (RowDefinition r in ELEMENT_DataSeriesHeaderContainer.RowDefinitions)
            {
                if (AutoSizeSeriesHeight)
                    r.Height = new GridLength(1, GridUnitType.Star);
                else
                    r.Height = new GridLength(DEFAULT_SeriesHeight);
            }
        }

        /// <summary>
        /// Counts intervals per day and across all visible days, then derives the auto interval
        /// size from the viewport; example: TimelineWeek, 0:00 to 24:00, Interval 1h gives 24 per
        /// day and 168 in all, so a 1680 pixel wide viewport gives 10 pixels per interval.
        /// </summary>
        private void CalculateIntervalSize()
        {
            if (ELEMENT_ScrollViewerIntervalPresenterContainer == null)
                return;

            int horizontalIntervalsCount = 0;
            int verticalIntervalCount = 0;
            int daysToChange = 0;

            if (InternalViewMode == InternalViewMode.Timeline)
                daysToChange = EndDate.Subtract(BeginDate).Days;

            for (int i = 0; i <= daysToChange; i++)
            {
                // Reset per day, so after the loop it holds the count of one day, which
                // DayHeaderSize needs.
                verticalIntervalCount = 0;

                for (TimeSpan time = StartTime; time < VisibleEndTime; time = time.Add(Interval))
                {
                    verticalIntervalCount++;
                    horizontalIntervalsCount++;
                }
            }

            if (InternalViewMode == InternalViewMode.Timeline)
                _intervalSize = Math.Floor(ELEMENT_ScrollViewerIntervalPresenterContainer.ViewportWidth / horizontalIntervalsCount);

            // Calendar mode divides the viewport height instead; there only one day is counted, so
            // 24 hourly intervals in a 960 pixel high viewport give 40.
            if (InternalViewMode == InternalViewMode.Calendar)
                _intervalSize = Math.Floor(ELEMENT_ScrollViewerIntervalPresenterContainer.ViewportHeight / horizontalIntervalsCount);

            // Uses IntervalSize, not _intervalSize, so with AutoSizeInterval off a day header is
            // the fixed default times the intervals per day, e.g. 60 × 24 = 1440 pixels in
            // timeline mode.
            DayHeaderSize = IntervalSize * verticalIntervalCount;
        }

        /// <summary>
        /// The auto size is recomputed on every resize, but the presenters are only refreshed when
        /// AutoSizeInterval is on, because fixed sizes do not depend on the viewport.
        /// </summary>
        private void ELEMENT_ScrollViewerIntervalPresenterContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            CalculateIntervalSize();

            if (AutoSizeInterval)
                UpdateIntervalSize();
        }

        /// <summary>
        /// Recomputes the sizes and then tells every interval presenter, appointment container and
        /// interval header to update; in timeline mode the day header columns also get the new
        /// DayHeaderSize width.
        /// </summary>
        private void UpdateIntervalSize()
        {
            CalculateIntervalSize();

            if (ELEMENT_IntervalPresenterContainer != null)
                foreach (IntervalPresenter ip in ELEMENT_IntervalPresenterContainer.Children.OfType<IntervalPresenter>())
                    ip.UpdateIntervalPresenter();

            if (ELEMENT_DayHeaderContainer != null)
                if (InternalViewMode == InternalViewMode.Timeline)
                    foreach (ColumnDefinition c in ELEMENT_DayHeaderContainer.ColumnDefinitions)
                        c.Width = new GridLength(DayHeaderSize);

            if (ELEMENT_AppointmentPresenterContainer != null)
                foreach (AppointmentContainer a in ELEMENT_AppointmentPresenterContainer.Children.OfType<AppointmentContainer>())
                    a.UpdateAppointmentContainer();

            if (ELEMENT_IntervalHeaderContainerTimeline != null)
                foreach (IntervalHeader ih in ELEMENT_IntervalHeaderContainerTimeline.Children.OfType<IntervalHeader>())
                    ih.UpdateIntervalHeader();

            if (ELEMENT_IntervalHeaderContainerCalendar != null)
                foreach (IntervalHeader ih in ELEMENT_IntervalHeaderContainerCalendar.Children.OfType<IntervalHeader>())
                    ih.UpdateIntervalHeader();
        }

        /// <summary>
        /// Gets called when the HorizontalOffset of the scrollviewer changed
        /// </summary>
        private void OnScrollViewerIntervalPresenterContainerHorizontalOffsetChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // Keeps the day header strip aligned with the horizontally scrolled interval area.
            if (ELEMENT_ScrollViewerDayHeaders != null)
                ELEMENT_ScrollViewerDayHeaders.ScrollToHorizontalOffset((double)e.NewValue);
        }

        /// <summary>
        /// Gets called when the VerticalOffset of the scrollviewer changed
        /// </summary>
        private void OnScrollViewerIntervalPresenterContainerVerticalOffsetChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // Vertical scrolling of the main area moves the series headers; the handler below does
            // the reverse, and the loop stops because setting an offset to the value it already
            // has raises no further change.
            if (ELEMENT_ScrollViewerSeriesHeaders != null)
                ELEMENT_ScrollViewerSeriesHeaders.ScrollToVerticalOffset((double)e.NewValue);
        }

        /// <summary>
        /// Gets called when the Visibility of the ScrollViewerIntervalPresenterContainer horizontal scrollbar changed
        /// </summary>
        private void OnScrollViewerIntervalPresenterContainerComputedHorizontalScrollBarVisibilityChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // Reads the computed visibility from the scroll viewer rather than from the event
            // value; the filler is 17 high while the bar shows and 0 otherwise.
            if (ELEMENT_RectangleHorizontalScrollBarFiller != null)
                ELEMENT_RectangleHorizontalScrollBarFiller.Height = ELEMENT_ScrollViewerIntervalPresenterContainer.ComputedHorizontalScrollBarVisibility == Visibility.Visible ? 17 : 0;
        }

        /// <summary>
        /// Gets called when the Visibility of the ScrollViewerIntervalPresenterContainer vertical scrollbar changed
        /// </summary>
        private void OnScrollViewerIntervalPresenterContainerComputedVerticalScrollBarVisibilityChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (ELEMENT_RectangleVerticalScrollBarFiller != null)
                ELEMENT_RectangleVerticalScrollBarFiller.Width = ELEMENT_ScrollViewerIntervalPresenterContainer.ComputedVerticalScrollBarVisibility == Visibility.Visible ? 17 : 0;
        }

        /// <summary>
        /// Gets called when the VerticalOffset of the ScrollViewerSeriesHeaders has changed
        /// </summary>
        private void OnScrollViewerSeriesHeadersVerticalOffsetChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (ELEMENT_ScrollViewerIntervalPresenterContainer != null)
                ELEMENT_ScrollViewerIntervalPresenterContainer.ScrollToVerticalOffset((double)e.NewValue);
        }

        /// <summary>
        /// Gets called when one of the moving up or down buttons has been clicked
        /// </summary>
        private void OnOrderButtonClicked(object sender, RoutedEventArgs e)
        {
            // Works on the series selected through a header or container; with nothing selected
            // the buttons do nothing.
            if (SelectedSeries == null)
                return;

            if (sender == ELEMENT_ButtonOrderDown)
            {
                // Indexes come from the child order of the appointment grid; a move past either
                // end is rejected by the bounds check in MoveSeries.
                MoveSeries(SelectedSeries, GetSeriesIndex(SelectedSeries) + 1);
            }
            else if (sender == ELEMENT_ButtonOrderUp)
            {
                MoveSeries(SelectedSeries, GetSeriesIndex(SelectedSeries) - 1);
            }
            else if (sender == ELEMENT_ButtonOrderFirst)
            {
                MoveSeries(SelectedSeries, 0);
            }
            else if (sender == ELEMENT_ButtonOrderLast)
            {
                // Last position is the count of visible series minus one, which matches the number
                // of rows UpdateSeries creates.
                MoveSeries(SelectedSeries, Series.Where(s => s.IsVisible).Count() - 1);
            }
        }

        /// <summary>
        /// Returns the child position of the series' AppointmentContainer, or -1 for a null series,
        /// a missing grid or a series without a container.
        /// </summary>
        private int GetSeriesIndex(Series series)
        {
            if (series == null || ELEMENT_AppointmentPresenterContainer == null)
                return -1;

            AppointmentContainer appointmentContainer = ELEMENT_AppointmentPresenterContainer.Children.OfType<AppointmentContainer>().FirstOrDefault(d => d.Series == series);

            if (appointmentContainer == null)
                return -1;

            return ELEMENT_AppointmentPresenterContainer.Children.IndexOf(appointmentContainer);
        }

        private void MoveSeries(Series series, int index)
        {
            // Indexes outside the current children range are ignored, so moving the top row up or
            // the bottom row down changes nothing.
            if (series == null || index < 0 || index > ELEMENT_AppointmentPresenterContainer.Children.Count - 1)
                return;

            if (ELEMENT_AppointmentPresenterContainer != null)
            {
                AppointmentContainer appointmentContainer = ELEMENT_AppointmentPresenterContainer.Children.OfType<AppointmentContainer>().FirstOrDefault(d => d.Series == series);

                if (appointmentContainer != null)
                {
                    // Grid places children by Grid.Row, not by child order, so after the reinsert
                    // all row definitions are recreated and each child gets the row matching its
                    // new position.
                    ELEMENT_AppointmentPresenterContainer.RowDefinitions.Clear();

                    ELEMENT_AppointmentPresenterContainer.Children.Remove(appointmentContainer);
                    ELEMENT_AppointmentPresenterContainer.Children.Insert(index, appointmentContainer);

                    foreach (FrameworkElement fe in ELEMENT_AppointmentPresenterContainer.Children.OfType<FrameworkElement>())
                    {
                        ELEMENT_AppointmentPresenterContainer.RowDefinitions.Add(new RowDefinition());
                        Grid.SetRow(fe, ELEMENT_AppointmentPresenterContainer.RowDefinitions.Count - 1);
                    }
                }
            }

            if (ELEMENT_DataSeriesHeaderContainer != null)
            {

                SeriesHeader dataSeriesHeader = ELEMENT_DataSeriesHeaderContainer.Children.OfType<SeriesHeader>().FirstOrDefault(d => d.Series == series);

                if (dataSeriesHeader != null)
                {
                    ELEMENT_DataSeriesHeaderContainer.RowDefinitions.Clear();

                    ELEMENT_DataSeriesHeaderContainer.Children.Remove(dataSeriesHeader);
                    // The header is inserted at the same index as the container, which keeps both
                    // grids in the same order as long as they hold one child per visible series.
                    ELEMENT_DataSeriesHeaderContainer.Children.Insert(index, dataSeriesHeader);

                    foreach (FrameworkElement fe in ELEMENT_DataSeriesHeaderContainer.Children.OfType<FrameworkElement>())
                    {
                        ELEMENT_DataSeriesHeaderContainer.RowDefinitions.Add(new RowDefinition());
                        Grid.SetRow(fe, ELEMENT_DataSeriesHeaderContainer.RowDefinitions.Count - 1);
                    }
                }
            }

            // New row definitions start with default heights, so the auto-size or fixed height is
            // applied again.
            UpdateSeriesHeight();
        }


        #endregion
        #region Methods

        /// <summary>
        /// The Series collection exists before anything else runs, so handlers and property
        /// callbacks never see it null.
        /// </summary>
        public Scheduler()
        {
            DefaultStyleKey = typeof(Scheduler);

            Series = new ObservableCollection<Series>();
            Series.CollectionChanged += OnSeriesCollectionChanged;
            // The context menu must exist before ViewMode is set, because the resulting
            // UpdateViewMode call changes the menu's row-height item and interval check box.
            CreateContextMenu();

            // Equal to the default of a bool dependency property, so this assignment raises no
            // change callback.
            AutoSizeSeriesHeight = false;

            // Until OnApplyTemplate the template fields are null, so the Update methods reached
            // from these assignments return early apart from the menu changes in UpdateViewMode.
            ViewMode = ViewMode.TimelineDay;
            StartTime = TimeSpan.Zero;
            EndTime = TimeSpan.FromDays(1);
            Interval = TimeSpan.FromHours(1);

            Date = DateTime.Now;
        }

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            // The menu is opened and the event marked handled before the base class sees it.
            ShowContextMenu(e);

            base.OnMouseRightButtonDown(e);
        }

        /// <summary>
        /// Retrieve template objects and set templated bindings
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Each part is optional: a null result disables the features that use it, and the
            // Update methods check for null before touching a part.
            ELEMENT_ScrollViewerIntervalPresenterContainer = (ScrollViewer)GetTemplateChild(TemplateChild_ScrollViewerIntervalPresenterContainer);
            ELEMENT_GridIntervalPresenterContainer = (Grid)GetTemplateChild(TemplateChild_GridIntervalPresenterContainer);
            if (ELEMENT_ScrollViewerIntervalPresenterContainer != null)
            {
                ELEMENT_ScrollViewerIntervalPresenterContainer.SizeChanged += ELEMENT_ScrollViewerIntervalPresenterContainer_SizeChanged;

                // Helper.RegisterForNotification is given the property name, the scroll viewer and
                // the handler to call for changes of that property.
                Helper.RegisterForNotification("HorizontalOffset", ELEMENT_ScrollViewerIntervalPresenterContainer, OnScrollViewerIntervalPresenterContainerHorizontalOffsetChanged);
                Helper.RegisterForNotification("VerticalOffset", ELEMENT_ScrollViewerIntervalPresenterContainer, OnScrollViewerIntervalPresenterContainerVerticalOffsetChanged);
                Helper.RegisterForNotification("ComputedHorizontalScrollBarVisibility", ELEMENT_ScrollViewerIntervalPresenterContainer, OnScrollViewerIntervalPresenterContainerComputedHorizontalScrollBarVisibilityChanged);
                Helper.RegisterForNotification("ComputedVerticalScrollBarVisibility", ELEMENT_ScrollViewerIntervalPresenterContainer, OnScrollViewerIntervalPresenterContainerComputedVerticalScrollBarVisibilityChanged);
            }


            ELEMENT_IntervalHeaderContainerCalendar = (StackPanel)GetTemplateChild(TemplateChild_IntervalHeaderContainerCalendar);

            ELEMENT_DataSeriesHeaderContainer = (Grid)GetTemplateChild(TemplateChild_DataSeriesHeaderContainer);
            ELEMENT_ScrollViewerSeriesHeaders = (ScrollViewer)GetTemplateChild(TemplateChild_ScrollViewerSeriesHeaders);
            if (ELEMENT_ScrollViewerSeriesHeaders != null)
            {
                Helper.RegisterForNotification("VerticalOffset", ELEMENT_ScrollViewerSeriesHeaders, OnScrollViewerSeriesHeadersVerticalOffsetChanged);
            }

            ELEMENT_IntervalHeaderContainerTimeline = (StackPanel)GetTemplateChild(TemplateChild_IntervalHeaderContainerTimeline);

            ELEMENT_StackPanelOrderButtons = (StackPanel)GetTemplateChild(TemplateChild_StackPanelOrderButtons);

            ELEMENT_ScrollViewerDayHeaders = (ScrollViewer)GetTemplateChild(TemplateChild_ScrollViewerDayHeaders);
            ELEMENT_DayHeaderContainer = (Grid)GetTemplateChild(TemplateChild_DayHeaderContainer);
            ELEMENT_RectangleHorizontalScrollBarFiller = (Rectangle)GetTemplateChild(TemplateChild_RectangleHorizontalScrollBarFiller);
            ELEMENT_RectangleVerticalScrollBarFiller = (Rectangle)GetTemplateChild(TemplateChild_RectangleVerticalScrollBarFiller);

            ELEMENT_IntervalPresenterContainer = (StackPanel)GetTemplateChild(TemplateChild_IntervalPresenterContainer);
            ELEMENT_AppointmentPresenterContainer = (Grid)GetTemplateChild(TemplateChild_AppointmentPresenterContainer);

            ELEMENT_TextBlockCurrentDate = (TextBlock)GetTemplateChild(TemplateChild_TextBlockCurrentDate);

            ELEMENT_ButtonNextDate = (Button)GetTemplateChild(TemplateChild_ButtonNextDate);
            if (ELEMENT_ButtonNextDate != null)
                ELEMENT_ButtonNextDate.Click += OnButtonNextDateClicked;

            ELEMENT_ButtonPreviousDate = (Button)GetTemplateChild(TemplateChild_ButtonPreviousDate);
            if (ELEMENT_ButtonPreviousDate != null)
                ELEMENT_ButtonPreviousDate.Click += OnButtonPreviousDateClicked;

            ELEMENT_DatePicker = (DatePicker)GetTemplateChild(TemplateChild_DatePicker);
            if (ELEMENT_DatePicker != null)
                ELEMENT_DatePicker.SelectedDateChanged += OnDatePickerSelectedDateChanged;

            ELEMENT_CheckBoxCheckAll = (CheckBox)GetTemplateChild(TemplateChild_CheckBoxCheckAll);
            if (ELEMENT_CheckBoxCheckAll != null)
            {
                ELEMENT_CheckBoxCheckAll.Checked += new RoutedEventHandler(ELEMENT_CheckBoxCheckAll_CheckedChanged);
                ELEMENT_CheckBoxCheckAll.Unchecked += new RoutedEventHandler(ELEMENT_CheckBoxCheckAll_CheckedChanged);
                ELEMENT_CheckBoxCheckAll.Indeterminate += new RoutedEventHandler(ELEMENT_CheckBoxCheckAll_CheckedChanged);
            }

            ELEMENT_ListBoxVisibleDataSeries = (ListBox)GetTemplateChild(TemplateChild_ListBoxVisibleDataSeries);
            // The list shows the live Series collection, so added or removed groups appear without
            // further code.
            if (ELEMENT_ListBoxVisibleDataSeries != null)
                ELEMENT_ListBoxVisibleDataSeries.ItemsSource = Series;

            ELEMENT_ExpanderVisibleSeries = (Expander)GetTemplateChild(TemplateChild_ExpanderVisibleSeries);

            ELEMENT_ButtonOrderUp = (Button)GetTemplateChild(TemplateChild_ButtonOrderUp);
            if (ELEMENT_ButtonOrderUp != null)
                ELEMENT_ButtonOrderUp.Click += OnOrderButtonClicked;

            ELEMENT_ButtonOrderDown = (Button)GetTemplateChild(TemplateChild_ButtonOrderDown);
            if (ELEMENT_ButtonOrderDown != null)
                ELEMENT_ButtonOrderDown.Click += OnOrderButtonClicked;

            ELEMENT_ButtonOrderFirst = (Button)GetTemplateChild(TemplateChild_ButtonOrderFirst);
            if (ELEMENT_ButtonOrderFirst != null)
                ELEMENT_ButtonOrderFirst.Click += OnOrderButtonClicked;

            ELEMENT_ButtonOrderLast = (Button)GetTemplateChild(TemplateChild_ButtonOrderLast);
            if (ELEMENT_ButtonOrderLast != null)
                ELEMENT_ButtonOrderLast.Click += OnOrderButtonClicked;

            // Builds intervals and day headers for the current settings, then applies the view
            // mode layout, which rebuilds series rows and runs UpdateInterval again.
            UpdateInterval();
            UpdateViewMode();
        }

        #endregion
        #region Variables

        /// <summary>
        /// Each registration passes only a change callback, so the defaults are those of the
        /// property types: false, null, DateTime.MinValue and TimeSpan.Zero.
        /// </summary>
        public static readonly DependencyProperty AutoSizeSeriesHeightProperty = DependencyProperty.Register("AutoSizeSeriesHeight", typeof(bool), typeof(Scheduler), new PropertyMetadata(OnAutoSizeSeriesHeightPropertyChanged));

        public static readonly DependencyProperty AutoSizeIntervalProperty = DependencyProperty.Register("AutoSizeInterval", typeof(bool), typeof(Scheduler), new PropertyMetadata(OnAutoSizeIntervalPropertyChanged));

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable<IAppointment>), typeof(Scheduler), new PropertyMetadata(OnItemsSourcePropertyChanged));

        public static readonly DependencyProperty DateProperty = DependencyProperty.Register("Date", typeof(DateTime), typeof(Scheduler), new PropertyMetadata(OnDatePropertyChanged));

        public static readonly DependencyProperty IntervalProperty = DependencyProperty.Register("Interval", typeof(TimeSpan), typeof(Scheduler), new PropertyMetadata(OnIntervalPropertyChanged));

        public static readonly DependencyProperty ViewModeProperty = DependencyProperty.Register("ViewMode", typeof(ViewMode), typeof(Scheduler), new PropertyMetadata(OnViewModePropertyChanged));

        public static readonly DependencyProperty StartTimeProperty = DependencyProperty.Register("StartTime", typeof(TimeSpan), typeof(Scheduler), new PropertyMetadata(OnStartTimePropertyChanged));

        public static readonly DependencyProperty EndTimeProperty = DependencyProperty.Register("EndTime", typeof(TimeSpan), typeof(Scheduler), new PropertyMetadata(OnEndTimePropertyChanged));

        /// <summary>
        /// Container chosen through SelectedAppointmentContainer; in timeline mode its series is
        /// highlighted instead of the container alone.
        /// </summary>
        private AppointmentContainer _selectedAppointmentContainer;
        /// <summary>
        /// While true, UpdateSeries returns at once; it is set only around loops that change the
        /// visibility of many series.
        /// </summary>
        private bool _checkBoxCheckAllCheckedChanged = false;
        private Series _selectedSeries;
        private ObservableCollection<Series> _series;
        private InternalViewMode _internalViewMode;

        /// <summary>
        /// OnDeleteClicked is raised by InvokeAppointmentDeleteClickedEventHandler and
        /// SelectedItemChanged by the SelectedItem setter.
        /// </summary>
        public event EventHandler<DeleteEventArgs> OnDeleteClicked;
        public event EventHandler<SelectedItemChangedEventArgs> SelectedItemChanged;

        /// <summary>
        /// _intervalSize is written by CalculateIntervalSize and read only when AutoSizeInterval is
        /// on; _dayHeaderSize is the width of one day in timeline mode.
        /// </summary>
        private double _intervalSize;
        private double _dayHeaderSize;

        /// <summary>
        /// Template parts, null before OnApplyTemplate and whenever the template lacks the named
        /// element.
        /// </summary>
        Grid ELEMENT_GridIntervalPresenterContainer;
        StackPanel ELEMENT_IntervalHeaderContainerTimeline;
        StackPanel ELEMENT_StackPanelOrderButtons;
        Expander ELEMENT_ExpanderVisibleSeries;
        ScrollViewer ELEMENT_ScrollViewerIntervalPresenterContainer;
        ScrollViewer ELEMENT_ScrollViewerDayHeaders;
        StackPanel ELEMENT_IntervalPresenterContainer;
        Grid ELEMENT_AppointmentPresenterContainer;
        Grid ELEMENT_DayHeaderContainer;
        Button ELEMENT_ButtonNextDate;
        Button ELEMENT_ButtonPreviousDate;
        DatePicker ELEMENT_DatePicker;
        TextBlock ELEMENT_TextBlockCurrentDate;
        CheckBox ELEMENT_CheckBoxCheckAll;
        ListBox ELEMENT_ListBoxVisibleDataSeries;
        Rectangle ELEMENT_RectangleHorizontalScrollBarFiller;
        Rectangle ELEMENT_RectangleVerticalScrollBarFiller;
        Button ELEMENT_ButtonOrderUp;
        Button ELEMENT_ButtonOrderDown;
        Button ELEMENT_ButtonOrderFirst;
        Button ELEMENT_ButtonOrderLast;
        StackPanel ELEMENT_IntervalHeaderContainerCalendar;
        Grid ELEMENT_DataSeriesHeaderContainer;
        ScrollViewer ELEMENT_ScrollViewerSeriesHeaders;

        /// <summary>
        /// Context menu parts built in the constructor and kept for the control's lifetime; they
        /// are internal so other classes of this library can reach them.
        /// </summary>
        internal ContextMenu ELEMENT_ContextMenu;
        internal MenuItem ELEMENT_MenuItemCopyDay;
        internal MenuItem ELEMENT_MenuItemCopyDataSeries;
        internal MenuItem ELEMENT_MenuItemCopyAppointment;
        internal MenuItem ELEMENT_MenuItemDeleteDay;
        internal MenuItem ELEMENT_MenuItemDeleteRange;
        internal MenuItem ELEMENT_MenuItemPaste;
        internal MenuItem ELEMENT_MenuItemInterval;
        internal MenuItem ELEMENT_MenuItemStartTime;
        internal MenuItem ELEMENT_MenuItemEndTime;
        internal TimeSpanPicker ELEMENT_TimePickerInterval;
        internal TimeSpanPicker ELEMENT_TimePickerStartTime;
        internal TimeSpanPicker ELEMENT_TimePickerEndTime;
        internal MenuItem ELEMENT_MenuItemAutoSizeInterval;
        internal CheckBox ELEMENT_CheckBoxAutoSizeInterval;
        internal MenuItem ELEMENT_MenuItemAutoSizeRowHeight;
        internal CheckBox ELEMENT_CheckBoxAutoSizeRowHeight;

        #endregion
        #region Internal Properties

        internal Series SelectedSeries
        {
            get
            {
                return _selectedSeries;
            }
            // The old series is unmarked before the field changes, and a null value only clears
            // the highlight.
            set
            {
                UnselectSeries(_selectedSeries);
                _selectedSeries = value;
                SelectSeries(_selectedSeries);
            }
        }

        internal AppointmentContainer SelectedAppointmentContainer
        {
            get
            {
                return _selectedAppointmentContainer;
            }
            // The series set last is unmarked first in timeline mode.
            set
            {
                // A series selected through its header is unselected as well.
                if (InternalViewMode == InternalViewMode.Timeline)
                    UnselectSeries(_selectedSeries);

                // The previous choice is unmarked the way it was marked: its whole series in
                // timeline mode, the container alone in calendar mode.
                if (_selectedAppointmentContainer != null)
                {
                    if (InternalViewMode == InternalViewMode.Timeline)
                        UnselectSeries(_selectedAppointmentContainer.Series);
                    else
                        _selectedAppointmentContainer.IsSelected = false;
                }

                _selectedAppointmentContainer = value;

                if (_selectedAppointmentContainer != null)
                {
                    if (InternalViewMode == InternalViewMode.Timeline)
                        SelectSeries(_selectedAppointmentContainer.Series);
                    else
                        _selectedAppointmentContainer.IsSelected = true;

                    // The field is written directly rather than through SelectedSeries, since the
                    // series was already highlighted above; a null value leaves _selectedSeries
                    // unchanged.
                    _selectedSeries = _selectedAppointmentContainer.Series;
                }
            }
        }

        internal ObservableCollection<Series> Series
        {
            get
            {
                return _series;
            }
            set
            {
                _series = value;
            }
        }

        internal InternalViewMode InternalViewMode
        {
            get
            {
                return _internalViewMode;
            }
            set
            {
                _internalViewMode = value;
            }
        }

        /// <summary>
        /// The setter stores a value that the getter returns only while AutoSizeInterval is on;
        /// otherwise the mode default of 60 or 40 applies.
        /// </summary>
        internal double IntervalSize
        {
            get
            {
                if (AutoSizeInterval)
                    return _intervalSize;

                if (InternalViewMode == InternalViewMode.Timeline)
                    return DEFAULT_IntervalSizeTimeline;

                return DEFAULT_IntervalSizeCalendar;
            }
            set
            {
                _intervalSize = value;
            }
        }

        /// <summary>
        /// Set by CalculateIntervalSize as IntervalSize times the intervals in one day;
        /// UpdateDayHeaders and UpdateIntervalSize use it as the timeline column width.
        /// </summary>
        internal double DayHeaderSize
        {
            get
            {
                return _dayHeaderSize;
            }
            set
            {
                _dayHeaderSize = value;
            }
        }

        /// <summary>
        /// Start of the visible range; example: BeginDate the 3rd at 0:00 with StartTime 8:00 gives
        /// the 3rd at 8:00.
        /// </summary>
        internal DateTime BeginDateTime
        {
            get
            {
                return BeginDate.Add(StartTime);
            }
        }

        /// <summary>
        /// Length of the visible part of one day; with StartTime 8:00 and VisibleEndTime 17:00 it
        /// is nine hours.
        /// </summary>
        internal TimeSpan TimeSpanPerDay
        {
            get
            {
                return VisibleEndTime.Subtract(StartTime);
            }
        }

        /// <summary>
        /// Day views use the date part of Date; week views use the date part of
        /// Helper.GetMonday(Date).
        /// </summary>
        internal DateTime BeginDate
        {
            get
            {
                switch (ViewMode)
                {
                    case ViewMode.TimelineDay:
                    case ViewMode.CalendarDay:
                        return Date.Date;
                    default:
                        return Helper.GetMonday(Date).Date;
                }
            }
        }

        /// <summary>
        /// End of the visible range; with EndDate the 9th and VisibleEndTime 17:00 it is the 9th at
        /// 17:00.
        /// </summary>
        public DateTime EndDateTime
        {
            get
            {
                return EndDate.Add(VisibleEndTime);
            }
        }

        /// <summary>
        /// Day views give the same day as BeginDate; week views give six days after
        /// Helper.GetMonday(Date.Date).
        /// </summary>
        internal DateTime EndDate
        {
            get
            {
                switch (ViewMode)
                {
                    case ViewMode.TimelineDay:
                    case ViewMode.CalendarDay:
                        return Date.Date;
                    default:
                        return Helper.GetMonday(Date.Date).AddDays(6);
                }
            }
        }

        /// <summary>
        /// Integer division drops a partial last interval: StartTime 8:00, EndTime 17:30 and
        /// Interval 1h give 9.5 hours of ticks divided by one hour, which is 9, so 9 hours after
        /// 8:00 is 17:00.
        /// </summary>
        internal TimeSpan VisibleEndTime
        {
            get
            {
                return TimeSpan.FromTicks(EndTime.Subtract(StartTime).Ticks / Interval.Ticks * Interval.Ticks).Add(StartTime);
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Raises OnDeleteClicked with the given appointment; without subscribers nothing happens.
        /// </summary>
        internal void InvokeAppointmentDeleteClickedEventHandler(IAppointment appointment)
        {
            if (OnDeleteClicked != null)
                OnDeleteClicked(this, new DeleteEventArgs(appointment));
        }

        internal void UpdateSeries()
        {
            // Returns while the template is missing or while a visibility loop holds the flag, so
            // callers may call it freely.
            if (ELEMENT_AppointmentPresenterContainer == null || _checkBoxCheckAllCheckedChanged || ELEMENT_DayHeaderContainer == null)
                return;

            ELEMENT_AppointmentPresenterContainer.Children.Clear();
            ELEMENT_AppointmentPresenterContainer.RowDefinitions.Clear();
            ELEMENT_AppointmentPresenterContainer.ColumnDefinitions.Clear();
            ELEMENT_DataSeriesHeaderContainer.Children.Clear();
            ELEMENT_DataSeriesHeaderContainer.RowDefinitions.Clear();

            switch (ViewMode)
            {
                case ViewMode.TimelineDay:
                case ViewMode.TimelineWeek:
                    // Timeline mode creates, for each visible series in collection order, one
                    // SeriesPresenter row and one SeriesHeader row with the same index, which
                    // MoveSeries and GetSeriesIndex rely on.
                    foreach (Series series in Series.Where(s => s.IsVisible))
                    {
                        ELEMENT_AppointmentPresenterContainer.RowDefinitions.Add(new RowDefinition());
                        SeriesPresenter seriesPresenter = new SeriesPresenter();
                        seriesPresenter.OwningScheduler = this;
                        seriesPresenter.Series = series;
                        ELEMENT_AppointmentPresenterContainer.Children.Add(seriesPresenter);
                        Grid.SetRow(seriesPresenter, ELEMENT_AppointmentPresenterContainer.RowDefinitions.Count - 1);


                        ELEMENT_DataSeriesHeaderContainer.RowDefinitions.Add(new RowDefinition());

                        SeriesHeader seriesHeader = new SeriesHeader();
                        // The header's Header is bound to a path named Key on its data context.
                        seriesHeader.SetBinding(SeriesHeader.HeaderProperty, new Binding("Key"));
                        seriesHeader.Series = series;
                        seriesHeader.OwningScheduler = this;

                        ELEMENT_DataSeriesHeaderContainer.Children.Add(seriesHeader);
                        Grid.SetRow(seriesHeader, ELEMENT_DataSeriesHeaderContainer.RowDefinitions.Count - 1);
                    }
                    break;
                // Calendar modes show only the first series, or none when the collection is empty,
                // and leave the series header grid empty.
                case ViewMode.CalendarDay:
                    DayPresenter dayPresenter = new DayPresenter();
                    dayPresenter.Series = Series.FirstOrDefault();
                    dayPresenter.OwningScheduler = this;
                    dayPresenter.DayOfWeek = 0;
                    ELEMENT_AppointmentPresenterContainer.Children.Add(dayPresenter);
                    break;
                case ViewMode.CalendarWeek:

                    // Seven equal columns with DayOfWeek 0 to 6, one DayPresenter per day of the
                    // week.
                    for (int i = 0; i < 7; i++)
                    {
                        ELEMENT_AppointmentPresenterContainer.ColumnDefinitions.Add(new ColumnDefinition());
                        dayPresenter = new DayPresenter();
                        dayPresenter.DayOfWeek = i;
                        dayPresenter.Series = Series.FirstOrDefault();
                        dayPresenter.OwningScheduler = this;
                        ELEMENT_AppointmentPresenterContainer.Children.Add(dayPresenter);
                        Grid.SetColumn(dayPresenter, ELEMENT_AppointmentPresenterContainer.ColumnDefinitions.Count - 1);
                    }
                    break;
            }

            // The new row and header of the selected series are highlighted again.
            if (InternalViewMode == InternalViewMode.Timeline)
                SelectSeries(_selectedSeries);

            // The fresh row definitions get their heights from AutoSizeSeriesHeight.
            UpdateSeriesHeight();
        }

        /// <summary>
        /// Shows the right-click contextmenu
        /// </summary>
        /// <param name="e"></param>
        internal void ShowContextMenu(MouseButtonEventArgs e)
        {
            // Marking the event handled keeps routed handlers that ignore handled events from
            // reacting to the same click.
            e.Handled = true;
            ELEMENT_ContextMenu.IsOpen = true;
        }
        #endregion
    }
}
