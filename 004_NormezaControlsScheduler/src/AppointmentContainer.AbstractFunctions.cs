using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Normeza.Controls.Scheduler
{
	public abstract partial class AppointmentContainer
	{
        /// <summary>
        /// Rebuilds the presenters for Series, and UpdateLayers then arranges them into
        /// side-by-side columns.
        /// </summary>
        internal abstract void UpdateAppointmentContainer();
        internal abstract void UpdateLayers();
	}
}
