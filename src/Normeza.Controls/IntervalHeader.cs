/*
 * A time-row header that shows the hour and minute of its Date in two template text blocks.
 * Setting Date and applying the template both refresh the text, and each refresh skips any block
 * that is not yet found. So the text is correct whichever of the two happens first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
namespace Normeza.Controls
{
    public class IntervalHeader : Control
    {
        private const string TemplateChild_TextBlockMinutes = "TextBlockMinutes";
        private const string TemplateChild_TextBlockHours = "TextBlockHours";

        #region Variables
        TextBlock ELEMENT_TextBlockHours, ELEMENT_TextBlockMinutes;
        private DateTime _date;
        #endregion

        #region Constructor
        public IntervalHeader()
        {
            this.DefaultStyleKey = typeof(IntervalHeader);
        }
        #endregion

        #region Methods
        internal void UpdateTextBlocks()
        {
            if (ELEMENT_TextBlockMinutes != null)
                ELEMENT_TextBlockMinutes.Text = Date.Minute.ToString("00");
            if (ELEMENT_TextBlockHours != null)
                ELEMENT_TextBlockHours.Text = (Date.Hour < 10) ? " " + Date.Hour.ToString() : Date.Hour.ToString();
        }
        #endregion

        #region Overridden Methods
        public override void OnApplyTemplate()
        {
            ELEMENT_TextBlockHours = (TextBlock)GetTemplateChild(TemplateChild_TextBlockHours);
            ELEMENT_TextBlockMinutes = (TextBlock)GetTemplateChild(TemplateChild_TextBlockMinutes);
            #region Update texts
            // This applies a Date that was set before the template blocks existed.
            UpdateTextBlocks();
            #endregion
            base.OnApplyTemplate();
        }
        #endregion

        #region Properties
        public DateTime Date
        {
            get { return _date; }
            set
            {
                _date = value;
                UpdateTextBlocks();
            }
        }
        #endregion
    }
}
