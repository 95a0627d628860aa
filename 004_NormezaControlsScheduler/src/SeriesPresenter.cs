using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Normeza.Controls.Scheduler
{
	/// <summary>
	/// One timeline row: the appointments of one series over all the days the scheduler shows.
	/// </summary>
	public class SeriesPresenter : AppointmentContainer
	{
		#region .Constructor.

		public SeriesPresenter()
		{
			DefaultStyleKey = typeof(SeriesPresenter);
		}

		#endregion

		#region .Functions.

		internal override DateTime BeginDateTime
		{
			get
			{
				// Without an owner, the bounds span the whole DateTime range.
				if (OwningScheduler == null) return DateTime.MinValue;
				else return OwningScheduler.BeginDateTime;
			}
		}

		internal override DateTime EndDateTime
		{
			get
			{
				if (OwningScheduler == null) return DateTime.MaxValue;
				else return OwningScheduler.EndDateTime;
			}
		}

		internal override DateTime EndDate
		{
			get
			{
				if (OwningScheduler == null) return DateTime.MaxValue;
				else return OwningScheduler.EndDate;
			}
		}

		internal override void UpdateAppointmentContainer()
		{
			if (Series == null || OwningScheduler == null || ELEMENT_AppointmentPresenterContainer == null)
				return;

			ELEMENT_AppointmentPresenterContainer.Children.Clear();

			// An appointment is kept if some of it lies in the shown hours of the shown days; one
			// that lies wholly in hidden hours or outside the days has no shown time.
			foreach (var appointment in Series.Where(a => GetVisibleTimeUntil(a.End) > GetVisibleTimeUntil(a.Begin)))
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
			// Overlapping appointments are laid one above the other, one row a layer.
			ELEMENT_AppointmentPresenterContainer.RowDefinitions.Clear();

			var appointmentPresenters = ELEMENT_AppointmentPresenterContainer.Children.OfType<AppointmentPresenter>();

			// Row count is the largest number of others overlapping any one appointment, plus one
			// for itself.
			int maxOverlaps = 0;
			foreach (var appointmentPresenter in appointmentPresenters.OrderBy(a => a.Appointment.Begin))
			{
				int overlaps = appointmentPresenters.Count(a => a.Appointment != appointmentPresenter.Appointment
					&& AppointmentContainer.AreAppointmentsOverlapping(a.Appointment, appointmentPresenter.Appointment));
				if (overlaps > maxOverlaps)
					maxOverlaps = overlaps;
			}
			maxOverlaps++;

			var rowsList = new List<List<AppointmentPresenter>>();
			for (int y = 0; y < maxOverlaps; y++)
			{
				ELEMENT_AppointmentPresenterContainer.RowDefinitions.Add(new RowDefinition());
				rowsList.Add(new List<AppointmentPresenter>());
			}

			// Taken in order of Begin, each presenter first spans every row and then takes the first
			// row where it overlaps nothing; its span ends above the next row holding one it overlaps.
			// Presenters it overlaps in earlier rows shrink to one row.
			foreach (var appointmentPresenter in appointmentPresenters.OrderBy(a => a.Appointment.Begin))
			{
				Grid.SetRowSpan(appointmentPresenter, maxOverlaps);

				for (int y = 0; y < rowsList.Count; y++)
				{
					var overlaps = rowsList[y].Where(a => a.Appointment != appointmentPresenter.Appointment
						&& AppointmentContainer.AreAppointmentsOverlapping(appointmentPresenter.Appointment, a.Appointment)).ToList();
					if (overlaps.Count == 0)
					{
						Grid.SetRow(appointmentPresenter, y);
						rowsList[y].Add(appointmentPresenter);
						int below = rowsList.FindIndex(y + 1, r => r.Any(a => AppointmentContainer.AreAppointmentsOverlapping(appointmentPresenter.Appointment, a.Appointment)));
						if (below > 0)
							Grid.SetRowSpan(appointmentPresenter, below - y);
						break;
					}
					foreach (var overlap in overlaps)
						Grid.SetRowSpan(overlap, 1);
				}
			}
		}

		#endregion
	}
}
