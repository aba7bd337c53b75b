/*
 * Writes the updater's settings under HKEY_LOCAL_MACHINE so a test starts with an empty data
 * folder and with every remote path under one server base, then returns that folder.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace tests
{
    /// <summary>
    /// Points the updater's registry settings at a fresh temp data folder and a loopback server.
    /// </summary>
    static class TestSettings
    {
        public const string Key = @"Software\OEM\Updater";

        public static string UseFreshDataDir(string serverBase = "http://127.0.0.1:9/")
        {
            string dir = Path.Combine(Path.GetTempPath(), "updater-tests", Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Key))
            {
                key.SetValue("DataDirPath", dir);
                key.SetValue("FpManifestRemotePath", serverBase + "ALU_FP/");
                key.SetValue("ApManifestRemotePath", serverBase + "ALU_APP/");
                key.SetValue("DowaloadRemoteBasePath", serverBase);
                key.SetValue("ReportRemotePath", serverBase + "ALU_REPORT/");
                key.SetValue("GAShost", serverBase.Substring("http://".Length).TrimEnd('/'));
                key.SetValue("IsFUBDLRDone", "True");
                key.SetValue("LastUpdateTime", DateTime.Now.ToString("o"));
            }
            return dir;
        }
    }
}
