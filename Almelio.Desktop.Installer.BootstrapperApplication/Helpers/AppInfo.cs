/*
 * Reads and writes installer bookkeeping values under one current-user registry key. These are a
 * first-install marker, the previous version, and flags for silent installs, analytics logging and
 * shown guides. Model.CommandLine writes the silent flag while it parses.
 * BootstrapperApplication.Run clears the logging flag and then may set it again. Flags are stored
 * as the string "True" rather than as a numeric value.
 */
using System;
using System.Windows;
using Microsoft.Win32;


namespace Almelio.Desktop.Installer.BootstrapperApplication.Helpers
{
    /// <summary>
    /// Per-user flags under HKCU\Software\Almelio\Almelio Background App. Every method swallows
    /// registry errors and never throws.
    /// </summary>
    public class AppInfo
    {
        /// <summary>
        /// Path is relative to HKEY_CURRENT_USER. The CreateSubKey calls below repeat it as a
        /// literal, so both must change together.
        /// </summary>
        private static string RegistryKeyName = @"Software\Almelio\Almelio Background App";
        private static string RegistryFirstInstallValue = "Is First Install";
        private static string RegistryPreviousVersion = "Previous Version";
        private static string ToolTipGuidesShownValue = "Tool Tips Guides Shown";

        /// <summary>
        /// Returns true when the key is missing (and creates it), when the marker value is absent,
        /// or when any registry error occurs. It returns false only once
        /// SetIsFirstInstallValueToRegistry has written the marker.
        /// </summary>
        public static bool isFirstInstall()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(RegistryKeyName))
                {
                    if (key != null)
                    {
                        object value = key.GetValue(RegistryFirstInstallValue);
                        return value == null;
                    }
                    else
                    {
                        // Creating the key here lets the writable open in
                        // SetIsFirstInstallValueToRegistry find it later.
                        Registry.CurrentUser.CreateSubKey(@"Software\Almelio\Almelio Background App", RegistryKeyPermissionCheck.ReadWriteSubTree).Close();
                        return true;
                    }
                }
            }
            catch
            {
                return true;
            }
        }

        public static void SetIsSilentInstallToRegistry()
        {
            string registrySilentValueName = "Is Silent Install";
            try
            {
                // Opened writable; if the key does not exist yet, the else branch creates it and
                // writes the value in one step.
                using (var key = Registry.CurrentUser.OpenSubKey(RegistryKeyName, true))
                {
                    if (key != null)
                    {
                        key.SetValue(registrySilentValueName, "True", RegistryValueKind.String);
                    }
                    else
                    {
                        using (var newKey = Registry.CurrentUser.CreateSubKey(@"Software\Almelio\Almelio Background App", RegistryKeyPermissionCheck.ReadWriteSubTree))
                            newKey.SetValue(registrySilentValueName, "True", RegistryValueKind.String);
                    }
                }

            }
            catch
            { }
        }

        public static void SetMixPanelLogToRegistry()
        {
            string registryMixPanelLogsValueName = "Write MixPanel Logs";
            try
            {
                // Same open-or-create pattern as SetIsSilentInstallToRegistry, with a different
                // value name.
                using (var key = Registry.CurrentUser.OpenSubKey(RegistryKeyName, true))
                {
                    if (key != null)
                    {
                        key.SetValue(registryMixPanelLogsValueName, "True", RegistryValueKind.String);
                    }
                    else
                    {
                        using (var newKey = Registry.CurrentUser.CreateSubKey(@"Software\Almelio\Almelio Background App", RegistryKeyPermissionCheck.ReadWriteSubTree))
                            newKey.SetValue(registryMixPanelLogsValueName, "True", RegistryValueKind.String);
                    }
                }

            }
            catch
            { }
        }

        /// <summary>
        /// Returns the stored text as it is, or "0.0.0" when the key or value is missing or reading
        /// fails. The value is never parsed or checked here.
        /// </summary>
        public static string GetPreviousVersion()
        {
            string defaultVersion = "0.0.0";
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(RegistryKeyName, true))
                {
                    if (key != null)
                    {
                        object value = key.GetValue(RegistryPreviousVersion);
                        if (value == null)
                        {
                            return defaultVersion;
                        }
                        else
                        {
                            return value.ToString();
                        }

                    }
                    else
                    {
                        return defaultVersion;
                    }
                }
            }
            catch
            {
                return defaultVersion;
            }
        }

        /// <summary>
        /// Needs the key to exist already, as isFirstInstall ensures by creating it; unlike the
        /// other setters, it does not create the key.
        /// </summary>
        public static void SetIsFirstInstallValueToRegistry()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(RegistryKeyName, true))
                {
                    key.SetValue(RegistryFirstInstallValue, "Installed", RegistryValueKind.String);
                }
            }
            catch
            { 
            }
        }
        /// <summary>
        /// DeleteValue throws when the value is absent, and that error is swallowed, so repeated
        /// calls do nothing further.
        /// </summary>
        public static void RemoveRegistryValueOnUninstall()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(RegistryKeyName, true))
                {
                    if (key != null)
                    {
                        key.DeleteValue(AppInfo.RegistryFirstInstallValue);
                    }
                }
            }
            catch
            { }
        }
        /// <summary>
        /// Run calls this on every start, before the command line may set the flag again. A missing
        /// key or value is a no-op.
        /// </summary>
        public static void RemoveWriteMixPanelLogsValueOnUninstall()
        {
            try
            {
                string registryMixPanelLogsValueName = "Write MixPanel Logs";
                using (var key = Registry.CurrentUser.OpenSubKey(RegistryKeyName, true))
                {
                    if (key != null)
                    {
                        key.DeleteValue(registryMixPanelLogsValueName);
                    }
                }
            }
            catch
            { }
        }
        /// <summary>
        /// Same no-op behaviour as the other removers when the key or value is missing.
        /// </summary>
        public static void RemoveGuidesShownValueFromRegistry()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(RegistryKeyName, true))
                {
                    if (key != null)
                    {
                        key.DeleteValue(AppInfo.ToolTipGuidesShownValue);
                    }
                }
            }
            catch
            { }
        }


    }

}
