/*
 * Builds the default search-location list from the user's Pictures, Videos and Desktop folders,
 * joined by '#'.
 */
using System;

namespace Almelio.Desktop.Installer.BootstrapperApplication.Utilities
{
    public class FilesystemHelpers
    {
        public static string GetDefaultSearchLocations()
        {
            // A special folder that does not exist gives an empty string, which leaves two '#'
            // characters side by side.
            return String.Format("{0}#{1}#{2}",
                                 Environment.GetFolderPath(Environment.SpecialFolder.MyPictures),
                                 Environment.GetFolderPath(Environment.SpecialFolder.MyVideos),
                                 Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));


        }
    }
}
