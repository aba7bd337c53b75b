/*
 * Shows a fixed dialog whose OK button and close image both just close it. When the window source
 * is initialized, it hooks the window procedure and marks every WM_SIZE message as handled, so
 * default processing for that message is skipped. The constructor picks the OK button style from
 * the detected computer brand. The close image swaps among normal, hover and pressed bitmaps as
 * the mouse moves, and a label lets the user drag the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Input;

namespace updater
{
    /// <summary>
    /// 需要管理员权限对话框
    /// </summary>
    public partial class AdminReqWindow : Window
    {
         #region 禁用最大化最小化按钮设置
        public const Int32 WM_SIZE = 5;

        protected override void OnSourceInitialized(EventArgs e)
        {
            try
            {
                // The HWND source exists only after the base call, so the hook must follow it; any
                // failure here, such as a null source, is swallowed and the dialog runs without
                // the hook.
                base.OnSourceInitialized(e);
                System.Windows.Interop.HwndSource source = PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource;
                source.AddHook(new System.Windows.Interop.HwndSourceHook(WndProc));
            }
            catch (Exception )
            {
            }
        }
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                if (msg == WM_SIZE)
                {
                    // Setting handled stops WPF and default window processing for this message;
                    // other messages return zero with handled left false, so they pass on
                    // unchanged.
                    handled = true;
                    return IntPtr.Zero;
                }
                return IntPtr.Zero;
            }
            catch (Exception )
            {
                return IntPtr.Zero;
            }
        }
        #endregion 禁用最大化最小化按钮设置
        public AdminReqWindow()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it assigns to but_info_ok, which exists only
            // once the markup has loaded.
            ButtonStyleLoading();
        }
        //不同品牌的按钮样式不同
        private void ButtonStyleLoading()
        {
            // Any brand not matched below keeps this default style, and TelmeTix shares the
            // Founder style. FindResource throws if a key is missing.
            System.Windows.Style style = (System.Windows.Style)this.FindResource("ButtonStyle_alririo144");
            if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.Founder)
            {
                style = (System.Windows.Style)this.FindResource("ButtonStyle_PB_Founder144");
            }
            else if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.Gateway)
            {
                style = (System.Windows.Style)this.FindResource("ButtonStyle_Gateway144");
            }
            else if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.TelmeTix)
            {
                style = (System.Windows.Style)this.FindResource("ButtonStyle_PB_Founder144");
            }
            but_info_ok.Style = style;
        }

        private void closeImg_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void closeImg_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void closeImg_MouseMove(object sender, MouseEventArgs e)
        {
            // Fires on every movement over the image, so after a press any further movement
            // restores the hover bitmap.
            Uri closeImgURI = new Uri("/updater;component/Images144/close_btn_dialog/btn_close02_h.png", UriKind.Relative);
            this.closeImg.Source = new BitmapImage(closeImgURI);
        }

        private void closeImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Uri closeImgURI = new Uri("/updater;component/Images144/close_btn_dialog/btn_close02_p.png", UriKind.Relative);
            this.closeImg.Source = new BitmapImage(closeImgURI);
        }

        private void closeImg_MouseLeave(object sender, MouseEventArgs e)
        {
            Uri closeImgURI = new Uri("/updater;component/Images144/close_btn_dialog/btn_close02_n.png", UriKind.Relative);
            this.closeImg.Source = new BitmapImage(closeImgURI);
        }

        private void lab_drag_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so this check keeps a late event
            // from failing.
            if(e.LeftButton == MouseButtonState.Pressed)
            this.DragMove();
        }

        private void but_info_ok_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}
