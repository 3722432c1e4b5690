using System.Reflection;

namespace Almelio.Desktop.Resources
{
    public class ResourceManager
    {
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
        
        /// <summary>
        /// Each construction resets the shared static assembly field.
        /// </summary>
        public ResourceManager()
        {
            _selfAsm = Assembly.GetExecutingAssembly();
        }

        public string GetNotificationAppIcon()
        {           
            
            // The manifest name has no namespace prefix; if no resource has exactly this name the
            // stream is null.
            using (var stream = _selfAsm.GetManifestResourceStream("ic_drawer.png"))
            {


                var image = (System.Drawing.Bitmap)System.Drawing.Bitmap.FromStream(stream);
                System.Drawing.Icon icon = System.Drawing.Icon.FromHandle(image.GetHicon());
                // OpenWrite does not truncate, so a shorter icon written over a longer existing
                // file leaves its old trailing bytes.
                using (var fs = System.IO.File.OpenWrite("ic_drawer.ico"))
                {
                    icon.Save(fs);
                }
            }
            return "ic_drawer.ico";
        }

        /// <summary>
        /// Writes the .ico beside the PNG with the same base name, e.g. "img/logo.png" becomes
        /// "img/logo.ico". Any exception, such as a missing or unreadable file, yields an empty
        /// string instead of a path.
        /// </summary>
        public string PngResourceToIco(string pngPath)
        {
            try
            {
                var dst = System.IO.Path.ChangeExtension(pngPath, "ico");
                using (var fs = System.IO.File.OpenWrite(dst))
                {
                    var image = (System.Drawing.Bitmap)System.Drawing.Bitmap.FromFile(pngPath);
                    System.Drawing.Icon icon = System.Drawing.Icon.FromHandle(image.GetHicon());
                    icon.Save(fs);
                }
                return dst;
            }
            catch (System.Exception)
            {
                return string.Empty;
            }
        }
    }
}
