/*
 * Draws one data series as a scheduler row: a strip of interval cells covering the shown hours of
 * each shown day, plus the series' bookings placed in grid rows so that overlapping ones are
 * stacked in separate lanes. OnApplyTemplate fetches the template parts. Both rebuilds return
 * early until the Scheduler, the series and those parts are all present, so setting them in any
 * order works, and the last one set triggers the rebuild. A left click selects this series on the
 * scheduler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Normeza.Controls
{
    [TemplateVisualState(Name = "Selected", GroupName = "SelectionStates")]
    [TemplateVisualState(Name = "Normal", GroupName = "SelectionStates")]
    public class DataSeriesPresenter : Control
    {
        #region Constants

        /// <summary>
        /// Template part names: the control template must give its Grid and StackPanel these names,
        /// or the matching field stays null and the rebuild that needs it does nothing.
        /// </summary>
        private const string TemplateChild_AppointmentPresenterContainer = "AppointmentPresenterContainer";
        private const string TemplateChild_IntervalCellContainer = "IntervalCellContainer";

        #endregion

        #region Fields

        private Grid AppointmentPresenterContainer;
        private StackPanel IntervalCellContainer;

        #endregion

        #region Template

        public override void OnApplyTemplate()
        {
            // The casts throw if a part exists under the name but has another type; a missing part
            // just yields null.
            AppointmentPresenterContainer = (Grid)GetTemplateChild(TemplateChild_AppointmentPresenterContainer);
            IntervalCellContainer = (StackPanel)GetTemplateChild(TemplateChild_IntervalCellContainer);

            // The series or scheduler may have been set before the template existed, so both
            // rebuilds are rerun now that the containers are known.
            UpdateDataSeriesPresenter();
            UpdateIntervalCells();

            base.OnApplyTemplate();
        }

        #endregion

        #region Overrides

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            if (this.Scheduler != null)
            {
                // A click already marked handled keeps the current appointment selection; any
                // other click clears it. In both cases this series becomes the selected one.
                if (!e.Handled)
                    this.Scheduler.SelectedAppointmentPresenter = null;
                this.Scheduler.SelectedDataSeries = this.DataSeries;
            }
        }

        #endregion

        #region Constructors

        public DataSeriesPresenter()
        {
            // Makes the theme style keyed by this type the default look, which supplies the named
            // template parts.
            base.DefaultStyleKey = typeof(DataSeriesPresenter);
        }

        #endregion

        #region Properties

        /// <summary>
        /// A plain property: setting it does not rebuild anything, so an update has to be called or
        /// the template applied afterwards.
        /// </summary>
        public Scheduler Scheduler { get; set; }
        
        private DataSeries _dataSeries;
        internal DataSeries DataSeries
        {
            get
            {
                return _dataSeries;
            }
            set
            {
                _dataSeries = value;
                if (_dataSeries != null)
                {
                    // Links the series back to this presenter before rebuilding. Setting null
                    // leaves the previously drawn bookings in place.
                    _dataSeries.DataSeriesPresenter = this;
                    UpdateDataSeriesPresenter();
                }
            }
        }
        
        #endregion

        #region Published Methods

        internal void UpdateIntervalCells()
        {
            if (Scheduler == null || IntervalCellContainer == null)
                return;

            IntervalCellContainer.Children.Clear();

            // Runs from VisibleStartDate through VisibleEndDate inclusive, one day per pass.
            for (DateTime day = this.Scheduler.VisibleStartDate; day < this.Scheduler.VisibleEndDate.AddDays(1); day = day.AddDays(1))
            {
                // EndTime's Days part pushes the day's end past midnight, so an EndTime of 1.02:00
                // ends the day at 02:00 on the next day.
                var end = new DateTime(day.Year, day.Month, day.Day, Scheduler.EndTime.Hours, Scheduler.EndTime.Minutes, Scheduler.EndTime.Seconds).AddDays(Scheduler.EndTime.Days);
                var cellBegin = new DateTime(day.Year, day.Month, day.Day, Scheduler.StartTime.Hours, Scheduler.StartTime.Minutes, Scheduler.StartTime.Seconds);
                // Only whole intervals become cells. With StartTime 8:00, EndTime 12:00 and a
                // 90-minute interval, cells start at 8:00 and 9:30; a third cell at 11:00 would
                // end at 12:30, so it is dropped.
                while (cellBegin.Add(Scheduler.Interval) <= end)
                {
                    IntervalCellContainer.Children.Add(new IntervalCell { Width = Scheduler.IntervalSize, Date = cellBegin });
                    cellBegin = cellBegin.Add(Scheduler.Interval);
                }
            }
        }

        internal void UpdateDataSeriesPresenter()
        {
            if ((DataSeries == null) || (this.Scheduler == null) || (AppointmentPresenterContainer == null))
                return;

            AppointmentPresenterContainer.Children.Clear();

            // A booking is kept when some of it lies in the shown hours of the shown days, also one
            // that crosses midnight; one that lies wholly in hidden hours is not.
            foreach (var a in DataSeries.Where(a => a.End.Date >= Scheduler.VisibleStartDate && a.Begin.Date <= Scheduler.VisibleEndDate))
            {
                var p = new AppointmentPresenter
                {
                    Appointment = a,
                    DataSeriesPresenter = this
                };

                if (p.IsInShownHours())
                    AppointmentPresenterContainer.Children.Add(p);
            }

            UpdateLayers();
        }

        /// <summary>
        /// Expects the template's Grid to be present; it is only reached through
        /// UpdateDataSeriesPresenter, which checks for it.
        /// </summary>
        internal void UpdateLayers()
        {
            AppointmentPresenterContainer.RowDefinitions.Clear();

            var appointments = AppointmentPresenterContainer.Children.OfType<AppointmentPresenter>();

            // The lane count is the largest number of other bookings overlapping any one booking,
            // plus one. This is enough lanes for the first-free-lane placement below.
            int layerCount = 0;
            foreach (var appointmentPresenter in appointments.OrderBy(a => a.Appointment.Begin))
            {
                var overlappingAppointments = appointments.Where(a => a.Appointment != appointmentPresenter.Appointment && AreAppointmentsOverlapping(a.Appointment, appointmentPresenter.Appointment));
                if (overlappingAppointments.Count() > layerCount)
                    layerCount = overlappingAppointments.Count();
            }
            layerCount++;

            var rows = new List<List<AppointmentPresenter>>();
            for (int i = 0; i < layerCount; i++)
            {
                AppointmentPresenterContainer.RowDefinitions.Add(new RowDefinition());
                rows.Add(new List<AppointmentPresenter>());
            }

            foreach (var appointmentPresenter in appointments.OrderBy(a => a.Appointment.Begin))
            {
                // A booking starts out spanning every lane. It keeps the full height unless a
                // booking beside it sits in a lower lane.
                Grid.SetRowSpan(appointmentPresenter, layerCount);

                // Each booking goes into the first lane where nothing overlaps it. Bookings in the
                // lanes it skips are cut to one row so it can show beneath them. Example: A 9–11,
                // B 10–12, C 13–14 give two lanes. A takes lane 0, B cuts A to one row and takes
                // lane 1, and C takes lane 0 at full height.
                for (int i = 0; i < rows.Count; i++)
                {
                    var row = rows[i];
                    var overlappingAppointments = row.Where(a => a.Appointment != appointmentPresenter.Appointment && AreAppointmentsOverlapping(appointmentPresenter.Appointment, a.Appointment));

                    if (overlappingAppointments.Count() == 0)
                    {
                        Grid.SetRow(appointmentPresenter, i);
                        row.Add(appointmentPresenter);
                        if (rows.Skip(i + 1).Any(r => r.Any(a => AreAppointmentsOverlapping(appointmentPresenter.Appointment, a.Appointment))))
                            Grid.SetRowSpan(appointmentPresenter, 1);
                        break;
                    }
                    else
                    {
                        foreach (var a in overlappingAppointments)
                            Grid.SetRowSpan(a, 1);
                    }
                }
            }
        }

        /// <summary>
        /// Bookings that only touch do not overlap: one ending at 10:00 and one starting at 10:00
        /// give false. When Begin ≤ End, this is an ordinary overlap test on half-open intervals.
        /// </summary>
        internal static bool AreAppointmentsOverlapping(IAppointment appointment1, IAppointment appointment2)
        {
            if ((appointment1.End <= appointment2.Begin && appointment1.Begin <= appointment2.Begin)
                || (appointment2.End <= appointment1.Begin && appointment2.Begin <= appointment1.Begin))
                return false;
            else
                return true;
        }

        #endregion
    }
}
