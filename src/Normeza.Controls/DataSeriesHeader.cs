/*
 * A header control for a single DataSeries. It shows the series key as its text and reports clicks
 * back to the hosting Scheduler. A left click makes the series the scheduler's selected series,
 * and the template's delete button hides the series. Both the DataSeries and the Scheduler are
 * assigned from outside, and each action skips its step when that reference is null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Normeza.Controls
{
    [TemplateVisualStateAttribute(Name = "Selected", GroupName = "SelectionStates")]
    [TemplateVisualStateAttribute(Name = "Normal", GroupName = "SelectionStates")]
    public class DataSeriesHeader : Control
    {
        private const string TemplateChild_ButtonDelete = "ButtonDelete";
        Button ELEMENT_ButtonDelete;
        DataSeries _dataSeries;
        Scheduler _scheduler;
        public override void OnApplyTemplate()
        {
            ELEMENT_ButtonDelete = (Button)GetTemplateChild(TemplateChild_ButtonDelete);
            if (ELEMENT_ButtonDelete != null)
                ELEMENT_ButtonDelete.Click += new RoutedEventHandler(ELEMENT_ButtonDelete_Click);
            base.OnApplyTemplate();
        }

        /// <summary>
        /// This hides the series rather than removing it. The series' own IsVisible setter already
        /// notifies the series' Scheduler. This second call goes to the header's Scheduler, which
        /// is assigned separately.
        /// </summary>
        void ELEMENT_ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            if (DataSeries != null)
                DataSeries.IsVisible = false;
            if (Scheduler != null)
                Scheduler.UpdateVisibleDataSeriesPresenters();
        }

        #region Dependency properties
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(DataSeriesHeader), null);
        #endregion


        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }


        /// <summary>
        /// An empty override that never calls the base, so wheel input is not handled here.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
        }

        public DataSeriesHeader()
        {
            this.DefaultStyleKey = typeof(DataSeriesHeader);
        }

        internal Scheduler Scheduler
        {
            get { return _scheduler; }
            set { _scheduler = value; }
        }

        public DataSeries DataSeries
        {
            get { return _dataSeries; }
            // Header is recomputed only when this property is set. A later change to the series
            // Key is not reflected. A null series or a null key gives an empty header.
            set
            {
                _dataSeries = value;
                if (_dataSeries != null && _dataSeries.Key != null)
                    Header = _dataSeries.Key.ToString();
                else
                    Header = string.Empty;
            }
        }


        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // If no series was assigned, this assigns null as the selected series.
            if (Scheduler != null)
                Scheduler.SelectedDataSeries = DataSeries;
        }

    }
}
