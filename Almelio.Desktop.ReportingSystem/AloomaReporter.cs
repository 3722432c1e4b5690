/*
 * Sends analytics events over HTTP. Each public Send method builds one report object and passes it
 * to SendReport, which stamps the current user_hash onto it and posts it as a JSON body through a
 * single shared REST client. Any failure is caught and becomes false, never an exception. Most
 * senders are async void, so callers can neither await them nor see the outcome; only
 * SendInstallReport and SendExitReport return Task<bool>. The exit path goes through
 * SendReportOnExit instead, which leaves user_hash untouched and accepts only 200 OK.
 */
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using RestSharp.Portable;

namespace Almelio.Desktop.ReportingSystem
{
    public sealed class AloomaReporter : IReporter
    {
        /// <summary>
        /// One client instance serves every request, so all reports share its base address, with
        /// Token added as the resource path per request.
        /// </summary>
        private IRestClient restClient = new RestClient("https://almelio.alooma.io/rest");
        internal readonly string Token = "YOUR_ALOOMA_TOKEN";
        /// <summary>
        /// Read at send time, not at construction, so changing it affects only reports sent
        /// afterwards; if it is null, reports go out with a null hash.
        /// </summary>
        public string user_hash { get; set; }

        public AloomaReporter()
        {
          
        }

        /// <summary>
        /// The result is response.IsSuccess, so any status the library treats as success counts.
        /// Network, serialization or request-building exceptions are all caught and turn into
        /// false.
        /// </summary>
        internal async Task<bool> SendReport(IReport report)
        {
            try
            {
                // This overwrites the hash already on the caller's report object, so a report
                // reused after sending keeps this value.
                report.user_hash = user_hash;
                // Token is the resource, appended to the client's base address, so every report
                // goes to the same path.
                var request = new RestRequest(Token, HttpMethod.Post);
                request.AddParameter("application/json", report, ParameterType.RequestBody);
                IRestResponse response = await restClient.Execute(request);
                return response.IsSuccess;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike SendReport, this does not copy user_hash onto the report, and it counts only an
        /// exact 200. For example, a 204 reply gives false here, although IsSuccess would be true.
        /// </summary>
        async Task<bool> SendReportOnExit(IReport report)
        {
            bool successfullyShareReport = false;
            try
            {
                var request = new RestRequest(Token, HttpMethod.Post);
                request.AddParameter("application/json", report, ParameterType.RequestBody);
                IRestResponse response = await restClient.Execute(request);
                successfullyShareReport = (response.StatusCode == HttpStatusCode.OK);
            }
            catch
            {
            }
            return successfullyShareReport;
        }


        /// <summary>
        /// This is the only install-related sender whose caller can await the outcome and branch on
        /// it.
        /// </summary>
        public async Task<bool> SendInstallReport(InstallState operation)
        {
           return await SendReport(new InstalltReport(operation));
        }

        /// <summary>
        /// As in the other async void senders, SendReport already catches every exception, so
        /// nothing escapes to the caller. Its bool result is simply discarded.
        /// </summary>
        public async void SendShowOnboardingReport(OnboardingType type)
        {
            await this.SendReport(new ShowFootageScreenReport(type));
        }

        public async void SendUserParameterModifiedReport(string user_parameter, string old_value, string new_value)
        {
            await this.SendReport(new UserParameterModifiedReport(user_parameter, old_value, new_value));
        }

        public async void SendShowFootageScreenReport(OnboardingType type)
        {
            await this.SendReport(new ShowFootageScreenReport(type));

        }

        public async void SendShowScreenReport(ScreenName screen)
        {
            await this.SendReport(new ShowScreenReport(screen));
        }

        public async void SendShowSignUpReport(ScreenName screen)
        {
            await this.SendReport(new ShowSignUpReport(screen));
        }

        public async void SendShowLoginReport(ScreenName screen)
        {
            await this.SendReport(new ShowLoginReport(screen));
        }

        public async void SendScanCompletedReport(ScanningType type, string screen, int num_events)
        {
            await this.SendReport(new ScanCompletedReport(type, screen, num_events));
        }

        public async void SendEventsScreenReport(EventsScreenEvent @event, int num_events)
        {
            await this.SendReport(new EventsScreenReport(@event, num_events));
        }

        public async void SendShowFootageReport(SessionFlow flow)
        {
            await this.SendReport(new ShowFootageReport(flow));
        }
        
        public async void SendShowThemesMusicReport(ShowThemesMusicEvent @event, SessionFlow flow, ScreenName screen, string session_id)
        {
            await this.SendReport(new ShowThemesMusicReport(@event, flow, screen, session_id));
        }

        public async void SendSelectOrPreviewThemeReport(ThemeMusicSummaryEvents @event, SessionFlow flow, string theme, string session_id)
        {
            await this.SendReport(new SelectOrPreviewThemeReport(@event, flow, theme, session_id));
        }

        public async void SendSelectOrPreviewMusicReport(ThemeMusicSummaryEvents @event, SessionFlow flow, string theme, string theme_id, string track_id, string session_id)
        {
            await this.SendReport(new SelectOrPreviewMusicReport(@event, flow, theme, theme_id, track_id, session_id));
        }

        public async void SendShowSummaryOrEnterTitleReport(ThemeMusicSummaryEvents @event, SessionFlow flow, string theme, string theme_id, string track_id, string session_id)
        {
            await this.SendReport(new ShowSummaryOrEnterTitleReport(@event, flow, theme, theme_id, track_id, session_id));
        }

        public async void SendShowPlayMovieScreenReport(string vsid)
        {
            await this.SendReport(new ShowPlayMovieScreenReport(vsid));
        }

        public async void SendPlayMovieReport(PlayType type, int time_viewed_sec, string vsid)
        {
            await this.SendReport(new PlayMovieReport(type, time_viewed_sec, vsid));
        }
        public async void SendPressDownloadReport(string vsid)
        {
            await this.SendReport(new PressDownloadReport(vsid));
        }

        public async void SendShowPremiumAlertReport(string type, PremiumEvent @event)
        {
            await this.SendReport(new ShowPremiumAlertReport(type, @event));
        }

        public async Task<bool> SendExitReport()
        {
            var result = new TaskCompletionSource<bool>();
            // StartNew with an async lambda yields a Task<Task>. Awaiting it waits only until the
            // lambda reaches its first await, not until the send finishes, so the real outcome has
            // to come from the completion source.
            await Task.Factory.StartNew(async () =>
            {
                var successfullyShareReport = await this.SendReportOnExit(new ExitReport());
                // Each branch sets the source exactly once, and the lambda cannot throw because
                // SendReportOnExit catches everything, so the awaited task below always receives a
                // value.
                if (successfullyShareReport)
                    result.TrySetResult(true);
                else
                    result.TrySetResult(false);
            });

            // Awaiting the completion source leaves the calling thread free until it holds a value.
            // The value is true only when SendReportOnExit saw 200 OK.
            return await result.Task;
        }
        
        public async void SendErrorReport(string type, string details)
        {
            await this.SendReport(new ErrorReport(type, details));
        }

        public async void SendUninstallStartReport()
        {
            await this.SendReport(new UninstallStartReport());
        }

        public async void SendUninstallCompleteReport()
        {
            await this.SendReport(new UninstallCompleteReport());
        }

        public async void SendShowDeviceDetectedAlertReport(DeviceDetectedFlow flow)
        {
            await this.SendReport(new ShowDeviceDetectedAlertReport(flow));
        }

        public async void SendPressAlertReport(PressAlertElement element)
        {
            await this.SendReport(new PressAlertReport(element));
        }

        public async void SendImportMediaStartReport(ImportFlow flow)
        {
            await this.SendReport(new ImportMediaStartReport(flow));
        }

        /// <summary>
        /// The counts go into the report unchanged. Nothing here checks them, so zero or negative
        /// values are sent as given.
        /// </summary>
        public async void SendImportMediaDoneReport(ImportFlow flow, int num_photos, int num_videos)
        {
            await this.SendReport(new ImportMediaDoneReport(flow, num_photos, num_videos));
        }

        /// <summary>
        /// Like every other fire-and-forget sender, this gives the caller no way to tell whether
        /// the event reached the server.
        /// </summary>
        public async void SendForegroundReport(ForegroundEventType type, ScreenName screen)
        {
            await this.SendReport(new ForegroundReport(type, screen));
        }
    }
}
