/*
 * Starts a WPF updater that must run as an administrator and as a single instance. It checks two
 * remote manifests in the background and sorts the items it finds into three keyed collections:
 * pending upgrades, installed history and hidden items. Main parses the arguments, where only an
 * "auto" switch matters, then loads the markup and language resources. OnStartup checks admin
 * rights and the single-instance state, and opens a named pipe through which a later manual launch
 * can bring the running window forward. It then opens the main window or, in auto mode, runs a
 * check synchronously and exits early when nothing is due. Worker merges both jobs' results under
 * a lock and raises CheckUpgradesCompleted, the Upgrade, UpgradeHistory and HiddenHistory getters
 * re-sort items on every read, and OnExit reports ignored and hidden fixpacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Runtime.InteropServices;
using System.IO;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Management;
using System.Xml.Serialization;
using System.Threading;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Windows.Threading;

using updater.misc;

namespace updater
{
    /// <summary>
    /// Interaction logic for flow.xaml
    /// </summary>
    public partial class Flow : Application
    {
        /// <summary>
        /// Passed to SingleInstance and also used as the pipe name, so a second launch reaches the
        /// running one through the same string.
        /// </summary>
        const string INSTANCEMUTEXGUID = "{2B1F4FB2-C2D3-46CC-BBE5-05DF283A7029}";
        /// <summary>
        /// Relative XAML URIs assigned to StartupUri: the full window for manual launches, the
        /// notification window for auto launches.
        /// </summary>
        const string NORMALUI = "MainWindow.xaml";
        const string NOTIFYUI = "NotifyWindow.xaml";

        /// <summary>
        /// Exit Code
        /// </summary>
        enum UpdaterExitCode
        {
            NORMAL = 0,
            /// <summary>
            /// Works out to 0x401 (1025), one below the shared 0x402 "nothing to check" code that
            /// the other updater codes are built around.
            /// </summary>
            SINGLEINSTAMCE = (int)FPDExitCode.NONEEDTOBECHECKED - 1,
            NONEEDTOBECHECKED = (int)FPDExitCode.NONEEDTOBECHECKED,
            /// <summary>
            /// 0x402 + 1 = 0x403 (1027), and SELFUPGRADE 0x404 (1028), so the two exits differ.
            /// </summary>
            NOTADMIN = (int)FPDExitCode.NONEEDTOBECHECKED + 1,
            SELFUPGRADE = (int)FPDExitCode.NONEEDTOBECHECKED + 2,
        }
        /// <summary>
        /// FAILED takes 1 from implicit numbering after NORMAL; NONEEDTOBECHECKED is the base the
        /// updater's own exit codes are derived from.
        /// </summary>
        enum FPDExitCode
        {
            NORMAL = 0,
            FAILED,
            NONEEDTOBECHECKED = 0x402,
        }

        /// <summary>
        /// Pending items found by checks; Worker merges into it and the sync methods move entries
        /// out, each under lock(upgrade).
        /// </summary>
        Upgrade upgrade;
        /// <summary>
        /// Installed or post-install items, loaded at startup and reduced to one entry per Guid in
        /// OnStartup.
        /// </summary>
        Upgrade upgradeHistory;
        /// <summary>
        /// Items the user has hidden, loaded at startup and exchanged with upgrade by
        /// HiddenHistorySync.
        /// </summary>
        Upgrade hiddenHistory;
        /// <summary>
        /// Keys read on exit, each looked up in hiddenHistory and sent as a hide report; when null,
        /// no hide reports are sent.
        /// </summary>
        public List<String> HiddenTMP; //For hide func

        public Upgrade Upgrade
        {
            get
            {
                // Both syncs run on every read, history first, so callers get upgrade with
                // installed, post-install and hidden items already moved out.
                HistorySync();
                this.HiddenHistorySync();
                return (upgrade);
            }
        }

        public Upgrade HiddenHistory
        {
            get 
            {
                // Syncing first means an item hidden or unhidden since the last read appears in
                // the right collection.
                this.HiddenHistorySync();
                return (hiddenHistory); 
            }
        }

        public Upgrade UpgradeHistory
        {
            get
            {
                // Only the history pass runs here, so hidden items still sitting in upgrade are
                // not moved by this getter.
                HistorySync();
                return (upgradeHistory);
            }
        }

        /// <summary>
        /// Moves hidden items into hiddenHistory, and items no longer hidden back into upgrade.
        /// upgrade is always locked before hiddenHistory.
        /// </summary>
        private void HiddenHistorySync()
        {
            // First pass: every upgrade entry flagged hidden is taken out and written into
            // hiddenHistory under the same key.
            UpgradeItem item;
            lock (upgrade)
            {
                foreach (DictionaryEntry pair in upgrade)
                {
                    item = (UpgradeItem)pair.Value;
                    if (item.IsHidden)
                    {
                        upgrade.Remove(pair.Key);
                        lock (hiddenHistory)
                        {
                            hiddenHistory.Update(pair.Key, pair.Value);
                        }
                    }
                }
            }
            // Second pass reverses the first: hidden entries whose flag was cleared go back to
            // upgrade. The inner lock(upgrade) re-enters a monitor this thread already holds,
            // which C# locks permit.
            lock (upgrade)
            lock (hiddenHistory)
            {
                UpgradeItem item2;
                foreach (DictionaryEntry pair in hiddenHistory)
                {
                    item2 = (UpgradeItem)pair.Value;
                    if (!item2.IsHidden)
                    {
                        hiddenHistory.Remove(pair.Key);
                        lock (upgrade)
                        {
                            upgrade.Update(pair.Key, pair.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves entries with status INSTALLED or POST from upgrade into upgradeHistory under the
        /// same key, then drops every history entry whose IsPresented flag is false, including any
        /// just moved in.
        /// </summary>
        private void HistorySync()
        {
            UpgradeItem item;
            lock (upgrade)
            {
                foreach (DictionaryEntry pair in upgrade)
                {
                    item = (UpgradeItem)pair.Value;
                    if (item.FPStatus == UpgradeItem.FixpackStatus.INSTALLED ||
                        item.FPStatus == UpgradeItem.FixpackStatus.POST)
                    {
                        upgrade.Remove(pair.Key);
                        lock (upgradeHistory)
                        {
                            upgradeHistory.Update(pair.Key, pair.Value);
                        }
                    }
                }
            }
            lock (upgradeHistory)
            {
                UpgradeItem item2;
                foreach (DictionaryEntry pair in upgradeHistory)
                {
                    item2 = (UpgradeItem)pair.Value;
                    if (!item2.IsPresented)
                    {
                        upgradeHistory.Remove(pair.Key);
                    }
                }
            }
        }

        #region events && delegates

        /// <summary>
        /// Payload of CheckUpgradesCompleted; every raise site passes the upgrade collection read
        /// through the syncing getter at that moment.
        /// </summary>
        public class CheckUpgradesCompletedEventArgs : EventArgs
        {
            public readonly CheckUpgradesErrorCode ErrorCode;
            public readonly Upgrade Upgrade;
            public CheckUpgradesCompletedEventArgs(
                CheckUpgradesErrorCode errorCode, Upgrade upgrade)
            {
                this.ErrorCode = errorCode;
                this.Upgrade = upgrade;
            }
        }

        /// <summary>
        /// Result of a check request
        /// </summary>
        public enum CheckUpgradesErrorCode
        {
            /// <summary>
            /// STARTTOCHECK is only returned by CheckUpgrades when work was queued; the event
            /// itself carries SUCCESS or UNKNOWNERROR.
            /// </summary>
            SUCCESS = 0,
            STARTTOCHECK,
            UNKNOWNERROR,
        }

        /// <summary>
        /// UpgradesCompleted events Delegate
        /// </summary>
        /// <param name="e"></param>
        public delegate void CheckUpgradesCompletedHandler(CheckUpgradesCompletedEventArgs e);

        /// <summary>
        /// Raised from Worker on the thread doing the check, or from CheckUpgrades on the caller's
        /// thread when no thread could be started, so handlers touching UI must marshal to the
        /// dispatcher.
        /// </summary>
        event CheckUpgradesCompletedHandler checkUpgradesCompleted;

        /// <summary>
        /// Event who notify UI when UpgradesCompleted
        /// </summary>
        public event CheckUpgradesCompletedHandler CheckUpgradesCompleted
        {
            add { checkUpgradesCompleted += value; }
            remove { checkUpgradesCompleted -= value; }
        }

        #endregion events && delegates

        /// <summary>
        /// Defaults to manual; ArgParser switches to AUTO when an "auto" argument is present, which
        /// selects the notification window, silent exits and the scheduled-check test in OnStartup.
        /// </summary>
        LaunchMode launchMode = LaunchMode.MANUAL;
        #region interop
        /// <summary>
        /// Win32 imports used only by EnablePriv and Reboot, to enable the shutdown privilege and
        /// request a restart.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool InitiateSystemShutdown(string machinename, string message, 
                    uint timeout, bool forceAppsClosed, bool rebootAfterShutdown);

        [DllImport("Kernel32.dll")]
        static extern uint GetLastError();

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool AdjustTokenPrivileges(IntPtr htok, bool disall, 
          ref TokPriv1Luid newst, int len, IntPtr prev, IntPtr relen);

        [DllImport("kernel32.dll")]
        static extern IntPtr GetCurrentProcess();

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool OpenProcessToken(IntPtr h, int acc, ref IntPtr phtok);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool LookupPrivilegeValue(string host, string name, 
                    ref long pluid);

        [DllImport("Kernel32.dll")]
        static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Both query and adjust rights are requested when opening the token, since
        /// AdjustTokenPrivileges needs the adjust right on it.
        /// </summary>
        const int SE_PRIVILEGE_ENABLED = 0x00000002;
        const int TOKEN_QUERY = 0x00000008;
        const int TOKEN_ADJUST_PRIVILEGES = 0x00000020;
        const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";

        /// <summary>
        /// Mirrors TOKEN_PRIVILEGES with exactly one LUID_AND_ATTRIBUTES entry: 4-byte count,
        /// 8-byte LUID, 4-byte attributes, packed without padding so the 16-byte layout matches
        /// what AdjustTokenPrivileges reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct TokPriv1Luid
        {
            public int Count;
            public long Luid;
            public int Attr;
        }
        #endregion interop

        /// <summary>
        /// WPF requires the UI thread to be a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            Flow app = new Flow(args);
            // Markup and language resources load before Run, which enters the dispatcher loop and
            // raises OnStartup; a missing language dictionary is logged and replaced by en.xaml.
            app.CustomizedInitializeComponent();
            app.Run();
        }

        /// <summary>
        /// Set by Worker after a finished check; only auto-mode startup waits on it.
        /// </summary>
        ManualResetEventSlim startUpEvent;
        /// <summary>
        /// Jobs for the two manifests; replaced by each Worker run and cancelled by
        /// CancelCheckUpgrades.
        /// </summary>
        CheckUpgradesJob fpJob;
        CheckUpgradesJob apJob;

        /// <summary>
        /// Unnamed, so it serialises Worker runs only within this process: a new check waits for
        /// the previous one to release it.
        /// </summary>
        Mutex checkMutex;
        /// <summary>
        /// Single-instance server accepting one client at a time, re-armed after each connection.
        /// </summary>
        NamedPipeServerStream pipeServer;
        private updater.misc.SingleInstance singleInstance;

        /// <summary>
        /// Arguments are parsed here, before markup loads, so launchMode is already set when
        /// OnStartup runs.
        /// </summary>
        public Flow(string[] args)
        {
            ArgParser(args);
        }

        /// <summary>
        /// Loads the application markup and the language resources
        /// </summary>
        public void CustomizedInitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/updater;component/flow.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
            try
            {
                this.Resources.Source = new System.Uri("pack://application:,,,/updater;component/MUI/" +
                    UpdaterEnvironment.UILanguage.ToLower() + ".xaml");
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog(String.Empty, (int)updater.misc.LogLevel.ERROR, ex.ToString(),
                    String.Empty);
                this.Resources.Source = new System.Uri("pack://application:,,,/updater;component/MUI/en.xaml");
            }
        }

        #region override
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            #region Init analytics
            // One of five host/account pairs is picked at random per run, with Random seeded from
            // a new Guid hash so the seed varies between launches.
            Analytics analytics = new Analytics();
            var name_table = new string[] {"www.reporthost1.example", "www.reporthost2.example", "www.reporthost3.example", "www.reporthost4.example", "www.reporthost5.example"};
            var account_table = new string[] { "<GA_ACCOUNT_ID_1>", "<GA_ACCOUNT_ID_2>", "<GA_ACCOUNT_ID_3>", "<GA_ACCOUNT_ID_4>", "<GA_ACCOUNT_ID_5>" };
            Random random = new Random(Guid.NewGuid().GetHashCode());
            // Next(0, 5) returns 0 to 4, a valid index into both five-element tables.
            int index = random.Next(0, 5);
            var _report = new Report();

            // Non-admin launches report and exit with NOTADMIN; a manual launch shows the warning
            // dialog first, an auto launch exits without any window.
            if (IsAdmin() == false)
            {
                analytics.ALUGAReport("Program launched", UpdaterEnvironment.Model, "Non-admin", UpdaterEnvironment.GAKeyDim,
                                      name_table[index], account_table[index]);
                _report.AddFPToResult(new Result(String.Empty, String.Empty, "User behavior", String.Empty, "0", "Program launched as non-admin"));
                _report.SendReport();
                if (this.launchMode == LaunchMode.MANUAL)
                {
                    AdminReqWindow warningWindow = new AdminReqWindow();
                    warningWindow.ShowDialog();
                }
                // Shutdown only requests the exit, so the return is what stops the rest of startup
                // from running.
                this.Shutdown((int)UpdaterExitCode.NOTADMIN);
                return;
            }
            try
            {
                analytics.ALUGAReport("Program launched", UpdaterEnvironment.Model, "Admin", UpdaterEnvironment.GAKeyDim,
                                      name_table[index], account_table[index]);
                _report.AddFPToResult(new Result(String.Empty, String.Empty, "User behavior", String.Empty, "0", "Program launched as admin"));
                _report.SendReport();
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog(String.Empty, (int)updater.misc.LogLevel.ERROR, ex.ToString(),
                                   String.Empty);
            }
#endregion
            // A manual second instance has already sent "manual" through the pipe to the running
            // one before this dialog appears.
            if (!SingleInstance())
            {
                if (this.launchMode == LaunchMode.MANUAL)
                {
                    
                    SingleInstanceWindow singleInstanceWindow = new SingleInstanceWindow();
                    singleInstanceWindow.ShowDialog();
                }
                this.Shutdown((int)UpdaterExitCode.SINGLEINSTAMCE);
                return;
            }
            else
            {
                try
                {
                    // Grants Everyone read/write so a second launch under any account can connect;
                    // only the first instance reaches this branch.
                    PipeAccessRule pipeAccessRule = new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                        PipeAccessRights.ReadWrite, AccessControlType.Allow);
                    PipeSecurity pipeSecurity = new PipeSecurity();
                    pipeSecurity.AddAccessRule(pipeAccessRule);

                    // At most one server instance, asynchronous mode so BeginWaitForConnection
                    // works, and 4028-byte in and out buffers; ClientConnected re-arms the wait
                    // after each client.
                    pipeServer = new NamedPipeServerStream(INSTANCEMUTEXGUID, 
                                                           PipeDirection.InOut, 1,
                                                           PipeTransmissionMode.Message,
                                                           PipeOptions.WriteThrough | PipeOptions.Asynchronous,
                                                           4028, 4028, pipeSecurity);
                    pipeServer.BeginWaitForConnection(new AsyncCallback(ClientConnected), 
                                                      null);
                }
                catch (Exception ex)
                {
                    LogtoFile.WriteLog(String.Empty, (int)updater.misc.LogLevel.ERROR, ex.ToString(),
                                       String.Empty);
                }
            }
            // Created after the early exits, so the admin and single-instance checks never touch
            // them.
            startUpEvent = new ManualResetEventSlim(false);
            checkMutex = new Mutex();
            #region init upgradehistory
            // Pending items start empty each run; history and hidden items come from the Init
            // factories.
            upgrade = new Upgrade(null);
            upgradeHistory = updater.Upgrade.UpgradeHistoryInit();
            List<Guid> tmp = new List<Guid>();
            UpgradeItem item;
            // Keeps the first entry seen for each item Guid and removes later ones; e.g. two
            // history keys holding the same Guid leave only the one enumerated first.
            foreach (DictionaryEntry pair in upgradeHistory)
            {
                item = (UpgradeItem)pair.Value;
                if (tmp.Contains(item.Guid))
                {
                    upgradeHistory.Remove(pair.Key);
                }
                else
                {
                    tmp.Add(item.Guid);
                }
            }
            tmp.Clear();
            #endregion

            hiddenHistory = updater.Upgrade.HiddenHistoryInit();

            if (this.launchMode == LaunchMode.MANUAL)
            {
                this.StartupUri = new System.Uri(NORMALUI, UriKind.Relative);
            }
            else
            {
                this.StartupUri = new System.Uri(NOTIFYUI, UriKind.Relative);  
                // The one-hour-ago default makes a failed sum count as overdue; e.g. with
                // UpdateTimeInterval at TimeSpan.MaxValue the addition throws, and the interval
                // test below then ends the run anyway.
                DateTime NextLaunchTime = DateTime.Now.Subtract(new TimeSpan(1, 0, 0));
                try
                {
                    NextLaunchTime = UpdaterEnvironment.LastUpdateTime + UpdaterEnvironment.UpdateTimeInterval;
                }
                catch
                { 
                    
                }
                // Skips the check when the last one succeeded and the next due time is still
                // ahead, or when the interval is the maximum; e.g. last check 08:00, 24-hour
                // interval, launch at 12:00 exits with NONEEDTOBECHECKED.
                if ((UpdaterEnvironment.IsLastCheckStatusGood && NextLaunchTime > DateTime.Now) ||
                    UpdaterEnvironment.UpdateTimeInterval == TimeSpan.MaxValue)
                {
                    updater.misc.LogtoFile.WriteLog(String.Empty, (int)updater.misc.LogLevel.INFO,
                        "No need to be checked", String.Empty);
                    this.Shutdown((int)UpdaterExitCode.NONEEDTOBECHECKED);
                    return;
                }
                // Auto startup blocks the UI thread on startUpEvent until Worker has merged
                // results, so the count below reflects the finished check.
                CheckUpgrades();
                startUpEvent.Wait();
                // Exits when nothing is left pending after the getter's syncs and no self-upgrade
                // is due.
                if ((this.Upgrade.Count == 0) && (!IsNeedSelfUpgrade()))
                {
                    updater.misc.LogtoFile.WriteLog(String.Empty, (int)updater.misc.LogLevel.INFO,
                        "There is no upgrades", String.Empty);
                    this.Shutdown((int)UpdaterExitCode.NONEEDTOBECHECKED);
                    return;
                }
                // Uses the host and account from UpdaterEnvironment, not the random pair picked
                // above.
                analytics.ALUGAReport("Notification", UpdaterEnvironment.Model, "Before showing notification", UpdaterEnvironment.GAKeyDim,
                    UpdaterEnvironment.GAShost, UpdaterEnvironment.GASaccount);
                _report.AddFPToResult(new Result(String.Empty, String.Empty, "User behavior", String.Empty, "0", "Before showing notification"));
                _report.SendReport();
            }
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
        }

        private void currentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
        }

        /// <summary>
        /// Called when started to check
        /// </summary>
        /// <returns>true=needed</returns>
        public bool IsNeedSelfUpgrade()
        {
            // Each call builds a new SelfUpgradeJob and returns its answer; auto startup uses it
            // to keep running when only the updater itself needs an update.
            SelfUpgradeJob suJob = new SelfUpgradeJob();
            return (suJob.IsNeedSelfUpgrade());
        }

        /// <summary>
        /// Start update Updater
        /// </summary>
        public bool StartSelfUpgrade()
        {
            SelfUpgradeJob suJob = new SelfUpgradeJob();
            // When the install starts, the app requests exit with SELFUPGRADE and still returns
            // true; otherwise it keeps running and returns false.
            if (suJob.StartInstall())
            {
                this.Shutdown((int)UpdaterExitCode.SELFUPGRADE);
                return (true);
            }
            return (false);
        }

        private bool IsAdmin()
        {
            bool isAdmin = false;
            // Admin needs both the stored last-login name to equal the current user name
            // lowercased and trimmed, and membership in the Administrators role. The role test
            // runs only after a name match; if getting the identity throws, the name result
            // stands.
            if (UpdaterEnvironment.LastLoginUserName == System.Environment.UserName.ToLower().Trim())
            {
                isAdmin = true;
            }

            try
            {
                WindowsIdentity id = WindowsIdentity.GetCurrent();
                WindowsPrincipal p= new WindowsPrincipal(id);
                if(isAdmin)
                {
                    isAdmin = p.IsInRole(WindowsBuiltInRole.Administrator);
                }
            }
            catch(Exception ex)
            {
                LogtoFile.WriteLog(String.Empty, (int)updater.misc.LogLevel.ERROR, ex.ToString(),
                        String.Empty);
            }
            return (isAdmin);
        }

        private void ClientConnected(IAsyncResult ar)
        {
            try
            {
                // Runs on a thread-pool thread; reads one line and acts only on exactly "manual",
                // ignoring other text, an empty line or end of stream.
                pipeServer.EndWaitForConnection(ar);
                //Once one client has connected (only use to notify a single client), deal with the command
                StreamReader sr = new StreamReader(pipeServer);
                string command = sr.ReadLine();
                if (command != null && command != String.Empty)
                {
                    if (command == "manual")
                    {
                        LogtoFile.WriteLog(String.Empty, (int)updater.misc.LogLevel.INFO,
                            "received client named pipe command", String.Empty);
                        // Window work is posted to the UI dispatcher because this callback is not
                        // on the UI thread.
                        this.Dispatcher.BeginInvoke((System.Action)(() => {
                            try
                            {
                                // A notification window, or none, is replaced by a full MainWindow
                                // that is shown and made MainWindow before the old one closes; an
                                // existing full window is just activated.
                                if (this.MainWindow == null ||
                                    this.MainWindow.GetType() == typeof(NotifyWindow))
                                {
                                    var oldMainWindow = (NotifyWindow)this.MainWindow;
                                    var mainWindow = new MainWindow(true);
                                    mainWindow.Show();
                                    mainWindow.Activate();
                                    this.MainWindow = mainWindow;
                                    if (oldMainWindow != null)
                                    {
                                        oldMainWindow.Close();
                                    }
                                }
                                else
                                {
                                    this.MainWindow.Activate();
                                }
                            }
                            catch (Exception ex)
                            {
                                LogtoFile.WriteLog(String.Empty, (int)updater.misc.LogLevel.ERROR, ex.ToString(),
                                        String.Empty);
                            }
                        }));
                    }
                }
            }
            catch(Exception ex)
            {
                LogtoFile.WriteLog(String.Empty, (int)updater.misc.LogLevel.ERROR, ex.ToString(),
                        String.Empty);
            }
            finally
            {
                try
                {
                    // Disconnect frees the single server instance so the same stream can wait for
                    // the next client; this runs whether or not the command was handled.
                    pipeServer.Disconnect();
                    pipeServer.BeginWaitForConnection(new AsyncCallback(ClientConnected), null);
                }
                catch (Exception ex)
                {
                    LogtoFile.WriteLog(String.Empty, (int)updater.misc.LogLevel.ERROR, ex.ToString(),
                        String.Empty);
                }
            }
        }

        /// <summary>
        /// Due to UpdaterEnvironment privilege relativity, Reboot via UpdaterEnvironment methond
        /// </summary>
        public void Reboot(bool reboot = true)
        {
            // Shutdown only requests the exit, so the privilege and restart calls below still run;
            // a null machine name targets the local computer, and reboot=false asks for shutdown
            // without restart.
            this.Shutdown((int)UpdaterExitCode.NORMAL);
            try
            {
                EnablePriv();
                InitiateSystemShutdown(null, null, 0, false, reboot);
            }
            catch (Exception ex)
            { 
                LogtoFile.WriteLog(String.Empty, (int)updater.misc.LogLevel.ERROR, ex.ToString(),
                    String.Empty);
            }
        }

        /// <summary>
        /// Returns 0 on success, the Win32 error code from the failing step, or uint.MaxValue if an
        /// exception was thrown; the token is closed on each return after it was opened.
        /// </summary>
        private static uint EnablePriv()
        {
            uint ret = uint.MaxValue;
            try
            {
                IntPtr token = IntPtr.Zero;
                long LUID = 0;
                if (!OpenProcessToken(GetCurrentProcess(), TOKEN_QUERY |
                    TOKEN_ADJUST_PRIVILEGES, ref token))
                {
                    return (GetLastError());
                }
                // Resolves the shutdown privilege name to its LUID on the local system, as the
                // host is null.
                if (!LookupPrivilegeValue(null, SE_SHUTDOWN_NAME, ref LUID))
                {
                    CloseHandle(token);
                    return (GetLastError());
                }
                TokPriv1Luid tokenPrivilege;
                tokenPrivilege.Count = 1;
                tokenPrivilege.Luid = LUID;
                tokenPrivilege.Attr = SE_PRIVILEGE_ENABLED;
                // Zero length and null previous-state pointers mean the old privilege state is not
                // returned.
                if (!AdjustTokenPrivileges(token, false, ref tokenPrivilege, 0, IntPtr.Zero, IntPtr.Zero))
                {
                    CloseHandle(token);
                    return (GetLastError());
                }
                CloseHandle(token);
                ret = 0;
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog(String.Empty, (int)updater.misc.LogLevel.ERROR, ex.ToString(),
                    String.Empty);
                ret = uint.MaxValue;
            }
            return (ret);
        }

        /// <summary>
        /// Free resource
        /// </summary>
        /// <param name="e"></param>
        protected override void OnExit(ExitEventArgs e)
        {
            try
            {
                // Stops any running check before the collections are walked.
                CancelCheckUpgrades();
                // Reading this.Upgrade runs both syncs first, so only items still pending are
                // counted below.
                UpgradeItem item;
                //Dismissed for N times: Not nessary to move to OnLoad, because the user just need to see
                foreach (DictionaryEntry pair in this.Upgrade)
                {
                    item = (UpgradeItem)pair.Value;
                    if (item.FPStatus == UpgradeItem.FixpackStatus.GOOD)
                    {
                        // Each exit with a GOOD item raises its ignore count; e.g. with
                        // MaximumIgnoreTimes 2, the third exit takes it to 3, sends an ignore
                        // report and resets it to 0.
                        item.CurrentIgnoreTimes++;
                        if (item.CurrentIgnoreTimes > item.MaximumIgnoreTimes)
                        {
                            //Ignore for N times
                            var _report = new Report();
                            _report.AddFPToResult(new Result(item.ObjectId, item.Guid.ToString(), item.DisplayName, item.FPBRemoteFilePath, "0", "user ignore the fixpack"));
                            _report.SendReport();

                            item.CurrentIgnoreTimes = 0;
                        }
                    }
                }
                if (this.HiddenTMP != null)
                {
                    UpgradeItem item2;
                    foreach (String tmp in this.HiddenTMP)
                    {
                        // Looks each key up in hiddenHistory and sends one hide report per key;
                        // any exception ends the loop and is logged by the outer catch.
                        item2 = (UpgradeItem)this.hiddenHistory[tmp];
                        var _report = new Report();
                        _report.AddFPToResult(new Result(tmp, item2.Guid.ToString(), item2.DisplayName, item2.FPBRemoteFilePath, "0", "user hide the fixpack"));
                        _report.SendReport();
                    }
                }
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog(String.Empty, (int)updater.misc.LogLevel.ERROR, ex.ToString(),
                    String.Empty);
            }
            // Runs even when reporting failed, because the catch above logs and swallows the
            // error.
            base.OnExit(e);
        }
        #endregion override

        /// <summary>
        /// Check upgrades method
        /// </summary>
        /// <returns></returns>
        public CheckUpgradesErrorCode CheckUpgrades()
        {
            // A check still running is cancelled before a new one is queued; the new Worker then
            // waits on checkMutex until the cancelled one releases it.
            if (fpJob != null && !fpJob.JobDone.IsSet) { this.CancelCheckUpgrades(); }
            if (apJob != null && !apJob.JobDone.IsSet) { this.CancelCheckUpgrades(); }
            try
            {
                // Results arrive through CheckUpgradesCompleted. If the pool refuses the item, a
                // dedicated thread runs Worker instead; only if that also fails is the event
                // raised here with UNKNOWNERROR.
                System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(Worker));
            }
            catch (NotSupportedException ex)
            {
                LogtoFile.WriteLog(String.Empty, (int)updater.misc.LogLevel.ERROR, ex.ToString(),
                    String.Empty);
                try
                {
                    new Thread(new ParameterizedThreadStart(Worker)).Start();
                }
                catch (Exception exx)
                {
                    LogtoFile.WriteLog(String.Empty, (int)updater.misc.LogLevel.ERROR, exx.ToString(),
                        String.Empty);
                    if (checkUpgradesCompleted != null)
                    {
                        checkUpgradesCompleted(new CheckUpgradesCompletedEventArgs(
                            CheckUpgradesErrorCode.UNKNOWNERROR, this.Upgrade));
                    }
                    return (CheckUpgradesErrorCode.UNKNOWNERROR);
                }
            }
            return (CheckUpgradesErrorCode.STARTTOCHECK);
        }

        private void Worker(object obj)
        {
            // Serialises checks: a second queued Worker blocks here until the previous one
            // releases the mutex.
            checkMutex.WaitOne();
            // Assumed good until the merge throws; OnStartup reads it to decide whether an auto
            // launch may skip the next check.
            UpdaterEnvironment.IsLastCheckStatusGood = true;
            fpJob = new CheckUpgradesJob(UpdaterEnvironment.FpManifestRemotePath,
                                         UpdaterEnvironment.FpManifestLocalPath);
            apJob = new CheckUpgradesJob(UpdaterEnvironment.ApManifestRemotePath,
                                         UpdaterEnvironment.ApManifestLocalPath);

            // Both manifests are checked concurrently, and both must finish before merging.
            fpJob.Start();
            apJob.Start();
            fpJob.JobDone.Wait();
            apJob.JobDone.Wait();
            CheckUpgradesErrorCode errorCode = CheckUpgradesErrorCode.SUCCESS;
            try
            {
                // On cancellation nothing is merged, but the return still passes through finally,
                // so the event fires with SUCCESS, startUpEvent is set and LastUpdateTime moves
                // forward; the mutex is released here because the return skips the release after
                // finally.
                if (fpJob.IsCancel.IsSet || apJob.IsCancel.IsSet)
                {
                    checkMutex.ReleaseMutex();
                    return;
                }
                lock (upgrade)
                {
                    // Entries from fpJob and then apJob are written into upgrade under their keys
                    // while holding the same lock the sync methods use.
                    foreach (DictionaryEntry pair in fpJob.WorkingUpgrade)
                    {
                        upgrade.Update(pair.Key, pair.Value);
                    }
                    foreach (DictionaryEntry pair in apJob.WorkingUpgrade)
                    {
                        upgrade.Update(pair.Key, pair.Value);
                    }
                }
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog(String.Empty, (int)updater.misc.LogLevel.ERROR, ex.ToString(),
                    String.Empty);
                errorCode = CheckUpgradesErrorCode.UNKNOWNERROR;
                UpdaterEnvironment.IsLastCheckStatusGood = false;
            }
            finally
            {
                // Raised on this worker thread with the synced upgrade collection, whether the
                // merge succeeded or failed.
                if (checkUpgradesCompleted != null)
                {
                    checkUpgradesCompleted(new CheckUpgradesCompletedEventArgs(errorCode,
                        this.Upgrade));
                }
                if (!startUpEvent.IsSet) { startUpEvent.Set(); }
                // Recorded after every finished or cancelled run; OnStartup adds
                // UpdateTimeInterval to it to get the next due time.
                UpdaterEnvironment.LastUpdateTime = DateTime.Now;
            }
            checkMutex.ReleaseMutex();
            return;
        }

        /// <summary>
        /// Cancel check upgrades job, The CheckUpgradesCompleted event will also be trigger
        /// </summary>
        public void CancelCheckUpgrades()
        {
            // Only signals the jobs; Worker sees it through IsCancel once both JobDone events are
            // set.
            if (fpJob != null) { fpJob.Cancel(); }
            if (apJob != null) { apJob.Cancel(); }
        }

        private bool SingleInstance()
        {
            // Built from the same GUID string that names the pipe.
            this.singleInstance = new updater.misc.SingleInstance(Flow.INSTANCEMUTEXGUID);
            if (!this.singleInstance.IsSingleInstance)
            {
                // Only a manual second launch contacts the first instance; an auto second launch
                // exits without notifying it.
                if (this.launchMode == Flow.LaunchMode.MANUAL)
                {
                    LogtoFile.WriteLog(String.Empty, (int)updater.misc.LogLevel.INFO,
                                        "send named pipe command for SingleInstance", String.Empty);
                    NamedPipeClientStream pipeClient = null;
                    try
                    {
                        pipeClient = new NamedPipeClientStream(".",
                                                                                    Flow.INSTANCEMUTEXGUID, PipeDirection.InOut,
                                                                                    PipeOptions.WriteThrough | PipeOptions.Asynchronous);
                        // Waits up to 3000 ms for the server; a timeout throws and is logged, and
                        // this instance still exits.
                        pipeClient.Connect(3000);
                        pipeClient.ReadMode = PipeTransmissionMode.Message;
                        StreamWriter sw = new StreamWriter(pipeClient)
                                {
                                    AutoFlush = true
                                };
                        // AutoFlush pushes the line into the pipe at once; the server reads this
                        // text with ReadLine.
                        sw.WriteLine("manual");
                    }
                    catch (Exception ex)
                    {
                        LogtoFile.WriteLog(String.Empty, (int)updater.misc.LogLevel.ERROR, ex.ToString(),
                                            String.Empty);
                    }
                    finally
                    {
                        // Also closes the writer's stream, on a timeout as well as after the write.
                        if (pipeClient != null) { pipeClient.Dispose(); }
                    }
                }
                return (false);
            }
            return (true);
        }

        void ArgParser(string[] Args)
        {
            // StringDictionary stores keys in lowercase, so "-AUTO" and "-auto" land on the same
            // key.
            StringDictionary Param = new StringDictionary();
            // Splits into at most three parts on a leading -, -- or / and on = or :; e.g. "/auto"
            // gives ["", "auto"] and "-mode=x" gives ["", "mode", "x"].
            Regex Spliter = new Regex(@"^-{1,2}|^/|=|:",
                RegexOptions.IgnoreCase | RegexOptions.Compiled);
            // Strips one optional quote from each end; e.g. 'abc' becomes abc.
            Regex Remover = new Regex(@"^['""]?(.*?)['""]?$",
                RegexOptions.IgnoreCase | RegexOptions.Compiled);

            string Parameter = null;
            string[] Parts;
            // Valid parameters forms:
            // {-,/,--}param{ ,=,:}((",')value(",'))
            // Examples: 
            // -param1 value1 --param2 /param3:"Test-:-work" 
            //   /param4=happy -param5 '--=nice=--'
            foreach (string Txt in Args)
            {
                // Look for new parameters (-,/ or --) and a
                // possible enclosed value (=,:)
                Parts = Spliter.Split(Txt, 3);
                switch (Parts.Length)
                {
                    // Found a value (for the last parameter 
                    // found (space separator))
                    case 1:
                        // A bare word is the value of a parameter still waiting; with none waiting
                        // it is ignored.
                        if (Parameter != null)
                        {
                            // The first value for a key wins; later repeats are dropped.
                            if (!Param.ContainsKey(Parameter))
                            {
                                Parts[0] =
                                    Remover.Replace(Parts[0], "$1");
                                Param.Add(Parameter, Parts[0]);
                            }
                            Parameter = null;
                        }
                        break;
                    // Found just a parameter
                    case 2:
                        // The last parameter is still waiting. 
                        // With no value, set it to true.
                        if (Parameter != null)
                        {
                            if (!Param.ContainsKey(Parameter))
                                Param.Add(Parameter, "true");
                        }
                        // Waits for a following bare value; if none comes, it is stored as "true".
                        Parameter = Parts[1];
                        break;
                    // Parameter with enclosed value
                    case 3:
                        // The last parameter is still waiting. 
                        // With no value, set it to true.
                        if (Parameter != null)
                        {
                            if (!Param.ContainsKey(Parameter))
                                Param.Add(Parameter, "true");
                        }

                        Parameter = Parts[1];

                        // Remove possible enclosing characters (",')
                        if (!Param.ContainsKey(Parameter))
                        {
                            Parts[2] = Remover.Replace(Parts[2], "$1");
                            Param.Add(Parameter, Parts[2]);
                        }

                        Parameter = null;
                        break;
                }
            }
            // In case a parameter is still waiting
            if (Parameter != null)
            {
                // A trailing parameter with no value is stored as "true".
                if (!Param.ContainsKey(Parameter)) Param.Add(Parameter, "true");
            }

            // Only the key matters: "-auto", "/auto" or "--auto=false" all select AUTO, and every
            // other key is ignored.
            foreach (string s in Param.Keys)
            {
                switch (s.ToLower())
                {
                    case "auto":
                        this.launchMode = LaunchMode.AUTO;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// AUTO is a background launch with the notification UI and silent exits; MANUAL is the
        /// default interactive launch.
        /// </summary>
        enum LaunchMode
        {
            AUTO,
            MANUAL,
        }
    }
}
