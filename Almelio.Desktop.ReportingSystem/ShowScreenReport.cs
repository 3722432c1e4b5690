/*
 * Defines analytics reports sent when a screen is shown; each constructor fills the inherited
 * event name and stores the screen as its enum member name, and only the general report derives
 * the event name from the screen.
 */
namespace Almelio.Desktop.ReportingSystem
{
    public class ShowScreenReport : AloomaReport
    {
        public string screen { get; set; }

        /// <summary>
        /// The event is named after the screen, e.g. show_my_movies_screen, as show_events_screen and
        /// show_themes_screen are.
        /// </summary>
        public ShowScreenReport(ScreenName screen)
        {
            // Formatting the enum gives its member name, so ScreenName.footage yields
            // show_footage_screen.
            this.@event = string.Format("show_{0}_screen", screen);
            this.screen = screen.ToString();
        }
    }

    public class ShowSignUpReport : AloomaReport
    {
        public string screen { get; set; }

        public ShowSignUpReport(ScreenName screen)
        {
            this.@event = "show_signup_screen";
            this.screen = screen.ToString();
        }
    }

    public class ShowLoginReport : AloomaReport
    {
        public string screen { get; set; }

        public ShowLoginReport(ScreenName screen)
        {
            this.@event = "show_login_screen";
            this.screen = screen.ToString();
        }
    }
}
