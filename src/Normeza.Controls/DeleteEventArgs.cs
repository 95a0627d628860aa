/*
 * Event data for a delete event that carries no values of its own.
 */
using System;
namespace Normeza.Controls
{
    public class DeleteEventArgs : EventArgs
    {
        public DeleteEventArgs()
            : base()
        {
        }
    }
}
