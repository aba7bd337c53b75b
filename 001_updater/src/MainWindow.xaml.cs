/*
 * Builds the updater's main window and picks how it starts, holding the state fields and Win32
 * screen-query imports it uses. Both constructors call init first, then start work: one for a
 * window opened from a notification, one for a normal launch. The notification path records an
 * analytics event and sends a report, then hands the application's existing Upgrade to GetCheck. A
 * normal launch may first offer a self-upgrade in a modal dialog and only falls back to
 * CheckUpdate when that offer is not accepted. Any exception in either constructor is written to
 * the log file, not rethrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Markup;
using updater;
using updater.misc;

namespace updater
{
  public partial class MainWindow : Window
  {
    private System.Collections.Generic.List<Fixpack> FixpackList;
    private System.Collections.Generic.List<Fixpack> HiddenList;
    private CheckWindow checkwindow;
    private Upgrade upgrade;
    private Upgrade hiddenupgrade;
    private System.Collections.Generic.List<HistoryData> HistoryList;
    private System.Collections.Generic.List<string> downloadeditem;
    private System.ComponentModel.BackgroundWorker backgroundWorker;
    private FixpackViewModel FVM;
    private bool InInstalling;
    /// <summary>
    /// Static, so these two selection lists are shared by every MainWindow instance rather than
    /// reset per window.
    /// </summary>
    private static System.Collections.Generic.List<string> SelectList;
    private static System.Collections.Generic.List<string> HiddenSelectList;
    private int InstallCompleted;
    private int NumOfInstall;
    private bool InCheckStatus;
    private bool InStopStatus;
    private bool rb_month;
    private bool rb_week;
    private bool rb_day;
    private bool rb_non;
    private bool reboot;
    private bool shutdown;
    private int tab;
    private StopWindow StopDialog;
    private RebootWindow RW;
    private Style defaultStyle;
    private Style CheckBoxStyle;
    private MainWindow.TAB TabState;
    private ulong totalsize;
    private int ckcount;
    private int hidden_counter;
    private int select_counter;
    private int restore_counter;
    private int hidden_select_counter;
    private bool HIDDENCLICK;
    private bool RESTORECLICK;
    private int hidden_checked_counter = 0;
    /// <summary>
    /// 5 is the Win32 WM_SIZE message ID, sent when a window's size changes.
    /// </summary>
    public const int WM_SIZE = 5;
    /// <summary>
    /// Starts at 96, the Windows baseline DPI that means 100% scaling.
    /// </summary>
    private int DPI = 96;
    /// <summary>
    /// 88 is the GetDeviceCaps index for horizontal pixels per logical inch, so a query with it
    /// returns values such as 96 or 144.
    /// </summary>
    private const int LOGPIXELSX = 88;
    private string RebootImg = "Images144/icon/reboot_icon.png";
    private string DownloadImg = "Images144/icon/download_icon.png";
    private string DownloadFinishImg = "Images144/icon/download_finish.png";
    private string DoneImg = "Images144/icon/done_icon.png";
    private string PostImg = "Images144/icon/Unknown_icon_144.png";
    private string ShutdownImg = "Images144/icon/shutdown_144.png";
    private string FailImg = "Images144/icon/delete_icon.png";
    /// <summary>
    /// Relative pack URIs of the form /assembly;component/path resolve to resources compiled into
    /// the named assembly, here updater.
    /// </summary>
    public Uri dialog_bg = new Uri("/updater;component/Images144/dialog/dialog_bg_144.png", UriKind.Relative);
    public Uri dialog_appicon = new Uri("/updater;component/Images144/dialog/app_icon_144.png", UriKind.Relative);
    public Uri dialog_info = new Uri("/updater;component/Images144/dialog/help_84x84.png", UriKind.Relative);
    public Uri dialog_w = new Uri("/updater;component/Images144/dialog/icon_w_144.png", UriKind.Relative);
    public Uri dialog_close_hSource = new Uri("/updater;component/Images144/close_btn_dialog/btn_close02_h.png", UriKind.Relative);
    public Uri dialog_close_dSource = new Uri("/updater;component/Images144/close_btn_dialog/btn_close02_d.png", UriKind.Relative);
    public Uri dialog_close_nSource = new Uri("/updater;component/Images144/close_btn_dialog/btn_close02_n.png", UriKind.Relative);
    public Uri dialog_close_pSource = new Uri("/updater;component/Images144/close_btn_dialog/btn_close02_p.png", UriKind.Relative);
    private Uri btn_close_hSource = new Uri("/updater;component/Images144/close_btn_window/btn_close_h.png", UriKind.Relative);
    private Uri btn_close_dSource = new Uri("/updater;component/Images144/close_btn_window/btn_close_d.png", UriKind.Relative);
    private Uri btn_close_nSource = new Uri("/updater;component/Images144/close_btn_window/btn_close_n.png", UriKind.Relative);
    private Uri btn_close_pSource = new Uri("/updater;component/Images144/close_btn_window/btn_close_p.png", UriKind.Relative);
    private Uri btn_help_hSource = new Uri("/updater;component/Images144/help_btn_window/btn_help_h.png", UriKind.Relative);
    private Uri btn_help_dSource = new Uri("/updater;component/Images144/help_btn_window/btn_help_d.png", UriKind.Relative);
    private Uri btn_help_nSource = new Uri("/updater;component/Images144/help_btn_window/btn_help_n.png", UriKind.Relative);
    private Uri btn_help_pSource = new Uri("/updater;component/Images144/help_btn_window/btn_help_p.png", UriKind.Relative);
    private Uri btn_mini_hSource = new Uri("/updater;component/Images144/mini_btn_window/btn_mini_h.png.png", UriKind.Relative);
    private Uri btn_mini_dSource = new Uri("/updater;component/Images144/mini_btn_window/btn_mini_d.png.png", UriKind.Relative);
    private Uri btn_mini_nSource = new Uri("/updater;component/Images144/mini_btn_window/btn_mini_n.png.png", UriKind.Relative);
    private Uri btn_mini_pSource = new Uri("/updater;component/Images144/mini_btn_window/btn_mini_p.png.png", UriKind.Relative);
    private Uri radio_n_hSource = new Uri("/updater;component/Images144/radiobutton/radio_normal.png", UriKind.Relative);
    private Uri radio_n2_hSource = new Uri("/updater;component/Images144/radiobutton/radio_normal_2.png", UriKind.Relative);
    private Uri radio_p_hSource = new Uri("/updater;component/Images144/radiobutton/radio_pressed.png", UriKind.Relative);
    private Uri radio_p2_hSource = new Uri("/updater;component/Images144/radiobutton/radio_pressed2.png", UriKind.Relative);
    private Uri radio_h_hSource = new Uri("/updater;component/Images144/radiobutton/radio_hover.png", UriKind.Relative);
    private Uri radio_h2_hSource = new Uri("/updater;component/Images144/radiobutton/radio_hover2.png", UriKind.Relative);
    private Uri tab_l_hSource = new Uri("/updater;component/Images144/tab/normal_left.png", UriKind.Relative);
    private Uri tab_l2_hSource = new Uri("/updater;component/Images144/tab/pressed_left.png", UriKind.Relative);
    private Uri tab_m_hSource = new Uri("/updater;component/Images144/tab/normal_mid.png", UriKind.Relative);
    private Uri tab_m2_hSource = new Uri("/updater;component/Images144/tab/pressed_mid.png", UriKind.Relative);
    private Uri tab_r_hSource = new Uri("/updater;component/Images144/tab/normal_right.png", UriKind.Relative);
    private Uri tab_r2_hSource = new Uri("/updater;component/Images144/tab/pressed_right.png", UriKind.Relative);
    private Uri tab_line_hSource = new Uri("/updater;component/Images144/tab/v_line.png", UriKind.Relative);
    /// <summary>
    /// These two point into the ResourceCenter assembly instead of updater, so loading them needs
    /// that assembly.
    /// </summary>
    private Uri grid_head_left = new Uri("/ResourceCenter;component/Images144/table/table_head_left.png", UriKind.Relative);
    private Uri grid_head_right = new Uri("/ResourceCenter;component/Images144/table/table_head_right.png", UriKind.Relative);
    /// <summary>
    /// Field initializers run before either constructor body, so this cast happens outside their
    /// try blocks and needs the running Application to be a Flow.
    /// </summary>
    private Flow f = (Flow) Application.Current;
    private bool InstallFlag = true;
    private System.Collections.Hashtable ht = new System.Collections.Hashtable();

    /// <summary>
    /// GetDeviceCaps needs a device context handle, obtained through GetDC below.
    /// </summary>
    [DllImport("gdi32.dll", EntryPoint = "GetDeviceCaps")]
    private static extern int GetDeviceCaps(IntPtr hdc, int Index);

    /// <summary>
    /// Each DC returned by GetDC must be handed back with ReleaseDC using the same window handle;
    /// passing IntPtr.Zero gives the whole screen's DC.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "GetDC")]
    private static extern IntPtr GetDC(IntPtr Hwnd);

    [DllImport("user32.dll", EntryPoint = "ReleaseDC")]
    private static extern int ReleaseDC(IntPtr Hwnd, IntPtr hdc);

    /// <summary>
    /// fromTray selects the notification path; when false this behaves like a normal launch minus
    /// the self-upgrade offer.
    /// </summary>
    public MainWindow(bool fromTray)
    {
      try
      {
        this.init();
        if (fromTray)
        {
          // Analytics and the report are sent before the update list is shown, so this event is
          // recorded even if GetCheck later fails.
          Analytics analytics = new Analytics();
          analytics.ALUGAReport("Notification", UpdaterEnvironment.Model, "Main UI opened from notification", UpdaterEnvironment.GAKeyDim, UpdaterEnvironment.GAShost, UpdaterEnvironment.GASaccount);
          Report report = new Report();
          report.AddFPToResult(new Result(string.Empty, string.Empty, "User behavior", string.Empty, "0", "Main UI opened from notification"));
          report.SendReport();
          // Passes the Upgrade already held by the application rather than starting a fresh
          // CheckUpdate.
          this.GetCheck(this.f.Upgrade);
        }
        else
          this.CheckUpdate();
      }
      catch (Exception ex)
      {
        // Logging without rethrowing means the window is still created even if setup or the check
        // failed part way.
        LogtoFile.WriteLog("", (int)LogLevel.ERROR, ex.ToString(), "MainWindow");
      }
    }

    /// <summary>
    /// Normal launch: offers a self-upgrade before checking for fix packs.
    /// </summary>
    public MainWindow()
    {
      try
      {
        this.init();
        // The application decides whether the updater itself needs upgrading before any fix-pack
        // check begins.
        if (this.f.IsNeedSelfUpgrade())
        {                           
          UpgradeWindow upgradeWindow = new UpgradeWindow();
          // ShowDialog blocks until the upgrade dialog closes, so nothing below runs while it is
          // open.
          upgradeWindow.ShowDialog();
          // DialogResult is a nullable bool, null when the dialog closed without setting it; only
          // an explicit true starts the self-upgrade, while false or null go on to CheckUpdate.
          if (upgradeWindow.DialogResult.HasValue && upgradeWindow.DialogResult.Value)
            this.f.StartSelfUpgrade();
          else
            this.CheckUpdate();
        }
        else
          this.CheckUpdate();
      }
      catch (Exception ex)
      {
        // Same handling as the notification constructor: the error and stack trace go to the log
        // and construction continues.
        LogtoFile.WriteLog("", (int)LogLevel.ERROR, ex.ToString(), "MainWindow");
      }
    }
  }
}
