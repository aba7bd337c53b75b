/*
 * Reads a short FUB record either from a UEFI firmware variable or from a fixed 512-byte region of
 * the first physical disk, and returns it as a comma-separated string. GetFUBString first calls
 * EnablePriv to enable the system-environment privilege on the process token, then probes the
 * firmware-variable API. Error code 1 from the probe, a failed privilege step or an exception
 * selects the raw-disk path; any other result selects the firmware path. Both paths pass 512 bytes
 * through readToNull, turn CRLF pairs into commas and check the result. The caller gets a string
 * of at most 32 characters that contains "[FUB],FUB=", which may be the EMPTY or ERROR
 * placeholder.
 */
using System;
using System.Runtime.InteropServices;

namespace IDCard.misc
{
    public static class FUB
    {
        //Define for Win32API - CreateFile()
        private const Int16 FILE_ATTRIBUTE_NORMAL = 128;

        private const Int16 INVALID_HANDLE_VALUE = -1;
        private const UInt32 GENERIC_READ = 0x80000000;
        private const UInt32 GENERIC_WRITE = 0x40000000;
        private const UInt32 FILE_SHARE_READ = 0x00000001;
        private const UInt32 FILE_SHARE_WRITE = 0x00000002;
        private const UInt32 CREATE_NEW = 1;
        private const UInt32 CREATE_ALWAYS = 2;
        private const UInt32 OPEN_EXISTING = 3;

        private const UInt32 FILE_BEGIN = 0;

        private const UInt32 FILE_CURRENT = 1;
        private const UInt32 FILE_END = 2;
        private const string ErrorFubdlr = "ERROR";
        private const string EmptyFubdlr = "EMPTY";

        //For Win32API CreateFile function
        [DllImport("Kernel32.dll")]
        private static extern IntPtr CreateFile(string fileName, UInt32 accessFlag,
                                                UInt32 shareMode, IntPtr security, UInt32 createFlag,
                                                UInt32 attributeFlag, IntPtr tempfile);

        //For Win32API ReadFile function
        [DllImport("Kernel32.dll")]
        private static extern Boolean ReadFile(IntPtr handle, [Out] Byte[] buffer,
                                                        UInt32 bufferLength, ref UInt32 length, IntPtr overLapped);

        //For Win32API CloseHandle function
        [DllImport("Kernel32.dll")]
        private static extern Boolean CloseHandle(IntPtr handle);

        //For Win32API SetFilePointer function
        [DllImport("Kernel32.dll")]
        private static extern UInt32 SetFilePointer(IntPtr handle, Int32 offset, IntPtr distance, UInt32 flag);

        //For Win32API GetFirmwareEnvironmentVariable function
        [DllImport("Kernel32.dll", SetLastError = true)]
        private static extern UInt32 GetFirmwareEnvironmentVariable(
        string name,
        string guid,
        IntPtr outBuffer,
        Int32 outBufferSize
        );

        [DllImport("Kernel32.dll")]
        private static extern UInt32 GetLastError();

        //For enabling priviledge
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern Boolean AdjustTokenPrivileges(IntPtr htok, bool disall,
                                                            ref TokPriv1Luid newst, Int32 len, IntPtr prev, IntPtr relen);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern Boolean OpenProcessToken(IntPtr h, int acc, ref IntPtr phtok);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern Boolean LookupPrivilegeValue(string host, string name,
                                                            ref Int64 pluid);

        /// <summary>
        /// Pack = 1 keeps the 4-byte count, 8-byte LUID and 4-byte attributes back to back in 16
        /// bytes, in the shape AdjustTokenPrivileges expects for a single privilege entry.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct TokPriv1Luid
        {
            public Int32 Count;
            public Int64 Luid;
            public Int32 Attr;
        }

        private const Int32 SE_PRIVILEGE_ENABLED = 0x00000002;
        private const Int32 TOKEN_QUERY = 0x00000008;
        private const Int32 TOKEN_ADJUST_PRIVILEGES = 0x00000020;
        private const string SE_SYSTEM_ENVIRONMENT_NAME = "SeSystemEnvironmentPrivilege";

        //bios big
        private const string VARIABLE_NAME = "FUB";

        /// <summary>
        /// Together with VARIABLE_NAME, this names the firmware variable read on the UEFI path; the
        /// string is passed through unchanged.
        /// </summary>
        private const string VARIABLE_GUID = "{1DD54778-F3EA-11E0-AF9A-84914824019B}";

        /// <summary>
        /// Despite its name, this does not stop at the first zero byte: it drops every zero byte
        /// and keeps going, so bytes 'A',0,'B' give "AB". Each byte maps to the char with the same
        /// code, 0 to 255.
        /// </summary>
        private static string readToNull(Byte[] _byteArray)
        {
            String str = string.Empty;
            for (int i = 0; i < _byteArray.Length; i++)
            {
                if (Convert.ToChar(_byteArray[i]) != 0)
                {
                    str += Convert.ToChar(_byteArray[i]);
                }
            }

            return str;
        }

        /// <summary>
        /// Returns 0 when the privilege was enabled. A failing Win32 call returns its own error
        /// code, and an exception returns UInt32.MaxValue, so callers only test for zero.
        /// </summary>
        private static UInt32 EnablePriv()
        {
            UInt32 ret = UInt32.MaxValue;
            try
            {
                IntPtr hToken = IntPtr.Zero;
                Int64 pluid = 0L;

                if (false ==
                    OpenProcessToken(GetCurrentProcess(),
                            TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY,
                            ref hToken))
                {
                    // No token handle was obtained here, so there is nothing to close before
                    // returning.
                    return (UInt32)Marshal.GetLastWin32Error();
                }
                if (false ==
                LookupPrivilegeValue(null, SE_SYSTEM_ENVIRONMENT_NAME, ref pluid))
                {
                    // The token is already open, so each later exit closes it before returning the
                    // error code.
                    CloseHandle(hToken);
                    return (UInt32)Marshal.GetLastWin32Error();
                }
                // Only the privilege's own LUID is set, with the ENABLED attribute; the
                // previous-state and return-length arguments are passed as zero pointers.
                TokPriv1Luid tokprv;
                tokprv.Count = 1;
                tokprv.Luid = pluid;
                tokprv.Attr = SE_PRIVILEGE_ENABLED;
                if (false ==
                AdjustTokenPrivileges(hToken, false, ref tokprv, 0, IntPtr.Zero, IntPtr.Zero))
                {
                    CloseHandle(hToken);
                    return (UInt32)Marshal.GetLastWin32Error();
                }
                CloseHandle(hToken);
                ret = 0;
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog("", (Int32)LogtoFile.LogLevel.Ex, ex.ToString(), "");
                ret = UInt32.MaxValue;
            }
            return ret;
        }

        /// <summary>
        /// The UEFI decision must come first, because it picks which source is read. Every path,
        /// including exceptions, ends with a non-empty string that is logged and then returned.
        /// </summary>
        public static String GetFUBString()
        {
            String FUBDLRString = string.Empty;
            bool isUEFI = false;
            try
            {
                // If the privilege cannot be enabled, the firmware variable is not tried at all
                // and the disk path is used instead.
                if (EnablePriv() == 0)
                {
                    //For known weird problem, add this code to fix problem which will enable priviledge not real
                    GetFirmwareEnvironmentVariable("",
                        "{00000000-0000-0000-0000-000000000000}",
                        IntPtr.Zero,
                        0
                        );
                    // The probe's own last error, which the marshaller saved right after the call.
                    UInt32 uResult = (UInt32)Marshal.GetLastWin32Error();

                    if (uResult == 0x01)    //ERROR_INVALID_FUNCTION.
                    {
                        //bio mode
                        isUEFI = false;
                    }
                    else
                    {
                        // Any other error code, including success, is treated as UEFI.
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
                LogtoFile.WriteLog("", (Int32)LogtoFile.LogLevel.Ex, ex.ToString(), "");
                isUEFI = false;
            }

            if (isUEFI == true)
            {
                try
                {
                    LogtoFile.WriteLog("", (Int32)LogtoFile.LogLevel.Ex, "isUEFI == true", "");

                    //bios big fub
                    Byte[] ucBuffer = new byte[512];
                    Array.Clear(ucBuffer, 0, 512);
                    // The zeroed managed buffer is copied into unmanaged memory first, so any
                    // bytes the firmware does not write stay zero and are dropped by readToNull.
                    IntPtr p = Marshal.AllocHGlobal(512);
                    Marshal.Copy(ucBuffer, 0, p, 0x200);
                    // The returned length is not used; the whole 512-byte buffer is copied back
                    // and parsed instead.
                    UInt32 uResult = GetFirmwareEnvironmentVariable(
                                            VARIABLE_NAME,
                                            VARIABLE_GUID,
                                            p,
                                            0x200
                                                );
                    Marshal.Copy(p, ucBuffer, 0, 0x200);
                    FUBDLRString = readToNull(ucBuffer);
                    // Line breaks become field separators: "[FUB]\r\nFUB=1234\r\n" becomes
                    // "[FUB],FUB=1234," (15 characters), which passes both checks below.
                    FUBDLRString = FUBDLRString.Replace("\r\n", ",");
                    // An empty variable is turned into the EMPTY placeholder. That placeholder is
                    // 16 characters long and contains the tag, so the next check keeps it.
                    if (FUBDLRString == string.Empty)
                    {
                        FUBDLRString = "[FUB],FUB=EMPTY,";
                    }
                    // A result without the tag, or longer than 32 characters after the CRLF
                    // replacement, is replaced by the ERROR placeholder.
                    if (!FUBDLRString.Contains("[FUB],FUB=") || FUBDLRString.Length > 32)
                    {
                        FUBDLRString = "[FUB],FUB=ERROR,";
                    }
                    Marshal.FreeHGlobal(p);
                }
                catch (Exception ex)
                {
                    LogtoFile.WriteLog("", 0, ex.ToString(), "");
                    FUBDLRString = "[FUB],FUB=ERROR,";
                }
            }
            else
            {
                try
                {
                    LogtoFile.WriteLog("", (Int32)LogtoFile.LogLevel.Ex, "isUEFI == false", "");

                    //bios mode
                    // The system has the disk open, so the open must share reads and writes.
                    IntPtr hFile = CreateFile("\\\\.\\physicaldrive0", GENERIC_READ, FILE_SHARE_READ | FILE_SHARE_WRITE, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
                    Byte[] ucBuffer = new byte[512];
                    UInt32 uLength = 0;
                    // Seeks to byte offset 0x2000 (8192) from the start of the disk. The record is
                    // read from that 512-byte block.
                    SetFilePointer(hFile, 0x2000, IntPtr.Zero, FILE_BEGIN);
                    // The short-circuit skips ReadFile when CreateFile returned the invalid-handle
                    // value.
                    Boolean isRead = hFile != new IntPtr(INVALID_HANDLE_VALUE) && ReadFile(hFile, ucBuffer, 0x200, ref uLength, IntPtr.Zero);
                    // The handle is closed before the read result is checked, so the throw below
                    // leaves no handle open.
                    CloseHandle(hFile);
                    // A disk that could not be opened or read is an ERROR, not an empty record.
                    if (!isRead)
                    {
                        throw new System.IO.IOException("physicaldrive0 could not be read");
                    }
                    // Same parsing and checks as the UEFI path, so both sources yield identically
                    // shaped strings.
                    FUBDLRString = readToNull(ucBuffer);
                    FUBDLRString = FUBDLRString.Replace("\r\n", ",");
                    if (FUBDLRString == string.Empty)
                    {
                        FUBDLRString = "[FUB],FUB=EMPTY,";
                    }
                    if (!FUBDLRString.Contains("[FUB],FUB=") || FUBDLRString.Length > 32)
                    {
                        FUBDLRString = "[FUB],FUB=ERROR,";
                    }
                }
                catch
                {
                    // This catch does not log the exception, unlike the UEFI path; any failure
                    // here, including the IOException above, becomes the ERROR placeholder.
                    FUBDLRString = "[FUB],FUB=ERROR,";
                }
            }
            // Logged at the same Ex level as the path marker above, so each call leaves both the
            // chosen path and its result in the log.
            LogtoFile.WriteLog("", (Int32)LogtoFile.LogLevel.Ex, "FUBDLRString = " + FUBDLRString, "");
            return FUBDLRString;
        }
    }
}
