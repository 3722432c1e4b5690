/*
 * Names the operation modes the installer run can be in, starting from an undefined mode.
 */
namespace Almelio.Desktop.Installer.BootstrapperApplication.Enums
{
    public enum InstallationMode
    {
        Undefined,
        DetectedNewer,
        Install,
        Uninstall,
        Repair,
        Cancel
    }
}
