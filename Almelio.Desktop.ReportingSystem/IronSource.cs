/*
 * Stores partner campaign data in the current user's registry and reports installation and
 * conversion events over HTTP. SaveCampaignData, LoadCampaignData and CleanCampaignData write,
 * read and delete the same key, and all three swallow exceptions, so callers see no failure.
 * ReportPixelConversion signs its parameters with a SHA-1 hash and counts only HTTP 200 as
 * success. ReportClientInstallation posts a hand-built JSON activity list and returns the status
 * parsed from the reply. Both report methods turn any exception into STATUS_VALUE.FAIL.
 */
using Microsoft.Win32;
using RestSharp.Portable;
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Almelio.Desktop.ReportingSystem
{
    public class IronSource
    {
        public enum CONVERSION_TYPE
        {
            create,
            purchase_premium,
            purchase_monthly_premium,
            purchase_year_premium,
        };

        public enum STATUS_VALUE
        {
            OK,
            FAIL
        };

        public struct CampaignData
        {
            public string Partner;
            public int Channel;
            public string Uid;
        }

        /// <summary>
        /// The path is relative to HKEY_CURRENT_USER and is shared by the save, load and clean
        /// methods.
        /// </summary>
        public const string IRON_SOURCE_STORAGE_KEY = @"SOFTWARE\ironSource";
        const string SecureKey = @"YOUR_SECURE_KEY";
        const string AccountName = @"YOUR_ACCOUNT_NAME";

        public static string HexStringFromBytes(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in bytes)
            {
                // Gives lowercase hex, unlike ByteArrToString in HelpersForReporter, so the
                // signature goes out in lowercase.
                var hex = b.ToString("x2");
                sb.Append(hex);
            }
            return sb.ToString();
        }

        public static void CleanCampaignData()
        {
            try
            {
                // DeleteSubKey throws if the key is absent or has subkeys, and that error is
                // ignored here.
                Registry.CurrentUser.DeleteSubKey(IRON_SOURCE_STORAGE_KEY);
            }
            catch { }
        }

        public static void SaveCampaignData(CampaignData campaign)
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(IRON_SOURCE_STORAGE_KEY))
                {
                    key.SetValue("Partner", campaign.Partner);
                    // An int is stored as a DWORD, which LoadCampaignData casts back to int.
                    key.SetValue("Channel", campaign.Channel);
                    key.SetValue("UID", campaign.Uid);
                }
            }
            catch { }
        }

        public static CampaignData LoadCampaignData()
        {
            CampaignData campaign = new CampaignData();
            try
            {
                // If the key is missing, key is null and the first read throws. If any value is
                // missing or of another type, its cast fails. Either way the catch returns the
                // struct with the fields read so far and defaults for the rest: null strings and
                // Channel 0.
                using (var key = Registry.CurrentUser.OpenSubKey(IRON_SOURCE_STORAGE_KEY))
                {
                    campaign.Partner = (string)key.GetValue("Partner");
                    campaign.Channel = (int)key.GetValue("Channel");
                    campaign.Uid = (string)key.GetValue("UID");
                }
                return campaign;
            }
            catch { }
            
            return campaign;
        }

        public async static Task<STATUS_VALUE> ReportPixelConversion(CampaignData campaign, CONVERSION_TYPE convType)
        {
            try
            {
                var sha1 = SHA1.Create();
                // The secret key is put in front of a query-style string. conv_type uses the enum
                // name, so for purchase_premium the string ends in "conv_type=purchase_premium".
                // The same values are also sent as plain parameters alongside the hash.
                var str4hash = string.Format("{0}AC={1}&UID={2}&conv_type={3}", SecureKey, AccountName, campaign.Uid, convType);
                var client = new RestClient("http://pixel.is-web.com");

                var request = new RestRequest("/", HttpMethod.Post);
                request.AddParameter("psh", HexStringFromBytes(sha1.ComputeHash(Encoding.ASCII.GetBytes(str4hash))));
                request.AddParameter("AC", AccountName);
                request.AddParameter("UID", campaign.Uid);
                request.AddParameter("conv_type", convType);

                var response = await client.Execute(request);
                var status = response.StatusCode;

                // Any status other than 200, including redirects and other 2xx codes, counts as
                // FAIL.
                return (status == HttpStatusCode.OK) ? STATUS_VALUE.OK : STATUS_VALUE.FAIL;
            }
            catch
            {
                return STATUS_VALUE.FAIL;
            }
        }

        public async static Task<STATUS_VALUE> ReportClientInstallation(string devId, CampaignData campaign)
        {
            try
            {
                var client = new RestClient(@"https://www.almelio.example");
                client.AddDefaultParameter("User-Agent", HelpersForReporter.GetApplicationUserAgent(), ParameterType.HttpHeader);

                var request = new RestRequest("/api/device/activity", HttpMethod.Post);
                request.AddParameter("device_id", devId);
                request.AddParameter("lang", CultureInfo.CurrentCulture.Name);
                // Doubled braces produce literal ones, giving a single object such as
                // [{"activity":"installation","uid":"...","partner":"...","channel":"3","activity_ts":"..."}],
                // with channel sent as a string.
                request.AddParameter("activities", string.Format("[{{{0}}}]", string.Join(",",
                                                            string.Format("\"activity\":\"{0}\"", "installation"),
                                                            string.Format("\"uid\":\"{0}\"", campaign.Uid),
                                                            string.Format("\"partner\":\"{0}\"", campaign.Partner),
                                                            string.Format("\"channel\":\"{0}\"", campaign.Channel),
                                                            string.Format("\"activity_ts\":\"{0}\"", DateTime.Now.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"))
                                                            )));

                // The reply body is deserialized as STATUS_VALUE, so the result depends on the
                // server's text rather than on the HTTP status.
                var res = await client.Execute<STATUS_VALUE>(request);
                return res.Data;
            }
            catch(Exception ex)
            {
                return STATUS_VALUE.FAIL;
            }
        }
    }
}
