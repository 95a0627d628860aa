using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections;
using System.ComponentModel;
using System.Windows.Documents;
using System.Windows.Input;

namespace Normeza.Controls
{
    #region DataSeries
    /// <summary>
    /// Represents a custom list, where all the appointments are of the type IAppointment
    /// </summary>
    public class DataSeries : IList<IAppointment>, INotifyPropertyChanged
    {
        /// <summary>
        /// Setting Order or IsVisible refreshes the scheduler's presenters even when the value is
        /// unchanged, but only once Scheduler is assigned.
        /// </summary>
        private int _order;

        /// <summary>
        /// Order of the dataSeries in order to know wheter to display it before or after the other series
        /// </summary>
        public int Order
        {
            get { return _order; }
            set
            {
                _order = value;
                if (Scheduler != null)
                    Scheduler.UpdateVisibleDataSeriesPresenters();
            }
        }

        private bool _isVisible;

        /// <summary>
        /// Wheter the dataSeries is visible
        /// </summary>
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                // Only IsVisible raises PropertyChanged. Order, Key and the list contents never
                // do.
                _isVisible = value;
                // we notify about property change
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsVisible"));

                if (Scheduler != null)
                    Scheduler.UpdateVisibleDataSeriesPresenters();
            }
        }

        /// <summary>
        /// Scheduler, in which this datasSeries is hosted
        /// </summary>
        private Scheduler _scheduler;
        /// <summary>
        /// Scheduler, in which this datasSeries is hosted
        /// </summary>
        public Scheduler Scheduler
        {
            // The constructors never set this, so Order and IsVisible changes reach a scheduler
            // only after it is assigned.
            get { return _scheduler; }
            set { _scheduler = value; }
        }
        /// <summary>
        /// DataSeriesPresenter
        /// </summary>
        private DataSeriesPresenter _dataSeriesPresenter;
        /// <summary>
        /// DataSeriesPresenter
        /// </summary>
        public DataSeriesPresenter DataSeriesPresenter
        {
            // Once this is set, Add, Insert, RemoveAt, Remove, Clear and the indexer setter each redraw
            // it at once. Adding many items therefore redraws once per item.
            get { return _dataSeriesPresenter; }
            set { _dataSeriesPresenter = value; }
        }

        /// <summary>
        /// Internal list of the appointments 
        /// </summary>
        private List<IAppointment> _internalList;
        internal List<IAppointment> InternalList
        {
            get { return _internalList; }
            set { _internalList = value; }
        }

        /// <summary>
        /// Any object which is used by the user as an ID
        /// </summary>
        private object _key;
        /// <summary>
        /// Key may be any object and may be null. It is shown through ToString, where null becomes
        /// empty text.
        /// </summary>
        public object Key
        {
            get { return _key; }
            set { _key = value; }
        }

        #region Constructors
        /// <summary>
        /// Constructor for the DataSeries
        /// </summary>
        /// <param name="key">Key of the dataSeries</param>
        public DataSeries(object key)
            : this(key, null)
        {

        }

        /// <summary>
        /// A null Key gives an empty string, matching the empty header shown for it.
        /// </summary>
        public override string ToString()
        {
            if (Key != null)
                return Key.ToString();
            else
                return string.Empty;
        }

        /// <summary>
        /// Constructor for the DataSeries
        /// </summary>
        /// <param name="key">Key of the dataSeries</param>
        /// <param name="items">List of appointments that will be added to the dataSeries</param>
        public DataSeries(object key, IEnumerable<IAppointment> items)
        {
            // The items are copied, so later changes to the passed sequence do not reach this
            // series. Null gives an empty series.
            if (items == null)
                InternalList = new List<IAppointment>();
            else
                InternalList = new List<IAppointment>(items);
            this.Key = key;
        }
        #endregion

        /// <summary>
        /// Gets the index of <paramref name="item"/>.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        public int IndexOf(IAppointment item)
        {
            // Matches by the default equality of the appointment objects.
            return InternalList.IndexOf(item);
        }

        /// <summary>
        /// Inserts an item at the given index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="item">The item.</param>
        public void Insert(int index, IAppointment item)
        {
            // Index rules come from List<T>: an index outside 0..Count throws
            // ArgumentOutOfRangeException before any redraw.
            InternalList.Insert(index, item);
            if (DataSeriesPresenter != null)
                DataSeriesPresenter.UpdateDataSeriesPresenter();
        }

        /// <summary>
        /// Removes the item at the given index.
        /// </summary>
        /// <param name="index">The index.</param>
        public void RemoveAt(int index)
        {
            // An index outside 0..Count-1 throws before any redraw.
            InternalList.RemoveAt(index);
            if (DataSeriesPresenter != null)
                DataSeriesPresenter.UpdateDataSeriesPresenter();
        }

        /// <summary>
        /// Gets or sets the item at the given index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        public IAppointment this[int index]
        {
            get
            {
                return InternalList[index];
            }
            set
            {
                InternalList[index] = value;
                if (DataSeriesPresenter != null)
                    DataSeriesPresenter.UpdateDataSeriesPresenter();
            }
        }

        /// <summary>
        /// Adds an item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Add(IAppointment item)
        {
            InternalList.Add(item);
            if (DataSeriesPresenter != null)
                DataSeriesPresenter.UpdateDataSeriesPresenter();
        }

        /// <summary>
        /// Clears the collection.
        /// </summary>
        public void Clear()
        {
            InternalList.Clear();
            if (DataSeriesPresenter != null)
                DataSeriesPresenter.UpdateDataSeriesPresenter();
        }

        /// <summary>
        /// Determines whether the collection contains a given item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        public bool Contains(IAppointment item)
        {
            return InternalList.Contains(item);
        }

        /// <summary>
        /// Copies items to an array, starting at the given index.
        /// </summary>
        /// <param name="array">The array.</param>
        /// <param name="arrayIndex">Index of the array.</param>
        public void CopyTo(IAppointment[] array, int arrayIndex)
        {
            InternalList.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Gets the number of items in the collection.
        /// </summary>
        /// <value></value>
        public int Count
        {
            get
            {
                return InternalList.Count;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the collection is read-only.
        /// </summary>
        /// <value></value>
        public bool IsReadOnly
        {
            // Always reports writable, and no shown member rejects a change.
            get { return false; }
        }

        /// <summary>
        /// Removes the given item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        public bool Remove(IAppointment item)
        {
            // The presenter is redrawn whether or not the item was found.
            bool result=InternalList.Remove(item);
            if (DataSeriesPresenter != null)
                DataSeriesPresenter.UpdateDataSeriesPresenter();
            return result;
        }

        /// <summary>
        /// Returns an <see cref="IEnumerator{T}"/> that can be used to enumerator the collection.
        /// </summary>
        /// <returns></returns>
        public IEnumerator<IAppointment> GetEnumerator()
        {
            // Adding or removing items while enumerating makes the List<T> enumerator throw
            // InvalidOperationException.
            return InternalList.GetEnumerator();
        }

        /// <summary>
        /// Returns an <see cref="IEnumerator"/> that can be used to enumerate the collection.
        /// </summary>
        /// <returns></returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return InternalList.GetEnumerator();
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
    #endregion

    #region EventArgs
    /// <summary>
    /// EventArgs for the SelectedItemChanged event
    /// </summary>
    public class SelectedItemChangedEventArgs : EventArgs
    {
        private IAppointment _newValue;
        public IAppointment NewValue
        {
            get { return _newValue; }
            set { _newValue = value; }
        }
        private IAppointment _oldValue;
        public IAppointment OldValue
        {
            get { return _oldValue; }
            set { _oldValue = value; }
        }
        /// <summary>
        /// The new value comes first and the old value second.
        /// </summary>
        public SelectedItemChangedEventArgs(IAppointment newValue, IAppointment oldValue)
            : base()
        {
            this.NewValue = newValue;
            this.OldValue = oldValue;
        }
    }
    #endregion
}
