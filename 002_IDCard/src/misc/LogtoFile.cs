/*
 * Appends timestamped lines to a log file, gated by a debug level read once from the current
 * user's registry. The static constructor loads that level and builds the default path under the
 * common application data folder. WriteLog then filters each call by level, fills in a missing
 * path or caller, creates the folder if needed and appends the line. A mutex serializes writers,
 * and any failure while writing is swallowed so callers never see a logging exception.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Threading;

namespace IDCard.misc
{
    class LogtoFile
    {
        /// <summary>
        /// Log levels. Ex is the level that every error call passes.
        /// </summary>
        public enum LogLevel { Ex = 5 }

        private static string sLogProgName = "Identity Card";
        private static string sLogFileName = "IDCard2.0.log";
        /// <summary>
        /// Subkey under HKEY_CURRENT_USER whose value named by REG_DEBUG sets the debug level.
        /// </summary>
        public static string REG_ASL = @"Software\OEM\" + sLogProgName + @"\Log";
        private static string REG_DEBUG = "IDCard2.0";
        /// <summary>
        /// Zero turns logging off; it changes only when the registry value exists and casts to int.
        /// </summary>
        private static int nDefaultDebugLevel = 0;
        private static string sDefaultLogFilePath = null;
        /// <summary>
        /// Unnamed, so it serializes threads within this process only.
        /// </summary>
        static Mutex mut = new Mutex();

        static LogtoFile()
        {
            try
            {
                // If the subkey is absent, OpenSubKey returns null and this line throws; the catch
                // then leaves the level at 0 and the default path null.
                object oDefautLevel = Registry.CurrentUser.OpenSubKey(REG_ASL).GetValue(REG_DEBUG);
                if(oDefautLevel != null)
                {
                    nDefaultDebugLevel = (int)oDefautLevel;
                }

                string sFullLogFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"OEM\" + sLogProgName + @"\Log\" + sLogFileName);
                sDefaultLogFilePath = sFullLogFilePath;
            }
            catch (Exception oExp)
            {
                Console.WriteLine("Error:" + oExp.ToString());
            }
        }

        // Default log file path:
        //<system drive>\program data\OEM\%sLogProgName%\Log\%sLogFileName%

        public static void WriteLog(string sFileNameWithPath, int nDebugLevel, string sFileContent, string sCaller)
        {
            // Checked before taking the mutex, so disabled logging returns at once.
            if (nDefaultDebugLevel == 0)
                return;

            try
            {
                // WaitOne sits inside the try so the finally always releases it; the inner catch
                // rethrows and the outer catch discards the error.
                mut.WaitOne();
                // With a registry level of 3, a call at LogLevel.Ex (5) is written while a call at
                // 2 is dropped.
                if (nDebugLevel >= nDefaultDebugLevel)
                {
                    System.IO.FileInfo logFile = null;
                    try
                    {
                        if (sFileNameWithPath == string.Empty) sFileNameWithPath = sDefaultLogFilePath;

                        if (sCaller == string.Empty)
                        {
                            System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace(true);
                            if (stackTrace.FrameCount > 1)
                            {
                                // Frame 0 is WriteLog itself, so frame 1 is the method that called
                                // it.
                                System.Diagnostics.StackFrame frame = stackTrace.GetFrame(1);
                                sCaller = frame.GetMethod().Name;
                            }
                        }

                        logFile = new System.IO.FileInfo(sFileNameWithPath);
                        if (!logFile.Directory.Exists)
                        {
                            System.IO.Directory.CreateDirectory(logFile.Directory.FullName);
                        }
                        logFile = null;

                        using (StreamWriter sWriter = System.IO.File.AppendText(sFileNameWithPath))
                        {
                            // Each line reads "<local time> [caller] message".
                            sWriter.WriteLine(String.Format("{0} [{1}] {2}", DateTime.Now.ToLocalTime(), sCaller, sFileContent));
                            sWriter.Flush();
                            sWriter.Close();
                        }

                    }
                    catch (Exception e) { throw e; }
                    finally
                    {
                        if (logFile != null) logFile = null;
                    }
                }
                else { return; }
            }
            catch
            {

            }
            finally
            {
                // release the mutex once done.
                mut.ReleaseMutex();
            }

        }
    }
}
