/*
 * Reads a short text record that begins with "[FUB],FUB=", taken from a UEFI firmware variable or
 * from a 512-byte block of the first physical disk, and returns it normalised. GetFUBString first
 * calls EnablePriv to turn on the system-environment privilege in the process token, then probes
 * the firmware to choose between UEFI and legacy BIOS. If the privilege cannot be enabled, or
 * anything throws, the disk is read instead. Both paths pass the bytes through readToNull, turn
 * CRLF into commas and validate the result, so the caller gets a record of at most 32 characters
 * or an EMPTY or ERROR marker record.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Threading;

using System.Windows.Controls.Primitives;

namespace updater.misc
{
    public static class FUB
    {
        private const short FILE_ATTRIBUTE_NORMAL = 0x80;
        private const short INVALID_HANDLE_VALUE = -1;
        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint FILE_SHARE_READ = 0x00000001;
        private const uint FILE_SHARE_WRITE = 0x00000002;
        private const uint CREATE_NEW = 1;
        private const uint CREATE_ALWAYS = 2;
        private const uint OPEN_EXISTING = 3;
        private const uint FILE_BEGIN = 0;
        private const uint FILE_CURRENT = 1;
        private const uint FILE_END = 2;
        /// <summary>
        /// Markers placed into "[FUB],FUB=" + marker + "," when the record is invalid or unreadable
        /// (ERROR) or blank (EMPTY).
        /// </summary>
        private const string ErrorFubdlr = "ERROR";
        private const string EmptyFubdlr = "EMPTY";
        private const int SE_PRIVILEGE_ENABLED = 0x00000002;
        private const int TOKEN_QUERY = 0x00000008;
        private const int TOKEN_ADJUST_PRIVILEGES = 0x00000020;
        private const string SE_SYSTEM_ENVIRONMENT_NAME = "SeSystemEnvironmentPrivilege";
        /// <summary>
        /// Name and vendor GUID of the firmware variable read in UEFI mode.
        /// </summary>
        private const string VARIABLE_NAME = "FUB";
        private const string VARIABLE_GUID = "{1DD54778-F3EA-11E0-AF9A-84914824019B}";
        /// <summary>
        /// Mirrors TOKEN_PRIVILEGES holding exactly one LUID_AND_ATTRIBUTES. Pack = 1 places the
        /// fields at offsets 0, 4 and 12 with no padding, 16 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct TokPriv1Luid
        {
            public int Count;
            public long Luid;
            public int Attr;
        }
        //Call Window API
        [DllImport("Kernel32.dll")]
        private static extern IntPtr CreateFile(string fileName, uint accessFlag, uint shareMode, IntPtr security, uint createFlag, uint attributeFlag, IntPtr tempfile);
        [DllImport("Kernel32.dll")]
        private static extern bool ReadFile(IntPtr handle, [Out]byte[] buffer, uint bufferLength, ref uint length, IntPtr overLapped);
        [DllImport("Kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);
        [DllImport("Kernel32.dll")]
        private static extern uint SetFilePointer(IntPtr handle, int offset, IntPtr distance, uint flag);
        /// <summary>
        /// SetLastError = true makes Marshal.GetLastWin32Error valid right after this call, which
        /// the UEFI probe depends on.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true)]
        private static extern uint GetFirmwareEnvironmentVariable(string name, string guid, IntPtr outBuffer, Int32 outBufferSize);
        [DllImport("Kernel32.dll")]
        private static extern uint GetLastError();
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool AdjustTokenPrivileges(
        IntPtr htok, bool disall, ref TokPriv1Luid newst,
        int len, IntPtr prev, IntPtr relen);
        [DllImport("kernel32.dll")]
        static extern IntPtr GetCurrentProcess();
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool OpenProcessToken(IntPtr h, int acc, ref IntPtr phtok);
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool LookupPrivilegeValue(string host, string name,  ref long pluid);
        /// <summary>
        /// Builds a string from every non-zero byte, converting each byte to the char with the same
        /// code (0 to 255). Zeros are dropped wherever they occur, not only at the end, so {0x41,
        /// 0, 0x42, 0} yields "AB". An all-zero array gives an empty string, never null.
        /// </summary>
        private static string readToNull(byte[] _byteArray)
        {
            string _rtvString = string.Empty;
            //Process
            for (int i = 0; i < _byteArray.Length; i++)
            {
                if (Convert.ToChar(_byteArray[i]) != '\0')
                {
                    _rtvString = _rtvString + Convert.ToChar(_byteArray[i]);
                }
            }
            return _rtvString;
        }
        /// <summary>
        /// Returns 0 when the privilege has been enabled, the Win32 error code of the failing step
        /// otherwise, or 0xFFFFFFFF if an exception is thrown; GetFUBString treats any non-zero
        /// result as legacy BIOS. Each return that follows a successful OpenProcessToken closes the
        /// token handle first.
        /// </summary>
        private static UInt32 EnablePriv()
        {
            UInt32 rtvFlag = 0xFFFFFFFF;
            IntPtr htok;
            TokPriv1Luid tp;
            long luid;
            try
            {
                htok = IntPtr.Zero;
                luid = 0;
                if (!OpenProcessToken(GetCurrentProcess(), TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, ref htok))
                {
                    return (UInt32)Marshal.GetLastWin32Error();
                }
                if (!LookupPrivilegeValue(null, SE_SYSTEM_ENVIRONMENT_NAME, ref luid))
                {
                    FUB.CloseHandle(htok);
                    return (UInt32)Marshal.GetLastWin32Error();
                }
                // One privilege marked enabled; passing 0 and null for the previous-state
                // arguments means the old state is not returned.
                tp.Count = 1;
                tp.Luid = luid;
                tp.Attr = SE_PRIVILEGE_ENABLED;
                if (!AdjustTokenPrivileges(htok, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero))
                {
                    FUB.CloseHandle(htok);
                    return (UInt32)Marshal.GetLastWin32Error();
                }
                FUB.CloseHandle(htok);
                rtvFlag = 0x0;
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, ex.ToString(), "");
                rtvFlag = 0xFFFFFFFF;
            }
            return rtvFlag;
        }
        /// <summary>
        /// EnablePriv has to run before the probe, because the probe's result decides the mode. The
        /// returned string always contains "[FUB],FUB=", whether it is a valid record or one of the
        /// two markers.
        /// </summary>
        public static string GetFUBString()
        {
            string fubString = string.Empty;
            bool isUEFI = false;
            //Check the system is UEFI or Legacy BIOS
            try
            {
                if (0 == EnablePriv())
                {
                    UInt32 errCode = 0x0;
                    // Only the last error of this probe is used; its return value is ignored.
                    FUB.GetFirmwareEnvironmentVariable("", "{00000000-0000-0000-0000-000000000000}", IntPtr.Zero, 0);
                    // The probe's last error, saved by the marshaller right after the call, before
                    // the runtime can overwrite it. Error 1 means the firmware has no variable
                    // support, that is, legacy BIOS; any other outcome is taken as UEFI.
                    errCode = (UInt32)Marshal.GetLastWin32Error();
                    if (0x00000001 == errCode)
                    {
                        isUEFI = false;
                    }
                    else
                    {
                        isUEFI = true;
                    }
                }
                else
                {
                    isUEFI = false;
                }
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, ex.ToString(), "");
                isUEFI = false;
            }
            if (true == isUEFI)
            {
                //UEFI Mode!!
                try
                {
                    LogtoFile.WriteLog("", (int)LogLevel.ERROR, "isUEFI == true", "");
                    // The unmanaged buffer is zeroed before the read, so any bytes the firmware
                    // does not write come back as zero and are dropped by readToNull. A read that
                    // writes nothing therefore ends as the EMPTY marker.
                    byte[] regByte = new byte[512];
                    System.Array.Clear(regByte, 0, 512);
                    IntPtr regBuffer = Marshal.AllocHGlobal(512);
                    Marshal.Copy(regByte, 0, regBuffer, 512);
                    FUB.GetFirmwareEnvironmentVariable(FUB.VARIABLE_NAME, FUB.VARIABLE_GUID, regBuffer, 512);
                    Marshal.Copy(regBuffer, regByte, 0, 512);
                    fubString = FUB.readToNull(regByte);
                    // Example: "[FUB]\r\nFUB=ABC\r\n" becomes "[FUB],FUB=ABC,", 14 characters,
                    // which passes the check below.
                    fubString = fubString.Replace("\r\n", ",");
                    if (fubString == string.Empty)
                    {
                        fubString = "[FUB],FUB=" + FUB.EmptyFubdlr + ",";//If it's first time to get FUB, the fubvalue will be empty
                    }
                    // Also runs after the EMPTY substitution, which passes because that record has
                    // 16 characters and contains the prefix. A record lacking the prefix, or one
                    // of 33 or more characters, becomes the ERROR marker.
                    if (!fubString.Contains("[FUB],FUB=") || fubString.Length > 32)
                    {
                        fubString = "[FUB],FUB=" + FUB.ErrorFubdlr + ",";
                    }
                    Marshal.FreeHGlobal(regBuffer);
                }
                catch (Exception ex)
                {
                    LogtoFile.WriteLog("", 0, ex.ToString(), "");
                    fubString = "[FUB],FUB=" + FUB.ErrorFubdlr + ",";
                }
            }
            else
            {
                //Legacy BIOS Mode!!
                try
                {
                    LogtoFile.WriteLog("", (int)LogLevel.ERROR, "isUEFI == false", "");
                    // Opening a physical drive for reading normally requires
                    // administrator rights, and sharing writes, since the system has the disk open.
                    IntPtr handle = CreateFile("\\\\.\\physicaldrive0", GENERIC_READ, FILE_SHARE_READ | FILE_SHARE_WRITE, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
                    byte[] bufByte = new byte[512];
                    uint len = 0;
                    // Moves the handle 0x2000 bytes from the start of the disk, so the 512-byte
                    // read below begins there.
                    SetFilePointer(handle, 0x2000, IntPtr.Zero, FILE_BEGIN);
                    // The && short-circuit keeps ReadFile from being called when CreateFile
                    // returned an invalid handle.
                    bool isRead = handle != new IntPtr(INVALID_HANDLE_VALUE) && ReadFile(handle, bufByte, 512, ref len, IntPtr.Zero);
                    FUB.CloseHandle(handle);
                    // A disk that could not be opened or read is an ERROR, not an empty record.
                    if (!isRead)
                    {
                        throw new System.IO.IOException("physicaldrive0 could not be read");
                    }

                    //Copy to String
                    fubString = FUB.readToNull(bufByte);
                    // Same normalisation and checks as the UEFI path, with the same 32-character
                    // limit.
                    fubString = fubString.Replace("\r\n", ",");
                    if (fubString == string.Empty)
                    {
                        fubString = "[FUB],FUB=" + FUB.EmptyFubdlr + ",";//If it's first time to get FUB, the fubvalue will be empty
                    }
                    if (!fubString.Contains("[FUB],FUB=") || fubString.Length > 32)
                    {
                        fubString = "[FUB],FUB=" + FUB.ErrorFubdlr + ",";
                    }
                }
                catch
                {
                    fubString = "[FUB],FUB=" + FUB.ErrorFubdlr + ",";
                }
            }
            // Logged at ERROR level whatever the outcome.
            LogtoFile.WriteLog("", (int)LogLevel.ERROR, "FUBDLRString = " + fubString, "");
            return fubString;
        }
    }
}
