/*
 * Derives a 16-character device id from the hardware addresses of the Ethernet adapters. Each
 * address is written as upper-case hex, and the strings are joined in enumeration order. The
 * result is hashed with MD5, and the first 16 hex characters are returned in lower case.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace Almelio.Desktop.Installer.BootstrapperApplication.Helpers
{
    public class DeviceInfo
    {
        /// <summary>
        /// Adapters are listed once, when the type is first used, so adapters added afterwards are
        /// not seen by GetDeviceId.
        /// </summary>
        private static NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces(); 
        public static string GetDeviceId()
        {
            string deviceId = string.Empty;
            foreach (var adapter in nics.Where(x => 
                x.NetworkInterfaceType == NetworkInterfaceType.Ethernet
           ))
            {
                // IP Info
                IPInterfaceProperties properties = adapter.GetIPProperties();

                // MAC adress
                var physicalAddress = adapter.GetPhysicalAddress();
                var addressBytes = physicalAddress.GetAddressBytes();
                deviceId += ByteArrToString(addressBytes);
            }
            // Example: one adapter 00-1A-2B-3C-4D-5E contributes "001A2B3C4D5E". The 32-digit MD5
            // hex of the joined text is lower-cased and cut to 16 characters.
            return CalculateMD5HashFromString(deviceId).ToLower().Substring(0, 16);
        }

        private static string ByteArrToString(byte[] byteArr)
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < byteArr.Length; i++)
            {
                // X2 gives two upper-case digits per byte, so 10 becomes "0A" and the output is
                // twice as long as the input.
                sb.Append(byteArr[i].ToString("X2"));
            }
            return sb.ToString();
        }

        public static string CalculateMD5HashFromString(string input)
        {
            using (MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);

                byte[] hash = md5.ComputeHash(inputBytes);

                return ByteArrToString(hash);
            }
        }
    }
}
