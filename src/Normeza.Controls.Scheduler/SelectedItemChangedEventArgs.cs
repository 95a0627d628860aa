/*
 * Carries a change of the selected appointment; the constructor takes the new value first and then
 * the old one, and either may be null.
 */
using System;

namespace Normeza.Controls.Scheduler
{
	public class SelectedItemChangedEventArgs : EventArgs
	{
		IAppointment _newValue;
		IAppointment _oldValue;
		public IAppointment NewValue
		{
			set { _newValue = value; }
			get { return _newValue; }
		}
		public IAppointment OldValue
		{
			set { _oldValue = value; }
			get { return _oldValue; }
		}
		public SelectedItemChangedEventArgs(IAppointment newValue, IAppointment oldValue)
		{
			NewValue = newValue;
			OldValue = oldValue;
		}
	}
}
