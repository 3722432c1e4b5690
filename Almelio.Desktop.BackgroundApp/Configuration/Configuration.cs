/*
 * Loads two JSON settings objects when the host is constructed and exposes them as read-only
 * properties. Media monitor settings come from a per-user file under roaming AppData; if that file
 * is missing, built-in defaults are used and the constructor tries once to write them out. Event
 * parameters are read from a file resolved against the current working directory. The nested
 * converter stores a WPF Size as a JSON object with width and height keys.
 */
namespace Almelio.Desktop.BackgroundApp.Configuration
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Windows;

    using NLog;

    public class ConfigurationHost : IConfigurationHost
    {
        /// <summary>
        /// Both fields are set only in the constructor, so the two properties below never change
        /// after construction.
        /// </summary>
        private MediaMonitorConfig _monitorCfg;
        private EventsConfig _eventsCfg;
        public MediaMonitorConfig MonitorConfig => _monitorCfg;
        public EventsConfig EventsParams => _eventsCfg;
        private readonly Logger _log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The grabber config lives under the user's roaming AppData folder, in a Almelio
        /// subfolder.
        /// </summary>
        private static readonly string MONITOR_CONFIG_FILENAME = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Almelio", "grabber.config.json");
        /// <summary>
        /// A bare file name, so the File APIs resolve it against the process's current working
        /// directory rather than the executable's folder.
        /// </summary>
        private string EVENTS_CONFIG_FILENAME = @"events.config.json";
        public ConfigurationHost()
        {
            // An existing file wins completely: none of the defaults below are merged into what it
            // contains.
            if (File.Exists(MONITOR_CONFIG_FILENAME))
            {
                _monitorCfg = JsonConvert.DeserializeObject<MediaMonitorConfig>(File.ReadAllText(MONITOR_CONFIG_FILENAME));
            }
            else
            {
                _monitorCfg = new MediaMonitorConfig();
                // These values apply only when no monitor file exists yet.
                _monitorCfg.DefaultThumbnailSize = new Size(200, 200);
                _monitorCfg.ImageHorizontalSizeMin = 1000;
                _monitorCfg.ImageVerticalSizeMin = 1000;
                // DateTime.MinValue equals default(DateTime), so the Ignore setting below leaves
                // this key out of the written file.
                _monitorCfg.LastCollectonTime = DateTime.MinValue;
                _monitorCfg.SearchFolders = new List<string>() { Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), Environment.GetFolderPath(Environment.SpecialFolder.MyVideos) };
                // Stored as a relative name, so it is resolved against the working directory
                // wherever it is opened.
                _monitorCfg.MediaDbPath = @"mediaDb.bin";
                try
                {
                    // Any failure here is logged, and the in-memory defaults still apply for this
                    // run. That includes the file appearing meanwhile, since CreateNew throws if
                    // it exists.
                    Directory.CreateDirectory(Path.GetDirectoryName(MONITOR_CONFIG_FILENAME));
                    using (FileStream fs = File.Open(MONITOR_CONFIG_FILENAME, FileMode.CreateNew, FileAccess.Write))
                    {
                        using (StreamWriter sw = new StreamWriter(fs))
                        {
                            using (JsonWriter jw = new JsonTextWriter(sw))
                            {
                                jw.Formatting = Formatting.Indented;
                                JsonSerializer serializer = new JsonSerializer();
                                // Drops any property still at its type default. For example, a
                                // zero width limit or a MinValue time would not appear in the
                                // file, and reading the file back restores the same defaults.
                                serializer.DefaultValueHandling = DefaultValueHandling.Ignore;
                                serializer.NullValueHandling = NullValueHandling.Ignore;
                                // This format applies only when writing. The reads in this class
                                // call JsonConvert with its default settings.
                                serializer.DateFormatString = "yyyy-MM-dd HH:mm:ss";
                                serializer.Serialize(jw, _monitorCfg);
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    // unlikely to be happened
                    _log.Error("Grabber confog  save exception:", ex);
                }
            }
            // No existence check guards this read, so a missing events file makes File.ReadAllText
            // throw and the constructor fails.
            _eventsCfg = JsonConvert.DeserializeObject<EventsConfig>(File.ReadAllText(EVENTS_CONFIG_FILENAME));
        }
    }

    /// <summary>
    /// No camel case here: must have the same member names as JSON config
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "UnassignedField.Global")]
    public class EventsConfig
    {
        /// <summary>
        /// Filled only from the events file. Any key the file lacks keeps its type's default, such
        /// as 0 for numbers or null for the arrays and eventsDbPath.
        /// </summary>
        public int dirNameIsBadDirectoryPenalty { get; set; }
        public float hasVideoDirectoryPrice { get; set; }
        public float hasHDVideoDirectoryPrice { get; set; }
        public float dirNameIsGoodDirectoryPrice { get; set; }
        public float inSameDayDirectoryPrice { get; set; }
        public string[] avoidDirectoryNames { get; set; }
        public string[] preferDirectoryNames { get; set; }
        public string[] avoidDefaultEventNames { get; set; }
        public float minDirectoryDuration { get; set; }
        public int eventAverageTimePassedConst { get; set; }
        public int eventAverageTimePassedExponent { get; set; }
        public float eventDurationExponent { get; set; }
        public int facesWeight { get; set; }
        public int hasVideoWeight { get; set; }
        public int locResolutionForBaseLocation { get; set; }
        public decimal maxAllowedAssetReuse { get; set; }
        public int maxAllowedVideoDuration { get; set; }
        public int maxEventGap { get; set; }
        public int maxNPhotosInEvent { get; set; }
        public int maxNPhotosInPremiumEvent { get; set; }
        public int maxNVideosInEvent { get; set; }
        public int maxNVideosInPremiumEvent { get; set; }
        public float maxValidAspectRatio { get; set; }
        public int maxVideoDurationInEvent { get; set; }
        public float minAllowedVideoDuration  { get; set; }
        public int minEventDuration { get; set; }
        public float minScrForEvent { get; set; }
        public float minSubEventScrRatio { get; set; }
        public float minSubEventSizeRatio  { get; set; }
        public int minValidAspectRatio { get; set; }
        public int nEvents { get; set; }
        public uint photoDuration { get; set; }
        public int tooShortEventDuration { get; set; }
        public int tooShortEventPenalty { get; set; }
        public int requireFace { get; set; }
        public float squerePhotoPenalty { get; set; }
        public float whatsUpPenalty { get; set; }
        public int minPreferedPhotos { get; set; }
        public string eventsDbPath { get; set; }
        public int highQualityVideoSize { get; set; }
    }

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "UnassignedField.Global")]
    public class MediaMonitorConfig
    {
        public List<string> SearchFolders { get; set;}
        /// <summary>
        /// The attribute binds the nested converter to this one property, so the Size is written
        /// and read as a width/height object.
        /// </summary>
        [JsonConverter(typeof(WindowsSizeConverter))]
        public Size DefaultThumbnailSize { get; set; }
        public uint ImageHorizontalSizeMin { get; set; }
        public uint ImageVerticalSizeMin { get; set; }
        /// <summary>
        /// DateTime.MinValue means no collection has been recorded. It is the default written when
        /// the file is first created.
        /// </summary>
        public DateTime LastCollectonTime { get; set; }
        public string MediaDbPath { get; set; }
        internal class WindowsSizeConverter : JsonConverter
        {
		    public override object ReadJson( JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		    {
			    // JObject.Load reads the whole nested object, leaving the reader after it as the
			    // serializer expects.
			    JObject jsonObject = JObject.Load( reader );
				return new Size( Convert.ToDouble( jsonObject[ "width" ] ), Convert.ToDouble( jsonObject[ "height" ] ) );
            }

		    public override bool CanConvert( Type objectType )
		    {
			    return objectType == typeof( object );
            }

		    public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer )
		    {
                // The unboxing cast assumes the converter is attached only to Size properties, as
                // the attribute above does.
                var data = (Size)value;
			    writer.WriteStartObject();
                writer.WritePropertyName( "width" );
			    serializer.Serialize( writer, data.Width );
                writer.WritePropertyName( "height" );
                serializer.Serialize(writer, data.Height);
                writer.WriteEndObject();
            }
        }
    }
}
