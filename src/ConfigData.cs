using Microsoft.Win32;
using System;
using System.Security.AccessControl;

namespace CloudClipboard
{
    /// <summary>
    /// Static helpers that keep the user's options as values under the settings key in
    /// HKEY_CURRENT_USER. Each getter returns a fixed default when the key or value is absent. Each
    /// setter creates the key if needed.
    /// </summary>
    public class ConfigData
    {
        /// <summary>
        /// Verbatim strings, so the doubled backslashes are passed to the registry exactly as
        /// written. Any code that reads these values must use the same path text.
        /// </summary>
        private const string registryKey = @"Software\\Hnc\\CloudClipboard\\10.0";
        private const string settingKey = @"Software\\Hnc\\CloudClipboard\\10.0\settings";

        /// <summary>
        /// Registry value names. Renaming one makes the stored setting fall back to its default.
        /// </summary>
        private const string autoSync = "AutoSync";
        private const string localautoSave = "LocalAutoSave";
        private const string autoSyncSec = "AutoSyncSec";
        private const string syncNotification = "SyncNotification";
        private const string autoStart = "AutoStart";
        private const string startWithTrayIcon = "StartWithTrayIcon";
        private const string exitWhenClose = "ExitWhenClose";

        private const string onOffMode = "OnOffMode";

        /// <summary>
        /// Defaults to true when the key or value is missing, so automatic sync is on for a new
        /// user.
        /// </summary>
        public static bool GetAutoSync()
        {
            // Asks for full control even for a read. If the key exists but that access is refused,
            // the open throws rather than falling back to the default.
            RegistryKey setting = Registry.CurrentUser.OpenSubKey(settingKey, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);
            if (setting != null)
            {
                Object autoSyncValue = setting.GetValue(autoSync);
                if (autoSyncValue != null)
                    return Convert.ToBoolean(autoSyncValue);
            }
            // Reached when there is no settings key or no AutoSync value.
            return true;
        }

        /// <summary>
        /// Creates the settings key on first write. The bool is stored through SetValue and read
        /// back with Convert.ToBoolean.
        /// </summary>
        public static void SetAutoSync(bool set)
        {
            RegistryKey setting = Registry.CurrentUser.OpenSubKey(settingKey, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);
            if (setting == null)
            {
                setting = Registry.CurrentUser.CreateSubKey(settingKey);
            }
            setting.SetValue(autoSync, set);
        }

        /// <summary>
        /// Sync interval. Defaults to 3 when unset. Any stored value that converts to Int32 is
        /// returned unchecked.
        /// </summary>
        public static int GetAutoSyncSec()
        {
            RegistryKey setting = Registry.CurrentUser.OpenSubKey(settingKey, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);
            if (setting != null)
            {
                Object autoSyncSecValue = setting.GetValue(autoSyncSec);
                if(autoSyncSecValue != null)
                    return Convert.ToInt32(autoSyncSecValue);
            }
            // Default interval used when nothing is stored.
            return 3;
        }

        public static void SetAutoSyncSec(int set)
        {
            RegistryKey setting = Registry.CurrentUser.OpenSubKey(settingKey, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);
            if (setting == null)
            {
                setting = Registry.CurrentUser.CreateSubKey(settingKey);
            }
            setting.SetValue(autoSyncSec, set);
        }

        /// <summary>
        /// Local auto-save defaults to off.
        /// </summary>
        public static bool GetAutoSave()
        {
            RegistryKey setting = Registry.CurrentUser.OpenSubKey(settingKey, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);
            if (setting != null)
            {
                Object localAutoSaveValue = setting.GetValue(localautoSave);
                if (localAutoSaveValue != null)
                    return Convert.ToBoolean(localAutoSaveValue);
            }
            return false;
        }

        public static void SetAutoSave(bool set)
        {
            RegistryKey setting = Registry.CurrentUser.OpenSubKey(settingKey, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);
            if (setting == null)
            {
                setting = Registry.CurrentUser.CreateSubKey(settingKey);
            }
            setting.SetValue(localautoSave, set);
        }

        /// <summary>
        /// Sync notification defaults to on.
        /// </summary>
        public static bool GetSyncNotification()
        {
            RegistryKey setting = Registry.CurrentUser.OpenSubKey(settingKey, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);
            if (setting != null)
            {
                Object syncNotificationValue = setting.GetValue(syncNotification);
                if (syncNotificationValue != null)
                    return Convert.ToBoolean(syncNotificationValue);
            }
            return true;
        }

        public static void SetSyncNotification(bool set)
        {
            RegistryKey setting = Registry.CurrentUser.OpenSubKey(settingKey, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);
            if (setting == null)
            {
                setting = Registry.CurrentUser.CreateSubKey(settingKey);
            }
            setting.SetValue(syncNotification, set);
        }

        /// <summary>
        /// Starting in the tray defaults to off.
        /// </summary>
        public static bool GetStartWithTrayIcon()
        {
            RegistryKey setting = Registry.CurrentUser.OpenSubKey(settingKey, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);
            if (setting != null)
            {
                Object startWithTrayIconValue = setting.GetValue(startWithTrayIcon);
                if (startWithTrayIconValue != null)
                    return Convert.ToBoolean(startWithTrayIconValue);
            }
            return false;
        }

        public static void SetStartWithTrayIcon(bool set)
        {
            RegistryKey setting = Registry.CurrentUser.OpenSubKey(settingKey, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);
            if (setting == null)
            {
                setting = Registry.CurrentUser.CreateSubKey(settingKey);
            }
            setting.SetValue(startWithTrayIcon, set);
        }

        /// <summary>
        /// Exiting on close defaults to off.
        /// </summary>
        public static bool GetExitWhenClose()
        {
            RegistryKey setting = Registry.CurrentUser.OpenSubKey(settingKey, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);
            if (setting != null)
            {
                Object exitWhenCloseValue = setting.GetValue(exitWhenClose);
                if (exitWhenCloseValue != null)
                    return Convert.ToBoolean(exitWhenCloseValue);
            }
            return false;
        }

        public static void SetExitWhenClose(bool set)
        {
            RegistryKey setting = Registry.CurrentUser.OpenSubKey(settingKey, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);
            if (setting == null)
            {
                setting = Registry.CurrentUser.CreateSubKey(settingKey);
            }
            setting.SetValue(exitWhenClose, set);
        }


        /// <summary>
        /// Uses a direct cast rather than Convert, so a stored value that is not a boxed int throws
        /// here. Defaults to 0.
        /// </summary>
        public static int GetOnOffMode()
        {
            RegistryKey setting = Registry.CurrentUser.OpenSubKey(settingKey, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);
            if (setting != null)
            {
                Object onOffModeValue = setting.GetValue(onOffMode);
                if (onOffModeValue != null)
                    return (int)onOffModeValue;
            }
            return 0;
        }

        /// <summary>
        /// Writes an int, so the cast in GetOnOffMode succeeds on the value written here.
        /// </summary>
        public static void SetOnOffMode(int set)
        {
            RegistryKey setting = Registry.CurrentUser.OpenSubKey(settingKey, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);
            if (setting == null)
            {
                setting = Registry.CurrentUser.CreateSubKey(settingKey);
            }
            setting.SetValue(onOffMode, set);
        }

        /// <summary>
        /// Autostart is "on" whenever the named value exists under the per-user Run key, whatever
        /// path it holds.
        /// </summary>
        public static bool GetAutoStartReg()
        {
            RegistryKey autoStartReg = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);
            if (autoStartReg != null)
            {
                if (autoStartReg.GetValue("DramezaCloudClipboard") != null)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing if the Run key cannot be opened. It is never created here.
        /// </summary>
        public static void SetAutoStartReg(bool set)
        {
            RegistryKey autoStartReg = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);
            if (autoStartReg != null)
            {
                if (set == true)
                {
                    // Stores the path of the running assembly, so moving the install requires
                    // writing this value again.
                    autoStartReg.SetValue("DramezaCloudClipboard", System.Reflection.Assembly.GetExecutingAssembly().Location);
                }
                else
                {
                    // Deletes the value only after checking it exists, because DeleteValue throws
                    // on a missing name.
                    if (autoStartReg.GetValue("DramezaCloudClipboard") != null)
                        autoStartReg.DeleteValue("DramezaCloudClipboard");
                }
            }
        }
    }
}
