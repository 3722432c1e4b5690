using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using RestSharp.Portable;

namespace Almelio.Desktop.ReportingSystem
{
    /// <summary>
    /// Each Send method builds one report and posts it to the REST endpoint. Network and
    /// serialization failures are swallowed, so no reporting call throws to the app.
    /// </summary>
    public sealed class AloomaReporter : IReporter
    {
        private IRestClient restClient = new RestClient("https://almelio.alooma.io/rest");
        internal readonly string Token = "YOUR_ALOOMA_TOKEN";
        public string user_hash { get; set; }

        public AloomaReporter()
        {
          
        }

        /// <summary>
        /// Shared send path for every report except exit. It returns false on any exception as well
        /// as on an unsuccessful response, so callers only ever see true or false.
        /// </summary>
        internal async Task<bool> SendReport(IReport report)
        {
            try
            {
                // Stamps the current hash onto the report, replacing any value the report already
                // held. If user_hash was never set, null is sent.
                report.user_hash = user_hash;
                // The token is used as the resource path, so it is appended to the client's base
                // URL for every post.
                var request = new RestRequest(Token, HttpMethod.Post);
                // The report object itself is the JSON body, so its public members are the wire
                // fields.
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
        /// Exit variant: unlike SendReport, it does not stamp user_hash, and only an exact 200 OK
        /// counts as success; any other 2xx status yields false.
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
        /// Only install and exit return Task&lt;bool&gt;, so their callers can wait for and check
        /// delivery. Every other method is async void and cannot be awaited or observed.
        /// </summary>
        public async Task<bool> SendInstallReport(InstallState operation)
        {
           var report = new InstalltReport(operation);
           return await SendReport(report);
        }

        /// <summary>
        /// Fire-and-forget: the caller resumes at the first await and never learns the outcome.
        /// </summary>
        public async void SendShowOnboardingReport(OnboardingType type)
        {
            var s = new ShowFootageScreenReport(type);
            await this.SendReport(s);
        }

        public async void SendUserParameterModifiedReport(string user_parameter, string old_value, string new_value)
        {
            var s = new UserParameterModifiedReport(user_parameter, old_value, new_value);
            await this.SendReport(s);
        }

        public async void SendShowFootageScreenReport(OnboardingType type)
        {
            var s = new ShowFootageScreenReport(type);
            await this.SendReport(s);

        }

        public async void SendShowScreenReport(ScreenName screen)
        {
            var s = new ShowScreenReport(screen);
            await this.SendReport(s);
        }

        public async void SendShowSignUpReport(ScreenName screen)
        {
            var s = new ShowSignUpReport(screen);
            await this.SendReport(s);
        }

        public async void SendShowLoginReport(ScreenName screen)
        {
            var s = new ShowLoginReport(screen);
            await this.SendReport(s);
        }

        public async void SendScanCompletedReport(ScanningType type, string screen, int num_events)
        {
            var s = new ScanCompletedReport(type, screen, num_events);
            await this.SendReport(s);
        }

        public async void SendEventsScreenReport(EventsScreenEvent @event, int num_events)
        {
            var s = new EventsScreenReport(@event, num_events);
            await this.SendReport(s);
        }

        public async void SendShowFootageReport(SessionFlow flow)
        {
            var s = new ShowFootageReport(flow);
            await this.SendReport(s);
        }
        
        public async void SendShowThemesMusicReport(ShowThemesMusicEvent @event, SessionFlow flow, ScreenName screen, string session_id)
        {
            var s = new ShowThemesMusicReport(@event, flow, screen, session_id);
            await this.SendReport(s);
        }

        public async void SendSelectOrPreviewThemeReport(ThemeMusicSummaryEvents @event, SessionFlow flow, string theme, string session_id)
        {
            var s = new SelectOrPreviewThemeReport(@event, flow, theme, session_id);
            await this.SendReport(s);
        }

        public async void SendSelectOrPreviewMusicReport(ThemeMusicSummaryEvents @event, SessionFlow flow, string theme, string theme_id, string track_id, string session_id)
        {
            var s = new SelectOrPreviewMusicReport(@event, flow, theme, theme_id, track_id, session_id);
            await this.SendReport(s);
        }

        public async void SendShowSummaryOrEnterTitleReport(ThemeMusicSummaryEvents @event, SessionFlow flow, string theme, string theme_id, string track_id, string session_id)
        {
            var s = new ShowSummaryOrEnterTitleReport(@event, flow, theme, theme_id, track_id, session_id);
            await this.SendReport(s);
        }

        public async void SendShowPlayMovieScreenReport(string vsid)
        {
            var s = new ShowPlayMovieScreenReport(vsid);
            await this.SendReport(s);
        }

        /// <summary>
        /// time_viewed_sec is sent as supplied, in whole seconds.
        /// </summary>
        public async void SendPlayMovieReport(PlayType type, int time_viewed_sec, string vsid)
        {
            var s = new PlayMovieReport(type, time_viewed_sec, vsid);
            await this.SendReport(s);
        }
        public async void SendPressDownloadReport(string vsid)
        {
            var s = new PressDownloadReport(vsid);
            await this.SendReport(s);
        }

        public async void SendShowPremiumAlertReport(string type, PremiumEvent @event)
        {
            var s = new ShowPremiumAlertReport(type, @event);
            await this.SendReport(s);
        }

        /// <summary>
        /// Runs the send on a factory task and hands the outcome back through a
        /// TaskCompletionSource. This lets the exit path read a plain bool.
        /// </summary>
        public async Task<bool> SendExitReport()
        {
            var result = new TaskCompletionSource<bool>();
            await Task.Factory.StartNew(async () =>
            {
                var s = new ExitReport();
                var successfullyShareReport = await this.SendReportOnExit(s);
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
            var s = new ErrorReport(type, details);
            await this.SendReport(s);
        }

        public async void SendUninstallStartReport()
        {
            var s = new UninstallStartReport();
            await this.SendReport(s);
        }

        public async void SendUninstallCompleteReport()
        {
            var s = new UninstallCompleteReport();
            await this.SendReport(s);
        }

        public async void SendShowDeviceDetectedAlertReport(DeviceDetectedFlow flow)
        {
            var s = new ShowDeviceDetectedAlertReport(flow);
            await this.SendReport(s);
        }

        public async void SendPressAlertReport(PressAlertElement element)
        {
            var s = new PressAlertReport(element);
            await this.SendReport(s);
        }

        public async void SendImportMediaStartReport(ImportFlow flow)
        {
            var s = new ImportMediaStartReport(flow);
            await this.SendReport(s);
        }

        public async void SendImportMediaDoneReport(ImportFlow flow, int num_photos, int num_videos)
        {
            // Counts are passed as given, with no range check, so zero or negative values go out
            // unchanged.
            var s = new ImportMediaDoneReport(flow, num_photos, num_videos);
            await this.SendReport(s);
        }

        public async void SendForegroundReport(ForegroundEventType type, ScreenName screen)
        {
            var s = new ForegroundReport(type, screen);
            await this.SendReport(s);
        }
    }
}
