using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Normeza.Controls.Scheduler
{
	public class DayPresenter : AppointmentContainer
	{
		#region .Constructor.

		public DayPresenter()
		{
			DefaultStyleKey = typeof(DayPresenter);
		}

		#endregion

		#region .Functions.

		/// <summary>
		/// An offset in days added to the scheduler's begin date, where 0 is the first day shown.
		/// </summary>
		int _dayOfWeek;
		public int DayOfWeek
		{
			set { _dayOfWeek = value; }
			get { return _dayOfWeek; }
		}

		internal override DateTime BeginDateTime
		{
			get
			{
				// Without an owner, the bounds span the whole DateTime range.
				if (OwningScheduler == null) return DateTime.MinValue;
				else		  return OwningScheduler.BeginDateTime.AddDays(DayOfWeek);
			}
		}

		internal override DateTime EndDateTime
		{
			get
			{
				if (OwningScheduler == null) return DateTime.MaxValue;
				else
				{
					DateTime endDate = OwningScheduler.BeginDate;
					endDate = endDate.AddDays(DayOfWeek);
					// This is the day plus VisibleEndTime. With a begin date on Monday, offset 2
					// and an end time of 24:00, it gives Thursday 00:00.
					return endDate.Add(OwningScheduler.VisibleEndTime);
				}
			}
		}

		internal override DateTime EndDate
		{
			get
			{
				if (OwningScheduler == null) return DateTime.MaxValue;
				else return OwningScheduler.BeginDate.AddDays(DayOfWeek);
			}
		}

		internal override void UpdateAppointmentContainer()
		{
			if (Series == null || OwningScheduler == null || ELEMENT_AppointmentPresenterContainer == null)
				return;

			ELEMENT_AppointmentPresenterContainer.Children.Clear();

			// An appointment is kept if some of it lies in the shown hours of this day, also one
			// that crosses midnight; one that lies wholly in hidden hours or on other days is not.
			foreach (var appointment in from a in Series
										where GetVisibleTimeUntil(a.End) > GetVisibleTimeUntil(a.Begin)
										select a)
			{
				ELEMENT_AppointmentPresenterContainer.Children.Add(new AppointmentPresenter
                {
                    Appointment = appointment,
					AppointmentContainer = this
				});
			}
            UpdateLayers();
		}

        internal override void UpdateLayers()
        {
            // Reset Columns defines
            ELEMENT_AppointmentPresenterContainer.ColumnDefinitions.Clear();
			
            // This lazy query is evaluated again over Children each time it is enumerated.
            var appointmentPresenters = ELEMENT_AppointmentPresenterContainer.Children.OfType<AppointmentPresenter>();

			// Column count is the largest number of others overlapping any one appointment, plus
			// one for itself; three appointments that all overlap give 2 + 1 = 3 columns.
			int maxOverlaps = 0;
            foreach (var appointmentPresenter in appointmentPresenters.OrderBy(a=>a.Appointment.Begin))
			{
				var overlaps = appointmentPresenters.Where(a => a.Appointment != appointmentPresenter.Appointment
					&& AppointmentContainer.AreAppointmentsOverlapping(a.Appointment, appointmentPresenter.Appointment));
				if (overlaps.Count() > maxOverlaps)
					maxOverlaps = overlaps.Count();
			}
			maxOverlaps++;

			var columnsList = new List<List<AppointmentPresenter>>();
			for (int x = 0; x < maxOverlaps; x++)
			{
				ELEMENT_AppointmentPresenterContainer.ColumnDefinitions.Add(new ColumnDefinition());
				columnsList.Add(new List<AppointmentPresenter>());
			}

			// Taken in order of Begin, each presenter first spans every column and then takes the
			// first column where it overlaps nothing; its span ends before the next column holding
			// one it overlaps. Presenters it overlaps in earlier columns shrink to a single column.
			foreach (var appointmentPresenter in appointmentPresenters.OrderBy(a => a.Appointment.Begin))
			{
				Grid.SetColumnSpan(appointmentPresenter, maxOverlaps);

				for (int x = 0; x < columnsList.Count(); x++)
				{
					var columnListOfAppointmentPresenters = columnsList[x];
					var overlaps = columnListOfAppointmentPresenters.Where(a => a.Appointment != appointmentPresenter.Appointment
						&& AppointmentContainer.AreAppointmentsOverlapping(appointmentPresenter.Appointment, a.Appointment));
					if (overlaps.Count() == 0)
					{
						Grid.SetColumn(appointmentPresenter, x);
						columnListOfAppointmentPresenters.Add(appointmentPresenter);
						int right = columnsList.FindIndex(x + 1, c => c.Any(a => AppointmentContainer.AreAppointmentsOverlapping(appointmentPresenter.Appointment, a.Appointment)));
						if (right > 0)
							Grid.SetColumnSpan(appointmentPresenter, right - x);
						break;
					}
					foreach (var appointPresAA in overlaps)
					{
						Grid.SetColumnSpan(appointPresAA, 1);
					}
				}
			}
        }

		#endregion
	}
}
