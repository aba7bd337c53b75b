using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using updater.misc;

namespace updater
{
    /// <summary>
    /// Runs a fixpack command through the command processor, once the package's files match the
    /// Validation Pattern of its fpex.xml.
    /// </summary>
    class Launcher
    {
        /// <summary>
        /// INVOKESUCCEEDED and INVOKEFAILED are returned by Launch; EXITSUCCEEDED and EXITFAILED
        /// arrive through LaunchCompleted.
        /// </summary>
        public enum LaunchErrorCode { INVOKESUCCEEDED = 0, INVOKEFAILED, EXITSUCCEEDED, EXITFAILED };

        public class LaunchCompletedEventArgs : EventArgs
        {
            public LaunchErrorCode ErrorCode;
            public int ExitCode;
            public DateTime ExitTime;
        }

        public delegate void LaunchCompletedEventHandler(LaunchCompletedEventArgs e);

        public event LaunchCompletedEventHandler LaunchCompleted;

        /// <summary>
        /// Starts "cmd.exe /c cmd" in the command's folder, without a window. A self-upgrade is
        /// only started, since the updater shuts down next; otherwise the exit is awaited off the
        /// calling thread and raised through LaunchCompleted.
        /// </summary>
        public LaunchErrorCode Launch(string cmd, string[] files, string pattern, bool selfUpgrade)
        {
            Process process = new Process();
            try
            {
                if (!IsValid(files, pattern))
                {
                    LogtoFile.WriteLog("", (int)LogLevel.ERROR, "Validation failed: " + cmd, "Launch()");
                    return LaunchErrorCode.INVOKEFAILED;
                }
                process.StartInfo = new ProcessStartInfo("cmd.exe", "/c \"" + cmd + "\"")
                {
                    WorkingDirectory = Path.GetDirectoryName(cmd),
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                process.Start();
            }
            catch (Exception e)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, e.ToString(), "Launch()");
                return LaunchErrorCode.INVOKEFAILED;
            }

            if (!selfUpgrade)
            {
                ThreadPool.QueueUserWorkItem(delegate { WaitForExit(process); });
            }
            return LaunchErrorCode.INVOKESUCCEEDED;
        }

        private void WaitForExit(Process process)
        {
            LaunchCompletedEventArgs e = new LaunchCompletedEventArgs() { ErrorCode = LaunchErrorCode.EXITFAILED, ExitTime = DateTime.Now };
            try
            {
                process.WaitForExit();
                e.ExitCode = process.ExitCode;
                e.ExitTime = process.ExitTime;
                e.ErrorCode = LaunchErrorCode.EXITSUCCEEDED;
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, ex.ToString(), "WaitForExit()");
            }
            if (LaunchCompleted != null)
            {
                LaunchCompleted(e);
            }
        }

        /// <summary>
        /// The pattern is the uppercase SHA1 hex of each listed file, in list order, joined by
        /// ";". A missing or changed file, or an empty list, fails.
        /// </summary>
        private static bool IsValid(string[] files, string pattern)
        {
            if (files == null || files.Length == 0)
                return false;
            string[] digests = new string[files.Length];
            using (SHA1 sha1 = SHA1.Create())
            {
                for (int i = 0; i < files.Length; i++)
                {
                    if (!File.Exists(files[i]))
                        return false;
                    using (FileStream file = File.OpenRead(files[i]))
                    {
                        digests[i] = BitConverter.ToString(sha1.ComputeHash(file)).Replace("-", "");
                    }
                }
            }
            return String.Join(";", digests) == pattern;
        }
    }
}
