using System;
using System.Collections.Generic;
using System.IO;
using Almelio.Desktop.Media.Database;
using Newtonsoft.Json;

namespace Almelio.Desktop.BackgroundApp.Helpers
{
    /// <summary>
    /// The files of the events the user hid, kept in %AppData%\Almelio\hidden.json. The folder
    /// scan leaves them out (EventProcessor), so a hidden event does not come back.
    /// </summary>
    internal class HideEventHelper
    {
        private static readonly string HIDDEN_FILES_PATH = Path.Combine(Store.ALMELIO_APPDATA, "hidden.json");
        private static readonly object _sync = new object();
        private readonly HashSet<string> _hiddenFiles;

        /// <summary>
        /// Reads the list as it is now; files hidden later are seen by a new instance.
        /// </summary>
        public HideEventHelper()
        {
            _hiddenFiles = Load();
        }

        public void MarkAsHiddenFiles(List<string> files)
        {
            lock (_sync)
            {
                var hidden = Load();
                hidden.UnionWith(files);
                _hiddenFiles.UnionWith(files);
                Directory.CreateDirectory(Store.ALMELIO_APPDATA);
                File.WriteAllText(HIDDEN_FILES_PATH, JsonConvert.SerializeObject(hidden));
            }
        }

        public bool IsHidden(string path)
        {
            return _hiddenFiles.Contains(path);
        }

        private static HashSet<string> Load()
        {
            lock (_sync)
            {
                var hidden = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                if (File.Exists(HIDDEN_FILES_PATH))
                    hidden.UnionWith(JsonConvert.DeserializeObject<List<string>>(File.ReadAllText(HIDDEN_FILES_PATH)));
                return hidden;
            }
        }
    }
}
