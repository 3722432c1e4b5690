/*
 * Builds a per-machine device identity once, in the private constructor. The physical addresses of
 * every Ethernet adapter are concatenated, hashed, lower-cased and cut to 16 characters for DevId,
 * which OpenUid copies. Lang comes from the current culture, Type is fixed by the enum, and
 * Timezone is read live on each access.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using Almelio.Desktop.BackgroundApp.Helpers;
using Almelio.Desktop.BackgroundApp.WebApi.Objects;

namespace Almelio.Desktop.BackgroundApp.Providers
{
    public class DeviceInfoService : SingletonBase<DeviceInfoService>
    {
        internal enum DEVICE_TYPE
        {
            IPHONE = 0,
            ANDROID = 1,
            DESKTOP = 4
        }

        private static Func<NetworkInterface, bool> isEthernet = x => x.NetworkInterfaceType == NetworkInterfaceType.Ethernet;

        public string DevId { get; private set; }
        public string OpenUid { get; private set; }
        public string Token { get; private set; }
        public double Timezone
        {
            // Only the whole-hour part of the offset is kept, so UTC+05:30 gives 5 and UTC-03:30
            // gives -3.
            get { return TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).Hours; } 
            
        }
        public string Lang { get; private set; }
        public int Type {
            get { return (int) DEVICE_TYPE.DESKTOP; }
        }

        public DeviceConfiguration DeviceConfig { get; set; } 
        private DeviceInfoService()
        {
            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
            
            string sMacAddress = string.Empty;
            foreach (NetworkInterface adapter in nics.Where(isEthernet))
            {
                IPInterfaceProperties properties = adapter.GetIPProperties();
                var physicalAddress = adapter.GetPhysicalAddress(); 
                var bytes = physicalAddress.GetAddressBytes();
                sMacAddress += bytes.ByteArrToString();
            }

            var hash = sMacAddress.CalculateMD5HashFromString().ToLower();
            DevId = hash.Substring(0, 16);
            OpenUid = DevId;
            // Keeps only the language part of the culture name, so en-US gives en.
            Lang = CultureInfo.CurrentCulture.Name.Split('-').First();
            Token = "<PUSH_REGISTRATION_TOKEN>";
        }

    }

    /// <summary>
    /// Its type argument is DeviceInfoService, not this class.
    /// </summary>
    public class DeviceInfoServiceSingle : SingletonBase<DeviceInfoService>
    {
        public DeviceInfoServiceSingle()
        {
        }
    }
}
