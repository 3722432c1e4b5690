using System;
using System.Collections.Generic;
using System.IO;

namespace Almelio.Desktop.Media.Database {
	public interface IStore {
		int AssetsAmount { get; }
		IEnumerable<IMediaObjectBase> Content { get; }
	}

	/// <summary>
	/// The media found in one folder (its own files, not its subfolders').
	/// </summary>
	public class Store : IStore {
		/// <summary>
		/// The application's folder under the user's application data.
		/// </summary>
		public static readonly string ALMELIO_APPDATA = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Almelio");

		private readonly List<IMediaObjectBase> _content = new List<IMediaObjectBase>();

		public int AssetsAmount {
			get { return _content.Count; }
		}

		public IEnumerable<IMediaObjectBase> Content {
			get { return _content; }
		}

		public void Add(IMediaObjectBase item) {
			_content.Add(item);
		}
	}
}
