using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace CloudClipboard
{
    /// <summary>
    /// Works out the edition (trial, global trial or event trial) and tracks trial start, last run
    /// and reminder muting.
    /// </summary>
    class ProductConfig
    {
        private const string GlobalTrial = "GlobalTrial";
        private const string EventTrial = "EventTrial";
        private const string Common = "Common";
        private const string OptionInfo = "OptionInfo";
        
        private static readonly byte[] seed = { 0, 1, 2, 3, 4, 5, 6, 7 };
        private static readonly byte[] xseed = { 8, 9, 10, 11, 12, 13, 14, 15 };
        /// <summary>
        /// The leading backslash is needed because these names are appended directly to a folder
        /// path.
        /// </summary>
        private const string HNC_TRIAL_CHECK_FILE = "\\WinHDB100.ini";
        private const string HNC_TRIAL_CHECK_FILE_B = "\\WinHDB100b.ini";
        private const string HNC_EXECUTE_CHECK_FILE = "\\WinHDB100EC.ini";

        private const string TrialProductId = "0000000-0000000-0000000-0000000";
        private const string GrobalProductId = "1111111-1111111-1111111-1111111";

        /// <summary>
        /// Trial length in days, counted from the start date.
        /// </summary>
        public const int TRIAL_LIMITE_DATE = 30;

        /// <summary>
        /// Reads the shared product ID from HKLM under the 32-bit view path. Returns null if the
        /// key or value is absent or not a string.
        /// </summary>
        private static string getProductId()
        {
            string offPath = @"SOFTWARE\\Wow6432Node\\HNC\\Shared\\Install Information\\HOffice100";
            RegistryKey key = Registry.LocalMachine.OpenSubKey(offPath, RegistryKeyPermissionCheck.ReadSubTree , System.Security.AccessControl.RegistryRights.ExecuteKey);
            if (key != null)
            {
                string id = key.GetValue("ProductID") as string;
                if (id != null) return id;
            }
            return null;
        }

        // Hoffice Trial Product Info  
        public static bool isTrialProduct()
        {
            string id = getProductId();

            // Matches both trial IDs, with or without dashes.
            if ((id!=null)&&(id.Equals(TrialProductId) || id.Equals(TrialProductId.Replace("-",""))
                || id.Equals(GrobalProductId) || id.Equals(GrobalProductId.Replace("-", "")))
                )
                return true ;
            return false;
        }

        /// <summary>
        /// True only if some Common/OptionInfo/GlobalTrial node's XML contains a "1" anywhere,
        /// including in attributes.
        /// </summary>
        public static bool isGlobalTrial()
        {
            bool ret = false;
            string optionInfo = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                Path.DirectorySeparatorChar + "HNC" + Path.DirectorySeparatorChar + "User" +
                Path.DirectorySeparatorChar + Common + Path.DirectorySeparatorChar + "100" + Path.DirectorySeparatorChar + "optionInfo.xml";
            // If the per-user optionInfo.xml is missing, it is seeded from a copy beside the
            // executable. If neither exists, the edition is not a trial.
            if(!File.Exists(optionInfo))
            {
                string exeLocation = System.IO.Path.GetDirectoryName(Application.ExecutablePath) + Path.DirectorySeparatorChar + "optionInfo.xml";
                if (!File.Exists(exeLocation))
                    return ret;
                // Copy throws if the target folder does not exist.
                File.Copy(exeLocation, optionInfo);
            }
            using (FileStream fs = File.OpenRead(optionInfo))
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external entities and DTDs are not fetched while loading.
                doc.XmlResolver = null;

                try
                {
                    doc.Load(fs);
                    XmlNodeList list = doc.DocumentElement.SelectNodes(Common);
                    if (list != null)
                    {
                        foreach (XmlNode item in list)
                        {
                            if (item.SelectSingleNode(OptionInfo) != null)
                            {
                                XmlNode node = item.SelectSingleNode(OptionInfo);
                                if (node != null)
                                {
                                    if (node.SelectSingleNode(GlobalTrial) != null)
                                    {
                                        node = node.SelectSingleNode(GlobalTrial);
                                        if (node.OuterXml.Contains("1"))
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (XmlException)
                {}
            }
            return ret;
        }

        /// <summary>
        /// Same lookup as isGlobalTrial, but for the EventTrial node.
        /// </summary>
        public static bool isEventTrial()
        {
            bool ret = false;
            string optionInfo = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                Path.DirectorySeparatorChar + "HNC" + Path.DirectorySeparatorChar + "User" +
                Path.DirectorySeparatorChar + Common + Path.DirectorySeparatorChar + "100" + Path.DirectorySeparatorChar + "optionInfo.xml";
            if (!File.Exists(optionInfo))
            {
                string exeLocation = System.IO.Path.GetDirectoryName(Application.ExecutablePath) + Path.DirectorySeparatorChar + "optionInfo.xml";
                if (!File.Exists(exeLocation))
                    return ret;
                File.Copy(exeLocation, optionInfo);
            }
            using (FileStream fs = File.OpenRead(optionInfo))
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;

                try
                {
                    doc.Load(fs);
                    XmlNodeList list = doc.DocumentElement.SelectNodes(Common);
                    if (list != null)
                    {
                        foreach (XmlNode item in list)
                        {
                            if (item.SelectSingleNode(OptionInfo) != null)
                            {
                                XmlNode node = item.SelectSingleNode(OptionInfo);
                                if (node != null)
                                {
                                    if (node.SelectSingleNode(EventTrial) != null)
                                    {
                                        node = node.SelectSingleNode(EventTrial);
                                        if (node.OuterXml.Contains("1"))
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (XmlException)
                { }
            }
            return ret;
        }

        /// <summary>
        /// Expired when the last run date is in the future, when it is past start plus 30 days, or
        /// when less than one day of the trial remains.
        /// </summary>
        public static bool isExpired()
        {
            DateTime startTime = getStartTime();
            DateTime endTime = getExcuteDate();

            // A last run date later than now counts as expired.
            if (endTime > DateTime.UtcNow) return true;

            TimeSpan span = startTime.AddDays(TRIAL_LIMITE_DATE) - endTime;
            if (endTime > startTime.AddDays(TRIAL_LIMITE_DATE) || span < new TimeSpan(24, 0, 0))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Start date read from the system folder. Falls back to now when the file is absent, which
        /// gives a full trial.
        /// </summary>
        public static DateTime getStartTime()
        {
            // The file name depends on the edition, so event trials and other trials keep separate
            // start dates.
            string trialCheckFile = Environment.GetFolderPath(Environment.SpecialFolder.SystemX86) + getTrialCheckFile();
            if (!File.Exists(trialCheckFile))
            {
                return DateTime.UtcNow;
            }

            byte[] byteSamples = File.ReadAllBytes(trialCheckFile);
            
            return convertByteToDate(byteSamples);
        }

        /// <summary>
        /// Records today's date as the last run. A stored date that is not earlier than today is
        /// left unchanged.
        /// </summary>
        public static void setExecuteDate()
        {
            string trialCheckFile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                Path.DirectorySeparatorChar + "HNC" + Path.DirectorySeparatorChar + "User" +
                Path.DirectorySeparatorChar + HNC_EXECUTE_CHECK_FILE;

            DateTime now = DateTime.UtcNow;
            if (File.Exists(trialCheckFile))
            {
                byte[] byteSamples = File.ReadAllBytes(trialCheckFile);
                DateTime activate = convertByteToDate(byteSamples);
                if (activate >= now)
                    return;
            }
            byte[] dates = convertDateToByte(now);
            if (dates != null)
            {
                // Always writes 16 bytes from offset 0, so an existing file of the same length is
                // fully overwritten.
                using (FileStream fs = new FileStream(trialCheckFile, FileMode.OpenOrCreate))
                {
                    fs.Write(dates, 0, dates.Length);
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// Last recorded run date, or now if it was never written.
        /// </summary>
        private static DateTime getExcuteDate()
        {
            string trialCheckFile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                Path.DirectorySeparatorChar + "HNC" + Path.DirectorySeparatorChar + "User" +
                Path.DirectorySeparatorChar + HNC_EXECUTE_CHECK_FILE;
            if (File.Exists(trialCheckFile))
            {
                byte[] byteSamples = File.ReadAllBytes(trialCheckFile);
                DateTime date = convertByteToDate(byteSamples);
                return date;
            }
            return DateTime.UtcNow;
        }

        /// <summary>
        /// For a global trial, the reminder is shown only in the last week or after expiry. For any
        /// trial, it is shown when the last run is more than 7 days after the hide time.
        /// </summary>
        public static bool isShowTrialDlg()
        {
            if (isGlobalTrial())
            {
                DateTime startTime = getStartTime();
                DateTime endTime = getExcuteDate();


                // 시간이 뒤로갔다면 사용할 수 없다.
                if (endTime > DateTime.UtcNow) return false;

                // 체험판이..만료되지 않았다면 팝업할 필요 없음
                TimeSpan span = startTime.AddDays(TRIAL_LIMITE_DATE - 7.0) - endTime;
                // Empty branch: this condition falls through to the hide-time check.
                if (endTime > startTime.AddDays(TRIAL_LIMITE_DATE - 7.0) || span < new TimeSpan(24, 0, 0))
                {
                }
                else
                {
                    return false;
                }
            }

            // The hide time is stored as seconds since the Unix epoch. A value of 0 means it was
            // never muted, which makes the reminder due.
            DateTime hideTime = new DateTime(1970, 01, 01, 0, 0, 0, DateTimeKind.Utc);

            DateTime now = getExcuteDate();
            // 시간이 뒤로갔다면 사용할 수 없다.
            if (now > DateTime.UtcNow) return false;


            long hide = getTrialDlgHideTime();


            // Converts seconds to ticks (10,000,000 per second).
            TimeSpan hideSpan = new TimeSpan(hide * 10000000);


            hideTime = hideTime.Add(hideSpan);

            hideTime = hideTime.AddDays(7.0);

            if (now > hideTime) return true;


            return false;

        }

        /// <summary>
        /// Stores the current Unix time in seconds as a DWord under the shared Trial key.
        /// </summary>
        public static void setTrialDlgHideTime()
        {
            string RegPath = @"Software\Hnc\Shared\10.0\Trial";

            RegistryKey setting = Registry.CurrentUser.OpenSubKey(RegPath, RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.FullControl);
            if (setting == null)
            {
                setting = Registry.CurrentUser.CreateSubKey(RegPath);
            }

            if (setting != null)
            {
                DateTime now = DateTime.UtcNow;
                TimeSpan span = now - new DateTime(1970, 01, 01, 0, 0, 0, DateTimeKind.Utc);
                long hide = span.Ticks / 10000000; //10000000은 1초
                setting.SetValue("hide", hide, RegistryValueKind.DWord);
            }
        }

        private static long getTrialDlgHideTime()
        {
            string RegPath = @"Software\Hnc\Shared\10.0\Trial";
            Hnc.Controls.Registry registry = new Hnc.Controls.Registry(RegPath);
            if (registry.IsValid())
            {
                object obj = registry.GetValue("hide");
                return System.Convert.ToInt64(obj);
            }
            return 0;
        }

        /// <summary>
        /// Event trials use the "b" file name.
        /// </summary>
        private static string getTrialCheckFile()
        {
            if (isEventTrial())
                return HNC_TRIAL_CHECK_FILE_B;
            else
                return HNC_TRIAL_CHECK_FILE;
        }

        /// <summary>
        /// Expects exactly 16 bytes and returns now otherwise. It rebuilds "yyyyMMdd" from the XOR
        /// of paired bytes. Non-digit content makes Convert or DateTime throw.
        /// </summary>
        private static DateTime convertByteToDate(byte[] strcode)
        {
            // Half the length is the number of date characters, so only a 16-byte file yields 8.
            int textlen = strcode.Length / 2;
            byte[] tempSeed = new byte[textlen];
            Int32[] tempBits = new Int32[textlen];
            if (textlen != xseed.Length)
            {
                return DateTime.UtcNow;
            }


            for (int i = 0; i < textlen; i++)
            {
                tempSeed[i] = strcode[xseed[i]];
                tempBits[i] = strcode[seed[i]] ^ tempSeed[i % 8];
            }

            StringBuilder sb = new StringBuilder();
            sb.Append((char)tempBits[0]);
            sb.Append((char)tempBits[1]);
            sb.Append((char)tempBits[2]);
            sb.Append((char)tempBits[3]);
            String year = sb.ToString();
            sb.Clear();

            sb.Append((char)tempBits[4]);
            sb.Append((char)tempBits[5]);
            String month = sb.ToString();
            sb.Clear();

            sb.Append((char)tempBits[6]);
            sb.Append((char)tempBits[7]);
            String day = sb.ToString();

            // Produces a date at midnight with Kind Unspecified.
            DateTime date = new DateTime(Convert.ToInt32(year), Convert.ToInt32(month), Convert.ToInt32(day));
            return date;
        }

        /// <summary>
        /// Inverse of convertByteToDate. Random key bytes in 65..128 are placed at the xseed
        /// positions, and the date digits XORed with them at the seed positions.
        /// </summary>
        private static byte[] convertDateToByte(DateTime date)
        {
            byte[] temp = new byte[xseed.Length * 2];
            byte[] tempSeed = new byte[xseed.Length];
            Int32[] tempBits = new Int32[xseed.Length];
            byte[] text = new byte[xseed.Length];


            // This builds the 8 characters "yyyyMMdd", for example 2020-03-05 → "20200305". A year
            // above 9999 cannot occur, so the length check only guards the layout.
            string str = date.Year.ToString("D4") + date.Month.ToString("D2") + date.Day.ToString("D2");
            if (text.Length != str.Length)
            {
                return null;
            }
            for (int k = 0; k < str.Length; k++)
            {
                text[k] = (byte)str[k];
            }
            Random r = new Random();
            for (int i = 0; i < xseed.Length * 2; i++)
            {
                // Each key slot is written twice. The second random value is the one kept.
                tempSeed[i / 2] = (byte)((r.Next(32767) * 63 / 32767) + 65);
                temp[xseed[i / 2]] = tempSeed[i / 2];
            }

            for (int j = 0; j < xseed.Length; j++)
            {
                temp[seed[j]] = text[j];
            }

            for (int j = 0; j < xseed.Length; j++)
            {
                temp[seed[j]] = (byte)((int)temp[seed[j]] ^ (int)tempSeed[j % 8]);
            }
            return temp;
        }
    }
}
