/*
 * Event data for a copy event that carries no values of its own.
 */
using System;
namespace Normeza.Controls
{
    public class CopyEventArgs : EventArgs
    {
        public CopyEventArgs()
            : base()
        {
        }
    }
}
