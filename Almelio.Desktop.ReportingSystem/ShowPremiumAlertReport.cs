/*
 * Builds a premium screen report whose event is the PremiumEvent member name and whose type is the
 * caller's string as given.
 */
namespace Almelio.Desktop.ReportingSystem
{
    public class ShowPremiumAlertReport : AloomaReport
    {
        public string type { get; set; }
        public string screen { get; set; }

        public ShowPremiumAlertReport(string type, PremiumEvent @event)
        {
            this.type = type;
            this.screen = "premium";
            this.@event = @event.ToString();
        }
    }
}
