/*
 * Shows an update notice as a small window at the bottom-right of the work area, plus a tray icon
 * whose menu can launch the updater or close the notice. The constructor reads the pending upgrade
 * list and the self-upgrade state from the running Flow application. From them it picks the
 * message text, the window height and the tray tooltip. With neither upgrades nor a self-upgrade,
 * the window stays hidden. Launch either starts the self-upgrade or opens MainWindow, and every
 * close path disposes the tray icon in OnClosed. A window hook swallows WM_SIZE and sends usage
 * reports when the session ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using System.Windows.Threading;
using H.NotifyIcon;
using updater.misc;

namespace updater
{
    /// <summary>
    /// NotifyWindow.xaml 的互動邏輯
    /// </summary>
    public partial class NotifyWindow : Window
    {
        public const int WM_SIZE = 0x0005;
        /// <summary>
        /// handled stays false for this message, so WPF's default processing still runs after the
        /// report is sent.
        /// </summary>
        private const int WM_QUERYENDSESSION = 0x11;
        /// <summary>
        /// Set by the constructor and copied into NewFixpackMessage by labLoading, so it must be
        /// assigned before labLoading runs.
        /// </summary>
        private string NotifyDes = String.Empty;
        public static readonly RoutedUICommand RectangleDoubleClickedCommand = new RoutedUICommand();

        /// <summary>
        /// Precondition: the current application must be a Flow. Otherwise this field initializer
        /// throws before the constructor's try block can log anything.
        /// </summary>
        Flow f = (Flow)System.Windows.Application.Current;
        /// <summary>
        /// Owned by this window: created in the constructor, then disposed and set to null in
        /// OnClosed.
        /// </summary>
        TaskbarIcon tb;
        /// <summary>
        /// Matches the Win32 RECT layout of four 32-bit ints in this order, which GetWindowRect
        /// fills in.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Rect
        {
            public int left, top, right, bottom;
        }
        [DllImport("user32.dll")]
        static extern bool GetWindowRect(IntPtr hwnd, out Rect rect);

        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();

       
        /// <summary>
        /// Builds the tray icon first, then fills in the message and height, and shows the window
        /// only in the two notification branches below.
        /// </summary>
        public NotifyWindow() 
        {            
            try
            {
                // Initialize the TaskbarIcon
                tb = new TaskbarIcon();
                BitmapImage IconSource = new BitmapImage();
                IconSource.BeginInit();
                IconSource.UriSource = new Uri("pack://application:,,,/Images/updater_icon.ico");
                IconSource.EndInit();
                tb.IconSource = IconSource;
                // H.NotifyIcon adds an icon made in code to the tray only when asked.
                tb.ForceCreate(false);
                // A double-click on the tray icon acts like the Launch menu item: it launches,
                // then closes this window, which also removes the icon.
                tb.TrayMouseDoubleClick += new RoutedEventHandler(MenuItemLaunch_Click);
                tb.ContextMenu = new System.Windows.Controls.ContextMenu();
                tb.ContextMenu.Background = System.Windows.Media.Brushes.AliceBlue;

                MenuItem menuItem_Launch = new MenuItem();
                // FindResource throws if the key is missing; the outer catch only logs it, and the
                // rest of the setup is skipped.
                String launch = (String)Application.Current.FindResource("NotifyLaunch");
                menuItem_Launch.Header = launch;
                menuItem_Launch.Click += new RoutedEventHandler(MenuItemLaunch_Click);

                MenuItem menuItem_Exit = new MenuItem();
                String exit = (String)Application.Current.FindResource("NotifyExit");
                menuItem_Exit.Header = exit;
                menuItem_Exit.Click += new RoutedEventHandler(MenuItemExit_Click);

                tb.ContextMenu.Items.Add(menuItem_Launch);
                tb.ContextMenu.Items.Add(menuItem_Exit);
                this.Visibility = Visibility.Hidden;
                InitializeComponent();
                if (f.Upgrade.Count > 0)
                {
                    string NotifyWindowDes = (String)Application.Current.FindResource("NotifyWindowDes");
                    // The "(N)" placeholder becomes the pending count, e.g. 3 upgrade items turn
                    // "(N)" into "3".
                    NotifyWindowDes = NotifyWindowDes.Replace("(N)", f.Upgrade.Count.ToString());
                    
                    // When both fix packs and a self-upgrade are pending, the taller 135 layout is
                    // used and the tooltip gets the generic icon message instead of the
                    // description.
                    if (f.IsNeedSelfUpgrade())
                    {
                        NotiWindow.Height = 135;
                        NotifyGrid.Height = 135;
                        string NotifyNewVerFixpack = (String)Application.Current.FindResource("NotifyNewVerFixpack");
                        string NotifyIconMessage = (String)Application.Current.FindResource("NotifyIconMessage");
                        NotifyNewVerFixpack = NotifyNewVerFixpack.Replace("(N)", f.Upgrade.Count.ToString());
                        NotifyDes = NotifyNewVerFixpack;
                        tb.ToolTipText = NotifyIconMessage;
                    }
                    else
                    {
                        NotiWindow.Height = 120;
                        NotifyGrid.Height = 120;
                        NotifyDes = NotifyWindowDes;
                        tb.ToolTipText = NotifyDes;
                    }
                    // Must follow the NotifyDes assignment above, since labLoading copies that
                    // field into the message text.
                    labLoading();
                    this.Visibility = Visibility.Visible;
                    // The "shown" event is reported only in this branch, not when just a
                    // self-upgrade is pending.
                    Analytics ga = new Analytics();
                    ga.ALUGAReport("Notification", UpdaterEnvironment.Model, "After showing notification", UpdaterEnvironment.GAKeyDim, UpdaterEnvironment.GAShost, UpdaterEnvironment.GASaccount);
                    Report report = new Report();
                    report.AddFPToResult(new Result(String.Empty, String.Empty, "User behavior", string.Empty, "0", "After showing notification"));
                    report.SendReport();
                }
                else if (f.IsNeedSelfUpgrade())
                {
                    NotiWindow.Height = 120;
                    NotifyGrid.Height = 120;
                    string NotifyNewVer = (String)Application.Current.FindResource("NotifyNewVer");
                    string NotifyIconMessage = (String)Application.Current.FindResource("NotifyIconMessage");
                    NotifyDes = NotifyNewVer;
                    tb.ToolTipText = NotifyIconMessage;
                    labLoading();
                    this.Visibility = Visibility.Visible;
                }
                // Runs after the height is chosen, because it uses this.Height. Example: a work
                // area ending at 1920 by 1040, with width 360 and height 120, gives Left 1560 and
                // Top 920.
                PositionSetting();
                // Becomes Application.MainWindow even when it stays hidden.
                Application.Current.MainWindow = this;
                
            }
            catch (Exception ex)
            {
                // A failure here leaves construction partly done; the tray icon may already exist
                // while the window stays hidden.
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, ex.ToString(), "");
            }
            // A separate try, so the underline is still set if the first block failed. It runs
            // after labLoading, so this white underline replaces the blue one set there.
            try
            {
                System.Windows.TextDecorationCollection myUnderLine = new TextDecorationCollection();
                System.Windows.TextDecoration underLine = new TextDecoration();
                underLine.Location = TextDecorationLocation.Underline;
                underLine.Pen = new Pen(Brushes.White, 1);
                underLine.PenThicknessUnit = TextDecorationUnit.FontRecommended;
                myUnderLine.Add(underLine);
                text_install.TextDecorations = myUnderLine;
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, ex.ToString(), "");
            }
        }

        private void PositionSetting()
        {
            // WorkArea leaves out the taskbar, which puts the window just above it.
            System.Windows.Rect rect = System.Windows.SystemParameters.WorkArea;
            this.Left = rect.Right - this.Width;
            this.Top = rect.Bottom - this.Height;
        }

        /// <summary>事件觸發在視窗初始化後。</summary>
        /// <param name="sender">事件來源</param>
        /// <param name="e">事件參數</param>
        private void Window_Initialized(object sender, EventArgs e)
        {
            // Treats the foreground window as full screen when its size is at least the primary
            // monitor size. Example: on a 1920x1080 monitor, a 1920x1080 foreground window
            // matches. The notice is then not topmost and does not take focus when shown.
            try
            {
                int ScreenWidth = System.Windows.Forms.SystemInformation.PrimaryMonitorSize.Width;
                int ScreenHeight = System.Windows.Forms.SystemInformation.PrimaryMonitorSize.Height;
                IntPtr handle = GetForegroundWindow();
                Rect rect;
                if (handle != IntPtr.Zero && GetWindowRect(handle, out rect))
                {
                    int height = rect.bottom - rect.top;
                    int width = rect.right - rect.left;
                    if (ScreenWidth <= width && ScreenHeight <= height)
                    {
                        LogtoFile.WriteLog("", (int)LogLevel.ERROR, "Full screen detected.", "");
                        Topmost = false;
                        ShowActivated = false;
                    }
                }
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, ex.ToString(), "");
            }
        }

        /// <summary>
        /// The install text acts like the Launch menu item.
        /// </summary>
        private void text_install_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Launch();
            Close();
        }

        /// <summary>
        /// Shows NotifyDes and gives the install text a blue underline 1.5 thick.
        /// </summary>
        private void labLoading()
        {
            NewFixpackMessage.Text = NotifyDes;

            //設定下底線
            System.Windows.TextDecoration underLine = new TextDecoration();
            // Both gradient stops are the same blue, so the brush paints one solid color.
            underLine.Pen = new System.Windows.Media.Pen(new LinearGradientBrush(System.Windows.Media.Colors.Blue, System.Windows.Media.Colors.Blue, new System.Windows.Point(0, 0.5), new System.Windows.Point(1, 0.5)), 1.5);
            underLine.Pen.Brush.Opacity = 1;
            underLine.Pen.Thickness = 1.5;
            underLine.Pen.DashStyle = DashStyles.Solid;
            underLine.PenThicknessUnit = TextDecorationUnit.FontRecommended;
            TextDecorationCollection textDecorationCollection = new TextDecorationCollection();
            textDecorationCollection.Add(underLine);
            text_install.TextDecorations = textDecorationCollection;
        }

        /// <summary>
        /// A pending self-upgrade takes priority. Otherwise the click is reported and MainWindow
        /// opens. Errors are logged, and callers still close this window afterwards.
        /// </summary>
        private void Launch()
        {
            try 
            {
                if (f.IsNeedSelfUpgrade())
                {
                    f.StartSelfUpgrade();
                }
                else
                {
                    Analytics ga = new Analytics();
                    ga.ALUGAReport("Notification", UpdaterEnvironment.Model, "User click notification", UpdaterEnvironment.GAKeyDim, UpdaterEnvironment.GAShost, UpdaterEnvironment.GASaccount);
                    Report report = new Report();
                    report.AddFPToResult(new Result(String.Empty, string.Empty, "User behavior", string.Empty, "0", "User click notification"));
                    report.SendReport();
                    MainWindow win = new MainWindow(true);  
                    win.Show();
                }
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, ex.ToString(), "");
            }

        }

        /// <summary>
        /// The tray icon is collapsed and disposed however the window closes, including a system
        /// close or the application's shutdown.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            // tb is null if the constructor failed before creating it, or if the icon was already
            // disposed; setting it to null keeps Dispose from running twice.
            if (tb != null)
            {
                tb.Visibility = Visibility.Collapsed;
                tb.Dispose();
                tb = null;
            }
            base.OnClosed(e);
        }

        /// <summary>
        /// Shared by the tray double-click and the Launch menu item.
        /// </summary>
        private void MenuItemLaunch_Click(object sender, RoutedEventArgs e)
        {
            Launch();
            Close();
        }

        private void MenuItemExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// The hook can be added only once the HWND exists, which is why it is done here and not in
        /// the constructor. Any error is ignored, and the window then runs without the hook.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            try
            {
                base.OnSourceInitialized(e);
                HwndSource hwndSource = PresentationSource.FromVisual(this) as HwndSource;
                hwndSource.AddHook(this.WndProc);
            }
            catch (Exception ex)
            {
                ;
            }
        }

        /// <summary>
        /// Returns zero for every message, and sets handled only for WM_SIZE, so WPF processes all
        /// other messages as usual.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            try
            {
                // Marking WM_SIZE as handled stops WPF's own size handling for this window.
                if (msg == WM_SIZE)
                {
                    //disable size by self
                    handled = true;
                    return IntPtr.Zero;
                }
                else if (msg == WM_QUERYENDSESSION)
                {
                    Analytics ga = new Analytics();
                    ga.ALUGAReport("Notification", UpdaterEnvironment.Model, "User shutdown/reboot", UpdaterEnvironment.GAKeyDim, UpdaterEnvironment.GAShost, UpdaterEnvironment.GASaccount);
                    Report report = new Report();
                    report.AddFPToResult(new Result(String.Empty, string.Empty, "User behavior", string.Empty, "0", "User shutdown/reboot without closing notification"));
                    report.SendReport();
                }
                return IntPtr.Zero;
            }
            catch (Exception ex)
            {
                return IntPtr.Zero;
            }

        }

        /// <summary>
        /// Hover image for the close button; MouseLeave restores the normal image.
        /// </summary>
        private void img_close_MouseEnter(object sender, MouseEventArgs e)
        {
            Uri uri = new Uri(@"/updater;component/Images_noti/noti_close_h.png", UriKind.Relative);
            this.img_close.Source = new BitmapImage(uri);
        }

        private void img_close_MouseLeave(object sender, MouseEventArgs e)
        {
            Uri uri = new Uri(@"/updater;component/Images_noti/noti_close_n.png", UriKind.Relative);
            this.img_close.Source = new BitmapImage(uri);
        }

        /// <summary>
        /// Pressed image; the release handler below closes the window.
        /// </summary>
        private void img_close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Uri uri = new Uri(@"/updater;component/Images_noti/noti_close_p.png", UriKind.Relative);
            this.img_close.Source = new BitmapImage(uri);
        }

        /// <summary>
        /// Reports the dismissal together with the pending items and then closes. There is no try
        /// here, so each f.Upgrade value must be an UpgradeItem, or the cast throws.
        /// </summary>
        private void img_close_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {   
            Analytics ga = new Analytics();
            ga.ALUGAReport("Notification", UpdaterEnvironment.Model, "User close notification", UpdaterEnvironment.GAKeyDim, UpdaterEnvironment.GAShost, UpdaterEnvironment.GASaccount);
            List<String> uniqueKeyList = new List<String>();
            List<String> objectIdList = new List<String>();
            List<String> displayNameList = new List<String>();
            // The three lists are filled in the same entry order, so position i refers to the same
            // item in each joined string, e.g. "id1,id2" matches "name1,name2".
            foreach (DictionaryEntry item in f.Upgrade)
            {
                UpgradeItem u = (UpgradeItem)item.Value;
                objectIdList.Add(u.ObjectId);
                uniqueKeyList.Add(u.Guid.ToString());
                displayNameList.Add(u.DisplayName);
            }
            Report report = new Report();
            // The count at the end of the message is the number of pending items, e.g. "User close
            // notification: 2".
            report.AddFPToResult(new Result(String.Join(",", objectIdList), String.Join(",", uniqueKeyList), "User behavior", String.Join(",", displayNameList), "0", "User close notification: " + f.Upgrade.Count.ToString()));
            report.SendReport();
            Close();
        }

    }
}
