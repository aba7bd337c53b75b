/*
 * Each test gets its own copy of the sample catalogue, an update server on a free loopback port
 * and fresh registry settings that point at it. It then drives the updater's check, download,
 * install, post-command, cancel and self-upgrade paths. Assertions cover the results, the files on
 * disk and the records the server keeps. WaitFor turns the updater's completion events into
 * blocking waits limited to 60 seconds. WaitForRecord polls the records, because reports and
 * analytics hits are posted from background threads.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using updater;
using Xunit;

namespace tests
{
    /// <summary>
    /// The updater's jobs end to end, through its own classes, against the update server stand-in
    /// serving a copy of the sample catalogue. The fixpacks' .bat files run through stubs/bin/cmd.exe.
    /// </summary>
    public class UpdaterJobTests : IDisposable
    {
        /// <summary>
        /// The id of the fixpack the sample catalogue offers; the tests expect 1002, from the same
        /// manifest, to be judged NOTGOOD instead.
        /// </summary>
        private const string Needed = "1001";
        private readonly string catalogue;
        private readonly UpdateServer.UpdateServer server;

        public UpdaterJobTests()
        {
            string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs"));
            // Prepending stubs/bin puts its cmd.exe ahead of the other PATH entries for the
            // fixpack .bat files.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(stubs, "bin") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            catalogue = Path.Combine(Path.GetTempPath(), "updater-tests", Path.GetRandomFileName());
            foreach (string file in Directory.GetFiles(Path.Combine(stubs, "UpdateServer", "catalogue"), "*", SearchOption.AllDirectories))
            {
                string copy = catalogue + file.Substring(Path.Combine(stubs, "UpdateServer", "catalogue").Length);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            // Binding to port 0 lets the system pick a free port; the probe is stopped at once so
            // the server can listen on it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = new UpdateServer.UpdateServer(catalogue, "http://127.0.0.1:" + port + "/");
            server.Start();
            // Mono's HttpWebRequest runs the callback on the calling thread when the answer is
            // already in, and the check's worker then waits on itself. A short pause keeps the
            // answer behind BeginGetResponse, as on Windows.
            server.Recorded += r => { if (r.StartsWith("MANIFEST")) Thread.Sleep(300); };
            // The settings are written after the server starts, so every remote path is based on
            // its prefix, including the chosen port.
            TestSettings.UseFreshDataDir(server.Prefix);
        }

        public void Dispose()
        {
            // Closing the listener frees the port at the end of each test.
            server.Dispose();
        }

        private void WriteCatalogue(string path, string text)
        {
            File.WriteAllText(Path.Combine(catalogue, path), text);
        }

        private static CheckUpgradesJob StartCheck()
        {
            // Set to true first, so a test that later asserts false proves the check itself
            // cleared it.
            UpdaterEnvironment.IsLastCheckStatusGood = true;
            CheckUpgradesJob job = new CheckUpgradesJob(UpdaterEnvironment.FpManifestRemotePath, UpdaterEnvironment.FpManifestLocalPath);
            job.Start();
            return job;
        }

        private static CheckUpgradesJob Check()
        {
            CheckUpgradesJob job = StartCheck();
            Assert.True(job.JobDone.Wait(60000));
            return job;
        }

        /// <summary>
        /// start gets a callback to attach to an event, then begins the operation; whatever args
        /// were passed to the callback are returned once it has run, or the test fails after 60
        /// seconds.
        /// </summary>
        private static T WaitFor<T>(Action<Action<T>> start) where T : class
        {
            T result = null;
            ManualResetEventSlim done = new ManualResetEventSlim(false);
            start(e => { result = e; done.Set(); });
            Assert.True(done.Wait(60000));
            return result;
        }

        private static UpgradeItem CheckAndDownload()
        {
            UpgradeItem item = (UpgradeItem)Check().WorkingUpgrade[Needed];
            UpgradeItem.DownloadUpgradeErrorCode earlier = UpgradeItem.DownloadUpgradeErrorCode.ERROR;
            // This handler is added before the one that ends the wait; asserting that it also saw
            // COMPLETED shows every subscriber gets the final event.
            item.DownloadEvent += e => earlier = e.ErrorCode;
            UpgradeItem.DownloadEventArgs downloaded = WaitFor<UpgradeItem.DownloadEventArgs>(done =>
            {
                // TRANSFERRING events only report progress, so the first other code is the
                // download's outcome.
                item.DownloadEvent += e => { if (e.ErrorCode != UpgradeItem.DownloadUpgradeErrorCode.TRANSFERRING) done(e); };
                item.Download();
            });
            Assert.Equal(UpgradeItem.DownloadUpgradeErrorCode.COMPLETED, downloaded.ErrorCode);
            Assert.Equal(UpgradeItem.DownloadUpgradeErrorCode.COMPLETED, earlier);
            // FpInstall.bat under FPBLocalDirPath shows the package was also extracted, not just
            // downloaded.
            Assert.True(File.Exists(Path.Combine(item.FPBLocalDirPath, "FpInstall.bat")));
            return item;
        }

        private static UpgradeItem.InstallUpgradeErrorCode Install(UpgradeItem item)
        {
            return WaitFor<UpgradeItem.InstallCompletedEventArgs>(done =>
            {
                item.InstallCompleted += e => done(e);
                item.Install();
            }).ErrorCode;
        }

        private bool WaitForRecord(string start, string text)
        {
            // Polls 100 times at 100 ms, about ten seconds, and holds the Records lock because the
            // server appends from its own threads.
            for (int i = 0; i < 100; i++)
            {
                lock (server.Records)
                {
                    if (server.Records.Any(r => r.StartsWith(start) && r.Contains(text)))
                        return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }

        [Fact]
        public void CheckOffersTheNeededFixpackAndReusesTheCachedManifest()
        {
            CheckUpgradesJob job = Check();
            Upgrade upgrade = new Upgrade();
            foreach (System.Collections.DictionaryEntry pair in job.WorkingUpgrade)
            {
                upgrade.Update(pair.Key, pair.Value);
            }
            // Copying WorkingUpgrade into an Upgrade leaves exactly one key, 1001.
            Assert.Equal(new object[] { Needed }, upgrade.Keys);
            Assert.Equal(UpgradeItem.FixpackStatus.GOOD, new UpgradeItem(Needed).FPStatus);
            Assert.Equal(UpgradeItem.FixpackStatus.NOTGOOD, new UpgradeItem("1002").FPStatus);
            Assert.Equal(File.ReadAllText(Path.Combine(catalogue, "fp.xml")), File.ReadAllText(UpdaterEnvironment.FpManifestLocalPath));
            Assert.True(UpdaterEnvironment.IsLastCheckStatusGood);

            // The second check sends the saved manifest's hash and gets ALURC 1 with no body, so
            // the saved copy must still give the same offer.
            Assert.Equal(new object[] { Needed }, Check().WorkingUpgrade.Keys);
            Assert.Equal(new[] { "MANIFEST fp ALURC 0", "MANIFEST fp ALURC 1" }, server.Records.Where(r => r.StartsWith("MANIFEST")));
            CheckAndDownload();
            // CheckAndDownload runs a third check, and its ALURC 1 makes two cached answers in
            // all.
            Assert.Equal(2, server.Records.Count(r => r == "MANIFEST fp ALURC 1"));
        }

        [Fact]
        public void ManifestItemLeavingOutAnAttributeDoesNotTakeTheItemBeforeIt()
        {
            // 1002, asking for a reboot, now comes first, and 1001 after it leaves Reboot out.
            string[] items = File.ReadAllLines(Path.Combine(catalogue, "fp.xml")).Where(l => l.Contains("<Item ")).ToArray();
            // The first Item line is blanked and added again after the second line, without its
            // Reboot attribute, while the second's Reboot becomes Y.
            WriteCatalogue("fp.xml", File.ReadAllText(Path.Combine(catalogue, "fp.xml")).Replace(items[0], "")
                .Replace(items[1], items[1].Replace("Reboot=\"N\"", "Reboot=\"Y\"") + items[0].Replace(" Reboot=\"N\"", "")));
            Assert.Equal(UpgradeItem.RebootTypeEnum.NONEED, ((UpgradeItem)Check().WorkingUpgrade[Needed]).Reboot);
        }

        [Fact]
        public void ManifestThatCannotBeSavedEndsTheCheckNotGoodWithoutDiagnosing()
        {
            // A folder at the manifest's local path makes saving the downloaded manifest fail.
            Directory.CreateDirectory(UpdaterEnvironment.FpManifestLocalPath);
            Assert.Equal(0, Check().WorkingUpgrade.Count);
            Assert.False(UpdaterEnvironment.IsLastCheckStatusGood);
            // The pre-launch report that a normal check posts (see the last test) must not appear
            // within about ten seconds.
            Assert.False(WaitForRecord("REPORT", "Before launch fixpack-D"));
        }

        [Fact]
        public void OneManagerDownloadsEachQueuedPackageAndAFailureDeletesOnlyItsOwnFolder()
        {
            // One manager serves all three requests, so queued downloads and a failure can be seen
            // to affect only their own target folders.
            DownloadMgr manager = new DownloadMgr();
            System.Collections.Generic.List<DownloadMgr.NotifyMgrArgs> ended = new System.Collections.Generic.List<DownloadMgr.NotifyMgrArgs>();
            // Progress events are dropped, so ended holds only the final outcomes in arrival
            // order; the list is locked because events come from other threads.
            manager.DownloadEvent += e => { if (e.statusCode != DownloadMgr.DownloadMgrReturnCode.TRANSFERRING) lock (ended) ended.Add(e); };
            string[] folders = Enumerable.Range(1, 3).Select(i => Path.Combine(UpdaterEnvironment.DataDirPath, "package" + i)).ToArray();
            for (int i = 0; i < 2; i++)
            {
                // DownloadQueue returns 0 when it accepts a request; i + 1 selects fixpack folders
                // fp...01 and fp...02 in the catalogue.
                Assert.Equal(0, manager.DownloadQueue(server.Prefix + "application/fixpack/fp000000000000000" + (i + 1) + "/Fixpack-B.zip", folders[i]));
            }
            // Waits up to 60 seconds for both downloads to end.
            for (int i = 0; i < 600 && ended.Count < 2; i++) Thread.Sleep(100);
            Assert.True(File.Exists(Path.Combine(folders[0], "FpInstall.bat")));
            Assert.True(File.Exists(Path.Combine(folders[1], "FpInstall.bat")));

            // The temp folder can't be made once a file stands at its place.
            string temp = Path.Combine(UpdaterEnvironment.LocalDownloadDirPath, "BITS_tmp");
            Directory.Delete(temp, true);
            File.WriteAllText(temp, "");
            // The same zip as the first download, with a query string added so that the URL
            // differs.
            manager.DownloadQueue(server.Prefix + "application/fixpack/fp0000000000000001/Fixpack-B.zip?third", folders[2]);
            for (int i = 0; i < 100 && ended.Count < 3; i++) Thread.Sleep(100);
            // The third outcome is an ERROR for folders[2], and folders[1] still holding its
            // installer shows the failure removed only its own folder.
            Assert.Equal(DownloadMgr.DownloadMgrReturnCode.ERROR, ended[2].statusCode);
            Assert.StartsWith(folders[2], ended[2].localpath);
            Assert.True(File.Exists(Path.Combine(folders[1], "FpInstall.bat")));
        }

        [Fact]
        public void CheckAnsweredWithAnErrorCodeEndsEmptyAndNotGood()
        {
            // With fp.alurc holding 5, the server answers ALURC 5 with no manifest, and the check
            // must end with no offers and a not-good status.
            WriteCatalogue("fp.alurc", "5");
            Assert.Equal(0, Check().WorkingUpgrade.Count);
            Assert.False(UpdaterEnvironment.IsLastCheckStatusGood);
        }

        [Fact]
        public void InstallDownloadsPackageBRunsItAndRecordsTheHistory()
        {
            UpgradeItem item = CheckAndDownload();
            UpgradeItem.InstallUpgradeErrorCode earlier = UpgradeItem.InstallUpgradeErrorCode.FAILED;
            item.InstallCompleted += e => earlier = e.ErrorCode;
            Assert.Equal(UpgradeItem.InstallUpgradeErrorCode.SUCCESS, Install(item));
            Assert.Equal(UpgradeItem.InstallUpgradeErrorCode.SUCCESS, earlier);
            // A fresh UpgradeItem for the id reads INSTALLED, and the history holds 1001 with an
            // install time within the last five minutes.
            Assert.Equal(UpgradeItem.FixpackStatus.INSTALLED, new UpgradeItem(Needed).FPStatus);
            UpgradeItem installed = (UpgradeItem)Upgrade.UpgradeHistoryInit()[Needed];
            Assert.True(installed.InstalledTime > DateTime.Now.AddMinutes(-5));
        }

        [Fact]
        public void InstallerExitingWith128LeavesPostUntilThePostCommandRuns()
        {
            // Package B is rewritten before the download, so the served zip and its Validation
            // pattern match these scripts.
            WriteCatalogue(@"fp0000000000000001/B/FpInstall.bat", "exit 128\n");
            WriteCatalogue(@"fp0000000000000001/B/FpPost.bat", "exit 0\n");
            UpgradeItem item = CheckAndDownload();
            // Installer exit code 128 must give POST, not SUCCESS or FAILED, and the status stays
            // POST until FpPost.bat, run by RunPostCommand, exits 0.
            Assert.Equal(UpgradeItem.InstallUpgradeErrorCode.POST, Install(item));
            Assert.Equal(UpgradeItem.FixpackStatus.POST, new UpgradeItem(Needed).FPStatus);

            UpgradeItem.PostCommandCompletedEventArgs posted = WaitFor<UpgradeItem.PostCommandCompletedEventArgs>(done =>
            {
                item.PostCommandCompleted += e => done(e);
                item.RunPostCommand();
            });
            Assert.Equal(UpgradeItem.PostCommandErrorCode.SUCCESS, posted.ErrorCode);
            Assert.Equal(UpgradeItem.FixpackStatus.INSTALLED, new UpgradeItem(Needed).FPStatus);
        }

        [Fact]
        public void ChangedPackageFileIsRefusedAndNothingRuns()
        {
            UpgradeItem item = CheckAndDownload();
            string marker = Path.Combine(item.FPBLocalDirPath, "ran");
            // Rewriting FpInstall.bat after the download changes its SHA1, so it no longer matches
            // the pattern in fpex.xml; the marker would exist only if the script had run.
            File.WriteAllText(Path.Combine(item.FPBLocalDirPath, "FpInstall.bat"), "echo > ran\nexit 0\n");
            Assert.Equal(UpgradeItem.InstallUpgradeErrorCode.FAILED, Install(item));
            // The half second gives a script that was started anyway time to write its marker.
            Thread.Sleep(500);
            Assert.False(File.Exists(marker));
            Assert.Equal(UpgradeItem.FixpackStatus.GOOD, new UpgradeItem(Needed).FPStatus);
        }

        [Fact]
        public void CancelEndsTheCheckAndDropsTheDownloadEvents()
        {
            // The server holds its answer to the cancelled check, an error code that starts no
            // diagnosis, until the job has ended; the request itself would time out after 30 s.
            WriteCatalogue("fp.alurc", "5");
            // asked shows the request reached the server; answer keeps the server's handler
            // blocked until the job has been cancelled.
            ManualResetEventSlim asked = new ManualResetEventSlim(false), answer = new ManualResetEventSlim(false);
            server.Recorded += r => { if (r.StartsWith("MANIFEST")) { asked.Set(); answer.Wait(); } };
            CheckUpgradesJob job = StartCheck();
            Assert.True(asked.Wait(30000));
            job.Cancel();
            // Cancel must end the job within ten seconds while the response is still held back.
            Assert.True(job.JobDone.Wait(10000));
            Assert.True(job.IsCancel.IsSet);
            // fp.alurc is deleted before the answer is released, so the next check gets ALURC 0
            // and the manifest; the blocking handler stays subscribed but passes at once once
            // answer is set.
            File.Delete(Path.Combine(catalogue, "fp.alurc"));
            answer.Set();

            UpgradeItem item = (UpgradeItem)Check().WorkingUpgrade[Needed];
            int events = 0;
            item.DownloadEvent += e => Interlocked.Increment(ref events);
            item.Download();
            // Cancelling right after starting must drop every DownloadEvent, including the last
            // one; the three-second sleep gives a late event time to arrive.
            item.CancelDownload();
            Thread.Sleep(3000);
            Assert.Equal(0, events);
        }

        [Fact]
        public void SelfUpgradeStartsOnlyAValidatedInstaller()
        {
            // Package B is fetched and extracted straight into the self-upgrade folder, with an
            // installer that writes a marker so its start can be seen.
            WriteCatalogue(@"fp0000000000000001/B/FpInstall.bat", "echo > upgraded\nexit 0\n");
            string zip = Path.Combine(UpdaterEnvironment.DataDirPath, "self.zip");
            new WebClient().DownloadFile(server.Prefix + "application/fixpack/fp0000000000000001/Fixpack-B.zip", zip);
            UnZipper.UnZipTo(zip, UpdaterEnvironment.SelfUpgradeDirPath);

            // A true result comes back before the script has surely run, so the marker is polled
            // for up to five seconds.
            Assert.True(new SelfUpgradeJob().StartInstall());
            string marker = Path.Combine(UpdaterEnvironment.SelfUpgradeDirPath, "upgraded");
            for (int i = 0; i < 50 && !File.Exists(marker); i++) Thread.Sleep(100);
            Assert.True(File.Exists(marker));

            // Appending a line changes the installer's hash while fpex.xml keeps the old pattern,
            // so the second StartInstall must return false.
            File.AppendAllText(Path.Combine(UpdaterEnvironment.SelfUpgradeDirPath, "FpInstall.bat"), "exit 1\n");
            Assert.False(new SelfUpgradeJob().StartInstall());
        }

        [Fact]
        public void CheckReportsAndAnalyticsReachTheServer()
        {
            Check();
            // The D package's pre-launch report and an analytics hit whose action (ea) is
            // Fixpack-D must both reach the server.
            Assert.True(WaitForRecord("REPORT", "Before launch fixpack-D"));
            Assert.True(WaitForRecord("ANALYTICS", "ea=Fixpack-D"));
        }
    }
}
