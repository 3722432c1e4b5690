/*
 * Wraps the service's REST API for the background app: it signs users in or up, keeps the session
 * cookies, registers the device, and handles video upload sessions, albums, music themes and
 * update checks. Authorization is driven by Messenger notifications received in the constructor: a
 * saved session or saved credentials are tried first, and the login window is shown when neither
 * works. Every request goes through one shared IRestClient whose CookieContainer holds the
 * session. Each sign-in path replaces that container before logging in, and the session cookies
 * are written back to settings afterwards. Execute blocks and throws on any non-200 reply, while
 * ExecuteAsync shows the error and returns null, so each caller's catch and null checks decide
 * what a failure turns into. The upload calls follow a fixed order: StartVideoSession gives a
 * vsid, which the source, chunk, metadata, make and cancel calls then use.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Almelio.Desktop.BackgroundApp.Controls;
using Almelio.Desktop.BackgroundApp.Helpers;
using Almelio.Desktop.BackgroundApp.Properties;
using Almelio.Desktop.BackgroundApp.Providers;
using Almelio.Desktop.BackgroundApp.ViewModel;
using Almelio.Desktop.BackgroundApp.WebApi;
using Almelio.Desktop.BackgroundApp.WebApi.Objects;
using Almelio.Desktop.ReportingSystem;
using NLog;
using Palmer;
using RestSharp.Portable;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Almelio.Desktop.BackgroundApp.WebApiClient
{
    /// <summary>
    /// Registered in SimpleIoc as the IApiClient singleton by its own constructor, and raises
    /// property changes through the MvvmLight ViewModelBase so views and services can watch
    /// IsAuthorized.
    /// </summary>
    internal sealed class ApiClient : ViewModelBase, IApiClient
    {
        /// <summary>
        /// Number of retries allowed for each of the three retried exception types in the upload
        /// calls.
        /// </summary>
        private const int UPLOAD_RETRY_COUNT = 4;
        /// <summary>
        /// Milliseconds added to the wait before each further upload attempt, so the waits grow 0,
        /// 30000, 60000, 90000 ms.
        /// </summary>
        private const int UPLOAD_RETRY_TIMEOUT = 30000;
        /// <summary>
        /// Static, so every ApiClient instance shares this one lock for IsAuthorized changes.
        /// </summary>
        private static object synkRoot = new object();
        private readonly Logger _log = LogManager.GetCurrentClassLogger();
        private Uri _serviceUrl;
        /// <summary>
        /// Single client for every request, and its CookieContainer carries the session. Sign-in
        /// paths replace the container, and SignOutUser sets it to null.
        /// </summary>
        private IRestClient _restClient;
        private bool _isAuthorized;
        /// <summary>
        /// Failure paths write the backing field directly, without raising a change, and
        /// handleHttpError reads it to pick the error text.
        /// </summary>
        private string _lastHttpErrorStatus;
        private SavedUser _activeUser;

        public bool IsAuthorized
        {
            get { return this._isAuthorized; }
            set
            {
                // The check and the write happen under the lock, so two threads setting the same
                // value raise the change only once.
                lock (synkRoot)
                {
                    if (value != this._isAuthorized)
                    {
                        bool wasAuthorized = this._isAuthorized;
                        // Assigns and tests in one step: the debug line is logged only when the
                        // client becomes authorized, not when it loses authorization.
                        if ((this._isAuthorized = value))
                            this._log.Debug("Client is now authorized {0}", this._isAuthorized);
                        // With broadcast set to true, MvvmLight also sends a
                        // PropertyChangedMessage carrying the old and new value through the
                        // Messenger, besides the normal PropertyChanged event.
                        this.RaisePropertyChanged("IsAuthorized", wasAuthorized, this._isAuthorized, true);
                    }
                }
            }
        }

        public string LastHttpErrorStatus
        {
            get { return this._lastHttpErrorStatus; }
            private set
            {
                this._lastHttpErrorStatus = value;
                this.RaisePropertyChanged("LastHttpErrorStatus");
            }
        }

        public SavedUser ActiveUser
        {
            get { return this._activeUser; }
            set
            {
                this._activeUser = value;
                this.RaisePropertyChanged("ActiveUser");
            }
        }

        public ApiClient(string serviceUrl)
        {
            this._log.Info("Starting web api client on service url {0}", serviceUrl);
            // ActiveUser is parsed from the saved settings string, so it holds whatever
            // credentials the last sign-in stored.
            this._activeUser = new SavedUser(Properties.Settings.Default.User);
            this._serviceUrl = new Uri(serviceUrl);
            this._restClient = new RestClient(this._serviceUrl);
            this._restClient.AddDefaultParameter("User-Agent", Utils.GetApplicationUserAgent(), ParameterType.HttpHeader);
            // Returns null when no session id is saved. AuthorizeUserWithCookies then treats the
            // null container as having no saved session.
            this._restClient.CookieContainer = this.GetCookiesFromSettings();
            this._restClient.Proxy = WebRequest.DefaultWebProxy;
            // The saved session is tried once App's services and main window listen for IsAuthorized
            // (App sends AUTHORIZE_AFTER_RECONNECT, or RELOGIN when there is none).
            Messenger.Default.Register<NotificationMessage>(this, nm =>
            {
                // RELOGIN tries the saved login and password, or shows the login window.
                if (nm.Notification == Almelio.Desktop.BackgroundApp.Helpers.Message.RELOGIN.Notification)
                    this.AutoAuthorize();
                // SIGNOUT wipes the session and the saved credentials.
                if (nm.Notification == Almelio.Desktop.BackgroundApp.Helpers.Message.SIGNOUT.Notification)
                    this.SignOutUser();
                // AUTHORIZE_AFTER_RECONNECT reuses the restored session cookies without sending
                // credentials.
                if (nm.Notification == Message.AUTHORIZE_AFTER_RECONNECT.Notification)
                    this.AuthorizeUserWithCookies();
                
            });
            // Lets other parts resolve this instance as IApiClient. It is registered last, after
            // the cookies and the message handlers are set up.
            SimpleIoc.Default.Register(() => (IApiClient)this);
        }

        private void AuthorizeUserWithCookies()
        {
            // Does nothing when no cookies were restored or a login already succeeded. Without
            // this check, a reconnect after login would fetch settings and register the device
            // twice.
            if (this._restClient.CookieContainer == null || this.IsAuthorized)
                return;
            // Runs on the thread pool so the notification sender is not blocked. The settings must
            // arrive before the device is registered, which is why the first call is awaited.
            Task.Run(async () =>
            {
                await this.GetAllSettingsForAuthorizedUser();
                await this.RegisterDevice();
                this.SetEmailForReporter();
            });
        }

        /// <summary>
        /// With no argument, the login from saved settings is used, but only when both login and
        /// password are stored. Otherwise the reporter email is left unchanged.
        /// </summary>
        private void SetEmailForReporter(string email = null)
        {
            if (email != null)
                Reporter.Instance.Email = email;
            else
            {
                SavedUser savedUser = new SavedUser(Settings.Default.User);
                if (string.IsNullOrEmpty(savedUser.Login) || string.IsNullOrEmpty(savedUser.Password))
                    return;
                Reporter.Instance.Email = savedUser.Login;
            }
        }

        public void SignOutUser()
        {
            // Cleared state comes first, and IsAuthorized is set to false last, so listeners
            // reacting to that change already see the user settings, navigation list and saved
            // credentials gone.
            SingletonBase<UserInfoService>.Instance.UserSettings = null;
            CustomNavigation.Instance.ClearNavList();
            this._restClient.CookieContainer = null;
            // Stores an empty user, so a later RELOGIN finds no credentials and goes straight to
            // the login window.
            Settings.Default.User = new SavedUser(string.Empty, string.Empty).ToString();
            Settings.Default.SessionId = string.Empty;
            Settings.Default.Save();
            // Passes true, which is sent as logout=1 in the unregister request.
            this.UnregisterDevice(true);
            this.IsAuthorized = false;
        }

        private void AutoAuthorize()
        {
            // Starts from an empty cookie jar, so cookies from an earlier session are not sent
            // with the new login.
            this._restClient.CookieContainer = null;
            this._restClient.CookieContainer = new CookieContainer();
            SavedUser savedUser = new SavedUser(Settings.Default.User);
            // Both parts must be non-empty. With a saved login but an empty password, for example,
            // the login window is shown instead.
            if (!string.IsNullOrEmpty(savedUser.Login) && !string.IsNullOrEmpty(savedUser.Password))
            {
                Task.Run(() =>
                {
                    // AuthorizeUser blocks until the server replies, which is why this path runs
                    // inside Task.Run.
                    if (this.AuthorizeUser(savedUser.Login, savedUser.Password) == STATUS_VALUE.OK)
                    {
                        // Passes an empty username and the login as the email argument, matching
                        // how authorizeProcess saves the user as (email, password).
                        this.authorizeProcess(string.Empty, savedUser.Password, savedUser.Login);
                        this.IsAuthorized = true;
                        this.SetEmailForReporter(savedUser.Login);
                        Reporter.Instance.UserConnectedReport(savedUser.Login);
                    }
                    else
                    {
                        // Forgets the saved credentials, so the next RELOGIN does not retry the
                        // same rejected pair.
                        Settings.Default.User = new SavedUser(string.Empty, string.Empty).ToString();
                        // The login window must be made on the UI thread.
                        DispatcherHelper.CheckBeginInvokeOnUI(this.authorizeClient);
                    }
                });
            }
            else
                this.authorizeClient();
        }

        /// <summary>
        /// Shows the modal login window, whose view models raise events for login or account
        /// creation. Each handler signs in, saves the session and closes its window on success, or
        /// shows an error on failure.
        /// </summary>
        private void authorizeClient()
        {
            try
            {
                LoginView loginView = new LoginView();
                // Removes handlers attached by earlier calls. Without this, one submit would run
                // every earlier login handler as well.
                ViewModelLocator.Login.ClearSubscribers();
                ViewModelLocator.Login.CredentialsSubmitted += async (sender, e) =>
                {
                    // Each attempt starts with an empty cookie container, so a failed try leaves
                    // no cookies behind for the next one.
                    this._restClient.CookieContainer = null;
                    this._restClient.CookieContainer = new CookieContainer();
                    await Task.Factory.StartNew(param =>
                    {
                        if (this.AuthorizeUser(e.Username, e.Password) == STATUS_VALUE.OK)
                        {
                            this.authorizeProcess(string.Empty, e.Password, e.Username);
                            this.IsAuthorized = true;
                            ViewModelLocator.Login.notifyWindowToClose();
                            Reporter.Instance.UserConnectedReport(e.Username);
                            // Reports the current quality, automatic-mode, folder and startup
                            // settings together with the login, and an empty value as the name.
                            Reporter.Instance.SignUpLoginEngageReport(string.Empty, e.Username, Properties.Settings.Default.HighQuality.ToString(), Properties.Settings.Default.AutomaticMode, Utils.GetSelectedFolders(), Utils.GetStartupRegistryValue().ToString(), string.Empty);
                        }
                        else
                        {
                            this.IsAuthorized = false;
                            // Passes an empty email, which handleHttpError takes to mean the login
                            // window, so no-connection errors show there.
                            this.handleHttpError(this._lastHttpErrorStatus, String.Empty);
                        }
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                };
                ViewModelLocator.CreateAccount.ClearSubscribers();
                ViewModelLocator.CreateAccount.CreateAccountRequested += async (sender, e) =>
                {
                    await Task.Factory.StartNew<Task>(async param =>
                    {
                        this._restClient.CookieContainer = null;
                        this._restClient.CookieContainer = new CookieContainer();
                        if (await this.CreateAccount(e.Username, e.Password, e.Email) == STATUS_VALUE.OK)
                        {
                            // Here the username is the display name and the email is saved as the
                            // login, unlike the login path, which passes the login as the email.
                            this.authorizeProcess(e.Username, e.Password, e.Email);
                            this.IsAuthorized = true;
                            ViewModelLocator.CreateAccount.notifyWindowToClose();
                            Reporter.Instance.UserCreatedAccountReport(e.Email);
                            Reporter.Instance.SignUpLoginEngageReport(e.Username, e.Email, Properties.Settings.Default.HighQuality.ToString(), Properties.Settings.Default.AutomaticMode, Utils.GetSelectedFolders(), Utils.GetStartupRegistryValue().ToString(), DateTime.Now.Date.ToString());
                        }
                        else
                        {
                            this.IsAuthorized = false;
                            // A non-empty email sends 400 and no-connection errors to the
                            // create-account window.
                            this.handleHttpError(this._lastHttpErrorStatus, e.Email);
                        }
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                };
                // Blocks until the window closes. The handlers above are attached first, so they
                // are live for the whole dialog.
                loginView.ShowDialog();
            }
            catch (Exception ex)
            {
                // Only the message is logged. The exception is not rethrown, so a failure to build
                // the window just leaves the user signed out.
                this._log.Error("authorize client failed - class ApiClient {0}", (object)ex.Message);
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await it. IsAuthorized is set by the callers
        /// right after this is called, usually before the device registration inside has finished.
        /// </summary>
        private async void authorizeProcess(String Username, String Password, String Email)
        {
            await this.RegisterDevice();
            // Saved as (Email, Password), which AutoAuthorize later reads back as Login and
            // Password.
            Settings.Default.User = new SavedUser(Email, Password).ToString();
            Settings.Default.Save();
            this.SetEmailForReporter(Email);
            Utils.OpenMainWindow();
            this._log.Info("Authorize number of cookies {0}", this._restClient.CookieContainer.Count);
            // Cookies are saved only when the container has some. With zero cookies the settings
            // keep their previous session.
            if (this._restClient.CookieContainer.Count <= 0)
                return;
            this.SaveCookiesToSettings();
        }

        private void handleHttpError(string HttpErrorMessage, string email)
        {
            // Takes the first run of three digits in the stored message. For example, a message
            // containing "401" becomes "401" and shows the invalid email or password text. A null
            // or digit-free message falls to the no-connection branches.
            if (Regex.Match(HttpErrorMessage ?? string.Empty, "[0-9]{3}").Success)
            {
                string statusCode = Regex.Match(HttpErrorMessage, "[0-9]{3}").Groups[0].Value;
                this._log.Info("autorize error code {0}", statusCode);
                switch (statusCode)
                {
                    // 400 is always reported on the create-account window as an address already in
                    // use, whichever window sent the request.
                    case "400":
                        ViewModelLocator.CreateAccount.notifyWindowToError(Resources.Email_address_already_in_use);
                        break;
                    case "401":
                    case "402":
                    case "403":
                    case "404":
                        ViewModelLocator.Login.notifyWindowToError(Resources.Invalid_Email_Or_Password);
                        break;
                    // Any other code, such as 500, is shown as no connection, on the login window
                    // when the email is empty and on the create-account window otherwise.
                    default:
                        if (string.IsNullOrEmpty(email))
                        {
                            ViewModelLocator.Login.notifyWindowToError(Resources.No_Connection);
                            break;
                        }
                        ViewModelLocator.CreateAccount.notifyWindowToError(Resources.No_Connection);
                        break;
                }
            }
            else if (string.IsNullOrEmpty(email))
                ViewModelLocator.Login.notifyWindowToError(Resources.No_Connection);
            else
                ViewModelLocator.CreateAccount.notifyWindowToError(Resources.No_Connection);
        }

        /// <summary>
        /// Never throws. Any failure, including a non-200 status, is logged, shown through
        /// AlmelioExceptionService and returned as default(T), which is null for reference types,
        /// so callers must check for null or let their own catch handle it.
        /// </summary>
        private async Task<T> ExecuteAsync<T>(RestRequest request) where T : new()
        {
            try
            {
                if (request == null)
                    throw new ArgumentNullException("Request");
                IRestResponse<T> response = await this._restClient.Execute<T>(request);
                // Anything but 200 counts as failure, including other 2xx codes. 408 becomes a
                // TimeoutException and every other code an HttpRequestException carrying the
                // status description.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    this._log.Error("Web api client request failed: {0}, status code: {1}", new object[] { response.StatusDescription, response.StatusCode.ToString() });
                    if (response.StatusCode == HttpStatusCode.RequestTimeout)
                        throw new TimeoutException(response.StatusDescription);
                    throw new HttpRequestException(response.StatusDescription);
                }
                return response.Data;
            }
            catch (Exception ex)
            {
                this._log.Error("Web api client request exception: ", (object)ex.GetBaseException());
                AlmelioExceptionService.Instance.ShowException(ex);
                return default(T);
            }
        }

        /// <summary>
        /// Blocking version: it waits on the task's Result and, unlike ExecuteAsync, rethrows. The
        /// same status rules apply, and the thrown exception's message is what the sign-in paths
        /// store for handleHttpError.
        /// </summary>
        private T Execute<T>(RestRequest request) where T : new()
        {
            try
            {
                if (request == null)
                    throw new ArgumentNullException("Request");
                IRestResponse<T> restResponse = this._restClient.Execute<T>(request).Result;

                this._log.Info("Response from server {0}", restResponse.StatusCode + " " + restResponse.ResponseUri);
                if (restResponse.StatusCode != HttpStatusCode.OK)
                {
                    this._log.Error("Web api client request failed: {0}, status code: {1}", new object[] { restResponse.StatusDescription, restResponse.StatusCode.ToString() });
                    if (restResponse.StatusCode == HttpStatusCode.RequestTimeout)
                        throw new TimeoutException(restResponse.StatusDescription);
                    throw new HttpRequestException(restResponse.StatusDescription);
                }
                return restResponse.Data;
            }
            catch (Exception ex)
            {
                this._log.Info("Response from server {0}", ex.Message);
                this._log.Error("Web api client request exception: ", (object)ex.GetBaseException());
                // Throws the base exception, so a failure wrapped in the AggregateException from
                // Result reaches callers as the inner exception. The retry policies can then match
                // WebException, HttpRequestException or TaskCanceledException.
                throw ex.GetBaseException();
            }
        }

        /// <summary>
        /// When the container holds more than two cookies, it is replaced by one rebuilt from
        /// settings with only the saved sessionid and csrftoken. For example, three cookies trigger
        /// a reload, while two or fewer, or a null container, leave it as it is.
        /// </summary>
        private void PreventSetSessionIdTwice()
        {
            if (this._restClient.CookieContainer == null || this._restClient.CookieContainer.Count <= 2)
                return;
            this._restClient.CookieContainer = this.GetCookiesFromSettings();
        }

        /// <summary>
        /// Synchronous login used by both sign-in paths. It returns the server's status, or FAIL
        /// with the error message stored when the request or parsing fails.
        /// </summary>
        public STATUS_VALUE AuthorizeUser(string login, string password)
        {
            try
            {
                this._log.Info("AuthorizeUser login: {0}", login);
                RestRequest request = new RestRequest("api/auth", HttpMethod.Post);
                request.AddParameter("username", login);
                request.AddParameter("password", password);
                Almelio.Desktop.BackgroundApp.WebApi.Objects.Status status = this.Execute<Almelio.Desktop.BackgroundApp.WebApi.Objects.Status>(request);
                if (status.status == STATUS_VALUE.OK)
                {
                    // The settings fetch is started but not awaited, so this returns while
                    // GetAllSettingsForAuthorizedUser is still running and will set IsAuthorized
                    // on its own.
                    Task.Run(async () =>
                    {
                        await this.GetAllSettingsForAuthorizedUser();
                    });
                }
                return status.status;
            }
            catch (Exception e)
            {
                this._log.Error("Authorize Failed:", e.Message);
                this._log.Error("Amount of cookies:", this._restClient.CookieContainer.Count.ToString());
                this._lastHttpErrorStatus = e.Message;
                return STATUS_VALUE.FAIL;
            }
        }

        /// <summary>
        /// Fetches device config, user settings, session id and themes in that order, and sets
        /// IsAuthorized to true only after all of them. Failures inside ExecuteAsync come back as
        /// null values rather than exceptions, and GetMovieTheme catches its own errors.
        /// </summary>
        private async Task GetAllSettingsForAuthorizedUser()
        {
            try
            {
                SingletonBase<DeviceInfoService>.Instance.DeviceConfig = await this.GetDeviceConf();
                SingletonBase<UserInfoService>.Instance.UserSettings = await this.GetUserSettings();
                // Read from the sessionid cookie. GetSessionId throws when that cookie or the
                // container is missing, which sends control to the catch and marks the client
                // unauthorized.
                SingletonBase<UserInfoService>.Instance.sessionId = this.GetSessionId();
                ThemesContext.Instance.ThemeDb = await this.GetMovieTheme();
                this.IsAuthorized = true;
            }
            catch (Exception ex)
            {
                this.IsAuthorized = false;
                this._lastHttpErrorStatus = ex.Message;
            }
        }

        public async Task<STATUS_VALUE> CreateAccount(string username, string password, string email)
        {
            try
            {
                this._log.Info("CreateAccount login: {0}, username: {1}", email, username);
                // Splits on single spaces: "Ann Marie Smith" gives first name "Ann" and last name
                // "Marie Smith", and "Ann" gives an empty last name. An empty username splits into
                // one empty part.
                List<string> nameParts = new List<string>(username.Split(' '));
                string firstName = "";
                string lastName = "";
                if (nameParts.Count == 1)
                    firstName = nameParts[0];
                else if (nameParts.Count > 1)
                {
                    firstName = nameParts[0];
                    nameParts.RemoveAt(0);
                    lastName = string.Join(" ", nameParts);
                }
                RestRequest request = new RestRequest("api/account/create", HttpMethod.Post);
                request.AddParameter("email", email);
                request.AddParameter("password1", password);
                request.AddParameter("first_name", firstName);
                request.AddParameter("last_name", lastName);
                // The full username is also sent unchanged as the referrer parameter.
                request.AddParameter("referrer", username);
                request.AddParameter("lang", CultureInfo.CurrentCulture.Name);
                // Blocking call inside an async method, so the calling thread waits here until the
                // server replies.
                Almelio.Desktop.BackgroundApp.WebApi.Objects.Status status = this.Execute<Almelio.Desktop.BackgroundApp.WebApi.Objects.Status>(request);
                this._log.Info("CreateAccount result: {0}", status.status);
                if (status.status == STATUS_VALUE.OK)
                    await this.GetAllSettingsForAuthorizedUser();
                return status.status;
            }
            catch (Exception ex)
            {
                this._log.Error("Create Account Failed:", ex.Message);
                this._log.Error("Amount of cookies:", this._restClient.CookieContainer.Count.ToString());
                // Stores the base exception's message, which handleHttpError later scans for a
                // three-digit status code.
                this._lastHttpErrorStatus = ex.GetBaseException().Message;
                return STATUS_VALUE.FAIL;
            }
        }

        public IEnumerable<Genre> GetGenres()
        {
            this._log.Info("GetGenres request for lang: {0} ", SingletonBase<DeviceInfoService>.Instance.Lang);
            RestRequest request = new RestRequest("api/musiclib/genres", HttpMethod.Get);
            request.AddParameter("lang", SingletonBase<DeviceInfoService>.Instance.Lang);
            // Throws when Execute fails, because there is no catch here.
            return this.Execute<Genres>(request).genres;
        }

        public void ConnectCode(string deviceCode)
        {
            this._log.Info("ConnectCode request code: {0} ", deviceCode);
            RestRequest request = new RestRequest("api/device/connect", HttpMethod.Post);
            request.AddParameter("device_code", deviceCode);
            // Blocks on the async call. A failed request leaves status null, which is logged as
            // FAIL.
            Almelio.Desktop.BackgroundApp.WebApi.Objects.Status status = this.ExecuteAsync<Almelio.Desktop.BackgroundApp.WebApi.Objects.Status>(request).Result;
            this._log.Info<STATUS_VALUE>("ConnectCode result: {0}", status != null ? status.status : STATUS_VALUE.FAIL);
        }

        public async Task<STATUS_VALUE> RegisterDevice()
        {
            try
            {
                this._log.Info("RegisterDevice request dev id: {0} ", SingletonBase<DeviceInfoService>.Instance.DevId);
                RestRequest request = new RestRequest("api/register_device", HttpMethod.Post);
                request.AddParameter("device_id", SingletonBase<DeviceInfoService>.Instance.DevId);
                request.AddParameter("open_uid", SingletonBase<DeviceInfoService>.Instance.OpenUid);
                request.AddParameter("timezone", SingletonBase<DeviceInfoService>.Instance.Timezone);
                request.AddParameter("token", SingletonBase<DeviceInfoService>.Instance.Token);
                request.AddParameter("type", SingletonBase<DeviceInfoService>.Instance.Type);
                request.AddParameter("lang", SingletonBase<DeviceInfoService>.Instance.Lang);
                // On failure ExecuteAsync returns null, so reading status throws, and the catch
                // turns that into FAIL with the message stored.
                Almelio.Desktop.BackgroundApp.WebApi.Objects.Status status = await this.ExecuteAsync<Almelio.Desktop.BackgroundApp.WebApi.Objects.Status>(request);
                
                this._log.Info<STATUS_VALUE>("RegisterDevice result: {0}", status.status);
                return status.status;
            }
            catch (Exception ex)
            {
                this._lastHttpErrorStatus = ex.Message;
                return STATUS_VALUE.FAIL;
            }
        }

        public STATUS_VALUE Logout()
        {
            try
            {
                this._log.Info("Logout request dev id: {0} ", SingletonBase<DeviceInfoService>.Instance.DevId);
                RestRequest request = new RestRequest("/api/logout", HttpMethod.Get);
                // The returned task is not awaited, so OK means only that the request was started,
                // not that the server accepted it.
                this._restClient.Execute<Almelio.Desktop.BackgroundApp.WebApi.Objects.Status>(request);
                return STATUS_VALUE.OK;
            }
            catch (Exception ex)
            {

                this._log.Error("UnregisterDevice fault response: {0}", (object)ex.Message);
                return STATUS_VALUE.FAIL;
            }
        }

        public void UnregisterDevice(bool needLogout = true)
        {
            try
            {
                this._log.Info("UnRegisterDevice request dev id: {0} ", SingletonBase<DeviceInfoService>.Instance.DevId);
                RestRequest request = new RestRequest("api/unregister_device", HttpMethod.Post);
                request.AddParameter("device_id", SingletonBase<DeviceInfoService>.Instance.DevId);
                request.AddParameter("open_uid", SingletonBase<DeviceInfoService>.Instance.OpenUid);
                request.AddParameter("timezone", SingletonBase<DeviceInfoService>.Instance.Timezone);
                request.AddParameter("token", SingletonBase<DeviceInfoService>.Instance.Token);
                // Sent as a number: true becomes 1 and false becomes 0.
                request.AddParameter("logout", Convert.ToInt16(needLogout));
                // Not awaited, so server errors are never seen by the catch below, which only
                // covers failures while building or starting the request.
                this._restClient.Execute<Almelio.Desktop.BackgroundApp.WebApi.Objects.Status>(request);
            }
            catch (Exception ex)
            {
                this._log.Error("UnregisterDevice fault response: {0}", (object)ex.Message);
            }
        }

        public async Task<string> GetDeviceCode()
        {
            this._log.Info("GetDeviceCode request");
            RestRequest request = new RestRequest("api/video/mine", HttpMethod.Post);
            request.AddParameter("sz", SingletonBase<DeviceInfoService>.Instance.DevId);
            // Returns null when ExecuteAsync failed, because of the null-conditional access.
            DeviceCode deviceCode = await this.ExecuteAsync<DeviceCode>(request);
            return deviceCode?.device_code;
        }

        public async Task<MyVideoResponse> GetMyMovies(MyVideosRequest req)
        {
            MyVideoResponse videoResponse;
            try
            {
                this._log.Info("GetMyMovies request device code {0}", req.device_code);
                RestRequest request = new RestRequest("api/video/mine", HttpMethod.Get);
                request.AddParameter("sz", req.sz);
                request.AddParameter("p", req.page);
                // Status values are sent as one comma-separated list, so for example [1, 3] is
                // sent as "1,3".
                request.AddParameter("sts", string.Join(",", req.sts.Select(x => x.ToString())));
                request.AddParameter("device_code", req.device_code);
                request.AddParameter("with_drafts", req.with_drafts);
                MyVideoResponse myVideoResponse = await this.ExecuteAsync<MyVideoResponse>(request);
                // A FAIL reply gives null. A null response from a failed request throws when
                // status is read, and the catch below logs and rethrows it.
                videoResponse = myVideoResponse.status == STATUS_VALUE.FAIL ? (MyVideoResponse)null : myVideoResponse;
            }
            catch (Exception ex)
            {
                this._log.Error("GetMyMovies exception: ", (object)ex);
                throw ex;
            }
            return videoResponse;
        }

        public async Task<DeviceConfiguration> GetDeviceConf()
        {
            this._log.Info("GetDeviceConf request");
            return await this.ExecuteAsync<DeviceConfiguration>(new RestRequest("api/device_conf", HttpMethod.Get));
        }

        public async Task<UserSettings> GetUserSettings()
        {
            this._log.Info("GetUserSettings request");
            return await this.ExecuteAsync<UserSettings>(new RestRequest("api/account/settings", HttpMethod.Get));
        }

        /// <summary>
        /// Returns the new session's vsid, or 0 when the server does not answer OK. Callers use 0
        /// to mean no session.
        /// </summary>
        public long StartVideoSession(bool isAuthomatic = false)
        {
            this._log.Info("StartVideoSession request");
            RestRequest request = new RestRequest("api/video/upload/start", HttpMethod.Post);
            request.AddParameter("with_drafts", 1);
            // Automatic uploads also send the device id and the daylight name of the local time
            // zone.
            if (isAuthomatic)
            {
                request.AddParameter("automatic", 1);
                request.AddParameter("device_id", SingletonBase<DeviceInfoService>.Instance.DevId);
                request.AddParameter("tz", TimeZone.CurrentTimeZone.DaylightName);
            }
            Almelio.Desktop.BackgroundApp.WebApi.Objects.VideoSession videoSession = this.Execute<Almelio.Desktop.BackgroundApp.WebApi.Objects.VideoSession>(request);
            if (videoSession.status != STATUS_VALUE.OK)
                return 0;
            // Starting a session may add cookies. Trimming the container back to the saved pair
            // afterwards keeps later upload calls on the saved session.
            this.PreventSetSessionIdTwice();
            return videoSession.Vsid;
        }

        public STATUS_VALUE MakeVideoSession(long vsid)
        {
            try
            {
                this._log.Info("MakeVideoSession request");
                RestRequest request = new RestRequest("api/video/upload/make", HttpMethod.Post);
                request.AddParameter("vsid", vsid);
                // Finishes the session opened by StartVideoSession, and any failure is returned as
                // FAIL.
                return this.Execute<Almelio.Desktop.BackgroundApp.WebApi.Objects.Status>(request).status;
            }
            catch (Exception ex)
            {
                this._log.Error("MakeVideoSession exception:", ex);
                return STATUS_VALUE.FAIL;
            }
        }

        public STATUS_VALUE CancelVideoSession(long vsid)
        {
            try
            {
                this._log.Info("CancelVideoSession request");
                RestRequest request = new RestRequest("api/video/upload/cancel", HttpMethod.Post);
                // The force flag is always sent, so the server is asked to cancel the session in
                // every case.
                request.AddParameter("force", 1, ParameterType.GetOrPost);
                request.AddParameter("vsid", vsid);
                return this.Execute<Almelio.Desktop.BackgroundApp.WebApi.Objects.Status>(request).status;
            }
            catch (Exception ex)
            {
                this._log.Error("CancelVideoSession exception:", ex);
                return STATUS_VALUE.FAIL;
            }
        }

        /// <summary>
        /// Announces one source file of the session. The same request object is reused on every
        /// retry attempt.
        /// </summary>
        public UploadSourceResponse UploadSourceVideo(UploadSource src)
        {
            this._log.Info("UploadSourceVideo session request");
            RestRequest request = new RestRequest("api/video/upload/video", HttpMethod.Post);
            request.AddParameter("vsid", src.Vsid);
            request.AddParameter("order", src.order);
            request.AddParameter("file_name", src.file_name);
            request.AddParameter("file_size", src.file_size);
            request.AddParameter("chunk_size", src.chunk_size);
            request.AddParameter("duration", src.duration);
            request.AddParameter("fps", src.fps);
            request.AddParameter("width", src.width);
            request.AddParameter("height", src.height);
            request.AddParameter("no_video_info", src.no_video_info);
            var retryTimeout = 0;
            // Each listed exception type may be retried up to four times. Any other exception, or
            // the last failure after the retries run out, goes to the caller, because this method
            // has no catch.
            return Retry.On<WebException>().For(UPLOAD_RETRY_COUNT).AndOn<HttpRequestException>().For(UPLOAD_RETRY_COUNT).AndOn<TaskCanceledException>().For(UPLOAD_RETRY_COUNT).With(context =>
            {
                // The first attempt waits 0 ms and each later one 30000 ms longer than the one
                // before: 0, 30000, 60000 and so on.
                Thread.Sleep(retryTimeout);
                retryTimeout += UPLOAD_RETRY_TIMEOUT;
                return Execute<UploadSourceResponse>(request);
            }).Value;
        }

        /// <summary>
        /// Same retry and back-off as UploadSourceVideo, but it posts to the soundtrack endpoint
        /// and sends device_id instead of no_video_info.
        /// </summary>
        public UploadSourceResponse UploadAudioTrack(UploadSource src)
        {
            this._log.Info("UploadSourceVideo session request");
            RestRequest request = new RestRequest("api/video/upload/soundtrack", HttpMethod.Post);
            request.AddParameter("vsid", src.Vsid);
            request.AddParameter("order", src.order);
            request.AddParameter("device_id", src.device_id);
            request.AddParameter("file_name", src.file_name);
            request.AddParameter("file_size", src.file_size);
            request.AddParameter("chunk_size", src.chunk_size);
            request.AddParameter("duration", src.duration);
            request.AddParameter("fps", src.fps);
            request.AddParameter("width", src.width);
            request.AddParameter("height", src.height);
            var retryTimeout = 0;
            return Retry.On<WebException>().For(UPLOAD_RETRY_COUNT).AndOn<HttpRequestException>().For(UPLOAD_RETRY_COUNT).AndOn<TaskCanceledException>().For(UPLOAD_RETRY_COUNT).With(context =>
            {
                Thread.Sleep(retryTimeout);
                retryTimeout += UPLOAD_RETRY_TIMEOUT;
                return Execute<UploadSourceResponse>(request);
            }).Value;
        }

        public string DeleteSourceVideo(string tailHash)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Uploads a chunk in two requests inside one retry policy. The first request asks the API
        /// where to send the chunk, and the second posts the bytes there as multipart. A retry
        /// repeats both steps.
        /// </summary>
        public STATUS_VALUE UploadChunk(Almelio.Desktop.BackgroundApp.WebApi.Objects.Chunk chunk)
        {
            try
            {
                if (chunk == null)
                    throw new ArgumentNullException("chunk");
                this._log.Info("UploadChunk request");
                var retryTimeout = 0;
                return Retry.On<WebException>().For(UPLOAD_RETRY_COUNT).AndOn<HttpRequestException>().For(UPLOAD_RETRY_COUNT).AndOn<TaskCanceledException>().For(UPLOAD_RETRY_COUNT).With(context =>
                {
                    // The info request is rebuilt on every attempt, so no parameters from an
                    // earlier try are carried over.
                    RestRequest request = new RestRequest("api/video/upload/chunk", HttpMethod.Post);
                    request.AddParameter("vsid", chunk.Vsid);
                    request.AddParameter("hash", chunk.hash);
                    request.AddParameter("chunk_size", chunk.chunk_size);
                    request.AddParameter("file_size", chunk.file_size);
                    request.AddParameter("chunks_num", chunk.chunks_num);
                    request.AddParameter("chunk_index", chunk.chunk_index);
                    request.AddParameter("v3_protocol", chunk.v3_protocol);
                    Thread.Sleep(retryTimeout);
                    retryTimeout += UPLOAD_RETRY_TIMEOUT;
                    Almelio.Desktop.BackgroundApp.WebApi.Objects.Chunkv3Response chunkv3Response = this.Execute<Almelio.Desktop.BackgroundApp.WebApi.Objects.Chunkv3Response>(request);
                    if (chunkv3Response.status == STATUS_VALUE.OK)
                    {
                        // The upload target URL comes from the info reply, not from the service
                        // URL, although it is sent through the same client.
                        RestRequest req = new RestRequest(chunkv3Response.upload_url, HttpMethod.Post);
                        req.ContentCollectionMode = ContentCollectionMode.MultiPartForFileParameters;
                        // Form fields are added in the order the ordering list gives. For example,
                        // "a,b" adds a, then b, then the file. A key missing from upload_params
                        // throws, and the outer catch returns FAIL.
                        foreach (string key in chunkv3Response.ordering.Split(','))
                            req.AddParameter(key, chunkv3Response.upload_params[key]);
                        // The file part is always named FILE and is added after all listed fields.
                        req.AddFile(FileParameter.Create("FILE", chunk.FILE, chunk.file_name));
                        return Execute<Almelio.Desktop.BackgroundApp.WebApi.Objects.Status>(req).status;
                    }
                    // A non-OK info reply returns FAIL at once, without a retry.
                    this._log.Error("UploadChunk info failed");
                    return STATUS_VALUE.FAIL;
                }).Value;
            }
            catch (Exception ex)
            {
                this._log.Error("UploadChunk exception: ", ex);
                return STATUS_VALUE.FAIL;
            }
        }

        public STATUS_VALUE AddVideoMetadata(Almelio.Desktop.BackgroundApp.WebApi.Objects.VideoMetadata meta)
        {
            try
            {
                this._log.Info("AddVideoMetadata request");
                RestRequest request = new RestRequest("api/video/upload/meta", HttpMethod.Post);
                request.AddParameter("vsid", meta.Vsid);
                request.AddParameter("theme_id", meta.theme_id);
                request.AddParameter("video_title", meta.video_title);
                // An audio track id of "0" leaves the parameter out of the request. Any other
                // value, null included, is sent.
                if (meta.audio_track_id != "0")
                {
                    request.AddParameter("audio_track_id", meta.audio_track_id);
                }
                return this.Execute<Almelio.Desktop.BackgroundApp.WebApi.Objects.Status>(request).status;
            }
            catch (Exception ex)
            {
                this._log.Error("AddVideoMetadata exception: ", ex);
                return STATUS_VALUE.FAIL;
            }
        }

        public string UploadSketch(Almelio.Desktop.BackgroundApp.WebApi.Objects.Sketch sketch)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the server's status when it is OK and null for any other status. An exception,
        /// including a null response from a failed request, gives a FAIL status with session_status
        /// DONE.
        /// </summary>
        public async Task<VideoStatus> CheckVideoStatus(long vsid)
        {
            try
            {
                this._log.Info("CheckVideoStatus request vsid {0}", vsid);
                RestRequest request = new RestRequest("/api/video/check", HttpMethod.Get);
                request.AddParameter("vsid", vsid);
                request.AddParameter("with_drafts", 1);
                VideoStatus videoStatus = await this.ExecuteAsync<VideoStatus>(request);
                if (videoStatus.status != STATUS_VALUE.OK)
                    this._log.Error("CheckVideoStatus error: {0}", videoStatus.error);
                return videoStatus.status == STATUS_VALUE.OK ? videoStatus : null;
            }
            catch (Exception ex)
            {
                this._log.Error("CheckVideoStatus exception", ex);
                return new VideoStatus()
                {
                    status = STATUS_VALUE.FAIL,
                    session_status = VIDEO_STATUS.DONE
                };
            }
        }

        /// <summary>
        /// Copies the reply's fields into a VideoItem when the reply is OK. A failed request or a
        /// non-OK status gives null after logging the reply's error, if any.
        /// </summary>
        public async Task<VideoItem> GetMovie(string hash)
        {
            this._log.Info("GetMyMovie request hash {0}", hash);
            RestRequest request = new RestRequest("api/video/" + hash, HttpMethod.Get);
            MySingleMovieResponse singleMovieResponse = await this.ExecuteAsync<MySingleMovieResponse>(request);
            if (singleMovieResponse != null && singleMovieResponse.status == STATUS_VALUE.OK)
                return new VideoItem()
                {
                    vsid = singleMovieResponse.vsid,
                    hash = singleMovieResponse.hash,
                    title = singleMovieResponse.title,
                    thumb = singleMovieResponse.thumb,
                    thumb_portrait = singleMovieResponse.thumb_portrait,
                    thumb_landscape = singleMovieResponse.thumb_landscape,
                    url = singleMovieResponse.url,
                    date = singleMovieResponse.date
                };
            this._log.Error("GetMyMovie error: {0}", singleMovieResponse?.error);
            return null;
        }

        public async Task<STATUS_VALUE> DeleteMovie(string hash)
        {
            STATUS_VALUE result;
            try
            {
                this._log.Info("Delete movie request hash {0}", hash);
                RestRequest request = new RestRequest("api/video/del", HttpMethod.Post);
                request.AddParameter("hash", hash);
                Almelio.Desktop.BackgroundApp.WebApi.Objects.Status status = await this.ExecuteAsync<Almelio.Desktop.BackgroundApp.WebApi.Objects.Status>(request);
                // A null response from a failed request throws here, and the catch maps it to
                // FAIL.
                result = status.status;
            }
            catch (Exception ex)
            {
                this._log.Error("DeleteMovie exception: ", (object)ex);
                result = STATUS_VALUE.FAIL;
            }
            return result;
        }

        public async Task<List<Theme>> GetMovieTheme()
        {
            List<Theme> list;
            try
            {
                this._log.Info("GetMovieTheme request begin");
                RestRequest request = new RestRequest("api/musiclib/themes", HttpMethod.Get);
                request.AddParameter("lang", CultureInfo.CurrentCulture.Name);
                ThemeResponse themeResponse = await this.ExecuteAsync<ThemeResponse>(request);
                this._log.Info("GetMovieTheme request end");
                // A FAIL reply, a null response or any exception all give null.
                // GetAllSettingsForAuthorizedUser stores that result as the theme list as it is.
                list = themeResponse.status == STATUS_VALUE.OK ? themeResponse.themes.ToList<Theme>() : null;
            }
            catch (Exception ex)
            {
                this._log.Error("GetMovieTheme exception: ", (object)ex);
                list = null;
            }
            return list;
        }

        public async Task<List<Track>> GetTrackByTheme(string themeId)
        {
            List<Track> list;
            try
            {
                this._log.Info("GetTrackByTheme id  {0} request begin", themeId);
                RestRequest request = new RestRequest("api/musiclib/theme/" + themeId, HttpMethod.Get);
                request.AddParameter("lang", CultureInfo.CurrentCulture.Name);
                TrackResponseByTheme byThemeResponse = await this.ExecuteAsync<TrackResponseByTheme>(request);
                // Takes the tracks of the first theme in the reply only. An empty theme array
                // throws and gives null.
                list = byThemeResponse.status == STATUS_VALUE.OK ? byThemeResponse.theme[0].track.ToList<Track>() : null;
            }
            catch (Exception ex)
            {
                this._log.Error("GetTrackByTheme exception: ", (object)ex);
                list = null;
            }
            return list;
        }

        public IList<Track> GetTrackByGenre(string genreId)
        {
            try
            {
                this._log.Info("GetTrackByGenre request begin");
                RestRequest request = new RestRequest("api/musiclib/genre/" + genreId, HttpMethod.Get);
                request.AddParameter("lang", CultureInfo.CurrentCulture.Name);
                // Blocking version that takes the first genre's tracks. Failures are logged and
                // null is returned.
                IList<Track> list = new List<Track>(this.Execute<Almelio.Desktop.BackgroundApp.WebApi.Objects.TrackResponseByGenre>(request).genre[0].track);
                this._log.Info("GetTrackByGenre request end: {0} tracks", list.Count);
                return list;
            }
            catch (Exception ex)
            {
                this._log.Error("Problem in api client with GetTrackByGenre ->" + ex.Message);
            }
            return null;
        }

        public async Task<STATUS_VALUE> CreateVideoAlbumForPC()
        {
            STATUS_VALUE result;
            try
            {
                RestRequest request = new RestRequest("api/album/create", HttpMethod.Post);
                // Always sends the fixed title "PC".
                request.AddParameter("title", "PC");
                Almelio.Desktop.BackgroundApp.WebApi.Objects.Status status = await this.ExecuteAsync<Almelio.Desktop.BackgroundApp.WebApi.Objects.Status>(request);
                result = status.status;
            }
            catch (Exception ex)
            {
                this._log.Info("exception in ApiClient - method Create VideoAlbum->{0}", ex.Message);
                result = STATUS_VALUE.FAIL;
            }
            return result;
        }

        public async Task<IList<Album>> GetVideoAlbums()
        {
            IList<Album> albumList;
            try
            {
                RestRequest request = new RestRequest("api/album/mine", HttpMethod.Get);
                AlbumResponse albumResponse = await this.ExecuteAsync<AlbumResponse>(request);
                // Copies the albums into a new list. A null response or album array throws and
                // gives null.
                albumList = new List<Album>(albumResponse.albums);
            }
            catch (Exception ex)
            {
                this._log.Info("exception in ApiClient, method GetVideoAlbums {0}", ex.Message);
                albumList = null;
            }
            return albumList;
        }

        public async Task<IList<VideoItem>> GetVideosFromAlbum(string albumHash)
        {
            IList<VideoItem> videoItemList;
            try
            {
                RestRequest request = new RestRequest("api/album/" + albumHash, HttpMethod.Get);
                VideoFromAlbumResponse albumResponse = await this.ExecuteAsync<VideoFromAlbumResponse>(request);
                // Same pattern as GetVideoAlbums. The album hash is appended to the path as it is.
                videoItemList = new List<VideoItem>(albumResponse.videos);
            }
            catch (Exception ex)
            {
                this._log.Info("exception in ApiClient, method GetVideosFromAlbum {0}", ex.Message);
                videoItemList = null;
            }
            return videoItemList;
        }

        public STATUS_VALUE AddMovieToAlbum(string albumHash, string videoHash)
        {
            try
            {
                this._log.Info("album hash {0}", albumHash);
                RestRequest request = new RestRequest("api/album/add/" + albumHash, HttpMethod.Post);
                request.AddParameter("video_hash", videoHash);
                return this.Execute<Almelio.Desktop.BackgroundApp.WebApi.Objects.Status>(request).status;
            }
            catch (Exception ex)
            {
                this._log.Info("exception in ApiClient, method AddMovieToAlbum {0}", ex.Message);
                return STATUS_VALUE.FAIL;
            }
        }

        /// <summary>
        /// Reads the sessionid cookie for the service URL. It throws when the container is null or
        /// holds no such cookie.
        /// </summary>
        public string GetSessionId()
        {
            return this._restClient.CookieContainer.GetCookies(this._serviceUrl)["sessionid"].Value.ToString();
        }

        /// <summary>
        /// Builds a container from the saved sessionid and csrftoken cookies, but only when a
        /// session id is stored. It returns null when none is stored or when loading fails.
        /// </summary>
        private CookieContainer GetCookiesFromSettings()
        {
            try
            {
                CookieContainer cookieContainer = new CookieContainer();
                if (!string.IsNullOrEmpty(Properties.Settings.Default.SessionId))
                {
                    cookieContainer.Add(SavedCookies.GetSavedCookie("sessionid"));
                    cookieContainer.Add(SavedCookies.GetSavedCookie("csrftoken"));
                    this._log.Info("get cookies");
                    return cookieContainer;
                }
            }
            catch (Exception ex)
            {
                this._log.Error("GetCookiesFromSettings exception: ", ex);
                return null;
            }
            return null;
        }

        /// <summary>
        /// Saves both session cookies for the service URL. authorizeProcess calls this only after
        /// checking that the container holds at least one cookie.
        /// </summary>
        private void SaveCookiesToSettings()
        {
            this._log.Info("Save cookies");
            SavedCookies.SaveCookie(this._restClient.CookieContainer.GetCookies(this._serviceUrl)["sessionid"]);
            SavedCookies.SaveCookie(this._restClient.CookieContainer.GetCookies(this._serviceUrl)["csrftoken"]);
        }

        /// <summary>
        /// Calls the REST client directly instead of Execute, so the status code is not checked and
        /// the parsed Data is returned whatever the status. Only an exception gives an UpdateData
        /// with FAIL.
        /// </summary>
        public async Task<UpdateData> CheckUpdate(string clientVersion = "", string lang = "")
        {
            UpdateData updateData;
            try
            {
                this._log.Info("CheckUpdate {0}", clientVersion);
                RestRequest request = new RestRequest("api/windows/ver", HttpMethod.Get);
                // Empty arguments are left out, so with the default values the request carries no
                // query parameters.
                if (!string.IsNullOrEmpty(clientVersion))
                    request.AddParameter("client_ver", clientVersion);
                if (!string.IsNullOrEmpty(lang))
                    request.AddParameter("lang", lang);
                IRestResponse<UpdateData> restResponse = await this._restClient.Execute<UpdateData>(request);
                updateData = restResponse.Data;
            }
            catch (Exception ex)
            {
                this._log.Info("exception in ApiClient, method CheckUpdate {0}", ex.Message);
                updateData = new UpdateData() { status = STATUS_VALUE.FAIL };
            }
            return updateData;
        }
    }
}
