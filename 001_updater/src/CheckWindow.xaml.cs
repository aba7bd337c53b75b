/*
 * Code-behind for a dialog whose captions say it is checking for updates, with a Stop button and a
 * clickable close image. The constructor picks background, icon and close-button art for one of
 * four DPI tiers plus a brand-specific button style, and stores the tier in imgDPI so the hover
 * and press handlers load close images from the same folder. The Stop button and a press on the
 * close image both raise CheckStopCompleted with Stop set to true; the window then closes, on the
 * click for the button and on release for the image. A window hook swallows WM_SIZE.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Interop;


namespace updater
{
    /// <summary>
    /// Interaction logic for CheckWindow.xaml
    /// </summary>
    /// 
    public partial class CheckWindow : Window
    {
        /// <summary>
        /// Windows message sent after a window's size has changed; WndProc matches on it.
        /// </summary>
        public const int WM_SIZE = 0x0005;

        /// <summary>
        /// Payload of CheckStopCompleted; every raise in this class passes true.
        /// </summary>
        public class CheckStopEventArgs : EventArgs
        {
            public readonly bool Stop;

            public CheckStopEventArgs(bool stop)
            {
                this.Stop = stop;
            }
        }
        /// <summary>
        /// Handler signature shared by the private backing event and its public wrapper.
        /// </summary>
        public delegate void CheckCompletedHandler(CheckStopEventArgs e);
        private event CheckCompletedHandler checkStopCompleted;
        /// <summary>
        /// Subscriptions are forwarded to the private checkStopCompleted field, which the handlers
        /// below invoke directly; they test it for null first, because invoking an event with no
        /// subscribers throws NullReferenceException.
        /// </summary>
        public event CheckCompletedHandler CheckStopCompleted
        {
            add { this.checkStopCompleted += value; }
            remove { this.checkStopCompleted -= value; }
        }

        /// <summary>
        /// Runs once the native window exists, the earliest point where
        /// PresentationSource.FromVisual can return an HwndSource to hook. Any exception, including
        /// a null source, is swallowed, and the window then runs without the hook.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            //keep dialog always size
            try {
                base.OnSourceInitialized(e);

                // Get HWND.
                System.Windows.Interop.HwndSource hwndSource=PresentationSource.FromVisual(this) as HwndSource;
                hwndSource.AddHook(this.WndProc);
            } catch (Exception ) { }
        }
        /// <summary>
        /// Sets handled for WM_SIZE so WPF's own processing of that message is skipped, and lets
        /// every other message pass unchanged. It returns zero in every case, including when an
        /// exception is caught.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            //keep dialog always size
            try
            {
                switch (msg)
                {
                    case WM_SIZE:
                          handled = true;
                          break;
                }
                return IntPtr.Zero;
            }
            catch (Exception ) { return IntPtr.Zero; }
        }

        /// <summary>
        /// DPI folder number used to build the hover and press close-image paths; it stays 96
        /// unless ImgLoading receives exactly 200, 144 or 120.
        /// </summary>
        private int imgDPI = 96;

        /// <summary>
        /// DPI defaults to 96. InitializeComponent must run first so that bgImg, iconImg, closeImg
        /// and but_check_stop exist before ImgLoading assigns them.
        /// </summary>
        public CheckWindow(int DPI = 96)
        {
            InitializeComponent();
            ImgLoading(DPI);
        }
        /// <summary>
        /// Chooses an art set by exact DPI match. Any other value, for example 150, falls through
        /// to the 96 set and leaves imgDPI at 96, so a later hover loads
        /// Images96/close_btn_dialog/btn_close02_h.png. Within each set the brand chooses the
        /// button style, and the first and third brand tests map to the same style.
        /// </summary>
        void ImgLoading(int DPI)
        {
            // The close image's hover and press art come from the same set.
            imgDPI = (DPI == 200 || DPI == 144 || DPI == 120) ? DPI : 96;
            // FindResource throws if a key is missing, so this key and every style key below must
            // exist in the window's resources. Each branch below replaces this value.
            Style buttonStyle = (Style)(this.FindResource("ButtonStyle_alririo"));
            if (DPI == 200)
            {
                this.bgImg.Source = new BitmapImage(new Uri("/updater;component/Images200/dialog/dialog_bg_200.png", UriKind.Relative));
                this.iconImg.Source = new BitmapImage(new Uri("/updater;component/Images200/dialog/app_icon_200.png", UriKind.Relative));
                this.closeImg.Source = new BitmapImage(new Uri("/updater;component/Images200/close_btn_dialog/btn_close02_n.png", UriKind.Relative));
                // A brand matching none of the three tests gets the plain 200 style from the final
                // else.
                if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.Founder)
                {
                    buttonStyle = (Style)(this.FindResource("ButtonStyle_PB_Founder200"));
                }
                else if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.Gateway)
                {
                    buttonStyle = (Style)(this.FindResource("ButtonStyle_Gateway200"));
                }
                else if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.TelmeTix)
                {
                    buttonStyle = (Style)(this.FindResource("ButtonStyle_PB_Founder200"));
                }
                else
                {
                    buttonStyle = (Style)(this.FindResource("ButtonStyle_alririo200"));
                }
            }
            else if (DPI == 144)
            {
                this.bgImg.Source = new BitmapImage(new Uri("/updater;component/Images144/dialog/dialog_bg_144.png", UriKind.Relative));
                this.iconImg.Source = new BitmapImage(new Uri("/updater;component/Images144/dialog/app_icon_144.png", UriKind.Relative));
                this.closeImg.Source = new BitmapImage(new Uri("/updater;component/Images144/close_btn_dialog/btn_close02_n.png", UriKind.Relative));
                if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.Founder)
                {
                    buttonStyle = (Style)(this.FindResource("ButtonStyle_PB_Founder144"));
                }
                else if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.Gateway)
                {
                    buttonStyle = (Style)(this.FindResource("ButtonStyle_Gateway144"));
                }
                else if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.TelmeTix)
                {
                    buttonStyle = (Style)(this.FindResource("ButtonStyle_PB_Founder144"));
                }
                else
                {
                    buttonStyle = (Style)(this.FindResource("ButtonStyle_alririo144"));
                }
            }
            else if (DPI == 120)
            {
                // The 120 and 96 sets use file names without a size suffix, and the 96 icon is
                // named dialog_app_icon.png rather than app_icon.png.
                this.bgImg.Source = new BitmapImage(new Uri("/updater;component/Images120/dialog/dialog_bg.png", UriKind.Relative));
                this.iconImg.Source = new BitmapImage(new Uri("/updater;component/Images120/dialog/app_icon.png", UriKind.Relative));
                this.closeImg.Source = new BitmapImage(new Uri("/updater;component/Images120/close_btn_dialog/btn_close02_n.png", UriKind.Relative));
                if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.Founder)
                {
                    buttonStyle = (Style)(this.FindResource("ButtonStyle_PB_Founder120"));
                }
                else if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.Gateway)
                {
                    buttonStyle = (Style)(this.FindResource("ButtonStyle_Gateway120"));
                }
                else if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.TelmeTix)
                {
                    buttonStyle = (Style)(this.FindResource("ButtonStyle_PB_Founder120"));
                }
                else
                {
                    buttonStyle = (Style)(this.FindResource("ButtonStyle_alririo120"));
                }
            }
            else
            {
                this.bgImg.Source = new BitmapImage(new Uri("/updater;component/Images96/dialog/dialog_bg.png", UriKind.Relative));
                this.iconImg.Source = new BitmapImage(new Uri("/updater;component/Images96/dialog/dialog_app_icon.png", UriKind.Relative));
                this.closeImg.Source = new BitmapImage(new Uri("/updater;component/Images96/close_btn_dialog/btn_close02_n.png", UriKind.Relative));
                if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.Founder)
                {
                    buttonStyle = (Style)(this.FindResource("ButtonStyle_PB_Founder"));
                }
                else if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.Gateway)
                {
                    buttonStyle = (Style)(this.FindResource("ButtonStyle_Gateway"));
                }
                else if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.TelmeTix)
                {
                    buttonStyle = (Style)(this.FindResource("ButtonStyle_PB_Founder"));
                }
                else
                {
                   buttonStyle = (Style)(this.FindResource("ButtonStyle_alririo"));
                }
            }
            // Applied once, after whichever branch ran above.
            this.but_check_stop.Style = buttonStyle;
        }
        /// <summary>
        /// Brand-only variant of the style choice with no DPI suffix; a brand matching none of the
        /// tests keeps the style loaded first, since there is no else branch.
        /// </summary>
        void ButtonStyleLoading()
        {
            Style buttonStyle = (Style)(this.FindResource("ButtonStyle_alririo"));
            if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.Founder)
            {
                buttonStyle = (Style)(this.FindResource("ButtonStyle_PB_Founder"));
            }
            else if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.Gateway)
            {
                buttonStyle = (Style)(this.FindResource("ButtonStyle_Gateway"));
            }
            else if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.TelmeTix)
            {
                buttonStyle = (Style)(this.FindResource("ButtonStyle_PB_Founder"));
            }
            this.but_check_stop.Style = buttonStyle;
        }

        /// <summary>
        /// Sets fixed English captions on the title, both subtitles and the Stop button, replacing
        /// whatever the XAML supplied.
        /// </summary>
        private void WordSetting()
        {
            this.lab_check_title.Content = "Alririo Updater";
            this.lab_check_subtitle1.Content = "Checking Updates for FixPack";
            this.lab_check_subtitle2.Content = "It may take several seconds";
            this.but_check_stop.Content = "Stop";
        }

        /// <summary>
        /// Subscribers are notified before Close, so they run while the window is still open.
        /// </summary>
        private void but_check_stop_Click(object sender, RoutedEventArgs e)
        {
            if (this.checkStopCompleted != null)
            {
                this.checkStopCompleted(new CheckStopEventArgs(true));
            }
            this.Close();
        }

        /// <summary>
        /// Fires on every mouse move over the image and builds a new hover bitmap each time. The
        /// path uses imgDPI so it matches the folder chosen at construction.
        /// </summary>
        private void closeImg_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Uri uriSource = new Uri("/updater;component/Images" + imgDPI + "/close_btn_dialog/btn_close02_h.png", UriKind.Relative);
            this.closeImg.Source = new BitmapImage(uriSource);
        }

        /// <summary>
        /// Restores the normal close image from the same DPI folder.
        /// </summary>
        private void closeImg_MouseLeave(object sender, MouseEventArgs e)
        {
            Uri uriSource = new Uri("/updater;component/Images" + imgDPI + "/close_btn_dialog/btn_close02_n.png", UriKind.Relative);
            this.closeImg.Source = new BitmapImage(uriSource);
        }

        /// <summary>
        /// Lets the user move the window by dragging this element; DragMove needs the left button
        /// to be held down, hence the check.
        /// </summary>
        private void lab_drag_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// Shows the pressed image and notifies subscribers on press. The window itself closes only
        /// when the button is released.
        /// </summary>
        private void closeImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Uri uriSource = new Uri("/updater;component/Images" + imgDPI + "/close_btn_dialog/btn_close02_p.png", UriKind.Relative);
            this.closeImg.Source = new BitmapImage(uriSource);

            if (this.checkStopCompleted != null)
            {
                this.checkStopCompleted(new CheckStopEventArgs(true));
            }
        }

        /// <summary>
        /// Closes without raising CheckStopCompleted; the press handler has already raised it.
        /// </summary>
        private void closeImg_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

       
    }
}
