/*
 * Sizes one interval cell of the scheduler by its view mode. In calendar mode IntervalSize sets
 * the height, and in timeline mode it sets the width, while the other side is left to layout. The
 * cell updates when it gets an owner and again when its template is applied, so either order
 * works.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Normeza.Controls.Scheduler
{
	[TemplateVisualState(GroupName = "ViewModes", Name = "Timeline")]
	[TemplateVisualState(GroupName = "ViewModes", Name = "Calendar")]
	public class IntervalPresenter : Control
	{

		#region .Fields.
		Scheduler _owningScheduler;
		#endregion

		#region .Functions.
		#region .internal.
		internal Scheduler OwningScheduler
		{
			set
			{
				_owningScheduler = value;
				// Before the template is applied there are no visual states to enter, so
				// OnApplyTemplate repeats this update.
				UpdateIntervalPresenter();

			}
			get
			{
				return _owningScheduler;
			}
		}
		#endregion

		#region .internal.
		internal void UpdateIntervalPresenter()
		{
			if (OwningScheduler == null) return;

			if (OwningScheduler.InternalViewMode == InternalViewMode.Calendar)
			{
				// NaN means auto size, so the cell stretches along the axis IntervalSize does not
				// set.
				Width = double.NaN;
				Height = OwningScheduler.IntervalSize;
				VisualStateManager.GoToState(this, VisualStates.VisualState_Calendar, false);
			}
			else if (OwningScheduler.InternalViewMode == InternalViewMode.Timeline)
			{
				Height = double.NaN;
				Width = OwningScheduler.IntervalSize;
				VisualStateManager.GoToState(this, VisualStates.VisualState_Timeline, true);
			}
		} 
		#endregion

		#region .public.
		public IntervalPresenter()
		{
			DefaultStyleKey = typeof(IntervalPresenter);
		}
		#endregion

		#region .public override.
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			UpdateIntervalPresenter();
		}
		#endregion
		#endregion
	}
}
