/*
 * A small dialog with one OK button and a close image, whose OK button style is chosen from the
 * computer's brand when it is built. Once the native window exists, it hooks Win32 messages and
 * marks size messages as handled. The close image swaps bitmaps for hover, press and leave, and
 * releasing the left button on it closes the window, as the OK button does. A label acts as the
 * drag area for moving the window.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Controls.Primitives;

namespace updater
{
    public partial class SingleInstanceWindow : Window
    {
        public const Int32 WM_SIZE = 0x0005;
        /// <summary>
        /// Runs once the native window handle exists, which is the earliest point
        /// HwndSource.FromVisual can return a source to hook.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            try
            {
                base.OnSourceInitialized(e);
                HwndSource source = HwndSource.FromVisual(this) as HwndSource;
                source.AddHook(new HwndSourceHook(WndProc));
            }
            catch (Exception ex)
            {
            }

        }
        /// <summary>
        /// Receives every Win32 message sent to the window. Only WM_SIZE is marked handled, so
        /// WPF's own processing of that message is skipped. Every other message leaves handled
        /// false and passes on unchanged.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {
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
            catch (Exception ex)
            {
                return IntPtr.Zero;
            }
        }  
        
        public SingleInstanceWindow()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because but_info_ok and the style resources only
            // exist after it.
            ButtonStyleLoading();
        }
        //button style loading
        private void ButtonStyleLoading()
        {
            // Any brand not matched below keeps this default style. Founder and TelmeTix share one
            // style.
            Style bstyle = (Style)FindResource("ButtonStyle_alririo144");
            if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.Founder)
            {
                bstyle = (Style)FindResource("ButtonStyle_PB_Founder144");
            }
            else if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.Gateway)
            {
                bstyle = (Style)FindResource("ButtonStyle_Gateway144");
            }
            else if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.TelmeTix)
            {
                bstyle = (Style)FindResource("ButtonStyle_PB_Founder144");
            }
            but_info_ok.Style = bstyle;
        }
        private void closeImg_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void closeImg_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        /// <summary>
        /// Runs on every pointer move, so after a press the hover image comes back as soon as the
        /// pointer moves again.
        /// </summary>
        private void closeImg_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Uri uri = new Uri("/updater;component/Images144/close_btn_dialog/btn_close02_h.png", UriKind.Relative);
            closeImg.Source = new BitmapImage(uri);
        }

        private void closeImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Uri uri = new Uri("/updater;component/Images144/close_btn_dialog/btn_close02_p.png", UriKind.Relative);
            closeImg.Source = new BitmapImage(uri);
        }

        private void closeImg_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Uri uri = new Uri("/updater;component/Images144/close_btn_dialog/btn_close02_n.png", UriKind.Relative);
            closeImg.Source = new BitmapImage(uri);
        }

        private void lab_drag_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so this check keeps the call from
            // failing.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void but_info_ok_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }

}
