/*
 * Shows one day of the scheduler's week as an appointment container, placed DayOfWeek days after
 * the scheduler's begin date, with overlapping appointments laid side by side in columns.
 */
using System;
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

		int _dayOfWeek;
		public int DayOfWeek
		{
			set { _dayOfWeek = value; }
			get { return _dayOfWeek; }
		}

		/// <summary>
		/// DayOfWeek 0 is the first shown day; without an owner the day falls back to
		/// DateTime.MinValue.
		/// </summary>
		internal override DateTime BeginDateTime
		{
			get
			{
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
					// Begin date plus DayOfWeek days plus VisibleEndTime; e.g. DayOfWeek 2 and an
					// end of 18:00 give the third day at 18:00.
					DateTime endDate = OwningScheduler.BeginDate.AddDays(DayOfWeek);
					return endDate.Add(OwningScheduler.VisibleEndTime);
				}
			}
		}

		/// <summary>
		/// This is the same date as BeginDateTime, so the container covers a single day.
		/// </summary>
		internal override DateTime EndDate
		{
			get
			{
				if (OwningScheduler == null) return DateTime.MaxValue;
				else return OwningScheduler.BeginDate.AddDays(DayOfWeek);
			}
		}

		internal override void UpdateLayers()
		{
			// Overlapping appointments stand side by side, one column a layer.
			UpdateLanes(false);
		}

		#endregion
	}
}
