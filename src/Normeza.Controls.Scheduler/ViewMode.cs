namespace Normeza.Controls.Scheduler
{
	/// <summary>
	/// The views the scheduler shows. TimelineDay must not be the first value: the constructor sets
	/// it, and a dependency property callback only runs when the value changes from the default.
	/// </summary>
	public enum ViewMode
	{
		CalendarDay,
		CalendarWeek,
		TimelineDay,
		TimelineWeek
	}
}
