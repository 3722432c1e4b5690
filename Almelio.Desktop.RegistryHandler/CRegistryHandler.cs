using System;
using Microsoft.Win32;

// ReSharper disable once CheckNamespace
namespace Almelio.Desktop.RegistryHandler
{
    public class CRegistryHandler
    {


        /// <summary>
        /// Subkey under HKEY_CURRENT_USER that holds every per-user flag below except the startup
        /// entry and the conversion counter.
        /// </summary>
        private string AppRegistryKeyName = @"Software\Almelio\Almelio Background App";
        /// <summary>
        /// Opened only by ConversionMovieCreatedValue; nothing in this class creates this subkey,
        /// so that property reads and writes only when it already exists.
        /// </summary>
        private string ConversionRegistryKeyName = @"SOFTWARE\Almelio\Conversion";

        private string RegistryFirstInstallValue = "Is First Install";
        private string RegistryPreviousVersionValue = "Previous Version";
        private string RegistrySilentInstallValue = "Is Silent Install";

        /// <summary>
        /// The Windows per-user Run key; GetStartupRegistryValue only checks whether the value
        /// named on the next line is present there.
        /// </summary>
        string RegKeyNameForRunOnStartup = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        string RegistryStartUpValueName = "Almelio video editor tray app";
        private string RegistryConversionMoviecreatedValueName = "WasMovieCreated";        
        private string ToolTipGuidesShownValue = "Tool Tips Guides Shown";

        // ReSharper disable once InconsistentNaming
        private string ShowOnboardingValue = "Show onboarding";


        /// <summary>
        /// Private so that Instance is the only way to get an object.
        /// </summary>
        private CRegistryHandler()
        {
        }


        private static object _syncRoot = new object();


        /// <summary>
        /// Set once by Instance and never cleared, so every caller shares one handler.
        /// </summary>
        private static CRegistryHandler _instance = null;


        /// <summary>
        /// Double-checked lock: the outer test skips locking once the handler exists, and the inner
        /// test stops two threads that both passed the outer test from each constructing one.
        /// </summary>
        public static CRegistryHandler Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new CRegistryHandler();
                        }
                    }
                }

                return _instance;
            }
        }


        /// <summary>
        /// True when the startup value exists at all, whatever its data; a missing Run key leaves
        /// regValue null and gives false.
        /// </summary>
        public bool GetStartupRegistryValue()
        {
            object regValue = null;

            using (var regkey = Registry.CurrentUser.OpenSubKey(RegKeyNameForRunOnStartup, false))
                if (regkey != null)
                    regValue = regkey.GetValue(RegistryStartUpValueName);

            return regValue != null;
        }

        
        /// <summary>
        /// Stored as the string form of a bool; setting true writes "True", setting false removes
        /// the value so a later read sees null and returns false.
        /// </summary>
        public bool ShowOnboarding
        {
            get
            {
                try
                {
                    using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(AppRegistryKeyName, true))
                    {
                        if (registryKey != null)
                        {
                            object value = registryKey.GetValue(ShowOnboardingValue);
                            // Convert.ToBoolean parses strings such as "True" or "false"; data
                            // like "1" throws FormatException, which the catch turns into false.
                            return value != null && Convert.ToBoolean(value);
                        }
                        return false;
                    }
                }
                catch
                {
                    return false;
                }
            }
            set
            {
                try
                {
                    using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(AppRegistryKeyName, true))
                    {
                        // If the key is missing, registryKey is null and the call throws; the
                        // empty catch swallows it, so nothing is stored.
                        if (!value)
                        {
                            // DeleteValue throws when the value is already absent; the empty catch
                            // absorbs that, so clearing twice is harmless.
                            registryKey.DeleteValue(ShowOnboardingValue);
                        }
                        else
                        {
                            registryKey.SetValue(ShowOnboardingValue, value.ToString(), RegistryValueKind.String);
                        }
                    }
                }
                catch
                {
                }
            }
        }


        /// <summary>
        /// Treats a missing app key as a first install, creating the key as a side effect; errors
        /// also answer true.
        /// </summary>
        public bool IsFirstInstall
        {
            get
            {
                try
                {
                    using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(AppRegistryKeyName, true))
                    {
                        if (registryKey != null)
                        {
                            var value = registryKey.GetValue(RegistryFirstInstallValue);
                            return value != null && Convert.ToBoolean(value);
                        }

                        // Creating the key here changes later reads: a fresh profile gets true on
                        // the first read, then the key exists with no value, so the second read
                        // gives false unless the setter stored "True".
                        Registry.CurrentUser.CreateSubKey(AppRegistryKeyName, RegistryKeyPermissionCheck.ReadWriteSubTree).Close();
                        return true;
                    }
                }
                catch
                {
                    return true;
                }
            }
            set
            {
                try
                {
                    using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(AppRegistryKeyName, true))
                    {
                        // Writes only when the app key already exists; otherwise the null key
                        // throws and the catch drops the write.
                        registryKey.SetValue(RegistryFirstInstallValue, value.ToString(), RegistryValueKind.String);
                    }
                }
                catch
                {
                }
            }
        }


        /// <summary>
        /// Answers false when the key or value is missing or cannot be parsed; reset to false
        /// through DeleteGuidesShownValueFromRegistry.
        /// </summary>
        public bool GuidesToolTipsShown
        {
            get
            {
                try
                {
                    using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(AppRegistryKeyName, true))
                    {
                        if (registryKey != null)
                        {
                            var value = registryKey.GetValue(ToolTipGuidesShownValue);
                            return value != null && Convert.ToBoolean(value);
                        }
                    }
                }
                catch
                {
                    return false;
                }
                return false;
            }
            set
            {
                try
                {
                    using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(AppRegistryKeyName, true))
                    {
                        // Like the other setters that open the key without creating it, a missing
                        // app key means the write is silently skipped.
                        registryKey.SetValue(ToolTipGuidesShownValue, value.ToString(), RegistryValueKind.String);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// After this runs, GuidesToolTipsShown reads false because the value is gone.
        /// </summary>
        public void DeleteGuidesShownValueFromRegistry()
        {
            try
            {
                using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(AppRegistryKeyName, true))
                {
                    if (registryKey != null)
                    {
                        registryKey.DeleteValue(ToolTipGuidesShownValue);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reading is consuming: the value is deleted right after it is read, so a stored "True"
        /// yields true once and false on every later read.
        /// </summary>
        public bool IsSilentInstall
        {
            get
            {
                try
                {
                    using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(AppRegistryKeyName, true))
                    {
                        if (registryKey != null)
                        {
                            var value = registryKey.GetValue(RegistrySilentInstallValue);
                            // When the value is absent DeleteValue throws, which lands in the
                            // catch and returns false, matching the null value.
                            registryKey.DeleteValue(RegistrySilentInstallValue);
                            return value != null && Convert.ToBoolean(value);
                        }
                    }
                }
                catch
                {
                    return false;
                }
                return false;
            }
            // Unlike the other setters this one creates the app key when it is missing, so the
            // flag can be written before anything else has set up the key.
            set
            {
                try
                {
                    using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(AppRegistryKeyName, true))
                    {
                        if (registryKey != null)
                        {
                            registryKey.SetValue(RegistrySilentInstallValue, value.ToString(), RegistryValueKind.String);
                        }
                        else
                        {
                            using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(AppRegistryKeyName, RegistryKeyPermissionCheck.ReadWriteSubTree))
                                regKey.SetValue(RegistrySilentInstallValue, value.ToString(), RegistryValueKind.String);
                        }
                    }
                }
                catch
                {
                }
            }
        }


        /// <summary>
        /// Falls back to "0.0.0" when the key or value is missing or reading fails; any stored data
        /// is returned through ToString.
        /// </summary>
        public string AppVersion
        {
            get
            {
                string res = "0.0.0";
                try
                {
                    using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(AppRegistryKeyName, true))
                    {
                        if (registryKey != null)
                        {
                            var value = registryKey.GetValue(RegistryPreviousVersionValue);

                            if (value == null)
                                return res;

                            return value.ToString();
                        }
                        return res;
                    }
                }
                catch
                {
                    return res;
                }
            }
            set
            {
                try
                {
                    using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(AppRegistryKeyName, true))
                    {
                        // A null version makes SetValue throw, and a missing key gives a null
                        // registryKey; either failure is swallowed and nothing is written.
                        registryKey.SetValue(RegistryPreviousVersionValue, value, RegistryValueKind.String);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Registry.SetValue creates the feature-control key when needed and stores the number as a
        /// DWORD for the process name almelio.exe; this method has no catch, so failures reach the
        /// caller.
        /// </summary>
        public void SetRegistryKeyForBrowser()
        {
            Registry.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION", "almelio.exe", 11000, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Removes only the first-install flag; with the app key still present, IsFirstInstall then
        /// reads a missing value and returns false.
        /// </summary>
        public void RemoveRegistryValueOnUninstall()
        {
            try
            {
                using(RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(AppRegistryKeyName, true))
                {
                    if (registryKey != null)
                    {
                        registryKey.DeleteValue(RegistryFirstInstallValue);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Stored as a DWORD because SetValue is given an int; a missing key or value makes the
        /// unboxing cast throw, and string data gives an invalid cast, both read as 0.
        /// </summary>
        public int ConversionMovieCreatedValue
        {
            get
            {
                try
                {
                    using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(ConversionRegistryKeyName, RegistryKeyPermissionCheck.ReadWriteSubTree))
                    {
                        return (int)registryKey.GetValue(RegistryConversionMoviecreatedValueName);
                    }
                }
                catch
                {
                    return 0;
                }
            }
            set
            {
                try
                {
                    using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(ConversionRegistryKeyName, RegistryKeyPermissionCheck.ReadWriteSubTree))
                    {
                        registryKey.SetValue(RegistryConversionMoviecreatedValueName, value);
                        // Flush asks for the change to be written out at once rather than when the
                        // key is closed.
                        registryKey.Flush();
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Static and side-effect free: reads the same flag as IsSilentInstall from the same key
        /// names repeated locally, but never deletes it, so it can be called before or after
        /// without using up the flag.
        /// </summary>
        static public bool IsSilentMode()
        {
            try
            {
                string registryKeyName = @"Software\Almelio\Almelio Background App";
                string registrySilentInstallValue = "Is Silent Install";

                using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(registryKeyName, true))
                {
                    if (registryKey != null)
                    {
                        var value = registryKey.GetValue(registrySilentInstallValue);
                        return (value != null) ? Convert.ToBoolean(value) : false;
                    }
                }
            }
            catch
            {
                return false;
            }
            return false;
        }
    }
}
