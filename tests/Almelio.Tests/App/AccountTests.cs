using System;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Threading;
using Almelio.Desktop.BackgroundApp.Helpers;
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
    /// Log in and sign up through ApiClient against the server stand-in (staying logged in and sign-out:
    /// SettingsServerTests). The login and sign-up windows and the error texts they show (ViewModelLocator.Login and
    /// CreateAccount, set through the UI dispatcher) are WPF.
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

        /// <summary>
        /// A client as the login and sign-up handlers of authorizeClient hand it to the server: with a new cookie jar.
        /// </summary>
        private ApiClient NewLoginClient()
        {
            // Each client registers itself in SimpleIoc as IApiClient.
            SimpleIoc.Default.Reset();
            var api = new ApiClient(_server.BaseUrl);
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
    }
}
