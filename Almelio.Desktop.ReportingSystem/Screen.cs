/*
 * Enumerates screen identifiers in a set separate from ScreenName, whose lowercase names are the
 * ones the report constructors write into screen fields.
 */
namespace Almelio.Desktop.ReportingSystem
{
    public enum Screen
    {
        Login_Screen,
        SignUp_Screen,
        Events_Screen,
        Select_Footage_Screen,
        Themes_Screen,
        Music_Screen,
        Movies_Screen, 
        Settings_Screen,
        Themes,
        AddFootageScreen,
        SelectFootage,
        RecentMostAffecting,
        
    }
}
