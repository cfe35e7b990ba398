using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

namespace CloudClipboard.Tests
{
    public class ProductConfigTests : IDisposable
    {
        private const string ProductKey = @"SOFTWARE\\Wow6432Node\\HNC\\Shared\\Install Information\\HOffice100";
        private const string TrialKey = @"Software\Hnc\Shared\10.0\Trial";

        private readonly TempAppData appData = new TempAppData();
        private readonly string userFolder;
        private readonly string systemFolder = Environment.GetFolderPath(Environment.SpecialFolder.SystemX86);

        public ProductConfigTests()
        {
            userFolder = Path.Combine(appData.Folder, "HNC", "User");
            Directory.CreateDirectory(Path.Combine(userFolder, "Common", "100"));
        }

        public void Dispose()
        {
            File.Delete(systemFolder + "\\WinHDB100.ini");
            File.Delete(systemFolder + "\\WinHDB100b.ini");
            appData.Dispose();
        }

        private string ExecuteFile
        {
            get { return userFolder + Path.DirectorySeparatorChar + "\\WinHDB100EC.ini"; }
        }

        /// <summary>
        /// The program's own date file format, through its private converters.
        /// </summary>
        private static byte[] DateBytes(int days)
        {
            MethodInfo convert = typeof(ProductConfig).GetMethod("convertDateToByte", BindingFlags.NonPublic | BindingFlags.Static);
            return (byte[])convert.Invoke(null, new object[] { DateTime.UtcNow.Date.AddDays(days) });
        }

        private static DateTime ReadDate(string file)
        {
            MethodInfo convert = typeof(ProductConfig).GetMethod("convertByteToDate", BindingFlags.NonPublic | BindingFlags.Static);
            return (DateTime)convert.Invoke(null, new object[] { File.ReadAllBytes(file) });
        }

        private void WriteOptionInfo(string option)
        {
            File.WriteAllText(Path.Combine(userFolder, "Common", "100", "optionInfo.xml"),
                "<Root><Common><OptionInfo>" + option + "</OptionInfo></Common></Root>");
        }

        private static void SetHideTime(DateTime time)
        {
            long seconds = (long)(time - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(TrialKey))
                key.SetValue("hide", (int)seconds, RegistryValueKind.DWord);
        }

        [Theory]
        [InlineData("0000000-0000000-0000000-0000000", true)]
        [InlineData("0000000000000000000000000000", true)]
        [InlineData("1111111-1111111-1111111-1111111", true)]
        [InlineData("1111111111111111111111111111", true)]
        [InlineData("1234567-1234567-1234567-1234567", false)]
        [InlineData(null, false)]
        public void TrialIdsAreRecognisedWithAndWithoutDashes(string id, bool trial)
        {
            using (new RegistryState(Registry.LocalMachine, ProductKey))
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ProductKey))
                {
                    if (id != null)
                        key.SetValue("ProductID", id);
                }
                Assert.Equal(trial, ProductConfig.isTrialProduct());
            }
        }

        [Theory]
        [InlineData(-10, 0, false)]
        [InlineData(-29, 0, false)]
        [InlineData(-30, 0, true)]
        [InlineData(-40, -5, true)]
        [InlineData(-10, 1, true)]
        public void ExpiryFollowsTheStartAndLastRunDates(int startDays, int lastRunDays, bool expired)
        {
            File.WriteAllBytes(systemFolder + "\\WinHDB100.ini", DateBytes(startDays));
            File.WriteAllBytes(ExecuteFile, DateBytes(lastRunDays));

            Assert.Equal(expired, ProductConfig.isExpired());
        }

        [Fact]
        public void EventTrialCountsFromItsOwnStartFile()
        {
            WriteOptionInfo("<EventTrial>1</EventTrial>");
            File.WriteAllBytes(systemFolder + "\\WinHDB100.ini", DateBytes(-2));
            File.WriteAllBytes(systemFolder + "\\WinHDB100b.ini", DateBytes(-40));

            Assert.True(ProductConfig.isExpired());
        }

        [Fact]
        public void ExecuteDateIsKeptUnlessOlderThanToday()
        {
            byte[] tomorrow = DateBytes(1);
            File.WriteAllBytes(ExecuteFile, tomorrow);
            ProductConfig.setExecuteDate();
            Assert.Equal(tomorrow, File.ReadAllBytes(ExecuteFile));

            File.WriteAllBytes(ExecuteFile, DateBytes(-3));
            ProductConfig.setExecuteDate();
            Assert.Equal(DateTime.UtcNow.Date, ReadDate(ExecuteFile));
        }

        [Fact]
        public void ReminderComesBackAWeekAfterHiding()
        {
            using (new RegistryState(Registry.CurrentUser, TrialKey))
            {
                ProductConfig.setTrialDlgHideTime();
                Assert.False(ProductConfig.isShowTrialDlg());

                SetHideTime(DateTime.UtcNow.AddDays(-6));
                Assert.False(ProductConfig.isShowTrialDlg());

                SetHideTime(DateTime.UtcNow.AddDays(-8));
                Assert.True(ProductConfig.isShowTrialDlg());
            }
        }

        [Theory]
        [InlineData(-10, false)]
        [InlineData(-25, true)]
        public void GlobalTrialRemindsOnlyInItsLastWeek(int startDays, bool shown)
        {
            using (new RegistryState(Registry.CurrentUser, TrialKey).Cleared())
            {
                WriteOptionInfo("<GlobalTrial>1</GlobalTrial>");
                File.WriteAllBytes(systemFolder + "\\WinHDB100.ini", DateBytes(startDays));
                File.WriteAllBytes(ExecuteFile, DateBytes(0));

                Assert.Equal(shown, ProductConfig.isShowTrialDlg());
            }
        }

        [Theory]
        [InlineData("<GlobalTrial>1</GlobalTrial><EventTrial>0</EventTrial>", true, false)]
        [InlineData("<EventTrial>1</EventTrial>", false, true)]
        [InlineData("<GlobalTrial>0</GlobalTrial>", false, false)]
        [InlineData("<GlobalTrial>1", false, false)]
        [InlineData(null, false, false)]
        public void EditionComesFromOptionInfo(string option, bool global, bool eventTrial)
        {
            if (option != null)
                WriteOptionInfo(option);

            Assert.Equal(global, ProductConfig.isGlobalTrial());
            Assert.Equal(eventTrial, ProductConfig.isEventTrial());
        }
    }
}
