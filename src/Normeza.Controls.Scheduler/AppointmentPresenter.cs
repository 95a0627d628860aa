using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Normeza.Controls.Scheduler
{
	/// <summary>
	/// Shows one appointment inside an AppointmentContainer. The template must define the Normal
	/// and Selected states in the SelectionStates group for IsSelected to change the look.
	/// </summary>
	[TemplateVisualState(GroupName = VisualStates.VisualStateGroup_SelectionStates, Name = VisualStates.VisualState_Normal)]
	[TemplateVisualState(GroupName = VisualStates.VisualStateGroup_SelectionStates, Name = VisualStates.VisualState_Selected)]
	public class AppointmentPresenter : Control
	{
		#region .UIElements.

		const string TemplateChild_Border = "Border";
		const string TemplateChild_ButtonDelete = "ButtonDelete";
		const string TemplateChild_TextBlockHeader = "TextBlockHeader";
		const string TemplateChild_TextBlockDescription = "TextBlockDescription";

		Border ELEMENT_Border;
		Button ELEMENT_ButtonDelete;
		TextBlock ELEMENT_TextBlockHeader;
		TextBlock ELEMENT_TextBlockDescription;

		#endregion

		#region .Fields.

		IAppointment _appointment;
		AppointmentContainer _appointmentContainer;
		bool _isSelected;

		#endregion

		#region .Constructor.

		public AppointmentPresenter()
		{
			DefaultStyleKey = typeof(AppointmentPresenter);
		}

		#endregion

		#region .Functions.

		public IAppointment Appointment
		{
			get { return _appointment; }
			set
			{
				UnwireNotifyPropertyChangedEvent();

				_appointment = value;
				UpdateAppointmentPresenter();

				WireNotifyPropertyChangedEvent();
			}
		}

		internal AppointmentContainer AppointmentContainer
		{
			get { return _appointmentContainer; }
			set { _appointmentContainer = value; }
		}

		Scheduler OwningScheduler
		{
			get { return (AppointmentContainer == null) ? null : AppointmentContainer.OwningScheduler; }
		}

		internal bool IsSelected
		{
			get { return _isSelected; }
			set
			{
				// Only the look changes here; the Scheduler's SelectedItem sets this on every
				// presenter of the appointment.
				_isSelected = value;
				UpdateVisualState();
			}
		}

		void UpdateVisualState()
		{
			string visualState = (IsSelected) ? VisualStates.VisualState_Selected : VisualStates.VisualState_Normal;
			VisualStateManager.GoToState(this, visualState, false);
		}

		internal void UpdateAppointmentPresenter()
		{
			// Returns until the template is applied and the presenter belongs to a scheduler's
			// container; OnApplyTemplate calls this again.
			if (Appointment == null
				|| OwningScheduler == null
				|| ELEMENT_Border == null
				|| ELEMENT_ButtonDelete == null
				|| ELEMENT_TextBlockHeader == null
				|| ELEMENT_TextBlockDescription == null)
				return;

			ELEMENT_Border.Background = Appointment.Background;
			ELEMENT_ButtonDelete.Visibility = (Appointment.IsReadOnly) ? Visibility.Collapsed : Visibility.Visible;
			ELEMENT_TextBlockHeader.Text = Appointment.Header;
			ELEMENT_TextBlockDescription.Text = Appointment.Description;
			// The tooltip gives only the time of day, so an appointment over several days shows no
			// dates.
			ToolTipService.SetToolTip(ELEMENT_Border, Appointment.Begin.Hour + ":" + Appointment.Begin.Minute.ToString("00")
				+ " - " + Appointment.End.Hour + ":" + Appointment.End.Minute.ToString("00"));

			// The margins are the shown time of the container before the appointment begins and
			// after it ends, hidden hours left out; an appointment that begins before the
			// container's range or ends after it gets 0 on that side. Calendar views put time on
			// the vertical axis, timeline views on the horizontal one.
			double pixelsBefore = GetPixelsFromTime(AppointmentContainer.GetVisibleTimeUntil(Appointment.Begin));
			double pixelsAfter = GetPixelsFromTime(AppointmentContainer.GetVisibleTimeUntil(AppointmentContainer.EndDateTime)
				.Subtract(AppointmentContainer.GetVisibleTimeUntil(Appointment.End)));
			if (OwningScheduler.InternalViewMode == InternalViewMode.Timeline)
				Margin = new Thickness { Left = pixelsBefore, Right = pixelsAfter, Top = 0, Bottom = 0 };
			else
				Margin = new Thickness { Top = pixelsBefore, Bottom = pixelsAfter, Left = 0, Right = 0 };
		}

		/// <summary>
		/// Converts a time into pixels, IntervalSize pixels per Interval.
		/// </summary>
		double GetPixelsFromTime(TimeSpan time)
		{
			return OwningScheduler.IntervalSize / OwningScheduler.Interval.Ticks * time.Ticks;
		}

		#endregion

		#region .WireEvents / UnwireEvents.

		/// <summary>
		/// Wires the PropertyChanged event of the appointment.
		/// </summary>
		void WireNotifyPropertyChangedEvent()
		{
			if (_appointment != null)
				_appointment.PropertyChanged += new PropertyChangedEventHandler(OnAppointmentPropertyChanged);
		}

		/// <summary>
		/// Unwires the PropertyChanged event of the previous appointment.
		/// </summary>
		void UnwireNotifyPropertyChangedEvent()
		{
			if (_appointment != null)
				_appointment.PropertyChanged -= new PropertyChangedEventHandler(OnAppointmentPropertyChanged);
		}

		/// <summary>
		/// Redraws the appointment, and the container's layers, since a change to Begin or End can
		/// move it in relation to the others.
		/// </summary>
		void OnAppointmentPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (OwningScheduler == null)
				return;
			// A presenter that a redraw or a rebuild of the containers has dropped lets go of the
			// appointment, or each change would redraw every dropped container once more.
			if (Parent == null || AppointmentContainer.Parent == null)
			{
				UnwireNotifyPropertyChangedEvent();
				return;
			}

			UpdateAppointmentPresenter();
			AppointmentContainer.UpdateLayers();
		}

		#endregion

		#region .Overrides.

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			ELEMENT_Border = GetTemplateChild(TemplateChild_Border) as Border;
			ELEMENT_ButtonDelete = GetTemplateChild(TemplateChild_ButtonDelete) as Button;
			ELEMENT_TextBlockHeader = GetTemplateChild(TemplateChild_TextBlockHeader) as TextBlock;
			ELEMENT_TextBlockDescription = GetTemplateChild(TemplateChild_TextBlockDescription) as TextBlock;

			if (ELEMENT_ButtonDelete != null)
				ELEMENT_ButtonDelete.Click += ELEMENT_ButtonDelete_Click;
			if (ELEMENT_Border != null)
			{
				ELEMENT_Border.MouseLeftButtonDown += ELEMENT_Border_MouseLeftButtonDown;
				ELEMENT_Border.MouseRightButtonDown += ELEMENT_Border_MouseRightButtonDown;
			}

			UpdateAppointmentPresenter();

			// The scheduler may have selected the appointment before this presenter existed: an app
			// may select it before the first layout, and every rebuild creates new presenters.
			if (OwningScheduler != null && Appointment != null && OwningScheduler.SelectedItem == Appointment)
				_isSelected = true;
			UpdateVisualState();
		}

		#endregion

		#region .Event Handlers.

		/// <summary>
		/// A left click selects the appointment. Marked handled, so the container keeps it selected
		/// instead of clearing SelectedItem.
		/// </summary>
		void ELEMENT_Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (OwningScheduler != null)
				OwningScheduler.SelectedItem = Appointment;
			e.Handled = true;
		}

		/// <summary>
		/// A right click enables the menu items that act on an appointment and opens the menu.
		/// </summary>
		void ELEMENT_Border_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Marked handled before the scheduler check, so the right-click never reaches the
			// parent elements.
			e.Handled = true;

			if (OwningScheduler == null)
				return;

			OwningScheduler.ELEMENT_MenuItemCopyDay.IsEnabled = true;
			OwningScheduler.ELEMENT_MenuItemCopyAppointment.IsEnabled = true;
			OwningScheduler.ELEMENT_MenuItemDeleteDay.IsEnabled = true;
			OwningScheduler.ELEMENT_MenuItemDeleteRange.IsEnabled = true;
			OwningScheduler.ShowContextMenu(e);
		}

		/// <summary>
		/// Asks the scheduler to raise its delete event for this appointment.
		/// </summary>
		void ELEMENT_ButtonDelete_Click(object sender, RoutedEventArgs e)
		{
			if (OwningScheduler != null)
				OwningScheduler.InvokeAppointmentDeleteClickedEventHandler(Appointment);
		}

		#endregion
	}
}
