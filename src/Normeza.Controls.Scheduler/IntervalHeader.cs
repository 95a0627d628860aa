using System;
using System.Windows;
using System.Windows.Controls;

namespace Normeza.Controls.Scheduler
{
	/// <summary>
	/// Shows the hour and minutes of one interval, sized like the IntervalPresenter beside it.
	/// </summary>
	public class IntervalHeader : Control
	{
		#region .UIElements.

		const string TemplateChild_TextBlockHours = "TextBlockHours";
		const string TemplateChild_TextBlockMinutes = "TextBlockMinutes";

		TextBlock ELEMENT_TextBlockHours;
		TextBlock ELEMENT_TextBlockMinutes;

		#endregion

		#region .Fields.

		Scheduler _owningScheduler;
		TimeSpan _time;

		#endregion

		#region .Constructor.

		public IntervalHeader()
		{
			DefaultStyleKey = typeof(IntervalHeader);
		}

		#endregion

		#region .Functions.

		internal Scheduler OwningScheduler
		{
			get { return _owningScheduler; }
			set { _owningScheduler = value; }
		}

		/// <summary>
		/// The time of day the interval begins.
		/// </summary>
		public TimeSpan Time
		{
			get { return _time; }
			set
			{
				_time = value;
				UpdateIntervalHeader();
			}
		}

		internal void UpdateIntervalHeader()
		{
			// In Calendar view IntervalSize is the height and the width is automatic; Timeline
			// swaps the two.
			if (OwningScheduler != null)
			{
				if (OwningScheduler.InternalViewMode == InternalViewMode.Calendar)
				{
					Width = double.NaN;
					Height = OwningScheduler.IntervalSize;
				}
				else if (OwningScheduler.InternalViewMode == InternalViewMode.Timeline)
				{
					Height = double.NaN;
					Width = OwningScheduler.IntervalSize;
				}
			}

			// Hours under 10 get a leading space rather than a zero, so 9 shows as " 9"; minutes
			// are zero-padded, so 5 shows as "05". The parts are null until the template is
			// applied, and OnApplyTemplate repeats this call.
			if (ELEMENT_TextBlockHours != null)
				ELEMENT_TextBlockHours.Text = (Time.Hours < 10) ? " " + Time.Hours : Time.Hours.ToString();
			if (ELEMENT_TextBlockMinutes != null)
				ELEMENT_TextBlockMinutes.Text = Time.Minutes.ToString("00");
		}

		#endregion

		#region .Overrides.

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			ELEMENT_TextBlockHours = GetTemplateChild(TemplateChild_TextBlockHours) as TextBlock;
			ELEMENT_TextBlockMinutes = GetTemplateChild(TemplateChild_TextBlockMinutes) as TextBlock;

			UpdateIntervalHeader();
		}

		#endregion
	}
}
