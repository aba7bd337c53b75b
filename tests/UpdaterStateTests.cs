/*
 * Tests how updater state persists through a fresh data directory set up by
 * TestSettings.UseFreshDataDir: the update interval in the registry under TestSettings.Key, the
 * history and hidden lists read from updater2.xml, and the self-upgrade check against a VERSION in
 * fpex.xml. Each test starts by calling UseFreshDataDir.
 */
using System;
using System.IO;
using Microsoft.Win32;
using updater;
using Xunit;

namespace tests
{
    public class UpdaterStateTests
    {
        [Fact]
        public void UpdateTimeIntervalPersistsAndNeverSurvives()
        {
            TestSettings.UseFreshDataDir();
            UpdaterEnvironment.UpdateTimeInterval = TimeSpan.FromDays(30);
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(TestSettings.Key))
            {
                // The interval is stored as a tick count string, so 30 days reads back as
                // "25920000000000" (30 × 864,000,000,000 ticks per day).
                Assert.Equal(TimeSpan.FromDays(30).Ticks.ToString(), key.GetValue("UpdateTimeInterval"));
            }
            Assert.Equal(TimeSpan.FromDays(30), UpdaterEnvironment.UpdateTimeInterval);

            // TimeSpan.MaxValue must also read back unchanged through the property.
            UpdaterEnvironment.UpdateTimeInterval = TimeSpan.MaxValue;
            Assert.Equal(TimeSpan.MaxValue, UpdaterEnvironment.UpdateTimeInterval);
        }

        /// <summary>
        /// Builds one package node with every attribute set to 'x', a new guid, a fixed installed
        /// time, the given status and an isHidden of "True" or "False" from bool formatting.
        /// </summary>
        private static string Node(string objId, string status, bool hidden)
        {
            string attributes = "";
            foreach (string name in "version installFile fileSize reboot upgradeClass displayName executeCmd publisher desctiption installType fileId ro ra r2 r3 r4 r5 r6 r7 r8 r9".Split(' '))
            {
                attributes += " " + name + "='x'";
            }
            return "<node objId='" + objId + "' guid='" + Guid.NewGuid() + "'" + attributes + ">" +
                "<installedTime>2026-01-02T03:04:05.0000000</installedTime><isPresented>True</isPresented>" +
                "<isHidden>" + hidden + "</isHidden><currentIgnoreTimes>0</currentIgnoreTimes>" +
                "<fpStauts>" + status + "</fpStauts></node>";
        }

        [Fact]
        public void HistoryListsInstalledAndPostItemsAndHiddenListFollowsIsHidden()
        {
            string dir = TestSettings.UseFreshDataDir();
            File.WriteAllText(Path.Combine(dir, "updater2.xml"), "<updater2><packages>" +
                Node("installed", "INSTALLED", false) + Node("post", "POST", false) +
                Node("good", "GOOD", false) + Node("hidden", "GOOD", true) + "</packages></updater2>");

            // Only the INSTALLED and POST nodes appear, in file order, and both GOOD nodes are
            // left out.
            Upgrade history = Upgrade.UpgradeHistoryInit();
            Assert.Equal(new object[] { "installed", "post" }, history.Keys);
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), ((UpgradeItem)history["installed"]).InstalledTime);

            // The hidden list follows isHidden alone, whatever the status.
            Upgrade hidden = Upgrade.HiddenHistoryInit();
            Assert.Equal(new object[] { "hidden" }, hidden.Keys);

            ((UpgradeItem)hidden["hidden"]).IsHidden = false;
            // Setting IsHidden on a new item must be written back to storage, since a fresh
            // HiddenHistoryInit then lists only "good".
            new UpgradeItem("good").IsHidden = true;
            Assert.Equal(new object[] { "good" }, Upgrade.HiddenHistoryInit().Keys);
        }

        [Fact]
        public void SelfUpgradeIsNeededOnlyForAHigherVersion()
        {
            string dir = TestSettings.UseFreshDataDir();
            // With no fpex.xml present, no self-upgrade is reported.
            Assert.False(new SelfUpgradeJob().IsNeedSelfUpgrade());

            Directory.CreateDirectory(UpdaterEnvironment.SelfUpgradeDirPath);
            string fpex = Path.Combine(UpdaterEnvironment.SelfUpgradeDirPath, "fpex.xml");
            // An equal version gives false and a version one higher gives true.
            foreach (uint version in new[] { UpdaterEnvironment.DwordVersion, UpdaterEnvironment.DwordVersion + 1 })
            {
                File.WriteAllText(fpex, "<FixpackExtension><SelfUpgrade><VERSION>" + version + "</VERSION></SelfUpgrade></FixpackExtension>");
                Assert.Equal(version > UpdaterEnvironment.DwordVersion, new SelfUpgradeJob().IsNeedSelfUpgrade());
            }
        }
    }
}
