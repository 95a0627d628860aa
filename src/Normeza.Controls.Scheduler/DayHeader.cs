/*
 * Shows one day's labels in two template text blocks, formatted by the owning scheduler's view
 * mode. Text is refreshed both when the template is applied and whenever Date is set, so Date may
 * be set before or after templating; assigning OwningScheduler alone refreshes nothing. In
 * Calendar mode the day block gets the day of month and the date block the weekday name; in any
 * other mode the day block gets the weekday name and the date block the short date. The visual
 * state is chosen only in OnApplyTemplate.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Normeza.Controls.Scheduler
{
    /// <summary>
    /// Displays the name and date of a single day.
    /// </summary>
    [TemplateVisualState(GroupName = "ViewModes", Name = "Calendar")]
    [TemplateVisualState(GroupName = "ViewModes", Name = "Timeline")]
    public class DayHeader : Control
    {
        private const string TemplateChild_TextBlockDay = "TextBlockDay";
        private const string TemplateChild_TextBlockDate = "TextBlockDate";

        private TextBlock ELEMENT_TextBlockDate;
        private TextBlock ELEMENT_TextBlockDay;
        private DateTime _date;
        private Scheduler _owningScheduler;

        /// <summary>
        /// Gets or sets the scheduler this header belongs to.
        /// </summary>
        public Scheduler OwningScheduler
        {
            get { return _owningScheduler; }
            set { _owningScheduler = value; }
        }

        public DayHeader()
        {
            DefaultStyleKey = typeof(DayHeader);
        }

        /// <summary>
        /// Returns early without an owner, and skips any text block the template lacks, so calling
        /// it before the template is applied is harmless.
        /// </summary>
        internal void UpdateTextBlocks()
        {
            if (OwningScheduler == null)
                return;

            if (ELEMENT_TextBlockDay != null)
            {
                // Example: a date on the 5th gives "05" here in Calendar mode and the full weekday
                // name otherwise.
                if (OwningScheduler.InternalViewMode == InternalViewMode.Calendar)
                    ELEMENT_TextBlockDay.Text = Date.ToString("dd");
                else
                    ELEMENT_TextBlockDay.Text = Date.ToString("dddd");
            }

            if (ELEMENT_TextBlockDate != null)
            {
                if (OwningScheduler.InternalViewMode == InternalViewMode.Calendar)
                    ELEMENT_TextBlockDate.Text = Date.ToString("dddd");
                else
                    ELEMENT_TextBlockDate.Text = Date.ToString("d");
            }
        }

        public override void OnApplyTemplate()
        {
            // A missing part yields null and is skipped later, but a same-named part of another
            // type makes this cast throw.
            ELEMENT_TextBlockDate = (TextBlock)GetTemplateChild(TemplateChild_TextBlockDate);
            ELEMENT_TextBlockDay = (TextBlock)GetTemplateChild(TemplateChild_TextBlockDay);

            // Fills in a Date that was set before the template existed.
            UpdateTextBlocks();

            // Without an owner no state is set, so the template's default state stays.
            if (OwningScheduler != null)
            {
                if (OwningScheduler.InternalViewMode == InternalViewMode.Calendar)
                    VisualStateManager.GoToState(this, "Calendar", false);
                else
                    VisualStateManager.GoToState(this, "Timeline", false);
            }

            base.OnApplyTemplate();
        }

        /// <summary>
        /// Gets or sets the day shown by this header.
        /// </summary>
        public DateTime Date
        {
            get { return _date; }
            set
            {
                _date = value;
                UpdateTextBlocks();
            }
        }
    }
}
