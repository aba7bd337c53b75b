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
        private const string Needed = "1001";
        private readonly string catalogue;
        private readonly UpdateServer.UpdateServer server;

        public UpdaterJobTests()
        {
            string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs"));
            Environment.SetEnvironmentVariable("PATH", Path.Combine(stubs, "bin") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            catalogue = Path.Combine(Path.GetTempPath(), "updater-tests", Path.GetRandomFileName());
            foreach (string file in Directory.GetFiles(Path.Combine(stubs, "UpdateServer", "catalogue"), "*", SearchOption.AllDirectories))
            {
                string copy = catalogue + file.Substring(Path.Combine(stubs, "UpdateServer", "catalogue").Length);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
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
            TestSettings.UseFreshDataDir(server.Prefix);
        }

        public void Dispose()
        {
            server.Dispose();
        }

        private void WriteCatalogue(string path, string text)
        {
            File.WriteAllText(Path.Combine(catalogue, path), text);
        }

        private static CheckUpgradesJob StartCheck()
        {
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
            UpgradeItem.DownloadEventArgs downloaded = WaitFor<UpgradeItem.DownloadEventArgs>(done =>
            {
                item.DownloadEvent += e => { if (e.ErrorCode != UpgradeItem.DownloadUpgradeErrorCode.TRANSFERRING) done(e); };
                item.Download();
            });
            Assert.Equal(UpgradeItem.DownloadUpgradeErrorCode.COMPLETED, downloaded.ErrorCode);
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
            Assert.Equal(new object[] { Needed }, upgrade.Keys);
            Assert.Equal(UpgradeItem.FixpackStatus.GOOD, new UpgradeItem(Needed).FPStatus);
            Assert.Equal(UpgradeItem.FixpackStatus.NOTGOOD, new UpgradeItem("1002").FPStatus);
            Assert.Equal(File.ReadAllText(Path.Combine(catalogue, "fp.xml")), File.ReadAllText(UpdaterEnvironment.FpManifestLocalPath));
            Assert.True(UpdaterEnvironment.IsLastCheckStatusGood);

            Assert.Equal(new object[] { Needed }, Check().WorkingUpgrade.Keys);
            Assert.Equal(new[] { "MANIFEST fp ALURC 0", "MANIFEST fp ALURC 1" }, server.Records.Where(r => r.StartsWith("MANIFEST")));
            CheckAndDownload();
            Assert.Equal(2, server.Records.Count(r => r == "MANIFEST fp ALURC 1"));
        }

        [Fact]
        public void CheckAnsweredWithAnErrorCodeEndsEmptyAndNotGood()
        {
            WriteCatalogue("fp.alurc", "5");
            Assert.Equal(0, Check().WorkingUpgrade.Count);
            Assert.False(UpdaterEnvironment.IsLastCheckStatusGood);
        }

        [Fact]
        public void InstallDownloadsPackageBRunsItAndRecordsTheHistory()
        {
            UpgradeItem item = CheckAndDownload();
            Assert.Equal(UpgradeItem.InstallUpgradeErrorCode.SUCCESS, Install(item));
            Assert.Equal(UpgradeItem.FixpackStatus.INSTALLED, new UpgradeItem(Needed).FPStatus);
            UpgradeItem installed = (UpgradeItem)Upgrade.UpgradeHistoryInit()[Needed];
            Assert.True(installed.InstalledTime > DateTime.Now.AddMinutes(-5));
        }

        [Fact]
        public void InstallerExitingWith128LeavesPostUntilThePostCommandRuns()
        {
            WriteCatalogue(@"fp0000000000000001/B/FpInstall.bat", "exit 128\n");
            WriteCatalogue(@"fp0000000000000001/B/FpPost.bat", "exit 0\n");
            UpgradeItem item = CheckAndDownload();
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
            File.WriteAllText(Path.Combine(item.FPBLocalDirPath, "FpInstall.bat"), "echo > ran\nexit 0\n");
            Assert.Equal(UpgradeItem.InstallUpgradeErrorCode.FAILED, Install(item));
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
            ManualResetEventSlim asked = new ManualResetEventSlim(false), answer = new ManualResetEventSlim(false);
            server.Recorded += r => { if (r.StartsWith("MANIFEST")) { asked.Set(); answer.Wait(); } };
            CheckUpgradesJob job = StartCheck();
            Assert.True(asked.Wait(30000));
            job.Cancel();
            Assert.True(job.JobDone.Wait(10000));
            Assert.True(job.IsCancel.IsSet);
            File.Delete(Path.Combine(catalogue, "fp.alurc"));
            answer.Set();

            UpgradeItem item = (UpgradeItem)Check().WorkingUpgrade[Needed];
            int events = 0;
            item.DownloadEvent += e => Interlocked.Increment(ref events);
            item.Download();
            item.CancelDowload();
            Thread.Sleep(3000);
            Assert.Equal(0, events);
        }

        [Fact]
        public void SelfUpgradeStartsOnlyAValidatedInstaller()
        {
            WriteCatalogue(@"fp0000000000000001/B/FpInstall.bat", "echo > upgraded\nexit 0\n");
            string zip = Path.Combine(UpdaterEnvironment.DataDirPath, "self.zip");
            new WebClient().DownloadFile(server.Prefix + "application/fixpack/fp0000000000000001/Fixpack-B.zip", zip);
            UnZipper.UnZipTo(zip, UpdaterEnvironment.SelfUpgradeDirPath);

            Assert.True(new SelfUpgradeJob().StartInstall());
            string marker = Path.Combine(UpdaterEnvironment.SelfUpgradeDirPath, "upgraded");
            for (int i = 0; i < 50 && !File.Exists(marker); i++) Thread.Sleep(100);
            Assert.True(File.Exists(marker));

            File.AppendAllText(Path.Combine(UpdaterEnvironment.SelfUpgradeDirPath, "FpInstall.bat"), "exit 1\n");
            Assert.False(new SelfUpgradeJob().StartInstall());
        }

        [Fact]
        public void CheckReportsAndAnalyticsReachTheServer()
        {
            Check();
            Assert.True(WaitForRecord("REPORT", "Before launch fixpack-D"));
            Assert.True(WaitForRecord("ANALYTICS", "ea=Fixpack-D"));
        }
    }
}
