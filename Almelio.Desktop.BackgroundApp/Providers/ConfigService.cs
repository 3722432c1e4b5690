/*
 * Reads and rewrites the searchFolders list in a JSON settings file under the user's roaming
 * application-data folder. UpdateJsonConfig reads the whole file, edits the list and writes it
 * back, while GetFoldersFromConfig only reads it. Both deserialize into the private JsonConfig
 * shape, so the file must already exist and contain a searchFolders array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Almelio.Desktop.BackgroundApp.Providers
{
    public class ConfigService
    {
        static readonly string CONFIG_FILE_NAME 
            = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Almelio", "grabber.config.json");
        
        private class ThumbnailSize
        {
            public double height { get; set; }
            public double width { get; set; }
        }

        private class JsonConfig
        {
            public string[] searchFolders { get; set; }
            public ThumbnailSize defaultThumbnailSize { get; set; }
            public double imageHorizontalSizeMin { get; set; }
            public double imageVerticalSizeMin { get; set; }
            public string mediaDbPath { get; set; }
        }

        /// <summary>
        /// Adding does not check for duplicates, and removing drops only the first entry that
        /// matches with ordinal string equality. Any other filter value rewrites the file
        /// unchanged. Keys in the file that JsonConfig does not declare are dropped when the file
        /// is rewritten.
        /// </summary>
        public static void UpdateJsonConfig(string folder, UpdateFilter filter)
        {
            JsonConfig deserializedConfig;
            string data = "";
            
            using (var reader = new StreamReader(CONFIG_FILE_NAME))
            {
                data = reader.ReadToEnd();
                deserializedConfig = JsonConvert.DeserializeObject<JsonConfig>(data);
                var list = new List<string>(deserializedConfig.searchFolders);
                if (filter == UpdateFilter.add)
                {
                    list.Add(folder);
                }
                else if (filter == UpdateFilter.remove)
                {
                    list.Remove(folder);
                }
                deserializedConfig.searchFolders = list.ToArray();
            }

            // The reader has been disposed by this point, so the file can be reopened for writing.
            // Truncate empties the existing file before the new JSON is written.
            using (var fileStream = new FileStream(CONFIG_FILE_NAME, FileMode.Truncate, FileAccess.Write))
            {
                using (var writer = new StreamWriter(fileStream))
                {
                    data = JsonConvert.SerializeObject(deserializedConfig);
                    writer.Write(data);
                }
            }
        }

        public static List<string> GetFoldersFromConfig()
        {
            string data = System.IO.File.ReadAllText(CONFIG_FILE_NAME);
            var deserializedConfig = JsonConvert.DeserializeObject<JsonConfig>(data);
            return new List<string>(deserializedConfig.searchFolders);
        }
    }
}
