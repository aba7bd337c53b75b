/*
 * Shows a skinned identity-card window that fills machine fields and a date box, and can print the
 * field area. The constructor stops at once for a Guest account. Otherwise DataLoading measures
 * the screen DPI, lets ImgLoading pick a brand skin and styles for that DPI, then fills the boxes
 * from MainWindow's static helpers, from FUB.ini under the Windows folder and from Date.ini under
 * the system drive root. The brand image methods also store per-state URIs for the minimize and
 * close images in fields, which the mouse handlers later swap in. The date text reaches DPSave
 * through the shared dateinipath field and is written back on edits, on close and before a
 * language change, which replaces the application string dictionary and reopens a fresh MainWindow
 * in this window's place.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Management;
using System.IO;
using System.Security.Principal;
using IDCard.misc;

namespace IDCard
{
    /// <summary>
    /// ARBWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ARBWindow : Window
    {
        /// <summary>
        /// LOGPIXELSX is the GDI index that asks GetDeviceCaps for the logical pixels per inch
        /// along the screen width.
        /// </summary>
        private const int LOGPIXELSX = 88;

        /// <summary>
        /// Reads one capability value from a device context. Here it is called only with LOGPIXELSX
        /// on the screen context, so it returns the screen's horizontal logical DPI as a whole
        /// number.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        static extern int GetDeviceCaps(IntPtr hdc, int Index);
        /// <summary>
        /// Passing IntPtr.Zero as the window handle returns the device context of the whole screen
        /// rather than of this window, so the DPI read is the system setting and not a per-window
        /// value.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern IntPtr GetDC(IntPtr Hwnd);
        /// <summary>
        /// Hands the screen device context back to the system. GetDPI calls it straight after its
        /// single GetDeviceCaps read, so the context is held only for that one query.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern int ReleaseDC(IntPtr Hwnd, IntPtr hdc);

        public const int WM_SIZE = 5;//視窗縮放
        /// <summary>
        /// Starts at 96 so the 96 skins load if GetDPI throws inside DataLoading.
        /// </summary>
        private int DPI = 96;

        /// <summary>
        /// This is null if the windir variable is not set, so the FUB.ini path then starts directly
        /// with the folder name.
        /// </summary>
        private string winfold = System.Environment.GetEnvironmentVariable("windir");

        /// <summary>
        /// Set once in DataLoading to the FUB.ini path, and read only to build the IniFile reader
        /// there.
        /// </summary>
        private string fubinipath = string.Empty;
        /// <summary>
        /// Shared state between the loader and DPSave. DataLoading's date block sets it and DPSave
        /// writes to it. Until that block has run it is the empty string.
        /// </summary>
        private string dateinipath = string.Empty;

        /// <summary>
        /// The order is fixed: controls first, then the guest check, then a start log line, then
        /// loading. For a guest account the return skips DataLoading, so no DPI query, file read or
        /// folder creation happens.
        /// </summary>
        public ARBWindow()
        {
            InitializeComponent();
            // IsGuest runs after InitializeComponent, because its message box takes this window as
            // owner.
            if (IsGuest()) { Close(); return; }
            // The code 5 and the empty arguments match every other LogtoFile call in this window.
            LogtoFile.WriteLog("", (Int32)LogtoFile.LogLevel.Ex, "Program Start", "");
            // Loading runs inside the constructor, so the boxes and the skin are already set when
            // the constructor returns.
            DataLoading();
        }

        //判斷是否來賓身分
        private bool IsGuest()
        {
            // GetCurrent returns the identity the process is running under, so the check follows
            // the account that started the program.
            WindowsIdentity CurrentUser = System.Security.Principal.WindowsIdentity.GetCurrent();
            bool IsGuestCheck = CurrentUser.IsGuest;
            // Only a guest account gets the warning and a true result. Every other account returns
            // false with no message.
            if (IsGuestCheck == true)
            {
                // Both strings come from the application-wide resources, so they follow whichever
                // language dictionary is loaded at that moment.
                string AppTitle = (string)System.Windows.Application.Current.FindResource("AppTitle");
                string IsGuestStr = (string)System.Windows.Application.Current.FindResource("MsgGuest");
                // MsgGuest carries a {0} placeholder that is filled with the application title.
                IsGuestStr = IsGuestStr.Replace("{0}", AppTitle);
                // The caption is the fixed text passed here, not a resource, so it stays the same
                // in every language. Only the body text is localized.
                MessageBox.Show(this, IsGuestStr, "Identity Card", MessageBoxButton.OK, MessageBoxImage.Warning);
                return true;
            }
            return false;
        }

        //將使用者上次輸入資料帶入Textbox
        private void DataLoading()
        {
            // Each block below has its own try, so one source failing, such as the DPI, the model,
            // the serial, FUB.ini or Date.ini, does not stop the other fields from filling.
            try
            {
                // DPI has to be set before ImgLoading, because every brand's image method picks
                // its folder (96, 120, 144 or 192) from it.
                DPI = this.GetDPI();
                // ImgLoading shares the DPI try. If GetDPI throws, no skin or style is applied at
                // all. If ImgLoading itself throws partway, whatever it has already set stays.
                ImgLoading();
            }
            catch (Exception err)
            {
                // The full exception text, stack trace included, goes to the log, and the window
                // keeps loading the remaining fields.
                LogtoFile.WriteLog("", (Int32)LogtoFile.LogLevel.Ex, err.ToString(), "");
            }

            try
            {
                // The model, the serial and the SNID come from MainWindow's static helpers, so
                // this window reads the same values as the main window.
                textPDName.Text = MainWindow.GetModel();
            }
            catch (Exception err)
            {
                // Only the log records a model failure. textPDName keeps whatever text it had
                // before this block.
                LogtoFile.WriteLog("", (Int32)LogtoFile.LogLevel.Ex, err.ToString(), "");
            }

            try
            {
                // If GetSN returns null, the Length test below throws and the catch logs it, so
                // Part Number and SNID stay blank.
                string sn = MainWindow.GetSN();
                textSN.Text = sn;
                // Only a 22-character serial is split; any other length leaves Part Number and
                // SNID empty while the full serial still shows. For example, a 22-character serial
                // yields its first 10 characters as the part number.
                if (sn.Length == 22)
                {
                    // The part number is the first 10 characters of the serial, from index 0 up to
                    // index 9.
                    textPartNum.Text = sn.Substring(0, 10);
                    // The Substring above cannot run out of range here, because the length is
                    // exactly 22. GetSNID is given the whole 22-character serial, not the
                    // ten-character part number cut from it.
                    textSNID.Text = MainWindow.GetSNID(sn);
                }
               
            }
            catch (Exception err)
            {
                LogtoFile.WriteLog("", (Int32)LogtoFile.LogLevel.Ex, err.ToString(), "");
            }

            // FactoryUpdateBy
            try
            {
                // FUB.ini is read from the oem\IdentityCard folder under the Windows directory.
                // Its FUB section supplies both the factory-update text and the dealer text.
                fubinipath = winfold + @"\oem\IdentityCard\FUB.ini";
                IniFile iniinfo = new IniFile(fubinipath);
                string FUBis = iniinfo.IniReadValue("FUB", "FUB");
                string DLRis = iniinfo.IniReadValue("FUB", "DLR");
                // Both boxes are filled only after both reads succeed, so an exception from either
                // read leaves both boxes unfilled. The strings are shown as returned, and this
                // method does no trimming or checking of its own.
                textFUB.Text = FUBis;
                textDLR.Text = DLRis;
            }
            catch (Exception err)
            {
                // A FUB.ini failure is logged and does not affect the date block that follows.
                LogtoFile.WriteLog("", (Int32)LogtoFile.LogLevel.Ex, err.ToString(), "");
            }

            // 讀取上次儲存的日期
            try
            {
            	// The date file sits under the root of the system drive, not under the Windows
            	// folder like FUB.ini. For a system directory on drive C this gives
            	// C:\OEM\Identity Card\Date.ini.
            	dateinipath = Path.Combine(System.IO.Path.GetPathRoot(System.Environment.SystemDirectory), @"OEM\Identity Card\Date.ini");
	           	// Creating a FileInfo does not touch the disk. The Directory check below is what
	           	// looks at the folder.
	           	FileInfo inifile = new FileInfo(dateinipath);
	            // When the folder is missing it is only created here, so the date box stays empty
	            // on that run. DPSave can then write the file into the new folder later.
	            if (!inifile.Directory.Exists)
	            {
	            	// CreateDirectory builds every missing level of the path in one call, so a
	            	// system drive with neither OEM nor Identity Card gets both folders.
	            	Directory.CreateDirectory(inifile.Directory.FullName);
	            } 
	            else 
	            {
            		// Only the first line of the file is read, matching DPSave, which writes the
            		// date as a single line. If the folder exists but the file does not, this
            		// throws, the catch logs it, and the box stays empty.
            		StreamReader reader = new StreamReader(dateinipath); 
            		// ReadLine returns the first line without its line break, which matches
            		// DPSave's WriteLine. The text therefore comes back without gaining a trailing
            		// newline.
            		textDP.Text = reader.ReadLine();
            		// The reader is closed right after the one line is read, which releases the
            		// file handle.
            		reader.Close();
            	}
            }
            catch (Exception err)
            {
                // A date failure is logged last and does not undo the fields already filled above.
                LogtoFile.WriteLog("", (Int32)LogtoFile.LogLevel.Ex, err.ToString(), "");
            }

        }

        //Founder佈景
        private void FounderImg()
        {
            // The logo box size is fixed in device-independent units, so it looks the same at
            // every DPI. Only the bitmap resolution changes.
            img_brand.Width = 108;
            img_brand.Height = 24;

            // BrushConverter turns the #AARRGGBB string into a brush. FF is full opacity, and the
            // three equal 46 pairs make a dark gray.
            BrushConverter bc = new BrushConverter();
            textBlock1.Foreground = (Brush)bc.ConvertFrom("#FF464646");
            // DPI can only hold 96, 120, 144 or 192, because it starts at 96 and is otherwise set
            // only from GetDPI. These exact comparisons therefore cover every case, and 96 lands
            // in the final else.
            if (DPI == 192)
            {
                // A relative path of the form /IDCard;component/... names a resource compiled into
                // the IDCard assembly. Each image must be built as a resource under this folder
                // tree, or the image cannot be loaded.
                Uri resourceLocater = new Uri("/IDCard;component/Images/Founder/192/bg1_192.png", System.UriKind.Relative);
                BG.Source = new BitmapImage(resourceLocater);
                Uri resourceLocaterI = new Uri("/IDCard;component/Images/Founder/192/app_icon_bk_192.png", System.UriKind.Relative);
                img_appicon.Source = new BitmapImage(resourceLocaterI);

                // The close image starts on the same file that btn_close_nSource gets below, so a
                // MouseLeave puts back exactly the picture shown at load.
                Uri resourceClose = new Uri("/IDCard;component/Images/Founder/192/btn_close_n.png", System.UriKind.Relative);
                img_close.Source = new BitmapImage(resourceClose);
                Uri resourceBrand = new Uri("/IDCard;component/Images/Founder/192/logo_founder_192.png", System.UriKind.Relative);
                img_brand.Source = new BitmapImage(resourceBrand);
                // Likewise, the minimize image starts on the file that is stored as
                // btn_minimize_nSource.
                Uri resourceMini = new Uri("/IDCard;component/Images/Founder/192/btn_mini_n.png", System.UriKind.Relative);
                img_minimize.Source = new BitmapImage(resourceMini);

                // These URIs are not shown now. They are kept in fields so the mouse handlers can
                // swap the close and minimize images between states without knowing the brand or
                // DPI.
                this.btn_minimize_hSource = new System.Uri("/IDCard;component/Images/Founder/192/btn_mini_h.png", System.UriKind.Relative);
                this.btn_minimize_dSource = new System.Uri("/IDCard;component/Images/Founder/192/btn_mini_d.png", System.UriKind.Relative);
                this.btn_minimize_nSource = new System.Uri("/IDCard;component/Images/Founder/192/btn_mini_n.png", System.UriKind.Relative);
                this.btn_minimize_pSource = new System.Uri("/IDCard;component/Images/Founder/192/btn_mini_p.png", System.UriKind.Relative);
                // The close set mirrors the minimize set: MouseEnter shows the h file, MouseLeave
                // the n file, and a left press the p file.
                this.btn_close_hSource = new System.Uri("/IDCard;component/Images/Founder/192/btn_close_h.png", System.UriKind.Relative);
                this.btn_close_dSource = new System.Uri("/IDCard;component/Images/Founder/192/btn_close_d.png", System.UriKind.Relative);
                this.btn_close_nSource = new System.Uri("/IDCard;component/Images/Founder/192/btn_close_n.png", System.UriKind.Relative);
                this.btn_close_pSource = new System.Uri("/IDCard;component/Images/Founder/192/btn_close_p.png", System.UriKind.Relative);
            }
            else if (DPI == 144)
            {
                // Same pattern as the 192 branch, with the 144 folder and a _144 suffix on the
                // background, app icon and logo. The button files keep the same names in every
                // folder.
                Uri resourceLocater = new Uri("/IDCard;component/Images/Founder/144/bg1_144.png", System.UriKind.Relative);
                BG.Source = new BitmapImage(resourceLocater);
                Uri resourceLocaterI = new Uri("/IDCard;component/Images/Founder/144/app_icon_bk_144.png", System.UriKind.Relative);
                img_appicon.Source = new BitmapImage(resourceLocaterI);

                Uri resourceClose = new Uri("/IDCard;component/Images/Founder/144/btn_close_n.png", System.UriKind.Relative);
                img_close.Source = new BitmapImage(resourceClose);
                Uri resourceBrand = new Uri("/IDCard;component/Images/Founder/144/logo_founder_144.png", System.UriKind.Relative);
                img_brand.Source = new BitmapImage(resourceBrand);
                Uri resourceMini = new Uri("/IDCard;component/Images/Founder/144/btn_mini_n.png", System.UriKind.Relative);
                img_minimize.Source = new BitmapImage(resourceMini);

                this.btn_minimize_hSource = new System.Uri("/IDCard;component/Images/Founder/144/btn_mini_h.png", System.UriKind.Relative);
                this.btn_minimize_dSource = new System.Uri("/IDCard;component/Images/Founder/144/btn_mini_d.png", System.UriKind.Relative);
                this.btn_minimize_nSource = new System.Uri("/IDCard;component/Images/Founder/144/btn_mini_n.png", System.UriKind.Relative);
                this.btn_minimize_pSource = new System.Uri("/IDCard;component/Images/Founder/144/btn_mini_p.png", System.UriKind.Relative);
                this.btn_close_hSource = new System.Uri("/IDCard;component/Images/Founder/144/btn_close_h.png", System.UriKind.Relative);
                this.btn_close_dSource = new System.Uri("/IDCard;component/Images/Founder/144/btn_close_d.png", System.UriKind.Relative);
                this.btn_close_nSource = new System.Uri("/IDCard;component/Images/Founder/144/btn_close_n.png", System.UriKind.Relative);
                this.btn_close_pSource = new System.Uri("/IDCard;component/Images/Founder/144/btn_close_p.png", System.UriKind.Relative);
            }
            else if (DPI == 120)
            {
                // Only the folder and the suffix change from branch to branch. Adding a DPI step
                // means adding one more branch in each brand method and a matching range in
                // GetDPI.
                Uri resourceLocater = new Uri("/IDCard;component/Images/Founder/120/bg1_120.png", System.UriKind.Relative);
                BG.Source = new BitmapImage(resourceLocater);
                Uri resourceLocaterI = new Uri("/IDCard;component/Images/Founder/120/app_icon_bk_120.png", System.UriKind.Relative);
                img_appicon.Source = new BitmapImage(resourceLocaterI);

                Uri resourceClose = new Uri("/IDCard;component/Images/Founder/120/btn_close_n.png", System.UriKind.Relative);
                img_close.Source = new BitmapImage(resourceClose);
                Uri resourceBrand = new Uri("/IDCard;component/Images/Founder/120/logo_founder_120.png", System.UriKind.Relative);
                img_brand.Source = new BitmapImage(resourceBrand);
                Uri resourceMini = new Uri("/IDCard;component/Images/Founder/120/btn_mini_n.png", System.UriKind.Relative);
                img_minimize.Source = new BitmapImage(resourceMini);

                this.btn_minimize_hSource = new System.Uri("/IDCard;component/Images/Founder/120/btn_mini_h.png", System.UriKind.Relative);
                this.btn_minimize_dSource = new System.Uri("/IDCard;component/Images/Founder/120/btn_mini_d.png", System.UriKind.Relative);
                this.btn_minimize_nSource = new System.Uri("/IDCard;component/Images/Founder/120/btn_mini_n.png", System.UriKind.Relative);
                this.btn_minimize_pSource = new System.Uri("/IDCard;component/Images/Founder/120/btn_mini_p.png", System.UriKind.Relative);
                this.btn_close_hSource = new System.Uri("/IDCard;component/Images/Founder/120/btn_close_h.png", System.UriKind.Relative);
                this.btn_close_dSource = new System.Uri("/IDCard;component/Images/Founder/120/btn_close_d.png", System.UriKind.Relative);
                this.btn_close_nSource = new System.Uri("/IDCard;component/Images/Founder/120/btn_close_n.png", System.UriKind.Relative);
                this.btn_close_pSource = new System.Uri("/IDCard;component/Images/Founder/120/btn_close_p.png", System.UriKind.Relative);
            }
            else
            {
                // Reached only when DPI is 96, since GetDPI yields no other value below 120.
                Uri resourceLocater = new Uri("/IDCard;component/Images/Founder/96/bg1_96.png", System.UriKind.Relative);
                BG.Source = new BitmapImage(resourceLocater);
                // The 96 folder's file names have no size suffix, unlike the other DPI folders.
                Uri resourceLocaterI = new Uri("/IDCard;component/Images/Founder/96/app_icon_bk.png", System.UriKind.Relative);
                img_appicon.Source = new BitmapImage(resourceLocaterI);

                Uri resourceClose = new Uri("/IDCard;component/Images/Founder/96/btn_close_n.png", System.UriKind.Relative);
                img_close.Source = new BitmapImage(resourceClose);
                Uri resourceBrand = new Uri("/IDCard;component/Images/Founder/96/logo_founder.png", System.UriKind.Relative);
                img_brand.Source = new BitmapImage(resourceBrand);
                Uri resourceMini = new Uri("/IDCard;component/Images/Founder/96/btn_mini_n.png", System.UriKind.Relative);
                img_minimize.Source = new BitmapImage(resourceMini);

                this.btn_minimize_hSource = new System.Uri("/IDCard;component/Images/Founder/96/btn_mini_h.png", System.UriKind.Relative);
                this.btn_minimize_dSource = new System.Uri("/IDCard;component/Images/Founder/96/btn_mini_d.png", System.UriKind.Relative);
                this.btn_minimize_nSource = new System.Uri("/IDCard;component/Images/Founder/96/btn_mini_n.png", System.UriKind.Relative);
                this.btn_minimize_pSource = new System.Uri("/IDCard;component/Images/Founder/96/btn_mini_p.png", System.UriKind.Relative);
                this.btn_close_hSource = new System.Uri("/IDCard;component/Images/Founder/96/btn_close_h.png", System.UriKind.Relative);
                this.btn_close_dSource = new System.Uri("/IDCard;component/Images/Founder/96/btn_close_d.png", System.UriKind.Relative);
                this.btn_close_nSource = new System.Uri("/IDCard;component/Images/Founder/96/btn_close_n.png", System.UriKind.Relative);
                this.btn_close_pSource = new System.Uri("/IDCard;component/Images/Founder/96/btn_close_p.png", System.UriKind.Relative);
            }
        }
        //PB佈景
        private void PBImg()
        {
            // The PB logo box is wider than Founder's, at 154 by 24 units. It is set before the
            // branches, so every DPI shares it.
            img_brand.Width = 154;
            img_brand.Height = 24;

            // PB uses the same gray text color as Founder and Gateway.
            BrushConverter bc = new BrushConverter();
            textBlock1.Foreground = (Brush)bc.ConvertFrom("#FF464646");
            if (DPI == 192)
            {
                // PB follows the Founder layout file for file, with PB folders and logo_pb names.
                Uri resourceLocater = new Uri("/IDCard;component/Images/PB/192/bg1_192.png", System.UriKind.Relative);
                BG.Source = new BitmapImage(resourceLocater);
                Uri resourceLocaterI = new Uri("/IDCard;component/Images/PB/192/app_icon_bk_192.png", System.UriKind.Relative);
                img_appicon.Source = new BitmapImage(resourceLocaterI);

                Uri resourceClose = new Uri("/IDCard;component/Images/PB/192/btn_close_n.png", System.UriKind.Relative);
                img_close.Source = new BitmapImage(resourceClose);
                Uri resourceBrand = new Uri("/IDCard;component/Images/PB/192/logo_pb_192.png", System.UriKind.Relative);
                img_brand.Source = new BitmapImage(resourceBrand);
                Uri resourceMini = new Uri("/IDCard;component/Images/PB/192/btn_mini_n.png", System.UriKind.Relative);
                img_minimize.Source = new BitmapImage(resourceMini);

                this.btn_minimize_hSource = new System.Uri("/IDCard;component/Images/PB/192/btn_mini_h.png", System.UriKind.Relative);
                this.btn_minimize_dSource = new System.Uri("/IDCard;component/Images/PB/192/btn_mini_d.png", System.UriKind.Relative);
                this.btn_minimize_nSource = new System.Uri("/IDCard;component/Images/PB/192/btn_mini_n.png", System.UriKind.Relative);
                this.btn_minimize_pSource = new System.Uri("/IDCard;component/Images/PB/192/btn_mini_p.png", System.UriKind.Relative);
                this.btn_close_hSource = new System.Uri("/IDCard;component/Images/PB/192/btn_close_h.png", System.UriKind.Relative);
                this.btn_close_dSource = new System.Uri("/IDCard;component/Images/PB/192/btn_close_d.png", System.UriKind.Relative);
                this.btn_close_nSource = new System.Uri("/IDCard;component/Images/PB/192/btn_close_n.png", System.UriKind.Relative);
                this.btn_close_pSource = new System.Uri("/IDCard;component/Images/PB/192/btn_close_p.png", System.UriKind.Relative);
            }
            else if (DPI == 144)
            {
                Uri resourceLocater = new Uri("/IDCard;component/Images/PB/144/bg1_144.png", System.UriKind.Relative);
                BG.Source = new BitmapImage(resourceLocater);
                Uri resourceLocaterI = new Uri("/IDCard;component/Images/PB/144/app_icon_bk_144.png", System.UriKind.Relative);
                img_appicon.Source = new BitmapImage(resourceLocaterI);

                Uri resourceClose = new Uri("/IDCard;component/Images/PB/144/btn_close_n.png", System.UriKind.Relative);
                img_close.Source = new BitmapImage(resourceClose);
                Uri resourceBrand = new Uri("/IDCard;component/Images/PB/144/logo_pb_144.png", System.UriKind.Relative);
                img_brand.Source = new BitmapImage(resourceBrand);
                Uri resourceMini = new Uri("/IDCard;component/Images/PB/144/btn_mini_n.png", System.UriKind.Relative);
                img_minimize.Source = new BitmapImage(resourceMini);

                this.btn_minimize_hSource = new System.Uri("/IDCard;component/Images/PB/144/btn_mini_h.png", System.UriKind.Relative);
                this.btn_minimize_dSource = new System.Uri("/IDCard;component/Images/PB/144/btn_mini_d.png", System.UriKind.Relative);
                this.btn_minimize_nSource = new System.Uri("/IDCard;component/Images/PB/144/btn_mini_n.png", System.UriKind.Relative);
                this.btn_minimize_pSource = new System.Uri("/IDCard;component/Images/PB/144/btn_mini_p.png", System.UriKind.Relative);
                this.btn_close_hSource = new System.Uri("/IDCard;component/Images/PB/144/btn_close_h.png", System.UriKind.Relative);
                this.btn_close_dSource = new System.Uri("/IDCard;component/Images/PB/144/btn_close_d.png", System.UriKind.Relative);
                this.btn_close_nSource = new System.Uri("/IDCard;component/Images/PB/144/btn_close_n.png", System.UriKind.Relative);
                this.btn_close_pSource = new System.Uri("/IDCard;component/Images/PB/144/btn_close_p.png", System.UriKind.Relative);
            }
            else if (DPI == 120)
            {
                Uri resourceLocater = new Uri("/IDCard;component/Images/PB/120/bg1_120.png", System.UriKind.Relative);
                BG.Source = new BitmapImage(resourceLocater);
                Uri resourceLocaterI = new Uri("/IDCard;component/Images/PB/120/app_icon_bk_120.png", System.UriKind.Relative);
                img_appicon.Source = new BitmapImage(resourceLocaterI);

                Uri resourceClose = new Uri("/IDCard;component/Images/PB/120/btn_close_n.png", System.UriKind.Relative);
                img_close.Source = new BitmapImage(resourceClose);
                Uri resourceBrand = new Uri("/IDCard;component/Images/PB/120/logo_pb_120.png", System.UriKind.Relative);
                img_brand.Source = new BitmapImage(resourceBrand);
                Uri resourceMini = new Uri("/IDCard;component/Images/PB/120/btn_mini_n.png", System.UriKind.Relative);
                img_minimize.Source = new BitmapImage(resourceMini);

                this.btn_minimize_hSource = new System.Uri("/IDCard;component/Images/PB/120/btn_mini_h.png", System.UriKind.Relative);
                this.btn_minimize_dSource = new System.Uri("/IDCard;component/Images/PB/120/btn_mini_d.png", System.UriKind.Relative);
                this.btn_minimize_nSource = new System.Uri("/IDCard;component/Images/PB/120/btn_mini_n.png", System.UriKind.Relative);
                this.btn_minimize_pSource = new System.Uri("/IDCard;component/Images/PB/120/btn_mini_p.png", System.UriKind.Relative);
                this.btn_close_hSource = new System.Uri("/IDCard;component/Images/PB/120/btn_close_h.png", System.UriKind.Relative);
                this.btn_close_dSource = new System.Uri("/IDCard;component/Images/PB/120/btn_close_d.png", System.UriKind.Relative);
                this.btn_close_nSource = new System.Uri("/IDCard;component/Images/PB/120/btn_close_n.png", System.UriKind.Relative);
                this.btn_close_pSource = new System.Uri("/IDCard;component/Images/PB/120/btn_close_p.png", System.UriKind.Relative);
            }
            else
            {
                // Default PB branch, taken when DPI is 96. Its file names drop the size suffix, as
                // in the other brands.
                Uri resourceLocater = new Uri("/IDCard;component/Images/PB/96/bg1_96.png", System.UriKind.Relative);
                BG.Source = new BitmapImage(resourceLocater);
                Uri resourceLocaterI = new Uri("/IDCard;component/Images/PB/96/app_icon_bk.png", System.UriKind.Relative);
                img_appicon.Source = new BitmapImage(resourceLocaterI);

                Uri resourceClose = new Uri("/IDCard;component/Images/PB/96/btn_close_n.png", System.UriKind.Relative);
                img_close.Source = new BitmapImage(resourceClose);
                Uri resourceBrand = new Uri("/IDCard;component/Images/PB/96/logo_pb.png", System.UriKind.Relative);
                img_brand.Source = new BitmapImage(resourceBrand);
                Uri resourceMini = new Uri("/IDCard;component/Images/PB/96/btn_mini_n.png", System.UriKind.Relative);
                img_minimize.Source = new BitmapImage(resourceMini);

                this.btn_minimize_hSource = new System.Uri("/IDCard;component/Images/PB/96/btn_mini_h.png", System.UriKind.Relative);
                this.btn_minimize_dSource = new System.Uri("/IDCard;component/Images/PB/96/btn_mini_d.png", System.UriKind.Relative);
                this.btn_minimize_nSource = new System.Uri("/IDCard;component/Images/PB/96/btn_mini_n.png", System.UriKind.Relative);
                this.btn_minimize_pSource = new System.Uri("/IDCard;component/Images/PB/96/btn_mini_p.png", System.UriKind.Relative);
                this.btn_close_hSource = new System.Uri("/IDCard;component/Images/PB/96/btn_close_h.png", System.UriKind.Relative);
                this.btn_close_dSource = new System.Uri("/IDCard;component/Images/PB/96/btn_close_d.png", System.UriKind.Relative);
                this.btn_close_nSource = new System.Uri("/IDCard;component/Images/PB/96/btn_close_n.png", System.UriKind.Relative);
                this.btn_close_pSource = new System.Uri("/IDCard;component/Images/PB/96/btn_close_p.png", System.UriKind.Relative);
            }
        }
        //Gateway佈景
        private void GatewayImg()
        {
            // Gateway's logo box is 126 by 23 units, one unit shorter than Founder and PB.
            img_brand.Width = 126;
            img_brand.Height = 23;

            BrushConverter bc = new BrushConverter();
            textBlock1.Foreground = (Brush)bc.ConvertFrom("#FF464646");
            if (DPI == 192)
            {
                // Gateway keeps the bg1 and app_icon_bk file names of the Founder and PB sets.
                Uri resourceLocater = new Uri("/IDCard;component/Images/Gateway/192/bg1_192.png", System.UriKind.Relative);
                BG.Source = new BitmapImage(resourceLocater);
                Uri resourceLocaterI = new Uri("/IDCard;component/Images/Gateway/192/app_icon_bk_192.png", System.UriKind.Relative);
                img_appicon.Source = new BitmapImage(resourceLocaterI);

                Uri resourceClose = new Uri("/IDCard;component/Images/Gateway/192/btn_close_n.png", System.UriKind.Relative);
                img_close.Source = new BitmapImage(resourceClose);
                Uri resourceBrand = new Uri("/IDCard;component/Images/Gateway/192/logo_gateway_192.png", System.UriKind.Relative);
                img_brand.Source = new BitmapImage(resourceBrand);
                Uri resourceMini = new Uri("/IDCard;component/Images/Gateway/192/btn_mini_n.png", System.UriKind.Relative);
                img_minimize.Source = new BitmapImage(resourceMini);

                this.btn_minimize_hSource = new System.Uri("/IDCard;component/Images/Gateway/192/btn_mini_h.png", System.UriKind.Relative);
                this.btn_minimize_dSource = new System.Uri("/IDCard;component/Images/Gateway/192/btn_mini_d.png", System.UriKind.Relative);
                this.btn_minimize_nSource = new System.Uri("/IDCard;component/Images/Gateway/192/btn_mini_n.png", System.UriKind.Relative);
                this.btn_minimize_pSource = new System.Uri("/IDCard;component/Images/Gateway/192/btn_mini_p.png", System.UriKind.Relative);
                this.btn_close_hSource = new System.Uri("/IDCard;component/Images/Gateway/192/btn_close_h.png", System.UriKind.Relative);
                this.btn_close_dSource = new System.Uri("/IDCard;component/Images/Gateway/192/btn_close_d.png", System.UriKind.Relative);
                this.btn_close_nSource = new System.Uri("/IDCard;component/Images/Gateway/192/btn_close_n.png", System.UriKind.Relative);
                this.btn_close_pSource = new System.Uri("/IDCard;component/Images/Gateway/192/btn_close_p.png", System.UriKind.Relative);
            }
            else if (DPI == 144)
            {
                Uri resourceLocater = new Uri("/IDCard;component/Images/Gateway/144/bg1_144.png", System.UriKind.Relative);
                BG.Source = new BitmapImage(resourceLocater);
                Uri resourceLocaterI = new Uri("/IDCard;component/Images/Gateway/144/app_icon_bk_144.png", System.UriKind.Relative);
                img_appicon.Source = new BitmapImage(resourceLocaterI);

                Uri resourceClose = new Uri("/IDCard;component/Images/Gateway/144/btn_close_n.png", System.UriKind.Relative);
                img_close.Source = new BitmapImage(resourceClose);
                Uri resourceBrand = new Uri("/IDCard;component/Images/Gateway/144/logo_gateway_144.png", System.UriKind.Relative);
                img_brand.Source = new BitmapImage(resourceBrand);
                Uri resourceMini = new Uri("/IDCard;component/Images/Gateway/144/btn_mini_n.png", System.UriKind.Relative);
                img_minimize.Source = new BitmapImage(resourceMini);

                this.btn_minimize_hSource = new System.Uri("/IDCard;component/Images/Gateway/144/btn_mini_h.png", System.UriKind.Relative);
                this.btn_minimize_dSource = new System.Uri("/IDCard;component/Images/Gateway/144/btn_mini_d.png", System.UriKind.Relative);
                this.btn_minimize_nSource = new System.Uri("/IDCard;component/Images/Gateway/144/btn_mini_n.png", System.UriKind.Relative);
                this.btn_minimize_pSource = new System.Uri("/IDCard;component/Images/Gateway/144/btn_mini_p.png", System.UriKind.Relative);
                this.btn_close_hSource = new System.Uri("/IDCard;component/Images/Gateway/144/btn_close_h.png", System.UriKind.Relative);
                this.btn_close_dSource = new System.Uri("/IDCard;component/Images/Gateway/144/btn_close_d.png", System.UriKind.Relative);
                this.btn_close_nSource = new System.Uri("/IDCard;component/Images/Gateway/144/btn_close_n.png", System.UriKind.Relative);
                this.btn_close_pSource = new System.Uri("/IDCard;component/Images/Gateway/144/btn_close_p.png", System.UriKind.Relative);
            }
            else if (DPI == 120)
            {
                Uri resourceLocater = new Uri("/IDCard;component/Images/Gateway/120/bg1_120.png", System.UriKind.Relative);
                BG.Source = new BitmapImage(resourceLocater);
                Uri resourceLocaterI = new Uri("/IDCard;component/Images/Gateway/120/app_icon_bk_120.png", System.UriKind.Relative);
                img_appicon.Source = new BitmapImage(resourceLocaterI);

                Uri resourceClose = new Uri("/IDCard;component/Images/Gateway/120/btn_close_n.png", System.UriKind.Relative);
                img_close.Source = new BitmapImage(resourceClose);
                Uri resourceBrand = new Uri("/IDCard;component/Images/Gateway/120/logo_gateway_120.png", System.UriKind.Relative);
                img_brand.Source = new BitmapImage(resourceBrand);
                Uri resourceMini = new Uri("/IDCard;component/Images/Gateway/120/btn_mini_n.png", System.UriKind.Relative);
                img_minimize.Source = new BitmapImage(resourceMini);

                this.btn_minimize_hSource = new System.Uri("/IDCard;component/Images/Gateway/120/btn_mini_h.png", System.UriKind.Relative);
                this.btn_minimize_dSource = new System.Uri("/IDCard;component/Images/Gateway/120/btn_mini_d.png", System.UriKind.Relative);
                this.btn_minimize_nSource = new System.Uri("/IDCard;component/Images/Gateway/120/btn_mini_n.png", System.UriKind.Relative);
                this.btn_minimize_pSource = new System.Uri("/IDCard;component/Images/Gateway/120/btn_mini_p.png", System.UriKind.Relative);
                this.btn_close_hSource = new System.Uri("/IDCard;component/Images/Gateway/120/btn_close_h.png", System.UriKind.Relative);
                this.btn_close_dSource = new System.Uri("/IDCard;component/Images/Gateway/120/btn_close_d.png", System.UriKind.Relative);
                this.btn_close_nSource = new System.Uri("/IDCard;component/Images/Gateway/120/btn_close_n.png", System.UriKind.Relative);
                this.btn_close_pSource = new System.Uri("/IDCard;component/Images/Gateway/120/btn_close_p.png", System.UriKind.Relative);
            }
            else
            {
                // Default Gateway branch for 96, with unsuffixed file names.
                Uri resourceLocater = new Uri("/IDCard;component/Images/Gateway/96/bg1_96.png", System.UriKind.Relative);
                BG.Source = new BitmapImage(resourceLocater);
                Uri resourceLocaterI = new Uri("/IDCard;component/Images/Gateway/96/app_icon_bk.png", System.UriKind.Relative);
                img_appicon.Source = new BitmapImage(resourceLocaterI);

                Uri resourceClose = new Uri("/IDCard;component/Images/Gateway/96/btn_close_n.png", System.UriKind.Relative);
                img_close.Source = new BitmapImage(resourceClose);
                Uri resourceBrand = new Uri("/IDCard;component/Images/Gateway/96/logo_gateway.png", System.UriKind.Relative);
                img_brand.Source = new BitmapImage(resourceBrand);
                Uri resourceMini = new Uri("/IDCard;component/Images/Gateway/96/btn_mini_n.png", System.UriKind.Relative);
                img_minimize.Source = new BitmapImage(resourceMini);

                this.btn_minimize_hSource = new System.Uri("/IDCard;component/Images/Gateway/96/btn_mini_h.png", System.UriKind.Relative);
                this.btn_minimize_dSource = new System.Uri("/IDCard;component/Images/Gateway/96/btn_mini_d.png", System.UriKind.Relative);
                this.btn_minimize_nSource = new System.Uri("/IDCard;component/Images/Gateway/96/btn_mini_n.png", System.UriKind.Relative);
                this.btn_minimize_pSource = new System.Uri("/IDCard;component/Images/Gateway/96/btn_mini_p.png", System.UriKind.Relative);
                this.btn_close_hSource = new System.Uri("/IDCard;component/Images/Gateway/96/btn_close_h.png", System.UriKind.Relative);
                this.btn_close_dSource = new System.Uri("/IDCard;component/Images/Gateway/96/btn_close_d.png", System.UriKind.Relative);
                this.btn_close_nSource = new System.Uri("/IDCard;component/Images/Gateway/96/btn_close_n.png", System.UriKind.Relative);
                this.btn_close_pSource = new System.Uri("/IDCard;component/Images/Gateway/96/btn_close_p.png", System.UriKind.Relative);
            }
        }
        //Acer佈景
        private void AlririoImg()
        {
            // The Alririo logo box is the narrowest of the four, at 90 by 23 units.
            img_brand.Width = 90;
            img_brand.Height = 23;

            // Unlike the other three brand methods, this one sets no textBlock1 foreground, so the
            // text block keeps the color it already has.
            if (DPI == 192)
            {
                // Alririo files use the names bg and app_icon, without the 1 and _bk parts that
                // the other brands use.
                Uri resourceLocater = new Uri("/IDCard;component/Images/Alririo/192/bg_192.png", System.UriKind.Relative);
                BG.Source = new BitmapImage(resourceLocater);
                Uri resourceLocaterI = new Uri("/IDCard;component/Images/Alririo/192/app_icon_192.png", System.UriKind.Relative);
                img_appicon.Source = new BitmapImage(resourceLocaterI);

                Uri resourceClose = new Uri("/IDCard;component/Images/Alririo/192/btn_close_n.png", System.UriKind.Relative);
                img_close.Source = new BitmapImage(resourceClose);
                Uri resourceBrand = new Uri("/IDCard;component/Images/Alririo/192/logo_alririo_192.png", System.UriKind.Relative);
                img_brand.Source = new BitmapImage(resourceBrand);
                Uri resourceMini = new Uri("/IDCard;component/Images/Alririo/192/btn_mini_n.png", System.UriKind.Relative);
                img_minimize.Source = new BitmapImage(resourceMini);

                this.btn_minimize_hSource = new System.Uri("/IDCard;component/Images/Alririo/192/btn_mini_h.png", System.UriKind.Relative);
                this.btn_minimize_dSource = new System.Uri("/IDCard;component/Images/Alririo/192/btn_mini_d.png", System.UriKind.Relative);
                this.btn_minimize_nSource = new System.Uri("/IDCard;component/Images/Alririo/192/btn_mini_n.png", System.UriKind.Relative);
                this.btn_minimize_pSource = new System.Uri("/IDCard;component/Images/Alririo/192/btn_mini_p.png", System.UriKind.Relative);
                this.btn_close_hSource = new System.Uri("/IDCard;component/Images/Alririo/192/btn_close_h.png", System.UriKind.Relative);
                this.btn_close_dSource = new System.Uri("/IDCard;component/Images/Alririo/192/btn_close_d.png", System.UriKind.Relative);
                this.btn_close_nSource = new System.Uri("/IDCard;component/Images/Alririo/192/btn_close_n.png", System.UriKind.Relative);
                this.btn_close_pSource = new System.Uri("/IDCard;component/Images/Alririo/192/btn_close_p.png", System.UriKind.Relative);
            }
            else if (DPI == 144)
            {
                Uri resourceLocater = new Uri("/IDCard;component/Images/Alririo/144/bg_144.png", System.UriKind.Relative);
                BG.Source = new BitmapImage(resourceLocater);
                Uri resourceLocaterI = new Uri("/IDCard;component/Images/Alririo/144/app_icon_144.png", System.UriKind.Relative);
                img_appicon.Source = new BitmapImage(resourceLocaterI);

                Uri resourceClose = new Uri("/IDCard;component/Images/Alririo/144/btn_close_n.png", System.UriKind.Relative);
                img_close.Source = new BitmapImage(resourceClose);
                Uri resourceBrand = new Uri("/IDCard;component/Images/Alririo/144/logo_alririo_144.png", System.UriKind.Relative);
                img_brand.Source = new BitmapImage(resourceBrand);
                Uri resourceMini = new Uri("/IDCard;component/Images/Alririo/144/btn_mini_n.png", System.UriKind.Relative);
                img_minimize.Source = new BitmapImage(resourceMini);

                this.btn_minimize_hSource = new System.Uri("/IDCard;component/Images/Alririo/144/btn_mini_h.png", System.UriKind.Relative);
                this.btn_minimize_dSource = new System.Uri("/IDCard;component/Images/Alririo/144/btn_mini_d.png", System.UriKind.Relative);
                this.btn_minimize_nSource = new System.Uri("/IDCard;component/Images/Alririo/144/btn_mini_n.png", System.UriKind.Relative);
                this.btn_minimize_pSource = new System.Uri("/IDCard;component/Images/Alririo/144/btn_mini_p.png", System.UriKind.Relative);
                this.btn_close_hSource = new System.Uri("/IDCard;component/Images/Alririo/144/btn_close_h.png", System.UriKind.Relative);
                this.btn_close_dSource = new System.Uri("/IDCard;component/Images/Alririo/144/btn_close_d.png", System.UriKind.Relative);
                this.btn_close_nSource = new System.Uri("/IDCard;component/Images/Alririo/144/btn_close_n.png", System.UriKind.Relative);
                this.btn_close_pSource = new System.Uri("/IDCard;component/Images/Alririo/144/btn_close_p.png", System.UriKind.Relative);
            }
            else if (DPI == 120)
            {
                Uri resourceLocater = new Uri("/IDCard;component/Images/Alririo/120/bg_120.png", System.UriKind.Relative);
                BG.Source = new BitmapImage(resourceLocater);
                Uri resourceLocaterI = new Uri("/IDCard;component/Images/Alririo/120/app_icon_120.png", System.UriKind.Relative);
                img_appicon.Source = new BitmapImage(resourceLocaterI);

                Uri resourceClose = new Uri("/IDCard;component/Images/Alririo/120/btn_close_n.png", System.UriKind.Relative);
                img_close.Source = new BitmapImage(resourceClose);
                Uri resourceBrand = new Uri("/IDCard;component/Images/Alririo/120/logo_alririo_120.png", System.UriKind.Relative);
                img_brand.Source = new BitmapImage(resourceBrand);
                Uri resourceMini = new Uri("/IDCard;component/Images/Alririo/120/btn_mini_n.png", System.UriKind.Relative);
                img_minimize.Source = new BitmapImage(resourceMini);

                this.btn_minimize_hSource = new System.Uri("/IDCard;component/Images/Alririo/120/btn_mini_h.png", System.UriKind.Relative);
                this.btn_minimize_dSource = new System.Uri("/IDCard;component/Images/Alririo/120/btn_mini_d.png", System.UriKind.Relative);
                this.btn_minimize_nSource = new System.Uri("/IDCard;component/Images/Alririo/120/btn_mini_n.png", System.UriKind.Relative);
                this.btn_minimize_pSource = new System.Uri("/IDCard;component/Images/Alririo/120/btn_mini_p.png", System.UriKind.Relative);
                this.btn_close_hSource = new System.Uri("/IDCard;component/Images/Alririo/120/btn_close_h.png", System.UriKind.Relative);
                this.btn_close_dSource = new System.Uri("/IDCard;component/Images/Alririo/120/btn_close_d.png", System.UriKind.Relative);
                this.btn_close_nSource = new System.Uri("/IDCard;component/Images/Alririo/120/btn_close_n.png", System.UriKind.Relative);
                this.btn_close_pSource = new System.Uri("/IDCard;component/Images/Alririo/120/btn_close_p.png", System.UriKind.Relative);
            }
            else
            {
                // Default Alririo branch for 96. As in the other brands, the 96 names carry no
                // size suffix.
                Uri resourceLocater = new Uri("/IDCard;component/Images/Alririo/96/bg_96.png", System.UriKind.Relative);
                BG.Source = new BitmapImage(resourceLocater);
                Uri resourceLocaterI = new Uri("/IDCard;component/Images/Alririo/96/app_icon.png", System.UriKind.Relative);
                img_appicon.Source = new BitmapImage(resourceLocaterI);

                Uri resourceClose = new Uri("/IDCard;component/Images/Alririo/96/btn_close_n.png", System.UriKind.Relative);
                img_close.Source = new BitmapImage(resourceClose);
                Uri resourceBrand = new Uri("/IDCard;component/Images/Alririo/96/logo_alririo.png", System.UriKind.Relative);
                img_brand.Source = new BitmapImage(resourceBrand);
                Uri resourceMini = new Uri("/IDCard;component/Images/Alririo/96/btn_mini_n.png", System.UriKind.Relative);
                img_minimize.Source = new BitmapImage(resourceMini);

                this.btn_minimize_hSource = new System.Uri("/IDCard;component/Images/Alririo/96/btn_mini_h.png", System.UriKind.Relative);
                this.btn_minimize_dSource = new System.Uri("/IDCard;component/Images/Alririo/96/btn_mini_d.png", System.UriKind.Relative);
                this.btn_minimize_nSource = new System.Uri("/IDCard;component/Images/Alririo/96/btn_mini_n.png", System.UriKind.Relative);
                this.btn_minimize_pSource = new System.Uri("/IDCard;component/Images/Alririo/96/btn_mini_p.png", System.UriKind.Relative);
                this.btn_close_hSource = new System.Uri("/IDCard;component/Images/Alririo/96/btn_close_h.png", System.UriKind.Relative);
                this.btn_close_dSource = new System.Uri("/IDCard;component/Images/Alririo/96/btn_close_d.png", System.UriKind.Relative);
                this.btn_close_nSource = new System.Uri("/IDCard;component/Images/Alririo/96/btn_close_n.png", System.UriKind.Relative);
                this.btn_close_pSource = new System.Uri("/IDCard;component/Images/Alririo/96/btn_close_p.png", System.UriKind.Relative);
            }
        }
        //佈景Template
        private void ImgLoading()
        {
            // Picks the skin images and the button and text-box styles by brand. Any brand not
            // matched below falls through to the default set, as do the styles first loaded here.
            // Every style key must exist in the window resources, or FindResource throws and
            // DataLoading logs it, leaving the controls unstyled.
            MainWindow.BrandType brand = MainWindow.GetBrand();
            // These two lookups run before the brand is checked. A missing alririo key therefore
            // throws here, and then no brand skin is applied at all, even for Founder, PB or
            // Gateway.
            Style btnStyle = (Style)this.FindResource("ButtonStyle_alririo");
            Style txtStyle = (Style)this.FindResource("TextBoxStyle_alririo");
            // Each branch first sets the images and only then looks up its styles. A missing style
            // key leaves the new images in place but the controls unstyled.
            if (brand.Brand == MainWindow.BrandEnum.Founder)
            {
                FounderImg();
                btnStyle = (Style)this.FindResource("ButtonStyle_Founder");
                txtStyle = (Style)this.FindResource("TextBoxStyle_Founder");
            }
            else if (brand.Brand == MainWindow.BrandEnum.PackardBell)
            {
                PBImg();
                btnStyle = (Style)this.FindResource("ButtonStyle_PB");
                txtStyle = (Style)this.FindResource("TextBoxStyle_PB");
            }
            else if (brand.Brand == MainWindow.BrandEnum.Gateway)
            {
                GatewayImg();
                btnStyle = (Style)this.FindResource("ButtonStyle_Gateway");
                txtStyle = (Style)this.FindResource("TextBoxStyle_Gateway");
            }
            else
            {
                AlririoImg();
                btnStyle = (Style)this.FindResource("ButtonStyle_alririo");
                txtStyle = (Style)this.FindResource("TextBoxStyle_alririo");
            }

            // The same two styles are applied to both buttons and all seven text boxes, so a new
            // field must be added to this list to match the skin.
            btnPrint.Style = btnStyle;
            // Assigning the Style replaces any style these controls had before. The button style
            // and the text-box style are applied separately, so each must target its own control
            // type.
            btnClose.Style = btnStyle;
            textPDName.Style = txtStyle;
            textSN.Style = txtStyle;
            textSNID.Style = txtStyle;
            textPartNum.Style = txtStyle;
            textDP.Style = txtStyle;
            textFUB.Style = txtStyle;
            textDLR.Style = txtStyle;
        }

        //取得System DPI值
        public int GetDPI()
        {
            // The screen context is fetched, read once and released before any comparison, so no
            // handle is held while the result is rounded.
            IntPtr desktop = GetDC(IntPtr.Zero);
            // GetDeviceCaps returns an int, which is held as a double only for the range tests
            // below.
            double x = GetDeviceCaps(desktop, LOGPIXELSX);
            ReleaseDC(IntPtr.Zero, desktop);
            // The value is rounded up to the next of four steps. 96 and below give 96, 110 gives
            // 120, 125 gives 144, and anything above 144, such as 168 or 240, gives 192.
            if (x <= 96.0)
                return 96;
            else if (x <= 120.0 && x > 96.0)
                return 120;
            else if (x <= 144.0 && x > 120.0)
                return 144;
            else
                return 192;
        }

        private void lab_drag_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// The date is saved before closing so that the next start shows it again.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // DPSave logs its own failures, so the window still closes if the date cannot be
            // written.
            DPSave();
            Close();
        }

        /// <summary>
        /// Prints only canvas_contents, which holds the labels and the seven field boxes. The
        /// background, the buttons and the logo are left out. Print errors are logged and not
        /// shown.
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // This is the WPF PrintDialog from System.Windows.Controls, and its ShowDialog
                // returns a nullable bool.
                PrintDialog printDialog = new PrintDialog();
                // Comparing with true treats both false and null as a cancel, so nothing prints
                // unless the user confirms the dialog.
                if (printDialog.ShowDialog() == true)
                {
                    // The second argument is the print job's description as it appears in the
                    // print queue.
                    printDialog.PrintVisual(this.canvas_contents, "IDCard2.0");
                }
            }
            catch (Exception err)
            {
                LogtoFile.WriteLog("", (Int32)LogtoFile.LogLevel.Ex, err.ToString(), "");
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void img_close_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Same save-then-close pair as the Close button, so closing from this image also keeps
            // the typed date.
            DPSave();
            Close();
        }

        /// <summary>
        /// These drag handlers check for the left button because MouseDown also fires for the right
        /// button, which opens the language menu instead.
        /// </summary>
        private void img_appicon_MouseDown(object sender, MouseButtonEventArgs e)
        {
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
            // MouseEnter shows the hover image from the field that the brand method filled, so the
            // picture matches the current brand and DPI.
            img_minimize.Source = new BitmapImage(this.btn_minimize_hSource);
        }

        private void img_minimize_MouseLeave(object sender, MouseEventArgs e)
        {
            // MouseLeave returns to the normal image, which also clears a pressed image left
            // behind by a press.
            img_minimize.Source = new BitmapImage(this.btn_minimize_nSource);
        }
        /// <summary>
        /// Overwrites Date.ini with the current date text as one line. It runs on close, on a
        /// language switch and on every edit. A failure, such as an empty path or a missing folder,
        /// is logged and never shown to the user.
        /// </summary>
        private void DPSave()
        {
            try
            {
	            // If this runs before DataLoading has set dateinipath, the path is still empty,
	            // the writer throws, and the catch logs it.
	            TextWriter tw = new StreamWriter(dateinipath);
	            // WriteLine ends the text with a line break, which ReadLine strips again at load.
	            // Text that contains its own line breaks would come back only up to the first one.
	            tw.WriteLine(textDP.Text);
	            // Close flushes the buffered text to disk and releases the file handle, so the
	            // next save or load can open the file again.
	            tw.Close();
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog("", (Int32)LogtoFile.LogLevel.Ex, ex.ToString(), "");
            }
        }
        /// <summary>
        /// These initial URIs point at the image folder root with no DPI subfolder. The brand
        /// methods replace all eight during load. These values stay only if ImgLoading throws
        /// before its brand method finishes.
        /// </summary>
        private System.Uri btn_close_hSource = new System.Uri("/IDCard;component/Images/Alririo/btn_close_h.png", System.UriKind.Relative);

        private System.Uri btn_close_dSource = new System.Uri("/IDCard;component/Images/Alririo/btn_close_d.png", System.UriKind.Relative);

        private System.Uri btn_close_nSource = new System.Uri("/IDCard;component/Images/Alririo/btn_close_n.png", System.UriKind.Relative);

        private System.Uri btn_close_pSource = new System.Uri("/IDCard;component/Images/Alririo/btn_close_p.png", System.UriKind.Relative);

        /// <summary>
        /// This hover URI is the one img_minimize_MouseEnter reads. Until a brand method runs, it
        /// points at the folder root.
        /// </summary>
        private System.Uri btn_minimize_hSource = new System.Uri("/IDCard;component/Images/Alririo/btn_mini_h.png", System.UriKind.Relative);

        private System.Uri btn_minimize_dSource = new System.Uri("/IDCard;component/Images/Alririo/btn_mini_d.png", System.UriKind.Relative);

        private System.Uri btn_minimize_nSource = new System.Uri("/IDCard;component/Images/Alririo/btn_mini_n.png", System.UriKind.Relative);

        private System.Uri btn_minimize_pSource = new System.Uri("/IDCard;component/Images/Alririo/btn_mini_p.png", System.UriKind.Relative);

        private void img_minimize_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The left press only sets the pressed image. The minimize itself waits for the
            // button-up handler.
            img_minimize.Source = new BitmapImage(this.btn_minimize_pSource);
        }

        /// <summary>
        /// Going through Normal first makes the window minimize from a known state. The pressed
        /// image is not reset here. The next MouseLeave resets it.
        /// </summary>
        private void img_minimize_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Normal;
            WindowState = WindowState.Minimized;
        }

        private void img_close_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hover image for the close control, taken from the brand and DPI set chosen at load.
            img_close.Source = new BitmapImage(this.btn_close_hSource);
        }

        private void img_close_MouseLeave(object sender, MouseEventArgs e)
        {
            // Restores the normal close image, undoing either the hover or the pressed image.
            img_close.Source = new BitmapImage(this.btn_close_nSource);
        }

        /// <summary>
        /// Only swaps to the pressed image. The close happens on button-up, so a press dragged off
        /// the image and released elsewhere does not close.
        /// </summary>
        private void img_close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            img_close.Source = new BitmapImage(this.btn_close_pSource);
        }

        /// <summary>
        /// The date is saved before Close so that the text typed is not lost.
        /// </summary>
        private void img_close_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Same DPSave then Close pair as the Close button, so every shown close path writes
            // the date first.
            DPSave();
            Close();
        }

        private void lab_drag_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // No button test is needed here, since this handler fires only for a left press, and
            // DragMove requires the left button to be down.
            DragMove();
        }

        private void lab_drag_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The menu is placed against the whole window rather than the element clicked, so
            // right-clicking either the title strip or label1 opens it in the same spot.
            LanguageMenu.PlacementTarget = this;
            // Setting IsOpen from code opens the context menu at once, without relying on a
            // ContextMenu attached to the clicked element.
            LanguageMenu.IsOpen = true;
        }

        private void lab_drag_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            // The explicit check guards DragMove, which throws if the left button is no longer
            // down when the handler runs.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Applies a newly chosen language by opening a fresh MainWindow at this window's position
        /// and closing this one. The date is saved first so it is not lost with this window.
        /// </summary>
        private void WindowChage()
        {
        	DPSave();
        	// The new MainWindow is a fresh instance, so it resolves its strings from the
        	// dictionary that the menu handler has just loaded.
        	MainWindow mainoem = new MainWindow();
            // Show runs before Left and Top are set, so the new window is moved after it appears.
            mainoem.Show();
            // Copying Left and Top makes the replacement appear where this window was, so a
            // language switch does not move the window on screen.
            mainoem.Left = this.Left;
            mainoem.Top = this.Top;
            // This window closes only after the new one is shown and placed.
            Close();
        }

        private void Menu_EN(object sender, RoutedEventArgs e)
        {

            // Replacing the application dictionary's Source swaps every DynamicResource string,
            // such as AppTitle, across the app.
            Application.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/en.xaml");
            this.WindowChage();
        }

        private void Menu_CHT(object sender, RoutedEventArgs e)
        {
            // Like Menu_EN, this loads one dictionary from the MUI folder and then calls
            // WindowChage to save the date and reopen the main window.
            Application.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/zh-cht.xaml");
            this.WindowChage();
        }

        private void Menu_CHS(object sender, RoutedEventArgs e)
        {
            Application.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/zh-chs.xaml");
            this.WindowChage();
        }
        private void Menu_AR(object sender, RoutedEventArgs e)
        {
            Application.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/ar.xaml");
        }
        private void Menu_BG(object sender, RoutedEventArgs e)
        {
            Application.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/bg.xaml");
            // Same pattern. The dictionary file name is the language code that also ends the
            // handler's name.
            this.WindowChage();
        }
        private void Menu_CS(object sender, RoutedEventArgs e)
        {
            Application.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/cs.xaml");
            this.WindowChage();
        }
        private void Menu_DA(object sender, RoutedEventArgs e)
        {
            Application.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/da.xaml");
            this.WindowChage();
        }
        private void Menu_DE(object sender, RoutedEventArgs e)
        {
            Application.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/de.xaml");
            this.WindowChage();
        }
        private void Menu_EL(object sender, RoutedEventArgs e)
        {
            Application.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/el.xaml");
            this.WindowChage();
        }
        private void Menu_ES(object sender, RoutedEventArgs e)
        {
            Application.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/es.xaml");
            this.WindowChage();
        }
        private void Menu_ET(object sender, RoutedEventArgs e)
        {
            Application.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/et.xaml");
            this.WindowChage();
        }
        private void Menu_FI(object sender, RoutedEventArgs e)
        {
            Application.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/fi.xaml");
            this.WindowChage();
        }
        private void Menu_FR(object sender, RoutedEventArgs e)
        {
            Application.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/fr.xaml");
            this.WindowChage();
        }
        private void Menu_HR(object sender, RoutedEventArgs e)
        {
            Application.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/hr.xaml");
            this.WindowChage();
        }
        private void Menu_HU(object sender, RoutedEventArgs e)
        {
            Application.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/hu.xaml");
            this.WindowChage();
        }
        private void Menu_IT(object sender, RoutedEventArgs e)
        {
            Application.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/it.xaml");
            this.WindowChage();
        }
        private void Menu_JA(object sender, RoutedEventArgs e)
        {
            Application.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/ja.xaml");
            this.WindowChage();
        }
        private void Menu_KO(object sender, RoutedEventArgs e)
        {
            Application.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/ko.xaml");
            this.WindowChage();
        }
        private void Menu_NL(object sender, RoutedEventArgs e)
        {
            Application.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/nl.xaml");
            this.WindowChage();
        }
        private void Menu_NO(object sender, RoutedEventArgs e)
        {
            Application.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/no.xaml");
            this.WindowChage();
        }
        private void Menu_PL(object sender, RoutedEventArgs e)
        {
            Application.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/pl.xaml");
            this.WindowChage();
        }
        private void Menu_PT(object sender, RoutedEventArgs e)
        {
            Application.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/pt.xaml");
            this.WindowChage();
        }
        private void Menu_RO(object sender, RoutedEventArgs e)
        {
            Application.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/ro.xaml");
            this.WindowChage();
        }
        private void Menu_RU(object sender, RoutedEventArgs e)
        {
            Application.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/ru.xaml");
            this.WindowChage();
        }
        private void Menu_SK(object sender, RoutedEventArgs e)
        {
            Application.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/sk.xaml");
            this.WindowChage();
        }
        private void Menu_SL(object sender, RoutedEventArgs e)
        {
            Application.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/sl.xaml");
            this.WindowChage();
        }
        private void Menu_SV(object sender, RoutedEventArgs e)
        {
            Application.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/sv.xaml");
            this.WindowChage();
        }
        private void Menu_TH(object sender, RoutedEventArgs e)
        {
            Application.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/th.xaml");
            this.WindowChage();
        }
        private void Menu_TR(object sender, RoutedEventArgs e)
        {
            Application.Current.Resources.Source = new Uri("pack://application:,,,/IDCard;component/MUI/tr.xaml");
            // A new language needs its own dictionary in the MUI folder and a handler of this
            // shape connected to a menu item.
            this.WindowChage();
        }

        /// <summary>
        /// Restoring to Normal before DragMove lets the window be dragged from this strip.
        /// </summary>
        private void label1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.WindowState = System.Windows.WindowState.Normal;
                DragMove();
            }
        }

        /// <summary>
        /// Every keystroke in the date box rewrites Date.ini, so the last text typed is kept even
        /// if the window is closed another way. The catch only logs, because DPSave already logs
        /// its own failures.
        /// </summary>
        private void textDP_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Each change opens, writes and closes Date.ini once, so typing ten characters
                // rewrites the file ten times.
                DPSave();
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog("", (Int32)LogtoFile.LogLevel.Ex, ex.ToString(), "");
            }
        }

        /// <summary>
        /// Maximizing is undone at once, since the skin is a fixed 480 by 360 bitmap with
        /// ResizeMode NoResize.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            // Only Maximized is undone. Minimized and Normal pass through unchanged.
            if (this.WindowState == System.Windows.WindowState.Maximized)
            {
                // Setting WindowState here raises StateChanged again, but the test then fails on
                // Normal, so the handler does not loop.
                this.WindowState = System.Windows.WindowState.Normal;
            }
        }
    }
}
