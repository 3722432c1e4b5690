using System;
using System.Collections.Specialized;
using System.Net;
using System.IO;
using System.Threading;
using Almelio.Desktop.BackgroundApp.Helpers;
using Almelio.Desktop.BackgroundApp.Properties;
using Almelio.Desktop.BackgroundApp.Providers;
using Almelio.Desktop.BackgroundApp.WebApi;
using Almelio.Desktop.BackgroundApp.WebApi.Objects;
using Almelio.Desktop.BackgroundApp.WebApiClient;
using Almelio.Tests.Server;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Xunit;

namespace Almelio.Tests.App
{
    [Collection(ServerCollection.Name)]
    public class SettingsServerTests
    {
        private readonly ServerFixture _server;

        public SettingsServerTests(ServerFixture server)
        {
            _server = server;
        }

        private static void WaitFor(Func<bool> condition)
        {
            Assert.True(SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(20)), "timed out");
        }

        /// <summary>
        /// The update check against the server stand-in: a newer version's installer is downloaded and
        /// UpgradeRequired is set (the update window, which needs WPF, is not reached here); once the
        /// versions match, the check finds none, deletes the installer and clears the flag. A flag left set without
        /// its installer downloads it again; a version that cannot be read fails that check only.
        /// </summary>
        [Fact]
        public void CheckDownloadsNewerInstallerAndFindsNoneAtSameVersion()
        {
            var installer = Path.Combine(TestHome.AppData, "Almelio", "Temp", "almelio-setup-99.0.0.0.exe");
            Settings.Default.UpgradeRequired = false;
            _server.SetVersion("99.0.0.0", "First line\r\nSecond line");
            SimpleIoc.Default.Unregister<AppUpdater>();
            SimpleIoc.Default.Unregister<IApiClient>();
            var updater = new AppUpdater(new ApiClient(_server.BaseUrl)); // its timer checks at once

            WaitFor(() => Settings.Default.UpgradeRequired && !updater.IsChecking);
            Assert.True(File.Exists(installer));

            _server.SetVersion(Utils.GetApplicationVersion().ToString(), "");
            updater.Check(true);
            WaitFor(() => !Settings.Default.UpgradeRequired);
            Assert.False(File.Exists(installer));

            Settings.Default.UpgradeRequired = true;
            _server.SetVersion("99.0.0.0", "");
            updater.Check(true);
            WaitFor(() => File.Exists(installer) && !updater.IsChecking);

            _server.SetVersion("not a version", "");
            updater.Check(true);
            WaitFor(() => !updater.IsChecking);
        }

        /// <summary>
        /// "Sign out" in the settings window sends SIGNOUT: the session and the credentials kept in the
        /// settings are cleared, as are the account's settings.
        /// </summary>
        [Fact]
        public void SignOutMessageClearsTheSavedSession()
        {
            // A session kept from an earlier start: an account made on the server, its cookies saved.
            var email = "signout-" + Guid.NewGuid().ToString("N") + "@example.com";
            var cookies = new CookieContainer();
            using (var client = new WebClient())
            {
                client.UploadValues(_server.BaseUrl + "/api/account/create", "POST", new NameValueCollection { { "email", email }, { "password1", "secret" } });
                cookies.SetCookies(new Uri(_server.BaseUrl), client.ResponseHeaders[HttpResponseHeader.SetCookie]);
            }
            foreach (Cookie cookie in cookies.GetCookies(new Uri(_server.BaseUrl)))
                SavedCookies.SaveCookie(cookie);
            Settings.Default.User = new SavedUser(email, "secret").ToString();

            SimpleIoc.Default.Unregister<IApiClient>();
            var api = new ApiClient(_server.BaseUrl);
            Messenger.Default.Send(Message.AUTHORIZE_AFTER_RECONNECT); // App's last startup step: signs in again with the saved cookies
            WaitFor(() => api.IsAuthorized);
            Assert.NotNull(SingletonBase<UserInfoService>.Instance.UserSettings);

            Messenger.Default.Send(Message.SIGNOUT);

            Assert.False(api.IsAuthorized);
            Assert.Equal(string.Empty, Settings.Default.SessionId);
            Assert.Equal(string.Empty, new SavedUser(Settings.Default.User).Login);
            Assert.Null(SingletonBase<UserInfoService>.Instance.UserSettings);
        }
    }
}
