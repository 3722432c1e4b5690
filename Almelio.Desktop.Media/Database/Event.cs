using System;
using System.Collections.Generic;

namespace Almelio.Desktop.Media.Database {
	/// <summary>
	/// Footage taken close together in one folder. A value type: copies taken from the store keep their state.
	/// </summary>
	public struct Event {
		private IList<IMediaObjectBase> _bestFootage;

		public DateTime EventDate { get; set; }
		public string EventName { get; set; }
		public IList<IMediaObjectBase> Footage { get; set; }
		public IList<IMediaObjectBase> SelectedFootage { get; set; }
		/// <summary>
		/// Empty until a list is set.
		/// </summary>
		public IList<IMediaObjectBase> BestFootage {
			get { return _bestFootage ?? new List<IMediaObjectBase>(); }
			set { _bestFootage = value; }
		}
		public bool IsNew { get; set; }
	}
}
