/*
 * Drives tab switching in the main window between the fixpacks, settings, history and hidden tabs,
 * and moves fixpacks between the main list and the hidden list. Tab handlers share the TabState,
 * InCheckStatus and InInstalling flags, and each handler calls SaveSelectItem before or after
 * rebuilding a tab. Hiding and restoring keep five collections in step: the UpgradeItem tables
 * upgrade and hiddenupgrade, the ID lists SelectList and HiddenSelectList, the grid lists
 * FixpackList and HiddenList, and f.HiddenTMP. Right-click handlers select the row under the
 * pointer so that context-menu commands act on that row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using updater.misc;

namespace updater
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Numbering starts at 1, so NO is 2 and CANCEL is 3.
        /// </summary>
        enum STOPSTATUS
        {
            YES = 1,
            NO,
            CANCEL,
        }

        /// <summary>
        /// Values run from 1 (Fixpacks) to 4 (Hidden); the integer field tab is compared against
        /// them by casting.
        /// </summary>
        enum TAB
        {
            Fixpacks = 1,
            Settings,
            History,
            Hidden

        }

        /// <summary>
        /// MAIN is 0 and INSTALL is 1; SaveSelectItem tests tab != INSTALL.
        /// </summary>
        enum TABSTATUS
        {
            MAIN = 0,
            INSTALL
        }

        /// <summary>
        /// Visual state passed to radio_but for the settings radio images.
        /// </summary>
        enum BUTTONSTATUS
        {
            NORMAL = 0,
            HOVER,
            PRESS,
            FOCUS,
            DISABLE
        }

        /// <summary>
        /// WEEK is 0, DAY 1, MONTH 2 and NON 3; radio_but receives the option alongside the button
        /// state.
        /// </summary>
        enum SETTINGS
        {
            WEEK = 0,
            DAY,
            MONTH,
            NON
        }

        private void rb_settings_non_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The sender is cast to Image, so this handler must only be attached to an Image
            // element.
            radio_but((Image)sender, BUTTONSTATUS.NORMAL, SETTINGS.NON);
        }

        private void txt_settings_non_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking the text label is routed to the rb_settings_non image, so the label acts
            // like its radio image.
            radio_but(rb_settings_non, BUTTONSTATUS.NORMAL, SETTINGS.NON);
        }

        private void txt_settings_week_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the label puts the radio image back into its NORMAL look for the same
            // option.
            radio_but(rb_settings_week, BUTTONSTATUS.NORMAL, SETTINGS.WEEK);
        }

        private void txt_settings_day_MouseLeave(object sender, MouseEventArgs e)
        {
            radio_but(rb_settings_day, BUTTONSTATUS.NORMAL, SETTINGS.DAY);
        }

        private void txt_settings_non_MouseLeave(object sender, MouseEventArgs e)
        {
            radio_but(rb_settings_non, BUTTONSTATUS.NORMAL, SETTINGS.NON);

        }

        private void but_set_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Tab changes are refused while a check is running, while already on this tab, and
            // while installing.
            if (InCheckStatus)
                return;
            if (TabState == TAB.Settings)
                return;

            if (!InInstalling)
            {

                tabImgchange(TAB.Settings);
                TabState = TAB.Settings;
                SettingsTab.IsSelected = true;
                // The main action buttons are hidden because they belong only to the fixpacks and
                // hidden tabs.
                but_main_finish.Visibility = Visibility.Hidden;
                but_main_check.Visibility = Visibility.Hidden;
                but_main_Install.Visibility = Visibility.Hidden;
                but_hidden_restore.Visibility = Visibility.Hidden;
                SaveSelectItem();
            }
        }

        private void but_his_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Exceptions from building the history tab are written to the log file and not
                // rethrown, so a failure leaves the current tab shown.
                if (InCheckStatus)
                    return;
                if (TabState == TAB.History)
                    return;

                if (!InInstalling)
                {
                    tabImgchange(TAB.History);
                    // ToHistoryTab runs before TabState is updated, so it still sees the previous
                    // tab value.
                    ToHistoryTab();
                    TabState = TAB.History;
                    but_main_finish.Visibility = Visibility.Hidden;
                    but_main_check.Visibility = Visibility.Hidden;
                    but_main_Install.Visibility = Visibility.Hidden;
                    but_hidden_restore.Visibility = Visibility.Hidden;
                    SaveSelectItem();
                }
            }
            catch (Exception ex)
            {

                LogtoFile.WriteLog("", (int)LogLevel.ERROR, ex.ToString(), "");
            }
        }

        private void but_fpk_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Unlike the other tab handlers, this one does not check InCheckStatus, and it calls
            // SaveSelectItem before ToMainTab rebuilds the list.
            if (TabState == TAB.Fixpacks)
                return;
            if (!InInstalling)
            {
                SaveSelectItem();

                tabImgchange(TAB.Fixpacks);
                ToMainTab();
                TabState = TAB.Fixpacks;
            }
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (this.WindowState == WindowState.Maximized)
            {
                // Maximizing is undone at once, so the window keeps its normal size.
                this.WindowState = WindowState.Normal;

            }
            else if (this.WindowState == WindowState.Minimized)
            {
                // Passes null event arguments, so Window_SizeChanged must not read them.
                Window_SizeChanged(sender, null);
            }
        }

        private void but_hidden_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            if (TabState == TAB.Hidden)
                return;
            if (InCheckStatus)
                return;
            if (!InInstalling)
            {
                // When leaving the fixpacks tab, FixpackList is emptied before SaveSelectItem
                // runs.
                if (tab == (int)TAB.Fixpacks)
                    FixpackList.Clear();
                SaveSelectItem();

                tabImgchange(TAB.Hidden);
                ToHiddenTab();
                TabState = TAB.Hidden;
            }
        }

        private void Hidden_DataGrid_Selected_Changed(object sender, SelectionChangedEventArgs e)
        {
            // The range check covers SelectedIndex -1 (no selection) and any index beyond
            // HiddenList. The restore menu is enabled here but not disabled in the else branch.
            if (Hidden_DataGrid.SelectedIndex >= 0 && Hidden_DataGrid.SelectedIndex < HiddenList.Count)
            {
                txt_hidden_des.Text = HiddenList[Hidden_DataGrid.SelectedIndex].Description;
                restore_update_menu.IsEnabled = true;
            }
            else
                txt_hidden_des.Text = string.Empty;
        }

        private void HideItem_Click(object sender, RoutedEventArgs e)
        {
            if (Main_DataGrid.SelectedItem != null)
            {
                Fixpack selFixpack = (Fixpack)Main_DataGrid.SelectedItem;
                // Linear scan of the upgrade table for the entry whose key equals the fixpack's
                // ObjId. Only the first match is marked hidden.
                foreach (DictionaryEntry pair in upgrade)
                {
                    UpgradeItem item = (UpgradeItem)pair.Value;
                    if (pair.Key.Equals(selFixpack.ObjId))
                    {
                        item.IsHidden = true;
                        break;
                    }
                }

                SaveSelectItem();
                {
                    // The ID moves from SelectList to HiddenSelectList, and the Contains checks
                    // keep each list free of duplicates.
                    if (SelectList != null && SelectList.Contains(selFixpack.ObjId))
                        SelectList.Remove(selFixpack.ObjId);
                    if (HiddenSelectList != null && !HiddenSelectList.Contains(selFixpack.ObjId))
                        HiddenSelectList.Add(selFixpack.ObjId);

                    if (FixpackList.Contains(selFixpack))
                        FixpackList.Remove(selFixpack);

                    if (HiddenList == null)
                        HiddenList = new List<Fixpack>();

                    if (!HiddenList.Contains(selFixpack))
                    {
                        // The fixpack arrives on the hidden tab already checked, ready to be
                        // restored.
                        selFixpack.Select = true;
                        HiddenList.Add(selFixpack);
                    }

                    HIDDENCLICK = true;
                    ckcount = 0;

                    // Counts the checked fixpacks left in the main list. For example, with 3
                    // checked and one of them hidden, the count is 2 and Install stays enabled. At
                    // 0, Install is disabled and HIDDENCLICK is cleared.
                    foreach (Fixpack items in FixpackList)
                    {
                        if (items.Select == true)
                        {
                            ckcount++;
                        }
                    }

                    select_counter = ckcount;
                    if (select_counter == 0)
                    {
                        but_main_Install.IsEnabled = false;
                        HIDDENCLICK = false;
                    }

                    ToMainTab();

                    // The ID is recorded in f.HiddenTMP only after the main tab has been rebuilt.
                    SaveTOHidden(selFixpack.ObjId);
                }
            }
        }

        private void SaveTOHidden(string OBJID)
        {
            // The list is created on first use, and an ID is added at most once.
            if (f.HiddenTMP == null)
                f.HiddenTMP = new List<string>();

            if (!f.HiddenTMP.Contains(OBJID))
                f.HiddenTMP.Add(OBJID);            
        }

        private void RestoreFromHidden(string OBJID)
        {
            // Does nothing when the list is null or does not hold the ID.
            if (f.HiddenTMP != null)
                if (f.HiddenTMP.Contains(OBJID))
                    f.HiddenTMP.Remove(OBJID);            
        }

        private void UpdateListFromRestoreHidden(Fixpack item)
        {
            // Reverses the list changes made when hiding. HiddenList has no null check here, so it
            // must already exist.
            if (HiddenSelectList != null && HiddenSelectList.Contains(item.ObjId))
                HiddenSelectList.Remove(item.ObjId);
            if (SelectList != null && !SelectList.Contains(item.ObjId))
                SelectList.Add(item.ObjId);

            if (HiddenList.Contains(item))
                HiddenList.Remove(item);

            if (!FixpackList.Contains(item))
            {
                // A restored fixpack returns to the main list checked. A fixpack already in
                // FixpackList keeps its current Select value.
                item.Select = true;
                FixpackList.Add(item);
            }
        }

        private void RestoreHiddenItem_Click(object sender, RoutedEventArgs e)
        {
            if (Hidden_DataGrid.SelectedItem != null)
            {
                Fixpack selFixpack = (Fixpack)Hidden_DataGrid.SelectedItem;
                // Same lookup as in hiding, but in hiddenupgrade, clearing IsHidden on the first
                // entry whose key matches.
                foreach (DictionaryEntry pair in hiddenupgrade)
                {
                    UpgradeItem item = (UpgradeItem)pair.Value;
                    if (pair.Key.Equals(selFixpack.ObjId))
                    {

                        item.IsHidden = false;
                        break;
                    }
                }

                SaveSelectItem();
                {
                    UpdateListFromRestoreHidden(selFixpack);

                    RESTORECLICK = true;
                    hidden_checked_counter = 0;

                    // Counts the checked fixpacks still on the hidden tab. When none remain, the
                    // Restore button is disabled and RESTORECLICK is cleared.
                    foreach (Fixpack items in HiddenList)
                    {
                        if (items.Select == true)
                        {
                            hidden_checked_counter++;
                        }
                    }

                    hidden_select_counter = hidden_checked_counter;
                    if (hidden_select_counter == 0)
                    {
                        but_hidden_restore.IsEnabled = false;
                        RESTORECLICK = false;
                    }

                    ToHiddenTab();

                    // The ID leaves f.HiddenTMP only after the hidden tab has been rebuilt.
                    RestoreFromHidden(selFixpack.ObjId);
                }
            }
        }

        private void but_hidden_Restore_Click(object sender, RoutedEventArgs e)
        {
            // Checked fixpacks are collected first, so the lists are changed only after the grid's
            // source collection has been enumerated.
            List<Fixpack> delist = new List<Fixpack>();
            foreach (Fixpack items in Hidden_DataGrid.Items.SourceCollection)
            {
                if (items.Select == true)
                {
                    // Hashtable.Contains checks keys. A fixpack with no entry in hiddenupgrade is
                    // still moved back into the lists below.
                    if (hiddenupgrade.Contains(items.ObjId))
                    {
                        UpgradeItem item = (UpgradeItem)hiddenupgrade[items.ObjId];
                        item.IsHidden = false;
                    }
                    delist.Add(items);
                }
            }

            SaveSelectItem();
            foreach (Fixpack items in delist)
            {
                UpdateListFromRestoreHidden(items);

                RestoreFromHidden(items.ObjId);
            }
            // The Restore button is disabled unconditionally, since every checked fixpack has just
            // been restored.
            but_hidden_restore.IsEnabled = false;

            ToHiddenTab();
        }


        private void Main_Grid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Climbs the visual tree from the clicked element to the enclosing DataGridCell. A
            // click on a header or empty space finds none and returns.
            DependencyObject parent = (DependencyObject)e.OriginalSource;

            while (parent != null && !(parent is DataGridCell))
            {

                parent = VisualTreeHelper.GetParent(parent);
            }

            if (parent == null) return;

            if (parent is DataGridCell)
            {
                var grid = parent as DataGridCell;
                grid.Focus();


                // From the cell, keeps climbing to its DataGridRow. The row's DataContext is the
                // bound Fixpack, so the context menu then acts on that item.
                while (parent != null && !(parent is DataGridRow))
                {

                    parent = VisualTreeHelper.GetParent(parent);
                }

                DataGridRow theRow = parent as DataGridRow;

                Main_DataGrid.SelectedItem = theRow.DataContext;
            }
        }

        private void Hidden_DataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Same walk as on the main grid, applied to the hidden grid so that Restore targets
            // the right-clicked fixpack.
            DependencyObject parent = (DependencyObject)e.OriginalSource;

            while (parent != null && !(parent is DataGridCell))
            {

                parent = VisualTreeHelper.GetParent(parent);
            }

            if (parent == null) return;

            if (parent is DataGridCell)
            {
                var grid = parent as DataGridCell;
                grid.Focus();


                while (parent != null && !(parent is DataGridRow))
                {

                    parent = VisualTreeHelper.GetParent(parent);
                }

                DataGridRow theRow = parent as DataGridRow;

                Hidden_DataGrid.SelectedItem = theRow.DataContext;
            }
        }

    }
}
