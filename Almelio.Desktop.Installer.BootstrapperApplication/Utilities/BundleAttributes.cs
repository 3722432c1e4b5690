/*
 * Carries the bundle's DisplayName attribute from the WixBundleProperties element.
 */
using System.Xml.Serialization;

namespace Almelio.Desktop.Installer.BootstrapperApplication.Utilities
{
    public class BundleAttributes
    {
        [XmlAttribute("DisplayName")]
        public string DisplayName { get; set; }
    }
}
