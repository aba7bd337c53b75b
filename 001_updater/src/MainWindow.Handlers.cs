/*
 * Handles the updater main window's user input and moves it through its download, stop, install
 * and finish stages. The install button keeps only the selected fixpacks in FixpackList and
 * records their ids in SelectList. It then subscribes each matching UpgradeItem to ItemDownload,
 * starts its download and adds its size to the progress bar maximum. The stop button either
 * cancels unfinished downloads at once or opens a modeless StopWindow, whose answer arrives in
 * StopDownloadCB. That callback cancels, installs or finishes based on SelectList, downloadeditem
 * and NumOfInstall, and ToFinishTab may then offer a reboot or shutdown. Checkbox handlers keep
 * running counts that enable the Install and Restore buttons. InInstalling blocks the title-bar
 * buttons, and InStopStatus blocks a second stop request.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using System.Windows.Threading;
using System.Collections;
using System.IO;
using Microsoft.Win32;
using System.Windows.Forms;
using updater.misc;
using System.Management;

namespace updater
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Hover images are applied only while the left button is up, so moving over the image with
        /// the button held keeps the pressed look set by MouseDown.
        /// </summary>
        private void rb_settings_week_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                radio_but((System.Windows.Controls.Image)sender, BUTTONSTATUS.HOVER, SETTINGS.WEEK);
            }
        }

        /// <summary>
        /// Shows the pressed state for the day option as soon as the button goes down. The matching
        /// MouseLeftButtonUp handler returns it to NORMAL.
        /// </summary>
        private void rb_settings_day_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            radio_but((System.Windows.Controls.Image)sender, BUTTONSTATUS.PRESS, SETTINGS.DAY);
        }

        /// <summary>
        /// Leaving the image always returns it to NORMAL, even if it was pressed or hovered.
        /// </summary>
        private void rb_settings_day_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            radio_but((System.Windows.Controls.Image)sender, BUTTONSTATUS.NORMAL, SETTINGS.DAY);
        }

        /// <summary>
        /// As with the week option, hover is skipped while the left button is held.
        /// </summary>
        private void rb_settings_day_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                radio_but((System.Windows.Controls.Image)sender, BUTTONSTATUS.HOVER, SETTINGS.DAY);
            }
        }

        /// <summary>
        /// Press handler for the NON option, mirroring the day and week handlers.
        /// </summary>
        private void rb_settings_non_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            radio_but((System.Windows.Controls.Image)sender, BUTTONSTATUS.PRESS, SETTINGS.NON);
        }

        /// <summary>
        /// Resets the NON image to its normal look when the pointer leaves.
        /// </summary>
        private void rb_settings_non_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            radio_but((System.Windows.Controls.Image)sender, BUTTONSTATUS.NORMAL, SETTINGS.NON);
        }

        /// <summary>
        /// Hover for the NON option, skipped during a left-button drag.
        /// </summary>
        private void rb_settings_non_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                radio_but((System.Windows.Controls.Image)sender, BUTTONSTATUS.HOVER, SETTINGS.NON);
            }
        }


        /// <summary>
        /// Greys out the help and close images and the settings, history and hidden button text
        /// while a download or install runs. button_enable, called from ToFinishTab, puts back the
        /// normal images and white text.
        /// </summary>
        private void button_disable()
        {
            helpImg.Source = new BitmapImage(btn_help_dSource);
            closeImg.Source = new BitmapImage(btn_close_dSource);
            BrushConverter bc = new BrushConverter();
            // BrushConverter parses the hex colour string into a Brush. A new brush is converted
            // for each of the three buttons.
            but_set.Foreground = (System.Windows.Media.Brush)bc.ConvertFrom("#8c8c8c");
            but_his.Foreground = (System.Windows.Media.Brush)bc.ConvertFrom("#8c8c8c");
            but_hidden.Foreground = (System.Windows.Media.Brush)bc.ConvertFrom("#8c8c8c");
        }

        /// <summary>
        /// Reverses button_disable: normal help and close images and white foreground on the three
        /// tab buttons.
        /// </summary>
        private void button_enable()
        {
            helpImg.Source = new BitmapImage(btn_help_nSource);
            closeImg.Source = new BitmapImage(btn_close_nSource);
            BrushConverter bc = new BrushConverter();
            but_set.Foreground = (System.Windows.Media.Brush)bc.ConvertFrom("#ffffff");
            but_his.Foreground = (System.Windows.Media.Brush)bc.ConvertFrom("#ffffff");
            but_hidden.Foreground = (System.Windows.Media.Brush)bc.ConvertFrom("#ffffff");
        }

        /// <summary>
        /// Resets all per-run install state before a new install. The statements run in order
        /// inside one try. If FindResource throws, for example on a missing key, the progress bar,
        /// InStopStatus and InstallFlag keep their old values and only a log entry is written.
        /// </summary>
        private void install_init()
        {
            try
            {
                InstallCompleted = 0;
                totalsize = 0;
                reboot = false;
                shutdown = false;
                // downloadeditem and SelectList are replaced by fresh empty lists here. SelectList
                // is filled again by the install click right after this call.
                ht = new System.Collections.Hashtable();
                downloadeditem = new List<string>();
                SelectList = new List<string>();
                lab_install_title.Content = (string)System.Windows.Application.Current.FindResource("DownloadTitle");
                progressBar1.Value = 0;
                progressBar1.IsIndeterminate = false;
                InStopStatus = false;
                // InstallFlag is cleared by the stop button while the stop dialog is open and set
                // back in StopDownloadCB when the user cancels that dialog.
                InstallFlag = true;
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, ex.ToString(), "");
            }
        }
       
        /// <summary>
        /// Setting InInstalling makes the help, minimize and close image handlers ignore presses
        /// and stops Window_SizeChanged from closing the window on minimize. The check, install and
        /// restore buttons are hidden and only stop stays visible.
        /// </summary>
        private void ToDownloadTab()
        {
            InInstalling = true;
            but_main_check.Visibility = System.Windows.Visibility.Hidden;
            but_main_Install.Visibility = System.Windows.Visibility.Hidden;
            but_hidden_restore.Visibility = System.Windows.Visibility.Hidden;
            but_main_stop.Visibility = System.Windows.Visibility.Visible;
            Installtab.IsSelected = true;
        }
       
        private void but_main_Install_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An install click is ignored while an update check is still running.
                if (InCheckStatus) return;
                install_init();
                // The loop walks a ToArray snapshot, so unselected items can be removed from
                // FixpackList during it. Afterwards FixpackList holds exactly the selected items,
                // in their old order. StopDownloadCB and StopDownload index this trimmed list.
                foreach (Fixpack p in FixpackList.ToArray())
                {
                    if (p.Select)
                    {
                        SelectList.Add(p.ObjId);
                    }
                    else
                    {
                        FixpackList.Remove(p);
                    }
                }
                // Example: with five fixpacks of which two are selected, SelectList gets the two
                // ObjIds, FixpackList shrinks to two and NumOfInstall becomes 2.
                NumOfInstall = SelectList.Count;
                // With nothing selected, no report is sent and the tab does not change.
                // FixpackList has still been emptied by the loop above.
                if (NumOfInstall > 0)
                {
                    // Sends one analytics event and one user-behaviour report per install click,
                    // before any download starts.
                    Analytics an = new Analytics();
                    an.ALUGAReport(UpdaterEnvironment.Model, "User click install", "Count", UpdaterEnvironment.GAKeyDim, UpdaterEnvironment.GAShost, UpdaterEnvironment.GASaccount);
                    Report report = new Report();
                    report.AddFPToResult(new Result(string.Empty, string.Empty, "User behavior", string.Empty, "0", "User click install"));//add F&P
                    report.SendReport();//add F&P

                    button_disable();
                    ToDownloadTab();
                    // upgrade is enumerated as dictionary entries whose values are UpgradeItem
                    // objects. Only items whose ObjectId is in SelectList are downloaded.
                    foreach (System.Collections.DictionaryEntry entry in upgrade)
                    {
                        UpgradeItem u = (UpgradeItem)entry.Value;
                        if (SelectList.Contains(u.ObjectId))
                        {
                            // ItemDownload is attached before Download is called, so the handler
                            // is in place when the download begins.
                            u.DownloadEvent += new UpgradeItem.DownloadEventHandler(ItemDownload);
                            u.Download();
                            // totalsize sums the R8 values of the selected items, for example
                            // "1000" and "2500" give 3500. Convert.ToUInt32 throws on text that is
                            // not a number or is outside the uint range. The exception is logged
                            // below, after that item's download has already started, and the
                            // progress maximum is left unset.
                            totalsize += Convert.ToUInt32(u.R8);
                        }
                    }
                    // The bar's maximum is set only once, after every selected item's size has
                    // been added.
                    progressBar1.Maximum = totalsize;
                }
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, ex.ToString(), "");
            }
        }

        private void but_main_check_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // A new check is started only when none is running. The grid is refreshed first so it
            // shows current item state.
            if (!InCheckStatus)
            {
                Main_DataGrid.Items.Refresh();
                CheckUpdate();
            }
        }
        
        /// <summary>
        /// Swaps the tab header images so the chosen tab uses the "2" variant of its middle image.
        /// The fix tab's left edge uses l2 only when Fixpacks is active, and the right edge uses r2
        /// only when Hidden is active. Every case builds new BitmapImage objects for all nine
        /// pieces. An unknown tab value changes nothing.
        /// </summary>
        private void tabImgchange(TAB tab)
        {
            try
            {

                switch (tab)
                {
                    case TAB.Fixpacks:
                        {
                            tabfixmidImg.Source = new BitmapImage(tab_m2_hSource);
                            tabfixleftImg.Source = new BitmapImage(tab_l2_hSource);
                            tabsettingmidImg.Source = new BitmapImage(tab_m_hSource);
                            tabupdatemidImg.Source = new BitmapImage(tab_m_hSource);
                            tabupdaterightImg.Source = new BitmapImage(tab_r_hSource);
                            tabfixlineImg.Source = new BitmapImage(tab_line_hSource);
                            tabsettinglineImg.Source = new BitmapImage(tab_line_hSource);
                            tabhiddenmidImg.Source = new BitmapImage(tab_m_hSource);
                            tabhiddenlineImg.Source = new BitmapImage(tab_line_hSource);
                            break;
                        }
                    case TAB.Settings:
                        {
                            tabfixmidImg.Source = new BitmapImage(tab_m_hSource);
                            tabfixleftImg.Source = new BitmapImage(tab_l_hSource);
                            tabsettingmidImg.Source = new BitmapImage(tab_m2_hSource);
                            tabupdatemidImg.Source = new BitmapImage(tab_m_hSource);
                            tabupdaterightImg.Source = new BitmapImage(tab_r_hSource);
                            tabfixlineImg.Source = new BitmapImage(tab_line_hSource);
                            tabsettinglineImg.Source = new BitmapImage(tab_line_hSource);
                            tabhiddenmidImg.Source = new BitmapImage(tab_m_hSource);
                            tabhiddenlineImg.Source = new BitmapImage(tab_line_hSource);
                            break;
                        }
                    case TAB.History:
                        {
                            tabfixmidImg.Source = new BitmapImage(tab_m_hSource);
                            tabfixleftImg.Source = new BitmapImage(tab_l_hSource);
                            tabsettingmidImg.Source = new BitmapImage(tab_m_hSource);
                            tabupdatemidImg.Source = new BitmapImage(tab_m2_hSource);
                            tabupdaterightImg.Source = new BitmapImage(tab_r_hSource);
                            tabfixlineImg.Source = new BitmapImage(tab_line_hSource);
                            tabsettinglineImg.Source = new BitmapImage(tab_line_hSource);
                            tabhiddenmidImg.Source = new BitmapImage(tab_m_hSource);
                            tabhiddenlineImg.Source = new BitmapImage(tab_line_hSource);
                            break;
                        }
                    case TAB.Hidden:
                        {
                            tabfixmidImg.Source = new BitmapImage(tab_m_hSource);
                            tabfixleftImg.Source = new BitmapImage(tab_l_hSource);
                            tabsettingmidImg.Source = new BitmapImage(tab_m_hSource);
                            tabupdatemidImg.Source = new BitmapImage(tab_m_hSource);
                            tabupdaterightImg.Source = new BitmapImage(tab_r2_hSource);
                            tabfixlineImg.Source = new BitmapImage(tab_line_hSource);
                            tabsettinglineImg.Source = new BitmapImage(tab_line_hSource);
                            tabhiddenmidImg.Source = new BitmapImage(tab_m2_hSource);
                            tabhiddenlineImg.Source = new BitmapImage(tab_line_hSource);
                            break;
                        }
                    default: break;
                }
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, ex.ToString(), "");
            }
        }

        private void Main_DataGrid_SelectionChanged_1(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected. Together with the upper bound check,
            // this keeps the FixpackList lookup in range. Grid row n is read as FixpackList[n].
            if (Main_DataGrid.SelectedIndex >= 0 && Main_DataGrid.SelectedIndex < FixpackList.Count)
            {
                txt_main_des.Text = FixpackList[Main_DataGrid.SelectedIndex].Description;
                // The hide menu is enabled here but not disabled in the other branch.
                hide_update_menu.IsEnabled = true;
            }
            else
            {
                txt_main_des.Text = string.Empty;
            }
        }


        /// <summary>
        /// Keeps ckcount equal to the number of checked rows in the main grid and enables Install
        /// when it is positive.
        /// </summary>
        private void CheckedStateChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Fixpack current = Main_DataGrid.CurrentItem as Fixpack;
                System.Windows.Controls.CheckBox cb = sender as System.Windows.Controls.CheckBox;
                // While HIDDENCLICK is set, checkbox events are counted and otherwise ignored
                // until select_counter of them have arrived. Example: with select_counter 3, three
                // events are swallowed and the fourth is handled normally. Swallowed events also
                // skip the Install button update below.
                if (this.HIDDENCLICK)
                {
                    hidden_counter += 1;
                    if (hidden_counter == select_counter)
                    {
                        this.HIDDENCLICK = false;
                        hidden_counter = 0;
                    }
                    return;
                }
                else if (current != null && cb != null)
                {
                    // The count changes only when the checkbox disagrees with the model's Select
                    // value. A repeated Checked event for an item already selected therefore does
                    // not count it twice.
                    if ((cb.IsChecked == true) != current.Select)
                    {
                        current.Select = cb.IsChecked == true;
                        if (current.Select)
                        {
                            ckcount += 1;
                        }
                        else
                        {
                            ckcount = ckcount - 1;
                        }
                    }
                }
                // Runs for every event that is not swallowed, including ones with no current item
                // or checkbox.
                if (ckcount > 0)
                {
                    but_main_Install.IsEnabled = true;
                }
                else
                {
                    but_main_Install.IsEnabled = false;
                }

            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, ex.ToString(), "");
            }
        }

        /// <summary>
        /// Same counting scheme as CheckedStateChanged, but for the hidden grid.
        /// hidden_checked_counter drives the Restore button.
        /// </summary>
        private void Hidden_CheckedStateChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Fixpack current = Hidden_DataGrid.CurrentItem as Fixpack;
                System.Windows.Controls.CheckBox cb = sender as System.Windows.Controls.CheckBox;
                // RESTORECLICK swallows hidden_select_counter events, then clears itself and
                // resets restore_counter to zero.
                if (this.RESTORECLICK)
                {
                    restore_counter += 1;
                    if (restore_counter == hidden_select_counter)
                    {
                        RESTORECLICK = false;
                        restore_counter = 0;
                    }
                    return;
                }
                else if (current != null && cb != null)
                {
                    // Counts a change only when the checkbox differs from the item's Select value,
                    // so duplicate events leave the count unchanged.
                    if ((cb.IsChecked == true) != current.Select)
                    {
                        current.Select = cb.IsChecked == true;
                        if (current.Select)
                        {
                            hidden_checked_counter += 1;
                        }
                        else
                        {
                            hidden_checked_counter = hidden_checked_counter - 1;
                        }
                    }
                }
                // Restore is enabled exactly when hidden_checked_counter is positive.
                if (hidden_checked_counter > 0)
                {
                    but_hidden_restore.IsEnabled = true;
                }
                else
                {
                    but_hidden_restore.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, ex.ToString(), "");
            }
        }

        private void FpChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Counts selected items by starting from the total and subtracting each unselected
                // one. Example: 5 items with 3 unselected leaves 2, which enables Install.
                int count = FixpackList.Count();
                foreach (Fixpack fp in FixpackList)
                {
                    if (!fp.Select)
                        count--;
                }
                // This handler only turns Install on. A count of zero leaves the button as it was.
                if (count > 0)
                {
                    but_main_Install.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, ex.ToString(), "");
            }
        }

        /// <summary>
        /// Rebuilds SelectList and HiddenSelectList from the items' Select flags.
        /// Window_SizeChanged calls it before closing on minimize.
        /// </summary>
        private void SaveSelectItem()
        {
            try
            {
                // Selections are captured only when tab is not INSTALL. Otherwise SelectList and
                // HiddenSelectList keep their earlier contents.
                if (tab != (int)TABSTATUS.INSTALL)
                {
                    // A null FixpackList or HiddenList is skipped, and its selection list keeps
                    // its previous value.
                    if (FixpackList != null)
                    {
                        SelectList = new List<string>();
                        foreach (Fixpack p in FixpackList.ToArray())
                        {
                            if (p.Select)
                            {
                                SelectList.Add(p.ObjId);
                            }
                        }
                    }
                    if (HiddenList != null)
                    {
                        HiddenSelectList = new List<string>();
                        foreach (Fixpack p in HiddenList.ToArray())
                        {
                            if (p.Select)
                            {
                                HiddenSelectList.Add(p.ObjId);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, ex.ToString(), "");
            }
        }

        /// <summary>
        /// Receives the StopWindow answer. It runs only after the stop button opened the dialog,
        /// which happens when at least one item had finished downloading.
        /// </summary>
        private void StopDownloadCB(StopWindow.StopWindowEventArgs e)
        {
            try
            {
                // Any result other than CANCEL cancels every selected item that has not finished
                // downloading. CANCEL leaves all downloads running.
                if (e.Result != (int)STOPSTATUS.CANCEL)
                {
                    int count = 0;
                    bool b = false;
                    Analytics an = new Analytics();
                    // FixpackList holds only the selected items here. The lookup in upgrade uses
                    // each item's ObjId as the key.
                    for (int i = 0; i < FixpackList.Count; i++)
                    {
                        UpgradeItem u = (UpgradeItem)upgrade[FixpackList[i].ObjId];
                        if (FixpackList[i].Select && !downloadeditem.Contains(FixpackList[i].ObjId))
                        {
                            u.CancelDownload();
                            // NumOfInstall drops by one per cancelled item. Example: 4 selected
                            // with 1 downloaded and YES gives 3 cancels, NumOfInstall goes from 4
                            // to 1 and one item installs.
                            NumOfInstall--;
                            count++;
                            FixpackList[i].ResultImg = this.FailImg;
                        }
                        else if ((e.Result == (int)STOPSTATUS.YES) && downloadeditem.Contains(FixpackList[i].ObjId))
                        {
                            // CBInstall is attached before Install starts. The analytics event and
                            // both reports below are sent once per installed item, not once per
                            // dialog answer.
                            u.InstallCompleted += new UpgradeItem.InstallCompletedEventHandler(CBInstall);
                            u.Install();
                            b = true;
                            an.ALUGAReport(UpdaterEnvironment.Model, "Stop downloading B", "Count", UpdaterEnvironment.GAKeyDim, UpdaterEnvironment.GAShost, UpdaterEnvironment.GASaccount);
                            Report report = new Report();
                            report.AddFPToResult(new Result(string.Empty, string.Empty, "User behavior", string.Empty, "0", "Stop downloading B: user click YES in stop downloading popup dialog"));//add F&P
                            report.SendReport();//add F&P

                            an.ALUGAReport(UpdaterEnvironment.Model, "Before install B process", "Count", UpdaterEnvironment.GAKeyDim, UpdaterEnvironment.GAShost, UpdaterEnvironment.GASaccount);
                            report.AddFPToResult(new Result(string.Empty, string.Empty, "User behavior", string.Empty, "0", "Before install B process: user click YES in stop downloading popup dialog"));//add F&P
                            report.SendReport();//add F&P
                        }
                    }
                    // If anything was installed the window moves to the install tab. Otherwise it
                    // finishes when the result is NO or every selected item was cancelled. Any
                    // other result with some finished downloads changes no tab here.
                    if (b)
                    {
                        // The install-tab switch is queued on the window's dispatcher rather than
                        // run inline.
                        this.Dispatcher.BeginInvoke(new System.Action(
                        () =>
                        {
                            ToInstallTab();
                            string current_install_status = (string)System.Windows.Application.Current.FindResource("Installing");
                            // Fills the status text's placeholders with NumOfInstall. Example:
                            // with NumOfInstall 1, a text containing "(A/B)" becomes "(1/B)" and
                            // then "(1/1)".
                            current_install_status = current_install_status.Replace("(N)", NumOfInstall.ToString());
                            current_install_status = current_install_status.Replace("(A", "(" + NumOfInstall.ToString());
                            current_install_status = current_install_status.Replace("B)", NumOfInstall.ToString() + ")");
                            lab_install_status.Content = current_install_status;

                            // Installation can no longer be stopped, so the stop button is hidden.
                            but_main_stop.Visibility = System.Windows.Visibility.Hidden;
                        }));
                    }
                    else if ((e.Result == (int)STOPSTATUS.NO) || (count == SelectList.Count))
                    {
                        an.ALUGAReport(UpdaterEnvironment.Model, "Stop downloading B", "Count", UpdaterEnvironment.GAKeyDim, UpdaterEnvironment.GAShost, UpdaterEnvironment.GASaccount);
                        Report report = new Report();
                        report.AddFPToResult(new Result(string.Empty, string.Empty, "User behavior", string.Empty, "0", "Stop downloading B: user click No in stop downloading popup dialog"));//add F&P
                        report.SendReport();//add F&P
                        ToFinishTab();
                    }
                }
                else
                {
                    // Restores the flag cleared when the stop dialog opened. If every item still to
                    // install finished downloading while the dialog was up, installation starts here.
                    InstallFlag = true;
                    // Example: with NumOfInstall 3 and three ids in downloadeditem, ItemInstall
                    // starts now. Otherwise the grid is refreshed and the remaining downloads
                    // continue.
                    if (downloadeditem.Count == NumOfInstall)
                        ItemInstall();
                    Install_DataGrid.Items.Refresh();
                }

                // Clearing the flag lets the stop button open a new request.
                InStopStatus = false;
            }
            catch (Exception errorMsg)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, errorMsg.ToString(), "");
            }
        }

        /// <summary>
        /// Used when no download has finished. It cancels every selected item still downloading and
        /// marks it with FailImg. NumOfInstall is left unchanged.
        /// </summary>
        private void StopDownload()
        {
            try
            {
                for (int i = 0; i < FixpackList.Count; i++)
                {
                    if (FixpackList[i].Select && !downloadeditem.Contains(FixpackList[i].ObjId))
                    {
                        UpgradeItem u = (UpgradeItem)upgrade[FixpackList[i].ObjId];
                        u.CancelDownload();
                        FixpackList[i].ResultImg = this.FailImg;
                    }
                }
                ToFinishTab();
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, ex.ToString(), "");
            }
        }

        /// <summary>
        /// Ends the run: SelectList becomes null, InInstalling is cleared so the title buttons
        /// respond again, and the finish tab is shown.
        /// </summary>
        private void ToFinishTab()
        {
            SelectList = null;
            InInstalling = false;
            button_enable();
            but_main_finish.Visibility = System.Windows.Visibility.Visible;
            Finishtab.IsSelected = true;
            but_main_stop.Visibility = System.Windows.Visibility.Hidden;
            // When both flags are set, shutdown wins. Each path opens a modal RebootWindow placed
            // 70 and 100 pixels from this window's left and top. f.Reboot is called only when the
            // dialog returns true, with false for the shutdown path and true for the reboot path.
            if (shutdown)
            {
                this.RW = new RebootWindow(DPI, false);
                this.RW.Left = this.Left + 70;
                this.RW.Top = this.Top + 100;
                this.RW.ShowDialog();
                if ((bool)RW.DialogResult)
                {

                    f.Reboot(false);
                }
            }
            else if (reboot)
            {
                this.RW = new RebootWindow(DPI, true);
                this.RW.Left = this.Left + 70;
                this.RW.Top = this.Top + 100;
                this.RW.ShowDialog();
                if ((bool)RW.DialogResult)
                {

                    f.Reboot(true);
                }
            }
        }

        private void but_main_stop_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            // InStopStatus stays set until StopDownloadCB finishes, so repeated clicks do not open
            // a second dialog.
            if (!InStopStatus)
            {
                InStopStatus = true;
                // If some downloads have finished, the user is asked what to do with them.
                // InstallFlag is cleared for as long as the dialog is open.
                if (downloadeditem.Count > 0)
                {
                    InstallFlag = false;
                    StopDialog = new StopWindow(DPI);
                    StopDialog.Left = this.Left + 70;
                    StopDialog.Top = this.Top + 100;
                    StopDialog.StopCompleted += new StopWindow.StopCompletedHandler(StopDownloadCB);
                    // Show is modeless, so downloads keep running while the dialog is up. The
                    // answer comes back through StopCompleted into StopDownloadCB.
                    StopDialog.Show();
                }
                else
                {
                    // With nothing downloaded yet, no dialog is shown. The stop is reported and
                    // every selected download is cancelled at once.
                    Analytics an = new Analytics();
                    an.ALUGAReport(UpdaterEnvironment.Model, "Stop downloading B", "Count", UpdaterEnvironment.GAKeyDim, UpdaterEnvironment.GAShost, UpdaterEnvironment.GASaccount);
                    Report report = new Report();
                    report.AddFPToResult(new Result(string.Empty, string.Empty, "User behavior", string.Empty, "0", "Stop downloading B"));//add F&P
                    report.SendReport();//add F&P
                    StopDownload();
                }
            }
        }
        
        private void but_main_finish_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Hides the finish button and goes back to the main tab.
            but_main_finish.Visibility = System.Windows.Visibility.Hidden;
            ToMainTab();
        }

        private void lab_drag_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove is called only while the left button is down. Window.DragMove throws if the
            // left button is not pressed.
            if (e.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }
        
        /// <summary>
        /// Clicking a setting's text label applies the pressed state to the matching radio image
        /// named here, since the sender is the label, not the image.
        /// </summary>
        private void txt_settings_month_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            radio_but(rb_settings_month, BUTTONSTATUS.PRESS, SETTINGS.MONTH);
        }

        private void txt_settings_week_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            radio_but(rb_settings_week, BUTTONSTATUS.PRESS, SETTINGS.WEEK);
        }

        private void txt_settings_day_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            radio_but(rb_settings_day, BUTTONSTATUS.PRESS, SETTINGS.DAY);
        }

        private void txt_settings_non_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            radio_but(rb_settings_non, BUTTONSTATUS.PRESS, SETTINGS.NON);
        }
        
      
        //button change
        private void helpImg_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!InInstalling)
                helpImg.Source = new BitmapImage(btn_help_pSource);
        }

        private void helpImg_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!InInstalling)
                helpImg.Source = new BitmapImage(btn_help_hSource);
        }

        /// <summary>
        /// Closes checkwindow if one is open, then minimizes. Unlike the press handler, this runs
        /// even while installing.
        /// </summary>
        private void minImg_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (checkwindow != null)
            {
                checkwindow.Close();
            }
            this.WindowState = System.Windows.WindowState.Normal;
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        private void minImg_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!InInstalling)
                minImg.Source = new BitmapImage(btn_mini_pSource);
        }

        /// <summary>
        /// Closing is refused while installing. Otherwise, when the notification interval differs
        /// from its earlier value, one event is reported for a known interval before the window
        /// closes.
        /// </summary>
        private void closeImg_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!InInstalling)
            {
                if (TimeSpan.Compare(UpdaterEnvironment.UpdateTimeInterval, UpdaterEnvironment.PreUpdateTimeInterval) != 0)
                {
                    // TimeSpan.MaxValue is reported as Never, 1 day as Daily, 7 days as Weekly and
                    // 30 days as Monthly. Any other changed interval reports nothing.
                    if (TimeSpan.Compare(UpdaterEnvironment.UpdateTimeInterval, TimeSpan.MaxValue) == 0)
                    {
                        Analytics an = new Analytics();
                        an.ALUGAReport("Notification", UpdaterEnvironment.Model, "Never", UpdaterEnvironment.GAKeyDim, UpdaterEnvironment.GAShost, UpdaterEnvironment.GASaccount);
                        Report report = new Report();
                        report.AddFPToResult(new Result(string.Empty, string.Empty, "User behavior", string.Empty, "0", "User change notification period to never"));//add F&P
                        report.SendReport();//add F&P
                    }
                    else if (TimeSpan.Compare(UpdaterEnvironment.UpdateTimeInterval, new TimeSpan(1, 0, 0, 0)) == 0)
                    {
                        Analytics an = new Analytics();
                        an.ALUGAReport("Notification", UpdaterEnvironment.Model, "Daily", UpdaterEnvironment.GAKeyDim, UpdaterEnvironment.GAShost, UpdaterEnvironment.GASaccount);
                        Report report = new Report();
                        report.AddFPToResult(new Result(string.Empty, string.Empty, "User behavior", string.Empty, "0", "User change notification period to daily"));//add F&P
                        report.SendReport();//add F&P
                    }
                    else if (TimeSpan.Compare(UpdaterEnvironment.UpdateTimeInterval, new TimeSpan(7, 0, 0, 0)) == 0)
                    {
                        Analytics an = new Analytics();
                        an.ALUGAReport("Notification", UpdaterEnvironment.Model, "Weekly", UpdaterEnvironment.GAKeyDim, UpdaterEnvironment.GAShost, UpdaterEnvironment.GASaccount);
                        Report report = new Report();
                        report.AddFPToResult(new Result(string.Empty, string.Empty, "User behavior", string.Empty, "0", "User change notification period to weekly"));//add F&P
                        report.SendReport();//add F&P
                    }
                    else if (TimeSpan.Compare(UpdaterEnvironment.UpdateTimeInterval, new TimeSpan(30, 0, 0, 0)) == 0)
                    {
                        Analytics an = new Analytics();
                        an.ALUGAReport("Notification", UpdaterEnvironment.Model, "Monthly", UpdaterEnvironment.GAKeyDim, UpdaterEnvironment.GAShost, UpdaterEnvironment.GASaccount);
                        Report report = new Report();
                        report.AddFPToResult(new Result(string.Empty, string.Empty, "User behavior", string.Empty, "0", "User change notification period to monthly"));//add F&P
                        report.SendReport();//add F&P
                    }
                }


                this.Close();
            }

        }

        private void closeImg_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!InInstalling)
                closeImg.Source = new BitmapImage(btn_close_pSource);
        }

        private void closeImg_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!InInstalling)
                closeImg.Source = new BitmapImage(btn_close_hSource);
        }

        /// <summary>
        /// Opens a local help page next to the running executable with the system's default
        /// handler. A missing file or other error is logged instead of shown.
        /// </summary>
        private void helpImg_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (!InInstalling)
                {

                    string app_path = System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
                    // The file name uses the trimmed, lower-cased UI language. Example: a
                    // UILanguage of " EN " gives Help//LiveUpdate2_en.html under the program
                    // folder.
                    string localPath = System.IO.Path.Combine(app_path, "Help//LiveUpdate2_" + UpdaterEnvironment.UILanguage.ToLower().Trim() + ".html");
                    System.Diagnostics.Process.Start(localPath);
                }
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, ex.ToString(), "");
            }
        }
        #region  Window_events

        /// <summary>
        /// Has no button check, unlike the other drag handlers, and relies on being bound to a
        /// left-button-down event.
        /// </summary>
        private void stackPanel1_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        private void label1_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }
        private void label1_MouseLeftButtonDown_1(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Closes any open stop and reboot dialogs before the main window closes. An exception
        /// there is logged, and base.OnClosing still runs because it is outside the try.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (this.StopDialog != null)
                {
                    this.StopDialog.myButtonWasClicked = true;
                    this.StopDialog.Close();
                }
                if (RW != null)
                {
                    RW.Close();
                }
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, ex.ToString(), "");
            }
            base.OnClosing(e);
        }

        private void Window_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // Minimizing while not installing saves the current selections, closes checkwindow,
            // shows a NotifyWindow and closes this window. During an install, minimizing just
            // minimizes.
            if (WindowState == WindowState.Minimized && InInstalling == false)
            {
                SaveSelectItem();

                if (checkwindow != null)
                {
                    checkwindow.Close();
                }
                
                // The NotifyWindow is shown before Close, so it is already open when this window
                // goes away.
                NotifyWindow notify = new NotifyWindow();
                notify.Show();
                Close();
            }
        }

        #endregion



        /// <summary>
        /// Leaving the month label returns the month radio image to its normal look.
        /// </summary>
        private void txt_settings_month_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            radio_but(rb_settings_month, BUTTONSTATUS.NORMAL, SETTINGS.MONTH);
        }

        /// <summary>
        /// Releasing the button on the month label ends the pressed state started by its
        /// MouseLeftButtonDown.
        /// </summary>
        private void txt_settings_month_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            radio_but(rb_settings_month, BUTTONSTATUS.NORMAL, SETTINGS.MONTH);
        }

        /// <summary>
        /// Releasing on a radio image resets that image to NORMAL. Each option has its own handler.
        /// </summary>
        private void rb_settings_month_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            radio_but((System.Windows.Controls.Image)sender, BUTTONSTATUS.NORMAL, SETTINGS.MONTH);
        }

        private void rb_settings_week_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            radio_but((System.Windows.Controls.Image)sender, BUTTONSTATUS.NORMAL, SETTINGS.WEEK);
        }

        /// <summary>
        /// Label release for the week option, resetting the week image rather than the sender.
        /// </summary>
        private void txt_settings_week_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            radio_but(rb_settings_week, BUTTONSTATUS.NORMAL, SETTINGS.WEEK);
        }

        private void rb_settings_day_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            radio_but((System.Windows.Controls.Image)sender, BUTTONSTATUS.NORMAL, SETTINGS.DAY);
        }

        /// <summary>
        /// Label release for the day option, resetting rb_settings_day to its normal image.
        /// </summary>
        private void txt_settings_day_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            radio_but(rb_settings_day, BUTTONSTATUS.NORMAL, SETTINGS.DAY);
        }
        

    }

}
