/*
 * A time-span input made of a text box and a spinner. The text box is two-way bound to Value
 * through a converter that formats and parses "HH:mm" text, including the special value 24:00. The
 * spinner, the mouse wheel and typed text all change Value. Every change then passes through the
 * value-changed callback, which clamps Value between Minimum and Maximum. Stepping past either end
 * wraps around to the other end.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Data;
using System.Globalization;
namespace Normeza.Controls
{
    public class TimeSpanPicker : Control
    {
        #region Inner classes
        internal class TimeSpanConverter : IValueConverter
        {
            #region IValueConverter Members

            /// <summary>
            /// Only hours and minutes are shown, so seconds are dropped. For example, 1 h 5 min
            /// becomes "01:05". A span of exactly one day, the default Maximum, would show as
            /// "00:00" from Hours, so it is mapped to "24:00". A null or non-TimeSpan value shows
            /// "00:00".
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                TimeSpan? ts = value as TimeSpan?;
                if (ts != null)
                {
                    if (ts.Value.Days == 1)
                        return "24:00";
                    return ts.Value.Hours.ToString("00") + ":" + ts.Value.Minutes.ToString("00");
                }
                else
                    return "00:00";
            }

            /// <summary>
            /// Text that is null or cannot be parsed becomes zero. The listed forms of 24 after
            /// trimming become one whole day, because a time of day cannot represent 24:00. Any
            /// other text is parsed with the current culture, and only its time-of-day part is
            /// kept.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (value == null)
                    return TimeSpan.Zero;

                CatchallTimeParser timeParser = new CatchallTimeParser();
                if (value.ToString().Trim().Equals("24") || value.ToString().Trim().Equals("24:00")
                    || value.ToString().Trim().Equals("24:0") || value.ToString().Trim().Equals("24:") || value.ToString().Trim().Equals("2400"))
                    return TimeSpan.FromDays(1);

                DateTime? dt;
                if (timeParser.TryParse(value.ToString(), CultureInfo.CurrentCulture, out dt))
                    return dt.Value.TimeOfDay;

                return TimeSpan.Zero;
            }

            #endregion
        }
        #endregion

        #region Template parts
        private const string TemplateChild_ButtonSpinner = "ButtonSpinner";
        private const string TemplateChild_TextBox = "TextBox";
        #endregion

        #region Variables
        TextBox ELEMENT_TextBox;
        ButtonSpinner ELEMENT_ButtonSpinner;

        private bool _isZeroTwentyFourHours = false;
        #endregion

        #region Constructor
        public TimeSpanPicker()
        {
            // Minimum and Maximum are zero until they are assigned. Value is set first, to zero,
            // which the clamp leaves unchanged. This order matters because setting a positive
            // Value before Maximum would clamp it to zero.
            this.DefaultStyleKey = typeof(TimeSpanPicker);

            Value = TimeSpan.Zero;
            Interval = TimeSpan.FromMinutes(1);
            Minimum = TimeSpan.Zero;
            Maximum = TimeSpan.FromHours(24);
        }
        #endregion

        #region Overridden methods
        public override void OnApplyTemplate()
        {
            ELEMENT_TextBox = GetTemplateChild(TemplateChild_TextBox) as TextBox;
            ELEMENT_ButtonSpinner = GetTemplateChild(TemplateChild_ButtonSpinner) as ButtonSpinner;
            if (ELEMENT_ButtonSpinner != null)
            {
                ELEMENT_ButtonSpinner.Spin += new EventHandler<SpinEventArgs>(ELEMENT_ButtonSpinner_Spin);
            }
            // Setting the DataContext to this control makes the "Value" binding resolve against
            // the picker. Typed text then flows back through ConvertBack and into the clamp.
            if (ELEMENT_TextBox != null)
            {
                ELEMENT_TextBox.DataContext = this;
                ELEMENT_TextBox.SetBinding(TextBox.TextProperty, new Binding("Value") { Mode = BindingMode.TwoWay, Converter = new TimeSpanConverter() });
            }

            base.OnApplyTemplate();
        }

        void ELEMENT_ButtonSpinner_Spin(object sender, SpinEventArgs e)
        {
            if (e.Direction == SpinDirection.Increase)
                IncreaseValue();
            else
                DecreaseValue();
        }
        #endregion

        #region Dependency properties
        public static readonly DependencyProperty IntervalProperty = DependencyProperty.Register("Interval", typeof(TimeSpan), typeof(TimeSpanPicker), null);
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(TimeSpan), typeof(TimeSpanPicker), new PropertyMetadata(OnValuePropertyChanged));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(TimeSpan), typeof(TimeSpanPicker), null);
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(TimeSpan), typeof(TimeSpanPicker), null);
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(TimeSpanPicker), null);
        #endregion

        #region Properties
        public TimeSpan Interval
        {
            get { return (TimeSpan)GetValue(IntervalProperty); }
            set { SetValue(IntervalProperty, value); }
        }

        public TimeSpan Value
        {
            get { return (TimeSpan)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Setting Value inside the callback runs the callback again, which then finds the value in
        /// range. For example, with Maximum 24 h, a value of 25 h becomes 24 h. Changing Minimum or
        /// Maximum later does not re-clamp the current Value.
        /// </summary>
        private static void OnValuePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TimeSpanPicker tsp = (TimeSpanPicker)o;
            if (tsp.Value > tsp.Maximum)
                tsp.Value = tsp.Maximum;
            else if (tsp.Value < tsp.Minimum)
                tsp.Value = tsp.Minimum;
        }

        public bool IsZeroTwentyFourHours
        {
            get { return _isZeroTwentyFourHours; }
            set { _isZeroTwentyFourHours = value; }
        }




        public TimeSpan Maximum
        {
            get { return (TimeSpan)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public TimeSpan Minimum
        {
            get { return (TimeSpan)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        internal void IncreaseValue()
        {
            // This wraps instead of stopping at the limit. With Interval 1 min and Maximum 24 h,
            // stepping up from 24:00 gives 24:01, which is above the limit, so the value becomes
            // Minimum.
            Value = (Value.Add(Interval) > Maximum) ? Minimum : Value.Add(Interval);
        }

        internal void DecreaseValue()
        {
            // This is the mirror of IncreaseValue. With Minimum 0, stepping down from 00:00 wraps
            // to Maximum, which is 24:00 by default.
            Value = (Value.Add(Interval.Negate()) < Minimum) ? Maximum : Value.Add(Interval.Negate());
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // A delta of zero is treated as a downward step.
            if (e.Delta > 0)
                IncreaseValue();
            else
                DecreaseValue();
            base.OnMouseWheel(e);
        }

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
        #endregion
    }
}
