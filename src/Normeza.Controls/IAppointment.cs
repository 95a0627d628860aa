using System;
using System.ComponentModel;
using System.Windows.Media;

namespace Normeza.Controls
{
    //***********************************************************************
    /// <summary>
    /// Appointment interface - this is needed to define the data types and needed properties for the Scheduler
    /// </summary>
    //***********************************************************************
    public interface IAppointment : INotifyPropertyChanged
    {
        /// <summary>
        /// Also raises PropertyChanged, which the presenter uses to redraw whenever any of these
        /// values changes.
        /// </summary>
        Object GroupingMember { get; set; }
        String Header { get; set; }
        String Description { get; set; }
        Brush Background { get; set; }
        /// <summary>
        /// Begin and End give the position of the block; only their visible parts inside the
        /// scheduler's daily hours count toward it.
        /// </summary>
        DateTime Begin { get; set; }
        DateTime End { get; set; }
        Boolean IsReadOnly { get; set; }
    }
}
