/*
 * Holds the visual state group and state names that code passes to VisualStateManager and that
 * control templates must declare.
 */
namespace Normeza.Controls
{
    //***********************************************************************
    /// <summary>
    /// Class VisualStates
    /// </summary>
    //***********************************************************************
    internal class VisualStates
    {
        internal const string VisualStateGroup_ViewModes = "ViewModes";
        internal const string VisualState_Calendar = "Calendar";
        internal const string VisualState_TimeLine = "TimeLine";

        /// <summary>
        /// AppointmentPresenter uses these names in GoToState and in its TemplateVisualState
        /// attributes, so the template's states must match them exactly.
        /// </summary>
        internal const string VisualStateGroup_SelectionStates = "SelectionStates";
        internal const string VisualState_Normal = "Normal";
        internal const string VisualState_Selected = "Selected";
    }
}
