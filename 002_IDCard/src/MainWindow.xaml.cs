/*
 * Shows a borderless WPF card with this PC's model, serial number, a part number and an ID built
 * from the serial, two values read from FUB.ini under the Windows folder, and one user-edited line
 * kept in Date.ini, and lets the user print it. The constructor closes the window for a Guest
 * account; otherwise DataLoading sets DPI, styles the window for the brand GetBrand detects from
 * the registry and WMI, and fills each text box in its own try block. The brand *Img methods store
 * DPI-specific image URIs in shared fields, and the mouse handlers later swap those onto the
 * minimize and close images. The close handlers and the private Close call DPSave to write the
 * edited line back, and the language menu swaps the application resource dictionary.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

using Microsoft.Win32;
using System.Management;
using System.Globalization;
using System.Runtime.InteropServices;
using IDCard.misc;


namespace IDCard
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Global_Variable
        public const Int32 WM_SIZE = 5;
        /// <summary>
        /// Index passed to GetDeviceCaps to ask for logical pixels per inch across the screen
        /// width. GetDPI snaps the answer to 96, 120, 144 or 192.
        /// </summary>
        private const Int32 LOGPIXELSX = 88;
        private Int32 DPI = 96;    // 設置成96，避免不知名狀況，DPI值會出現1
        /// <summary>
        /// Windows folder taken from the windir variable. DataLoading appends
        /// \oem\IdentityCard\FUB.ini to it to find the INI file.
        /// </summary>
        private string winfold = System.Environment.GetEnvironmentVariable("windir");
        /// <summary>
        /// Assigned and read only in DataLoading, where it holds the FUB.ini path for the IniFile
        /// constructor.
        /// </summary>
        private string fubinipath = String.Empty;
        /// <summary>
        /// Set once in DataLoading and read by DPSave, so the save goes to the same Date.ini that
        /// was read. Until DataLoading runs it is String.Empty, and StreamWriter throws on an empty
        /// path; DPSave's catch only logs that.
        /// </summary>
        private string dateinipath = String.Empty;
        /// <summary>
        /// These eight defaults point at the Alririo folder root. Whichever brand *Img method
        /// ImgLoading calls replaces all of them with DPI-specific paths. The _h, _n and _p URIs
        /// are read by the MouseEnter, MouseLeave and MouseLeftButtonDown handlers of img_close and
        /// img_minimize.
        /// </summary>
        private Uri btn_close_hSource = new Uri("/IDCard;component/Images/Alririo/btn_close_h.png", UriKind.Relative);
        private Uri btn_close_dSource = new Uri("/IDCard;component/Images/Alririo/btn_close_d.png", UriKind.Relative);
        private Uri btn_close_nSource = new Uri("/IDCard;component/Images/Alririo/btn_close_n.png", UriKind.Relative);
        private Uri btn_close_pSource = new Uri("/IDCard;component/Images/Alririo/btn_close_p.png", UriKind.Relative);
        private Uri btn_minimize_hSource = new Uri("/IDCard;component/Images/Alririo/btn_mini_h.png", UriKind.Relative);
        private Uri btn_minimize_dSource = new Uri("/IDCard;component/Images/Alririo/btn_mini_d.png", UriKind.Relative);
        private Uri btn_minimize_nSource = new Uri("/IDCard;component/Images/Alririo/btn_mini_n.png", UriKind.Relative);
        private Uri btn_minimize_pSource = new Uri("/IDCard;component/Images/Alririo/btn_mini_p.png", UriKind.Relative);

        #endregion

        #region ReadPcInfo
        /// <summary>
        /// Win32 calls used only by GetDPI. GetDC(IntPtr.Zero) returns the device context of the
        /// whole screen, GetDeviceCaps queries it, and ReleaseDC has to hand it back.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "GetDeviceCaps")]
        private static extern int GetDeviceCaps(IntPtr hdc, int Index);
        [DllImport("user32.dll", EntryPoint = "GetDC")]
        private static extern IntPtr GetDC(IntPtr Hwnd);
        [DllImport("user32.dll", EntryPoint = "ReleaseDC")]
        private static extern Int32 ReleaseDC(IntPtr Hwnd, IntPtr hdc);
        /// <summary>
        /// Asks WMI for Win32_BIOS on the local machine and returns its trimmed SerialNumber. With
        /// several instances the last one wins. With no instances, or on any exception, the result
        /// is String.Empty, or the value from an earlier instance if one was read before the
        /// failure. A null SerialNumber is one such exception, because ToString is called on it.
        /// </summary>
        public static String GetSN()
        {
            // The scope names the local machine explicitly, and the class name is appended after a
            // colon. For a machine named PC01 this gives \\PC01\root\cimv2:Win32_BIOS.
            String scopePath = @"\\" + Environment.MachineName + @"\root\cimv2";
            String StrSN = String.Empty;
            try
            {
                ManagementClass WMIClass = new ManagementClass(scopePath + ":Win32_BIOS");
                ManagementObjectCollection classCol = WMIClass.GetInstances();
                foreach (ManagementObject MO in classCol)
                {
                    StrSN = MO.Properties["SerialNumber"].Value.ToString().Trim();
                }

            }
            catch (Exception SNex)
            {
                // Every catch in this class logs with this same call shape: Ex level, the
                // exception text, and empty first and last arguments.
                LogtoFile.WriteLog(String.Empty, (Int32)LogtoFile.LogLevel.Ex, SNex.ToString(), String.Empty);
            }
            return StrSN;
        }
        /// <summary>
        /// Follows the same pattern as GetSN, against Win32_ComputerSystem.Model. The fallback is
        /// the literal UNKNOWN rather than an empty string, so a WMI failure before any instance is
        /// read shows UNKNOWN in the model box.
        /// </summary>
        public static String GetModel()
        {
            String scopePath = @"\\" + Environment.MachineName + @"\root\cimv2";
            String model = "UNKNOWN";
            try
            {
                ManagementClass WMIClass = new ManagementClass(scopePath + ":Win32_ComputerSystem");
                ManagementObjectCollection classCol = WMIClass.GetInstances();
                foreach (ManagementObject MO in classCol)
                {
                    model = MO.Properties["Model"].Value.ToString().Trim();
                }

            }
            catch (Exception modelex)
            {
                LogtoFile.WriteLog(String.Empty, (Int32)LogtoFile.LogLevel.Ex, modelex.ToString(), String.Empty);
            }
            return model;
        }
        /// <summary>
        /// NotAlririoGroup is the no-match value. BrandType starts with it, GetBrand returns it
        /// when nothing matches, and ImgLoading gives it the same look as Alririo.
        /// </summary>
        public enum BrandEnum { Alririo, PackardBell, eMachines, Gateway,Founder, NotAlririoGroup };
        /// <summary>
        /// Wraps BrandEnum. NameString gives the display name, or an empty string for
        /// NotAlririoGroup.
        /// </summary>
        public class BrandType
        {
            const string Alririo = "Alririo";
            const string PackardBell = "Packard Bell";
            const string eMachines = "eMachines";
            const string Gateway = "Gateway";
            const string Founder = "Founder";
            /// <summary>
            /// A public, mutable field; GetBrand assigns it directly each time one of its checks
            /// matches.
            /// </summary>
            public BrandEnum Brand;
            public BrandType()
            {
                this.Brand = BrandEnum.NotAlririoGroup;
            }
            public string NameString
            {
                get
                {
                    switch (Brand)
                    {
                        case BrandEnum.Alririo:
                            return Alririo;                            
                        case BrandEnum.eMachines:
                            return eMachines;                            
                        case BrandEnum.PackardBell:
                            return PackardBell;                                  
                        case BrandEnum.Founder:
                            return Founder;                                  
                        case BrandEnum.Gateway:
                            return Gateway;                            
                        default:
                            return String.Empty;
                    }
                }
            }
        }
        /// <summary>
        /// Works out the OEM brand in stages. First it reads the registry Brand value through the
        /// default view, then the 32-bit view, then the 64-bit view. Each later stage runs only
        /// while the value is still null. If none of them gives a known brand, it falls back to the
        /// WMI vendor string. The result is NotAlririoGroup when nothing matches.
        /// </summary>
        public static BrandType GetBrand()
        {

            // The BrandType constructor already sets NotAlririoGroup. Setting it again here makes
            // sure the WMI fallback test further down starts from that value.
            BrandType tBrand = new BrandType();
            tBrand.Brand = BrandEnum.NotAlririoGroup;
            object value = null;
            // Declared outside the try blocks so the loop after the lookups can close whichever of
            // the three keys were opened.
            RegistryKey key1 = null, key2 = null, key3 = null;
            try
            {
                // OpenSubKey returns null when the key is missing, so GetValue then throws
                // NullReferenceException. The catch logs it and leaves value null, which lets the
                // 32-bit view be tried next. In a 32-bit process on 64-bit Windows, this default
                // view is already the redirected 32-bit view.
                key1 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\OEM\Metadata");                
                // GetValue returns null when the key exists but has no Brand value, which also
                // sends control on to the next view.
                value = key1.GetValue("Brand");
            }
            catch (Exception RegistryEx1)
            {
                LogtoFile.WriteLog(String.Empty, (Int32)LogtoFile.LogLevel.Ex, RegistryEx1.ToString(), String.Empty);
                value = null;
            }          
            // This branch is entered both when the key was missing (the exception path) and when
            // the key existed but had no Brand value.
            if (value == null)
            {
                try
                {
                    // Explicit 32-bit view of HKLM. It is tried only when the default view gave
                    // nothing.
                    key2 = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32).OpenSubKey(@"SOFTWARE\OEM\Metadata");
                    value = key2.GetValue("Brand");
                }
                catch (Exception RegistryEx2)
                {
                    LogtoFile.WriteLog(String.Empty, (Int32)LogtoFile.LogLevel.Ex, RegistryEx2.ToString(), String.Empty);
                    value = null;
                }                
            }
            if (value == null)
            {
                try
                {
                    // Explicit 64-bit view, the last registry attempt. On 32-bit Windows, .NET
                    // treats this view as the default view.
                    key3 = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64).OpenSubKey(@"SOFTWARE\OEM\Metadata");
                    value = key3.GetValue("Brand");
                }
                catch (Exception RegistryEx3)
                {
                    LogtoFile.WriteLog(String.Empty, (Int32)LogtoFile.LogLevel.Ex, RegistryEx3.ToString(), String.Empty);
                    value = null;
                }
            }
            // Closes every key that was opened. A null entry stands for a stage that was skipped
            // or whose OpenSubKey found nothing.
            foreach (RegistryKey key in new RegistryKey[] { key1, key2, key3 })
            {
                if (key != null) { key.Close(); }
            }
            try
            {
                // The matches run in this order on the lower-cased text, and the first hit wins.
                // For example, a Brand value of "XGATE-1" lower-cases to "xgate-1", contains
                // "gate", and gives Gateway. A value that contains none of the five fragments
                // gives NotAlririoGroup, which triggers the WMI fallback below.
                String ValueConvertToString = String.Empty;
                if (value != null)
                {
                    // Any registry value type is accepted. A string value gives its text; other
                    // types give their ToString form, which is then tested the same way.
                    ValueConvertToString = value.ToString();
                    // This CultureInfo fixes the casing rules for ToLower, so the lower-cased text
                    // does not depend on the user's culture. The Contains tests that follow are
                    // ordinal.
                    CultureInfo IgnoreCase = new CultureInfo("en-US", false);
                    if (ValueConvertToString.ToLower(IgnoreCase).Contains("gate"))
                    {
                        tBrand.Brand = BrandEnum.Gateway;
                    }
                    else if (ValueConvertToString.ToLower(IgnoreCase).Contains("pack"))
                    {
                        tBrand.Brand = BrandEnum.PackardBell;
                    }
                    else if (ValueConvertToString.ToLower(IgnoreCase).Contains("emac"))
                    {
                        tBrand.Brand = BrandEnum.eMachines;
                    }
                    else if (ValueConvertToString.ToLower(IgnoreCase).Contains("founder"))
                    {
                        tBrand.Brand = BrandEnum.Founder;
                    }
                    else if (ValueConvertToString.ToLower(IgnoreCase).Contains("ace"))
                    {
                        tBrand.Brand = BrandEnum.Alririo;
                    }
                    else
                    {
                        tBrand.Brand = BrandEnum.NotAlririoGroup;
                    }

                }
            }
            catch (Exception RegistryEx)
            {
                LogtoFile.WriteLog(String.Empty, (Int32)LogtoFile.LogLevel.Ex, RegistryEx.ToString(), String.Empty);
            }
            // Runs when the registry gave no value or an unrecognised one. Unlike the registry
            // lookups, this uses the default WMI scope, and ToLower here follows the current
            // culture.
            if (tBrand.Brand == BrandEnum.NotAlririoGroup)
            {
                try
                {
                    ManagementClass ManagementClientPC = new ManagementClass("Win32_ComputerSystemProduct");
                    ManagementObjectCollection moreClientPC = ManagementClientPC.GetInstances();
                    ManagementObjectCollection.ManagementObjectEnumerator ClientPCEnum = moreClientPC.GetEnumerator();
                    String vendor = "";
                    // With several product instances, only the last Vendor is kept. A null Vendor
                    // makes ToString throw; the catch logs it and leaves the brand unchanged.
                    while (ClientPCEnum.MoveNext())
                    {
                        ManagementBaseObject MBO = ClientPCEnum.Current;

                        vendor = MBO.GetPropertyValue("Vendor").ToString();
                    }
                    // An empty vendor leaves the brand as NotAlririoGroup.
                    if (!vendor.Equals(""))
                    {
                        
                        // The PackardBell test needs "packard" at the very start. "packard x"
                        // gives index 0 and matches, while "x-packard" gives a positive index and
                        // falls through to the later checks. The alririo and gateway tests run
                        // first, so a vendor containing either of those wins even when it starts
                        // with "packard".
                        int packardIndex = vendor.ToLower().IndexOf("packard");
                        if (vendor.ToLower().Contains("alririo"))
                        {
                            tBrand.Brand = BrandEnum.Alririo;
                        }
                        else if (vendor.ToLower().Contains("gateway"))
                        {
                            tBrand.Brand = BrandEnum.Gateway;
                        }
                        else if (packardIndex == 0)//packardIndex=0 is PackardBell,-1 is not
                        {
                            tBrand.Brand = BrandEnum.PackardBell;
                        }
                        else if (vendor.ToLower().Contains("emachines"))
                        {
                            tBrand.Brand = BrandEnum.eMachines;
                        }
                        else if (vendor.ToLower().Contains("founder"))
                        {
                            tBrand.Brand = BrandEnum.Founder;
                        }


                    }
                }
                catch (Exception Ex)
                {
                    LogtoFile.WriteLog(String.Empty, (Int32)LogtoFile.LogLevel.Ex, Ex.ToString(), String.Empty);
                }
            }

            return tBrand;
        }
        //產生SN ID
        public static String GetSNID(String sn)
        {
            // Builds an ID from a serial of at least 20 characters; DataLoading passes only
            // 22-character ones. The ID is the three characters from index 10, then the five hex
            // digits at indexes 13 to 17 as a zero-padded decimal, then the character at index 18,
            // then the character at index 19, either mapped or copied. A null, too-short or
            // non-hex serial throws; the catch logs it and returns String.Empty.
            String SerialNumberHexStr;
            String ZeroPadding;
            String SerialNumberDecStr;
            Int32 i = 0;
            String LastWord;
            String LastWordMapped;
            String SN_ID;
            try
            {
                // Substring throws ArgumentOutOfRangeException here for a serial shorter than 18
                // characters, and at the later index-19 read for one shorter than 20. Both cases
                // end in the catch.
                SerialNumberHexStr = sn.Substring(13, 5);
                ZeroPadding = String.Empty;
                // Example: the digits "0001F" are 31 in decimal, which is two characters, so the
                // loop adds four zeros and gives "000031". Hex values above F423F (999999) have
                // seven decimal digits; they get no padding, and the ID comes out one character
                // longer.
                SerialNumberDecStr = Convert.ToInt32(SerialNumberHexStr, 16).ToString();
                for (i = 0; i < 6 - SerialNumberDecStr.Length; i++)
                {
                    ZeroPadding += "0";
                }
                // Example with characters 10 to 19 being "123", "0001F", "5", "K": K maps to "20",
                // so the result is "123" + "000031" + "5" + "20" = "123000031520". If character 19
                // were "7", the mapping would be empty and the else branch would copy "57", giving
                // "12300003157".
                LastWord = sn.Substring(19, 1);
                LastWordMapped = AlphabetMappingTable(LastWord);
                // Only a letter produces a two-character mapping; any other input maps to an empty
                // string. The length test therefore separates letters from everything else.
                if (LastWordMapped.Length == 2)
                {
                    SN_ID = sn.Substring(10, 3) + ZeroPadding + SerialNumberDecStr + sn.Substring(18, 1) + LastWordMapped;
                }
                else
                {
                    // Takes two characters from index 18, so a non-letter at index 19 is copied
                    // unchanged.
                    SN_ID = sn.Substring(10, 3) + ZeroPadding + SerialNumberDecStr + sn.Substring(18, 2);
                }
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog(String.Empty, (Int32)LogtoFile.LogLevel.Ex, ex.ToString(), String.Empty);
                // Returning String.Empty here leaves textSNID blank in DataLoading.
                return String.Empty;
            }
            return SN_ID;
        }
        #region Founder Add rule 2013/11/22
        /// <summary>
        /// Maps one letter A to Z, in either case, to its alphabet position plus nine as a
        /// two-digit string: A gives "10", K gives "20", Z gives "35". Any other input falls
        /// through every test and returns an empty string, including digits, an empty string and
        /// text of more than one character. A null Word throws NullReferenceException, which
        /// GetSNID catches.
        /// </summary>
        public static String AlphabetMappingTable(String Word)
        {
            String Result = "";
            if (Word.ToUpperInvariant().CompareTo("A") == 0)
            {
                Result = "10";
            }
            else if (Word.ToUpperInvariant().CompareTo("B") == 0)
            {
                Result = "11";
            }
            else if (Word.ToUpperInvariant().CompareTo("C") == 0)
            {
                Result = "12";
            }
            else if (Word.ToUpperInvariant().CompareTo("D") == 0)
            {
                Result = "13";
            }
            else if (Word.ToUpperInvariant().CompareTo("E") == 0)
            {
                Result = "14";
            }
            else if (Word.ToUpperInvariant().CompareTo("F") == 0)
            {
                Result = "15";
            }
            else if (Word.ToUpperInvariant().CompareTo("G") == 0)
            {
                Result = "16";
            }
            else if (Word.ToUpperInvariant().CompareTo("H") == 0)
            {
                Result = "17";
            }
            else if (Word.ToUpperInvariant().CompareTo("I") == 0)
            {
                Result = "18";
            }
            else if (Word.ToUpperInvariant().CompareTo("J") == 0)
            {
                Result = "19";
            }
            else if (Word.ToUpperInvariant().CompareTo("K") == 0)
            {
                Result = "20";
            }
            else if (Word.ToUpperInvariant().CompareTo("L") == 0)
            {
                Result = "21";
            }
            else if (Word.ToUpperInvariant().CompareTo("M") == 0)
            {
                Result = "22";
            }
            else if (Word.ToUpperInvariant().CompareTo("N") == 0)
            {
                Result = "23";
            }
            else if (Word.ToUpperInvariant().CompareTo("O") == 0)
            {
                Result = "24";
            }
            else if (Word.ToUpperInvariant().CompareTo("P") == 0)
            {
                Result = "25";
            }
            else if (Word.ToUpperInvariant().CompareTo("Q") == 0)
            {
                Result = "26";
            }
            else if (Word.ToUpperInvariant().CompareTo("R") == 0)
            {
                Result = "27";
            }
            else if (Word.ToUpperInvariant().CompareTo("S") == 0)
            {
                Result = "28";
            }
            else if (Word.ToUpperInvariant().CompareTo("T") == 0)
            {
                Result = "29";
            }
            else if (Word.ToUpperInvariant().CompareTo("U") == 0)
            {
                Result = "30";
            }
            else if (Word.ToUpperInvariant().CompareTo("V") == 0)
            {
                Result = "31";
            }
            else if (Word.ToUpperInvariant().CompareTo("W") == 0)
            {
                Result = "32";
            }
            else if (Word.ToUpperInvariant().CompareTo("X") == 0)
            {
                Result = "33";
            }
            else if (Word.ToUpperInvariant().CompareTo("Y") == 0)
            {
                Result = "34";
            }
            else if (Word.ToUpperInvariant().CompareTo("Z") == 0)
            {
                Result = "35";
            }
            return Result;
        }
        #endregion
      
       
        #endregion
        /// <summary>
        /// InitializeComponent has to run first. IsGuest shows a message box owned by this window,
        /// and DataLoading writes into the named controls that InitializeComponent creates.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // For a Guest account the window closes and the constructor returns. The start is not
            // logged, and DataLoading never sets DPI, the images or the text boxes.
            if (IsGuest())
            {
                this.Close();
                return;
            }
            LogtoFile.WriteLog(String.Empty, (Int32)LogtoFile.LogLevel.Ex, "Program Start", String.Empty);            
            DataLoading();
        }
        /// <summary>
        /// Returns true only for the Guest identity reported by WindowsIdentity. The warning box is
        /// shown before returning, so the caller only has to close.
        /// </summary>
        private Boolean IsGuest()
        {
            System.Security.Principal.WindowsIdentity WinUser = System.Security.Principal.WindowsIdentity.GetCurrent();
            bool bIsGuest = WinUser.IsGuest;
            if (bIsGuest)
            {
                // Both keys come from the application-level resources, the same dictionary the
                // Menu_ handlers replace. FindResource throws if either key is missing, and this
                // method does not catch that.
                String appTitle = (string)App.Current.FindResource("AppTitle");
                String msg = (string)App.Current.FindResource("MsgGuest");
                // Example: if AppTitle is "ID Card" and MsgGuest is "{0} cannot run as Guest", the
                // box reads "ID Card cannot run as Guest". Only the literal "{0}" is replaced.
                msg = msg.Replace("{0}", appTitle);
                MessageBox.Show(this,msg , "Identity Card", MessageBoxButton.OK, MessageBoxImage.Warning);
             return true;
            }
            return false;
        }
        /// <summary>
        /// Each block has its own try/catch, so a failure in one step leaves the earlier fields
        /// filled and the later steps still run. For example, a WMI failure for the model does not
        /// stop the serial, INI and Date.ini fields from being filled.
        /// </summary>
        private void DataLoading()
        {
            try
            {
                DPI = GetDPI();
                ImgLoading();
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog(String.Empty, (Int32)LogtoFile.LogLevel.Ex, ex.ToString(), String.Empty);
            }
            try
            {
                textPDName.Text = GetModel();
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog(String.Empty, (Int32)LogtoFile.LogLevel.Ex, ex.ToString(), String.Empty);
            }            
            try
            {
                // GetSN returns String.Empty on failure. The box is then blank, and the length
                // test below fails.
                String SN = GetSN();
                textSN.Text = SN;
                // The part number and SNID are filled only for a 22-character serial; any other
                // length shows the raw serial alone. The part number is the first ten characters,
                // so "ABCDEFGHIJ123…" gives "ABCDEFGHIJ".
                if (SN.Length == 22)
                {
                    textPartNum.Text = SN.Substring(0, 10);
                    textSNID.Text = GetSNID(SN);
                }

            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog(String.Empty, (Int32)LogtoFile.LogLevel.Ex, ex.ToString(), String.Empty);
            }            
            try
            {
                // When windir is C:\Windows, this gives C:\Windows\oem\IdentityCard\FUB.ini. Both
                // reads pass "FUB" as the first argument, with "FUB" and "DLR" as the second.
                fubinipath = winfold + "\\oem\\IdentityCard\\FUB.ini";
                IniFile fub = new IniFile(fubinipath);
                String Fub = fub.IniReadValue("FUB", "FUB");
                String Dlr = fub.IniReadValue("FUB", "DLR");
                textFUB.Text = Fub;
                textDLR.Text = Dlr;
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog(String.Empty, (Int32)LogtoFile.LogLevel.Ex, ex.ToString(), String.Empty);
            }            
            try
            {
                //keyword:Sp3或Win7以上, Guest權限無法存取
                //you can use acl secpol.msc to edit security polic
                dateinipath = System.IO.Path.Combine(System.IO.Path.GetPathRoot(Environment.SystemDirectory), @"OEM\Identity Card\Date.ini");
                // The path is built from the root of the drive that holds the system directory.
                // When Windows is on C:, this gives C:\OEM\Identity Card\Date.ini. The result is
                // kept in the field so DPSave writes back to the same file.
                FileInfo dateFile = new FileInfo(dateinipath);
                // A missing folder is created, and textDP stays empty. If the folder exists but
                // Date.ini does not, StreamReader throws FileNotFoundException, which is only
                // logged; the file then first appears when DPSave writes it. Only the first line
                // of the file is read.
                if (!dateFile.Directory.Exists)
                {                    
                    Directory.CreateDirectory(dateFile.Directory.FullName);
                }
                else
                {
                    StreamReader sr = new StreamReader(dateinipath);
                    textDP.Text = sr.ReadLine();
                    sr.Close();
                }
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog(String.Empty, (Int32)LogtoFile.LogLevel.Ex, ex.ToString(), String.Empty);
            }
        }
        /// <summary>
        /// Sets the logo size and title colour, then loads the background, app icon, close, logo
        /// and minimize images from Images/Founder/&lt;DPI&gt;. It also replaces the eight
        /// title-button URI fields so later mouse events use the same folder. Only DPI values of
        /// exactly 192, 144 and 120 have their own folder; anything else uses the 96 folder. There
        /// the icon and logo file names carry no size suffix.
        /// </summary>
        private void FounderImg()
        {
            img_brand.Width = 108;
            img_brand.Height = 24;
            BrushConverter bc = new BrushConverter();
            // BrushConverter parses the colour string in #AARRGGBB form and returns an object,
            // hence the cast to Brush.
            textBlock1.Foreground = (System.Windows.Media.Brush)bc.ConvertFrom("#FF464646");
            //BG span the screen
            if (DPI == 192)
            {
                Uri uri = new Uri("/IDCard;component/Images/Founder/192/bg1_192.png", UriKind.Relative);
                BG.Source = new BitmapImage(uri);

                Uri uriAppIcon = new Uri("/IDCard;component/Images/Founder/192/app_icon_bk_192.png", UriKind.Relative);
                img_appicon.Source = new BitmapImage(uriAppIcon);

                Uri uriClose = new Uri("/IDCard;component/Images/Founder/192/btn_close_n.png", UriKind.Relative);
                img_close.Source = new BitmapImage(uriClose);

                Uri uriLogo = new Uri("/IDCard;component/Images/Founder/192/logo_founder_192.png", UriKind.Relative);
                img_brand.Source = new BitmapImage(uriLogo);

                Uri uriMini = new Uri("/IDCard;component/Images/Founder/192/btn_mini_n.png", UriKind.Relative);
                img_minimize.Source = new BitmapImage(uriMini);

                // The mouse handlers read these fields later. Each one has to name a file that
                // exists in this folder, because a missing pack resource makes BitmapImage throw
                // when the image is swapped in.
                btn_minimize_hSource = new Uri("/IDCard;component/Images/Founder/192/btn_mini_h.png", UriKind.Relative);
                btn_minimize_dSource = new Uri("/IDCard;component/Images/Founder/192/btn_mini_d.png", UriKind.Relative);
                btn_minimize_nSource = new Uri("/IDCard;component/Images/Founder/192/btn_mini_n.png", UriKind.Relative);
                btn_minimize_pSource = new Uri("/IDCard;component/Images/Founder/192/btn_mini_p.png", UriKind.Relative);
                btn_close_hSource = new Uri("/IDCard;component/Images/Founder/192/btn_close_h.png", UriKind.Relative);
                btn_close_dSource = new Uri("/IDCard;component/Images/Founder/192/btn_close_d.png", UriKind.Relative);
                btn_close_nSource = new Uri("/IDCard;component/Images/Founder/192/btn_close_n.png", UriKind.Relative);
                btn_close_pSource = new Uri("/IDCard;component/Images/Founder/192/btn_close_p.png", UriKind.Relative);
            }
            else if (DPI == 144)
            {
                Uri uri = new Uri("/IDCard;component/Images/Founder/144/bg1_144.png", UriKind.Relative);
                BG.Source = new BitmapImage(uri);

                Uri uriAppIcon = new Uri("/IDCard;component/Images/Founder/144/app_icon_bk_144.png", UriKind.Relative);
                img_appicon.Source = new BitmapImage(uriAppIcon);

                Uri uriClose = new Uri("/IDCard;component/Images/Founder/144/btn_close_n.png", UriKind.Relative);
                img_close.Source = new BitmapImage(uriClose);

                Uri uriLogo = new Uri("/IDCard;component/Images/Founder/144/logo_founder_144.png", UriKind.Relative);
                img_brand.Source = new BitmapImage(uriLogo);

                Uri uriMini = new Uri("/IDCard;component/Images/Founder/144/btn_mini_n.png", UriKind.Relative);
                img_minimize.Source = new BitmapImage(uriMini);

                btn_minimize_hSource = new Uri("/IDCard;component/Images/Founder/144/btn_mini_h.png", UriKind.Relative);
                btn_minimize_dSource = new Uri("/IDCard;component/Images/Founder/144/btn_mini_d.png", UriKind.Relative);
                btn_minimize_nSource = new Uri("/IDCard;component/Images/Founder/144/btn_mini_n.png", UriKind.Relative);
                btn_minimize_pSource = new Uri("/IDCard;component/Images/Founder/144/btn_mini_p.png", UriKind.Relative);
                btn_close_hSource = new Uri("/IDCard;component/Images/Founder/144/btn_close_h.png", UriKind.Relative);
                btn_close_dSource = new Uri("/IDCard;component/Images/Founder/144/btn_close_d.png", UriKind.Relative);
                btn_close_nSource = new Uri("/IDCard;component/Images/Founder/144/btn_close_n.png", UriKind.Relative);
                btn_close_pSource = new Uri("/IDCard;component/Images/Founder/144/btn_close_p.png", UriKind.Relative);
            }
            else if (DPI == 120)
            {
                Uri uri = new Uri("/IDCard;component/Images/Founder/120/bg1_120.png", UriKind.Relative);
                BG.Source = new BitmapImage(uri);

                Uri uriAppIcon = new Uri("/IDCard;component/Images/Founder/120/app_icon_bk_120.png", UriKind.Relative);
                img_appicon.Source = new BitmapImage(uriAppIcon);

                Uri uriClose = new Uri("/IDCard;component/Images/Founder/120/btn_close_n.png", UriKind.Relative);
                img_close.Source = new BitmapImage(uriClose);

                Uri uriLogo = new Uri("/IDCard;component/Images/Founder/120/logo_founder_120.png", UriKind.Relative);
                img_brand.Source = new BitmapImage(uriLogo);

                Uri uriMini = new Uri("/IDCard;component/Images/Founder/120/btn_mini_n.png", UriKind.Relative);
                img_minimize.Source = new BitmapImage(uriMini);

                btn_minimize_hSource = new Uri("/IDCard;component/Images/Founder/120/btn_mini_h.png", UriKind.Relative);
                btn_minimize_dSource = new Uri("/IDCard;component/Images/Founder/120/btn_mini_d.png", UriKind.Relative);
                btn_minimize_nSource = new Uri("/IDCard;component/Images/Founder/120/btn_mini_n.png", UriKind.Relative);
                btn_minimize_pSource = new Uri("/IDCard;component/Images/Founder/120/btn_mini_p.png", UriKind.Relative);
                btn_close_hSource = new Uri("/IDCard;component/Images/Founder/120/btn_close_h.png", UriKind.Relative);
                btn_close_dSource = new Uri("/IDCard;component/Images/Founder/120/btn_close_d.png", UriKind.Relative);
                btn_close_nSource = new Uri("/IDCard;component/Images/Founder/120/btn_close_n.png", UriKind.Relative);
                btn_close_pSource = new Uri("/IDCard;component/Images/Founder/120/btn_close_p.png", UriKind.Relative);
            }
            else
            {//96 dpi as default if screen dpi decting fail
                Uri uri = new Uri("/IDCard;component/Images/Founder/96/bg1_96.png", UriKind.Relative);
                BG.Source = new BitmapImage(uri);

                Uri uriAppIcon = new Uri("/IDCard;component/Images/Founder/96/app_icon_bk.png", UriKind.Relative);
                img_appicon.Source = new BitmapImage(uriAppIcon);

                Uri uriClose = new Uri("/IDCard;component/Images/Founder/96/btn_close_n.png", UriKind.Relative);
                img_close.Source = new BitmapImage(uriClose);

                Uri uriLogo = new Uri("/IDCard;component/Images/Founder/96/logo_founder.png", UriKind.Relative);
                img_brand.Source = new BitmapImage(uriLogo);

                Uri uriMini = new Uri("/IDCard;component/Images/Founder/96/btn_mini_n.png", UriKind.Relative);
                img_minimize.Source = new BitmapImage(uriMini);
                btn_minimize_hSource = new Uri("/IDCard;component/Images/Founder/96/btn_mini_h.png", UriKind.Relative);
                btn_minimize_dSource = new Uri("/IDCard;component/Images/Founder/96/btn_mini_d.png", UriKind.Relative);
                btn_minimize_nSource = new Uri("/IDCard;component/Images/Founder/96/btn_mini_n.png", UriKind.Relative);
                btn_minimize_pSource = new Uri("/IDCard;component/Images/Founder/96/btn_mini_p.png", UriKind.Relative);
                btn_close_hSource = new Uri("/IDCard;component/Images/Founder/96/btn_close_h.png", UriKind.Relative);
                btn_close_dSource = new Uri("/IDCard;component/Images/Founder/96/btn_close_d.png", UriKind.Relative);
                btn_close_nSource = new Uri("/IDCard;component/Images/Founder/96/btn_close_n.png", UriKind.Relative);
                btn_close_pSource = new Uri("/IDCard;component/Images/Founder/96/btn_close_p.png", UriKind.Relative);
            }
        }
        /// <summary>
        /// Same structure as FounderImg, but using the PB folder and a 154 by 24 logo. The PB files
        /// follow the same bg1_ and app_icon_bk_ naming as the Founder set.
        /// </summary>
        private void PBImg()
        {
            img_brand.Width = 154;
            img_brand.Height = 24;
            BrushConverter bc = new BrushConverter();
            textBlock1.Foreground = (System.Windows.Media.Brush)bc.ConvertFrom("#FF464646");
            //BG span the screen
            if (DPI == 192)
            {
                Uri uri = new Uri("/IDCard;component/Images/PB/192/bg1_192.png", UriKind.Relative);
                BG.Source = new BitmapImage(uri);

                Uri uriAppIcon = new Uri("/IDCard;component/Images/PB/192/app_icon_bk_192.png", UriKind.Relative);
                img_appicon.Source = new BitmapImage(uriAppIcon);

                Uri uriClose = new Uri("/IDCard;component/Images/PB/192/btn_close_n.png", UriKind.Relative);
                img_close.Source = new BitmapImage(uriClose);

                Uri uriLogo = new Uri("/IDCard;component/Images/PB/192/logo_pb_192.png", UriKind.Relative);
                img_brand.Source = new BitmapImage(uriLogo);

                Uri uriMini = new Uri("/IDCard;component/Images/PB/192/btn_mini_n.png", UriKind.Relative);
                img_minimize.Source = new BitmapImage(uriMini);

                btn_minimize_hSource = new Uri("/IDCard;component/Images/PB/192/btn_mini_h.png", UriKind.Relative);
                btn_minimize_dSource = new Uri("/IDCard;component/Images/PB/192/btn_mini_d.png", UriKind.Relative);
                btn_minimize_nSource = new Uri("/IDCard;component/Images/PB/192/btn_mini_n.png", UriKind.Relative);
                btn_minimize_pSource = new Uri("/IDCard;component/Images/PB/192/btn_mini_p.png", UriKind.Relative);
                btn_close_hSource = new Uri("/IDCard;component/Images/PB/192/btn_close_h.png", UriKind.Relative);
                btn_close_dSource = new Uri("/IDCard;component/Images/PB/192/btn_close_d.png", UriKind.Relative);
                btn_close_nSource = new Uri("/IDCard;component/Images/PB/192/btn_close_n.png", UriKind.Relative);
                btn_close_pSource = new Uri("/IDCard;component/Images/PB/192/btn_close_p.png", UriKind.Relative);
            }
            else if (DPI == 144)
            {
                Uri uri = new Uri("/IDCard;component/Images/PB/144/bg1_144.png", UriKind.Relative);
                BG.Source = new BitmapImage(uri);

                Uri uriAppIcon = new Uri("/IDCard;component/Images/PB/144/app_icon_bk_144.png", UriKind.Relative);
                img_appicon.Source = new BitmapImage(uriAppIcon);

                Uri uriClose = new Uri("/IDCard;component/Images/PB/144/btn_close_n.png", UriKind.Relative);
                img_close.Source = new BitmapImage(uriClose);

                Uri uriLogo = new Uri("/IDCard;component/Images/PB/144/logo_pb_144.png", UriKind.Relative);
                img_brand.Source = new BitmapImage(uriLogo);

                Uri uriMini = new Uri("/IDCard;component/Images/PB/144/btn_mini_n.png", UriKind.Relative);
                img_minimize.Source = new BitmapImage(uriMini);


                btn_minimize_hSource = new Uri("/IDCard;component/Images/PB/144/btn_mini_h.png", UriKind.Relative);
                btn_minimize_dSource = new Uri("/IDCard;component/Images/PB/144/btn_mini_d.png", UriKind.Relative);
                btn_minimize_nSource = new Uri("/IDCard;component/Images/PB/144/btn_mini_n.png", UriKind.Relative);
                btn_minimize_pSource = new Uri("/IDCard;component/Images/PB/144/btn_mini_p.png", UriKind.Relative);
                btn_close_hSource = new Uri("/IDCard;component/Images/PB/144/btn_close_h.png", UriKind.Relative);
                btn_close_dSource = new Uri("/IDCard;component/Images/PB/144/btn_close_d.png", UriKind.Relative);
                btn_close_nSource = new Uri("/IDCard;component/Images/PB/144/btn_close_n.png", UriKind.Relative);
                btn_close_pSource = new Uri("/IDCard;component/Images/PB/144/btn_close_p.png", UriKind.Relative);
            }
            else if (DPI == 120)
            {
                Uri uri = new Uri("/IDCard;component/Images/PB/120/bg1_120.png", UriKind.Relative);
                BG.Source = new BitmapImage(uri);

                Uri uriAppIcon = new Uri("/IDCard;component/Images/PB/120/app_icon_bk_120.png", UriKind.Relative);
                img_appicon.Source = new BitmapImage(uriAppIcon);

                Uri uriClose = new Uri("/IDCard;component/Images/PB/120/btn_close_n.png", UriKind.Relative);
                img_close.Source = new BitmapImage(uriClose);

                Uri uriLogo = new Uri("/IDCard;component/Images/PB/120/logo_pb_120.png", UriKind.Relative);
                img_brand.Source = new BitmapImage(uriLogo);

                Uri uriMini = new Uri("/IDCard;component/Images/PB/120/btn_mini_n.png", UriKind.Relative);
                img_minimize.Source = new BitmapImage(uriMini);

                btn_minimize_hSource = new Uri("/IDCard;component/Images/PB/120/btn_mini_h.png", UriKind.Relative);
                btn_minimize_dSource = new Uri("/IDCard;component/Images/PB/120/btn_mini_d.png", UriKind.Relative);
                btn_minimize_nSource = new Uri("/IDCard;component/Images/PB/120/btn_mini_n.png", UriKind.Relative);
                btn_minimize_pSource = new Uri("/IDCard;component/Images/PB/120/btn_mini_p.png", UriKind.Relative);
                btn_close_hSource = new Uri("/IDCard;component/Images/PB/120/btn_close_h.png", UriKind.Relative);
                btn_close_dSource = new Uri("/IDCard;component/Images/PB/120/btn_close_d.png", UriKind.Relative);
                btn_close_nSource = new Uri("/IDCard;component/Images/PB/120/btn_close_n.png", UriKind.Relative);
                btn_close_pSource = new Uri("/IDCard;component/Images/PB/120/btn_close_p.png", UriKind.Relative);
            }
            else
            {//96 dpi as default if screen dpi decting fail
                Uri uri = new Uri("/IDCard;component/Images/PB/96/bg1_96.png", UriKind.Relative);
                BG.Source = new BitmapImage(uri);

                Uri uriAppIcon = new Uri("/IDCard;component/Images/PB/96/app_icon_bk.png", UriKind.Relative);
                img_appicon.Source = new BitmapImage(uriAppIcon);

                Uri uriClose = new Uri("/IDCard;component/Images/PB/96/btn_close_n.png", UriKind.Relative);
                img_close.Source = new BitmapImage(uriClose);

                Uri uriLogo = new Uri("/IDCard;component/Images/PB/96/logo_pb.png", UriKind.Relative);
                img_brand.Source = new BitmapImage(uriLogo);

                Uri uriMini = new Uri("/IDCard;component/Images/PB/96/btn_mini_n.png", UriKind.Relative);
                img_minimize.Source = new BitmapImage(uriMini);
                btn_minimize_hSource = new Uri("/IDCard;component/Images/PB/96/btn_mini_h.png", UriKind.Relative);
                btn_minimize_dSource = new Uri("/IDCard;component/Images/PB/96/btn_mini_d.png", UriKind.Relative);
                btn_minimize_nSource = new Uri("/IDCard;component/Images/PB/96/btn_mini_n.png", UriKind.Relative);
                btn_minimize_pSource = new Uri("/IDCard;component/Images/PB/96/btn_mini_p.png", UriKind.Relative);
                btn_close_hSource = new Uri("/IDCard;component/Images/PB/96/btn_close_h.png", UriKind.Relative);
                btn_close_dSource = new Uri("/IDCard;component/Images/PB/96/btn_close_d.png", UriKind.Relative);
                btn_close_nSource = new Uri("/IDCard;component/Images/PB/96/btn_close_n.png", UriKind.Relative);
                btn_close_pSource = new Uri("/IDCard;component/Images/PB/96/btn_close_p.png", UriKind.Relative);
            }
        }
        /// <summary>
        /// Same structure again, using the Gateway folder and a 126 by 23 logo. The folder and file
        /// names must match the packed resources exactly: a missing resource makes the BitmapImage
        /// constructor throw, and ImgLoading's catch then skips all of the style assignments.
        /// </summary>
        private void GatewayImg()
        {
            img_brand.Width = 126;
            img_brand.Height = 23;
            BrushConverter bc = new BrushConverter();
            textBlock1.Foreground = (System.Windows.Media.Brush)bc.ConvertFrom("#FF464646");
            //BG span the screen
            if (DPI == 192)
            {
                Uri uri = new Uri("/IDCard;component/Images/Gateway/192/bg1_192.png", UriKind.Relative);
                BG.Source = new BitmapImage(uri);

                Uri uriAppIcon = new Uri("/IDCard;component/Images/Gateway/192/app_icon_bk_192.png", UriKind.Relative);
                img_appicon.Source = new BitmapImage(uriAppIcon);

                Uri uriClose = new Uri("/IDCard;component/Images/Gateway/192/btn_close_n.png", UriKind.Relative);
                img_close.Source = new BitmapImage(uriClose);

                Uri uriLogo = new Uri("/IDCard;component/Images/Gateway/192/logo_gateway_192.png", UriKind.Relative);
                img_brand.Source = new BitmapImage(uriLogo);

                Uri uriMini = new Uri("/IDCard;component/Images/Gateway/192/btn_mini_n.png", UriKind.Relative);
                img_minimize.Source = new BitmapImage(uriMini);

                btn_minimize_hSource = new Uri("/IDCard;component/Images/Gateway/192/btn_mini_h.png", UriKind.Relative);
                btn_minimize_dSource = new Uri("/IDCard;component/Images/Gateway/192/btn_mini_d.png", UriKind.Relative);
                btn_minimize_nSource = new Uri("/IDCard;component/Images/Gateway/192/btn_mini_n.png", UriKind.Relative);
                btn_minimize_pSource = new Uri("/IDCard;component/Images/Gateway/192/btn_mini_p.png", UriKind.Relative);
                btn_close_hSource = new Uri("/IDCard;component/Images/Gateway/192/btn_close_h.png", UriKind.Relative);
                btn_close_dSource = new Uri("/IDCard;component/Images/Gateway/192/btn_close_d.png", UriKind.Relative);
                btn_close_nSource = new Uri("/IDCard;component/Images/Gateway/192/btn_close_n.png", UriKind.Relative);
                btn_close_pSource = new Uri("/IDCard;component/Images/Gateway/192/btn_close_p.png", UriKind.Relative);
            }
            else if (DPI == 144)
            {
                Uri uri = new Uri("/IDCard;component/Images/Gateway/144/bg1_144.png", UriKind.Relative);
                BG.Source = new BitmapImage(uri);

                Uri uriAppIcon = new Uri("/IDCard;component/Images/Gateway/144/app_icon_bk_144.png", UriKind.Relative);
                img_appicon.Source = new BitmapImage(uriAppIcon);

                Uri uriClose = new Uri("/IDCard;component/Images/Gateway/144/btn_close_n.png", UriKind.Relative);
                img_close.Source = new BitmapImage(uriClose);

                Uri uriLogo = new Uri("/IDCard;component/Images/Gateway/144/logo_gateway_144.png", UriKind.Relative);
                img_brand.Source = new BitmapImage(uriLogo);

                Uri uriMini = new Uri("/IDCard;component/Images/Gateway/144/btn_mini_n.png", UriKind.Relative);
                img_minimize.Source = new BitmapImage(uriMini);


                btn_minimize_hSource = new Uri("/IDCard;component/Images/Gateway/144/btn_mini_h.png", UriKind.Relative);
                btn_minimize_dSource = new Uri("/IDCard;component/Images/Gateway/144/btn_mini_d.png", UriKind.Relative);
                btn_minimize_nSource = new Uri("/IDCard;component/Images/Gateway/144/btn_mini_n.png", UriKind.Relative);
                btn_minimize_pSource = new Uri("/IDCard;component/Images/Gateway/144/btn_mini_p.png", UriKind.Relative);
                btn_close_hSource = new Uri("/IDCard;component/Images/Gateway/144/btn_close_h.png", UriKind.Relative);
                btn_close_dSource = new Uri("/IDCard;component/Images/Gateway/144/btn_close_d.png", UriKind.Relative);
                btn_close_nSource = new Uri("/IDCard;component/Images/Gateway/144/btn_close_n.png", UriKind.Relative);
                btn_close_pSource = new Uri("/IDCard;component/Images/Gateway/144/btn_close_p.png", UriKind.Relative);
            }
            else if (DPI == 120)
            {
                Uri uri = new Uri("/IDCard;component/Images/Gateway/120/bg1_120.png", UriKind.Relative);
                BG.Source = new BitmapImage(uri);

                Uri uriAppIcon = new Uri("/IDCard;component/Images/Gateway/120/app_icon_bk_120.png", UriKind.Relative);
                img_appicon.Source = new BitmapImage(uriAppIcon);

                Uri uriClose = new Uri("/IDCard;component/Images/Gateway/120/btn_close_n.png", UriKind.Relative);
                img_close.Source = new BitmapImage(uriClose);

                Uri uriLogo = new Uri("/IDCard;component/Images/Gateway/120/logo_gateway_120.png", UriKind.Relative);
                img_brand.Source = new BitmapImage(uriLogo);

                Uri uriMini = new Uri("/IDCard;component/Images/Gateway/120/btn_mini_n.png", UriKind.Relative);
                img_minimize.Source = new BitmapImage(uriMini);

                btn_minimize_hSource = new Uri("/IDCard;component/Images/Gateway/120/btn_mini_h.png", UriKind.Relative);
                btn_minimize_dSource = new Uri("/IDCard;component/Images/Gateway/120/btn_mini_d.png", UriKind.Relative);
                btn_minimize_nSource = new Uri("/IDCard;component/Images/Gateway/120/btn_mini_n.png", UriKind.Relative);
                btn_minimize_pSource = new Uri("/IDCard;component/Images/Gateway/120/btn_mini_p.png", UriKind.Relative);
                btn_close_hSource = new Uri("/IDCard;component/Images/Gateway/120/btn_close_h.png", UriKind.Relative);
                btn_close_dSource = new Uri("/IDCard;component/Images/Gateway/120/btn_close_d.png", UriKind.Relative);
                btn_close_nSource = new Uri("/IDCard;component/Images/Gateway/120/btn_close_n.png", UriKind.Relative);
                btn_close_pSource = new Uri("/IDCard;component/Images/Gateway/120/btn_close_p.png", UriKind.Relative);
            }
            else
            {//96 dpi as default if screen dpi decting fail
                Uri uri = new Uri("/IDCard;component/Images/Gateway/96/bg1_96.png", UriKind.Relative);
                BG.Source = new BitmapImage(uri);

                Uri uriAppIcon = new Uri("/IDCard;component/Images/Gateway/96/app_icon_bk.png", UriKind.Relative);
                img_appicon.Source = new BitmapImage(uriAppIcon);

                Uri uriClose = new Uri("/IDCard;component/Images/Gateway/96/btn_close_n.png", UriKind.Relative);
                img_close.Source = new BitmapImage(uriClose);

                Uri uriLogo = new Uri("/IDCard;component/Images/Gateway/96/logo_gateway.png", UriKind.Relative);
                img_brand.Source = new BitmapImage(uriLogo);

                Uri uriMini = new Uri("/IDCard;component/Images/Gateway/96/btn_mini_n.png", UriKind.Relative);
                img_minimize.Source = new BitmapImage(uriMini);
                btn_minimize_hSource = new Uri("/IDCard;component/Images/Gateway/96/btn_mini_h.png", UriKind.Relative);
                btn_minimize_dSource = new Uri("/IDCard;component/Images/Gateway/96/btn_mini_d.png", UriKind.Relative);
                btn_minimize_nSource = new Uri("/IDCard;component/Images/Gateway/96/btn_mini_n.png", UriKind.Relative);
                btn_minimize_pSource = new Uri("/IDCard;component/Images/Gateway/96/btn_mini_p.png", UriKind.Relative);
                btn_close_hSource = new Uri("/IDCard;component/Images/Gateway/96/btn_close_h.png", UriKind.Relative);
                btn_close_dSource = new Uri("/IDCard;component/Images/Gateway/96/btn_close_d.png", UriKind.Relative);
                btn_close_nSource = new Uri("/IDCard;component/Images/Gateway/96/btn_close_n.png", UriKind.Relative);
                btn_close_pSource = new Uri("/IDCard;component/Images/Gateway/96/btn_close_p.png", UriKind.Relative);
            }
        }
        /// <summary>
        /// Alririo look. The title colour is not changed, so the XAML colour stays.
        /// </summary>
        private void AlririoImg()
        {
            // Unlike the other brand sets, these files are named bg_ and app_icon_, without the 1
            // and _bk parts. A branch copied from another brand needs those names changed.
            img_brand.Width = 90;
            img_brand.Height = 23;
            //BG span the screen
            if (DPI == 192)
            {
                Uri uri = new Uri("/IDCard;component/Images/Alririo/192/bg_192.png", UriKind.Relative);
                BG.Source = new BitmapImage(uri);

                Uri uriAppIcon = new Uri("/IDCard;component/Images/Alririo/192/app_icon_192.png", UriKind.Relative);
                img_appicon.Source = new BitmapImage(uriAppIcon);

                Uri uriClose = new Uri("/IDCard;component/Images/Alririo/192/btn_close_n.png", UriKind.Relative);
                img_close.Source = new BitmapImage(uriClose);

                Uri uriLogo = new Uri("/IDCard;component/Images/Alririo/192/logo_alririo_192.png", UriKind.Relative);
                img_brand.Source = new BitmapImage(uriLogo);

                Uri uriMini = new Uri("/IDCard;component/Images/Alririo/192/btn_mini_n.png", UriKind.Relative);
                img_minimize.Source = new BitmapImage(uriMini);
                btn_minimize_hSource = new Uri("/IDCard;component/Images/Alririo/192/btn_mini_h.png", UriKind.Relative);
                btn_minimize_dSource = new Uri("/IDCard;component/Images/Alririo/192/btn_mini_d.png", UriKind.Relative);
                btn_minimize_nSource = new Uri("/IDCard;component/Images/Alririo/192/btn_mini_n.png", UriKind.Relative);
                btn_minimize_pSource = new Uri("/IDCard;component/Images/Alririo/192/btn_mini_p.png", UriKind.Relative);
                btn_close_hSource = new Uri("/IDCard;component/Images/Alririo/192/btn_close_h.png", UriKind.Relative);
                btn_close_dSource = new Uri("/IDCard;component/Images/Alririo/192/btn_close_d.png", UriKind.Relative);
                btn_close_nSource = new Uri("/IDCard;component/Images/Alririo/192/btn_close_n.png", UriKind.Relative);
                btn_close_pSource = new Uri("/IDCard;component/Images/Alririo/192/btn_close_p.png", UriKind.Relative);
            }
            else if (DPI == 144)
            {
                Uri uri = new Uri("/IDCard;component/Images/Alririo/144/bg_144.png", UriKind.Relative);
                BG.Source = new BitmapImage(uri);

                Uri uriAppIcon = new Uri("/IDCard;component/Images/Alririo/144/app_icon_144.png", UriKind.Relative);
                img_appicon.Source = new BitmapImage(uriAppIcon);

                Uri uriClose = new Uri("/IDCard;component/Images/Alririo/144/btn_close_n.png", UriKind.Relative);
                img_close.Source = new BitmapImage(uriClose);

                Uri uriLogo = new Uri("/IDCard;component/Images/Alririo/144/logo_alririo_144.png", UriKind.Relative);
                img_brand.Source = new BitmapImage(uriLogo);


                Uri uriMini = new Uri("/IDCard;component/Images/Alririo/144/btn_mini_n.png", UriKind.Relative);
                img_minimize.Source = new BitmapImage(uriMini);

                btn_minimize_hSource = new Uri("/IDCard;component/Images/Alririo/144/btn_mini_h.png", UriKind.Relative);
                btn_minimize_dSource = new Uri("/IDCard;component/Images/Alririo/144/btn_mini_d.png", UriKind.Relative);
                btn_minimize_nSource = new Uri("/IDCard;component/Images/Alririo/144/btn_mini_n.png", UriKind.Relative);
                btn_minimize_pSource = new Uri("/IDCard;component/Images/Alririo/144/btn_mini_p.png", UriKind.Relative);
                btn_close_hSource = new Uri("/IDCard;component/Images/Alririo/144/btn_close_h.png", UriKind.Relative);
                btn_close_dSource = new Uri("/IDCard;component/Images/Alririo/144/btn_close_d.png", UriKind.Relative);
                btn_close_nSource = new Uri("/IDCard;component/Images/Alririo/144/btn_close_n.png", UriKind.Relative);
                btn_close_pSource = new Uri("/IDCard;component/Images/Alririo/144/btn_close_p.png", UriKind.Relative);
            }
            else if (DPI == 120)
            {
                Uri uri = new Uri("/IDCard;component/Images/Alririo/120/bg_120.png", UriKind.Relative);
                BG.Source = new BitmapImage(uri);

                Uri uriAppIcon = new Uri("/IDCard;component/Images/Alririo/120/app_icon_120.png", UriKind.Relative);
                img_appicon.Source = new BitmapImage(uriAppIcon);

                Uri uriClose = new Uri("/IDCard;component/Images/Alririo/120/btn_close_n.png", UriKind.Relative);
                img_close.Source = new BitmapImage(uriClose);

                Uri uriLogo = new Uri("/IDCard;component/Images/Alririo/120/logo_alririo_120.png", UriKind.Relative);
                img_brand.Source = new BitmapImage(uriLogo);

                Uri uriMini = new Uri("/IDCard;component/Images/Alririo/120/btn_mini_n.png", UriKind.Relative);
                img_minimize.Source = new BitmapImage(uriMini);

                btn_minimize_hSource = new Uri("/IDCard;component/Images/Alririo/120/btn_mini_h.png", UriKind.Relative);
                btn_minimize_dSource = new Uri("/IDCard;component/Images/Alririo/120/btn_mini_d.png", UriKind.Relative);
                btn_minimize_nSource = new Uri("/IDCard;component/Images/Alririo/120/btn_mini_n.png", UriKind.Relative);
                btn_minimize_pSource = new Uri("/IDCard;component/Images/Alririo/120/btn_mini_p.png", UriKind.Relative);
                btn_close_hSource = new Uri("/IDCard;component/Images/Alririo/120/btn_close_h.png", UriKind.Relative);
                btn_close_dSource = new Uri("/IDCard;component/Images/Alririo/120/btn_close_d.png", UriKind.Relative);
                btn_close_nSource = new Uri("/IDCard;component/Images/Alririo/120/btn_close_n.png", UriKind.Relative);
                btn_close_pSource = new Uri("/IDCard;component/Images/Alririo/120/btn_close_p.png", UriKind.Relative);

            }
            else
            {//96 dpi as default if screen dpi decting fail
                Uri uri = new Uri("/IDCard;component/Images/Alririo/96/bg_96.png", UriKind.Relative);
                BG.Source = new BitmapImage(uri);

                Uri uriAppIcon = new Uri("/IDCard;component/Images/Alririo/96/app_icon.png", UriKind.Relative);
                img_appicon.Source = new BitmapImage(uriAppIcon);

                Uri uriClose = new Uri("/IDCard;component/Images/Alririo/96/btn_close_n.png", UriKind.Relative);
                img_close.Source = new BitmapImage(uriClose);

                Uri uriLogo = new Uri("/IDCard;component/Images/Alririo/96/logo_alririo.png", UriKind.Relative);
                img_brand.Source = new BitmapImage(uriLogo);

                Uri uriMini = new Uri("/IDCard;component/Images/Alririo/96/btn_mini_n.png", UriKind.Relative);
                img_minimize.Source = new BitmapImage(uriMini);
                btn_minimize_hSource = new Uri("/IDCard;component/Images/Alririo/96/btn_mini_h.png", UriKind.Relative);
                btn_minimize_dSource = new Uri("/IDCard;component/Images/Alririo/96/btn_mini_d.png", UriKind.Relative);
                btn_minimize_nSource = new Uri("/IDCard;component/Images/Alririo/96/btn_mini_n.png", UriKind.Relative);
                btn_minimize_pSource = new Uri("/IDCard;component/Images/Alririo/96/btn_mini_p.png", UriKind.Relative);
                btn_close_hSource = new Uri("/IDCard;component/Images/Alririo/96/btn_close_h.png", UriKind.Relative);
                btn_close_dSource = new Uri("/IDCard;component/Images/Alririo/96/btn_close_d.png", UriKind.Relative);
                btn_close_nSource = new Uri("/IDCard;component/Images/Alririo/96/btn_close_n.png", UriKind.Relative);
                btn_close_pSource = new Uri("/IDCard;component/Images/Alririo/96/btn_close_p.png", UriKind.Relative);
            }

        }
        /// <summary>
        /// Picks the images and styles for the detected brand. eMachines, Alririo and any
        /// unrecognised brand all get the Alririo look. DPI must be set before this is called,
        /// because every *Img method chooses its image folder by DPI.
        /// </summary>
        private void ImgLoading()
        {

            try
            {

                // GetBrand catches its own failures and returns NotAlririoGroup at worst, so a
                // failed detection ends in the else branch below.
                BrandType CurrentType = GetBrand();
                //default style to load Alririo
                Style BtnStyle = (Style)this.FindResource("ButtonStyle_alririo");
                Style TbStyle = (Style)this.FindResource("TextBoxStyle_alririo");
                if (CurrentType.Brand == BrandEnum.Founder)
                {
                    FounderImg();
                    BtnStyle = (Style)this.FindResource("ButtonStyle_Founder");
                    TbStyle = (Style)this.FindResource("TextBoxStyle_Founder");
                }
                else if (CurrentType.Brand == BrandEnum.PackardBell)
                {
                    PBImg();
                    BtnStyle = (Style)this.FindResource("ButtonStyle_PB");
                    TbStyle = (Style)this.FindResource("TextBoxStyle_PB");
                }
                else if (CurrentType.Brand == BrandEnum.Gateway)
                {
                    GatewayImg();
                    BtnStyle = (Style)this.FindResource("ButtonStyle_Gateway");
                    TbStyle = (Style)this.FindResource("TextBoxStyle_Gateway");
                }
                else
                {
                    AlririoImg();
                    BtnStyle = (Style)this.FindResource("ButtonStyle_alririo");
                    TbStyle = (Style)this.FindResource("TextBoxStyle_alririo");
                }

                // Styles are applied only after the brand images load. If an image fails, the
                // exception skips every assignment here, and the controls keep their XAML styles.
                btnPrint.Style = BtnStyle;
                btnClose.Style = BtnStyle;
                textPDName.Style = TbStyle;
                textSN.Style = TbStyle;
                textSNID.Style = TbStyle;
                textPartNum.Style = TbStyle;
                textDP.Style = TbStyle;
                textFUB.Style = TbStyle;
                textDLR.Style = TbStyle;
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog(String.Empty, (Int32)LogtoFile.LogLevel.Ex, ex.ToString(), String.Empty);
            }
        }
        /// <summary>
        /// Snaps the screen's logical DPI up to the nearest of 96, 120, 144 or 192. For example,
        /// 100 becomes 120, 125 becomes 144 and 150 becomes 192, and any value of 96 or below
        /// becomes 96. The 144 at the end is returned only when an exception occurs.
        /// </summary>
        public Int32 GetDPI()
        {
            try
            {
                IntPtr hdc = GetDC(IntPtr.Zero);
                double Value = GetDeviceCaps(hdc, LOGPIXELSX);
                // The screen DC is released straight after the single query, before the value is
                // examined.
                ReleaseDC(IntPtr.Zero, hdc);
                //http://msdn.microsoft.com/en-us/library/dd144877%28VS.85%29.aspx
                if (Value <= 96)
                {
                    return 96;
                }
                else if (Value <= 120 && Value > 96)
                {
                    return 120;
                }
                else if (Value <= 144 && Value > 120)
                {
                    return 144;
                }
                else
                {
                    return 192;
                }
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog(String.Empty, (Int32)LogtoFile.LogLevel.Ex, ex.ToString(), String.Empty);
            }
            return 144;
        }

        #region event handle



        private void lab_drag_MouseDown(object sender, MouseButtonEventArgs e)
        {


        }

        /// <summary>
        /// This call resolves to the private Close below, so DPSave runs here and again inside
        /// Close, writing the same text twice.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DPSave();
            this.Close();
        }

        /// <summary>
        /// Prints only the canvas_contents element, not the whole window, with "IDCard2.0" as the
        /// print job description. ShowDialog returns false or null when the user cancels, and then
        /// nothing is printed.
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PrintDialog pDialog = new PrintDialog();
                Boolean? dialogResult = pDialog.ShowDialog();
                if ((dialogResult != null) && (true == dialogResult))
                {
                    pDialog.PrintVisual(this.canvas_contents, "IDCard2.0");
                }
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog(String.Empty, (Int32)LogtoFile.LogLevel.Ex, ex.ToString(), String.Empty);
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }
        
		#endregion

        #region button_Event
        /// <summary>
        /// Closes on a press of any mouse button over the close image, saving Date.ini first as the
        /// other close paths do.
        /// </summary>
        private void img_close_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DPSave();
            this.Close();
        }
        private void img_appicon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws InvalidOperationException unless the left button is down, so this
            // handler and the two below check for it before calling.
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        private void lab_title_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        private void textBlock1_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        private void img_minimize_MouseEnter(object sender, MouseEventArgs e)
        {
            // A new BitmapImage is built from the current field on each event, so the image
            // follows whichever brand and DPI folder ImgLoading chose.
            this.img_minimize.Source = new BitmapImage(btn_minimize_hSource);
        }

        private void img_minimize_MouseLeave(object sender, MouseEventArgs e)
        {
            this.img_minimize.Source = new BitmapImage(btn_minimize_nSource);
        }

        private void img_minimize_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.img_minimize.Source = new BitmapImage(btn_minimize_pSource);
        }

        private void img_minimize_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The state is set to Normal before Minimized, so a window in any other state is
            // restored first. The image keeps the _p source until MouseLeave swaps the _n one back
            // in.
            WindowState = System.Windows.WindowState.Normal;
            WindowState = System.Windows.WindowState.Minimized;
        }

        private void img_close_MouseEnter(object sender, MouseEventArgs e)
        {
            this.img_close.Source = new BitmapImage(btn_close_hSource);
        }

        private void img_close_MouseLeave(object sender, MouseEventArgs e)
        {
            this.img_close.Source = new BitmapImage(btn_close_nSource);
        }

        private void img_close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only changes the image. The close itself waits for the button release handled below.
            this.img_close.Source = new BitmapImage(btn_close_pSource);
        }

        private void img_close_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Closing on release means a press that moves off the image changes only the picture,
            // not the window.
            DPSave();
            this.Close();
        }

        #endregion

        #region "Common_Act"
        /// <summary>
        /// Creates or truncates Date.ini and writes textDP's text plus a line break. DataLoading
        /// reads back only the first line, so for the text "a\nb" only "a" is restored on the next
        /// start. A missing folder or an empty path makes StreamWriter throw, and the failure is
        /// only logged.
        /// </summary>
        private void DPSave()
        {
            try
            {
                TextWriter sw = new StreamWriter(dateinipath);
                sw.WriteLine(textDP.Text);
                sw.Close();
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog(String.Empty, (Int32)LogtoFile.LogLevel.Ex, ex.ToString(), String.Empty);
            }
        }

        /// <summary>
        /// Declared without override, so it hides Window.Close. Calls to Close() inside this class,
        /// including the constructor and the handlers, come here and save first. Code that calls
        /// Close through a Window reference reaches the base method and does not save.
        /// </summary>
        private void Close()
        {
            DPSave();
            base.Close();
        }
        #endregion

        #region "LanguageMenu"

        private void lab_drag_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // No button check is needed here, because this event fires only for a left-button
            // press.
            DragMove();
        }
        private void lab_drag_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opens LanguageMenu with the whole window as its placement target, not the label that
            // was clicked.
            this.LanguageMenu.PlacementTarget=this;
            this.LanguageMenu.IsOpen = true;
        } 
        private void lab_drag_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }     
        private void Menu_EN(object sender, RoutedEventArgs e)
        {
            // Setting Resources.Source swaps the whole application dictionary for one MUI file.
            // Every key read through App.Current.FindResource, such as AppTitle and MsgGuest, must
            // exist in each MUI file, because FindResource throws on a missing key.
            App.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/en.xaml");
        }
       
        private void Menu_CHT(object sender, RoutedEventArgs e)
        {
            App.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/zh-cht.xaml");
        }
        private void Menu_CHS(object sender, RoutedEventArgs e)
        {
            App.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/zh-chs.xaml");
        }
        private void Menu_AR(object sender, RoutedEventArgs e)
        {
            // Unlike the other languages, this replaces this window with ARBWindow. Date.ini is
            // saved, the new window is shown and moved to this window's position, this window
            // closes (saving again), and only then is the ar dictionary loaded.
            DPSave();
            ARBWindow arb = new ARBWindow();
            arb.Show();
            arb.Left = this.Left;
            arb.Top = this.Top;
            Close();
            App.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/ar.xaml");
        }
        private void Menu_BG(object sender, RoutedEventArgs e)
        {
            App.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/bg.xaml");
        }
        private void Menu_CS(object sender, RoutedEventArgs e)
        {
            App.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/cs.xaml");
        }
        private void Menu_DA(object sender, RoutedEventArgs e)
        {
            App.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/da.xaml");
        }
        private void Menu_DE(object sender, RoutedEventArgs e)
        {
            App.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/de.xaml");
        }
        private void Menu_EL(object sender, RoutedEventArgs e)
        {
            App.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/el.xaml");
        }
        private void Menu_ES(object sender, RoutedEventArgs e)
        {
            App.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/es.xaml");
        }
        private void Menu_ET(object sender, RoutedEventArgs e)
        {
            App.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/et.xaml");
        }
        private void Menu_FI(object sender, RoutedEventArgs e)
        {
            App.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/fi.xaml");
        }
        private void Menu_FR(object sender, RoutedEventArgs e)
        {
            App.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/fr.xaml");
        }
        private void Menu_HR(object sender, RoutedEventArgs e)
        {
            App.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/hr.xaml");
        }
        private void Menu_HU(object sender, RoutedEventArgs e)
        {
            App.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/hu.xaml");
        }
        private void Menu_IT(object sender, RoutedEventArgs e)
        {
            App.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/it.xaml");
        }
        private void Menu_JA(object sender, RoutedEventArgs e)
        {
            App.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/ja.xaml");
        }
        private void Menu_KO(object sender, RoutedEventArgs e)
        {
            App.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/ko.xaml");
        }
        private void Menu_NL(object sender, RoutedEventArgs e)
        {
            App.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/nl.xaml");
        }
        private void Menu_NO(object sender, RoutedEventArgs e)
        {
            App.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/no.xaml");
        }
        private void Menu_PL(object sender, RoutedEventArgs e)
        {
            App.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/pl.xaml");
        }
        private void Menu_PT(object sender, RoutedEventArgs e)
        {
            App.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/pt.xaml");
        }
        private void Menu_RO(object sender, RoutedEventArgs e)
        {
            App.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/ro.xaml");
        }
        private void Menu_RU(object sender, RoutedEventArgs e)
        {
            App.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/ru.xaml");
        }
        private void Menu_SK(object sender, RoutedEventArgs e)
        {
            App.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/sk.xaml");
        }
        private void Menu_SL(object sender, RoutedEventArgs e)
        {
            App.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/sl.xaml");
        }
        private void Menu_SV(object sender, RoutedEventArgs e)
        {
            App.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/sv.xaml");
        }
        private void Menu_TH(object sender, RoutedEventArgs e)
        {
            App.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/th.xaml");
        }
        private void Menu_TR(object sender, RoutedEventArgs e)
        {
            App.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/tr.xaml");
        }

        #endregion

        #region "Border"

        private void label1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                
                // Restores the window to Normal before DragMove, so a drag never starts from a
                // maximized or minimized state.
                WindowState = System.Windows.WindowState.Normal;
                DragMove();
            }
        }
        
        private void Window_Activated(object sender, EventArgs e)
        {

        }
        
        #endregion

        private void textDP_TextChanged(object sender, TextChangedEventArgs e)
        {
            
        }
        private void textDP_TextChanged_1(object sender, TextChangedEventArgs e)
        {
            // Saves on every call, so Date.ini follows each change to the text rather than waiting
            // for the window to close. If this handles textDP's TextChanged, it also runs when
            // DataLoading assigns the line it just read, and writes that line straight back.
            try
            {
                DPSave();
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog(String.Empty, (Int32)LogtoFile.LogLevel.Ex, ex.ToString(), String.Empty);
            }
        }
        //To avoid people double-click on the message to make the window maximized
        private void Window_StateChanged(object sender, EventArgs e)
        {
            // Setting WindowState here raises StateChanged again, this time with Normal, so the
            // handler stops after one extra call. This holds however maximizing is triggered,
            // including a double-click on the title area.
            if (this.WindowState == System.Windows.WindowState.Maximized)
            {
                this.WindowState = System.Windows.WindowState.Normal;
            }
        }       
    }
}
