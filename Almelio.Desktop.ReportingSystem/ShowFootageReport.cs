namespace Almelio.Desktop.ReportingSystem
{
    public class ShowFootageReport : AloomaReport
    {
        public string flow { get; set; }
        public string screen { get; set; }

        /// <summary>
        /// The flow value is the SessionFlow member name as text.
        /// </summary>
        public ShowFootageReport(SessionFlow flow)
        {
            this.@event = "show_footage_screen";
            this.flow = flow.ToString();
            this.screen = ScreenName.footage.ToString();
        }
    }

    public class ShowFootageScreenReport : AloomaReport
    {
        public string type { get; set; }
        public string screen { get; set; }

        /// <summary>
        /// The type tells whether the footage screen is shown with a video or without one.
        /// </summary>
        public ShowFootageScreenReport(OnboardingType type)
        {
            this.@event = "show_footage_screen";
            this.type = type.ToString();
            this.screen = ScreenName.footage.ToString();
        }
    }
}
