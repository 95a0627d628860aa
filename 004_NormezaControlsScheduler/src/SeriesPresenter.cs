using System;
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
			UpdateLanes(true);
		}

		#endregion
	}
}
