/*
 * Extends ObservableCollection with two extras. Callers can make bound lists redraw an item in
 * place: a Replace event is raised whose old and new item are the same object. Callers can also
 * add several items in one call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;


namespace BelroFen.Controls
{
    /*
        Clase para poder refrescar la lista
    */
    public class CustomObservableCollection<T> : ObservableCollection<T>
    {  
        public CustomObservableCollection() : base() {

        }

        public CustomObservableCollection(IEnumerable<T> items) : this() {

            foreach (var item in items) {
                this.Add(item);
            }
        }

 

        /// <summary>
        /// The index comes from IndexOf, so for an item not in the collection the event carries
        /// index -1.
        /// </summary>
        public void ReportItemChange(T item) {
            var arg = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, item, this.IndexOf(item));
            this.OnCollectionChanged(arg);
        }

        /// <summary>
        /// Skips the IndexOf search, so the caller must pass the item's real position.
        /// </summary>
        public void ReportItemChange(T item, int index) {
            var arg = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, item, index);
            this.OnCollectionChanged(arg);
        }

        /// <summary>
        /// Calls Add for each item, so listeners get one Add notification per item rather than a
        /// single batch.
        /// </summary>
        public void AddRange (IEnumerable<T> items)  {
            foreach (var item in items) {
                this.Add(item);
            }
        }
    }
}
