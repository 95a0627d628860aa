using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;


namespace Normeza.Controls.Scheduler
{
	[TemplateVisualState(GroupName = "SelectionStates", Name = "Normal")]
	[TemplateVisualState(GroupName = "SelectionStates", Name = "Selected")]
	public abstract partial class AppointmentContainer : Control
	{
		#region .UIElements.

		const string TemplateChild_AppointmentPresenterContainer = "AppointmentPresenterContainer";

		Grid _appointmentPresenterContainer;
		internal Grid ELEMENT_AppointmentPresenterContainer
		{
			set { _appointmentPresenterContainer = value; }
			get { return _appointmentPresenterContainer; }
		}

		#endregion

		#region .Fields.

		Scheduler _owningScheduler;
		Series _series;
		bool _isSelected;

		#endregion

		#region .Functions.

		internal abstract DateTime BeginDateTime
		{
			get;
		}

		internal abstract DateTime EndDateTime
		{
			get;
		}

		internal abstract DateTime EndDate
		{
			get;
		}

		internal Scheduler OwningScheduler
		{
			set
			{
				_owningScheduler = value;
			}
			get
			{
				return _owningScheduler;
			}
		}

		internal Series Series
		{
			set
			{
				_series = value;
            }
			get
			{
				return _series;
            }
		}

		internal bool IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				// The visual state switches at once and without a transition; before the template
				// is applied, OnApplyTemplate sets it again.
				_isSelected = value;
				UpdateVisualState();
			}
		}

		void UpdateVisualState()
		{
			string visualState = (IsSelected) ? VisualStates.VisualState_Selected : VisualStates.VisualState_Normal;
			VisualStateManager.GoToState(this, visualState, false);
		}

		/// <summary>
		/// This runs even for clicks that a child already marked handled, but only an unhandled
		/// click clears SelectedItem; the container becomes the selected one either way.
		/// </summary>
		void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
            if (OwningScheduler != null)
            {
				if (!e.Handled)
				{
				    OwningScheduler.SelectedItem = null;
				}
				OwningScheduler.SelectedAppointmentContainer = this;
			}
		}

		/// <summary>
		/// Rebuilds the presenters for Series, and UpdateLayers then arranges them into lanes. An
		/// appointment is kept if some of it lies in the shown hours of the container's days, also
		/// one that crosses midnight; one that lies wholly in hidden hours or on other days is not.
		/// </summary>
		internal void UpdateAppointmentContainer()
		{
			if (Series == null || OwningScheduler == null || ELEMENT_AppointmentPresenterContainer == null)
				return;

			ELEMENT_AppointmentPresenterContainer.Children.Clear();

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

		/// <summary>
		/// Lays overlapping appointments into lanes of the presenter grid: its columns in a calendar
		/// day, its rows in a timeline row.
		/// </summary>
		internal void UpdateLanes(bool lanesAreRows)
		{
			DependencyProperty laneProperty = lanesAreRows ? Grid.RowProperty : Grid.ColumnProperty;
			DependencyProperty laneSpanProperty = lanesAreRows ? Grid.RowSpanProperty : Grid.ColumnSpanProperty;
			ELEMENT_AppointmentPresenterContainer.RowDefinitions.Clear();
			ELEMENT_AppointmentPresenterContainer.ColumnDefinitions.Clear();

			// This lazy query is evaluated again over Children each time it is enumerated.
			var appointmentPresenters = ELEMENT_AppointmentPresenterContainer.Children.OfType<AppointmentPresenter>();

			// Lane count is the largest number of others overlapping any one appointment, plus
			// one for itself; three appointments that all overlap give 2 + 1 = 3 lanes.
			int maxOverlaps = 0;
			foreach (var appointmentPresenter in appointmentPresenters.OrderBy(a => a.Appointment.Begin))
			{
				int overlaps = appointmentPresenters.Count(a => a.Appointment != appointmentPresenter.Appointment
					&& AreAppointmentsOverlapping(a.Appointment, appointmentPresenter.Appointment));
				if (overlaps > maxOverlaps)
					maxOverlaps = overlaps;
			}
			maxOverlaps++;

			var lanesList = new List<List<AppointmentPresenter>>();
			for (int x = 0; x < maxOverlaps; x++)
			{
				if (lanesAreRows)
					ELEMENT_AppointmentPresenterContainer.RowDefinitions.Add(new RowDefinition());
				else
					ELEMENT_AppointmentPresenterContainer.ColumnDefinitions.Add(new ColumnDefinition());
				lanesList.Add(new List<AppointmentPresenter>());
			}

			// Taken in order of Begin, each presenter first spans every lane and then takes the
			// first lane where it overlaps nothing; its span ends before the next lane holding one
			// it overlaps. Presenters it overlaps in earlier lanes shrink to a single lane.
			foreach (var appointmentPresenter in appointmentPresenters.OrderBy(a => a.Appointment.Begin))
			{
				appointmentPresenter.SetValue(laneSpanProperty, maxOverlaps);

				for (int x = 0; x < lanesList.Count; x++)
				{
					var overlaps = lanesList[x].Where(a => a.Appointment != appointmentPresenter.Appointment
						&& AreAppointmentsOverlapping(appointmentPresenter.Appointment, a.Appointment)).ToList();
					if (overlaps.Count == 0)
					{
						appointmentPresenter.SetValue(laneProperty, x);
						lanesList[x].Add(appointmentPresenter);
						int next = lanesList.FindIndex(x + 1, l => l.Any(a => AreAppointmentsOverlapping(appointmentPresenter.Appointment, a.Appointment)));
						if (next > 0)
							appointmentPresenter.SetValue(laneSpanProperty, next - x);
						break;
					}
					foreach (var overlap in overlaps)
						overlap.SetValue(laneSpanProperty, 1);
				}
			}
		}

		/// Determines if two appointments overlap on the same appointment container.
		internal static bool AreAppointmentsOverlapping(IAppointment appointment1, IAppointment appointment2)
		{
			// Ranges that only touch do not overlap: one ending at 10:00 and another beginning at
			// 10:00 return false, so they can share a column.
			if ((appointment1.End <= appointment2.Begin && appointment1.Begin <= appointment2.Begin)
				|| (appointment2.End <= appointment1.Begin && appointment2.Begin <= appointment1.Begin))
				return false;
			return true;
		}

		/// <summary>
		/// Returns the shown time from BeginDateTime up to dateTime: for each day from BeginDateTime
		/// to EndDate, the part of StartTime..VisibleEndTime that lies before dateTime. Hidden hours
		/// and time outside the days count nothing. Example: days 28 Feb - 6 Mar, 06:00-18:00, and
		/// 1 Mar 13:15 give 12h of 28 Feb plus 7h 15min of 1 Mar, 19h 15min.
		/// </summary>
		internal TimeSpan GetVisibleTimeUntil(DateTime dateTime)
		{
			TimeSpan visibleTime = TimeSpan.Zero;
			if (OwningScheduler == null)
				return visibleTime;

			for (DateTime day = BeginDateTime.Date; day <= EndDate; day = day.AddDays(1))
			{
				DateTime visibleBegin = day.Add(OwningScheduler.StartTime);
				DateTime visibleEnd = day.Add(OwningScheduler.VisibleEndTime);
				if (dateTime < visibleEnd)
					visibleEnd = dateTime;
				if (visibleEnd > visibleBegin)
					visibleTime = visibleTime.Add(visibleEnd.Subtract(visibleBegin));
			}
			return visibleTime;
		}
		#endregion
	}
}
