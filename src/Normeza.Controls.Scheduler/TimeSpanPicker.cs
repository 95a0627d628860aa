/*
 * Lets a user pick a time span by typing into a text box, spinning buttons or turning the mouse
 * wheel. Each change of Value is clamped into Minimum..Maximum, and steps of Interval wrap around
 * past either end. The template's text box binds two ways to Value through a converter that shows
 * and reads hours and minutes, where 24:00 stands for one whole day.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Normeza.Controls.Scheduler
{
	public class TimeSpanPicker : Control
    {
        const string TemplateChild_ButtonSpinner = "ButtonSpinner";
        const string TemplateChild_TextBox = "TextBox";

		private ButtonSpinner _buttonSpinner;
		private TextBox _textBox;

		#region .UIElements.

		internal ButtonSpinner ELEMENT_ButtonSpinner
		{
			set
			{
				_buttonSpinner = value;
			}

			get
			{
				return _buttonSpinner;
			}
		}

		internal TextBox ELEMENT_TextBox
		{
			set
			{
				_textBox = value;
			}

			get
			{
				return _textBox;
			}
		}

		#endregion

        public TimeSpanPicker()
        {
            DefaultStyleKey = typeof(TimeSpanPicker);

			// The defaults allow 00:00 through 24:00 in one-minute steps; 24:00 is
			// TimeSpan.FromDays(1), which the converter shows as "24:00".
			Value = TimeSpan.Zero;
			Interval = TimeSpan.FromMinutes(1);
			Minimum = TimeSpan.Zero;
			Maximum = TimeSpan.FromHours(24);
        }

		public override void OnApplyTemplate()
		{
			// Template parts are optional: "as" leaves a field null when a part is missing or of
			// another type, and only the parts that are found get wired up.
			ELEMENT_TextBox = this.GetTemplateChild(TemplateChild_TextBox) as System.Windows.Controls.TextBox;
			ELEMENT_ButtonSpinner = this.GetTemplateChild(TemplateChild_ButtonSpinner) as System.Windows.Controls.ButtonSpinner;


			#region .Initialize buttonSpinner.

			if (ELEMENT_ButtonSpinner != null)
			{
				ELEMENT_ButtonSpinner.Spin += ELEMENT_ButtonSpinner_Spin;
			}

			#endregion

			#region .Initialize textBox

			if( ELEMENT_TextBox != null)
			{
                // The text box's DataContext is set to the picker so that the path "Value"
                // resolves to this control. Text written back goes through ConvertBack and then
                // through the clamp in OnValuePropertyChanged.
                ELEMENT_TextBox.DataContext = this;
                ELEMENT_TextBox.SetBinding(TextBox.TextProperty, new Binding("Value")
                    {
                        Mode = BindingMode.TwoWay,
                        Converter = new TimeSpanConverter()
                    });
			}

			#endregion

			base.OnApplyTemplate();
		}

		public static readonly DependencyProperty IntervalProperty =
			DependencyProperty.Register("Interval", typeof(TimeSpan), typeof(TimeSpanPicker), null);

		public TimeSpan Interval
		{
			set
			{
				SetValue(IntervalProperty, value);
			}
			get
			{
				return (TimeSpan) GetValue(IntervalProperty);
			}
		}

		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register("Value", typeof(TimeSpan), typeof(TimeSpanPicker), new PropertyMetadata(OnValuePropertyChanged));

		public TimeSpan Value
		{
			set
			{
				SetValue(ValueProperty, value);
			}
			get
			{
				return (TimeSpan)GetValue(ValueProperty);
			}
		}

		/// <summary>
		/// Clamps by setting Value again, which runs this callback once more with an in-range
		/// value; e.g. 30 hours set in code becomes 24:00. Changing Minimum or Maximum does not
		/// re-clamp the current Value.
		/// </summary>
		private static void OnValuePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			TimeSpanPicker t = (TimeSpanPicker)o;
			if (t.Value > t.Maximum) t.Value = t.Maximum;
			else if (t.Value < t.Minimum) t.Value =  t.Minimum;
		}

		bool _isZeroTwentyFourHours;
		public bool IsZeroTwentyFourHours
		{
			set { _isZeroTwentyFourHours = value; }
			get { return _isZeroTwentyFourHours; }
		}

		void ELEMENT_ButtonSpinner_Spin(object sender, SpinEventArgs e)
		{
			if( e.Direction == SpinDirection.Increase)
				IncreaseValue();
			else
				DecreaseValue();
		}

		public static readonly DependencyProperty MaximumProperty =
			DependencyProperty.Register("Maximum", typeof(TimeSpan), typeof(TimeSpanPicker), null);

		public TimeSpan Maximum
		{
			set { SetValue(MaximumProperty, value); }
			get { return (TimeSpan)GetValue(MaximumProperty); }
		}

		public static readonly DependencyProperty MinimumProperty =
			DependencyProperty.Register("Minimum", typeof(TimeSpan), typeof(TimeSpanPicker), null);

		public TimeSpan Minimum
		{
			set { SetValue(MinimumProperty, value); }
			get { return (TimeSpan)GetValue(MinimumProperty); }
		}

		/// <summary>
		/// Wraps to Minimum only when the step would pass Maximum; e.g. 23:59 plus one minute gives
		/// 24:00, and 24:00 plus one minute gives 00:00.
		/// </summary>
		internal void IncreaseValue()
		{
		    Value = 
                (Value.Add(Interval) > Maximum) ? Minimum : Value.Add(Interval);
		}

		/// <summary>
		/// This is the mirror of IncreaseValue: 00:00 minus one minute wraps to Maximum, 24:00.
		/// </summary>
		internal void DecreaseValue()
		{
		    Value = (Value.Add(Interval.Negate()) < Minimum) ? Maximum : Value.Add(Interval.Negate());
		}

		protected override void OnMouseWheel(System.Windows.Input.MouseWheelEventArgs e)
		{
			// Any positive delta is one step up, and zero or a negative delta is one step down,
			// whatever its size.
			if (e.Delta > 0) IncreaseValue();
			else			 DecreaseValue();
			base.OnMouseWheel(e);
		}

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(TimeSpanPicker), null);

        public string Header
        {
            get { return (string) GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }


        internal class TimeSpanConverter : IValueConverter
        {

            #region .IValueConverter Members.
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                TimeSpan? time = value as TimeSpan?;
                // Null or a value that is not a TimeSpan shows as "00:00".
                if (time != null)
                {
                    // Any value with Days equal to 1 shows as "24:00". Other values show only
                    // their Hours and Minutes, so seconds and whole days are dropped; e.g.
                    // 07:05:30 shows as "07:05".
                    if( time.Value.Days == 1) return "24:00";
                    else return time.Value.Hours.ToString("00") + ":" + time.Value.Minutes.ToString("00");
                }
                else return "00:00";
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (value == null) return TimeSpan.Zero;
                var timeParser = new CatchallTimeParser();
                // Only these exact trimmed spellings give one whole day. For example, " 24:00 "
                // yields FromDays(1), while "24:00:00" is handed to the parser.
                if (value.ToString().Trim().Equals("24") 
                    || value.ToString().Trim().Equals("24:00")
                    || value.ToString().Trim().Equals("24:0")
                    || value.ToString().Trim().Equals("24:")
                    || value.ToString().Trim().Equals("2400"))
                    return TimeSpan.FromDays(1);
                else
                {
                    DateTime? result;
                    // The parser reads the text as a DateTime in the current culture, and only its
                    // time of day is kept. Text it rejects becomes 00:00 instead of an error.
                    if (timeParser.TryParse(value.ToString(), System.Globalization.CultureInfo.CurrentCulture, out result))
                        return result.Value.TimeOfDay;
                    else return TimeSpan.Zero;
                }
            }
            #endregion
        }
	}
}
