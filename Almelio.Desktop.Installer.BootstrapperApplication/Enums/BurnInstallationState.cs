/*
 * Lists the states an installation moves through, from initialization to applied or failed.
 */
namespace Almelio.Desktop.Installer.BootstrapperApplication.Enums
{
    public enum BurnInstallationState
    {
        Initializing,
        Present,
        NotPresent,
        Newer,
        Applying,
        Applied,
        Failed
    }
}
