namespace Normeza.Controls
{
    //***********************************************************************
    /// <summary>
    /// Enum to declare the available view modes for the Scheduler.
    /// </summary>
    //***********************************************************************
    public enum SchedulerViewMode
    {
        /// <summary>
        /// The first three values lay time out vertically and the last three horizontally.
        /// </summary>
        CalendarDay,
        CalendarWeek,
        CalendarWorkweek,
        TimelineDay,
        TimelineWeek,
        TimelineWorkweek
    }
}
