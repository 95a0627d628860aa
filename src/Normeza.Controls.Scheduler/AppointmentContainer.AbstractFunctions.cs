/*
 * Requires each appointment container subclass to supply its own lane layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Normeza.Controls.Scheduler
{
	public abstract partial class AppointmentContainer
	{
        /// <summary>
        /// UpdateAppointmentContainer calls this after rebuilding presenters; DayPresenter lays
        /// them in columns.
        /// </summary>
        internal abstract void UpdateLayers();
	}
}
