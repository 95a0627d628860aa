/*
 * Sets up the container's UI: left clicks select it even when already handled, and applying the
 * template finds the presenter grid, then builds the presenters and the selection state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Normeza.Controls.Scheduler
{
	public abstract partial class AppointmentContainer
	{
		#region .Constructor.

		public AppointmentContainer()
		{
			// Passing true runs the handler for clicks a child already handled, so they still
			// select this container.
			AddHandler(MouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(OnMouseLeftButtonDown), true);
		}

		#endregion

		#region .Overrides.

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			_appointmentPresenterContainer = (Grid)GetTemplateChild(TemplateChild_AppointmentPresenterContainer);

			UpdateAppointmentContainer();
			UpdateVisualState();
		}

		#endregion
	}
}
