// Stand-in for the WiX Burn engine (BootstrapperCore): how the bundle was started.
namespace Microsoft.Tools.WindowsInstallerXml.Bootstrapper
{
    public class Command
    {
        private readonly string[] args;

        public Command(Display display, string[] args)
        {
            Display = display;
            this.args = args ?? new string[0];
        }

        public Display Display { get; private set; }

        public string[] GetCommandLineArgs()
        {
            return args;
        }
    }
}
