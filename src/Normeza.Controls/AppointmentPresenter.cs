/*
 * Draws one appointment inside a data series row of the scheduler. It copies the appointment's
 * background, header, description, read-only flag and time range into named parts of its control
 * template, and places itself by margins measured in pixels of shown time. Setting Appointment
 * moves the PropertyChanged subscription to the new appointment, so later edits refresh this
 * presenter and then its DataSeriesPresenter. UpdateAppointmentPresenter does nothing until
 * DataSeriesPresenter, its Scheduler and the template parts all exist, so OnApplyTemplate runs it
 * again. Clicks on the border select the appointment or open the scheduler's context menu, and the
 * delete button passes the appointment to the scheduler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Normeza.Controls
{
    /// <summary>
    /// Declares the two selection states the template must supply; IsSelected switches between
    /// them.
    /// </summary>
    [TemplateVisualState(Name = VisualStates.VisualState_Normal, GroupName = VisualStates.VisualStateGroup_SelectionStates)]
    [TemplateVisualState(Name = VisualStates.VisualState_Selected, GroupName = VisualStates.VisualStateGroup_SelectionStates)]
    public class AppointmentPresenter : Control
    {
        #region Controls

        /// <summary>
        /// Each name must match an x:Name in the control template. A part that is missing or of
        /// another type stays null, and UpdateAppointmentPresenter then leaves the presenter
        /// unfilled.
        /// </summary>
        private const string TemplateChild_ButtonDelete = "ButtonDelete";
        private Button ButtonDelete;

        private const string TemplateChild_TextBlockDescription = "TextBlockDescription";
        private TextBlock TextBlockDescription;

        private const string TemplateChild_TextBlockHeader = "TextBlockHeader";
        private TextBlock TextBlockHeader;

        private const string TemplateChild_Border = "Border";
        private Border Border;

        #endregion

        #region Data Members

        /// <summary>
        /// Links the presenter to its row and, through the row's Scheduler, to the view settings
        /// that the layout and click code read. Set it before Appointment or before the template is
        /// applied, because UpdateAppointmentPresenter returns early while it or its Scheduler is
        /// null.
        /// </summary>
        private DataSeriesPresenter _dataSeriesPresenter;
        public DataSeriesPresenter DataSeriesPresenter
        {
            get { return _dataSeriesPresenter; }
            set { _dataSeriesPresenter = value; }
        }

        private IAppointment _appointment;
        public IAppointment Appointment
        {
            get { return _appointment; }
            set
            {
                // First, unwire the INotifyPropertyChanged event from the previous IAppointment;
                UnwireNotifyPropertyChangedEvent();

                _appointment = value;
                UpdateAppointmentPresenter();

                // Finally, wire the INotifyPropertyChanged event to the new IAppointment.
                WireNotifyPropertyChangedEvent();
            }
        }

        #region WireEvents / UnwireEvents
        
        //***********************************************************************
        /// <summary>
        /// Wires the PropertyChanged event of the appointment.
        /// </summary>
        //***********************************************************************
        private void WireNotifyPropertyChangedEvent()
        {
            if (_appointment != null)
                _appointment.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(_appointment_PropertyChanged);
        }

        //***********************************************************************
        /// <summary>
        /// Unwires the PropertyChanged event to eliminate memory leaks.
        /// </summary>
        //***********************************************************************
        private void UnwireNotifyPropertyChangedEvent()
        {
            if (_appointment != null)
                _appointment.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(_appointment_PropertyChanged);
        }

        //***********************************************************************
        /// <summary>
        /// Handles the PropertyChanged event of the appointment.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        //***********************************************************************
        private void _appointment_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Changes that arrive before the presenter belongs to a scheduler are ignored, but the
            // subscription is kept.
            if (DataSeriesPresenter == null || DataSeriesPresenter.Scheduler == null)
                return;
            // A presenter that a redraw or a rebuild of the rows has dropped lets go of the
            // appointment, or each change would redraw the row once more for every dropped one.
            if (Parent == null || DataSeriesPresenter.DataSeries.DataSeriesPresenter != DataSeriesPresenter)
            {
                UnwireNotifyPropertyChangedEvent();
                return;
            }

            // Refreshes this presenter first, then has the row update itself.
            UpdateAppointmentPresenter();
            DataSeriesPresenter.UpdateDataSeriesPresenter();
        }

        #endregion

        #region IsSelected

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Only true passes this presenter to the scheduler as its selection. False only
                // changes the visual state and leaves the scheduler's SelectedAppointmentPresenter
                // as it was. Both calls switch states without transitions.
                _isSelected = value;
                if (_isSelected)
                {
                    DataSeriesPresenter.Scheduler.SelectedAppointmentPresenter = this;
                    VisualStateManager.GoToState(this, VisualStates.VisualState_Selected, false);
                }
                else
                {
                    VisualStateManager.GoToState(this, VisualStates.VisualState_Normal, false);
                }
            }
        }

        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Fills the template parts and margins from Appointment. If the appointment, the row, its
        /// scheduler or any of the four parts is null, it returns without changing anything, so it
        /// can be called before the template exists and repeated later.
        /// </summary>
        internal void UpdateAppointmentPresenter()
        {
            if (Appointment == null
                || DataSeriesPresenter == null
                || DataSeriesPresenter.Scheduler == null
                || Border == null
                || ButtonDelete == null
                || TextBlockDescription == null
                || TextBlockHeader == null)
                return;

            // Update appointment data
            Border.Background = Appointment.Background;
            ButtonDelete.Visibility = Appointment.IsReadOnly
                                             ? Visibility.Collapsed
                                             : Visibility.Visible;
            TextBlockDescription.Text = Appointment.Description;
            TextBlockHeader.Text = Appointment.Header;
            // The tooltip shows hours without padding and minutes with two digits, for example
            // 9:05 - 14:30. The dates are left out.
            ToolTipService.SetToolTip(Border, Appointment.Begin.TimeOfDay.Hours
                                              + ":"
                                              + Appointment.Begin.TimeOfDay.Minutes.ToString("00")
                                              + " - "
                                              + Appointment.End.TimeOfDay.Hours
                                              + ":"
                                              + Appointment.End.TimeOfDay.Minutes.ToString("00"));

            // Update margins
            Double pixelsBefore = GetPixelFromTicks(GetTicksBeforeAppointment());
            Double pixelsAfter = GetPixelFromTicks(GetTicksAfterAppointment());
            // Calendar modes lay time out vertically, so the margins go on the top and bottom.
            // Timeline modes lay time out horizontally, so they go on the left and right. The
            // cases cover all six SchedulerViewMode values.
            switch (DataSeriesPresenter.Scheduler.ViewMode)
            {
                case SchedulerViewMode.CalendarDay:
                case SchedulerViewMode.CalendarWeek:
                case SchedulerViewMode.CalendarWorkweek:
                    Margin = new Thickness
                                 {
                                     Top = pixelsBefore,
                                     Bottom = pixelsAfter,
                                     Left = 0,
                                     Right = 0
                                 };
                    break;
                case SchedulerViewMode.TimelineDay:
                case SchedulerViewMode.TimelineWeek:
                case SchedulerViewMode.TimelineWorkweek:
                    Margin = new Thickness
                                 {
                                     Left = pixelsBefore,
                                     Right = pixelsAfter,
                                     Top = 0,
                                     Bottom = 0
                                 };
                    break;
            }
        }

        //***********************************************************************
        /// <summary>
        /// True when some of the appointment lies in the shown hours of the shown days, that is
        /// when the visible ticks before and after it leave room for it.
        /// </summary>
        //***********************************************************************
        internal bool IsInShownHours()
        {
            // Shown time is the daily window from StartTime to VisibleEndTime, multiplied by the
            // number of shown days. With Monday to Friday and 08:00 to 18:00 that is 50 hours. An
            // appointment on Wednesday from 06:00 to 07:30 has 20 shown hours before it and 30
            // after it, which add up to 50, so the result is false.
            Scheduler scheduler = DataSeriesPresenter.Scheduler;
            Int64 shownTicks = scheduler.VisibleEndTime.Subtract(scheduler.StartTime).Ticks * (scheduler.VisibleEndDate.Subtract(scheduler.VisibleStartDate).Days + 1);
            return GetTicksBeforeAppointment() + GetTicksAfterAppointment() < shownTicks;
        }

        /// <summary>
        /// Counts only the shown time from the appointment's end to the end of VisibleEndDate. For
        /// example, with VisibleEndDate Friday, hours 08:00 to 18:00 and End on Wednesday at 16:00,
        /// the span to Saturday midnight is 56 hours. Removing 12 and 16 hours for the evenings and
        /// mornings of Thursday and Friday, then 6 hours after 18:00 on Wednesday, leaves 22 hours:
        /// 2 on Wednesday and 10 on each later day.
        /// </summary>
        private Int64 GetTicksAfterAppointment()
        {
            // When the end is past the last visible moment, there is no shown time after the
            // appointment, so the margin on that side is zero.
            if (Appointment.End > DataSeriesPresenter.Scheduler.MaximumVisibleDateTime)
                return 0;

            TimeSpan visibleAfter = (DataSeriesPresenter.Scheduler.VisibleEndDate.AddDays(1).Subtract(Appointment.End));
            Int32 restDaysAfter = DataSeriesPresenter.Scheduler.VisibleEndDate.Subtract(Appointment.End.Date).Days;
            visibleAfter = visibleAfter.Subtract(TimeSpan.FromTicks(TimeSpan.FromDays(1).Subtract(DataSeriesPresenter.Scheduler.VisibleEndTime).Ticks*restDaysAfter));
            visibleAfter = visibleAfter.Subtract(TimeSpan.FromTicks(DataSeriesPresenter.Scheduler.StartTime.Ticks*restDaysAfter));
            // On the end day, the hidden evening starts at VisibleEndTime, or at the end itself if
            // that is later, so time after VisibleEndTime is never counted.
            visibleAfter = (Appointment.End.TimeOfDay <= DataSeriesPresenter.Scheduler.VisibleEndTime)
                                ? visibleAfter.Subtract(TimeSpan.FromDays(1).Subtract(DataSeriesPresenter.Scheduler.VisibleEndTime))
                                : visibleAfter.Subtract(TimeSpan.FromDays(1).Subtract(Appointment.End.TimeOfDay));
            // An end before StartTime would still count the hidden morning from the end to
            // StartTime. Removing it leaves the end day at exactly its full window; for example,
            // End at 06:00 removes 2 hours.
            if (Appointment.End.TimeOfDay < DataSeriesPresenter.Scheduler.StartTime)
                visibleAfter = visibleAfter.Subtract(DataSeriesPresenter.Scheduler.StartTime.Subtract(Appointment.End.TimeOfDay));
            return visibleAfter.Ticks;
        }

        /// <summary>
        /// Counts only the shown time from VisibleStartDate up to the appointment's begin. For
        /// example, with VisibleStartDate Monday, hours 08:00 to 18:00 and Begin on Wednesday at
        /// 10:30, the span is 58.5 hours. Removing 12 and 16 hours for Monday and Tuesday and 8
        /// hours before 08:00 on Wednesday leaves 22.5 hours: 10 hours each on Monday and Tuesday
        /// plus 2.5 hours on Wednesday.
        /// </summary>
        private Int64 GetTicksBeforeAppointment()
        {
            // When the begin is before the first visible moment, there is no shown time before the
            // appointment, so the margin on that side is zero.
            if (Appointment.Begin < DataSeriesPresenter.Scheduler.MinimumVisibleDateTime)
                return 0;

            TimeSpan visibleBefore = (Appointment.Begin.Subtract(DataSeriesPresenter.Scheduler.VisibleStartDate));
            Int32 restDaysBefore = Appointment.Begin.Date.Subtract(DataSeriesPresenter.Scheduler.VisibleStartDate).Days;
            visibleBefore = visibleBefore.Subtract(TimeSpan.FromTicks(TimeSpan.FromDays(1).Subtract(DataSeriesPresenter.Scheduler.VisibleEndTime).Ticks*restDaysBefore));
            visibleBefore = visibleBefore.Subtract(TimeSpan.FromTicks(DataSeriesPresenter.Scheduler.StartTime.Ticks*restDaysBefore));
            // On the begin day, counting from midnight, only time after StartTime counts, and a
            // begin before StartTime adds nothing for that day.
            visibleBefore = (Appointment.Begin.TimeOfDay >= DataSeriesPresenter.Scheduler.StartTime)
                                ? visibleBefore.Subtract(DataSeriesPresenter.Scheduler.StartTime)
                                : visibleBefore.Subtract(Appointment.Begin.TimeOfDay);
            // A begin after VisibleEndTime counts that day's full window but not the hidden
            // evening; for example, a begin at 20:00 with hours ending at 18:00 gives 10 hours for
            // that day.
            if (Appointment.Begin.TimeOfDay > DataSeriesPresenter.Scheduler.VisibleEndTime)
                visibleBefore = visibleBefore.Subtract(Appointment.Begin.TimeOfDay.Subtract(DataSeriesPresenter.Scheduler.VisibleEndTime));
            return visibleBefore.Ticks;
        }

        #endregion

        #region Construction / Initialization

        public AppointmentPresenter()
        {
            // The platform looks up the default template keyed by this type, and that template
            // must supply the named parts and states above.
            DefaultStyleKey = typeof(AppointmentPresenter);
        }

        /// <summary>
        /// Fetches the parts by name, hooks up the click handlers, and then refreshes, because an
        /// Appointment set earlier could not reach parts that did not yet exist.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Border = GetTemplateChild(TemplateChild_Border) as Border;
            ButtonDelete = GetTemplateChild(TemplateChild_ButtonDelete) as Button;
            TextBlockDescription = GetTemplateChild(TemplateChild_TextBlockDescription) as TextBlock;
            TextBlockHeader = GetTemplateChild(TemplateChild_TextBlockHeader) as TextBlock;

            // Wire the events to the methods
            if (ButtonDelete != null)
                ButtonDelete.Click += ButtonDelete_Click;
            if (Border != null)
            {
                Border.MouseLeftButtonDown += Border_MouseLeftButtonDown;
                Border.MouseRightButtonDown += Border_MouseRightButtonDown;
            }

            UpdateAppointmentPresenter();
            
            base.OnApplyTemplate();
        }

        #endregion

        #region Event Handlers

        //***********************************************************************
        /// <summary>
        /// Occurs when the mouse is right-clicked on this control
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void Border_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The event is marked handled before any check, so a right click on an appointment
            // never reaches handlers on parent elements, even when there is no scheduler.
            e.Handled = true;

            if (DataSeriesPresenter == null || DataSeriesPresenter.Scheduler == null)
                return;
            // Enables these four menu items, then opens the scheduler's menu with this mouse
            // event.
            DataSeriesPresenter.Scheduler.ELEMENT_MenuItemCopyDay.IsEnabled = true;
            DataSeriesPresenter.Scheduler.ELEMENT_MenuItemCopyAppointment.IsEnabled = true;
            DataSeriesPresenter.Scheduler.ELEMENT_MenuItemDeleteDay.IsEnabled = true;
            DataSeriesPresenter.Scheduler.ELEMENT_MenuItemDeleteRange.IsEnabled = true;
            DataSeriesPresenter.Scheduler.ShowContextMenu(e);
        }

        // A left mouse button click selects this appointment
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Selection goes through IsSelected, which reads DataSeriesPresenter.Scheduler, so
            // both must be set before the user clicks.
            IsSelected = true;
            e.Handled = true;
        }

        //***********************************************************************
        /// <summary>
        /// ButtonDelete click event handler that asks the scheduler
        /// to raise its appointment delete clicked event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        //***********************************************************************
        private void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            // Call event
            if (DataSeriesPresenter != null
                && DataSeriesPresenter.Scheduler != null)
                DataSeriesPresenter.Scheduler.InvokeAppointmentDeleteClickedEventHandler(Appointment);
        }

        #region Helpers

        //***********************************************************************
        /// <summary>
        /// Helper function to calculate the pixel value from a ticks value.
        /// </summary>
        /// <param name="ticks">The ticks.</param>
        /// <returns></returns>
        //***********************************************************************
        internal Double GetPixelFromTicks(Int64 ticks)
        {
            // Scales a tick count by IntervalSize pixels for each Interval of time, so each margin
            // grows in proportion to the shown time before or after the appointment.
            return DataSeriesPresenter.Scheduler.IntervalSize / DataSeriesPresenter.Scheduler.Interval.Ticks * ticks;
        }

        #endregion

        #endregion
    }
}
