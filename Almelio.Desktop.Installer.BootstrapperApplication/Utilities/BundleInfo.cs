/*
 * Root object that XmlSerializer builds from the bundle's bootstrapper data file. It holds one
 * bundle properties element and any number of package property elements, all in the WiX
 * bootstrapper data namespace.
 */
using System.Xml.Serialization;


namespace Almelio.Desktop.Installer.BootstrapperApplication.Utilities
{
    [XmlRoot(ElementName = "BootstrapperApplicationData",
            Namespace = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData",
            IsNullable = false)]
    public class BundleInfo
    {
        private System.Collections.ObjectModel.Collection<PackageInfo> _packages;

        [XmlElement("WixBundleProperties")]
        public BundleAttributes BundleAttributes { get; set; }

        /// <summary>
        /// Read-only property: XmlSerializer adds each WixPackageProperties element to this
        /// existing collection, so the constructor must create it.
        /// </summary>
        [XmlElement("WixPackageProperties")]
        public System.Collections.ObjectModel.Collection<PackageInfo> Packages
        {
            get { return _packages; }
        }

        public BundleInfo()
        {
            _packages = new System.Collections.ObjectModel.Collection<PackageInfo>();
        }
    }
}
