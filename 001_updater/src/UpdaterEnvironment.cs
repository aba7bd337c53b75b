/*
 * Keeps the updater's settings as string values under one HKLM key and turns them into typed
 * properties: each getter parses the stored text and falls back to a fixed default when the value
 * is missing or unreadable, and each setter writes the text form back. Registry reads and writes
 * share registryLock, and any registry error is logged and swallowed, so getters return their
 * default and setters leave the stored value unchanged. Local file paths are all built under
 * DataDirPath. Model, SN and the brand are read once, when their class is first initialised, and
 * stay fixed for the process.
 */
using System;
using System.IO;
using System.Management;
using System.Threading;
using Microsoft.Win32;
using updater.misc;

namespace updater
{
    /// <summary>
    /// The updater's settings, kept as strings under one HKLM key, and the facts about this
    /// machine that the checks send.
    /// </summary>
    static class UpdaterEnvironment
    {
        private const string REG_UPDATER = @"Software\OEM\Updater";

        /// <summary>
        /// Settings are read from many threads at once; this keeps those reads in order.
        /// </summary>
        private static readonly object registryLock = new object();

        public enum BrandEnum { Alririo, Founder, Gateway, TelmeTix }

        /// <summary>
        /// The values 1 to 3 match the numbering of STOPSTATUS in MainWindow.
        /// </summary>
        public enum StopWindowsResult { YES_RESULT = 1, NO_RESULT = 2, CANCEL_RESULT = 3 }

        /// <summary>
        /// Guards every load and save of the meta file.
        /// </summary>
        public static readonly Mutex XmlMutex = new Mutex();

        /// <summary>
        /// Copied from the registry once, when the class is initialised, so later writes to
        /// UpdateTimeInterval leave this value as it was at startup.
        /// </summary>
        public static readonly TimeSpan PreUpdateTimeInterval = UpdateTimeInterval;

        /// <summary>
        /// The updater's version; DwordVersion is its digits read as one number.
        /// </summary>
        public const string Version = "ALU2.00.3000";

        public static uint DwordVersion
        {
            // Keeps only the digits of Version and parses them: "ALU2.00.3000" gives "2003000", so
            // the result is 2003000.
            get { return UInt32.Parse(new string(Array.FindAll(Version.ToCharArray(), Char.IsDigit))); }
        }

        public static string HeaderAlririoMsg = "?SN=";

        private static string GetSetting(string name, string defaultValue)
        {
            // Returns defaultValue when the key or the value does not exist, or when reading
            // fails.
            return GetRegistryValue(REG_UPDATER, name, defaultValue);
        }

        private static void SetSetting(string name, string value)
        {
            try
            {
                // The lock covers opening, writing and closing the key. CreateSubKey makes the key
                // if it is missing, so the first save also creates the key.
                lock (registryLock)
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(REG_UPDATER))
                {
                    key.SetValue(name, value, RegistryValueKind.String);
                }
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, ex.ToString(), "");
            }
        }

        private static bool GetBool(string name, bool defaultValue)
        {
            bool value;
            // A missing value comes back as null, TryParse then fails and the default is used.
            // bool.ToString writes "True" or "False", which TryParse reads back without regard to
            // case.
            return bool.TryParse(GetSetting(name, null), out value) ? value : defaultValue;
        }

        /// <summary>
        /// Kept as ticks, so TimeSpan.MaxValue, meaning never, survives.
        /// </summary>
        public static TimeSpan UpdateTimeInterval
        {
            get
            {
                long ticks;
                // Unset or non-numeric text gives seven days; for example, a stored "864000000000"
                // is one day.
                return long.TryParse(GetSetting("UpdateTimeInterval", null), out ticks) ? new TimeSpan(ticks) : TimeSpan.FromDays(7);
            }
            set { SetSetting("UpdateTimeInterval", value.Ticks.ToString()); }
        }

        public static DateTime LastUpdateTime
        {
            get
            {
                DateTime time;
                // The value is saved in the "o" round-trip format, and RoundtripKind keeps its
                // Local or Utc kind when read back. Missing text gives DateTime.MinValue, so
                // IsLaunchPostAfterReboot is then true.
                return DateTime.TryParse(GetSetting("LastUpdateTime", null), null, System.Globalization.DateTimeStyles.RoundtripKind, out time) ? time : DateTime.MinValue;
            }
            set { SetSetting("LastUpdateTime", value.ToString("o")); }
        }

        public static bool IsLastCheckStatusGood
        {
            get { return GetBool("IsLastCheckStatusGood", false); }
            set { SetSetting("IsLastCheckStatusGood", value.ToString()); }
        }

        public static bool IsFUBDLRDone
        {
            get { return GetBool("IsFUBDLRDone", false); }
            set { SetSetting("IsFUBDLRDone", value.ToString()); }
        }

        public static string UILanguage
        {
            get { return GetSetting("UILanguage", "EN"); }
        }

        public static string GAKeyDim
        {
            get { return GetSetting("GAKeyDim", ""); }
        }

        public static string GAShost
        {
            get { return GetSetting("GAShost", "www.reporthost1.example"); }
        }

        public static string GASaccount
        {
            get { return GetSetting("GASaccount", "<GA_ACCOUNT_ID_1>"); }
        }

        public static string FpManifestRemotePath
        {
            get { return GetSetting("FpManifestRemotePath", "http://liveupdate.example/ALU_FP/"); }
        }

        public static string ApManifestRemotePath
        {
            get { return GetSetting("ApManifestRemotePath", "http://liveupdate.example/ALU_APP/"); }
        }

        /// <summary>
        /// UpgradeItem appends application/fixpack/&lt;id&gt;/Fixpack-D.zip or Fixpack-B.zip.
        /// </summary>
        public static string DowaloadRemoteBasePath
        {
            get { return GetSetting("DowaloadRemoteBasePath", "http://liveupdate.example/"); }
        }

        public static string ReportRemotePath
        {
            get { return GetSetting("ReportRemotePath", "http://liveupdate.example/ALU_REPORT/"); }
        }

        /// <summary>
        /// The folder that holds the manifests, the meta file and the downloads.
        /// </summary>
        public static string DataDirPath
        {
            get { return GetSetting("DataDirPath", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "OEM", "Updater")); }
        }

        public static string FpManifestLocalPath
        {
            get { return Path.Combine(DataDirPath, "fp.xml"); }
        }

        public static string ApManifestLocalPath
        {
            get { return Path.Combine(DataDirPath, "ap.xml"); }
        }

        public static string SelfUpgradeDirPath
        {
            get { return Path.Combine(DataDirPath, "SelfUpgrade"); }
        }

        public static string LocalDownloadDirPath
        {
            get { return Path.Combine(DataDirPath, "Download"); }
        }

        /// <summary>
        /// Created empty on first use, because UpgradeItem only saves into an existing file.
        /// </summary>
        public static string UpdaterMetaFilePath
        {
            get
            {
                string path = Path.Combine(DataDirPath, "updater2.xml");
                // An unnamed Mutex works only inside this process; it is taken and released on the
                // same thread here, as a Mutex requires.
                XmlMutex.WaitOne();
                try
                {
                    if (!File.Exists(path))
                    {
                        Directory.CreateDirectory(DataDirPath);
                        // If creating the folder or the file fails, the error is logged and the
                        // path is still returned, even though no file may exist there.
                        File.WriteAllText(path, "<updater2><packages/></updater2>");
                    }
                }
                catch (Exception ex)
                {
                    LogtoFile.WriteLog("", (int)LogLevel.ERROR, ex.ToString(), "");
                }
                finally
                {
                    XmlMutex.ReleaseMutex();
                }
                return path;
            }
        }

        /// <summary>
        /// True when the system has started since the last check.
        /// </summary>
        public static bool IsLaunchPostAfterReboot
        {
            // Now minus the uptime gives the boot time, which is compared with the last check. For
            // example, with two hours of uptime and a check yesterday, the boot came later, so the
            // result is true. The uint cast reads a negative TickCount as its unsigned value, so
            // uptimes up to about 49.7 days are counted correctly.
            get { return DateTime.Now - TimeSpan.FromMilliseconds((uint)Environment.TickCount) > LastUpdateTime; }
        }

        /// <summary>
        /// The FUB/DLR string is sent until the first good check; then it is empty.
        /// </summary>
        public static string FUBDLR
        {
            get
            {
                if (IsFUBDLRDone)
                    return string.Empty;
                try
                {
                    // A null result is turned into an empty string, so callers never get null.
                    return FUB.GetFUBString() ?? string.Empty;
                }
                catch (Exception ex)
                {
                    LogtoFile.WriteLog("", (int)LogLevel.ERROR, ex.ToString(), "");
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Read once, when the class is initialised; "UNKNOWN" stays if WMI fails or returns no
        /// instances.
        /// </summary>
        public static readonly string Model = GetWmiValue("Win32_ComputerSystem", "Model", "UNKNOWN");

        public static readonly string SN = GetWmiValue("Win32_BIOS", "SerialNumber", "");

        /// <summary>
        /// Read as IDCard reads the model and the BIOS serial: the last instance wins, trimmed.
        /// </summary>
        private static string GetWmiValue(string wmiClass, string property, string defaultValue)
        {
            string value = defaultValue;
            try
            {
                // Builds a WMI path of the form \\machine\root\cimv2:Class on the local machine.
                ManagementClass WMIClass = new ManagementClass(@"\\" + Environment.MachineName + @"\root\cimv2:" + wmiClass);
                foreach (ManagementObject MO in WMIClass.GetInstances())
                {
                    // A null property value makes ToString throw; the catch below logs it and the
                    // method returns whatever value had been set by then.
                    value = MO.Properties[property].Value.ToString().Trim();
                }
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, ex.ToString(), "");
            }
            return value;
        }

        /// <summary>
        /// The last logged-on user's name without its domain, lower-cased and trimmed.
        /// </summary>
        public static string LastLoginUserName
        {
            get
            {
                string user = GetRegistryValue(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Authentication\LogonUI", "LastLoggedOnUser", "");
                // When there is no backslash, LastIndexOf gives -1, so the whole string is kept;
                // "CORP\Alice " becomes "alice", and an empty value stays empty.
                return user.Substring(user.LastIndexOf('\\') + 1).ToLower().Trim();
            }
        }

        private static string GetRegistryValue(string keyName, string valueName, string defaultValue)
        {
            try
            {
                lock (registryLock)
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName))
                {
                    // OpenSubKey returns null for a missing key, and that case gives the default.
                    // Values that are not strings are returned through ToString.
                    object value = key == null ? null : key.GetValue(valueName);
                    return value == null ? defaultValue : value.ToString();
                }
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, ex.ToString(), "");
                return defaultValue;
            }
        }

        /// <summary>
        /// The brand, from the Brand value of HKLM\SOFTWARE\OEM\Metadata as IDCard reads it.
        /// TelmeTix is the Packard Bell brand; anything unmatched is Alririo.
        /// </summary>
        public static class ComputerBrand
        {
            /// <summary>
            /// Being a nested static class, the registry is read only when Brand is first used. The
            /// value is lower-cased first, so the matching below ignores case.
            /// </summary>
            public static readonly BrandEnum Brand = GetBrand(GetRegistryValue(@"SOFTWARE\OEM\Metadata", "Brand", "").ToLowerInvariant());

            private static BrandEnum GetBrand(string brand)
            {
                // The checks run in order, so text containing both "gate" and "pack" is Gateway.
                // An empty value matches none of them.
                if (brand.Contains("gate")) return BrandEnum.Gateway;
                if (brand.Contains("pack")) return BrandEnum.TelmeTix;
                if (brand.Contains("founder")) return BrandEnum.Founder;
                return BrandEnum.Alririo;
            }
        }
    }
}
