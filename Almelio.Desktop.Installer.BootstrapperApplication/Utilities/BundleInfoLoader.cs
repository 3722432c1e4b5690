/*
 * Deserializes the bundle data XML that sits beside the running assembly into a BundleInfo.
 */
using System.Xml;
using System.IO;
using System.Reflection;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Almelio.Desktop.Installer.BootstrapperApplication.Utilities
{
    public class BundleInfoLoader
    {
        public static BundleInfo Load()
        {
            string fileName = "BootstrapperApplicationData.xml";
            // Resolved against the assembly's folder, not the current working directory.
            string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), fileName);

            XmlSerializer serializer = new XmlSerializer(typeof(BundleInfo));
            // FileMode.Open throws FileNotFoundException when the file is absent, and nothing here
            // catches it, so the error reaches the Model.BundleInfo caller.
            using (FileStream bundleInfoFileStream = new FileStream(path, FileMode.Open))
            {
                XmlReader bundleInfoReader = XmlReader.Create(bundleInfoFileStream);
                return (BundleInfo)serializer.Deserialize(bundleInfoReader);
            }
        }
    }
}
