using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Microsoft.VisualBasic.Devices;

namespace Almelio.Desktop.ReportingSystem
{
    /// <summary>
    /// Object represent event report item on almelio analytics system
    /// </summary>
    public class EventReport : IReport
    {
        /// <summary>
        /// Event name
        /// </summary>
        public string @event { get; set; }

        /// <summary>
        /// Event properties (custom and statitic)
        /// </summary>
        public ReporterProperties properties { get; set; }

        /// <summary>
        /// User hash identifier
        /// </summary>
        public string user_hash { get; set; }
    }

    /// <summary>
    /// Object represent set engage report item on almelio analytics system
    /// </summary>
    public class EngageReport : IReport
    {
        /// <summary>
        /// Token
        /// </summary>
        public string token { get; set; }

        /// <summary>
        /// Client(device) unique identifier
        /// </summary>
        public string distinct_id { get; set; }

        /// <summary>
        /// properties
        /// </summary>
        public ISet set { get; set; }

        /// <summary>
        /// User hash identifier
        /// </summary>
        public string user_hash { get; set; }
    }

    /// <summary>
    /// Object represent add engage report item on almelio analytics system
    /// </summary>
    public class EngageAddReport : IReport
    {
        /// <summary>
        /// Token
        /// </summary>
        public string token { get; set; }

        /// <summary>
        /// Client(device) unique identifier
        /// </summary>
        public string distinct_id { get; set; }

        /// <summary>
        /// Client properties
        /// </summary>
        public Add add { get; set; }

        /// <summary>
        /// User hash identifier
        /// </summary>
        public string user_hash { get; set; }
    }
    
    /// <summary>
    /// Object represent event report item on Alooma system
    /// </summary>
    public class AloomaReport : IReport
    {
        public AloomaReport()
        {
            // Time is the local clock without an offset; the quoted colons keep ':' even when the
            // culture uses a different time separator.
            this.client_timestamp = DateTime.Now.ToLocalTime().ToString("yyyy-MM-dd HH':'mm':'ss");
            this.device_id = HelpersForReporter.GetDeviceId();
            this.client_version = HelpersForReporter.GetAppVersion();
            // Results in text such as "Microsoft Windows NT 6.1.7601 Service Pack 1, 64 bit, total
            // memory 8 Gb RAM, CPU Intel64 Family 6 ...".
            this.os_version = Environment.OSVersion.VersionString + GetTypeOsVersion() + GetAmountRamMemory() + GetCPU();
            this.origin = "windows";
            this.log_type = "windows";
            this.debug_mode = false;
        }

        private string GetAmountRamMemory()
        {
            // Total bytes divided by 1024³ and rounded up, so 7.9 GiB appears as 8 and 8.1 GiB as
            // 9.
            return string.Format(" total memory {0} Gb RAM, ", Math.Ceiling((new ComputerInfo().TotalPhysicalMemory / 1024.0 / 1024.0) / 1024.0));
        }

        private string GetTypeOsVersion()
        {
            // Reports the OS bitness, not the process bitness, so a 32-bit process on 64-bit
            // Windows still shows 64.
            return string.Format(", {0} bit,", Environment.Is64BitOperatingSystem ? 64: 32);
        }

        private string GetCPU()
        {
            // Empty after "CPU " when the environment variable is not set.
            return string.Format("CPU {0}", Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER"));
        }

        public string @event { get; set; }
        public string client_timestamp { get; set; }
        public string device_id { get; set; }
        public string client_version { get; set; }
        public string os_version { get; set; }
        public string origin { get; set; }
        public string log_type { get; set; }
        public bool debug_mode { get; set; }

        /// <summary>
        /// Leaves user_hash out of the JSON when it is null, so anonymous reports carry no
        /// user_hash key.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string user_hash { get; set; }
    }

    /// <summary>
    /// Object represent each event additional properties value 
    /// </summary>
    public struct ReporterProperties
    {
        /// <summary>
        /// Device locale 
        /// </summary>
        public string language { get; set; }

        /// <summary>
        /// Device time and date (iso format)
        /// </summary>
        public string dateTime { get; set; }

        /// <summary>
        /// Unique Device hardware ID
        /// </summary>
        public string device_id { get; set; }

        /// <summary>
        /// Client(device) application version
        /// </summary>
        public string app_version { get; set; }

        /// <summary>
        /// Device operation system
        /// </summary>
        public string os { get; set; }

        /// <summary>
        /// Device os version
        /// </summary>
        public string os_version { get; set; }

        /// <summary>
        /// Source application
        /// </summary>
        public string origin { get; set; }

        /// <summary>
        /// Log type
        /// </summary>
        public string log_type { get; set; }

        /// <summary>
        /// Debug mode indicator
        /// </summary>
        public bool debug_mode { get; set; }

        /// <summary>
        /// Client user hash
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string user_hash { get; set; }
    }
}
