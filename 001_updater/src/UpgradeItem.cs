/*
 * Drives one upgrade package through diagnosis, download, install and post-install, and keeps the
 * package's state in the shared updater metadata XML. Diagnostic downloads the Fixpack-D archive
 * and runs FpCheck.bat from it. A zero exit marks the package GOOD, and for the forced two-phase
 * r9 value it also chains Download and Install without the user. Download queues the Fixpack-B
 * archive through DownloadMgr, while Install and RunPostCommand run commands from the B folder
 * through Launcher; each method returns a start code and reports the final result later through
 * its own event. A ManualResetEventSlim per task is reset while the task runs and set when it ends
 * or is cancelled, and the download and diagnose callbacks drop results that arrive once it is
 * set. Status fields are written back by SetPackageStatus and read at construction by
 * GetPackageStatus, both under UpdaterEnvironment.XmlMutex.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Xml;
using System.Collections.Generic;
using System.Threading;
using updater.misc;
using System.Text;

namespace updater
{
    /// <summary>
    /// This class is to handle the upgrade item in the meta data.
    /// One instance is created for each upgrade package in the meta data file.
    /// For example: if there are three packages, three instance will be created.
    /// </summary>
    /// 
    public class UpgradeItem
    {      
        /// <summary>
        /// These are the error codes for download task 
        /// </summary>
        public enum ExecReturnCode { SUCCESS = 0, POST = 128, FAILED = 1 };
        /// <summary>
        /// COMPLETED, TRANSFERRING and ERROR reach subscribers through DownloadEvent as progress or
        /// outcome of a running transfer. The two STARTTODWONLOAD values are only returned by
        /// Download, to say whether the transfer was queued. A caller therefore reads the return
        /// value for the start and the event for the end.
        /// </summary>
        public enum DownloadUpgradeErrorCode { COMPLETED, TRANSFERRING, ERROR, STARTTODWONLOADSUCCEEDED, STARTTODWONLOADFAILED };

        /// <summary>
        /// DownloadEvent class. It is raised to report the status of a download task.
        /// </summary>
        public class DownloadEventArgs : EventArgs
        {
            /// <summary>
            /// Holds COMPLETED, TRANSFERRING or ERROR; this class never puts a start code into
            /// event arguments.
            /// </summary>
            public readonly DownloadUpgradeErrorCode ErrorCode;
            /// <summary>
            /// To mark already downloaded bytes.
            /// </summary>
            public readonly UInt64 ByteTransfered;
            /// <summary>
            /// To fetch object id.
            /// </summary>
            public readonly string ObjId;
            /// <summary>
            /// To construct a DownloadEvent instance.
            /// </summary>
            /// <param name="errorCode">status code</param>
            /// <param name="objId">objectid</param>
            /// <param name="byteTransfered">the byte count already transfered by protocols</param>
            public DownloadEventArgs(DownloadUpgradeErrorCode errorCode, string objId, UInt64 byteTransfered)
            {
                ErrorCode = errorCode;
                ObjId = objId;
                ByteTransfered = byteTransfered;
            }
        }

        /// <summary>
        /// To declare a delegate to represent a function for processing the download process events.
        /// </summary>
        /// <param name="e">a download event instance</param>
        public delegate void DownloadEventHandler(DownloadEventArgs e);
        /// <summary>
        /// To record a download process event
        /// </summary>
        private event DownloadEventHandler downloadEvent;

        /// <summary>
        /// Public face of the private downloadEvent. Handlers run synchronously on the thread that
        /// raises it: inside Download for start failures, or in DownloadEventFunc when DownloadMgr
        /// calls back.
        /// </summary>
        public event DownloadEventHandler DownloadEvent
        {
            add
            {
                // Each subscriber is kept; the same handler subscribed again is kept once.
                downloadEvent -= value;
                downloadEvent += value;
            }
            remove
            {
                downloadEvent -= value;
            }
        }

        /// <summary>
        /// To schedule a download task
        /// </summary>
        ManualResetEventSlim downloadManualResetEvent;
        /// <summary>
        /// Queues the Fixpack-B archive for this item and returns at once; the transfer's result
        /// arrives later through DownloadEvent. It returns STARTTODWONLOADFAILED, after raising an
        /// ERROR event, when a download of this item is already running or the queue call fails.
        /// </summary>
        public DownloadUpgradeErrorCode Download()
        {
            // Created in the set state on first use, so the first call finds the task idle. Set
            // means idle and reset means a transfer is in progress.
            if (downloadManualResetEvent == null)
            {
                downloadManualResetEvent = new ManualResetEventSlim(true);
            }

            // A reset event means an earlier Download has neither finished nor been cancelled, so
            // a second concurrent transfer of the same item is refused.
            if (!downloadManualResetEvent.IsSet)
            {
                if (downloadEvent != null)
                {
                    // ERROR is raised even though nothing started, so subscribers get a result for
                    // a refused call too.
                    downloadEvent(new DownloadEventArgs(DownloadUpgradeErrorCode.ERROR, this.objId, 0));
                }
                return DownloadUpgradeErrorCode.STARTTODWONLOADFAILED;
            }
            else
            {
                // Marked busy before anything is queued, so a call arriving from another thread,
                // or a re-entrant call from a handler, sees the task as running.
                downloadManualResetEvent.Reset();

                //Asynchronouslly download tasks.
                DownloadMgr tDownloadMgr = new DownloadMgr();
                // Subscribed before DownloadQueue is called, so the handler is in place for any
                // callback the queue call triggers.
                tDownloadMgr.DownloadEvent += DownloadEventFunc;
                // CancelDownload builds the same URL and directory; keep the two in step.
                string downloadUrl = this.FPBRemoteFilePath + UpdaterEnvironment.HeaderAlririoMsg + UpdaterEnvironment.SN + "&VER=" + this.Version;
                // A non-zero result means the transfer could not be queued. Zero leaves the task
                // busy until DownloadEventFunc or CancelDownload sets the event.
                int errorCode = tDownloadMgr.DownloadQueue(downloadUrl, this.FPBLocalDirPath);
                if (errorCode != 0)//DownloadQueue failed
                {
                    Report r = new Report();
                    r.AddFPToResult(new Result(this.ObjectId, this.Guid.ToString(), this.DisplayName, this.FPBRemoteFilePath, "0", "Download BITS error: DownloadQueue"));
                    r.SendReport();
                    // Returns the task to idle before notifying, so a handler that retries
                    // Download is not refused as busy.
                    downloadManualResetEvent.Set();
                    if (downloadEvent != null)
                    {
                        downloadEvent(new DownloadEventArgs(DownloadUpgradeErrorCode.ERROR, this.objId, 0));
                    }
                    return DownloadUpgradeErrorCode.STARTTODWONLOADFAILED;
                }

                return DownloadUpgradeErrorCode.STARTTODWONLOADSUCCEEDED;
            }
        }

        /// <summary>
        /// This handler is triggered when a EventHandler is triggered by BITS 
        /// </summary>
        /// <param name="e">event argument</param>
        void DownloadEventFunc(DownloadMgr.NotifyMgrArgs e)
        {
            // Set means idle, so callbacks after CancelDownload or after a final status are
            // dropped.
            if (downloadManualResetEvent.IsSet)//the task is canceled
            {
                return;
            }

            DownloadUpgradeErrorCode tStatusCode;
            // Maps the manager's status to this class's codes. ERROR, JOBCOMPLETE and any unlisted
            // status end the task by setting the event. Only TRANSFERRING leaves it busy, so
            // further progress callbacks still pass the guard above.
            switch (e.statusCode)
            {
                // Only callback errors send a Report; the default branch below ends the task as
                // ERROR without one.
                case DownloadMgr.DownloadMgrReturnCode.ERROR:
                    downloadManualResetEvent.Set();
                    tStatusCode = DownloadUpgradeErrorCode.ERROR;
                    {
                        Report r = new Report();
                        r.AddFPToResult(new Result(this.ObjectId, this.Guid.ToString(), this.DisplayName, this.FPBRemoteFilePath, "0", "Download BITS error: Callback"));
                        r.SendReport();
                    }
                    break;
                case DownloadMgr.DownloadMgrReturnCode.JOBCOMPLETE:
                    downloadManualResetEvent.Set();
                    tStatusCode = DownloadUpgradeErrorCode.COMPLETED;
                    break;
                case DownloadMgr.DownloadMgrReturnCode.TRANSFERRING:
                    //triger download status event
                    tStatusCode = DownloadUpgradeErrorCode.TRANSFERRING;
                    
                    break;
                default:
                    downloadManualResetEvent.Set();
                    tStatusCode = DownloadUpgradeErrorCode.ERROR;
                    break;
            }
            // Every callback that passes the guard is forwarded, including each TRANSFERRING step,
            // with the byte count DownloadMgr supplied. For final callbacks the event is already
            // set when subscribers run, so they can start a new download.
            if (downloadEvent != null)
            {
                downloadEvent(new DownloadEventArgs(tStatusCode, this.objId, e.ByteTransferred));
            }
        }

        /// <summary>
        /// Cancle a download task.
        /// </summary>
        public void CancelDownload()
        {
            // If the event was never created, Download was never called and there is nothing to
            // cancel.
            if (downloadManualResetEvent == null)
            {
                return;
            }
            // A fresh DownloadMgr is used, so the transfer is named to it only by the URL and
            // local directory passed below.
            DownloadMgr tDownloadMgr = new DownloadMgr();
            string downloadUrl = this.FPBRemoteFilePath + UpdaterEnvironment.HeaderAlririoMsg + UpdaterEnvironment.SN + "&VER=" + this.Version;
            tDownloadMgr.CancelDownload(downloadUrl, this.FPBLocalDirPath);
            // Setting the event makes DownloadEventFunc ignore callbacks still in flight and lets
            // Download start again. No event is raised for the cancellation itself.
            downloadManualResetEvent.Set();
        }

        /// <summary>
        /// These are the error codes for install task 
        /// </summary>
        public enum InstallUpgradeErrorCode { SUCCESS, POST, FAILED, STARTTOINSTALLSUCCEEDED, STARTTOINSTALLFAILED };

        /// <summary>
        /// InstallCompletedEvent class. It is raised by a Updater2 instance to notify subscriber install is completed.
        /// </summary>
        public class InstallCompletedEventArgs : EventArgs
        {
            /// <summary>
            /// To record the error code of the download instance.
            /// </summary>
            public readonly InstallUpgradeErrorCode ErrorCode;
            /// <summary>
            /// Exit code of the installer from Launcher, or 0 when the install was refused or
            /// failed before a process ran.
            /// </summary>
            public readonly int ExitCode;
            /// <summary>
            /// To store object Id for the download instance. Usually it is equal to corresponding XML element attribute objId.
            /// </summary>
            public readonly string ObjId;
            /// <summary>
            /// Exit time reported by Launcher, or DateTime.Now when the result is produced without
            /// a launch.
            /// </summary>
            public readonly DateTime Time;
            public InstallCompletedEventArgs(InstallUpgradeErrorCode errorCode, string objId, int exitCode, DateTime time)
            {
                ErrorCode = errorCode;
                ObjId = objId;
                ExitCode = exitCode;
                Time = time;
            }
        }

        /// <summary>
        /// To declare a delegate to represent a function process the install events.
        /// </summary>
        /// <param name="e"></param>
        public delegate void InstallCompletedEventHandler(InstallCompletedEventArgs e);

        /// <summary>
        /// To record a install event
        /// </summary>
        private event InstallCompletedEventHandler installCompleted;

        /// <summary>
        /// Public face of installCompleted. Handlers run synchronously inside Install for refusals
        /// and launch failures, and in InstallLaunchCompleted otherwise.
        /// </summary>
        public event InstallCompletedEventHandler InstallCompleted
        {
            add
            {
                // Each subscriber is kept; the same handler subscribed again is kept once.
                installCompleted -= value;
                installCompleted += value;
            }
            remove
            {
                installCompleted -= value;
            }
        }

        /// <summary>
        /// Busy flag for Install, created set on the first call. It is reset while the installer
        /// runs and set again when InstallLaunchCompleted runs or the launch fails.
        /// </summary>
        ManualResetEventSlim installManualResetEvent;

        /// <summary>
        /// Launches the Fixpack-B install command and returns a start code; the outcome comes later
        /// through InstallCompleted. An already installed package is refused, and so is a second
        /// call while an install is running. Each refusal also raises a FAILED event with exit code
        /// 0.
        /// </summary>
        public InstallUpgradeErrorCode Install()
        {
            // INSTALLED is checked before the busy flag is created, so a package read as installed
            // from the metadata file is refused even on the first call.
            if (fpStatus == FixpackStatus.INSTALLED)
            {
                if (installCompleted != null)
                {
                    installCompleted(new InstallCompletedEventArgs(InstallUpgradeErrorCode.FAILED,this.ObjectId,0,DateTime.Now));
                }
                return InstallUpgradeErrorCode.STARTTOINSTALLFAILED;
            }

            if (installManualResetEvent == null)
            {
                installManualResetEvent = new ManualResetEventSlim(true);
            }

            if (!installManualResetEvent.IsSet)
            {
                if (installCompleted != null)
                {
                    installCompleted(new InstallCompletedEventArgs(InstallUpgradeErrorCode.FAILED, this.ObjectId, 0, DateTime.Now));
                }
                return InstallUpgradeErrorCode.STARTTOINSTALLFAILED;
            }
            else
            {
                installManualResetEvent.Reset();

                Launcher l = new Launcher();
                // Subscribing before Launch puts the handler in place for a completion that the
                // launcher reports later.
                l.LaunchCompleted += InstallLaunchCompleted;
                //GA
                Report r = new Report();
                Analytics a = new Analytics();
                // The analytics event and the report both go out before the launch, so they are
                // sent even when Launch then fails.
                a.ALUGAReport(this.GetFixpackID(), "Fixpack-B", "Before launch", UpdaterEnvironment.GAKeyDim,UpdaterEnvironment.GAShost,UpdaterEnvironment.GASaccount);
                r.AddFPToResult(new Result(this.ObjectId, this.Guid.ToString(), this.DisplayName, this.FPBRemoteFilePath, "0",
                        "Before launch fixpack-B"));
                r.SendReport();
                // LocalExecuteCmd resolves executeCmd inside the B folder and throws if it points
                // outside it. The file list and pattern come from the B folder's fpex.xml; both
                // are empty when that file can't be read.
                Launcher.LaunchErrorCode errorCode = l.Launch(this.LocalExecuteCmd, this.GetfpbFileList(),this.GetfpbPattern(),false);

                // Only INVOKEFAILED counts as a failure to start. Any other launch code leaves the
                // task busy until InstallLaunchCompleted runs.
                if (errorCode == Launcher.LaunchErrorCode.INVOKEFAILED)
                {
                    r.AddFPToResult(new Result(this.ObjectId, this.Guid.ToString(), this.DisplayName, this.FPBRemoteFilePath, "0", "Install Launch error: INVOKEFAILED"));
                    r.SendReport();
                    installManualResetEvent.Set();
                    if (installCompleted != null)
                    {
                        installCompleted(new InstallCompletedEventArgs(InstallUpgradeErrorCode.FAILED, this.ObjectId, 0, DateTime.Now));
                    }
                    return InstallUpgradeErrorCode.STARTTOINSTALLFAILED;

                }

                return InstallUpgradeErrorCode.STARTTOINSTALLSUCCEEDED;
            }
        }

        /// <summary>
        /// This handler is triggered when a EventHandler is triggered by Launcher 
        /// </summary>
        /// <param name="e">event argument</param>
        void InstallLaunchCompleted(Launcher.LaunchCompletedEventArgs e)
        {
            // The busy flag is cleared first, whatever the outcome, so handlers of
            // installCompleted can start another install.
            installManualResetEvent.Set();

            Report r = new Report();
            // EXITSUCCEEDED means the process ran to completion, and the exit code then decides
            // the outcome. Any other launch code is passed on as FAILED, with whatever exit code
            // and time the launcher supplied.
            if (e.ErrorCode == Launcher.LaunchErrorCode.EXITSUCCEEDED)
            {
                // The exit time is kept for every completed run, including failed ones. It reaches
                // the metadata file only when SetPackageStatus is next called.
                installedTime = e.ExitTime;
                // Exit code 0 (ExecReturnCode.SUCCESS) marks the package INSTALLED and persists
                // it. From then on Install and RunPostCommand refuse it.
                if (e.ExitCode == (int)ExecReturnCode.SUCCESS)
                {
                    //GA
                    Analytics tAnalytics = new Analytics();
                    tAnalytics.ALUGAReport(this.GetFixpackID(), "Fixpack-B", "Install success", UpdaterEnvironment.GAKeyDim,UpdaterEnvironment.GAShost,UpdaterEnvironment.GASaccount);
                    r.AddFPToResult(new Result(this.ObjectId, this.Guid.ToString(), this.DisplayName, this.FPBRemoteFilePath, "0",
                        "Fixpack-B installation success"));
                    r.SendReport();
                    fpStatus = FixpackStatus.INSTALLED;
                    SetPackageStatus();
                    if (installCompleted != null)
                    {
                        installCompleted(new InstallCompletedEventArgs(InstallUpgradeErrorCode.SUCCESS, this.ObjectId, e.ExitCode, e.ExitTime));
                    }
                }
                else if (e.ExitCode == (int)ExecReturnCode.POST)
                {
                    //no Analytics for this condition
                    fpStatus = FixpackStatus.POST;
                    // Exit code 128 (ExecReturnCode.POST) stores and persists the POST status and
                    // raises a POST event. RunPostCommand is the step that can later move this
                    // status to INSTALLED.
                    SetPackageStatus();
                    if (installCompleted != null)
                    {
                        installCompleted(new InstallCompletedEventArgs(InstallUpgradeErrorCode.POST, this.ObjectId, e.ExitCode, e.ExitTime));
                    }
                }
                else
                {
                    //GA
                    Analytics tAnalytics = new Analytics();
                    // Any other exit code, such as 1, is reported as a failed installation, and
                    // fpStatus is left as it was.
                    tAnalytics.ALUGAReport(this.GetFixpackID(), "Fixpack-B", "Install failed", UpdaterEnvironment.GAKeyDim,UpdaterEnvironment.GAShost,UpdaterEnvironment.GASaccount);
                    r.AddFPToResult(new Result(this.ObjectId, this.Guid.ToString(), this.DisplayName, this.FPBRemoteFilePath, "0",
                        "Fixpack-B installation failed"));
                    r.SendReport();
                    if (installCompleted != null)
                    {
                        installCompleted(new InstallCompletedEventArgs(InstallUpgradeErrorCode.FAILED, this.ObjectId, e.ExitCode, e.ExitTime));
                    }
                }
            }
            else
            {
                if (installCompleted != null)
                {
                    installCompleted(new InstallCompletedEventArgs(InstallUpgradeErrorCode.FAILED, this.ObjectId, e.ExitCode, e.ExitTime));
                }
            }
        }



        /// <summary>
        /// These are the error codes for post install command task 
        /// </summary>
        public enum PostCommandErrorCode { SUCCESS, FAILED, STARTPOSTCOMMANDSUCCEEDED, STARTPOSTCOMMANDFAILED };
        /// <summary>
        /// PostCommandCompletedEvent class. It is raised by a Updater2 instance to notify subscriber executing post install command is completed.
        /// </summary>
        public class PostCommandCompletedEventArgs : EventArgs
        {
            /// <summary>
            /// To record the error code of the download instance.
            /// </summary>
            public readonly PostCommandErrorCode ErrorCode;
            /// <summary>
            /// Exit code of FpPost.bat, or 0 when the command was refused or failed to launch.
            /// </summary>
            public readonly int ExitCode;
            /// <summary>
            /// To store object Id for the download instance. Usually it is equal to corresponding XML element attribute objId.
            /// </summary>
            public readonly string ObjId;
            public readonly DateTime Time;
            public PostCommandCompletedEventArgs(PostCommandErrorCode errorCode, string objId, int exitCode, DateTime time)
            {
                ErrorCode = errorCode;
                ObjId = objId;
                ExitCode = exitCode;
                Time = time;
            }
        }

        /// <summary>
        /// To declare a delegate to represent a function process the post command events.
        /// </summary>
        /// <param name="e"></param>
        public delegate void PostCommandCompletedEventHandler(PostCommandCompletedEventArgs e);

        /// <summary>
        /// To record a post command event
        /// </summary>
        private event PostCommandCompletedEventHandler postCommandCompleted;

        /// <summary>
        /// The add accessor accepts a handler only while none is attached, unlike the other events.
        /// Later subscriptions are ignored until the current handler is removed.
        /// </summary>
        public event PostCommandCompletedEventHandler PostCommandCompleted
        {
            add
            {
                if (postCommandCompleted == null)//make sure only one instance exists.
                {
                    postCommandCompleted += value;
                }
            }
            remove
            {
                postCommandCompleted -= value;
            }
        }

        /// <summary>
        /// Busy flag for RunPostCommand. It follows the same convention as the other tasks: set
        /// means idle.
        /// </summary>
        ManualResetEventSlim postManualResetEvent;

        /// <summary>
        /// Runs FpPost.bat from the B folder and returns a start code; the result arrives through
        /// PostCommandCompleted. Like Install, it is refused when the package is already INSTALLED
        /// or a post command is still running, and each refusal raises FAILED with exit code 0.
        /// </summary>
        public PostCommandErrorCode RunPostCommand()
        {
            if (fpStatus == FixpackStatus.INSTALLED)
            {
                if (postCommandCompleted != null)
                {
                    postCommandCompleted(new PostCommandCompletedEventArgs(PostCommandErrorCode.FAILED, this.ObjectId, 0, DateTime.Now));
                }
                return PostCommandErrorCode.STARTPOSTCOMMANDFAILED;
            }
            if (postManualResetEvent == null)
            {
                postManualResetEvent = new ManualResetEventSlim(true);
            }

            if (!postManualResetEvent.IsSet)
            {
                if (postCommandCompleted != null)
                {
                    postCommandCompleted(new PostCommandCompletedEventArgs(PostCommandErrorCode.FAILED, this.ObjectId, 0, DateTime.Now));
                }
                return PostCommandErrorCode.STARTPOSTCOMMANDFAILED;
            }
            else
            {
                postManualResetEvent.Reset();

                Launcher l = new Launcher();
                l.LaunchCompleted += PostCommandLaunchCompleted;
                // Uses the same validation file list and pattern from the B folder's fpex.xml as
                // Install.
                Launcher.LaunchErrorCode errorCode = l.Launch(LocalExecuteCmdPost, this.GetfpbFileList(),this.GetfpbPattern(),false);
                
                if (errorCode == Launcher.LaunchErrorCode.INVOKEFAILED)
                {
                    Report r = new Report();
                    r.AddFPToResult(new Result(this.ObjectId, this.Guid.ToString(), this.DisplayName, this.FPBRemoteFilePath, "0", "RunPostCommand Launch error: INVOKEFAILED"));
                    r.SendReport();
                    postManualResetEvent.Set();
                    if (postCommandCompleted != null)
                    {
                        postCommandCompleted(new PostCommandCompletedEventArgs(PostCommandErrorCode.FAILED, this.ObjectId, 0, DateTime.Now));
                    }
                    return PostCommandErrorCode.STARTPOSTCOMMANDFAILED;
                }

                return PostCommandErrorCode.STARTPOSTCOMMANDSUCCEEDED;
            }
        }

        /// <summary>
        /// This handler is triggered when a EventHandler is triggered by Launcher 
        /// </summary>
        /// <param name="e">event argument</param>
        void PostCommandLaunchCompleted(Launcher.LaunchCompletedEventArgs e)
        {
            // Cleared before reporting, so handlers can run the post command again. This handler
            // has no cancel guard, so every completion is processed.
            postManualResetEvent.Set();
            Report r = new Report();
            // A completion report, carrying the exit code as text, is sent for every run before
            // the outcome is examined.
            r.AddFPToResult(new Result(this.objId, this.Guid.ToString(), this.DisplayName, this.FPBRemoteFilePath, e.ExitCode.ToString(), "post installation completed"));
            r.SendReport();
            if (e.ErrorCode == Launcher.LaunchErrorCode.EXITSUCCEEDED)
            {
                // Only exit code 0 promotes the package to INSTALLED and persists it. Any other
                // exit code, or a launch failure, raises FAILED and leaves fpStatus unchanged, so
                // a POST package stays POST.
                if (e.ExitCode == (int)ExecReturnCode.SUCCESS)
                {
                    fpStatus = FixpackStatus.INSTALLED;
                    SetPackageStatus();
                    if (postCommandCompleted != null)
                    {
                        postCommandCompleted(new PostCommandCompletedEventArgs(PostCommandErrorCode.SUCCESS, this.ObjectId, e.ExitCode, e.ExitTime));
                    }
                }
                else
                {
                    // failed
                    if (postCommandCompleted != null)
                    {
                        postCommandCompleted(new PostCommandCompletedEventArgs(PostCommandErrorCode.FAILED, this.ObjectId, e.ExitCode, e.ExitTime));
                    }
                }
            }
            else
            {
                if (postCommandCompleted != null)
                {
                    postCommandCompleted(new PostCommandCompletedEventArgs(PostCommandErrorCode.FAILED, this.ObjectId, e.ExitCode, e.ExitTime));
                }
            }
        }
 

        /// <summary>
        /// These are the error codes for diagnose task 
        /// </summary>
        public enum DiagnoseErrorCode { SUCCESSGOOD, SUCCESSNOTGOOD, FAILED, STARTTODIAGNOSESUCCEEDED, STARTTODIAGNOSEFAILED};

        /// <summary>
        /// DiagnoseCompletedEvent class. It is raised by a Updater2 instance to notify subscriber diagnostic is completed.
        /// </summary>
        public class DiagnoseCompletedEventArgs : EventArgs
        {
            /// <summary>
            /// To record the error code of the download instance.
            /// </summary>
            public readonly DiagnoseErrorCode ErrorCode;
            /// <summary>
            /// To store object Id for the download instance. Usually it is equal to corresponding XML element attribute objId.
            /// </summary>
            public readonly string ObjId;
            public DiagnoseCompletedEventArgs(DiagnoseErrorCode errorCode, string objId)
            {
                ErrorCode = errorCode;
                ObjId = objId;
            }
        }

        /// <summary>
        /// To declare a delegate to represent a function process the diagnose events.
        /// </summary>
        /// <param name="e"></param>
        public delegate void DiagnoseCompletedEventHandler(DiagnoseCompletedEventArgs e);

        /// <summary>
        /// To record a diagnose event
        /// </summary>
        private event DiagnoseCompletedEventHandler diagnoseCompleted;

        /// <summary>
        /// Plain add and remove, so a handler added twice is invoked twice; DownloadEvent and
        /// InstallCompleted instead keep a handler once.
        /// </summary>
        public event DiagnoseCompletedEventHandler DiagnoseCompleted
        {
            add
            {
                diagnoseCompleted += value;
            }
            remove
            {
                diagnoseCompleted -= value;
            }
        }

        /// <summary>
        /// Busy flag for Diagnostic. It stays reset across both the Fixpack-D download and the
        /// FpCheck.bat run, and is set by whichever step ends the task.
        /// </summary>
        ManualResetEventSlim diagnoseManualResetEvent;

        /// <summary>
        /// Decides whether this package should be offered, either from the cached fpStatus or by
        /// downloading Fixpack-D and running its check. Every path that ends the task synchronously
        /// sets the busy flag and raises DiagnoseCompleted before returning. The download path
        /// returns STARTTODIAGNOSESUCCEEDED and finishes later in DiagnosticDownloadEvent and
        /// DiagnosticLaunchCompleted.
        /// </summary>
        public DiagnoseErrorCode Diagnostic()
        {
            if (diagnoseManualResetEvent == null)
            {
                diagnoseManualResetEvent = new ManualResetEventSlim(true);
            }

            if (!diagnoseManualResetEvent.IsSet)
            {
                if (diagnoseCompleted != null)
                {
                    diagnoseCompleted(new DiagnoseCompletedEventArgs(DiagnoseErrorCode.FAILED,this.ObjectId));
                }
                return DiagnoseErrorCode.STARTTODIAGNOSEFAILED;
            }
            else
            {
                diagnoseManualResetEvent.Reset();
               
                // A package whose installType is not P, or whose r9 is neither 2 nor 3, is judged
                // without any download and reported as SUCCESSNOTGOOD. The return code is still
                // STARTTODIAGNOSESUCCEEDED.
                if(this.InstallType == InstallTypeEnum.UNKNOWN || this.R9 == R9TypeEnum.UNSUPPORTED)
                {
                    diagnoseManualResetEvent.Set();
                    if (diagnoseCompleted != null)
                    {
                        diagnoseCompleted(new DiagnoseCompletedEventArgs(DiagnoseErrorCode.SUCCESSNOTGOOD,this.ObjectId));
                    }
                    return DiagnoseErrorCode.STARTTODIAGNOSESUCCEEDED;
                }
                
                // Any status other than START means an earlier result was recorded, so the cached
                // status is used instead of downloading again.
                if(this.fpStatus != FixpackStatus.START)
                {
                    // The cached result counts as good only if the package is GOOD, still
                    // presented and not hidden. For example, GOOD with isHidden true, or any
                    // INSTALLED package, yields SUCCESSNOTGOOD.
                    if (this.fpStatus == FixpackStatus.GOOD && this.IsPresented == true && this.IsHidden == false)
                    {
                         diagnoseManualResetEvent.Set();
                    if (diagnoseCompleted != null)
                    {
                        diagnoseCompleted(new DiagnoseCompletedEventArgs(DiagnoseErrorCode.SUCCESSGOOD, this.ObjectId));
                    }
                    return DiagnoseErrorCode.STARTTODIAGNOSESUCCEEDED;
                    }
                    else
                    {
                        diagnoseManualResetEvent.Set();
                    if (diagnoseCompleted != null)
                    {
                        diagnoseCompleted(new DiagnoseCompletedEventArgs(DiagnoseErrorCode.SUCCESSNOTGOOD,this.ObjectId));
                    }
                    return DiagnoseErrorCode.STARTTODIAGNOSESUCCEEDED;
                    }
                }
                // A new DownloadMgr is used for each diagnosis. Its callbacks go to
                // DiagnosticDownloadEvent, not DownloadEventFunc, so DownloadEvent subscribers see
                // nothing of the D download.
                DownloadMgr tDownloadMgr = new DownloadMgr();
                tDownloadMgr.DownloadEvent += DiagnosticDownloadEvent;
                // The Fixpack-D URL carries no SN or version query, unlike the Fixpack-B URL built
                // in Download.
                string downloadUrl = this.FPDRemoteFilePath;
                // Queued into the D folder; DiagnosticDownloadEvent continues the task when the
                // manager calls back.
                int errorCode = tDownloadMgr.DownloadQueue(downloadUrl, this.FPDLocalDirPath);
                if (errorCode != 0)//DownloadQueue failed
                {
                    Report r = new Report();
                    r.AddFPToResult(new Result(this.ObjectId, this.Guid.ToString(), this.DisplayName, this.FPDRemoteFilePath, "0", "Diagnostic BITS error: DownloadQueue"));
                    r.SendReport();
                    diagnoseManualResetEvent.Set();
                    if (diagnoseCompleted != null)
                    {
                        diagnoseCompleted(new DiagnoseCompletedEventArgs(DiagnoseErrorCode.FAILED, this.ObjectId));
                    }
                    return DiagnoseErrorCode.STARTTODIAGNOSEFAILED;
                }
        
                return DiagnoseErrorCode.STARTTODIAGNOSESUCCEEDED;
            }
        }

        /// <summary>
        /// Cancle a download task.
        /// </summary>
        public void CancelDiagnostic()
        {
            // Nothing to cancel if Diagnostic was never called.
            if (diagnoseManualResetEvent == null)
            {
                return;
            }
            DownloadMgr tDownloadMgr = new DownloadMgr();
            // Only the transfer is cancelled here. A FpCheck.bat run that has already started is
            // left to finish, and setting the event below makes DiagnosticLaunchCompleted discard
            // its result.
            tDownloadMgr.CancelDownload(this.FPDRemoteFilePath, this.FPDLocalDirPath);
            diagnoseManualResetEvent.Set();
        }

        /// <summary>
        /// This handler is triggered when a EventHandler is triggered by BITS 
        /// </summary>
        /// <param name="e">event argument</param>
        void DiagnosticDownloadEvent(DownloadMgr.NotifyMgrArgs e)
        {
            // Progress callbacks are ignored before the cancel check, so no progress is reported
            // for the diagnostic download.
            if (e.statusCode == DownloadMgr.DownloadMgrReturnCode.TRANSFERRING)
            {
                return;
            }
            
            if (diagnoseManualResetEvent.IsSet)//the task is canceled 
            {
                return;
            }
            
            Report r = new Report();

            // A transfer error ends the task as FAILED. Every other status that is not progress,
            // not only completion, goes on to the check below.
            if (e.statusCode == DownloadMgr.DownloadMgrReturnCode.ERROR)
            {
                r.AddFPToResult(new Result(this.ObjectId, this.Guid.ToString(), this.DisplayName, this.FPDRemoteFilePath, "0", "Diagnostic BITS error: Callback"));
                r.SendReport();
                diagnoseManualResetEvent.Set();
                if (diagnoseCompleted != null)
                {
                    diagnoseCompleted(new DiagnoseCompletedEventArgs(DiagnoseErrorCode.FAILED,this.ObjectId));
                }
                return;
            }

            // IsSelfUpgrade reads the fpex.xml that the download placed in the D folder, and
            // returns false when that file can't be loaded.
            if (IsSelfUpgrade())
            {
                //create b.aluurl
                try
                {
                    // Writes the Fixpack-B URL into b.aluurl in the D folder, replacing any
                    // earlier copy, before the check below is launched.
                    StreamWriter file = new StreamWriter(Path.Combine(FPDLocalDirPath, "b.aluurl"), false, Encoding.UTF8);
                    file.WriteLine(this.FPBRemoteFilePath);
                    file.Close();
                }
                catch (Exception ex)
                {
                    // A failure to write the file is logged, and the check is launched anyway.
                    LogtoFile.WriteLog("", (int)LogLevel.ERROR, ex.ToString(), "");
                }
            }

            Launcher l = new Launcher();
            l.LaunchCompleted += DiagnosticLaunchCompleted;
            
            //GA
            Analytics tAnalytics = new Analytics();
            // The fixpack ID comes from FixpackInfo.xml in the D folder, or is the fallback ID
            // when that file can't be read.
            tAnalytics.ALUGAReport(this.GetFixpackID(), "Fixpack-D",  "Before launch", UpdaterEnvironment.GAKeyDim,UpdaterEnvironment.GAShost,UpdaterEnvironment.GASaccount);
            r.AddFPToResult(new Result(this.ObjectId,this.Guid.ToString(),this.DisplayName,this.FPDRemoteFilePath,"0", "Before launch fixpack-D"));
            r.SendReport();
          
            // Runs FpCheck.bat from the D folder with the D folder's validation list and pattern.
            // On INVOKEFAILED the task ends as FAILED. On any other launch code it stays busy
            // until DiagnosticLaunchCompleted runs.
            if (l.Launch(this.LocalExecuteCmdD, this.GetfpdFileList(),this.GetfpdPattern(),false) == Launcher.LaunchErrorCode.INVOKEFAILED)
            {
                r.AddFPToResult(new Result(this.ObjectId, this.Guid.ToString(), this.DisplayName, this.FPDRemoteFilePath, "0", "Diagnostic Launch error: INVOKEFAILED"));
                r.SendReport();
                diagnoseManualResetEvent.Set();
                if (diagnoseCompleted != null)
                {
                    diagnoseCompleted(new DiagnoseCompletedEventArgs(DiagnoseErrorCode.FAILED, this.ObjectId));
                }
            }
        }
        /// <summary>
        /// Turns the FpCheck.bat result into fpStatus and a DiagnoseCompleted event. For the forced
        /// two-phase r9 value it also starts the silent download-and-install chain.
        /// </summary>
        void DiagnosticLaunchCompleted(Launcher.LaunchCompletedEventArgs e)
        {  
            if (diagnoseManualResetEvent.IsSet) // the event is already canceled.
            {
                return;
            }
            // Marks the task idle before any handler runs, so subscribers can diagnose again.
            diagnoseManualResetEvent.Set();
            if (e.ErrorCode == Launcher.LaunchErrorCode.EXITSUCCEEDED)
            {
                Report r = new Report();
                if (e.ExitCode == 0)//upgrade needed
                {
                    //GA
                    Analytics tAnalytics = new Analytics();
                    tAnalytics.ALUGAReport(this.GetFixpackID(), "Fixpack-D",  "Need update", UpdaterEnvironment.GAKeyDim,UpdaterEnvironment.GAShost,UpdaterEnvironment.GASaccount);
                    r.AddFPToResult(new Result(this.ObjectId, this.Guid.ToString(), this.DisplayName, this.FPDRemoteFilePath, "0", 
                        "After diagnosing fixpack-D: need update"));
                    r.SendReport();
                    // GOOD is set in memory here and persisted by one of the SetPackageStatus
                    // calls below.
                    fpStatus = FixpackStatus.GOOD;
                    // R9 gives TWOPHASEFORCE when r9 is 3. Such a package is taken out of
                    // presentation and fetched and installed without the user, and subscribers
                    // receive SUCCESSNOTGOOD rather than SUCCESSGOOD.
                    if (this.R9 == R9TypeEnum.TWOPHASEFORCE)
                    {
                        //presented -> false
                        this.isPresented = false;
                        SetPackageStatus();
                       if (this.fpStatus != FixpackStatus.INSTALLED)
                       {
                            // do silently and forcely .
                            DownloadEvent +=SilentForceDownloadEvent;
                            // Download returns at once, and SilentForceDownloadEvent calls Install
                            // when COMPLETED arrives. DownloadEvent's add removes the handler
                            // first, so repeated diagnoses keep a single subscription. If a
                            // download is already running, Download refuses and raises ERROR
                            // instead.
                            this.Download();
                       }
                        if (diagnoseCompleted != null)
                        {
                            diagnoseCompleted(new DiagnoseCompletedEventArgs(DiagnoseErrorCode.SUCCESSNOTGOOD, this.ObjectId));
                        }
                    }
                    else
                    {
                        // For r9 value 2 the package stays presented and is reported as
                        // SUCCESSGOOD; no download is started by this code in that case.
                        SetPackageStatus();
                        if (diagnoseCompleted != null)
                        {
                            diagnoseCompleted(new DiagnoseCompletedEventArgs(DiagnoseErrorCode.SUCCESSGOOD, this.ObjectId));
                        }
                    }
                }
                else
                {
                    //GA
                    Analytics tAnalytics = new Analytics();
                    // A non-zero exit code means no update is needed. The package becomes NOTGOOD
                    // and is no longer presented, and both changes are persisted.
                    tAnalytics.ALUGAReport(this.GetFixpackID(), "Fixpack-D",  "Don't need update", UpdaterEnvironment.GAKeyDim,UpdaterEnvironment.GAShost,UpdaterEnvironment.GASaccount);
                    r.AddFPToResult(new Result(this.ObjectId, this.Guid.ToString(), this.DisplayName, this.FPDRemoteFilePath, "0", "After diagnosing fixpack-D: don't need update"));
                    r.SendReport();
                    fpStatus = FixpackStatus.NOTGOOD;
                    isPresented = false;
                    SetPackageStatus();
                    if (diagnoseCompleted != null)
                    {
                        diagnoseCompleted(new DiagnoseCompletedEventArgs(DiagnoseErrorCode.SUCCESSNOTGOOD,this.ObjectId));
                    }
                }
            }
            else
            {
                //GA
                Analytics tAnalytics = new Analytics();
                // When FpCheck.bat did not run to completion, the task ends as FAILED and fpStatus
                // stays as it was. isPresented is cleared only in memory until the next
                // SetPackageStatus call writes it.
                tAnalytics.ALUGAReport(this.GetFixpackID(), "Fixpack-D",  "Failed", UpdaterEnvironment.GAKeyDim,UpdaterEnvironment.GAShost,UpdaterEnvironment.GASaccount);
                Report r = new Report();
                r.AddFPToResult(new Result(this.objId, this.Guid.ToString(), this.DisplayName, this.FPDRemoteFilePath, e.ExitCode.ToString(), "fpd diagnose failed"));
                r.SendReport();
                isPresented = false;
                if (diagnoseCompleted != null)
                {
                    diagnoseCompleted(new DiagnoseCompletedEventArgs(DiagnoseErrorCode.FAILED, this.ObjectId));
                }
            }
        }
        /// <summary>
        /// Stays subscribed after it fires, so any later COMPLETED download of this item also
        /// triggers Install; Install itself refuses a package that is already INSTALLED. ERROR and
        /// TRANSFERRING are ignored.
        /// </summary>
        private void SilentForceDownloadEvent(DownloadEventArgs e)
        {
            if (e.ErrorCode == DownloadUpgradeErrorCode.COMPLETED)
            {
                this.Install();
            }
        }

        /// <summary>
        /// Writes this item's status into the node whose objId attribute matches, in one
        /// load-modify-save of the metadata file. A new node receives every descriptive attribute
        /// plus the five status elements. For an existing node only the five status element texts
        /// are replaced, and its attributes are kept as stored.
        /// </summary>
        private void SetPackageStatus()
        {
            // XmlMutex surrounds every load and save of the metadata file in this class, so two
            // items saving at once don't overwrite each other's changes.
            UpdaterEnvironment.XmlMutex.WaitOne();
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(UpdaterEnvironment.UpdaterMetaFilePath);
                // If /updater2/packages is absent, root is null, and the resulting exception is
                // logged without saving.
                XmlNode root = doc.SelectSingleNode("/updater2/packages");
                // The leading // makes XPath search the whole document, not only under root, and
                // the first node with this objId is used.
                XmlNode current = root.SelectSingleNode("//node[@objId='" + this.objId + "']");
                if (current == null)
                {
                    //create a new one
                    current = doc.CreateElement("node");

                    XmlAttribute objIdAttribute = doc.CreateAttribute("objId");
                    objIdAttribute.Value = objId;
                    current.Attributes.Append(objIdAttribute);

                    XmlAttribute versionAttribute = doc.CreateAttribute("version");
                    versionAttribute.Value = this.version;
                    current.Attributes.Append(versionAttribute);

                    XmlAttribute installFileAttribute = doc.CreateAttribute("installFile");
                    installFileAttribute.Value = this.installFile;
                    current.Attributes.Append(installFileAttribute);

                    XmlAttribute fileSizeAttribute = doc.CreateAttribute("fileSize");
                    fileSizeAttribute.Value = this.fileSize;
                    current.Attributes.Append(fileSizeAttribute);

                    XmlAttribute rebootAttribute = doc.CreateAttribute("reboot");
                    rebootAttribute.Value = this.reboot;
                    current.Attributes.Append(rebootAttribute);

                    XmlAttribute upgradeClassAttribute = doc.CreateAttribute("upgradeClass");
                    upgradeClassAttribute.Value = this.upgradeClass;
                    current.Attributes.Append(upgradeClassAttribute);

                    XmlAttribute displayAttribute = doc.CreateAttribute("displayName");
                    displayAttribute.Value = this.displayName;
                    current.Attributes.Append(displayAttribute);

                    XmlAttribute executeCmdAttribute = doc.CreateAttribute("executeCmd");
                    executeCmdAttribute.Value = this.executeCmd;
                    current.Attributes.Append(executeCmdAttribute);

                    XmlAttribute publisherAttribute = doc.CreateAttribute("publisher");
                    publisherAttribute.Value = this.publisher;
                    current.Attributes.Append(publisherAttribute);

                    XmlAttribute descriptionAttribute = doc.CreateAttribute("desctiption");
                    descriptionAttribute.Value = this.description;
                    current.Attributes.Append(descriptionAttribute);

                    XmlAttribute guidAttribute = doc.CreateAttribute("guid");
                    guidAttribute.Value = this.guid;
                    current.Attributes.Append(guidAttribute);

                    XmlAttribute installTypeAttribute = doc.CreateAttribute("installType");
                    installTypeAttribute.Value = this.installType;
                    current.Attributes.Append(installTypeAttribute);

                    XmlAttribute fileIdAttribute = doc.CreateAttribute("fileId");
                    fileIdAttribute.Value = this.fileId;
                    current.Attributes.Append(fileIdAttribute);

                    XmlAttribute roAttribute = doc.CreateAttribute("ro");
                    roAttribute.Value = this.ro;
                    current.Attributes.Append(roAttribute);

                    XmlAttribute raAttribute = doc.CreateAttribute("ra");
                    raAttribute.Value = this.ra;
                    current.Attributes.Append(raAttribute);

                    XmlAttribute r2Attribute = doc.CreateAttribute("r2");
                    r2Attribute.Value = this.r2;
                    current.Attributes.Append(r2Attribute);

                    XmlAttribute r3Attribute = doc.CreateAttribute("r3");
                    r3Attribute.Value = this.r3;
                    current.Attributes.Append(r3Attribute);

                    XmlAttribute r4Attribute = doc.CreateAttribute("r4");
                    r4Attribute.Value = this.r4;
                    current.Attributes.Append(r4Attribute);

                    XmlAttribute r5Attribute = doc.CreateAttribute("r5");
                    r5Attribute.Value = this.r5;
                    current.Attributes.Append(r5Attribute);

                    XmlAttribute r6Attribute = doc.CreateAttribute("r6");
                    r6Attribute.Value = this.r6;
                    current.Attributes.Append(r6Attribute);

                    XmlAttribute r7Attribute = doc.CreateAttribute("r7");
                    r7Attribute.Value = this.r7;
                    current.Attributes.Append(r7Attribute);

                    XmlAttribute r8Attribute = doc.CreateAttribute("r8");
                    r8Attribute.Value = this.r8;
                    current.Attributes.Append(r8Attribute);

                    XmlAttribute r9Attribute = doc.CreateAttribute("r9");
                    r9Attribute.Value = this.r9;
                    current.Attributes.Append(r9Attribute);

                    // DateTime.MinValue, the default that GetPackageStatus starts from, is stored
                    // as empty text. Any other time is written in the round-trip o format, which
                    // DateTime.Parse reads back.
                    string installedTimeString = this.installedTime == DateTime.MinValue ? string.Empty : this.installedTime.ToString("o");
                    XmlNode installedTime = doc.CreateElement("installedTime");
                    XmlText installedTimeText = doc.CreateTextNode(installedTimeString);
                    installedTime.AppendChild(installedTimeText);

                    XmlNode isPresentedTag = doc.CreateElement("isPresented");
                    // bool.ToString writes True or False, the forms bool.Parse accepts when the
                    // value is read back.
                    XmlText isPresentedText = doc.CreateTextNode(this.isPresented.ToString());
                    isPresentedTag.AppendChild(isPresentedText);

                    XmlNode isHiddenTag = doc.CreateElement("isHidden");
                    XmlText isHiddenText = doc.CreateTextNode(isHidden.ToString());
                    isHiddenTag.AppendChild(isHiddenText);

                    XmlNode currentIgnoreTimesTag = doc.CreateElement("currentIgnoreTimes");
                    XmlText currentIgnoreTimesText = doc.CreateTextNode(currentIgnoreTimes.ToString());
                    currentIgnoreTimesTag.AppendChild(currentIgnoreTimesText);

                    // The element is named fpStauts and the attribute above desctiption.
                    // GetPackageStatus reads the same names, so a rename must be made in both
                    // methods.
                    XmlNode fpStatusTag = doc.CreateElement("fpStauts");
                    // The F format writes the member name, for example INSTALLED, which
                    // Enum.TryParse reads back.
                    XmlText fpStatusText = doc.CreateTextNode(this.fpStatus.ToString("F"));
                    fpStatusTag.AppendChild(fpStatusText);

                    current.AppendChild(installedTime);
                    current.AppendChild(isPresentedTag);
                    current.AppendChild(isHiddenTag);
                    current.AppendChild(currentIgnoreTimesTag);
                    current.AppendChild(fpStatusTag);

                    // The new node is appended under root, so the objId search above finds it on
                    // the next call.
                    root.AppendChild(current);
                }
                else
                {
                    //write to it
                    string installedTimeString = this.installedTime == DateTime.MinValue ? string.Empty : this.installedTime.ToString("o");
                    // These lookups expect all five elements to exist. If one is missing, the
                    // exception is caught and logged and the file is not saved.
                    current.SelectSingleNode("installedTime").InnerText = installedTimeString;
                    current.SelectSingleNode("isPresented").InnerText = this.isPresented.ToString();
                    current.SelectSingleNode("isHidden").InnerText = this.isHidden.ToString();
                    current.SelectSingleNode("currentIgnoreTimes").InnerText = this.currentIgnoreTimes.ToString();
                    current.SelectSingleNode("fpStauts").InnerText = this.fpStatus.ToString("F");
                }
                // Reached only when every step above succeeded; any exception skips the save.
                doc.Save(UpdaterEnvironment.UpdaterMetaFilePath);
            }
            catch (Exception e)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, e.ToString(), "");
            }
            // The catch above handles every Exception, so the release is reached after both the
            // saving path and the failing path.
            UpdaterEnvironment.XmlMutex.ReleaseMutex();
        }

        /// <summary>
        /// Loads this item's stored state at construction. Status fields are reset to defaults
        /// first, so a missing file, root or node leaves a fresh item: presented, not hidden, no
        /// install time, zero ignores and START.
        /// </summary>
        private void GetPackageStatus()
        {
            this.isPresented = true;
            this.isHidden = false;
            this.installedTime = DateTime.MinValue;
            this.currentIgnoreTimes = 0;
            this.fpStatus = FixpackStatus.START;

            UpdaterEnvironment.XmlMutex.WaitOne();
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(UpdaterEnvironment.UpdaterMetaFilePath);
                XmlNode root = doc.SelectSingleNode("/updater2/packages");
                // Same whole-document search by objId as in SetPackageStatus.
                XmlNode current = root.SelectSingleNode("//node[@objId='" + this.objId + "']");
                if (current != null)
                {
                    XmlAttribute attribut;
                    attribut = current.Attributes["version"];
                    // Values passed to the constructor win, and stored attributes only fill fields
                    // that were null or empty. If a stored attribute is absent, its Value access
                    // throws and the outer catch logs it, skipping the remaining attributes and
                    // all status elements.
                    if (this.version == null || this.version == string.Empty)
                    {
                        this.version = attribut.Value;
                    }
                    attribut = current.Attributes["installFile"];
                    if (this.installFile == null || this.installFile == string.Empty)
                    {
                        this.installFile = attribut.Value;
                    }
                    attribut = current.Attributes["fileSize"];
                    if (this.fileSize == null || this.fileSize == string.Empty)
                    {
                        this.fileSize = attribut.Value;
                    }
                    attribut = current.Attributes["reboot"];
                    if (this.reboot == null || this.reboot == string.Empty)
                    {
                        this.reboot = attribut.Value;
                    }
                    attribut = current.Attributes["upgradeClass"];
                    if (this.upgradeClass == null || this.upgradeClass == string.Empty)
                    {
                        this.upgradeClass = attribut.Value;
                    }
                    attribut = current.Attributes["displayName"];
                    if (this.displayName == null || this.displayName == string.Empty)
                    {
                        this.displayName = attribut.Value;
                    }
                    attribut = current.Attributes["executeCmd"];
                    if (this.executeCmd == null || this.executeCmd == string.Empty)
                    {
                        this.executeCmd = attribut.Value;
                    }
                    attribut = current.Attributes["publisher"];
                    if (this.publisher == null || this.publisher == string.Empty)
                    {
                        this.publisher = attribut.Value;
                    }
                    attribut = current.Attributes["desctiption"];
                    if (this.description == null || this.description == string.Empty)
                    {
                        this.description = attribut.Value;
                    }
                    attribut = current.Attributes["guid"];
                    if (this.guid == null || this.guid == string.Empty)
                    {
                        this.guid = attribut.Value;
                    }
                    attribut = current.Attributes["installType"];
                    if (this.installType == null || this.installType == string.Empty)
                    {
                        this.installType = attribut.Value;
                    }
                    attribut = current.Attributes["fileId"];
                    if (this.fileId == null || this.fileId == string.Empty)
                    {
                        this.fileId = attribut.Value;
                    }
                    attribut = current.Attributes["ro"];
                    if (this.ro == null || this.ro == string.Empty)
                    {
                        this.ro = attribut.Value;
                    }
                    attribut = current.Attributes["ra"];
                    if (this.ra == null || this.ra == string.Empty)
                    {
                        this.ra = attribut.Value;
                    }
                    attribut = current.Attributes["r2"];
                    if (this.r2 == null || this.r2 == string.Empty)
                    {
                        this.r2 = attribut.Value;
                    }
                    attribut = current.Attributes["r3"];
                    if (this.r3 == null || this.r3 == string.Empty)
                    {
                        this.r3 = attribut.Value;
                    }
                    attribut = current.Attributes["r4"];
                    if (this.r4 == null || this.r4 == string.Empty)
                    {
                        this.r4 = attribut.Value;
                    }
                    attribut = current.Attributes["r5"];
                    if (this.r5 == null || this.r5 == string.Empty)
                    {
                        this.r5 = attribut.Value;
                    }
                    attribut = current.Attributes["r6"];
                    if (this.r6 == null || this.r6 == string.Empty)
                    {
                        this.r6 = attribut.Value;
                    }
                    attribut = current.Attributes["r7"];
                    if (this.r7 == null || this.r7 == string.Empty)
                    {
                        this.r7 = attribut.Value;
                    }
                    attribut = current.Attributes["r8"];
                    if (this.r8 == null || this.r8 == string.Empty)
                    {
                        this.r8 = attribut.Value;
                    }
                    attribut = current.Attributes["r9"];
                    if (this.r9 == null || this.r9 == string.Empty)
                    {
                        this.r9 = attribut.Value;
                    }

                    // Each status element is parsed in its own try, so one bad or missing value
                    // keeps its default without stopping the others.
                    try
                    {
                       // The empty text stored for DateTime.MinValue fails to parse, which leaves
                       // installedTime at MinValue.
                       this.installedTime = DateTime.Parse(current.SelectSingleNode("installedTime").InnerText);
                        }
                    catch
                    { }
                       try
                       {
                          this.isPresented = bool.Parse(current.SelectSingleNode("isPresented").InnerText);
                        }
                       catch
                       { }
                    
                       try
                       {
                          this.isHidden = bool.Parse(current.SelectSingleNode("isHidden").InnerText);
                       }
                       catch
                       { }
                       try
                       {
                         this.currentIgnoreTimes = Int32.Parse(current.SelectSingleNode("currentIgnoreTimes").InnerText);
                       }
                       catch
                       { }
                       try
                       {
                         // Enum.TryParse does not throw on unknown text but sets fpStatus to its
                         // default, START. The try only guards against a missing element.
                         Enum.TryParse(current.SelectSingleNode("fpStauts").InnerText, out fpStatus);
                       }
                       catch
                       { }


                }
            }
            catch (Exception e)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, e.ToString(), "");
            }
            UpdaterEnvironment.XmlMutex.ReleaseMutex();
        }

        /// <summary>
        /// To destruct the object. To make sure all the running task is cancled before destructing.
        /// </summary>
        ~UpgradeItem()
        {
            if (diagnoseManualResetEvent != null) diagnoseManualResetEvent.Wait();
            if (installManualResetEvent != null) installManualResetEvent.Wait();
            if (postManualResetEvent != null) postManualResetEvent.Wait(); 
        }

        /// <summary>
        /// Construct a new object
        /// </summary>
        /// <param name="objId">objId attribute of XML node</param>
        /// <param name="fileId">fileId attribute of XML node</param>
        /// <param name="version">version attribute of XML node</param>
        /// <param name="installFile">installFile attribute of XML node</param>
        /// <param name="fileSize">fileSize attribute of XML node</param>
        /// <param name="reboot">reboot attribute of XML node</param>
        /// <param name="upgradeClass">upgradeClass attribute of XML node</param>
        /// <param name="displayName">displayName attribute of XML node</param>
        /// <param name="executeCmd">executeCmd attribute of XML node</param>
        /// <param name="publisher">publisher attribute of XML node</param>
        /// <param name="description">desctiption attribute of XML node</param>
        /// <param name="guid">guid attribute of XML node</param>
        /// <param name="installType">installType attribute of XML node</param>
        /// <param name="ro">ro attribute of XML node</param>
        /// <param name="ra">ra attribute of XML node</param>
        /// <param name="r2">r2 attribute of XML node</param>
        /// <param name="r3">r3 attribute of XML node</param>
        /// <param name="r4">r4 attribute of XML node</param>
        /// <param name="r5">r5 attribute of XML node</param>
        /// <param name="r6">r6 attribute of XML node</param>
        /// <param name="r7">r7 attribute of XML node</param>
        /// <param name="r8">r8 attribute of XML node</param>
        /// <param name="r9">r9 attribute of XML node</param>
        public UpgradeItem(
            string objId,
            string fileId = null, string version = null, string installFile = null, string fileSize = null, string reboot = null, string upgradeClass = null,
            string displayName = null, string executeCmd = null, string publisher = null, string description = null, string guid = null, string installType = null,
            string ro = null, string ra = null, string r2 = null, string r3 = null, string r4 = null, string r5 = null, string r6 = null, string r7 = null,
            string r8 = null, string r9 = null
            )
        {
            // Only a null or empty objId is refused; a whitespace objId passes here but trims to
            // empty in ObjectId. Construction also calls GetPackageStatus, so it reads the
            // metadata file and waits on XmlMutex.
            if (objId == null || objId == string.Empty)
            {
                throw new Exception("The objId can't be null or empty");
            }
            // objId must not be null or empty
            this.objId = objId;

            // null or empty is allowed for remains fields
            this.version = version;
            this.installFile = installFile;
            this.fileSize = fileSize;
            this.reboot = reboot;
            this.upgradeClass = upgradeClass;
            this.displayName = displayName;
            this.executeCmd = executeCmd;
            this.publisher = publisher;
            this.description = description;
            this.guid = guid;
            this.installType = installType;
            this.fileId = fileId;
            this.ro = ro;
            this.ra = ra;
            this.r2 = r2;
            this.r3 = r3;
            this.r4 = r4;
            this.r5 = r5;
            this.r6 = r6;
            this.r7 = r7;
            this.r8 = r8;
            this.r9 = r9;

            // package satus
            this.GetPackageStatus();
        }

        //-------------------------------------------------------------
        // The following are the properties below to get upgrade item 
        //-------------------------------------------------------------

        private string objId;
        /// <summary>
        /// Raw attribute strings, as given to the constructor or filled in from the metadata file;
        /// any of them may be null. The public getters turn null into empty and return trimmed
        /// text, while SetPackageStatus writes the raw values.
        /// </summary>
        private string fileId;
        private string ro;
        private string ra;
        private string r2;
        private string r3;
        private string r4;
        private string r5;
        private string r6;
        private string r7;
        private string r8;
        private string r9;
        private string version;
        private string installFile;
        private string fileSize;
        private string reboot;
        private string upgradeClass;
        private string displayName;
        private string executeCmd;
        private string publisher;
        private string description;
        private string guid;
        private string installType;

        /// <summary> 
        /// to get ObjectId record the upgrade item object Id .
        /// </summary>
        public string ObjectId
        {
            // Turns a null objId into empty and returns it trimmed. Paths and the XPath lookups
            // use the untrimmed field instead.
            get
            {
                // objId can't be null or empty 
                if (objId == null)
                {
                    objId = string.Empty;
                }
                return objId.Trim();
            }
        }

        /// <summary> 
        /// to get FileId record the upgrade file Id .
        /// </summary>
        public string FileId
        {
            get
            {
                if (fileId == null)
                {
                    fileId = string.Empty;
                }
                return fileId.Trim();
            }
        }

        /// <summary> 
        /// to get RO
        /// </summary>
        public string RO
        {
            // RO and the getters after it follow one pattern: null is stored back as empty, and
            // the trimmed text is returned.
            get
            {
                if (ro == null)
                {
                    ro = string.Empty;
                }
                return ro.Trim();
            }
        }
        /// <summary> 
        /// to get RA
        /// </summary>
        public string RA
        {
            get
            {
                if (ra == null)
                {
                    ra = string.Empty;
                }
                return ra.Trim();
            }
        }
        /// <summary> 
        /// to get R2
        /// </summary>
        public string R2
        {
            get
            {
                if (r2 == null)
                {
                    r2 = string.Empty;
                }
                return r2.Trim();
            }
        }
        /// <summary> 
        /// to get R3
        /// </summary>
        public string R3
        {
            get
            {
                if (r3 == null)
                {
                    r3 = string.Empty;
                }
                return r3.Trim();
            }
        }
        /// <summary> 
        /// to get R4
        /// </summary>
        public string R4
        {
            get
            {
                if (r4 == null)
                {
                    r4 = string.Empty;
                }
                return r4.Trim();
            }
        }
        /// <summary> 
        /// to get R5
        /// </summary>
        public string R5
        {
            get
            {
                if (r5 == null)
                {
                    r5 = string.Empty;
                }
                return r5.Trim();
            }
        }
        /// <summary> 
        /// to get R6
        /// </summary>
        public string R6
        {
            get
            {
                if (r6 == null)
                {
                    r6 = string.Empty;
                }
                return r6.Trim();
            }
        }
        /// <summary> 
        /// to get R7
        /// </summary>
        public string R7
        {
            get
            {
                if (r7 == null)
                {
                    r7 = string.Empty;
                }
                return r7.Trim();
            }
        }
        /// <summary> 
        /// to get R8
        /// </summary>
        public string R8
        {
            get
            {
                if (r8 == null)
                {
                    r8 = string.Empty;
                }
                return r8.Trim();
            }
        }
        /// <summary> 
        /// to get R9
        /// </summary>
        public enum R9TypeEnum { UNSUPPORTED=0 ,TWOPHASENOTFORCE=1, TWOPHASEFORCE=2 }
        /// <summary>
        /// Maps the trimmed r9 text: 2 gives TWOPHASENOTFORCE and 3 gives TWOPHASEFORCE. Anything
        /// else, including empty or 1, gives UNSUPPORTED.
        /// </summary>
        public R9TypeEnum R9
        {
            get
            {
                R9TypeEnum value = R9TypeEnum.UNSUPPORTED;
                if (r9== null)
                {
                    r9 = string.Empty;
                }
                switch (r9.Trim())
                {
                    case "2":
                        value = R9TypeEnum.TWOPHASENOTFORCE;
                        break;
                    case "3":
                        value = R9TypeEnum.TWOPHASEFORCE;
                        break;
                    default:
                        break;
                }
                return value;
            }
        }
        /// <summary> 
        /// to get Version record all the upgrade versions in the upgrade item .
        /// </summary>
        public string Version
        {
            // Appended to the Fixpack-B download URL as the VER value.
            get
            {
                if (version == null)
                {
                    version = string.Empty;
                }
                return version.Trim();
            }
        }

        /// <summary> 
        /// to get InstallFile record all the upgrade file names in the upgrade item .
        /// </summary>
        public string InstallFile
        {
            get
            {
                if (installFile == null)
                {
                    installFile = string.Empty;
                }
                return installFile.Trim();
            }
        }

        /// <summary> 
        /// to get the total file size of the upgrade file . 
        /// </summary>
        public UInt32 FileSize
        {
            // Parses the trimmed fileSize as an unsigned 32-bit number. Null, empty, non-numeric
            // or negative text, and values above 4294967295, are logged and give 0.
            get
            {
                UInt32 fileSizeInteger = 0;
                try
                {
                    if (fileSize == null)
                    {
                        fileSize = string.Empty;
                    }
                    fileSizeInteger = UInt32.Parse(fileSize.Trim());
                }
                catch (Exception e)
                {
                    LogtoFile.WriteLog("", (int)LogLevel.ERROR, e.ToString(), "");
                    fileSizeInteger = 0;
                }
                return fileSizeInteger;
            }
        }

        /// <summary>
        /// Stored in the metadata file by member name, with START as the default when nothing is
        /// stored. Diagnosis sets GOOD and NOTGOOD; installation and the post command set INSTALLED
        /// and POST.
        /// </summary>
        public enum FixpackStatus { START = 0, GOOD = 1, NOTGOOD = 2, INSTALLED = 3, POST = 4 };
        public enum RebootTypeEnum { NONEED = 0, REBOOT = 1, SHUTDOWN = 2 };
        /// <summary> 
        /// to get the reboot type.
        /// </summary>
        public RebootTypeEnum Reboot
        {
            // A true Shutdown flag in the D folder's fpex.xml takes precedence. Otherwise only the
            // exact text Y, after trimming and case-sensitive, gives REBOOT. For example, reboot y
            // with no Shutdown flag gives NONEED.
            get
            {
                if (reboot == null)
                {
                    reboot = string.Empty;
                }

                if(GetFPShutdown())
                {
                    return RebootTypeEnum.SHUTDOWN;
                }
                else if (reboot.Trim() == "Y")
                {
                    return RebootTypeEnum.REBOOT;
                }
                else
                {
                    return RebootTypeEnum.NONEED;
                }
            }
        }
        /// <summary> 
        /// to UpgradeClass .
        /// </summary>
        public string UpgradeClass
        {
            get
            {
                if (upgradeClass == null)
                {
                    upgradeClass = string.Empty;
                }
                return upgradeClass.Trim();
            }
        }

        /// <summary> 
        /// to get DisplayName .
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (displayName == null)
                {
                    displayName = string.Empty;
                }
                return displayName.Trim();
            }
        }

        /// <summary> 
        /// to get ExecuteCmd .
        /// </summary>
        public string ExecuteCmd
        {
            get
            {
                if (executeCmd == null)
                {
                    executeCmd = string.Empty;
                }
                return executeCmd.Trim();
            }
        }

        /// <summary> 
        /// to get the name of the publisher. 
        /// </summary>
        public string Publisher
        {
            get
            {
                if (publisher == null)
                {
                    publisher = string.Empty;
                }
                return publisher.Trim();
            }
        }

        /// <summary> 
        /// to get description of the publisher. 
        /// </summary>
        public string Description
        {
            get
            {
                if (description == null)
                {
                    description = string.Empty;
                }
                return description.Trim();
            }
        }

        /// <summary> 
        /// to get the guid of the upgrade item. 
        /// </summary>
        public Guid Guid
        {
            // Parses the trimmed guid text. Null, empty or malformed values are logged and give
            // Guid.Empty, which the reports then carry.
            get
            {
                Guid tempGuid = Guid.Empty;
                try
                {
                    if (guid == null)
                    {
                        guid = string.Empty;
                    }
                    tempGuid = Guid.Parse(guid.Trim());
                }
                catch (Exception e)
                {
                    LogtoFile.WriteLog("", (int)LogLevel.ERROR, e.ToString(), "");
                    tempGuid = Guid.Empty;
                }
                return tempGuid;
            }
        }

        public enum InstallTypeEnum { UNKNOWN = 0, FIXPACK=1 }
        /// <summary> 
        /// to get the install type. 'P'-> fixpack. 
        /// </summary>
        public InstallTypeEnum InstallType
        {
            // Only the trimmed text P maps to FIXPACK. Diagnostic reports every other value as
            // SUCCESSNOTGOOD without downloading.
            get
            {
                if (installType == null)
                {
                    installType = string.Empty;
                }

                InstallTypeEnum value = InstallTypeEnum.UNKNOWN;
                switch (installType.Trim())
                {
                    case "P":
                        value = InstallTypeEnum.FIXPACK;
                        break;
                    default:
                        value = InstallTypeEnum.UNKNOWN;
                        break;
                }
                return value;
            }
        }

        /// <summary>
        /// True only when the D folder's fpex.xml loads and has a /FixpackExtension/SelfUpgrade
        /// element; the element's content is not examined.
        /// </summary>
        private bool IsSelfUpgrade()
        {
            bool value = false;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(FPDExLocalFilePath);
                if (doc.SelectSingleNode("/FixpackExtension/SelfUpgrade") != null)
                {
                    value = true;
                }
            }
            catch (Exception e)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, e.ToString(), "");
            }

            return value;
        }

        /// <summary>
        /// Count of ignores, persisted with the other status fields. Nothing in this class compares
        /// it with MaximumIgnoreTimes.
        /// </summary>
        private int currentIgnoreTimes;
        /// <summary>
        /// Read from the D folder's fpex.xml on every access; the value is not cached.
        /// </summary>
        public int MaximumIgnoreTimes
        {
            get
            {
                return GetMaximumIgnoreTimes();
            }
        }

        private int GetMaximumIgnoreTimes()
        {
            // 5 is kept when the file, the element or its number can't be read.
            int value = 5; // the default value is 5.
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(FPDExLocalFilePath);
                // The whole element text must parse as an Int32: surrounding spaces are accepted,
                // but text like 3x falls back to 5.
                value = Int32.Parse(doc.SelectSingleNode("/FixpackExtension/UserBehaviors/MaximumIgnoreTimes").InnerText);
            }
            catch (Exception e)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, e.ToString(), "");
            }
            return value; 
        }

        /// <summary>
        /// Builds paths for the validation files listed in the D folder's fpex.xml, each combined
        /// with the D folder. It returns an empty array, never null, when the file can't be read;
        /// an error partway through returns the paths collected so far.
        /// </summary>
        private string[] GetfpdFileList()
        {
            List<string> pathStrings = new List<string>();
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(FPDExLocalFilePath);
                XmlNodeList fileNodeList = doc.SelectNodes("/FixpackExtension/Validation/Files/File");

                foreach (XmlNode fileNode in fileNodeList)
                {
                    pathStrings.Add(Path.Combine(FPDLocalDirPath, fileNode.InnerText));
                }
            }
            catch (Exception e)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, e.ToString(), "");
            }
            
            return pathStrings.ToArray();
        }

        /// <summary>
        /// Validation pattern from the D folder's fpex.xml, or empty when it can't be read.
        /// </summary>
        private string GetfpdPattern()
        {
            string value = String.Empty;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(FPDExLocalFilePath);
                value = doc.SelectSingleNode("/FixpackExtension/Validation/Pattern").InnerText;
            }
            catch (Exception e)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, e.ToString(), "");
            }
            return value;
        }

        /// <summary>
        /// Same as GetfpdFileList, but reads the B folder's fpex.xml and combines the files with
        /// the B folder.
        /// </summary>
        private string[] GetfpbFileList()
        {
            List<string> pathStrings = new List<string>();
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(FPBExLocalFilePath);
                XmlNodeList fileNodeList = doc.SelectNodes("/FixpackExtension/Validation/Files/File");

                foreach (XmlNode fileNode in fileNodeList)
                {
                    pathStrings.Add(Path.Combine(FPBLocalDirPath, fileNode.InnerText));
                }
            }
            catch (Exception e)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, e.ToString(), "");
            }

            return pathStrings.ToArray();
        }

        private string GetFixpackID()
        {
            // This fallback ID is used in the analytics events when FixpackInfo.xml or its ID
            // element can't be read.
            string value = "Fixpack2-999";
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(LocalFixpackInfoPath);
                value = doc.SelectSingleNode("/FixpackInfo/ID").InnerText;
            }
            catch (Exception e)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, e.ToString(), "");
            }
            return value;
        }

        private string GetfpbPattern()
        {
            string value = String.Empty;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(FPBExLocalFilePath);
                value = doc.SelectSingleNode("/FixpackExtension/Validation/Pattern").InnerText;
            }
            catch (Exception e)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, e.ToString(), "");
            }
            return value;
        }
        /// <summary>
        /// Reads /FixpackExtension/Config/Shutdown from the D folder's fpex.xml. bool.Parse accepts
        /// True or False in any letter case; anything else, or a missing file, gives false.
        /// </summary>
        private bool GetFPShutdown()
        {
            bool value = false;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(FPDExLocalFilePath);
                value = bool.Parse(doc.SelectSingleNode("/FixpackExtension/Config/Shutdown").InnerText);
            }
            catch(Exception e)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, e.ToString(), "");
            }
            return value;
        }

        /// <summary>
        /// Derives the Fixpack-D URL from installFile. The first 20 characters of the lowercased
        /// installFile, the length of application\fixpack\, become the base path with backslashes
        /// turned into slashes, and the next 18 characters follow. The prefix comes from
        /// installFile itself and is not compared with the literal. For example,
        /// Application\Fixpack\ABCDEFGHIJKLMNOPQR\setup.exe gives the remote base plus
        /// application/fixpack/abcdefghijklmnopqr/Fixpack-D.zip.
        /// </summary>
        public string FPDRemoteFilePath
        {
            get
            {
                
                try
                {
                    string baseString = this.installFile;
                    baseString = baseString.ToLower(new System.Globalization.CultureInfo("en-US", false));
                    string temp = @"application\fixpack\";
                    // Throws when installFile is shorter than 38 characters. The catch then logs
                    // and returns empty, as it also does for a null installFile.
                    string data = baseString.Substring(temp.Length, 18);
                    baseString = baseString.Substring(0, temp.Length);

                    // DowaloadRemoteBasePath is prefixed by plain concatenation, with no separator
                    // added.
                    return UpdaterEnvironment.DowaloadRemoteBasePath + baseString.Replace(@"\", "/") + data + "/Fixpack-D.zip";
                }
                catch(Exception e)
                {
                    LogtoFile.WriteLog("", (int)LogLevel.ERROR, e.ToString(), "");
                    return string.Empty;
                }
                
            }
        }

        /// <summary>
        /// Resolves to LocalDownloadDirPath\objId\D. CombineInside throws InvalidOperationException
        /// if objId would lead outside the download directory.
        /// </summary>
        public string FPDLocalDirPath
        {
            get
            {
                return Path.Combine(CombineInside(UpdaterEnvironment.LocalDownloadDirPath, objId), "D");
            }
        }

        /// <summary>
        /// Combines baseDir and relative, and throws unless the full path lies strictly inside
        /// baseDir. The base gets one trailing separator, so a sibling such as C:\dl2 does not pass
        /// as inside C:\dl. For example, base C:\dl with relative ..\x resolves to C:\x and throws,
        /// while with 123 it returns C:\dl\123. An empty relative resolves to the base itself and
        /// also throws. An absolute relative replaces the base in Path.Combine and is then rejected
        /// unless it lies inside.
        /// </summary>
        private static string CombineInside(string baseDir, string relative)
        {
            string combined = Path.Combine(baseDir, relative);
            // An empty base is taken as the current directory.
            string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(combined);
            // Compared with OrdinalIgnoreCase, so a difference in letter case alone does not cause
            // a rejection.
            if (!fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("The path must stay inside " + fullBase);
            }
            // Returns the combined path as built, not the normalized full path, so relative
            // segments that stay inside are kept.
            return combined;
        }

        /// <summary>
        /// Extension metadata of the Fixpack-D package. The helpers that supply validation files,
        /// pattern, shutdown flag, ignore limit and self-upgrade flag read it.
        /// </summary>
        public string FPDExLocalFilePath
        {
            get
            {
                return Path.Combine(FPDLocalDirPath, "fpex.xml");
            }
        }

        /// <summary>
        /// This function returns the remote file path of the installation file
        /// </summary>
        public string FPBRemoteFilePath
        {
            // Same derivation as FPDRemoteFilePath, but ends in Fixpack-B.zip. Download and
            // CancelDownload add the SN and VER query to it.
            get
            {
                try
                {
                    string baseString = this.installFile;
                    baseString = baseString.ToLower(new System.Globalization.CultureInfo("en-US", false));
                    string temp = @"application\fixpack\";
                    string data = baseString.Substring(temp.Length, 18);
                    baseString = baseString.Substring(0, temp.Length);

                    return UpdaterEnvironment.DowaloadRemoteBasePath + baseString.Replace(@"\", "/") + data + "/Fixpack-B.zip";
                }
                catch(Exception e)
                {
                    LogtoFile.WriteLog("", (int)LogLevel.ERROR, e.ToString(), "");
                    return string.Empty;
                }
                
            }
        }

        /// <summary>
        /// This function returns the local base directory of the installation file
        /// </summary>
        public string FPBLocalDirPath
        {
            // Resolves to LocalDownloadDirPath\objId\B, checked the same way as the D folder.
            get
            {
                return Path.Combine(CombineInside(UpdaterEnvironment.LocalDownloadDirPath, objId), "B");
            }
        }

        public string FPBExLocalFilePath
        {
            get
            {
                return Path.Combine(FPBLocalDirPath, "fpex.xml");
            }
        }

        /// <summary>
        /// FixpackInfo.xml is read from the D folder, so GetFixpackID finds an ID only after a
        /// diagnostic download.
        /// </summary>
        public string LocalFixpackInfoPath
        {
            get
            {
                return Path.Combine(FPDLocalDirPath, "FixpackInfo.xml");
            }
        }

        /// <summary>
        /// This function returns the local execution command to decompress the archive and display diagnose webpage
        /// </summary>
        public string LocalExecuteCmdD
        {
            get
            {
                return Path.Combine(FPDLocalDirPath, @"FpCheck.bat");
            }
        }

        /// <summary>
        /// This function returns the local execution command for current updater object 
        /// </summary>
        public string LocalExecuteCmd
        {
            // executeCmd from the metadata is resolved inside the B folder. A null executeCmd
            // makes Path.Combine throw; an empty one, or one reaching outside the folder, makes
            // CombineInside throw.
            get
            {
                return CombineInside(FPBLocalDirPath, executeCmd);
            }
        }

        public string LocalExecuteCmdPost
        {
            get
            {
                return Path.Combine(FPBLocalDirPath, "FpPost.bat");
            }
        }
        /// <summary>
        /// This function returns all the local relative directory/file paths under a fixpack obj folder 
        /// </summary>
        public string LocalFolderPath
        {
            get
            {
                // The per-item folder that holds both the D and B subfolders.
                return CombineInside(UpdaterEnvironment.LocalDownloadDirPath, objId);
            }
        }

        /// <summary>
        /// Tests only that the B folder exists, not that any file in it is present.
        /// </summary>
        public bool DoesFPBFileExist
        {
            get
            {
                return Directory.Exists(FPBLocalDirPath);
            }
        }

        public bool DoesFPDFileExist
        {
            get
            {
                return Directory.Exists(FPDLocalDirPath);
            }
        }
        /// <summary>
        /// to get and add installedTime record the upgrade item Install time.
        /// </summary>
        private DateTime installedTime;
        /// <summary>
        /// DateTime.MinValue when no install time is known, as after construction with no stored
        /// value.
        /// </summary>
        public DateTime InstalledTime
        {
            get
            {
                return installedTime;
            }
        }

        /// <summary>
        /// to record fixpackStatus
        /// </summary>
        private FixpackStatus fpStatus;
        /// <summary>
        /// Read-only outside the class. Install, the post command and diagnosis change it.
        /// </summary>
        public FixpackStatus FPStatus
        {
            get
            {
                return fpStatus;
            }
        }

        /// <summary>
        /// to record isPresented
        /// </summary>
        private bool isPresented;
        public bool IsPresented
        {
            get
            {
                return isPresented;
            }
            // Each assignment immediately rewrites the metadata file through SetPackageStatus,
            // even when the value is unchanged.
            set
            {
                isPresented = value;
                SetPackageStatus();
            }
        }

        /// <summary>
        /// to record isHidden
        /// </summary>
        private bool isHidden;

        public bool IsHidden
        {
            get
            {
                return isHidden;
            }
            // Like IsPresented, each set saves all five status fields at once.
            set
            {
                isHidden = value;
                SetPackageStatus();
            }
        }

        public int CurrentIgnoreTimes
        {
            get
            {
                return currentIgnoreTimes;
            }
            // Each set persists immediately along with the other status fields; the value is
            // stored as given, with no check against MaximumIgnoreTimes.
            set
            {
                currentIgnoreTimes = value;
                SetPackageStatus();
            }

        }

    }
}
