using System;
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

		internal override void UpdateLayers()
		{
			// Overlapping appointments are laid one above the other, one row a layer.
			UpdateLanes(true);
		}

		#endregion
	}
}
