/*
 * Event data for a paste event that carries no values of its own and only marks the action.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Normeza.Controls
{
    public class PasteEventArgs : EventArgs
    {
        public PasteEventArgs()
            : base()
        {
        }
    }
}
