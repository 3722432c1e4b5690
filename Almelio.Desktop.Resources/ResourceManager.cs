/*
 * Converts PNG images into .ico files on disk and returns their paths, through a shared instance
 * created on first access. GetNotificationAppIcon reads a PNG embedded in this assembly and writes
 * a fixed relative .ico file. PngResourceToIco converts a PNG file into an .ico beside it.
 */
using System.Reflection;

namespace Almelio.Desktop.Resources
{
    public class ResourceManager
    {
        /// <summary>
        /// Static, yet set by every constructor call; each call stores the executing assembly.
        /// </summary>
        static Assembly _selfAsm;
        static ResourceManager _instance; 

        public static ResourceManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ResourceManager();
                }
                return _instance;
            }
        }
        
        public ResourceManager()
        {
            _selfAsm = Assembly.GetExecutingAssembly();
        }

        public string GetNotificationAppIcon()
        {           
            
            // The manifest name must match exactly, and the relative output path resolves against
            // the current working directory.
            using (var stream = _selfAsm.GetManifestResourceStream("ic_drawer.png"))
            {


                using (var image = (System.Drawing.Bitmap)System.Drawing.Bitmap.FromStream(stream))
                using (System.Drawing.Icon icon = System.Drawing.Icon.FromHandle(image.GetHicon()))
                // Create truncates, so no bytes of a longer earlier icon are left behind.
                using (var fs = System.IO.File.Create("ic_drawer.ico"))
                {
                    icon.Save(fs);
                }
            }
            return "ic_drawer.ico";
        }

        public string PngResourceToIco(string pngPath)
        {
            try
            {
                // For example, "icons/a.png" becomes "icons/a.ico".
                var dst = System.IO.Path.ChangeExtension(pngPath, "ico");
                // The destination is created before the PNG is read, so a failed read can leave an
                // empty .ico behind.
                using (var fs = System.IO.File.Create(dst))
                using (var image = (System.Drawing.Bitmap)System.Drawing.Bitmap.FromFile(pngPath))
                using (System.Drawing.Icon icon = System.Drawing.Icon.FromHandle(image.GetHicon()))
                {
                    icon.Save(fs);
                }
                return dst;
            }
            catch (System.Exception)
            {
                // Any failure, such as a missing file or a non-image, yields an empty string that
                // callers must check.
                return string.Empty;
            }
        }
    }
}
