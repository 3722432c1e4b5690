namespace Almelio.Desktop.ReportingSystem
{
    public class EventsScreenReport : AloomaReport
    {
        public string screen { get; set; }
        public int num_events { get; set; }

        /// <summary>
        /// The EventsScreenEvent member name is the event name; the screen is always events.
        /// </summary>
        public EventsScreenReport(EventsScreenEvent @event, int num_events)
        {
            this.@event = @event.ToString();
            this.screen = ScreenName.events.ToString();
            this.num_events = num_events;
        }
    }
}
