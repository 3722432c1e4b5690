/*
 * Builds a user_parameter_modified report fixed to the settings screen, carrying the parameter
 * name and its old and new values as strings. The parameter name is a free string, so it need not
 * match a UserParameter member.
 */
namespace Almelio.Desktop.ReportingSystem
{
    public class UserParameterModifiedReport : AloomaReport
    {
        public string screen { get; set; }
        public string user_parameter { get; set; }
        public string old_value { get; set; }
        public string new_value { get; set; }

        public UserParameterModifiedReport(string user_parameter, string old_value, string new_value)
        {
            this.@event = "user_parameter_modified";
            this.screen = "settings";
            this.user_parameter = user_parameter;
            this.old_value = old_value;
            this.new_value = new_value;
        }
    }
}
