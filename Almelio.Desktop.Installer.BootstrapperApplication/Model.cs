/*
 * Holds the state shared by the bootstrapper and its UI: the parsed command line, the WiX engine
 * and command, the planned action, the exit code and the install options. Most option properties
 * are views over engine string variables. Getters read the engine value when the variable exists.
 * Setters update the local field and push to the engine only if the variable is already defined.
 * BundleInfo is loaded from the bundle data file on first access. The constructor parses the
 * command line at once, which can already write the silent-install registry flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Almelio.Desktop.Installer.BootstrapperApplication.Utilities;
using Almelio.Desktop.ReportingSystem;

namespace Almelio.Desktop.Installer.BootstrapperApplication
{
    public class Model
    {
        /// <summary>
        /// Parses arguments of the form prefix, key, '=', value. Keys are case-insensitive, unknown
        /// keys and arguments without '=' are ignored, and a repeated key overwrites its earlier
        /// value.
        /// </summary>
        public class CommandLine
        {
            public bool IsUpdate { get; private set; }
            public bool IsSilent { get; private set; }
            public string Partner { get; private set; }
            public string Uid { get; private set; }
            public int Channel { get; private set; }
            public bool WithLogForMixPanel { get; private set; }
            public bool ShowOnboarding { get; private set; }
            public CommandLine(string[] cmdparams)
            {
                foreach (var param in cmdparams)
                {
                   // Drops the first character, taken as a switch prefix: "/mode=Silent" becomes
                   // ["mode", "Silent"]. For "/a=b=c" only "b" is used as the value.
                   var parameters = param.Remove(0, 1).Split('=');

                    if (parameters.Count() > 1)
                    {
                        switch (parameters[0].ToLower())
                        {
                            case "mode":
                                // IsSilent and IsUpdate come from the same value, compared
                                // case-insensitively, so at most one is true; any other mode
                                // clears both.
                                this.IsSilent = (parameters[1].ToLower() == "Silent".ToLower());
                                if (this.IsSilent)
                                {
                                    // The registry flag is written during parsing, so just
                                    // constructing a Model with mode=Silent has this effect, and a
                                    // later mode=Update does not undo it.
                                    Almelio.Desktop.Installer.BootstrapperApplication.Helpers.AppInfo.SetIsSilentInstallToRegistry();
                                }
                                this.IsUpdate = (parameters[1].ToLower() == "Update".ToLower());
                                break;
                            case "partner":
                                this.Partner = parameters[1];
                                break;
                            case "uid":
                                this.Uid = parameters[1];
                                break;
                            case "channel":
                                // Convert.ToInt32 throws FormatException on non-numeric text, and
                                // the exception leaves the constructor.
                                this.Channel = Convert.ToInt32(parameters[1]);
                                break;
                            case "mixpanellog":
                                // Only "true" or "false" are accepted after lower-casing; any
                                // other text throws FormatException.
                                this.WithLogForMixPanel = Convert.ToBoolean(parameters[1].ToLower());
                                break;
                            case "showonboarding":
                                this.ShowOnboarding = Convert.ToBoolean(parameters[1].ToLower());
                                break;
                            default:
                                //ignore
                                break;
                        }
                    }
                }
            }
        }

        public CommandLine CmdLine { get; private set; }


        /// <summary>
        /// _bundleInfo is filled on the first BundleInfo access; the other fields mirror engine
        /// variables as described on each property.
        /// </summary>
        private BundleInfo _bundleInfo;
        private string _installDir;
        private string _titleText;
        private bool _needDesktopShortcut;
        private bool _runOnStartup;
        private bool _runOnInstallExit;
        private string _searchLocations;
        private uint _authomaticSessionPeriod;
        private Int64 _reservedSpace;


        public Model(BootstrapperApplication bootstrapper)
        {
            this.Bootstrapper = bootstrapper;
            this.CmdLine = new CommandLine(this.Bootstrapper.Command.GetCommandLineArgs());
            // -9999 means no result yet; Run passes whatever value is here to Engine.Quit.
            this.FinalResult = -9999;
        }

        public BootstrapperApplication Bootstrapper
        {
            get;
            private set;
        }
        public string TitleText
        {
            get
            {
                return _titleText;
            }
            set
            {
                _titleText = value;
            }
        }

        public Command Command
        {
            get
            {
                return this.Bootstrapper.Command;
            }
        }

        public Engine Engine
        {
            get
            {
                return this.Bootstrapper.Engine;
            }
        }

        public int FinalResult { get; set; }

        public BundleInfo BundleInfo
        {
            get
            {
                // Loaded once; a missing or malformed data file throws from here on the first
                // access.
                if (_bundleInfo == null)
                {
                    _bundleInfo = BundleInfoLoader.Load();
                }
                return _bundleInfo;
            }
        }
        public LaunchAction PlannedAction { get; set; }

        public string InstallDir
        {
            get
            {
                // Cached once non-empty: after the first successful read, changes made directly in
                // the engine are not picked up; only the setter replaces the value.
                if (String.IsNullOrEmpty(_installDir) && this.Engine.StringVariables.Contains("InstallDir"))
                {
                    _installDir = this.Engine.StringVariables["InstallDir"];
                }
                return _installDir;
            }
            set
            {
                _installDir = value;
                if (this.Engine.StringVariables.Contains("InstallDir"))
                {
                    Engine.StringVariables["InstallDir"] = _installDir;
                }
            }
        }
        /// <summary>
        /// Returns only the cached field without asking the engine, so it is null until InstallDir
        /// has been read or set.
        /// </summary>
        public string GetRealInstallBaseFolder()
        {
            return _installDir;
        }
        public bool NeedDesktopShortcut
        {
            get
            {
                if (this.Engine.StringVariables.Contains("NeedDesktopShortcut"))
                {
                    // Flags are integer text: "1" reads as true and "0" as false, and non-numeric
                    // text throws FormatException. Unlike InstallDir, every read refreshes from
                    // the engine.
                    _needDesktopShortcut = Convert.ToBoolean(Convert.ToInt32(this.Engine.StringVariables["NeedDesktopShortcut"]));
                }
                return _needDesktopShortcut;
            }
            set
            {
                _needDesktopShortcut = value;
                if (this.Engine.StringVariables.Contains("NeedDesktopShortcut"))
                {
                    // Written back as "1" or "0", the same format the getter parses.
                    Engine.StringVariables["NeedDesktopShortcut"] = Convert.ToInt32(_needDesktopShortcut).ToString();
                }
            }
        }
        /// <summary>
        /// Same read-and-write pattern as NeedDesktopShortcut.
        /// </summary>
        public bool RunOnStartup
        {
            get
            {
                if (this.Engine.StringVariables.Contains("RunOnStartup"))
                {
                    _runOnStartup = Convert.ToBoolean(Convert.ToInt32(this.Engine.StringVariables["RunOnStartup"]));
                }
                return _runOnStartup;
            }
            set
            {
                _runOnStartup = value;
                if (this.Engine.StringVariables.Contains("RunOnStartup"))
                {
                    Engine.StringVariables["RunOnStartup"] = Convert.ToInt32(_runOnStartup).ToString();
                }
            }
        }
        /// <summary>
        /// Same read-and-write pattern as NeedDesktopShortcut.
        /// </summary>
        public bool RunOnInstallExit
        {
            get
            {
                if (this.Engine.StringVariables.Contains("RunOnInstallExit"))
                {
                    _runOnInstallExit = Convert.ToBoolean(Convert.ToInt32(this.Engine.StringVariables["RunOnInstallExit"]));
                }
                return _runOnInstallExit;
            }
            set
            {
                _runOnInstallExit = value;
                if (this.Engine.StringVariables.Contains("RunOnInstallExit"))
                {
                    Engine.StringVariables["RunOnInstallExit"] = Convert.ToInt32(_runOnInstallExit).ToString();
                }
            }
        }

        public string SearchLocations
        {
            get
            {
                // Same caching rule as InstallDir: the engine is read only while the field is
                // empty.
                if ((String.IsNullOrEmpty(_searchLocations)) && this.Engine.StringVariables.Contains("SearchLocations"))
                {
                    _searchLocations = this.Engine.StringVariables["SearchLocations"];
                }
                return _searchLocations;
            }
            set
            {
                _searchLocations = value;
                if (this.Engine.StringVariables.Contains("SearchLocations"))
                {
                    Engine.StringVariables["SearchLocations"] = _searchLocations;
                }
            }
        }
        public uint AuthomaticSessionPeriod
        {
            get
            {
                if (this.Engine.StringVariables.Contains("AuthomaticSessionPeriod"))
                {
                    // Parsed as unsigned 32-bit text, so a negative or non-numeric value throws.
                    _authomaticSessionPeriod = Convert.ToUInt32(this.Engine.StringVariables["AuthomaticSessionPeriod"]);
                }
                return _authomaticSessionPeriod;
            }
            set
            {
                _authomaticSessionPeriod = value;
                if (this.Engine.StringVariables.Contains("AuthomaticSessionPeriod"))
                {
                    Engine.StringVariables["AuthomaticSessionPeriod"] = _authomaticSessionPeriod.ToString();
                }
            }
        }

        public Int64 ReservedSpace
        {
            get
            {
                // Reads 0 whenever the variable is absent, dropping any earlier value. The text is
                // parsed as unsigned 32-bit, so a value above 4294967295 throws OverflowException.
                if (this.Engine.StringVariables.Contains("ReservedSpace"))
                {
                    _reservedSpace = Convert.ToUInt32(this.Engine.StringVariables["ReservedSpace"]);
                }
                else
                {
                    _reservedSpace = 0;
                }

                return _reservedSpace;
            }
            private set
            {
                _reservedSpace = value;
                if (this.Engine.StringVariables.Contains("ReservedSpace"))
                {
                    Engine.StringVariables["ReservedSpace"] = Convert.ToUInt32(_reservedSpace).ToString();
                }
            }

        }

    }
}
