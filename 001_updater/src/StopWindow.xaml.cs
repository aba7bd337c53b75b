/*
 * Shows a three-choice dialog (Yes, No, Cancel) about stopping a download and reports the choice
 * through the StopCompleted event as an integer value of UpdaterEnvironment.StopWindowsResult.
 * Each button, and releasing the mouse on the close image, raises the event first, then sets
 * myButtonWasClicked and calls Close. OnClosing cancels any close attempt made while that flag is
 * still false, so in the shown code only those handlers can close the window. The constructor
 * loads DPI-specific images and a brand-specific button style, and remembers the image set in
 * imgDPI for the close image's hover and pressed states. A window-procedure hook marks WM_SIZE
 * messages as handled.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace updater
{
    /// <summary>
    /// Interaction logic for StopWindow.xaml
    /// </summary>
    public partial class StopWindow : System.Windows.Window
    {
        #region Windows messages constant values
        public const int WM_SIZE = 0x0005;
        #endregion

        /// <summary>
        /// Gate read by OnClosing. In the shown code it is set only by the button and close-image
        /// handlers, immediately before they call Close, and nothing here resets it.
        /// </summary>
        public bool myButtonWasClicked;

        /// <summary>
        /// Attaches WndProc after the native handle exists; any exception thrown while attaching is
        /// swallowed, so the dialog still opens without the hook.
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

        /// <summary>
        /// Marks WM_SIZE as handled so it goes no further; all other messages are left unhandled,
        /// and the return value is always zero.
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
        /// Payload for StopCompleted. Result holds a StopWindowsResult member cast to int, so a
        /// subscriber has to compare it against the same casts to tell the choices apart.
        /// </summary>
        public class StopWindowEventArgs : EventArgs
        {
            public readonly int Result;
            public StopWindowEventArgs(int result)
            {
                Result = result;
            }
        }

        #region StopCompleted

        // declare the delegate for StopCompleted event handler
        public delegate void StopCompletedHandler(StopWindowEventArgs e);

        // declare the event property
        public event StopCompletedHandler StopCompleted;
        #endregion

        /// <summary>
        /// Image-set DPI (200, 144, 120 or 96) read by the close-image handlers; it stays 96 until
        /// ImgLoading runs.
        /// </summary>
        private int imgDPI = 96;

        /// <summary>
        /// InitializeComponent has to run before ImgLoading, which writes to the named images and
        /// buttons it creates.
        /// </summary>
        public StopWindow(int DPI=96)
        {
            InitializeComponent();
            ImgLoading(DPI);
        }

        /// <summary>
        /// Chooses the style from the brand alone, using the 96-DPI keys; with no final else, an
        /// unlisted brand keeps ButtonStyle_alririo.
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

            but_stop_yes.Style = bt_style;
            but_stop_no.Style = bt_style;
            but_stop_cancel.Style = bt_style;
        }
        /// <summary>
        /// Chooses images by DPI, falling back to the 96 set for any value other than 200, 144 or
        /// 120, and chooses a button style by brand.
        /// </summary>
        private void ImgLoading(int DPI)
        {
            // The close image's hover and press art come from the same set.
            imgDPI = (DPI == 200 || DPI == 144 || DPI == 120) ? DPI : 96;
            // This lookup always runs first, so the ButtonStyle_alririo key must resolve even when
            // a branch replaces it. FindResource throws on a missing key.
            System.Windows.Style bt_style = (System.Windows.Style)FindResource("ButtonStyle_alririo");

            if (DPI == 200)
            {
                bgImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/updater;component/Images200/dialog/dialog_bg_200.png", UriKind.Relative));
                iconImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/updater;component/Images200/dialog/app_icon_200.png", UriKind.Relative));
                closeImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/updater;component/Images200/close_btn_dialog/btn_close02_n.png", UriKind.Relative));
                infoImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/updater;component/Images200/dialog/help_112x112.png", UriKind.Relative));
                // TelmeTix shares the Founder style, and any brand not listed gets alririo. At 200
                // and 144 the style keys carry no DPI suffix, the same as at 96.
                if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.Founder)
                { bt_style = (System.Windows.Style)FindResource("ButtonStyle_PB_Founder"); }
                else if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.Gateway)
                { bt_style = (System.Windows.Style)FindResource("ButtonStyle_Gateway"); }
                else if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.TelmeTix)
                { 
                    bt_style = (System.Windows.Style)FindResource("ButtonStyle_PB_Founder"); 
                }
                else { bt_style = (System.Windows.Style)FindResource("ButtonStyle_alririo"); }
            }
            else if (DPI == 144)
            {
                bgImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/updater;component/Images144/dialog/dialog_bg_144.png", UriKind.Relative));
                iconImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/updater;component/Images144/dialog/app_icon_144.png", UriKind.Relative));
                closeImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/updater;component/Images144/close_btn_dialog/btn_close02_n.png", UriKind.Relative));
                infoImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/updater;component/Images144/dialog/help_84x84.png", UriKind.Relative));
                if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.Founder)
                { bt_style = (System.Windows.Style)FindResource("ButtonStyle_PB_Founder"); }
                else if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.Gateway)
                { bt_style = (System.Windows.Style)FindResource("ButtonStyle_Gateway"); }
                else if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.TelmeTix)
                { bt_style = (System.Windows.Style)FindResource("ButtonStyle_PB_Founder"); }
                else { bt_style = (System.Windows.Style)FindResource("ButtonStyle_alririo"); }
            }
            else if (DPI == 120)
            {
                bgImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/updater;component/Images120/dialog/dialog_bg.png", UriKind.Relative));
                iconImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/updater;component/Images120/dialog/app_icon.png", UriKind.Relative));
                closeImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/updater;component/Images120/close_btn_dialog/btn_close02_n.png", UriKind.Relative));
                infoImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/updater;component/Images120/dialog/Help_70x70.png", UriKind.Relative));
                // The 120 set is the only one here whose style keys carry a DPI suffix, e.g.
                // ButtonStyle_Gateway120.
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

            // All three buttons share the one style.
            but_stop_yes.Style = bt_style;
            but_stop_no.Style = bt_style;
            but_stop_cancel.Style = bt_style;
        }
        /// <summary>
        /// Sets the title, question and the three button captions to fixed English strings rather
        /// than looking them up in application resources.
        /// </summary>
        private void WordSetting()
        {
            lab_stop_title.Content = "Stop Downloading";
            txt_top_des.Text = "Install downloaded items after stopping download process?";
            but_stop_cancel.Content = "Cancel";
            but_stop_no.Content = "No";
            but_stop_yes.Content = "Yes";
        }

        /// <summary>
        /// DragMove throws unless the left button is pressed, so the drag starts only then.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// Raises StopCompleted with CANCEL_RESULT only if there is a subscriber; with none,
        /// nothing is reported but the window still closes. The flag must be set before Close,
        /// because Close runs OnClosing, which would otherwise cancel the close.
        /// </summary>
        private void but_stop_cancel_Click(object sender, RoutedEventArgs e)
        {
            if (StopCompleted != null)
            {
                StopCompleted(new StopWindowEventArgs((int)UpdaterEnvironment.StopWindowsResult.CANCEL_RESULT));
            }
            myButtonWasClicked = true;
            Close();
        }

        /// <summary>
        /// Reports YES_RESULT, then closes in the same order as the cancel handler.
        /// </summary>
        private void but_stop_yes_Click(object sender, RoutedEventArgs e)
        {
            if (StopCompleted != null)
            {
                StopCompleted(new StopWindowEventArgs((int)UpdaterEnvironment.StopWindowsResult.YES_RESULT));
            }
            myButtonWasClicked = true;
            Close();
        }

        /// <summary>
        /// Reports NO_RESULT, then closes the same way.
        /// </summary>
        private void but_stop_no_Click(object sender, RoutedEventArgs e)
        {
            if (StopCompleted != null)
            {
                StopCompleted(new StopWindowEventArgs((int)UpdaterEnvironment.StopWindowsResult.NO_RESULT));
            }
            myButtonWasClicked = true;
            Close();
        }

        private void lab_drag_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// Lets a close proceed only after a handler has set myButtonWasClicked; any other attempt,
        /// such as Alt+F4, is cancelled. In that case base.OnClosing is not called, so Closing
        /// event subscribers are not notified either.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (myButtonWasClicked)
            {
                base.OnClosing(e);
            }
            else
            {
                e.Cancel = true;
            }
        }

        private void closeImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Pressed image from the set in imgDPI, e.g.
            // Images120/close_btn_dialog/btn_close02_p.png when imgDPI is 120.
            System.Uri resourceUri = new Uri("/updater;component/Images" + imgDPI + "/close_btn_dialog/btn_close02_p.png", UriKind.Relative);
            closeImg.Source = new System.Windows.Media.Imaging.BitmapImage(resourceUri);
        }

        private void closeImg_MouseLeave(object sender, MouseEventArgs e)
        {

        }

        private void closeImg_MouseLeave_1(object sender, MouseEventArgs e)
        {
            // Returns to the normal image when the pointer leaves.
            System.Uri resourceUri = new Uri("/updater;component/Images" + imgDPI + "/close_btn_dialog/btn_close02_n.png", UriKind.Relative);
            closeImg.Source = new System.Windows.Media.Imaging.BitmapImage(resourceUri);
        }

        private void closeImg_MouseEnter(object sender, MouseEventArgs e)
        {
            // Shows the hover image when the pointer enters.
            System.Uri resourceUri = new Uri("/updater;component/Images" + imgDPI + "/close_btn_dialog/btn_close02_h.png", UriKind.Relative);
            closeImg.Source = new System.Windows.Media.Imaging.BitmapImage(resourceUri);
        }

        /// <summary>
        /// Treats the close image as Cancel: it reports CANCEL_RESULT, then sets the flag and
        /// closes, just as but_stop_cancel_Click does.
        /// </summary>
        private void closeImg_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (StopCompleted != null)
            {
                StopCompleted(new StopWindowEventArgs((int)UpdaterEnvironment.StopWindowsResult.CANCEL_RESULT));
            }
            myButtonWasClicked = true;
            Close();
        }
    }
}
