using System;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Threading;
using Almelio.Desktop.BackgroundApp.Helpers;
using Almelio.Desktop.BackgroundApp.Properties;
using Almelio.Desktop.BackgroundApp.Providers;
using Almelio.Desktop.BackgroundApp.WebApi.Objects;
using Almelio.Desktop.BackgroundApp.WebApiClient;
using Almelio.Tests.Server;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Xunit;

namespace Almelio.Tests.App
{
    /// <summary>
    /// Log in, sign up, staying logged in and sign-out through ApiClient against the server stand-in. The login and
    /// sign-up windows and what they show (ViewModelLocator.Login/CreateAccount through the UI dispatcher) are WPF.
    /// </summary>
    [Collection(ServerCollection.Name)]
    public class AccountTests
    {
        private readonly ServerFixture _server;

        public AccountTests(ServerFixture server)
        {
            _server = server;
            Messenger.Reset();
        }

        private ApiClient NewClient()
        {
            // Each client registers itself in SimpleIoc as IApiClient.
            SimpleIoc.Default.Reset();
            return new ApiClient(_server.BaseUrl);
        }

        /// <summary>
        /// A client as the login and sign-up handlers of authorizeClient hand it to the server: with a new cookie jar.
        /// </summary>
        private ApiClient NewLoginClient()
        {
            var api = NewClient();
            var restClient = typeof(ApiClient).GetField("_restClient", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(api);
            restClient.GetType().GetProperty("CookieContainer").SetValue(restClient, new CookieContainer());
            return api;
        }

        private static string NewEmail()
        {
            return "user" + Guid.NewGuid().ToString("N").Substring(0, 10) + "@example.com";
        }

        private static void WaitAuthorized(ApiClient api)
        {
            var watch = Stopwatch.StartNew();
            while (!api.IsAuthorized && watch.Elapsed < TimeSpan.FromSeconds(30))
                Thread.Sleep(50);
            Assert.True(api.IsAuthorized);
        }

        [Fact]
        public void LogInWithWrongThenGoodPasswordReadsSettingsAndThemes()
        {
            var email = NewEmail();
            Assert.Equal(STATUS_VALUE.OK, NewLoginClient().CreateAccount("Ann Lee", "secret1", email).Result);
            SingletonBase<UserInfoService>.Instance.UserSettings = null;
            ThemesContext.Instance.ThemeDb = null;
            var api = NewLoginClient();

            // The server's 401 is what handleHttpError turns into "Invalid email or password".
            Assert.Equal(STATUS_VALUE.FAIL, api.AuthorizeUser(email, "wrong"));
            Assert.Contains("401", api.LastHttpErrorStatus);
            Assert.False(api.IsAuthorized);

            Assert.Equal(STATUS_VALUE.OK, api.AuthorizeUser(email, "secret1"));
            WaitAuthorized(api);
            Assert.Null(SingletonBase<UserInfoService>.Instance.UserSettings.active_package);
            Assert.True(SingletonBase<UserInfoService>.Instance.UserSettings.general.session_limit.max_images > 0);
            Assert.Equal(api.GetSessionId(), SingletonBase<UserInfoService>.Instance.sessionId);
            Assert.NotEmpty(ThemesContext.Instance.ThemeDb);
            Assert.NotNull(SingletonBase<DeviceInfoService>.Instance.DeviceConfig);
        }

        [Fact]
        public void CreateAccountThenAgainWithTheSameEmail()
        {
            var email = NewEmail();
            var api = NewLoginClient();
            Assert.Equal(STATUS_VALUE.OK, api.CreateAccount("Ann Lee", "secret1", email).Result);
            Assert.True(api.IsAuthorized);
            Assert.False(string.IsNullOrEmpty(api.GetSessionId()));

            // The server's 400 is what handleHttpError turns into "Email address already in use".
            var again = NewLoginClient();
            Assert.Equal(STATUS_VALUE.FAIL, again.CreateAccount("Bob", "secret2", email).Result);
            Assert.Contains("400", again.LastHttpErrorStatus);
            Assert.False(again.IsAuthorized);
        }

        [Fact]
        public void SavedCookiesAuthorizeTheNextStartUntilSignOut()
        {
            try
            {
                var email = NewEmail();
                var api = NewLoginClient();
                Assert.Equal(STATUS_VALUE.OK, api.CreateAccount("Ann Lee", "secret1", email).Result);
                // The last step of authorizeProcess after a login or sign-up (its earlier steps open the main window).
                Settings.Default.User = new SavedUser(email, "secret1").ToString();
                typeof(ApiClient).GetMethod("SaveCookiesToSettings", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(api, null);
                Assert.False(string.IsNullOrEmpty(Settings.Default.SessionId));

                // The next start: App, once its services listen, has the saved session tried.
                var next = NewClient();
                Messenger.Default.Send(Message.AUTHORIZE_AFTER_RECONNECT);
                WaitAuthorized(next);
                Assert.Equal(api.GetSessionId(), next.GetSessionId());

                Messenger.Default.Send(Message.SIGNOUT);
                Assert.False(next.IsAuthorized);
                Assert.Null(SingletonBase<UserInfoService>.Instance.UserSettings);
                Assert.Equal(string.Empty, Settings.Default.SessionId);
                Assert.Equal(string.Empty, new SavedUser(Settings.Default.User).Login);
                Settings.Default.Reload();
                Assert.Equal(string.Empty, Settings.Default.SessionId);
            }
            finally
            {
                SimpleIoc.Default.Reset();
            }
        }
    }
}
