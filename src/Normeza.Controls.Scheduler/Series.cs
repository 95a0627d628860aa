using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Normeza.Controls.Scheduler
{
    /// <summary>
    /// Represents a collection of <see cref="IAppointment">appointments</see>.
    /// </summary>
    public class Series : IList<IAppointment>, INotifyPropertyChanged, INotifyCollectionChanged
    {
        /// <summary>
        /// Backing store for every list member below. None of those members raises
        /// CollectionChanged or PropertyChanged; only the Notify methods raise events.
        /// </summary>
        private List<IAppointment> _appointments;
        private object _key;
        private bool _isVisible;
        private Scheduler _owningScheduler;

        /// <summary>
        /// Replacing the list swaps the contents wholesale and raises no event.
        /// </summary>
        internal List<IAppointment> Appointments
        {
            get { return _appointments; }
            set { _appointments = value; }
        }

        /// <summary>
        /// Gets or sets the key to uniquely identify this series.
        /// </summary>
        public object Key
        {
            get { return _key; }
            set
            {
                _key = value;
                NotifyPropertyChanged("Key");
            }
        }

        /// <summary>
        /// Gets or sets the visibility of this series. Note that this property is not binded to the UI
        /// visibility property, and instead will cause appointments to be filtered out.
        /// </summary>
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                // The notification is raised even when the value is unchanged. When no scheduler
                // owns the series, the value is only stored.
                _isVisible = value;
                NotifyPropertyChanged("IsVisible");
                // The owner re-filters after bound listeners have already seen the new value.
                if(OwningScheduler != null)
                    OwningScheduler.UpdateSeries();
            }
        }

        /// <summary>
        /// Gets the scheduler this series belongs to. Only applicable after the series is added to a scheduler's
        /// <see cref="Scheduler.Series">series collection</see>.
        /// </summary>
        public Scheduler OwningScheduler
        {
            get { return _owningScheduler; }
            set { _owningScheduler = value; }
        }

        /// <summary>
        /// Creates a new instance of <see cref="Series"/>. Do not call.
        /// </summary>
        /// <param name="key">The key to uniquely identify this series.</param>
        internal Series(object key) : this(key, null)
        {
        }

        internal Series(object key, IEnumerable<IAppointment> appointments)
        {
            // The sequence is copied, so later changes to the caller's collection do not reach the
            // series. Null gives an empty series.
            _appointments = appointments == null
                ? new List<IAppointment>()
                : new List<IAppointment>(appointments);
            // _isVisible is left false, so a new series starts hidden until IsVisible is set.
            _key = key;
        }

        internal void NotifyPropertyChanged(string propertyName)
        {
            // Copied to a local so a handler removed between the null check and the call cannot
            // cause a null dereference.
            var propertyChanged = PropertyChanged;
            if (propertyChanged != null)
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Uses the form taking both a new and an old item, the Replace shape, and always reports
        /// index 0 whatever the item's position.
        /// </summary>
        internal void NotifyCollectionChanged(NotifyCollectionChangedAction action, object newItem, object oldItem)
        {
            var collectionChanged = CollectionChanged;
            if(collectionChanged != null)
                collectionChanged(this, new NotifyCollectionChangedEventArgs(action, newItem, oldItem, 0));
        }

        public override string ToString()
        {
            // A null Key gives an empty string rather than throwing.
            return Key == null ? string.Empty : Key.ToString();
        }

        #region Implementation

        public int IndexOf(IAppointment item)
        {
            return Appointments.IndexOf(item);
        }

        public void Insert(int index, IAppointment item)
        {
            Appointments.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            Appointments.RemoveAt(index);
        }

        public IAppointment this[int index]
        {
            get { return Appointments[index]; }
            set { Appointments[index] = value; }
        }

        public void Add(IAppointment item)
        {
            Appointments.Add(item);
        }

        public void Clear()
        {
            Appointments.Clear();
        }

        public bool Contains(IAppointment item)
        {
            return Appointments.Contains(item);
        }

        public void CopyTo(IAppointment[] array, int arrayIndex)
        {
            Appointments.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return Appointments.Count; }
        }

        public bool IsReadOnly
        {
            // Always editable.
            get { return false; }
        }

        public bool Remove(IAppointment item)
        {
            return Appointments.Remove(item);
        }

        public IEnumerator<IAppointment> GetEnumerator()
        {
            return Appointments.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Appointments.GetEnumerator();
        }

        #endregion

        #region Events

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

    }
}
