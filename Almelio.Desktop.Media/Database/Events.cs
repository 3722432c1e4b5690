using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Almelio.Desktop.Media.Database {
	public interface IEvents {
		IList<Event> EventDb { get; }
		void AddEventObject(Event e);
		void SetEventsAsOld();
	}

	/// <summary>
	/// The events found so far. The scan adds while the timer and the screens read, so every change
	/// takes a lock and enumeration walks a copy.
	/// </summary>
	public class Events : IEvents {
		private readonly EventList _db = new EventList();

		public IList<Event> EventDb {
			get { return _db; }
		}

		public void AddEventObject(Event e) {
			_db.Add(e);
		}

		public void SetEventsAsOld() {
			lock (_db.Sync) {
				for (int i = 0; i < _db.Count; i++) {
					var e = _db[i];
					e.IsNew = false;
					_db[i] = e;
				}
			}
		}

		private class EventList : Collection<Event>, IEnumerable<Event> {
			public readonly object Sync = new object();

			protected override void InsertItem(int index, Event item) {
				lock (Sync) base.InsertItem(index, item);
			}
			protected override void SetItem(int index, Event item) {
				lock (Sync) base.SetItem(index, item);
			}
			protected override void RemoveItem(int index) {
				lock (Sync) base.RemoveItem(index);
			}
			protected override void ClearItems() {
				lock (Sync) base.ClearItems();
			}
			IEnumerator<Event> IEnumerable<Event>.GetEnumerator() {
				lock (Sync) return new List<Event>(Items).GetEnumerator();
			}
		}
	}
}
