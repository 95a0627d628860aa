namespace Normeza.Controls.Scheduler
{
	/// <summary>
	/// The layout a ViewMode uses: Calendar puts time on the vertical axis, Timeline on the
	/// horizontal one.
	/// </summary>
	internal enum InternalViewMode
	{
		Calendar,
		Timeline
	}
}
