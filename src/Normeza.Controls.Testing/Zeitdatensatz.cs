/*
 * Appointment record used through IAppointment. Each data-carrying property except IsSelected
 * stores its new value and then calls InvokePropertyChanged with the property's name, so listeners
 * on a Zeitdatensatz learn which value changed. Setters store values as given and raise the event
 * even when the value is unchanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.ComponentModel;

namespace Normeza.Controls.Testing
{
    public class Zeitdatensatz : IAppointment, INotifyPropertyChanged
    {
        private object _groupingMember;
        private string _header;
        private string _description;
        private Brush _background;
        private DateTime _begin;
        private DateTime _end;
        private bool _isReadOnly;
        private bool _isSelected;

        /// <summary>
        /// Plain field access: setting IsSelected raises no PropertyChanged, so listeners are not
        /// told when it changes.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; }
        }

        /// <summary>
        /// Typed as object so any value can serve; MainPage passes strings such as "Zeile 3" and
        /// gives the same string to two items.
        /// </summary>
        public object GroupingMember {
            get { return _groupingMember; }
            set
            {
                _groupingMember = value;
                InvokePropertyChanged("GroupingMember");
            } 
        }

        public string Header
        {
            get { return _header; }
            set
            {
                _header = value;
                InvokePropertyChanged("Header");
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                InvokePropertyChanged("Description");
            }
        }

        public Brush Background
        {
            get { return _background; }
            set
            {
                _background = value;
                InvokePropertyChanged("Background");
            }
        }

        public DateTime Begin
        {
            get { return _begin; }
            set
            {
                _begin = value;
                InvokePropertyChanged("Begin");
            }
        }

        public DateTime End
        {
            get { return _end; }
            set
            {
                _end = value;
                InvokePropertyChanged("End");
            }
        }

        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                _isReadOnly = value;
                InvokePropertyChanged("IsReadOnly");
            }
        }

        /// <summary>
        /// Does nothing when PropertyChanged has no subscribers; because it is public, outside code
        /// can also raise the event for any name, including names that match no property.
        /// </summary>
        public void InvokePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #region INotifyPropertyChanged Member

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
