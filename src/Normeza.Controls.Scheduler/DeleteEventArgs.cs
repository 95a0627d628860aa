/*
 * Carries the appointment that a delete event concerns; the constructor stores it, and it can be
 * replaced afterwards.
 */
using System;

namespace Normeza.Controls.Scheduler
{
	public class DeleteEventArgs : EventArgs
	{
		IAppointment _appointment;
		public IAppointment Appointment
		{
			set { _appointment = value; }
			get { return _appointment; }
		}
		public DeleteEventArgs(IAppointment appointment)
		{
			Appointment = appointment;
		}
	}
}
