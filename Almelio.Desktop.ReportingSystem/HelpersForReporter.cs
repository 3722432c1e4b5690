/*
 * Gathers device and environment details for analytics reports: an application version string, a
 * user agent, region and culture codes, a hashed device identifier, and a screen name taken from a
 * view model type name. GetDeviceId builds its identifier from the Ethernet adapters held in nics.
 * It hex-encodes their addresses through ByteArrToString and hashes the result with
 * CalculateMD5HashFromString, which also uses ByteArrToString for its output.
 */
using System;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Linq;
using System.Text;
using Almelio.Desktop.RegistryHandler;
using System.Reflection;

namespace Almelio.Desktop.ReportingSystem
{
    public static class HelpersForReporter
    {
        /// <summary>
        /// Read once, when the class is first used, so GetDeviceId never sees adapters that appear
        /// later.
        /// </summary>
        static NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();

        public static string GetAppVersion() { var v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version; return string.Format("{0}.{1}.{2}", v.Major, v.Minor, v.Build); }
        public static string GetApplicationUserAgent() { return string.Format("almelio {0} windows NT ({1})", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(), Environment.OSVersion.Version.ToString()); }
        public static string GetCountryCode() { return RegionInfo.CurrentRegion.TwoLetterISORegionName; }
        public static string GetPcLanguage() { return CultureInfo.CurrentCulture.Name; }

        public static string GetDeviceId()
        {
            var physical_address = String.Empty;
            // Only Ethernet adapters count. Their MAC hex strings are appended in enumeration
            // order, and with none the hash input is an empty string.
            foreach (var adapter in nics.Where(x => x.NetworkInterfaceType == NetworkInterfaceType.Ethernet))
            {
                adapter.GetIPProperties();
                var mac = adapter.GetPhysicalAddress();
                var bytes = mac.GetAddressBytes();
                physical_address += ByteArrToString(bytes);
            }
            var hashString = CalculateMD5HashFromString(physical_address).ToLower();

            // The 16-byte MD5 hash gives 32 hex characters, so this keeps the first 8 bytes as 16
            // lowercase characters.
            return hashString.Substring(0, 16);
        }

        private static String ByteArrToString(byte[] byteArr)
        {
            var ret = new StringBuilder();
            for (var i = 0; i < byteArr.Length; i++)
            {
                // Each byte becomes two uppercase hex digits, so {0x0A, 0xFF} becomes "0AFF".
                ret.Append(byteArr[i].ToString("X2"));
            }
            return ret.ToString();
        }

        private static string CalculateMD5HashFromString(string input)
        {
            var md5 = MD5.Create();
            var input_bytes = Encoding.ASCII.GetBytes(input);
            var hash = md5.ComputeHash(input_bytes);

            return ByteArrToString(hash);
        }

        public static ScreenName GetScreenName(string currentViewModel)
        {
            var ret = ScreenName.background;

            // Matches the full type name exactly; any other value, null included, leaves the
            // result as background.
            switch (currentViewModel)
            { 
                case "Almelio.Desktop.BackgroundApp.ViewModel.MyMoviesViewModel":
                    ret = ScreenName.my_movies;
                    break;
                case "Almelio.Desktop.BackgroundApp.ViewModel.EventsSimpleLayoutViewModel":
                    ret = ScreenName.events;
                    break;
                case "Almelio.Desktop.BackgroundApp.ViewModel.MoviesThemesViewModel":
                    ret = ScreenName.themes;
                    break;
                case "Almelio.Desktop.BackgroundApp.ViewModel.TracksViewModel":
                    ret = ScreenName.music;
                    break;
                case "Almelio.Desktop.BackgroundApp.ViewModel.SummaryViewModel":
                    ret = ScreenName.summary;
                    break;
                case "Almelio.Desktop.BackgroundApp.ViewModel.SelectFootageViewModel":
                    ret = ScreenName.footage;
                    break;
            }

            return ret;
        }
    }
}
