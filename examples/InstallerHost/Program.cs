// Installer host example: the part of the WiX Burn engine that starts an installer UI, done with the engine
// stand-in (stubs/BootstrapperCore) and no more. It reads the bundle's packages from BootstrapperApplicationData.xml
// beside it, defines the bundle's variables, creates the installer's BootstrapperApplication, hands it the engine
// and the command line, and runs it on an STA thread. The engine ends the process when the installer quits.
//   InstallerHost.exe [/quiet | /passive] [installer switches: /mode=silent /partner=.. /uid=.. /channel=.. /mixpanellog=true /showonboarding=true]
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

static class Program
{
    static void Main(string[] args)
    {
        string folder = AppDomain.CurrentDomain.BaseDirectory;
        XNamespace ns = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData";
        XElement data = XDocument.Load(Path.Combine(folder, "BootstrapperApplicationData.xml")).Root;
        var packages = data.Elements(ns + "WixPackageProperties").Select(package =>
        {
            string id = (string)package.Attribute("Package");
            XElement payload = data.Elements(ns + "WixPayloadProperties").FirstOrDefault(p => (string)p.Attribute("Package") == id);
            return payload == null
                ? new Package(id, null, null)
                : new Package(id, Path.Combine(folder, (string)payload.Attribute("Name")), (string)payload.Attribute("DownloadUrl"));
        }).ToList();

        var engine = new Engine(packages);
        engine.StringVariables["WixBundleVersion"] = "1.0.0.0";
        engine.StringVariables["WindowsVolume"] = Path.GetPathRoot(Environment.SystemDirectory);
        engine.StringVariables["ReservedSpace"] = "52428800";
        engine.StringVariables["InstallDir"] = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Almelio");
        engine.StringVariables["SearchLocations"] = @"C:\Users";
        engine.StringVariables["RunOnStartup"] = "1";
        engine.StringVariables["RunOnInstallExit"] = "1";
        engine.StringVariables["NeedDesktopShortcut"] = "1";
        engine.StringVariables["AuthomaticSessionPeriod"] = "0";

        Display display = args.Contains("/quiet") ? Display.None : args.Contains("/passive") ? Display.Passive : Display.Full;
        var command = new Command(display, args.Where(a => a != "/quiet" && a != "/passive").ToArray());
        var application = new Almelio.Desktop.Installer.BootstrapperApplication.BootstrapperApplication();
        application.Initialize(engine, command);
        var ui = new Thread(application.Start);
        ui.SetApartmentState(ApartmentState.STA);
        ui.Start();
        ui.Join();
    }
}
