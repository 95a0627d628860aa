namespace Normeza.Controls.Scheduler
{
	class VisualStates
	{
		/// <summary>
		/// These names must match the state names in the control templates, since GoToState returns
		/// false and changes nothing when a name is not found.
		/// </summary>
		internal const string VisualStateGroup_ViewModes = "ViewModes";
		internal const string VisualState_Calendar = "Calendar";
		internal const string VisualState_Timeline = "Timeline";


		internal const string VisualStateGroup_SelectionStates = "SelectionStates";
		/// State when the control is not selected.
		internal const string VisualState_Normal = "Normal";
		/// State when the control is selected.
		internal const string VisualState_Selected = "Selected";

		// Appointment container visual states
		internal const string VisualState_CalendarNormal = "CalendarNormal";
		internal const string VisualState_CalendarSelected = "CalendarSelected";
		internal const string VisualState_TimeLineNormal = "TimeLineNormal";
		internal const string VisualState_TimeLineSelected = "TimeLineSelected";

	}
}
