// Stand-in for the WiX Burn engine (BootstrapperCore): the enums the installer UI uses.
namespace Microsoft.Tools.WindowsInstallerXml.Bootstrapper
{
    public enum Display
    {
        Unknown,
        None,
        Passive,
        Full
    }

    public enum LogLevel
    {
        None,
        Standard,
        Verbose,
        Error
    }

    /// <summary>What a handler answers the engine through ResultEventArgs.Result.</summary>
    public enum Result
    {
        Error = -1,
        None = 0,
        Ok = 1,
        Cancel = 2,
        TryAgain = 10,
        Download = 101
    }

    public enum LaunchAction
    {
        Unknown,
        Uninstall,
        Install,
        Repair
    }

    /// <summary>How an installed other version of the bundle relates to this one.</summary>
    public enum RelatedOperation
    {
        None,
        Downgrade,
        MajorUpgrade
    }
}
