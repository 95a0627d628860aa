/*
 * Holds one scheduler entry as a bindable model. Each property except IsSelected stores its value
 * in a backing field and then raises PropertyChanged with its own name through
 * InvokePropertyChanged, so a bound view can refresh after any change. Setters never compare
 * against the old value, so assigning the same value still raises the event.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace Normeza.Controls.Scheduler.Testing
{
    public class Appointment : IAppointment, INotifyPropertyChanged
    {
        private object _groupingMember;
        private string _header;
        private string _description;
        private Brush _background;
        /// <summary>
        /// Begin and End are stored independently, and neither setter checks or adjusts the other,
        /// so an End earlier than Begin is kept as given.
        /// </summary>
        private DateTime _begin;
        private DateTime _end;
        private bool _isReadOnly;

        /// <summary>
        /// This is an auto-property with no notification, so changing it raises no PropertyChanged
        /// and bindings on it do not update by themselves.
        /// </summary>
        public bool IsSelected { get; set; }

        public object GroupingMember
        {
            get 
            {
                return _groupingMember;
            }
            set
            {
                _groupingMember = value;
                this.InvokePropertyChanged("GroupingMember");
            }
        }

        public string Header
        {
            get
            {
                return _header;
            }
            set
            {
                _header = value;
                this.InvokePropertyChanged("Header");
            }
        }
        
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
                this.InvokePropertyChanged("Description");
            }
        }
        
        public Brush Background
        {
            get
            {
                return _background;
            }
            set
            {
                _background = value;
                this.InvokePropertyChanged("Background");
            }
        }

        public DateTime Begin
        {
            get
            {
                return _begin;
            }
            set
            {
                _begin = value;
                this.InvokePropertyChanged("Begin");
            }
        }
         
        public DateTime End
        {
            get
            {
                return _end;
            }
            set
            {
                _end = value;
                this.InvokePropertyChanged("End");
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return _isReadOnly;
            }
            set
            {
                _isReadOnly = value;
                this.InvokePropertyChanged("IsReadOnly");
            }
        }

        /// <summary>
        /// This is public, so code outside the setters can raise the event for any name. With no
        /// subscriber attached it does nothing.
        /// </summary>
        public void InvokePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
