/*
 * Drives the main window through checking, listing, downloading and installing fix packs, and also
 * sets the brand look, the update-interval radio images and the hidden and history lists.
 * CheckUpdate shows a CheckWindow and calls f.CheckUpgrades. CBCheck then passes a successful
 * result to GetCheck, which builds FixpackList on a BackgroundWorker and binds it through a new
 * FixpackViewModel set as DataContext. ItemDownload sums per-item progress, records finished items
 * in downloadeditem and calls ItemInstall once all NumOfInstall items are in and InstallFlag is
 * set. ItemInstall starts each selected, downloaded item, and CBInstall counts the results and
 * opens the finish tab when InstallCompleted reaches NumOfInstall.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Collections;
using updater.misc;
using System.Net.NetworkInformation;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Management;
using System.Resources;

namespace updater
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Picks the brand image set from UpdaterEnvironment.ComputerBrand.Brand, then applies
        /// defaultStyle to the five main-window buttons.
        /// </summary>
        private void MultiBrand()
        {
            // Brands other than these three fall through to AlririoImg.
            if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.Founder)
            {
                FounderImg();
            }
            else if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.Gateway)
            {
                GatewayImg();
            }
            else if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.TelmeTix)
            {
                PBImg();
            }
            else
            {
                AlririoImg();

            }

            // If applying the current defaultStyle throws, the Alririo button and check box styles
            // are loaded from resources and applied instead.
            try
            {
                //Button style
                but_main_check.Style = defaultStyle;
                but_main_Install.Style = defaultStyle;
                but_main_finish.Style = defaultStyle;
                but_main_stop.Style = defaultStyle;
                but_hidden_restore.Style = defaultStyle;
            }
            catch (Exception)
            {
                // FindResource throws if a key is missing; a throw inside this catch has no
                // handler of its own and leaves MultiBrand.
                defaultStyle = (Style)this.FindResource("ButtonStyle_alririo");
                CheckBoxStyle = (Style)this.FindResource("CheckBoxStyle_alririo");
                but_main_check.Style = defaultStyle;
                but_main_Install.Style = defaultStyle;
                but_main_finish.Style = defaultStyle;
                but_main_stop.Style = defaultStyle;
                but_hidden_restore.Style = defaultStyle;
            }

        }

        /// <summary>
        /// Marks the radio button whose interval exactly equals
        /// UpdaterEnvironment.UpdateTimeInterval. Matching is by exact TimeSpan equality, so a
        /// stored interval of, say, 2 days sets no flag and draws no button.
        /// </summary>
        private void SettingLoading()
        {
            // Despite its name, hour_day holds seven days; it pairs with the week button and
            // matches the value radio_settings_week_Checked writes.
            TimeSpan hour_day = new TimeSpan(7, 0, 0, 0);
            TimeSpan min_day = new TimeSpan(1, 0, 0, 0);
            TimeSpan month = new TimeSpan(30, 0, 0, 0);
            // TimeSpan.MaxValue is the value radio_settings_non_Checked and the NON press branch
            // of rb_click store, so it selects the NON button.
            TimeSpan non = TimeSpan.MaxValue;

            if (TimeSpan.Compare(UpdaterEnvironment.UpdateTimeInterval, hour_day) == 0)
            {
                // The flag is set before radio_but so that rb_click sees the setting as selected
                // and returns the selected normal image, radio_n2_hSource.
                rb_week = true;
                radio_but(rb_settings_week, BUTTONSTATUS.NORMAL, SETTINGS.WEEK);
            }
            else if (TimeSpan.Compare(UpdaterEnvironment.UpdateTimeInterval, min_day) == 0)
            {
                rb_day = true;
                radio_but(rb_settings_day, BUTTONSTATUS.NORMAL, SETTINGS.DAY);
            }
            else if (TimeSpan.Compare(UpdaterEnvironment.UpdateTimeInterval, month) == 0)
            {
                rb_month = true;
                radio_but(rb_settings_month, BUTTONSTATUS.NORMAL, SETTINGS.MONTH);
            }
            else if (TimeSpan.Compare(UpdaterEnvironment.UpdateTimeInterval, non) == 0)
            {
                rb_non = true;
                radio_but(rb_settings_non, BUTTONSTATUS.NORMAL, SETTINGS.NON);
            }
        }

        /// <summary>
        /// Opens the progress window and starts the check. InCheckStatus is set first; CBCheck and
        /// CKStop are the methods here that set it back to false.
        /// </summary>
        private void CheckUpdate()
        {
            try
            {
                InCheckStatus = true;
                ShowCheckWindow();
                // The call is inside the try, so a throw from f.CheckUpgrades is logged and
                // InCheckStatus stays true.
                f.CheckUpgrades();
            }
            catch (Exception err)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, err.ToString(), "");
            }
        }


        /// <summary>
        /// Handler attached to the CheckWindow's CheckStopCompleted event in ShowCheckWindow. When
        /// e.Stop is true it empties FixpackList, clears InCheckStatus and calls
        /// f.CancelCheckUpgrades; when it is false nothing changes.
        /// </summary>
        public void CKStop(CheckWindow.CheckStopEventArgs e)
        {
            try
            {
                if (e.Stop)
                {
                    // A fresh empty list replaces the old one, so StatusChange finds no rows to
                    // update until GetCheck rebuilds it.
                    FixpackList = new List<Fixpack>();
                    InCheckStatus = false;
                    f.CancelCheckUpgrades();
                }
            }
            catch (Exception err)
            {
                misc.LogtoFile.WriteLog("", (int)misc.LogLevel.ERROR, err.ToString(), "");
            }
        }
        /// <summary>
        /// Sets the main title to the TabFixPackUpdates text plus the model, without the available
        /// count that GetCheck adds after a successful check.
        /// </summary>
        private void WordSetting()
        {
            string mainava = (string)Application.Current.FindResource("TabFixPackUpdates");
            lab_main_title.Content = mainava + ": " + UpdaterEnvironment.Model;
            // Only the Alririo brand gets a white title. Every other brand gets black.
            if (UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.Alririo)
            {
                TxtBlk_Title.Foreground = Brushes.White;
            }
            else
            {
                TxtBlk_Title.Foreground = Brushes.Black;
            }
        }
        /// <summary>
        /// Builds HiddenList from hiddendata on a BackgroundWorker, then on the UI thread titles
        /// the hidden tab and binds the list through a new FixpackViewModel. The method returns
        /// before the list is built.
        /// </summary>
        private void GetHidden(Upgrade hiddendata)
        {
            try
            {
                // Each call replaces backgroundWorker with a new instance; a worker that is
                // already running is not cancelled, it only loses this reference.
                this.backgroundWorker = new BackgroundWorker();

                this.backgroundWorker.WorkerSupportsCancellation = true;
                // DoWork runs on a thread-pool thread, so it touches only lists and fields, not
                // controls. An exception thrown here does not reach the surrounding catch;
                // BackgroundWorker hands it to RunWorkerCompleted in args.Error.
                this.backgroundWorker.DoWork += new DoWorkEventHandler((object s, DoWorkEventArgs o) =>
                {
                    // HiddenList is replaced rather than cleared, so a view bound to the previous
                    // list keeps showing it until the completion handler binds the new one.
                    HiddenList = new List<Fixpack>();

                    hiddenupgrade = hiddendata;
                    foreach (DictionaryEntry dic in hiddenupgrade)
                    {
                        UpgradeItem data = (UpgradeItem)dic.Value;

                        string img = string.Empty;
                        string statusimg = string.Empty;
                        bool flag = false;

                        // Unlike GetCheck, a null HiddenSelectList leaves every hidden item
                        // unselected.
                        if (HiddenSelectList != null)
                        {
                            if (HiddenSelectList.Contains(data.ObjectId))
                            {
                                flag = true;
                            }
                        } else
                        {
                            flag = false;
                        }
                        // Reboot picks the row's icon: REBOOT and SHUTDOWN each get their image,
                        // and any other value gets an empty path.
                        if (data.Reboot == UpgradeItem.RebootTypeEnum.REBOOT)
                        {
                            img = RebootImg;
                        }
                        else if (data.Reboot == UpgradeItem.RebootTypeEnum.SHUTDOWN)
                        {
                            img = ShutdownImg;
                        }
                        else
                        {
                            img = "";
                        }
                        // DoesFPBFileExist chooses the download column icon: the finished-download
                        // image when the file is present, else the download image.
                        if (data.DoesFPBFileExist)
                        {
                            statusimg = DownloadFinishImg;
                        }
                        else
                        {
                            statusimg = DownloadImg;
                        }
                        // Size: data.R8 is converted to int, divided by 1048576 (2^20) and
                        // truncated, not rounded, to two decimals. Example: 1234567 gives
                        // 1.17737..., times 100 is 117.737, cast to 117, divided by 100.0 is 1.17,
                        // shown as "1.17 MB". Convert.ToInt32 throws OverflowException above
                        // int.MaxValue. Every row starts as UNINSTALL with FailImg as its result
                        // image until StatusChange updates it.
                        HiddenList.Add(new Fixpack
                        {
                            ObjId = data.ObjectId,
                            Select = flag,
                            Name = data.DisplayName,
                            Version = data.Version,
                            Reboot = img,
                            Size = ((int)((Convert.ToInt32(data.R8) / 1048576.0) * 100) / 100.0).ToString() + " MB",
                            Status = "",
                            Description = data.Description,
                            StatusCode = InstallStatus.UNINSTALL,
                            StatusImg = statusimg,
                            ResultImg = FailImg
                        });
                    }

                    if (HiddenSelectList != null)
                    {
                        hidden_checked_counter = HiddenSelectList.Count;
                    }
                    else
                    {
                        hidden_checked_counter = 0;
                    }


                });
                // RunWorkerCompleted is raised on the thread that called RunWorkerAsync when that
                // thread has a synchronization context, such as the WPF UI thread; BeginInvoke
                // then queues the UI update on the dispatcher in either case.
                this.backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((object s, RunWorkerCompletedEventArgs args) =>
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        string hidtext = (string)Application.Current.FindResource("TabHidden");
                        // The count in the title comes from f.HiddenHistory.Count, not from
                        // HiddenList, and is read when this queued action runs.
                        string upcount = f.HiddenHistory.Count.ToString();

                        lab_hidden_title.Content = hidtext + " (" + upcount + "):";
                        // A fresh FixpackViewModel carrying only HiddenHistory becomes
                        // DataContext. GetCheck and HistoryLoading do the same with their own
                        // collection, so whichever loader finishes last decides what DataContext
                        // holds.
                        FVM = new FixpackViewModel();
                        FVM.HiddenHistory = CollectionViewSource.GetDefaultView(HiddenList);

                        this.DataContext = FVM;
                    }));
                });
                this.backgroundWorker.RunWorkerAsync();
            }
            catch (Exception err)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, err.ToString(), "");
            }
        }
        /// <summary>
        /// Builds FixpackList from upgdata on a BackgroundWorker. Back on the UI thread it writes
        /// the title with the available count, binds the list and disables Install when nothing is
        /// selected. upgdata is stored in upgrade, which ItemInstall, CBInstall and ItemDownload
        /// index by object id. That assignment happens inside DoWork, so it is not in place yet
        /// when GetCheck returns.
        /// </summary>
        private void GetCheck(Upgrade upgdata)
        {
            try
            {
                this.backgroundWorker = new BackgroundWorker();
                this.backgroundWorker.WorkerSupportsCancellation = true;
                this.backgroundWorker.DoWork += new DoWorkEventHandler((object s, DoWorkEventArgs o) =>
                {
                    upgrade = upgdata;
                    FixpackList = new List<Fixpack>();

                    foreach (DictionaryEntry dic in upgrade)
                    {
                        UpgradeItem data = (UpgradeItem)dic.Value;
                        string img = string.Empty;
                        string statusimg = string.Empty;
                        bool flag = false;

                        // With a null SelectList every item starts selected; otherwise only the
                        // ObjectIds found in SelectList are ticked.
                        if (SelectList != null)
                        {
                            if (SelectList.Contains(data.ObjectId))
                            {
                                flag = true;
                            }
                        } else
                        {
                            flag = true;
                        }
                        if (data.Reboot == UpgradeItem.RebootTypeEnum.REBOOT)
                        {
                            img = RebootImg;
                        }
                        else if (data.Reboot == UpgradeItem.RebootTypeEnum.SHUTDOWN)
                        {
                            img = ShutdownImg;
                        }
                        else
                        {
                            img = "";
                        }
                        if (data.DoesFPBFileExist)
                        {
                            statusimg = DownloadFinishImg;
                        }
                        else
                        {
                            statusimg = DownloadImg;
                        }
                        // Rows are built the same way as in GetHidden, including the truncated MB
                        // size; each starts as UNINSTALL and is updated later by StatusChange.
                        FixpackList.Add(new Fixpack
                        {
                            ObjId = data.ObjectId,
                            Select = flag,
                            Name = data.DisplayName,
                            Version = data.Version,
                            Reboot = img,
                            Size = ((int)((Convert.ToInt32(data.R8) / 1048576.0) * 100) / 100.0).ToString() + " MB",
                            Status = "",
                            Description = data.Description,
                            StatusCode = InstallStatus.UNINSTALL,
                            StatusImg = statusimg,
                            ResultImg = FailImg
                        });
                    }
                });
                this.backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((object s, RunWorkerCompletedEventArgs args) =>
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        string mainava = (string)Application.Current.FindResource("MainAvailable");
                        string mainfix = (string)Application.Current.FindResource("TabFixPackUpdates");
                        // The (N) placeholder in MainAvailable takes f.Upgrade.Count, not the size
                        // of upgdata or FixpackList; the counts agree when upgdata is f.Upgrade,
                        // as it is in ToMainTab and but_fpk_MouseDown.
                        mainava = mainava.Replace("(N)", f.Upgrade.Count.ToString());

                        lab_main_title.Content = mainfix + ": " + UpdaterEnvironment.Model + " (" + mainava + ")";

                        FVM = new FixpackViewModel();
                        FVM.Fixpacks = CollectionViewSource.GetDefaultView(FixpackList);

                        // ckcount mirrors the selection: the SelectList size when there is one,
                        // otherwise all rows, since every row was ticked above. Example: 5 rows
                        // and no SelectList give 5; an empty SelectList gives 0 and disables
                        // Install. This method only turns the button off.
                        if (SelectList != null)
                        {
                            ckcount = SelectList.Count;
                        } else
                        {
                            ckcount = FixpackList.Count;
                        }

                        if (ckcount == 0)
                        {
                            but_main_Install.IsEnabled = false;
                        }
                        this.DataContext = FVM;
                    }));
                });
                this.backgroundWorker.RunWorkerAsync();
            }
            catch (Exception err)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, err.ToString(), "");
            }
        }

        /// <summary>
        /// Completion handler for the upgrade check. Only SUCCESS loads the list through GetCheck,
        /// and any other result leaves FixpackList as it was; in both cases the check window is
        /// closed and InCheckStatus is cleared.
        /// </summary>
        private void CBCheck(Flow.CheckUpgradesCompletedEventArgs e)
        {
            try
            {
                Flow.CheckUpgradesErrorCode errorcode = e.ErrorCode;

                if (errorcode == Flow.CheckUpgradesErrorCode.SUCCESS)
                {
                    GetCheck(e.Upgrade);
                }
                // Close is queued through Dispatcher.BeginInvoke because a WPF window may only be
                // touched from its own thread. The null test covers a check whose window was never
                // created.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (checkwindow != null)
                        checkwindow.Close();
                }));

                InCheckStatus = false;
            }
            catch (Exception err)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, err.ToString(), "");
            }
        }

        /// <summary>
        /// Switches to the main tab: hides Finish and Restore, reloads the list from f.Upgrade, and
        /// shows Check and Install. Because GetCheck works in the background, the rows appear after
        /// this method returns, while the f.Upgrade.Count test below runs at once.
        /// </summary>
        private void ToMainTab()
        {
            tab = (int)TABSTATUS.MAIN;
            but_main_finish.Visibility = Visibility.Hidden;
            but_hidden_restore.Visibility = Visibility.Hidden;
            GetCheck(f.Upgrade);
            MainTab.IsSelected = true;

            but_main_check.Visibility = Visibility.Visible;
            but_main_Install.Visibility = Visibility.Visible;

            hide_update_menu.IsEnabled = false;
            if(f.Upgrade.Count == 0)
            {
                but_main_Install.IsEnabled = false;
            }
        }

        /// <summary>
        /// Updates every row whose ObjId equals ObjId and whose StatusCode differs from statuscode,
        /// so a repeat of the current status changes nothing. DOWNLOADFAIL sets only ResultImg;
        /// DOWNLOADSUCCESS and UNDOWNLOAD set only StatusImg; INSTALLFAIL, INTALLSUCCESS and POST
        /// set both; any other code changes only StatusCode. Rows change in place, so
        /// ItemCompleteDownload and ItemDownload call Install_DataGrid.Items.Refresh to redraw.
        /// </summary>
        public void StatusChange(string ObjId, InstallStatus statuscode)
        {
            try
            {
                for (int i = 0; i < FixpackList.Count; i++)
                {
                    // All rows are visited, so duplicate ObjIds are all updated. A row with a null
                    // ObjId throws here; the exception is logged and ends the loop.
                    if (FixpackList[i].ObjId.Equals(ObjId) && FixpackList[i].StatusCode != statuscode)
                    {
                        FixpackList[i].StatusCode = statuscode;
                        if (statuscode == InstallStatus.DOWNLOADFAIL)
                        {
                            FixpackList[i].ResultImg = FailImg;
                        }
                        else if (statuscode == InstallStatus.DOWNLOADSUCCESS)
                        {
                            FixpackList[i].StatusImg = DownloadFinishImg;
                        }
                        else if (statuscode == InstallStatus.INSTALLFAIL)
                        {
                            FixpackList[i].ResultImg = FailImg;
                            FixpackList[i].StatusImg = FailImg;
                        }
                        else if (statuscode == InstallStatus.INTALLSUCCESS)
                        {
                            FixpackList[i].ResultImg = DoneImg;
                            FixpackList[i].StatusImg = DoneImg;
                        }
                        else if (statuscode == InstallStatus.UNDOWNLOAD)
                        {
                            FixpackList[i].StatusImg = DownloadImg;
                        }
                        else if (statuscode == InstallStatus.POST)
                        {
                            FixpackList[i].ResultImg = PostImg;
                            FixpackList[i].StatusImg = PostImg;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, err.ToString(), "");
            }
        }

        /// <summary>
        /// Marks one item as downloaded and redraws the install grid so the new status image shows.
        /// </summary>
        public void ItemCompleteDownload(string ObjId)
        {
            try
            {
                StatusChange(ObjId, InstallStatus.DOWNLOADSUCCESS);
                Install_DataGrid.Items.Refresh();
            }
            catch (Exception err)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, err.ToString(), "");
            }
        }

        /// <summary>
        /// Starts installing each item that is in both SelectList and downloadeditem, then writes
        /// the status text with that count. The analytics and report calls run before the try, so
        /// their exceptions are not logged here and stop the method.
        /// </summary>
        private void ItemInstall()
        {
            Analytics alu = new Analytics();
            alu.ALUGAReport(UpdaterEnvironment.Model, "Before install B process",
                "Count", UpdaterEnvironment.GAKeyDim, UpdaterEnvironment.GAShost, UpdaterEnvironment.GASaccount);

            Report rmc = new Report();
            rmc.AddFPToResult(new Result(string.Empty, string.Empty, "User behavior", string.Empty, "0", "Before install B process"));
            rmc.SendReport();

            try
            {
                ToInstallTab();
                int installcount = 0;

                // CBInstall is attached to each entry before the selection test, and only entries
                // that pass the test are counted and installed. A null SelectList throws at the
                // test and ends the loop through the catch.
                foreach (DictionaryEntry dic in upgrade)
                {
                    UpgradeItem data = (UpgradeItem)dic.Value;
                    data.InstallCompleted += new UpgradeItem.InstallCompletedEventHandler(CBInstall);
                    if (SelectList.Contains(data.ObjectId) && downloadeditem.Contains(data.ObjectId))
                    {
                        installcount++;
                        data.Install();
                    }
                }
                // Every placeholder takes installcount: (N) is replaced, and "(A" and "B)" become
                // the count with their parentheses, so a text containing "(A/B)" reads "(3/3)"
                // when three items started.
                string installin = (string)Application.Current.FindResource("Installing");
                installin = installin.Replace("(N)", installcount.ToString());
                installin = installin.Replace("(A", "(" + installcount.ToString());
                installin = installin.Replace("B)", installcount.ToString() + ")");

                lab_install_status.Content = installin;
            }
            catch (Exception err)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, err.ToString(), "");
            }
        }

        /// <summary>
        /// Install completion callback for one item. Its work is queued on the dispatcher, where it
        /// maps the error code to a row status, sets shutdown or reboot from the item's Reboot type
        /// for POST and success results, and counts the results.
        /// </summary>
        public void CBInstall(UpgradeItem.InstallCompletedEventArgs e)
        {
            try
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Only FAILED marks a failure; every code other than FAILED and POST counts as
                    // success.
                    if (e.ErrorCode == UpgradeItem.InstallUpgradeErrorCode.FAILED)
                    {
                        StatusChange(e.ObjId, InstallStatus.INSTALLFAIL);
                    }
                    else if (e.ErrorCode == UpgradeItem.InstallUpgradeErrorCode.POST)
                    {
                        StatusChange(e.ObjId, InstallStatus.POST);
                        // The item is looked up in upgrade by ObjId. FAILED results skip this
                        // lookup, so a failed item never sets shutdown or reboot.
                        UpgradeItem intstatus = (UpgradeItem)upgrade[e.ObjId];
                        if (intstatus.Reboot == UpgradeItem.RebootTypeEnum.SHUTDOWN)
                        {
                            shutdown = true;
                        }
                        else if (intstatus.Reboot == UpgradeItem.RebootTypeEnum.REBOOT)
                        {
                            reboot = true;
                        }
                    }
                    else
                    {
                        StatusChange(e.ObjId, InstallStatus.INTALLSUCCESS);
                        UpgradeItem intstatus = (UpgradeItem)upgrade[e.ObjId];
                        if (intstatus.Reboot == UpgradeItem.RebootTypeEnum.SHUTDOWN)
                        {
                            shutdown = true;
                        }
                        else if (intstatus.Reboot == UpgradeItem.RebootTypeEnum.REBOOT)
                        {
                            reboot = true;
                        }
                    }
                    // Every result counts, failed or not. When the count equals NumOfInstall the
                    // finish list is redrawn and ToFinishTab runs; for example, with NumOfInstall
                    // 3 this happens on the third callback.
                    InstallCompleted++;
                    if (InstallCompleted == NumOfInstall)
                    {
                        Finish.Items.Refresh();
                        ToFinishTab();
                    }

                }));

            }
            catch (Exception err)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, err.ToString(), "");
            }
        }

        /* Show messages in install tab */
        private void ToInstallTab()
        {
            try
            {
                // Hides the Stop button and makes the progress bar indeterminate for the install
                // phase, replacing the byte-based value ItemDownload set.
                tab = (int)TABSTATUS.INSTALL;
                but_main_stop.Visibility = Visibility.Hidden;
                lab_install_title.Content = (string)Application.Current.FindResource("NotifyWindowInstall");
                progressBar1.IsIndeterminate = true;
            }
            catch (Exception err)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, err.ToString(), "");
            }
        }

        /// <summary>
        /// Download progress handler. On the dispatcher it records the latest byte count for
        /// e.ObjId, sums all recorded counts into progressBar1 and the status text, and then acts
        /// on the event's code: COMPLETED records the item and may start ItemInstall, TRANSFERRING
        /// marks it not yet downloaded, and ERROR drops it from NumOfInstall.
        /// </summary>
        public void ItemDownload(UpgradeItem.DownloadEventArgs e)
        {
            try
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    lab_install_status.Content = "";

                    // A COMPLETED event with zero bytes stores the item's full R8 value, so that
                    // item still adds its whole share to the total.
                    if (e.ErrorCode == UpgradeItem.DownloadUpgradeErrorCode.COMPLETED && e.ByteTransfered == 0)
                    {

                        UpgradeItem data = (UpgradeItem)upgrade[e.ObjId];
                        // If the ht indexer yields null, the key is added; otherwise its entry is
                        // overwritten.
                        if (ht[e.ObjId] != null)
                            ht[e.ObjId] = Convert.ToUInt64(data.R8);
                        else
                            ht.Add(e.ObjId, Convert.ToUInt64(data.R8));
                    }
                    else if (e.ErrorCode != UpgradeItem.DownloadUpgradeErrorCode.ERROR)
                    {
                        // Every other non-ERROR event, including COMPLETED with a nonzero count,
                        // replaces the stored value with e.ByteTransfered, so each item holds its
                        // latest count rather than a sum of deltas. ERROR leaves the stored value
                        // as it was.
                        if (ht[e.ObjId] != null)
                            ht[e.ObjId] = e.ByteTransfered;
                        else
                            ht.Add(e.ObjId, e.ByteTransfered);
                    }
                    // Example: stored values 30000000 and 20000000 with totalsize 100000000 give
                    // total 50000000 and percent 50. statussize truncates totalsize/1048576 =
                    // 95.367... to two decimals, here 95.36.
                    ulong total = 0;
                    foreach (DictionaryEntry dic in ht)
                    {
                        total += (ulong)dic.Value;
                    }
                    string statussize = ((int)((totalsize / 1048576.0) * 100) / 100.0).ToString();
                    double percent = ((double)total / totalsize) * 100;
                    string istr = (string)Application.Current.FindResource("TransferStatus");
                    string downstr = (string)Application.Current.FindResource("DownloadDes");
                    istr = istr.Replace("(N1)", statussize);
                    istr = istr.Replace("(N2)", ((int)percent).ToString());
                    downstr = downstr.Replace("(N)", NumOfInstall.ToString());

                    lab_install_status.Content = downstr + " " + istr;
                    // The bar receives the raw byte sum, not the percentage.
                    progressBar1.Value = total;

                    if (e.ErrorCode == UpgradeItem.DownloadUpgradeErrorCode.COMPLETED)
                    {
                        // Completed items go into downloadeditem, which ItemInstall also checks.
                        // Install starts only when that count equals NumOfInstall and InstallFlag
                        // is set, and the bar is first forced to its Maximum.
                        downloadeditem.Add(e.ObjId);
                        StatusChange(e.ObjId, InstallStatus.DOWNLOADSUCCESS);
                        if (downloadeditem.Count == NumOfInstall && InstallFlag)
                        {
                            progressBar1.Value = progressBar1.Maximum;
                            ItemInstall();
                        }
                        Install_DataGrid.Items.Refresh();
                        return;
                    }

                    // TRANSFERRING sets UNDOWNLOAD, which shows the download image; this path
                    // returns before any grid refresh.
                    if (e.ErrorCode == UpgradeItem.DownloadUpgradeErrorCode.TRANSFERRING)
                    {
                        StatusChange(e.ObjId, InstallStatus.UNDOWNLOAD);
                        return;
                    }
                    // On ERROR the failed item is taken out of NumOfInstall, so the batch counts
                    // as finished once every remaining item has downloaded. Example: 3 queued, 2
                    // downloaded, third fails: NumOfInstall becomes 2, 2 - 2 == 0, and
                    // installation starts for the two, as on success only while InstallFlag is set.
                    if (e.ErrorCode == UpgradeItem.DownloadUpgradeErrorCode.ERROR)
                    {
                        StatusChange(e.ObjId, InstallStatus.DOWNLOADFAIL);
                        NumOfInstall--;
                        if (NumOfInstall - downloadeditem.Count == 0)
                        {
                            // If nothing downloaded at all, for example one queued item that
                            // failed so NumOfInstall and downloadeditem are both 0, the failure is
                            // sent to analytics and the report, and the finish tab opens with
                            // nothing installed.
                            if (downloadeditem.Count == 0)
                            {
                                Analytics alu = new Analytics();
                                alu.ALUGAReport(UpdaterEnvironment.Model, "All B download failed",
                                    "Count", UpdaterEnvironment.GAKeyDim, UpdaterEnvironment.GAShost, UpdaterEnvironment.GASaccount);

                                Report rmc = new Report();
                                rmc.AddFPToResult(new Result(string.Empty, string.Empty, "User behavior", string.Empty, "0", "All B download failed"));
                                rmc.SendReport();
                                ToFinishTab();
                            }
                            else if (InstallFlag)
                            {
                                ItemInstall();
                            }
                        }
                        Install_DataGrid.Items.Refresh();
                    }
                }));
            }
            catch (Exception err)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, err.ToString(), "");
            }
        }

        /// <summary>
        /// Opens Settings unless InInstalling is set.
        /// </summary>
        private void but_set_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!InInstalling)
                SettingsTab.IsSelected = true;
        }

        /// <summary>
        /// Reloads the fix pack list from f.Upgrade and shows the main tab; the click is ignored
        /// while InInstalling is set.
        /// </summary>
        private void but_fpk_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!InInstalling)
            {
                GetCheck(f.Upgrade);
                MainTab.IsSelected = true;
            }
        }

        /// <summary>
        /// Closes the main window directly, without the InInstalling test the other header handlers
        /// use.
        /// </summary>
        private void img_close_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        /* check window status */

        private void ShowCheckWindow()
        {
            try
            {
                // A new CheckWindow is created for each check with DPI passed in, and CKStop is
                // subscribed so the window's stop request reaches this class.
                checkwindow = new CheckWindow(DPI);
                checkwindow.CheckStopCompleted += new CheckWindow.CheckCompletedHandler(CKStop);
                // Places the check window 70 units right of and 110 below the main window's
                // top-left corner.
                checkwindow.Left = Left + 70;
                checkwindow.Top = Top + 110;
                checkwindow.Show();
            }
            catch (Exception err)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, err.ToString(), "");
            }
        }

        /// <summary>
        /// Each Checked handler writes its interval straight to
        /// UpdaterEnvironment.UpdateTimeInterval: 30, 7 or 1 days, or TimeSpan.MaxValue for the
        /// none option. SettingLoading matches these exact values when reading the setting back.
        /// </summary>
        private void radio_settings_month_Checked(object sender, RoutedEventArgs e)
        {
            UpdaterEnvironment.UpdateTimeInterval = new TimeSpan(30, 0, 0, 0);
        }

        private void radio_settings_week_Checked(object sender, RoutedEventArgs e)
        {
            UpdaterEnvironment.UpdateTimeInterval = new TimeSpan(7, 0, 0, 0);
        }

        private void radio_settings_day_Checked(object sender, RoutedEventArgs e)
        {
            UpdaterEnvironment.UpdateTimeInterval = new TimeSpan(1, 0, 0, 0);
        }

        private void radio_settings_non_Checked(object sender, RoutedEventArgs e)
        {
            UpdaterEnvironment.UpdateTimeInterval = TimeSpan.MaxValue;
        }

        /// <summary>
        /// Shows the hidden history tab. tab is set to TABSTATUS.MAIN here, as in ToMainTab.
        /// GetHidden loads in the background, so the rows appear after the tab is selected; Check
        /// and Install are hidden and Restore is shown.
        /// </summary>
        private void ToHiddenTab()
        {
            tab = (int)TABSTATUS.MAIN;
            but_main_finish.Visibility = Visibility.Hidden;
            GetHidden(f.HiddenHistory);

            HiddenHistoryTab.IsSelected = true;
            restore_update_menu.IsEnabled = false;
            but_main_check.Visibility = Visibility.Hidden;
            but_main_Install.Visibility = Visibility.Hidden;
            but_hidden_restore.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Selects the history tab first, then rebuilds its list synchronously through
        /// HistoryLoading.
        /// </summary>
        private void ToHistoryTab()
        {
            HistoryTab.IsSelected = true;
            HistoryLoading();
        }

        /// <summary>
        /// Builds HistoryList from f.UpgradeHistory on the calling thread and binds it through a
        /// new FixpackViewModel set as DataContext, replacing whatever view model the other loaders
        /// set.
        /// </summary>
        private void HistoryLoading()
        {
            try
            {
                HistoryList = new List<HistoryData>();
                foreach (DictionaryEntry dic in f.UpgradeHistory)
                {
                    UpgradeItem data = (UpgradeItem)dic.Value;
                    HistoryList.Add(new HistoryData
                    {
                        Name = data.DisplayName,
                        Version = data.Version,
                        InstallDate = data.InstalledTime.ToString()
                    });
                }
                FVM = new FixpackViewModel();
                FVM.Historys = CollectionViewSource.GetDefaultView(HistoryList);

                this.DataContext = FVM;
            }
            catch (Exception err)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, err.ToString(), "");
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// These hover and leave handlers swap the header button images between the h and n
        /// sources, creating a new BitmapImage on each swap. They are ignored while InInstalling is
        /// set, so the images stay as they are during an install.
        /// </summary>
        private void img_help_n_MouseMove(object sender, MouseEventArgs e)
        {
            if (!InInstalling)
            {
                helpImg.Source = new BitmapImage(btn_help_hSource);
            }
        }

        private void img_help_n_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!InInstalling)
            {
                helpImg.Source = new BitmapImage(btn_help_nSource);
            }
        }

        private void img_min_n_MouseMove(object sender, MouseEventArgs e)
        {
            if (!InInstalling)
            {
                minImg.Source = new BitmapImage(btn_mini_hSource);
            }
        }

        private void img_min_n_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!InInstalling)
            {
                minImg.Source = new BitmapImage(btn_mini_nSource);
            }
        }

        private void img_close_n_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!InInstalling)
            {
                closeImg.Source = new BitmapImage(btn_close_nSource);
            }
        }

        /// <summary>
        /// Draws one interval radio image; rb_click chooses the image from the button state and
        /// that setting's selected flag. The radio_normal path is kept only if st matches none of
        /// the four cases.
        /// </summary>
        private void radio_but(System.Windows.Controls.Image img, BUTTONSTATUS bs, SETTINGS st)
        {
            try
            {
                Uri path = new Uri(@"/updater;component/Images144/radiobutton/radio_normal.png", UriKind.Relative);
                switch (st)
                {
                    case SETTINGS.MONTH:
                        path = rb_click(bs, rb_month, st);
                        break;
                    case SETTINGS.WEEK:
                        path = rb_click(bs, rb_week, st);
                        break;
                    case SETTINGS.DAY:
                        path = rb_click(bs, rb_day, st);
                        break;
                    case SETTINGS.NON:
                        path = rb_click(bs, rb_non, st);
                        break;
                }

                // new BitmapImage throws if the path cannot be loaded; the error is logged and the
                // image keeps its previous source.
                img.Source = new BitmapImage(path);
            }
            catch (Exception err)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, err.ToString(), "");
            }
        }

        /// <summary>
        /// Returns the image for a radio button and, when an unselected button is pressed, makes
        /// that setting the only selected one. Selected: HOVER gives radio_h2_hSource, NORMAL and
        /// DISABLE give radio_n2_hSource. Unselected: HOVER gives radio_h_hSource, NORMAL gives
        /// radio_n_hSource. Every other case, including PRESS, falls through to radio_p_hSource.
        /// </summary>
        private Uri rb_click(BUTTONSTATUS bs, bool flag, SETTINGS st)
        {
            // Pressing a button that is already selected arrives here with PRESS, matches no case,
            // and returns radio_p_hSource without touching the interval or the other buttons.
            if (flag)
            {
                switch (bs)
                {
                    case BUTTONSTATUS.HOVER:
                        return radio_h2_hSource;
                    case BUTTONSTATUS.NORMAL:
                        return radio_n2_hSource;
                    case BUTTONSTATUS.DISABLE:
                        return radio_n2_hSource;
                }
            }
            else
            {
                switch (bs)
                {
                    case BUTTONSTATUS.HOVER:
                        return radio_h_hSource;
                    case BUTTONSTATUS.NORMAL:
                        return radio_n_hSource;
                    case BUTTONSTATUS.PRESS:
                        // A press stores the interval, sets this setting's flag, clears the other
                        // three flags and redraws the other three images as unselected normal; the
                        // pressed image itself comes from the return below.
                        switch (st)
                        {
                            case SETTINGS.WEEK:
                                UpdaterEnvironment.UpdateTimeInterval = new TimeSpan(7, 0, 0, 0);
                                rb_week = true;
                                rb_month = false;
                                rb_day = false;
                                rb_non = false;
                                rb_settings_day.Source = new BitmapImage(radio_n_hSource);
                                rb_settings_month.Source = new BitmapImage(radio_n_hSource);
                                rb_settings_non.Source = new BitmapImage(radio_n_hSource);
                                break;
                            case SETTINGS.MONTH:
                                UpdaterEnvironment.UpdateTimeInterval = new TimeSpan(30, 0, 0, 0);
                                rb_month = true;
                                rb_week = false;
                                rb_day = false;
                                rb_non = false;
                                rb_settings_week.Source = new BitmapImage(radio_n_hSource);
                                rb_settings_day.Source = new BitmapImage(radio_n_hSource);
                                rb_settings_non.Source = new BitmapImage(radio_n_hSource);
                                break;
                            case SETTINGS.DAY:
                                UpdaterEnvironment.UpdateTimeInterval = new TimeSpan(1, 0, 0, 0);
                                rb_month = false;
                                rb_week = false;
                                rb_non = false;
                                rb_day = true;
                                rb_settings_week.Source = new BitmapImage(radio_n_hSource);
                                rb_settings_month.Source = new BitmapImage(radio_n_hSource);
                                rb_settings_non.Source = new BitmapImage(radio_n_hSource);
                                break;
                            case SETTINGS.NON:
                                UpdaterEnvironment.UpdateTimeInterval = TimeSpan.MaxValue;
                                rb_non = true;
                                rb_month = false;
                                rb_week = false;
                                rb_day = false;
                                rb_settings_day.Source = new BitmapImage(radio_n_hSource);
                                rb_settings_week.Source = new BitmapImage(radio_n_hSource);
                                rb_settings_month.Source = new BitmapImage(radio_n_hSource);
                                break;
                        }

                        break;
                    case BUTTONSTATUS.FOCUS:
                        break;
                    case BUTTONSTATUS.DISABLE:
                        break;
                }
            }
            return radio_p_hSource;
        }

        /// <summary>
        /// Shows the hover image only when the left button is up, so moving over the control while
        /// pressing leaves the pressed image in place.
        /// </summary>
        private void rb_settings_month_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                radio_but((System.Windows.Controls.Image)sender, BUTTONSTATUS.HOVER, SETTINGS.MONTH);
            }
        }

        /// <summary>
        /// Leaving redraws with NORMAL, which rb_click maps to the selected or unselected normal
        /// image depending on rb_month.
        /// </summary>
        private void rb_settings_month_MouseLeave(object sender, MouseEventArgs e)
        {
            radio_but((System.Windows.Controls.Image)sender, BUTTONSTATUS.NORMAL, SETTINGS.MONTH);
        }

        private void rb_settings_month_MouseDown(object sender, MouseButtonEventArgs e)
        {
            radio_but((System.Windows.Controls.Image)sender, BUTTONSTATUS.PRESS, SETTINGS.MONTH);
        }

        /// <summary>
        /// Week uses the same press and leave handling as month; both presses go through rb_click's
        /// PRESS branch.
        /// </summary>
        private void rb_settings_week_MouseDown(object sender, MouseButtonEventArgs e)
        {
            radio_but((System.Windows.Controls.Image)sender, BUTTONSTATUS.PRESS, SETTINGS.WEEK);
        }

        private void rb_settings_week_MouseLeave(object sender, MouseEventArgs e)
        {
            radio_but((System.Windows.Controls.Image)sender, BUTTONSTATUS.NORMAL, SETTINGS.WEEK);
        }
    }
}
