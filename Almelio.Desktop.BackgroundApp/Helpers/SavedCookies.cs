/*
 * Stores the two session cookies in user settings as text and rebuilds them on request. SaveCookie
 * writes and saves the settings at once, and GetSavedCookie splits the stored text back into a
 * Cookie.
 */
using System;
using System.Net;
using Almelio.Desktop.BackgroundApp.Properties;

namespace Almelio.Desktop.BackgroundApp.Helpers
{
    /// <summary>
    /// Keeps the session cookies in the user settings as "value|domain|path".
    /// </summary>
    public static class SavedCookies
    {
        public static Cookie GetSavedCookie(string name)
        {
            var parts = Read(name).Split('|');
            // The Cookie constructor takes name, value, path and domain, so parts[2] (path) comes
            // before parts[1] (domain). Stored text with fewer than two separators makes parts[2]
            // throw IndexOutOfRangeException.
            return new Cookie(name, parts[0], parts[2], parts[1]);
        }

        public static void SaveCookie(Cookie cookie)
        {
            if (cookie == null)
                return;
            var value = string.Join("|", cookie.Value, cookie.Domain, cookie.Path);
            // For any other cookie name no setting changes, though Save still runs.
            if (cookie.Name == "sessionid")
                Settings.Default.SessionId = value;
            else if (cookie.Name == "csrftoken")
                Settings.Default.CsrfToken = value;
            Settings.Default.Save();
        }

        private static string Read(string name)
        {
            switch (name)
            {
                case "sessionid": return Settings.Default.SessionId;
                case "csrftoken": return Settings.Default.CsrfToken;
                // Only the two known names are accepted; any other name throws ArgumentException.
                default: throw new ArgumentException(name);
            }
        }
    }
}
