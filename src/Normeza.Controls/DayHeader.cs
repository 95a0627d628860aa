/*
 * A day column header that writes the weekday name and the date of its Date into two template text
 * blocks. The text can be refreshed from two places: setting Date, or applying the template.
 * Either order leaves the blocks current, because each refresh skips any block that is not yet
 * found.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
namespace Normeza.Controls
{
    public class DayHeader : Control
    {
        private const string TemplateChild_TextBlockDay = "TextBlockDay";
        private const string TemplateChild_TextBlockDate = "TextBlockDate";

        #region Variables
        TextBlock ELEMENT_TextBlockDate, ELEMENT_TextBlockDay;
        private DateTime _date;
        #endregion

        #region Constructor
        public DayHeader()
        {
            this.DefaultStyleKey = typeof(DayHeader);
        }
        #endregion

        #region Methods
        internal void UpdateTextBlocks()
        {
            if (ELEMENT_TextBlockDay != null)
                ELEMENT_TextBlockDay.Text = Date.ToString("dddd");

            if (ELEMENT_TextBlockDate != null)
                ELEMENT_TextBlockDate.Text = Date.ToString("d.MM.yyyy");
        }
        #endregion

        #region Overridden Methods
        public override void OnApplyTemplate()
        {
            ELEMENT_TextBlockDate = (TextBlock)GetTemplateChild(TemplateChild_TextBlockDate);
            ELEMENT_TextBlockDay = (TextBlock)GetTemplateChild(TemplateChild_TextBlockDay);
            #region Update texts
            // This fills in any Date that was set before the template existed, since those earlier
            // updates found no text blocks.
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
