using Microsoft.Win32;
using Xunit;

namespace CloudClipboard.Tests
{
    public class ConfigDataTests
    {
        private const string SettingKey = @"Software\\Hnc\\CloudClipboard\\10.0\settings";
        private const string RunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        [Fact]
        public void NothingStoredGivesTheDefaults()
        {
            using (new RegistryState(Registry.CurrentUser, SettingKey).Cleared())
            {
                Assert.True(ConfigData.GetAutoSync());
                Assert.Equal(3, ConfigData.GetAutoSyncSec());
                Assert.False(ConfigData.GetAutoSave());
                Assert.True(ConfigData.GetSyncNotification());
                Assert.False(ConfigData.GetStartWithTrayIcon());
                Assert.False(ConfigData.GetExitWhenClose());
                Assert.Equal(0, ConfigData.GetOnOffMode());
            }
        }

        [Fact]
        public void StoredValuesAreReadBack()
        {
            using (new RegistryState(Registry.CurrentUser, SettingKey))
            {
                ConfigData.SetAutoSync(false);
                ConfigData.SetAutoSyncSec(42);
                ConfigData.SetAutoSave(true);
                ConfigData.SetSyncNotification(false);
                ConfigData.SetStartWithTrayIcon(true);
                ConfigData.SetExitWhenClose(true);
                ConfigData.SetOnOffMode(1);

                Assert.False(ConfigData.GetAutoSync());
                Assert.Equal(42, ConfigData.GetAutoSyncSec());
                Assert.True(ConfigData.GetAutoSave());
                Assert.False(ConfigData.GetSyncNotification());
                Assert.True(ConfigData.GetStartWithTrayIcon());
                Assert.True(ConfigData.GetExitWhenClose());
                Assert.Equal(1, ConfigData.GetOnOffMode());
            }
        }

        [Fact]
        public void AutoStartWritesAndRemovesTheRunValue()
        {
            using (new RegistryState(Registry.CurrentUser, RunKey))
            {
                Registry.CurrentUser.CreateSubKey(RunKey).Dispose();

                ConfigData.SetAutoStartReg(true);
                Assert.True(ConfigData.GetAutoStartReg());
                using (RegistryKey run = Registry.CurrentUser.OpenSubKey(RunKey))
                    Assert.Equal(typeof(ConfigData).Assembly.Location, run.GetValue("DramezaCloudClipboard"));

                ConfigData.SetAutoStartReg(false);
                Assert.False(ConfigData.GetAutoStartReg());
                ConfigData.SetAutoStartReg(false);
            }
        }
    }
}
