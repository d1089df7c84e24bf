/*
 * Bulk add, remove and replace write to the protected Items list, which raises nothing per item,
 * and then signal Count, Item[] and one CollectionChanged event themselves.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace KnowYourCustomer.Helpers
{
	public class ObservableRangeCollection<T> : ObservableCollection<T>
	{
        public ObservableRangeCollection()
		{

		}

		public ObservableRangeCollection(IEnumerable<T> collection)
			: base(collection)
		{

		}

		/// <summary>
		/// Reset mode reports a Reset with no items. Add mode reuses a List&lt;T&gt; input or
		/// copies other input once, so the event carries the items and their start index: 2 items
		/// added to a collection of 3 report an Add at index 3.
		/// </summary>
		public void AddRange(IEnumerable<T> collection,
			NotifyCollectionChangedAction notificationMode = NotifyCollectionChangedAction.Add)
		{
			if (collection == null)
				throw new ArgumentNullException("collection");

			CheckReentrancy();

			if (notificationMode == NotifyCollectionChangedAction.Reset)
			{
				foreach (var i in collection)
					Items.Add(i);

                OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));

				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
				return;
			}

			var startIndex = Count;
            var list = collection is List<T> ? (List<T>)collection : new List<T>(collection);
            foreach (var i in list)
            {
                Items.Add(i);
            }

            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));

			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, list, startIndex));
		}

		/// <summary>
		/// Each item removes its first match, absent ones are skipped, and the whole change is
		/// reported as one Reset.
		/// </summary>
		public void RemoveRange(IEnumerable<T> collection)
		{
			if (collection == null)
				throw new ArgumentNullException("collection");

			foreach (var i in collection)
				Items.Remove(i);

			OnPropertyChanged(new PropertyChangedEventArgs("Count"));
			OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));

			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		public void Replace(T item)
		{
			ReplaceRange(new T[] { item });
		}

		/// <summary>
		/// Clearing Items directly and then adding in Reset mode makes the whole replacement a
		/// single Reset event.
		/// </summary>
		public void ReplaceRange(IEnumerable<T> collection)
		{
			if (collection == null)
				throw new ArgumentNullException("collection");

			Items.Clear();
			AddRange(collection, NotifyCollectionChangedAction.Reset);
		}
	}
}
