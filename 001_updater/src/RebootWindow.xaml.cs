/*
 * Shows a dialog that asks the user to confirm a reboot or, when constructed with REBOOT false, a
 * shutdown. The constructor picks background, icon, close and info images from one of four
 * DPI-specific image sets and a button style chosen by DPI and computer brand, then loads the
 * description text from application resources. The image set it settles on is kept in imgDPI so
 * the close image's normal, hover and pressed states come from that same set. Clicking the
 * reboot-now button sets DialogResult to true, while releasing the mouse on the close image closes
 * the window without setting a result. A window-procedure hook marks every WM_SIZE message as
 * handled.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace updater
{
    /// <summary>
    /// Interaction logic for RebootWindow.xaml
    /// </summary>
    public partial class RebootWindow : System.Windows.Window
    {
        #region Windows messages constant values
        /// <summary>
        /// Win32 message number that WndProc intercepts.
        /// </summary>
        public const int WM_SIZE = 0x0005;
        #endregion

        #region SourceInitialized Handler
        /// <summary>
        /// Hooks WndProc once the native window handle exists, since no HwndSource is available
        /// before this point. Any exception thrown while attaching is swallowed, so the dialog
        /// still opens, only without the hook.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            try
            {
                base.OnSourceInitialized(e);
                System.Windows.Interop.HwndSource source =
                    PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource;
                source.AddHook(WndProc);
            }
            catch (Exception) { }
        }
        #endregion

        /// <summary>
        /// Sets handled for WM_SIZE so the message goes no further through WPF's own processing;
        /// every other message passes through unhandled. The return value is zero in all cases.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                if (msg == WM_SIZE)
                {
                    handled = true;
                    return IntPtr.Zero;
                }
                return IntPtr.Zero;
            }
            catch (Exception) { return IntPtr.Zero; }
        }

        /// <summary>
        /// Maps the requested DPI onto one of the image sets 200, 144, 120 or 96; any other value,
        /// such as 110, falls through to the 96 set. At 200, 144 and 120 the style key carries the
        /// DPI as a suffix (ButtonStyle_Gateway144), at 96 it has none.
        /// </summary>
        private void ImgLoading(int DPI)
        {
            // The close image's hover and press art come from the same set.
            imgDPI = (DPI == 200 || DPI == 144 || DPI == 120) ? DPI : 96;
            // Every branch below assigns its own style, so this default is never what the buttons
            // end up with, yet it still has to resolve because FindResource throws on a missing
            // key.
            System.Windows.Style bt_style = (System.Windows.Style)FindResource("ButtonStyle_alririo");

            if (DPI == 200)
            {
                bgImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/updater;component/Images200/dialog/dialog_bg_200.png", UriKind.Relative));
                iconImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/updater;component/Images200/dialog/app_icon_200.png", UriKind.Relative));
                closeImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/updater;component/Images200/close_btn_dialog/btn_close02_n.png", UriKind.Relative));
                infoImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/updater;component/Images200/dialog/help_112x112.png", UriKind.Relative));
                // TelmeTix shares the Founder style, and brands not listed get alririo.
                if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.Founder)
                { bt_style = (System.Windows.Style)FindResource("ButtonStyle_PB_Founder200"); }
                else if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.Gateway)
                { bt_style = (System.Windows.Style)FindResource("ButtonStyle_Gateway200"); }
                else if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.TelmeTix)
                { bt_style = (System.Windows.Style)FindResource("ButtonStyle_PB_Founder200"); }
                else { bt_style = (System.Windows.Style)FindResource("ButtonStyle_alririo200"); }
            }
            else if (DPI == 144)
            {
                bgImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/updater;component/Images144/dialog/dialog_bg_144.png", UriKind.Relative));
                iconImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/updater;component/Images144/dialog/app_icon_144.png", UriKind.Relative));
                closeImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/updater;component/Images144/close_btn_dialog/btn_close02_n.png", UriKind.Relative));
                infoImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/updater;component/Images144/dialog/help_84x84.png", UriKind.Relative));
                if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.Founder)
                { bt_style = (System.Windows.Style)FindResource("ButtonStyle_PB_Founder144"); }
                else if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.Gateway)
                { bt_style = (System.Windows.Style)FindResource("ButtonStyle_Gateway144"); }
                else if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.TelmeTix)
                { bt_style = (System.Windows.Style)FindResource("ButtonStyle_PB_Founder144"); }
                else { bt_style = (System.Windows.Style)FindResource("ButtonStyle_alririo144"); }
            }
            else if (DPI == 120)
            {
                bgImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/updater;component/Images120/dialog/dialog_bg.png", UriKind.Relative));
                iconImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/updater;component/Images120/dialog/app_icon.png", UriKind.Relative));
                closeImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/updater;component/Images120/close_btn_dialog/btn_close02_n.png", UriKind.Relative));
                infoImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/updater;component/Images120/dialog/Help_70x70.png", UriKind.Relative));
                if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.Founder)
                { bt_style = (System.Windows.Style)FindResource("ButtonStyle_PB_Founder120"); }
                else if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.Gateway)
                { bt_style = (System.Windows.Style)FindResource("ButtonStyle_Gateway120"); }
                else if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.TelmeTix)
                { bt_style = (System.Windows.Style)FindResource("ButtonStyle_PB_Founder120"); }
                else { bt_style = (System.Windows.Style)FindResource("ButtonStyle_alririo120"); }
            }
            else //DPI == 96
            {
                bgImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/updater;component/Images96/dialog/dialog_bg.png", UriKind.Relative));
                iconImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/updater;component/Images96/dialog/dialog_app_icon.png", UriKind.Relative));
                closeImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/updater;component/Images96/close_btn_dialog/btn_close02_n.png", UriKind.Relative));
                infoImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/updater;component/Images96/dialog/dialog_icon_info.png", UriKind.Relative));
                if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.Founder)
                { bt_style = (System.Windows.Style)FindResource("ButtonStyle_PB_Founder"); }
                else if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.Gateway)
                { bt_style = (System.Windows.Style)FindResource("ButtonStyle_Gateway"); }
                else if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.TelmeTix)
                { bt_style = (System.Windows.Style)FindResource("ButtonStyle_PB_Founder"); }
                else { bt_style = (System.Windows.Style)FindResource("ButtonStyle_alririo"); }  
            }

            but_reboot_now.Style = bt_style;
            but_reboot_later.Style = bt_style;
        }

        /// <summary>
        /// Image-set DPI chosen in ImgLoading and read by the close-image handlers to build their
        /// URIs; it stays 96 until ImgLoading runs.
        /// </summary>
        private int imgDPI = 96;

        /// <summary>
        /// InitializeComponent must run first because it creates the named elements that ImgLoading
        /// and the text assignment write to. REBOOT picks between the RebootDes and ShutdownDes
        /// strings, which are looked up on the application and cast to string, so each must exist
        /// there as a string resource.
        /// </summary>
        public RebootWindow(int DPI = 96, bool REBOOT=true)
        {
            InitializeComponent();
            ImgLoading(DPI);

            if (REBOOT)//reboot
            {
                string des = (string)Application.Current.FindResource("RebootDes");
                this.txt_reboot_des.Text = des;
            }
            else//shutdown 
            {
                string des = (string)Application.Current.FindResource("ShutdownDes"); ;
                this.txt_reboot_des.Text = des;
            }
        }
        /// <summary>
        /// Sets both buttons' style from the brand alone, using the 96-DPI keys. Unlike ImgLoading
        /// it has no final else, so a brand other than Founder, Gateway or TelmeTix keeps the
        /// ButtonStyle_alririo default.
        /// </summary>
        private void ButtonStyleLoading()
        {
            System.Windows.Style bt_style = (System.Windows.Style)FindResource("ButtonStyle_alririo");
            if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.Founder)
            { bt_style = (System.Windows.Style)FindResource("ButtonStyle_PB_Founder"); }
            else if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.Gateway)
            { bt_style = (System.Windows.Style)FindResource("ButtonStyle_Gateway"); }
            else if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.TelmeTix)
            { bt_style = (System.Windows.Style)FindResource("ButtonStyle_PB_Founder"); }
            
            but_reboot_now.Style = bt_style;
            but_reboot_later.Style = bt_style;
        }


        private void img_reboot_close_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// DragMove throws unless the left button is down, hence the check; lab_drag_MouseDown uses
        /// the same guard.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void but_reboot_now_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window and makes ShowDialog return true; it is only
            // valid on a window shown with ShowDialog.
            DialogResult = true;
        }

        private void closeImg_MouseLeave(object sender, MouseEventArgs e)
        {
            // Restores the normal close image from the current set, e.g. imgDPI 144 gives
            // /updater;component/Images144/close_btn_dialog/btn_close02_n.png.
            System.Uri resourceUri = new Uri("/updater;component/Images" + imgDPI + "/close_btn_dialog/btn_close02_n.png", UriKind.Relative);
            closeImg.Source = new System.Windows.Media.Imaging.BitmapImage(resourceUri);
        }

        private void closeImg_MouseMove(object sender, MouseEventArgs e)
        {
            // Hover image; because this runs on MouseMove, a new bitmap is created on every
            // movement over the close image.
            System.Uri resourceUri = new Uri("/updater;component/Images" + imgDPI + "/close_btn_dialog/btn_close02_h.png", UriKind.Relative);
            closeImg.Source = new System.Windows.Media.Imaging.BitmapImage(resourceUri);
        }

        private void lab_drag_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void closeImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Pressed image, shown until the button is released or the pointer leaves the image.
            System.Uri resourceUri = new Uri("/updater;component/Images" + imgDPI + "/close_btn_dialog/btn_close02_p.png", UriKind.Relative);
            closeImg.Source = new System.Windows.Media.Imaging.BitmapImage(resourceUri);
        }

        private void closeImg_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Closes without setting DialogResult, so a ShowDialog caller receives false rather
            // than true.
            Close();
        }
    }
}
