/*
 * Holds one package's identifier, display name and description, read from a WixPackageProperties
 * element.
 */
using System.Xml.Serialization;

namespace Almelio.Desktop.Installer.BootstrapperApplication.Utilities
{
    public class PackageInfo
    {
        /// <summary>
        /// Id is mapped from the Package attribute, not from an attribute named Id.
        /// </summary>
        [XmlAttribute("Package")]
        public string Id { get; set; }

        [XmlAttribute("DisplayName")]
        public string DisplayName { get; set; }

        [XmlAttribute("Description")]
        public string Description { get; set; }

    }
}
