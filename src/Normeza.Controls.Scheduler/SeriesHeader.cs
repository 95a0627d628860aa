using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Normeza.Controls.Scheduler
{
	/// <summary>
	/// Header of one timeline row. Clicking it selects the series, and its delete button hides the
	/// series.
	/// </summary>
	[TemplateVisualState(GroupName = VisualStates.VisualStateGroup_SelectionStates, Name = VisualStates.VisualState_Normal)]
	[TemplateVisualState(GroupName = VisualStates.VisualStateGroup_SelectionStates, Name = VisualStates.VisualState_Selected)]
	public class SeriesHeader : Control
	{
		#region .UIElements.

		const string TemplateChild_ButtonDelete = "ButtonDelete";

		Button ELEMENT_ButtonDelete;

		#endregion

		#region .Fields.

		public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(SeriesHeader), null);

		Scheduler _owningScheduler;
		Series _series;
		bool _isSelected;

		#endregion

		#region .Constructor.

		public SeriesHeader()
		{
			DefaultStyleKey = typeof(SeriesHeader);
		}

		#endregion

		#region .Functions.

		/// <summary>
		/// The Scheduler binds this to the series' Key.
		/// </summary>
		public string Header
		{
			get { return (string)GetValue(HeaderProperty); }
			set { SetValue(HeaderProperty, value); }
		}

		internal Scheduler OwningScheduler
		{
			get { return _owningScheduler; }
			set { _owningScheduler = value; }
		}

		/// <summary>
		/// The series is the DataContext too, so bindings such as the one on Header follow it.
		/// </summary>
		internal Series Series
		{
			get { return _series; }
			set
			{
				_series = value;
				DataContext = value;
			}
		}

		internal bool IsSelected
		{
			get { return _isSelected; }
			set
			{
				_isSelected = value;
				UpdateVisualState();
			}
		}

		void UpdateVisualState()
		{
			string visualState = (IsSelected) ? VisualStates.VisualState_Selected : VisualStates.VisualState_Normal;
			VisualStateManager.GoToState(this, visualState, false);
		}

		/// <summary>
		/// Delete only hides the series; setting IsVisible rebuilds the rows without it.
		/// </summary>
		void ELEMENT_ButtonDelete_Click(object sender, RoutedEventArgs e)
		{
			if (Series != null)
				Series.IsVisible = false;
		}

		#endregion

		#region .Overrides.

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			ELEMENT_ButtonDelete = GetTemplateChild(TemplateChild_ButtonDelete) as Button;
			if (ELEMENT_ButtonDelete != null)
				ELEMENT_ButtonDelete.Click += ELEMENT_ButtonDelete_Click;

			// IsSelected may have been set before the template existed.
			UpdateVisualState();
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);

			if (OwningScheduler != null)
				OwningScheduler.SelectedSeries = Series;
		}

		#endregion
	}
}
