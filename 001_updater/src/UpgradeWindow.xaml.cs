/*
 * Code-behind for a borderless upgrade dialog. Once the native window exists, it hooks the message
 * loop so WM_SIZE is marked handled. At construction it picks a shared button style from the
 * detected computer brand. It also lets the user drag the window from a label, swaps the close
 * image with mouse state, and reports acceptance through DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Input;

namespace updater
{
    public partial class UpgradeWindow
    {
        public const int WM_SIZE = 0x0005;
        protected override void OnSourceInitialized(EventArgs e)
        {
            try
            {
                // The HwndSource exists only once the native handle is created, so the hook is
                // added here rather than in the constructor; any failure is swallowed and the
                // window opens without it.
                base.OnSourceInitialized(e);
                HwndSource source =  PresentationSource.FromVisual(this) as HwndSource;
                source.AddHook(new HwndSourceHook(WndProc));
            }
            catch (Exception ex)
            {
            }
        }
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                if (msg == WM_SIZE)
                { 
                    // Setting handled stops further processing of WM_SIZE, while every other
                    // message returns zero with handled left false.
                    handled = true;
                    return IntPtr.Zero;
                }
                return IntPtr.Zero;
            }
            catch (Exception ex)
            {
                return IntPtr.Zero;
            }
        }

        public UpgradeWindow()
        {
            InitializeComponent();
            // Must follow InitializeComponent, since it reads the named buttons and looks up XAML
            // resources.
            ButtonStyleLoading();
        }

        private void ButtonStyleLoading()
        {
            // Brands not matched below keep this style; TelmeTix reuses the Founder style.
            Style buttonStyle = (Style)FindResource("ButtonStyle_alririo");
    
            if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.Founder)
            {
                buttonStyle = (Style)FindResource("ButtonStyle_PB_Founder");
            }
            else if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.Gateway)
            {
                buttonStyle = (Style)FindResource("ButtonStyle_Gateway");
            }
            else if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.TelmeTix)
            {
                buttonStyle = (Style)FindResource("ButtonStyle_PB_Founder");
            }
            this.but_upgrade_ok.Style = buttonStyle;
            this.but_upgrade_later.Style = buttonStyle;

        }
        private void but_reboot_now_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // On a window opened with ShowDialog, setting DialogResult closes it and makes that
            // call return true.
            this.DialogResult = true;
        }
        private void closeImg_MouseLeave(object sender, MouseEventArgs e)
        {
            Uri uri = new Uri("/updater;component/Images144/close_btn_dialog/btn_close02_n.png", UriKind.Relative);
            this.closeImg.Source = new BitmapImage(uri);
        }

        private void lab_drag_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove requires the left button to be down, so the check keeps other buttons from
            // calling it.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
        private void closeImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Shows the pressed image; the dialog closes only on release.
            Uri uri = new Uri("/updater;component/Images144/close_btn_dialog/btn_close02_p.png", UriKind.Relative);
            this.closeImg.Source = new BitmapImage(uri);
        }
        private void closeImg_MouseEnter(object sender, MouseEventArgs e)
        {
            Uri uri = new Uri("/updater;component/Images144/close_btn_dialog/btn_close02_h.png", UriKind.Relative);
            this.closeImg.Source = new BitmapImage(uri);
        }
        private void but_upgrade_ok_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void closeImg_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // DialogResult is left unset here, so ShowDialog returns false.
            this.Close();
        }
    }
}
