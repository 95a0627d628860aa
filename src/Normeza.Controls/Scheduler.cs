/*
 * Renders a scheduler control that groups IAppointment items into rows by GroupingMember and lays
 * them out against a grid of time intervals for a day, a week or a work week. ItemsSource changes
 * reach the DataSeries collection through InitializeDataSeries or OnItemsSourceCollectionChanged.
 * The DataSeries CollectionChanged handler then rebuilds one DataSeriesPresenter and one
 * DataSeriesHeader for each visible series. Changes to Date, Interval, StartTime, EndTime,
 * ViewMode and the auto-size flags all lead into UpdateInterval, UpdateRowHeight or
 * UpdateViewMode, which recompute sizes and rebuild the interval and day headers. Template parts
 * are fetched in OnApplyTemplate and stay null until then, so every update method checks them
 * first; the context menu is built in code in the constructor and only raises copy, paste and
 * delete events for outside handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Collections.Specialized;

namespace Normeza.Controls
{
    #region TemplateVisualStates (ViewModes)

    // These are the two states UpdateViewMode switches between with VisualStateManager.GoToState:
    // the three Calendar view modes go to Calendar and the three Timeline modes go to TimeLine.
    [TemplateVisualStateAttribute(Name = "TimeLine", GroupName = "ViewModes")]
    [TemplateVisualStateAttribute(Name = "Calendar", GroupName = "ViewModes")]
    #endregion
    public class Scheduler : Control
    {
        /// <summary>
        /// Sets defaults and builds the context menu in code, so the menu and its pickers exist
        /// before any template is applied. Setting Date, Interval, StartTime and EndTime here
        /// already fires their change callbacks, but no template part is assigned yet, so the
        /// update methods skip their work after their null checks.
        /// </summary>
        public Scheduler()
        {
            this.DefaultStyleKey = typeof(Scheduler);

            DataSeries = new ObservableCollection<DataSeries>();
            Date = DateTime.Now;
            Interval = TimeSpan.FromHours(1);
            // StartTime 0 and EndTime of one full day make the default range a whole day.
            // FromDays(1) has Hours 0 and Days 1, and the date arithmetic later turns that into
            // midnight of the next day through AddDays(EndTime.Days).
            StartTime = new TimeSpan();
            EndTime = TimeSpan.FromDays(1);
      
            ELEMENT_CheckBoxAutoSizeInterval = new CheckBox();
            ELEMENT_CheckBoxAutoSizeInterval.Content = "  Intervallbreite automatisch anpassen";
            ELEMENT_CheckBoxAutoSizeInterval.DataContext = this;
            // DataContext is the control itself, so this TwoWay binding writes the check box state
            // back to AutoSizeIntervalWidth, whose callback then runs UpdateInterval.
            ELEMENT_CheckBoxAutoSizeInterval.SetBinding(CheckBox.IsCheckedProperty, new Binding("AutoSizeIntervalWidth") { Mode = BindingMode.TwoWay });

            ELEMENT_CheckBoxAutoSizeRowHeight = new CheckBox();
            ELEMENT_CheckBoxAutoSizeRowHeight.Content = "  Zeilenhöhe automatisch anpassen";
            ELEMENT_CheckBoxAutoSizeRowHeight.DataContext = this;
            // Same pattern for rows: toggling writes AutoSizeRowHeight, whose callback runs
            // UpdateRowHeight.
            ELEMENT_CheckBoxAutoSizeRowHeight.SetBinding(CheckBox.IsCheckedProperty, new Binding("AutoSizeRowHeight") { Mode = BindingMode.TwoWay });

            // The check box is the menu item's header, so a click toggles it through its binding;
            // no Click handler is attached to this item.
            ELEMENT_MenuItemAutoSizeInterval = new MenuItem { Header = ELEMENT_CheckBoxAutoSizeInterval, Padding = new Thickness { Left = -24D, Bottom = 2, Right = 2, Top = 2 } };

            ELEMENT_MenuItemAutoSizeRowHeight = new MenuItem { Header = ELEMENT_CheckBoxAutoSizeRowHeight, Padding = new Thickness { Left = -24D, Bottom = 2, Right = 2, Top = 2 } };

            ELEMENT_TimePickerInterval = new TimeSpanPicker();
            ELEMENT_TimePickerInterval.Header = "Intervall:";
            // The interval picker only offers values between five minutes and six hours.
            ELEMENT_TimePickerInterval.Maximum = TimeSpan.FromHours(6);
            ELEMENT_TimePickerInterval.Minimum = TimeSpan.FromMinutes(5);
            ELEMENT_TimePickerInterval.DataContext = this;
            // Interval, StartTime and EndTime are all bound TwoWay, so a picker change sets the
            // property and its callback rebuilds the interval grid through UpdateInterval.
            ELEMENT_TimePickerInterval.SetBinding(TimeSpanPicker.ValueProperty, new Binding("Interval") { Mode = BindingMode.TwoWay });
           
            ELEMENT_TimePickerStartTime = new TimeSpanPicker();
            ELEMENT_TimePickerStartTime.Header = "Beginn:";
            ELEMENT_TimePickerStartTime.DataContext = this;
            ELEMENT_TimePickerStartTime.SetBinding(TimeSpanPicker.ValueProperty, new Binding("StartTime") { Mode = BindingMode.TwoWay });

            ELEMENT_TimePickerEndTime = new TimeSpanPicker();
            ELEMENT_TimePickerEndTime.Header = "Ende:";
            ELEMENT_TimePickerEndTime.DataContext = this;
            // The end picker stops at one day, the same as the default EndTime of FromDays(1).
            ELEMENT_TimePickerEndTime.Maximum = TimeSpan.FromDays(1);
            ELEMENT_TimePickerEndTime.SetBinding(TimeSpanPicker.ValueProperty, new Binding("EndTime") { Mode = BindingMode.TwoWay });

            ELEMENT_ContextMenu = new ContextMenu();
            // Icons are loaded as relative pack resources from the Images folder of the
            // Normeza.Controls assembly.
            ELEMENT_MenuItemCopyDataSeries = new MenuItem
            {
                Header = "Zeile kopieren",
                Icon = new Image { Source = new BitmapImage(new Uri("/Normeza.Controls;component/Images/copySmall.png", UriKind.Relative)) }
            };
            ELEMENT_MenuItemCopyDay = new MenuItem
            {
                Header = "Tag kopieren",
                Icon = new Image { Source = new BitmapImage(new Uri("/Normeza.Controls;component/Images/copySmall.png", UriKind.Relative)) }
            };
            ELEMENT_MenuItemCopyAppointment = new MenuItem
            {
                Header = "Eintrag kopieren",
                Icon = new Image { Source = new BitmapImage(new Uri("/Normeza.Controls;component/Images/copySmall.png", UriKind.Relative)) }
            };
            ELEMENT_MenuItemPaste = new MenuItem
            {
                Header = "Einfügen",
                Icon = new Image { Source = new BitmapImage(new Uri("/Normeza.Controls;component/Images/pasteSmall.png", UriKind.Relative)) }
            };
            ELEMENT_MenuItemDeleteDay = new MenuItem
            {
                Header = "Tag löschen",
                Icon = new Image { Source = new BitmapImage(new Uri("/Normeza.Controls;component/Images/deleteSmall.png", UriKind.Relative)) }
            };
            ELEMENT_MenuItemDeleteRange = new MenuItem
            {
                Header = "Zeitraum löschen",
                Icon = new Image { Source = new BitmapImage(new Uri("/Normeza.Controls;component/Images/deleteSmall.png", UriKind.Relative)) }
            };
            ELEMENT_MenuItemInterval = new MenuItem { Header = ELEMENT_TimePickerInterval };
            ELEMENT_MenuItemStartTime = new MenuItem { Header = ELEMENT_TimePickerStartTime };
            ELEMENT_MenuItemEndTime = new MenuItem { Header = ELEMENT_TimePickerEndTime };

            // Copy, paste and delete start disabled, and the right-click handler resets them to
            // disabled each time. The fields are internal, so code elsewhere in the assembly can
            // enable them before calling ShowContextMenu.
            ELEMENT_MenuItemCopyDay.IsEnabled = false;
            ELEMENT_MenuItemCopyAppointment.IsEnabled = false;
            ELEMENT_MenuItemCopyDataSeries.IsEnabled = false;
            ELEMENT_MenuItemPaste.IsEnabled = false;
            ELEMENT_MenuItemDeleteDay.IsEnabled = false;
            ELEMENT_MenuItemDeleteRange.IsEnabled = false;

            // The copy, paste and delete items only raise the matching events. The work is left to
            // the handlers of those events.
            ELEMENT_MenuItemCopyAppointment.Click += OnMenuItemCopyClicked;
            ELEMENT_MenuItemCopyDay.Click += OnMenuItemCopyClicked;
            ELEMENT_MenuItemCopyDataSeries.Click += OnMenuItemCopyClicked;
            ELEMENT_MenuItemPaste.Click += OnMenuItemPasteClicked;
            ELEMENT_MenuItemDeleteDay.Click += OnMenuItemDeleteClicked;
            ELEMENT_MenuItemDeleteRange.Click += OnMenuItemDeleteClicked;

            // The menu holds the two auto-size toggles, the three copy items, paste, the two
            // delete items, and then the interval, start and end pickers, with separators between
            // the groups.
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

            // Subscribed last, once all menu parts exist. From here on every change to DataSeries
            // rebuilds the row presenters through OnDataSeriesCollectionChanged.
            this.DataSeries.CollectionChanged += OnDataSeriesCollectionChanged;
            
            // Right clicks on the control open ELEMENT_ContextMenu through
            // Scheduler_MouseRightButtonDown.
            this.MouseRightButtonDown += new MouseButtonEventHandler(Scheduler_MouseRightButtonDown);
        }

        /// <summary>
        /// Opens the menu and forces a layout pass so its items are measured at once.
        /// </summary>
        internal void ShowContextMenu(MouseButtonEventArgs e)
        {
            ELEMENT_ContextMenu.IsOpen = true;
            ELEMENT_ContextMenu.UpdateLayout();
        }

        /// <summary>
        /// Marks the click handled so it goes no further up the element tree, disables every copy,
        /// paste and delete item, then opens the menu. On this path only the auto-size toggles and
        /// the time pickers stay usable.
        /// </summary>
        void Scheduler_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            ELEMENT_MenuItemCopyDay.IsEnabled = false;
            ELEMENT_MenuItemCopyAppointment.IsEnabled = false;
            ELEMENT_MenuItemCopyDataSeries.IsEnabled = false;
            ELEMENT_MenuItemPaste.IsEnabled = false;
            ELEMENT_MenuItemDeleteDay.IsEnabled = false;
            ELEMENT_MenuItemDeleteRange.IsEnabled = false;
            ShowContextMenu(e);
        }

        #region Events

        /// <summary>
        /// Raised by both delete menu items and by InvokeAppointmentDeleteClickedEventHandler. Each
        /// time the sender is this Scheduler and the DeleteEventArgs is built with no arguments.
        /// </summary>
        public event EventHandler<DeleteEventArgs> OnDeleteClicked;
        /// <summary>
        /// Writes a line to the debug output, then raises OnDeleteClicked if any handler is
        /// attached.
        /// </summary>
        internal void InvokeAppointmentDeleteClickedEventHandler(IAppointment appointment)
        {
            Debug.WriteLine("AppointmentDeleteClicked");
            if (OnDeleteClicked != null)
                OnDeleteClicked(this, new DeleteEventArgs());
        }

        public event EventHandler<PasteEventArgs> OnPasteClicked;

        public event EventHandler<CopyEventArgs> OnCopyClicked;

        /// <summary>
        /// Shared by all three copy items. The sender passed on is the Scheduler and the args are
        /// built with no arguments, so the args themselves do not say which copy item was clicked.
        /// </summary>
        void OnMenuItemCopyClicked(object sender, RoutedEventArgs e)
        {
            if (OnCopyClicked != null)
                OnCopyClicked(this, new CopyEventArgs());
        }

        void OnMenuItemPasteClicked(object sender, RoutedEventArgs e)
        {
            if (OnPasteClicked != null)
                OnPasteClicked(this, new PasteEventArgs());
        }

        /// <summary>
        /// Shared by both delete items, with the same kind of empty args as the copy handler.
        /// </summary>
        void OnMenuItemDeleteClicked(object sender, RoutedEventArgs e)
        {
            if (OnDeleteClicked != null)
                OnDeleteClicked(this, new DeleteEventArgs());
        }

        /// <summary>
        /// Raised from the SelectedAppointmentPresenter setter with the new and the previous
        /// SelectedItem.
        /// </summary>
        public event EventHandler<SelectedItemChangedEventArgs> SelectedItemChanged;
        #endregion

        #region overwritten methods
        /// <summary>
        /// Fetches each named part with a direct cast: a part of the wrong type throws
        /// InvalidCastException, while a missing part leaves its field null and its feature off.
        /// Handlers are attached only to the parts that were found. The update calls at the end
        /// fill the new containers from the current property values, because changes made before
        /// the template existed were skipped by their null checks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            ELEMENT_ScrollViewerDataSeriesContainer = (ScrollViewer)GetTemplateChild(TemplateChild_ScrollViewerDataSeriesContainer);
            ELEMENT_ScrollViewerIntervalHeaderContainer = (ScrollViewer)GetTemplateChild(TemplateChild_ScrollViewerIntervalHeaderContainer);
            ELEMENT_ScrollViewerDataSeriesHeaderContainer = (ScrollViewer)GetTemplateChild(TemplateChild_ScrollViewerDataSeriesHeaderContainer);
            ELEMENT_RectangleHorizontalScrollBarFiller = (Rectangle)GetTemplateChild(TemplateChild_RectangleHorizontalScrollBarFiller);
            ELEMENT_RectangleVerticalScrollBarFiller = (Rectangle)GetTemplateChild(TemplateChild_RectangleVerticalScrollBarFiller);
           
            // The callbacks registered here keep the scroll viewers in step. The row header column
            // drives the data area vertically, and the data area drives both the header column and
            // the interval header.
            if (ELEMENT_ScrollViewerDataSeriesHeaderContainer != null)
            {
                Helper.RegisterForNotification("VerticalOffset", ELEMENT_ScrollViewerDataSeriesHeaderContainer, OnScrollViewerDataSeriesHeaderContainerVerticalOffsetChanged);
            }

            if (ELEMENT_ScrollViewerDataSeriesContainer != null)
            {
                // Resizing the data area re-runs the auto-size calculations, which divide its
                // viewport width and height.
                ELEMENT_ScrollViewerDataSeriesContainer.SizeChanged += new SizeChangedEventHandler(ELEMENT_ScrollViewerDataSeriesContainer_SizeChanged);
                Helper.RegisterForNotification("HorizontalOffset", ELEMENT_ScrollViewerDataSeriesContainer, OnScrollViewerDataSeriesContainerHorizontalOffsetChanged);
                Helper.RegisterForNotification("VerticalOffset", ELEMENT_ScrollViewerDataSeriesContainer, OnScrollViewerDataSeriesContainerVerticalOffsetChanged);
                Helper.RegisterForNotification("ComputedHorizontalScrollBarVisibility", ELEMENT_ScrollViewerDataSeriesContainer, OnScrollViewerDataSeriesContainerComputedHorizontalScrollBarVisibilityChanged);
                Helper.RegisterForNotification("ComputedVerticalScrollBarVisibility", ELEMENT_ScrollViewerDataSeriesContainer, OnScrollViewerDataSeriesContainerComputedVerticalScrollBarVisibilityChanged);
            }

            ELEMENT_DataSeriesContainer = (StackPanel)GetTemplateChild(TemplateChild_DataSeriesContainer);
            ELEMENT_IntervalHeaderContainer = (StackPanel)GetTemplateChild(TemplateChild_IntervalHeaderContainer);
            ELEMENT_DayHeaderContainer = (StackPanel)GetTemplateChild(TemplateChild_DayHeaderContainer);
            ELEMENT_DataSeriesHeaderContainer = (StackPanel)GetTemplateChild(TemplateChild_DataSeriesHeaderContainer);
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

            ELEMENT_ListBoxVisibleDataSeries = (ListBox)GetTemplateChild(TemplateChild_ListBoxVisibleDataSeries);
            if (ELEMENT_ListBoxVisibleDataSeries != null)
            {
                // The list of all series, visible or hidden, is bound directly to DataSeries, so
                // it follows adds and removes without further code.
                ELEMENT_ListBoxVisibleDataSeries.ItemsSource = DataSeries;
            }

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

            ELEMENT_CheckBoxCheckAll = (CheckBox)GetTemplateChild(TemplateChild_CheckBoxCheckAll);
            if (ELEMENT_CheckBoxCheckAll != null)
            {
                ELEMENT_CheckBoxCheckAll.Checked += ELEMENT_CheckBoxCheckAll_CheckedChanged;
                ELEMENT_CheckBoxCheckAll.Unchecked += ELEMENT_CheckBoxCheckAll_CheckedChanged;
                ELEMENT_CheckBoxCheckAll.Indeterminate += ELEMENT_CheckBoxCheckAll_CheckedChanged;
            }
            
            // Brings the new template parts in line with the current state: visual state and menu,
            // date caption, row presenters, then interval widths and headers.
            UpdateViewMode();
            UpdateTextBlockCurrentDate();
            UpdateVisibleDataSeriesPresenters();
            UpdateInterval();

            base.OnApplyTemplate();
        }
        #endregion
        #region Dependency properties

        /// <summary>
        /// Only assigning a new reference runs the callback. Changes inside the collection are
        /// tracked only when it implements INotifyCollectionChanged.
        /// </summary>
        public IEnumerable<IAppointment> ItemsSource
        {
            get { return (IEnumerable<IAppointment>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable<IAppointment>), typeof(Scheduler), new PropertyMetadata(OnItemsSourcePropertyChanged));
        /// <summary>
        /// Moves the CollectionChanged subscription from the old source to the new one and rebuilds
        /// all rows in between, so events from the old collection no longer reach
        /// OnItemsSourceCollectionChanged. A null or non-notifying value passes through the as-cast
        /// as null and is skipped by the wire methods.
        /// </summary>
        static void OnItemsSourcePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var scheduler = (Scheduler)o;

            scheduler.UnwireNotifyCollectionChangedEvent(e.OldValue as INotifyCollectionChanged);
            scheduler.InitializeDataSeries();
            scheduler.WireNotifyCollectionChangedEvent(e.NewValue as INotifyCollectionChanged);
        }

        /// <summary>
        /// A change runs UpdateViewMode, which also shifts the visible date range and rebuilds
        /// headers and rows.
        /// </summary>
        public SchedulerViewMode ViewMode
        {
            get { return (SchedulerViewMode)GetValue(ViewModeProperty); }
            set { SetValue(ViewModeProperty, value); }
        }

        public static readonly DependencyProperty ViewModeProperty =
            DependencyProperty.Register("ViewMode", typeof(SchedulerViewMode), typeof(Scheduler), new PropertyMetadata(OnViewModePropertyChanged));
        static void OnViewModePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Scheduler scheduler = (Scheduler)o;
            scheduler.UpdateViewMode();
        }

        /// <summary>
        /// Length of one grid column. It is the step of the interval loops and the tick divisor in
        /// VisibleEndTime and in the day header width.
        /// </summary>
        public TimeSpan Interval
        {
            get { return (TimeSpan)GetValue(IntervalProperty); }
            set { SetValue(IntervalProperty, value); }
        }
        
        public static readonly DependencyProperty IntervalProperty =
            DependencyProperty.Register("Interval", typeof(TimeSpan), typeof(Scheduler), new PropertyMetadata(OnIntervalPropertyChanged));
        static void OnIntervalPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Scheduler scheduler = (Scheduler)o;
            scheduler.UpdateInterval();
        }

        /// <summary>
        /// Any point inside the wanted range. Only Date.Date is used, and the week views start from
        /// Helper.GetMonday of it. A change rebuilds the interval grid and the date caption.
        /// </summary>
        public DateTime Date
        {
            get { return (DateTime)GetValue(DateProperty); }
            set { SetValue(DateProperty, value); }
        }

        public static readonly DependencyProperty DateProperty =
            DependencyProperty.Register("Date", typeof(DateTime), typeof(Scheduler), new PropertyMetadata(OnDatePropertyChanged));
        static void OnDatePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Scheduler scheduler = (Scheduler)o;
            scheduler.UpdateInterval();
            scheduler.UpdateTextBlockCurrentDate();
        }

        /// <summary>
        /// Offset from midnight where each visible day begins. Its Days part is added separately,
        /// so a value of a day or more lands on a later calendar day.
        /// </summary>
        public TimeSpan StartTime
        {
            get { return (TimeSpan)GetValue(StartTimeProperty); }
            set { SetValue(StartTimeProperty, value); }
        }

        public static readonly DependencyProperty StartTimeProperty =
            DependencyProperty.Register("StartTime", typeof(TimeSpan), typeof(Scheduler), new PropertyMetadata(OnStartTimePropertyChanged));
        static void OnStartTimePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Scheduler scheduler = (Scheduler)o;
            scheduler.UpdateInterval();
        }

        /// <summary>
        /// End of each visible day as an offset from midnight. Only whole intervals that end by
        /// then are shown.
        /// </summary>
        public TimeSpan EndTime
        {
            get { return (TimeSpan)GetValue(EndTimeProperty); }
            set { SetValue(EndTimeProperty, value); }
        }

        public static readonly DependencyProperty EndTimeProperty =
            DependencyProperty.Register("EndTime", typeof(TimeSpan), typeof(Scheduler), new PropertyMetadata(OnEndTimePropertyChanged));
        static void OnEndTimePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Scheduler scheduler = (Scheduler)o;
            scheduler.UpdateInterval();
        }

        /// <summary>
        /// PropertyMetadata here sets only a callback, so the default is false and IntervalSize
        /// then returns the fixed width for the mode.
        /// </summary>
        public bool AutoSizeIntervalWidth
        {
            get { return (bool)GetValue(AutoSizeIntervalWidthProperty); }
            set { SetValue(AutoSizeIntervalWidthProperty, value); }
        }

        public static readonly DependencyProperty AutoSizeIntervalWidthProperty =
            DependencyProperty.Register("AutoSizeIntervalWidth", typeof(bool), typeof(Scheduler), new PropertyMetadata(OnAutoSizeIntervalWidthPropertyChanged));
        static void OnAutoSizeIntervalWidthPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Scheduler scheduler = (Scheduler)o;
            scheduler.UpdateInterval();
        }

        /// <summary>
        /// Defaults to false, which gives every row DEFAULT_ROWHEIGHT.
        /// </summary>
        public bool AutoSizeRowHeight
        {
            get { return (bool)GetValue(AutoSizeRowHeightProperty); }
            set { SetValue(AutoSizeRowHeightProperty, value); }
        }

        public static readonly DependencyProperty AutoSizeRowHeightProperty =
            DependencyProperty.Register("AutoSizeRowHeight", typeof(bool), typeof(Scheduler), new PropertyMetadata(OnAutoSizeRowHeightPropertyChanged));
        static void OnAutoSizeRowHeightPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            Scheduler scheduler = (Scheduler)o;
            scheduler.UpdateRowHeight();
        }
        #endregion

        /// <summary>
        /// With auto-size on, splits the viewport height evenly among the visible series and floors
        /// the result. For example, a viewport 450 high with four visible series gives
        /// Math.Floor(112.5) = 112. Each row and its header get the same height, so both columns
        /// stay aligned.
        /// </summary>
        internal void UpdateRowHeight()
        {
            if (ELEMENT_ScrollViewerDataSeriesContainer == null)
                return;

            double height = AutoSizeRowHeight == false ? DEFAULT_ROWHEIGHT : Math.Floor(ELEMENT_ScrollViewerDataSeriesContainer.ViewportHeight / DataSeries.Count(d => d.IsVisible));
            
            // update container
            if (ELEMENT_DataSeriesContainer != null)
                foreach (DataSeriesPresenter presenter in ELEMENT_DataSeriesContainer.Children.OfType<DataSeriesPresenter>())
                    presenter.Height = height;

            // update header container
            if (ELEMENT_DataSeriesHeaderContainer != null)
                foreach (DataSeriesHeader header in ELEMENT_DataSeriesHeaderContainer.Children.OfType<DataSeriesHeader>())
                    header.Height = height;
        }

        #region Properties

        /// <summary>
        /// Cuts the visible span down to a whole number of intervals by integer tick division. For
        /// example, StartTime 8:00, EndTime 17:30 and Interval 1 hour give 9.5 hours, truncated to
        /// 9, so the result is 17:00.
        /// </summary>
        internal TimeSpan VisibleEndTime
        {
            get
            {
                TimeSpan visibleTime = this.EndTime.Subtract(this.StartTime);
                long ticks = visibleTime.Ticks / this.Interval.Ticks * this.Interval.Ticks;
                return new TimeSpan(ticks).Add(this.StartTime);
            }
        }

        DataSeries _selectedDataSeries;
        /// <summary>
        /// Moves the Selected visual state from the old series' row and header to the new one. The
        /// old one is set back to Normal before the field changes, because
        /// UpdateDataSeriesVisualState finds the row through the field.
        /// </summary>
        internal DataSeries SelectedDataSeries
        {
            get { return _selectedDataSeries; }
            set
            {
                if (_selectedDataSeries != value)
                {
                    UpdateDataSeriesVisualState(_selectedDataSeries, "Normal");
                    _selectedDataSeries = value;
                    UpdateDataSeriesVisualState(_selectedDataSeries, "Selected");
                }
            }
        }

        AppointmentPresenter _selectedAppointmentPresenter;
        /// <summary>
        /// Clears IsSelected on the old presenter, stores the new one, and makes its series the
        /// selected series when the presenter belongs to one. A null value leaves
        /// SelectedDataSeries as it was. The old SelectedItem is read before the field changes so
        /// SelectedItemChanged can report both values.
        /// </summary>
        internal AppointmentPresenter SelectedAppointmentPresenter
        {
            get {
                return _selectedAppointmentPresenter;
            }
            set
            {
                if (_selectedAppointmentPresenter != value)
                {
                    IAppointment oldValue = this.SelectedItem;
                    if (_selectedAppointmentPresenter != null)
                        _selectedAppointmentPresenter.IsSelected = false;
                    _selectedAppointmentPresenter = value;
                    if (_selectedAppointmentPresenter != null && _selectedAppointmentPresenter.DataSeriesPresenter != null)
                        SelectedDataSeries = _selectedAppointmentPresenter.DataSeriesPresenter.DataSeries;
                    if (SelectedItemChanged != null)
                        SelectedItemChanged(this, new SelectedItemChangedEventArgs(this.SelectedItem, oldValue));
                }
            }
        }

        /// <summary>
        /// Taken from the selected presenter and null when none is selected. There is no setter;
        /// selection changes go through SelectedAppointmentPresenter.
        /// </summary>
        public IAppointment SelectedItem
        {
            get { return _selectedAppointmentPresenter == null ? null : _selectedAppointmentPresenter.Appointment; }
        }

        double _intervalSize;
        /// <summary>
        /// With auto width on, returns the value UpdateIntervalWidth last stored. Otherwise the
        /// stored value is ignored and the width is 40 in the Calendar modes and 60 in the Timeline
        /// modes or any other mode.
        /// </summary>
        internal double IntervalSize
        {
            get
            {
                if (this.AutoSizeIntervalWidth == true)
                    return _intervalSize;
                else
                {
                    switch (this.ViewMode)
                    {
                        case SchedulerViewMode.CalendarDay:
                        case SchedulerViewMode.CalendarWeek:
                        case SchedulerViewMode.CalendarWorkweek:
                            return DEFAULT_IntervalSize_CalendarMode;
                        case SchedulerViewMode.TimelineDay:
                        case SchedulerViewMode.TimelineWeek:
                        case SchedulerViewMode.TimelineWorkweek:
                            return DEFAULT_IntervalSize_TimelineMode;
                    }
                    return DEFAULT_IntervalSize_TimelineMode;
                }
            }
            set { this._intervalSize = value; }
        }

        ObservableCollection<DataSeries> _dataSeries;
        /// <summary>
        /// Rows of the scheduler, one for each distinct GroupingMember. The constructor subscribes
        /// to the instance it creates.
        /// </summary>
        internal ObservableCollection<DataSeries> DataSeries
        {
            get { return _dataSeries; }
            set { this._dataSeries = value; }
        }

        /// <summary>
        /// The three week-based modes start at Helper.GetMonday of the date part of Date. The day
        /// modes and any other value start at Date.Date itself.
        /// </summary>
        internal DateTime VisibleStartDate
        {
            get
            {
                switch (ViewMode)
                {
                    case SchedulerViewMode.CalendarWeek:
                    case SchedulerViewMode.CalendarWorkweek:
                    case SchedulerViewMode.TimelineWeek:
                    case SchedulerViewMode.TimelineWorkweek:
                        return Helper.GetMonday(Date.Date);
                    case SchedulerViewMode.CalendarDay:
                    case SchedulerViewMode.TimelineDay:
                    default:
                        return Date.Date;
                }
            }
        }

        /// <summary>
        /// Inclusive last day: six days after the start for a week (seven days shown), four for a
        /// work week (five days), and the start day itself in the day modes.
        /// </summary>
        internal DateTime VisibleEndDate
        {
            get
            {
                switch (ViewMode)
                {
                    case SchedulerViewMode.CalendarWeek:
                    case SchedulerViewMode.TimelineWeek:
                        return VisibleStartDate.AddDays(6);
                    case SchedulerViewMode.CalendarWorkweek:
                    case SchedulerViewMode.TimelineWorkweek:
                        return VisibleStartDate.AddDays(4);
                    case SchedulerViewMode.CalendarDay:
                    case SchedulerViewMode.TimelineDay:
                    default:
                        return Date.Date;
                }
            }
        }

        /// <summary>
        /// Combines the last visible day with VisibleEndTime. The TimeSpan is split because the
        /// DateTime constructor takes hours only up to 23: a VisibleEndTime of 24 hours has Hours 0
        /// and Days 1, so the result is midnight after the last day.
        /// </summary>
        internal DateTime MaximumVisibleDateTime
        {
            get
            {
                DateTime endDate = VisibleEndDate;
                DateTime visibleDate = new DateTime(endDate.Year, endDate.Month, endDate.Day, VisibleEndTime.Hours, VisibleEndTime.Minutes, VisibleEndTime.Seconds);
                return visibleDate.AddDays(VisibleEndTime.Days);
            }
        }

        /// <summary>
        /// Built the same way from the first visible day and StartTime, giving the first instant
        /// the grid shows.
        /// </summary>
        internal DateTime MinimumVisibleDateTime
        {
            get
            {
                DateTime startDate = VisibleStartDate;
                DateTime visibleDate = new DateTime(startDate.Year, startDate.Month, startDate.Day, StartTime.Hours, StartTime.Minutes, StartTime.Seconds);
                return visibleDate.AddDays(StartTime.Days);
            }
        }
        #endregion

        /// <summary>
        /// Counts the columns that the header loop in UpdateInterval will create, using the same
        /// rule per day, and divides the viewport width by that count. For example, StartTime 8:00,
        /// EndTime 17:00 and Interval 1 hour give 9 columns a day, 45 for a work week, and a
        /// viewport 900 wide gives 20.
        /// </summary>
        internal void UpdateIntervalWidth()
        {
            if (ELEMENT_ScrollViewerDataSeriesContainer == null)
                return;

            int intervalCount = 0;

            // Visits every visible day, the end date included, by stopping before the day after
            // VisibleEndDate.
            for (DateTime date = this.VisibleStartDate; date < this.VisibleEndDate.AddDays(1); date = date.AddDays(1))
            {
                DateTime endTime = new DateTime(date.Year, date.Month, date.Day, this.EndTime.Hours, this.EndTime.Minutes, this.EndTime.Seconds).AddDays(this.EndTime.Days);
                // A column counts only if it ends at or before the day's end, so a partial last
                // interval is dropped.
                for (DateTime time = new DateTime(date.Year, date.Month, date.Day, this.StartTime.Hours, this.StartTime.Minutes, this.StartTime.Seconds); time.Add(this.Interval) <= endTime; time = time.Add(this.Interval))
                    intervalCount++;
            }

            // Flooring keeps each width whole, and count times width never exceeds the viewport
            // width.
            this.IntervalSize = Math.Floor(ELEMENT_ScrollViewerDataSeriesContainer.ViewportWidth / intervalCount);
        }

        #region internal methods
        /// <summary>
        /// Picks the menu layout and visual state from the mode group, then refreshes the date
        /// caption, rows and interval grid, since the visible date range depends on the mode. A
        /// mode outside the six listed changes neither the menu nor the state.
        /// </summary>
        internal void UpdateViewMode()
        {
            switch (ViewMode)
            {
                case SchedulerViewMode.CalendarDay:
                case SchedulerViewMode.CalendarWeek:
                case SchedulerViewMode.CalendarWorkweek:
                    UpdateContextMenu(InternalViewMode.Calendar);
                    VisualStateManager.GoToState(this, "Calendar", false);
                    break;
                case SchedulerViewMode.TimelineDay:
                case SchedulerViewMode.TimelineWeek:
                case SchedulerViewMode.TimelineWorkweek:
                    UpdateContextMenu(InternalViewMode.TimeLine);
                    VisualStateManager.GoToState(this, "TimeLine", false);
                    break;
            }
            UpdateTextBlockCurrentDate();
            UpdateVisibleDataSeriesPresenters();
            UpdateInterval();
        }

        /// <summary>
        /// The Calendar layout hides the copy-row item and the TimeLine layout shows it.
        /// </summary>
        internal void UpdateContextMenu(InternalViewMode viewMode)
        {
            if (viewMode == InternalViewMode.Calendar)
            {
                ELEMENT_MenuItemCopyDataSeries.Visibility = Visibility.Collapsed;
            }
            else if (viewMode == InternalViewMode.TimeLine)
            {
                ELEMENT_MenuItemCopyDataSeries.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Builds the range caption with the current culture's month names and writes shared parts
        /// once. Different years give both full dates, and different months give day and month,
        /// then the full end date. Within one month the caption is the start day number and the
        /// full end date, and a single day gives one full date.
        /// </summary>
        internal void UpdateTextBlockCurrentDate()
        {
            if (ELEMENT_TextBlockCurrentDate == null)
                return;

            if (VisibleStartDate.Year != VisibleEndDate.Year)
                ELEMENT_TextBlockCurrentDate.Text = VisibleStartDate.ToString("d MMMM yyyy") + " - " + VisibleEndDate.ToString("d MMMM yyyy");
            else if (VisibleStartDate.Month != VisibleEndDate.Month)
                ELEMENT_TextBlockCurrentDate.Text = VisibleStartDate.ToString("d MMMM") + " - " + VisibleEndDate.ToString("d MMMM yyyy");
            else
                ELEMENT_TextBlockCurrentDate.Text = VisibleStartDate.Day == VisibleEndDate.Day ? VisibleStartDate.ToString("d MMMM yyyy") : VisibleStartDate.Day + " - " + VisibleEndDate.ToString("d MMMM yyyy");
        }

        /// <summary>
        /// Discards all row presenters and headers and creates new ones for the visible series
        /// sorted by Order, so any reordering done only in the panels is replaced. First, unless
        /// the check-all handler is running, the check-all box is set to true when every series is
        /// visible, false when none is, and null otherwise. With an empty DataSeries both counts
        /// are zero, so it becomes true.
        /// </summary>
        internal void UpdateVisibleDataSeriesPresenters()
        {
            if (ELEMENT_DataSeriesContainer == null || ELEMENT_DataSeriesHeaderContainer == null)
                return;

            if (ELEMENT_CheckBoxCheckAll != null && _checkBoxCheckAllCheckedChanged == false)
            {
                var dataSeriesVisibleCount = DataSeries.Count(d => d.IsVisible == true);
                if (dataSeriesVisibleCount == DataSeries.Count())
                    ELEMENT_CheckBoxCheckAll.IsChecked = true;
                else if (dataSeriesVisibleCount == 0)
                    ELEMENT_CheckBoxCheckAll.IsChecked = false;
                else
                    ELEMENT_CheckBoxCheckAll.IsChecked = null;
            }

            ELEMENT_DataSeriesContainer.Children.Clear();
            ELEMENT_DataSeriesHeaderContainer.Children.Clear();

            foreach (DataSeries dataSeries in DataSeries.Where(d => d.IsVisible == true).OrderBy(d => d.Order))
            {
                ELEMENT_DataSeriesContainer.Children.Add(new DataSeriesPresenter { DataSeries = dataSeries, Scheduler = this });
                ELEMENT_DataSeriesHeaderContainer.Children.Add(new DataSeriesHeader { DataSeries = dataSeries, Scheduler = this });
            }
            // The new rows and headers take the row height, which also depends on how many rows show.
            UpdateRowHeight();
        }

        /// <summary>
        /// Moves the series' presenter and header to index within their panels. The index applies
        /// after the element is removed, so the Count - 1 passed by the Last button puts it at the
        /// end. Only the panels change and DataSeries.Order is not touched, so the next rebuild in
        /// UpdateVisibleDataSeriesPresenters restores the Order sort.
        /// </summary>
        internal void MoveDataSeries(DataSeries dataSeries, int index)
        {
            if (dataSeries == null)
                return;

            var dp = ELEMENT_DataSeriesContainer.Children.OfType<DataSeriesPresenter>().FirstOrDefault(d => d.DataSeries == dataSeries);
            if (dp != null)
            {
                ELEMENT_DataSeriesContainer.Children.Remove(dp);
                ELEMENT_DataSeriesContainer.Children.Insert(index, dp);
            }

            var dh = ELEMENT_DataSeriesHeaderContainer.Children.OfType<DataSeriesHeader>().FirstOrDefault(d => d.DataSeries == dataSeries);
            if (dh != null)
            {
                ELEMENT_DataSeriesHeaderContainer.Children.Remove(dh);
                ELEMENT_DataSeriesHeaderContainer.Children.Insert(index, dh);
            }
        }

        /// <summary>
        /// Moves the series one step past its neighbour, separately in the row panel and in the
        /// header panel. At the top or bottom edge the index checks leave it in place.
        /// </summary>
        internal void MoveDataSeries(DataSeries dataSeries, bool up)
        {
            if (ELEMENT_DataSeriesContainer == null || ELEMENT_DataSeriesHeaderContainer == null)
                return;

            if (up)
            {
                var dp = ELEMENT_DataSeriesContainer.Children.OfType<DataSeriesPresenter>().FirstOrDefault(d => d.DataSeries == dataSeries);
                if (dp != null)
                {
                    var idx = ELEMENT_DataSeriesContainer.Children.IndexOf(dp);
                    if (idx > 0)
                    {
                        ELEMENT_DataSeriesContainer.Children.Remove(dp);
                        ELEMENT_DataSeriesContainer.Children.Insert(idx - 1, dp);
                    }
                }

                var dh = ELEMENT_DataSeriesHeaderContainer.Children.OfType<DataSeriesHeader>().FirstOrDefault(d => d.DataSeries == dataSeries);
                if (dh != null)
                {
                    var idx = ELEMENT_DataSeriesHeaderContainer.Children.IndexOf(dh);
                    if (idx > 0)
                    {
                        ELEMENT_DataSeriesHeaderContainer.Children.Remove(dh);
                        ELEMENT_DataSeriesHeaderContainer.Children.Insert(idx - 1, dh);
                    }
                }
            }
            else
            {
                var dp = ELEMENT_DataSeriesContainer.Children.OfType<DataSeriesPresenter>().FirstOrDefault(d => d.DataSeries == dataSeries);
                if (dp != null)
                {
                    var idx = ELEMENT_DataSeriesContainer.Children.IndexOf(dp);
                    if (idx < ELEMENT_DataSeriesContainer.Children.Count-1)
                    {
                        ELEMENT_DataSeriesContainer.Children.Remove(dp);
                        ELEMENT_DataSeriesContainer.Children.Insert(idx + 1, dp);
                    }
                }

                var dh = ELEMENT_DataSeriesHeaderContainer.Children.OfType<DataSeriesHeader>().FirstOrDefault(d => d.DataSeries == dataSeries);
                if (dh != null)
                {
                    var idx = ELEMENT_DataSeriesHeaderContainer.Children.IndexOf(dh);
                    if (idx < ELEMENT_DataSeriesHeaderContainer.Children.Count - 1)
                    {
                        ELEMENT_DataSeriesHeaderContainer.Children.Remove(dh);
                        ELEMENT_DataSeriesHeaderContainer.Children.Insert(idx + 1, dh);
                    }
                }
            }
        }

        /// <summary>
        /// All four order buttons share this handler and act on the currently selected series.
        /// </summary>
        void OnOrderButtonClicked(object sender, RoutedEventArgs e)
        {
            if (sender == ELEMENT_ButtonOrderDown)
            {
                MoveDataSeries(_selectedDataSeries, false);
            }
            else if (sender == ELEMENT_ButtonOrderUp)
            {
                MoveDataSeries(_selectedDataSeries, true);
            }
            else if (sender == ELEMENT_ButtonOrderFirst)
            {
                MoveDataSeries(_selectedDataSeries, 0);
            }
            else if (sender == ELEMENT_ButtonOrderLast)
            {
                MoveDataSeries(_selectedDataSeries, ELEMENT_DataSeriesContainer.Children.Count - 1);
            }
        }
        #endregion
        #region private methods

        /// <summary>
        /// Applies the state to the row and header of the series held in _selectedDataSeries; the
        /// argument serves only as a null guard. The SelectedDataSeries setter calls this before
        /// and after changing the field, so each call reaches the intended row.
        /// </summary>
        private void UpdateDataSeriesVisualState(DataSeries dataSeries, string state)
        {
            if (dataSeries == null)
                return;

            if (ELEMENT_DataSeriesContainer != null)
            {
                var o = ELEMENT_DataSeriesContainer.Children.OfType<DataSeriesPresenter>().FirstOrDefault(d => d.DataSeries == _selectedDataSeries);
                if (o != null)
                    VisualStateManager.GoToState(o, state, false);
            }

            if (ELEMENT_DataSeriesHeaderContainer != null)
            {
                var o = ELEMENT_DataSeriesHeaderContainer.Children.OfType<DataSeriesHeader>().FirstOrDefault(d => d.DataSeries == _selectedDataSeries);
                if (o != null)
                    VisualStateManager.GoToState(o, state, false);
            }
        }

        /// <summary>
        /// Order matters here. The auto width is computed first because the cells and headers below
        /// read IntervalSize. Then each row rebuilds its cells, the interval and day header panels
        /// are cleared and refilled, and finally each row presenter is updated.
        /// </summary>
        void UpdateInterval()
        {
            if (this.AutoSizeIntervalWidth)
                UpdateIntervalWidth();

            if (ELEMENT_DataSeriesContainer != null)
                foreach (var dsp in ELEMENT_DataSeriesContainer.Children.OfType<DataSeriesPresenter>())
                    dsp.UpdateIntervalCells();

            if (ELEMENT_IntervalHeaderContainer != null)
            {
                this.ELEMENT_IntervalHeaderContainer.Children.Clear();

                for (DateTime date = this.VisibleStartDate; date < this.VisibleEndDate.AddDays(1); date = date.AddDays(1))
                {
                    DateTime endTime = new DateTime(date.Year, date.Month, date.Day, this.EndTime.Hours, this.EndTime.Minutes, this.EndTime.Seconds).AddDays(this.EndTime.Days);
                    // Same loop as in UpdateIntervalWidth, so the number of headers matches the
                    // column count the width was divided by. Each header carries the start time of
                    // its interval.
                    for (DateTime time = new DateTime(date.Year, date.Month, date.Day, this.StartTime.Hours, this.StartTime.Minutes, this.StartTime.Seconds); time.Add(this.Interval) <= endTime; time = time.Add(this.Interval))
                        this.ELEMENT_IntervalHeaderContainer.Children.Add(new IntervalHeader { Width = this.IntervalSize, Date = time });
                }
            }

            if (ELEMENT_DayHeaderContainer != null)
            {
                this.ELEMENT_DayHeaderContainer.Children.Clear();

                for (DateTime date = this.VisibleStartDate; date < this.VisibleEndDate.AddDays(1); date = date.AddDays(1))
                    this.ELEMENT_DayHeaderContainer.Children.Add(new DayHeader { Width = IntervalSize * ((EndTime.Subtract(StartTime).Ticks) / Interval.Ticks), Date = date });
            }

            UpdateDataSeriesPresenters();
        }

        /// <summary>
        /// The same handler is added here and removed in UnwireNotifyCollectionChangedEvent, so
        /// unwiring the old source removes exactly what wiring added.
        /// </summary>
        private void WireNotifyCollectionChangedEvent(INotifyCollectionChanged collection)
        {
            if (collection != null)
                collection.CollectionChanged += OnItemsSourceCollectionChanged;
        }

        private void UnwireNotifyCollectionChangedEvent(INotifyCollectionChanged collection)
        {
            if (collection != null)
                collection.CollectionChanged -= OnItemsSourceCollectionChanged;
        }

        /// <summary>
        /// Keeps DataSeries in step with ItemsSource without a full rebuild. Add puts each
        /// appointment into the series whose Key equals its GroupingMember, using static Equals so
        /// null keys match too, or creates a new series. Remove takes the appointment out and
        /// deletes a series that becomes empty, and Reset regroups everything.
        /// </summary>
        private void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (IAppointment appointment in e.NewItems.OfType<IAppointment>())
                    {
                        var ds = this.DataSeries.FirstOrDefault(d => Equals(d.Key, appointment.GroupingMember));
                        if (ds == null)
                        {
                            ds = new DataSeries(appointment.GroupingMember, new List<IAppointment> { appointment });
                            this.DataSeries.Add(ds);
                        }
                        else
                            ds.Add(appointment);
                    }
                    break;
                // Appointments whose group has no series are skipped.
                case NotifyCollectionChangedAction.Remove:
                    foreach (IAppointment appointment in e.OldItems.OfType<IAppointment>())
                    {
                        var ds = this.DataSeries.FirstOrDefault(d => Equals(d.Key, appointment.GroupingMember));
                        if (ds == null)
                            continue;
                        ds.Remove(appointment);
                        if (ds.Count == 0)
                            this.DataSeries.Remove(ds);
                    }    
                    break;
                // The new appointment is added before the old one is removed, so a row that keeps its
                // group stays where it is.
                case NotifyCollectionChangedAction.Replace:
                    OnItemsSourceCollectionChanged(sender, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, e.NewItems));
                    OnItemsSourceCollectionChanged(sender, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, e.OldItems));
                    break;
                case NotifyCollectionChangedAction.Reset:
                    InitializeDataSeries();
                    break;
            }
        }

        /// <summary>
        /// Regroups the whole source by clearing the rows and adding one DataSeries per
        /// GroupingMember, in order of first appearance as GroupBy keeps it. The Clear and each Add
        /// raise CollectionChanged, so the row panels are rebuilt once per series here.
        /// </summary>
        private void InitializeDataSeries()
        {
            this.DataSeries.Clear();

            if (ItemsSource == null)
                return;

            foreach (var item in ItemsSource.GroupBy(a => a.GroupingMember))
            {
                var ds = new DataSeries(item.Key, item);
                this.DataSeries.Add(ds);
            }
        }

        /// <summary>
        /// Only horizontal scrolling of the data area is copied to the interval header; the header
        /// does not drive it back.
        /// </summary>
        void OnScrollViewerDataSeriesContainerHorizontalOffsetChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (ELEMENT_ScrollViewerIntervalHeaderContainer != null)
                ELEMENT_ScrollViewerIntervalHeaderContainer.ScrollToHorizontalOffset((double)e.NewValue);
        }

        /// <summary>
        /// Vertical offset is copied both ways between the row header column and the data area.
        /// </summary>
        void OnScrollViewerDataSeriesHeaderContainerVerticalOffsetChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (ELEMENT_ScrollViewerDataSeriesContainer != null)
                ELEMENT_ScrollViewerDataSeriesContainer.ScrollToVerticalOffset((double)e.NewValue);
        }

        void OnScrollViewerDataSeriesContainerVerticalOffsetChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (ELEMENT_ScrollViewerDataSeriesHeaderContainer != null)
                ELEMENT_ScrollViewerDataSeriesHeaderContainer.ScrollToVerticalOffset((double)e.NewValue);
        }

        /// <summary>
        /// The filler is 16 high while the data area shows its horizontal scroll bar and 0
        /// otherwise.
        /// </summary>
        void OnScrollViewerDataSeriesContainerComputedHorizontalScrollBarVisibilityChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (ELEMENT_RectangleHorizontalScrollBarFiller != null)
                ELEMENT_RectangleHorizontalScrollBarFiller.Height = ELEMENT_ScrollViewerDataSeriesContainer.ComputedHorizontalScrollBarVisibility == Visibility.Visible ? 16 : 0;
        }

        /// <summary>
        /// Same rule for the width of the vertical filler and the vertical scroll bar.
        /// </summary>
        void OnScrollViewerDataSeriesContainerComputedVerticalScrollBarVisibilityChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (ELEMENT_RectangleVerticalScrollBarFiller != null)
                ELEMENT_RectangleVerticalScrollBarFiller.Width = ELEMENT_ScrollViewerDataSeriesContainer.ComputedVerticalScrollBarVisibility == Visibility.Visible ? 16 : 0;
        }

        /// <summary>
        /// Pages forward by GetDaysToChange; the Date callback then rebuilds the grid and the
        /// caption.
        /// </summary>
        void OnButtonNextDateClicked(object sender, RoutedEventArgs e)
        {
            this.Date = this.Date.AddDays(GetDaysToChange());
        }

        void OnButtonPreviousDateClicked(object sender, RoutedEventArgs e)
        {
            this.Date = this.Date.AddDays(-GetDaysToChange());
        }

        /// <summary>
        /// Paging moves by one day in the day views and by a week in the week and work-week views,
        /// since a work week is shown from the Monday of Date.
        /// </summary>
        int GetDaysToChange()
        {
            switch (ViewMode)
            {
                case SchedulerViewMode.CalendarDay:
                case SchedulerViewMode.TimelineDay:
                    return 1;
                case SchedulerViewMode.CalendarWeek:
                case SchedulerViewMode.TimelineWeek:
                case SchedulerViewMode.CalendarWorkweek:
                case SchedulerViewMode.TimelineWorkweek:
                    return 7;
            }
            // Any other mode returns 0, so paging leaves Date unchanged.
            return 0;
        }

        /// <summary>
        /// A cleared picker selection is ignored, and Date keeps its value.
        /// </summary>
        void OnDatePickerSelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ELEMENT_DatePicker.SelectedDate.HasValue)
                this.Date = ELEMENT_DatePicker.SelectedDate.Value;
        }

        /// <summary>
        /// New series get this control as their Scheduler before the rebuild. Every action,
        /// including remove and reset, rebuilds the visible rows and the check-all state.
        /// </summary>
        void OnDataSeriesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
                foreach (DataSeries data in e.NewItems.OfType<DataSeries>())
                    data.Scheduler = this;
            UpdateVisibleDataSeriesPresenters();
        }

        /// <summary>
        /// True only while the check-all handler writes IsVisible, so
        /// UpdateVisibleDataSeriesPresenters leaves the check box alone if it runs during that
        /// loop.
        /// </summary>
        Boolean _checkBoxCheckAllCheckedChanged = false;
        /// <summary>
        /// The indeterminate state is ignored, so the null that UpdateVisibleDataSeriesPresenters
        /// sets for a mixed set changes no series. Checked or unchecked sets every series, hidden
        /// ones included, to match.
        /// </summary>
        void ELEMENT_CheckBoxCheckAll_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (ELEMENT_CheckBoxCheckAll.IsChecked == null)
                return;

            _checkBoxCheckAllCheckedChanged = true;

            foreach (DataSeries series in this.DataSeries)
                series.IsVisible = ELEMENT_CheckBoxCheckAll.IsChecked.Value;

            _checkBoxCheckAllCheckedChanged = false;
        }

        /// <summary>
        /// Asks each row to refresh its content after the interval grid has changed.
        /// </summary>
        private void UpdateDataSeriesPresenters()
        {
            if( ELEMENT_DataSeriesContainer != null )
                foreach (DataSeriesPresenter presenter in ELEMENT_DataSeriesContainer.Children.OfType<DataSeriesPresenter>())
                    presenter.UpdateDataSeriesPresenter();
        }

        /// <summary>
        /// Auto-sized widths and heights depend on the viewport, so they are recomputed on resize;
        /// fixed sizes need nothing.
        /// </summary>
        void ELEMENT_ScrollViewerDataSeriesContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.AutoSizeIntervalWidth)
            {
                UpdateInterval();
            }

            if (this.AutoSizeRowHeight)
            {
                UpdateRowHeight();
            }
        }

        #endregion

        #region ELEMENTS

        /// <summary>
        /// Template parts. Each is null until OnApplyTemplate finds it and stays null if the
        /// template lacks it.
        /// </summary>
        ScrollViewer ELEMENT_ScrollViewerDataSeriesContainer;
        ScrollViewer ELEMENT_ScrollViewerIntervalHeaderContainer;
        ScrollViewer ELEMENT_ScrollViewerDataSeriesHeaderContainer;
        StackPanel ELEMENT_DataSeriesContainer;
        StackPanel ELEMENT_IntervalHeaderContainer;
        StackPanel ELEMENT_DayHeaderContainer;
        StackPanel ELEMENT_DataSeriesHeaderContainer;
        Button ELEMENT_ButtonNextDate;
        Button ELEMENT_ButtonPreviousDate;
        DatePicker ELEMENT_DatePicker;
        TextBlock ELEMENT_TextBlockCurrentDate;
        ListBox ELEMENT_ListBoxVisibleDataSeries;
        Rectangle ELEMENT_RectangleHorizontalScrollBarFiller;
        Rectangle ELEMENT_RectangleVerticalScrollBarFiller;
        /// <summary>
        /// Menu parts built in the constructor. They are internal, so other classes in the assembly
        /// can reach them.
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
        Button ELEMENT_ButtonOrderUp;
        Button ELEMENT_ButtonOrderDown;
        Button ELEMENT_ButtonOrderFirst;
        Button ELEMENT_ButtonOrderLast;
        CheckBox ELEMENT_CheckBoxCheckAll;

        #endregion

        #region TEMPLATE CHILDS

        /// <summary>
        /// A coarser grouping of SchedulerViewMode, used by UpdateContextMenu.
        /// </summary>
        internal enum InternalViewMode
        {
            Calendar,
            TimeLine
        };

        /// <summary>
        /// The names the template must give its parts for OnApplyTemplate to find them.
        /// </summary>
        const string TemplateChild_ScrollViewerDataSeriesHeaderContainer = "ScrollViewerDataSeriesHeaderContainer";
        const string TemplateChild_ScrollViewerIntervalHeaderContainer = "ScrollViewerIntervalHeaderContainer";
        const string TemplateChild_ScrollViewerDataSeriesContainer = "ScrollViewerDataSeriesContainer";
        const string TemplateChild_DataSeriesContainer = "DataSeriesContainer";
        const string TemplateChild_IntervalHeaderContainer = "IntervalHeaderContainer";
        const string TemplateChild_DayHeaderContainer = "DayHeaderContainer";
        const string TemplateChild_DataSeriesHeaderContainer = "DataSeriesHeaderContainer";
        const string TemplateChild_ButtonNextDate = "ButtonNextDate";
        const string TemplateChild_ButtonPreviousDate = "ButtonPreviousDate";
        const string TemplateChild_DatePicker = "DatePicker";
        const string TemplateChild_TextBlockCurrentDate = "TextBlockCurrentDate";
        const string TemplateChild_ListBoxVisibleDataSeries = "ListBoxVisibleDataSeries";
        const string TemplateChild_RectangleVerticalScrollBarFiller = "RectangleVerticalScrollBarFiller";
        const string TemplateChild_RectangleHorizontalScrollBarFiller = "RectangleHorizontalScrollBarFiller";
        const string TemplateChild_ButtonOrderUp = "ButtonOrderUp";
        const string TemplateChild_ButtonOrderDown = "ButtonOrderDown";
        const string TemplateChild_ButtonOrderFirst = "ButtonOrderFirst";
        const string TemplateChild_ButtonOrderLast = "ButtonOrderLast";
        const string TemplateChild_CheckBoxCheckAll = "CheckBoxCheckAll";

        #endregion

        #region defaults
        /// <summary>
        /// Fixed column widths used when AutoSizeIntervalWidth is off, assigned as header Width.
        /// </summary>
        const double DEFAULT_IntervalSize_CalendarMode = 40D;
        const double DEFAULT_IntervalSize_TimelineMode = 60D;
        /// <summary>
        /// Row and row header height used when AutoSizeRowHeight is off.
        /// </summary>
        const double DEFAULT_ROWHEIGHT = 100;
        #endregion
    }
}
