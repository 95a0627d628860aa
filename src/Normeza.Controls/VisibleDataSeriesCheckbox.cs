/*
 * A row in a list of series. It has a visibility check box and up and down sort arrows drawn as
 * Path shapes. It raises its own events in place of the template parts' events, and passes the
 * associated DataSeries as the sender rather than this control. This lets a listener act on the
 * series directly. The check box content shows the series Key and is set both when the template is
 * applied and when the series is assigned, so the order of those two steps does not matter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Input;

namespace Normeza.Controls
{
    public class VisibleDataSeriesCheckbox : Control
    {
        #region Template parts
        private const string TemplateChild_ButtonSortUp = "ButtonSortUp";
        private const string TemplateChild_ButtonSortDown = "ButtonSortDown";
        private const string TemplateChild_CheckBox = "CheckBox";
        #endregion

        #region Template Elements
        /// <summary>
        /// These are Path shapes, not buttons, so clicks are detected with MouseLeftButtonUp.
        /// </summary>
        Path ButtonSortUp, ButtonSortDown;
        CheckBox CheckBox;
        #endregion

        #region Events
        /// <summary>
        /// For all four events the sender is the DataSeries, or null if none has been assigned.
        /// </summary>
        public event EventHandler ButtonSortUpClicked, ButtonSortDownClicked;
        public event RoutedEventHandler Checked, Unchecked;
        #endregion

        #region Variables
        DataSeries _dataSeries;
        #endregion

        #region Constructor
        public VisibleDataSeriesCheckbox()
        {
            this.DefaultStyleKey = typeof(VisibleDataSeriesCheckbox);
        }
        #endregion

        #region Overridden Methods
        public override void OnApplyTemplate()
        {
            CheckBox = (CheckBox)GetTemplateChild(TemplateChild_CheckBox);
            ButtonSortDown = (Path)GetTemplateChild(TemplateChild_ButtonSortDown);
            ButtonSortUp = (Path)GetTemplateChild(TemplateChild_ButtonSortUp);
            if (CheckBox != null)
            {
                CheckBox.Checked += new RoutedEventHandler(CheckBox_Checked);
                CheckBox.Unchecked += new RoutedEventHandler(CheckBox_Unchecked);
                // This covers the case where the series was assigned before the template was
                // applied.
                if (DataSeries != null)
                    CheckBox.Content = DataSeries.Key;
            }
            if (ButtonSortDown != null)
                ButtonSortDown.MouseLeftButtonUp += new MouseButtonEventHandler(ButtonSortDown_MouseLeftButtonUp);
            if (ButtonSortUp != null)
                ButtonSortUp.MouseLeftButtonUp += new MouseButtonEventHandler(ButtonSortUp_MouseLeftButtonUp);
            base.OnApplyTemplate();
        }

        void ButtonSortUp_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (ButtonSortUpClicked != null)
                ButtonSortUpClicked(DataSeries, EventArgs.Empty);
        }

        void ButtonSortDown_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (ButtonSortDownClicked != null)
                ButtonSortDownClicked(DataSeries, EventArgs.Empty);
        }

        void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (Unchecked != null)
                Unchecked(DataSeries, new RoutedEventArgs());
        }

        void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (Checked != null)
                Checked(DataSeries, new RoutedEventArgs());
        }
        #endregion

        #region Properties
        internal DataSeries DataSeries
        {
            get { return _dataSeries; }
            set
            {
                _dataSeries = value;
                // This covers the case where the template was applied before the series was
                // assigned.
                if (CheckBox != null)
                    CheckBox.Content = _dataSeries.Key;
            }
        }

        #endregion
    }
}
