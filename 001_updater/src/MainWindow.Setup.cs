/*
 * Chooses the window's images, styles and table headers to match the screen's DPI, and runs the
 * window's startup steps. init builds the XAML tree and then runs each setup step in its own
 * try/catch, so a failure is logged and the next step still runs. ImgLoading calls GetDPI and
 * stores the result in the DPI field before anything else reads it. PBImg later branches on that
 * same DPI field, so it gives the intended image set only after ImgLoading has run. Pack URIs,
 * path strings and styles are stored in fields that other members of this partial class can read
 * when they change a control's look.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Threading;

using System.Windows.Media.Animation;
using System.Xml.Serialization;
using updater.misc;
using Enumerable = System.Linq.Enumerable;
using MenuItem = System.Windows.Forms.MenuItem;
using ContextMenu = System.Windows.Forms.ContextMenu;
using ContextMenuStrip = System.Windows.Forms.ContextMenuStrip;
using NotifyIcon = System.Windows.Forms.NotifyIcon;
using Timer = System.Windows.Forms.Timer;
using MessageBox = System.Windows.MessageBox;
using Image = System.Drawing.Image;
using Rectangle = System.Drawing.Rectangle;
using System.Windows.Interop;
using System.Windows.Automation.Peers;

namespace updater
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Reads the horizontal pixels-per-logical-inch of the screen device context and rounds it
        /// up to one of four sizes that have image folders: 96, 120, 144 or 200. The result is
        /// never anything else, because every branch and the catch fallback return one of those
        /// four. Worked examples: 96 or less gives 96, 110 gives 120, 130 gives 144, and 168 or 192
        /// gives 200.
        /// </summary>
        public int GetDPI()
        {
            try
            {
                // Passing IntPtr.Zero to the Win32 GetDC call returns the device context for the
                // whole screen rather than for one window.
                IntPtr screenDC = GetDC(IntPtr.Zero);
                // LOGPIXELSX asks GDI for the horizontal logical DPI; the vertical value is not
                // read, so a screen with unequal axes is sized by its horizontal value alone.
                double dpi = GetDeviceCaps(screenDC, LOGPIXELSX);
                // The screen DC is released right after the one query, before the branching, so
                // the handle is not kept while the value is bucketed.
                ReleaseDC(IntPtr.Zero, screenDC);
                // The tests run from smallest to largest, so the first upper bound the value fits
                // under wins. A value of exactly 120 stops at the second branch and is not rounded
                // up to 144.
                if (dpi <= 96)
                {
                    return 96;
                }
                else if ((dpi <= 120) && (dpi > 96))
                {
                    return 120;
                }
                else if ((dpi <= 144) && (dpi > 120))
                {
                    return 144;
                }
                else
                {
                    // Every value above 144 lands here, including common values such as 168 and
                    // 192. All of them share the largest image set instead of getting a closer
                    // size.
                    return 200;
                }
            }
            catch (Exception ex)
            {
                // The error is only logged; control then falls through to the default below, so
                // the caller always receives a usable bucket.
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, ex.ToString(), "");
            }
            // Reached only after an exception. The smallest size is used so that the window still
            // gets a complete image set.
            return 96;
        }

        /// <summary>
        /// Loads the brand, background, icon and button artwork for the current DPI bucket, and
        /// stores the four state URIs (suffixes h, d, n, p) for the window's close, help and
        /// minimise buttons. It also stores the dialog close button, radio button and tab URIs, and
        /// the button and check box styles. Only exact values 200, 144 and 120 pick their own
        /// folders; any other DPI value falls through to the Images96 set. FindResource throws when
        /// a key is missing, so a misspelled style key makes this method throw after some fields
        /// are already assigned.
        /// </summary>
        private void PBImg()
        {
            // The brand image size is set in device-independent units and is the same for every
            // bucket. The higher-DPI bitmaps below therefore fill the same logical area and look
            // sharper rather than larger.
            brandImg.Width = 150;
            brandImg.Height = 24;

            if (DPI == 200)
            {
                // Relative pack URIs of the form /updater;component/... resolve to resources
                // compiled into the assembly named updater. A file missing from the build
                // therefore fails when the image is loaded, not when the Uri is created.
                Uri resourceLocater = new System.Uri("/updater;component/Images200/logo/PB_200.png", System.UriKind.Relative);
                brandImg.Source = new System.Windows.Media.Imaging.BitmapImage(resourceLocater);

                Uri resourceLocater2 = new System.Uri("/updater;component/Images200/bg/PB_bg_200.png", System.UriKind.Relative);
                bgImg.Source = new System.Windows.Media.Imaging.BitmapImage(resourceLocater2);

                // The app icon file name carries its pixel size, and it differs in each bucket:
                // 52x52 here, 37x37 at 144, 30x30 at 120 (with a double underscore in the name)
                // and 26x26 at 96. Each branch needs its own exact name.
                Uri resourceLocater3 = new System.Uri("/updater;component/Images200/app_icon/icon_black_52x52.png", System.UriKind.Relative);
                IconImg.Source = new System.Windows.Media.Imaging.BitmapImage(resourceLocater3);

                Uri resourceLocater4 = new System.Uri("/updater;component/Images200/icon/reboot_icon.png", System.UriKind.Relative);
                rebootImg.Source = new System.Windows.Media.Imaging.BitmapImage(resourceLocater4);

                Uri resourceLocater5 = new System.Uri("/updater;component/Images200/icon/icon_Installing_Finished.png", System.UriKind.Relative);
                finishImg.Source = new System.Windows.Media.Imaging.BitmapImage(resourceLocater5);

                Uri resourceLocater7 = new System.Uri("/updater;component/Images200/icon/delete_icon.png", System.UriKind.Relative);
                cancelImg.Source = new System.Windows.Media.Imaging.BitmapImage(resourceLocater7);

                //close btn
                btn_close_hSource = new Uri("/updater;component/Images200/close_btn_window/founder_btn_close_h.png", UriKind.Relative);
                // In the 200 and 144 folders the window close button files are named
                // founder_btn_close_*, while the 120 and 96 folders use founder_PB_btn_close_*. A
                // path cannot simply be copied between branches with only the folder number
                // changed.
                btn_close_dSource = new Uri("/updater;component/Images200/close_btn_window/founder_btn_close_d.png", UriKind.Relative);
                btn_close_nSource = new Uri("/updater;component/Images200/close_btn_window/founder_btn_close_n.png", UriKind.Relative);
                btn_close_pSource = new Uri("/updater;component/Images200/close_btn_window/founder_btn_close_p.png", UriKind.Relative);

                //help btn
                btn_help_hSource = new Uri("/updater;component/Images200/help_btn_window/founder_pb_btn_help_h.png", UriKind.Relative);
                // Only the n variant of each window button is shown in this method; the h, d and p
                // URIs are kept in fields so the image can be swapped later without rebuilding the
                // path.
                btn_help_dSource = new Uri("/updater;component/Images200/help_btn_window/founder_pb_btn_help_d.png", UriKind.Relative);
                btn_help_nSource = new Uri("/updater;component/Images200/help_btn_window/founder_pb_btn_help_n.png", UriKind.Relative);
                btn_help_pSource = new Uri("/updater;component/Images200/help_btn_window/founder_pb_btn_help_p.png", UriKind.Relative);

                //mini btn
                btn_mini_hSource = new Uri("/updater;component/Images200/mini_btn_window/founder_PB_btn_mini_h.png", UriKind.Relative);
                btn_mini_dSource = new Uri("/updater;component/Images200/mini_btn_window/founder_PB_btn_mini_d.png", UriKind.Relative);
                btn_mini_nSource = new Uri("/updater;component/Images200/mini_btn_window/founder_PB_btn_mini_n.png", UriKind.Relative);
                btn_mini_pSource = new Uri("/updater;component/Images200/mini_btn_window/founder_PB_btn_mini_p.png", UriKind.Relative);

                //RadioButton
                radio_n_hSource = new Uri("/updater;component/Images200/radiobutton/founder_PB_radio_normal.png", UriKind.Relative);
                // Radio button artwork comes in two families (with and without the 2 suffix), each
                // with normal, pressed and hover files, giving six URIs per bucket.
                radio_n2_hSource = new Uri("/updater;component/Images200/radiobutton/founder_PB_radio_normal_2.png", UriKind.Relative);
                radio_p_hSource = new Uri("/updater;component/Images200/radiobutton/founder_PB_radio_pressed.png", UriKind.Relative);
                radio_p2_hSource = new Uri("/updater;component/Images200/radiobutton/founder_PB_radio_pressed2.png", UriKind.Relative);
                radio_h_hSource = new Uri("/updater;component/Images200/radiobutton/founder_PB_radio_hover.png", UriKind.Relative);
                radio_h2_hSource = new Uri("/updater;component/Images200/radiobutton/founder_PB_radio_hover2.png", UriKind.Relative);

                //Tab
                tab_l_hSource = new Uri("/updater;component/Images200/tab/normal_left.png", UriKind.Relative);
                // Tabs are drawn from separate left, middle and right pieces, each in a normal and
                // a pressed version, plus a vertical divider line. That makes seven URIs that must
                // stay in step across all four buckets.
                tab_l2_hSource = new Uri("/updater;component/Images200/tab/pressed_left.png", UriKind.Relative);
                tab_m_hSource = new Uri("/updater;component/Images200/tab/normal_mid.png", UriKind.Relative);
                tab_m2_hSource = new Uri("/updater;component/Images200/tab/pressed_mid.png", UriKind.Relative);
                tab_r_hSource = new Uri("/updater;component/Images200/tab/normal_right.png", UriKind.Relative);
                tab_r2_hSource = new Uri("/updater;component/Images200/tab/pressed_right.png", UriKind.Relative);
                tab_line_hSource = new Uri("/updater;component/Images200/tab/v_line.png", UriKind.Relative);

                // A new BitmapImage is built from the stored n URI, so the initial button images
                // match the fields that later state changes read.
                closeImg.Source = new System.Windows.Media.Imaging.BitmapImage(btn_close_nSource);
                helpImg.Source = new System.Windows.Media.Imaging.BitmapImage(btn_help_nSource);
                minImg.Source = new System.Windows.Media.Imaging.BitmapImage(btn_mini_nSource);

                //Dialog
                dialog_close_hSource = new Uri("/updater;component/Images200/close_btn_dialog/founder_PB_btn_close02_h.png", UriKind.Relative);
                // Dialog close URIs are only stored, not applied, because no dialog image control
                // is set in this method.
                dialog_close_dSource = new Uri("/updater;component/Images200/close_btn_dialog/founder_PB_btn_close02_d.png", UriKind.Relative);
                dialog_close_nSource = new Uri("/updater;component/Images200/close_btn_dialog/founder_PB_btn_close02_n.png", UriKind.Relative);
                dialog_close_pSource = new Uri("/updater;component/Images200/close_btn_dialog/founder_PB_btn_close02_p.png", UriKind.Relative);

                //Button Style
                defaultStyle = (Style)this.FindResource("ButtonStyle_PB_Founder200");
                CheckBoxStyle = (Style)this.FindResource("CheckBoxStyle_PBfounder200");

            }
            else if (DPI == 144)
            {
                // Same layout as the 200 branch, with Images144 paths; keep the field list
                // identical so that no field is left pointing at another bucket's artwork.
                Uri resourceLocater = new System.Uri("/updater;component/Images144/logo/PB_144.png", System.UriKind.Relative);
                brandImg.Source = new System.Windows.Media.Imaging.BitmapImage(resourceLocater);

                Uri resourceLocater2 = new System.Uri("/updater;component/Images144/bg/PB_bg_144.png", System.UriKind.Relative);
                bgImg.Source = new System.Windows.Media.Imaging.BitmapImage(resourceLocater2);

                Uri resourceLocater3 = new System.Uri("/updater;component/Images144/app_icon/icon_black_37x37.png", System.UriKind.Relative);
                IconImg.Source = new System.Windows.Media.Imaging.BitmapImage(resourceLocater3);

                Uri resourceLocater4 = new System.Uri("/updater;component/Images144/icon/reboot_icon.png", System.UriKind.Relative);
                rebootImg.Source = new System.Windows.Media.Imaging.BitmapImage(resourceLocater4);

                Uri resourceLocater5 = new System.Uri("/updater;component/Images144/icon/icon_Installing_Finished.png", System.UriKind.Relative);
                finishImg.Source = new System.Windows.Media.Imaging.BitmapImage(resourceLocater5);

                Uri resourceLocater7 = new System.Uri("/updater;component/Images144/icon/delete_icon.png", System.UriKind.Relative);
                cancelImg.Source = new System.Windows.Media.Imaging.BitmapImage(resourceLocater7);

                //close btn
                btn_close_hSource = new Uri("/updater;component/Images144/close_btn_window/founder_btn_close_h.png", UriKind.Relative);
                btn_close_dSource = new Uri("/updater;component/Images144/close_btn_window/founder_btn_close_d.png", UriKind.Relative);
                btn_close_nSource = new Uri("/updater;component/Images144/close_btn_window/founder_btn_close_n.png", UriKind.Relative);
                btn_close_pSource = new Uri("/updater;component/Images144/close_btn_window/founder_btn_close_p.png", UriKind.Relative);

                //help btn
                btn_help_hSource = new Uri("/updater;component/Images144/help_btn_window/founder_pb_btn_help_h.png", UriKind.Relative);
                btn_help_dSource = new Uri("/updater;component/Images144/help_btn_window/founder_pb_btn_help_d.png", UriKind.Relative);
                btn_help_nSource = new Uri("/updater;component/Images144/help_btn_window/founder_pb_btn_help_n.png", UriKind.Relative);
                btn_help_pSource = new Uri("/updater;component/Images144/help_btn_window/founder_pb_btn_help_p.png", UriKind.Relative);

                //mini btn
                btn_mini_hSource = new Uri("/updater;component/Images144/mini_btn_window/founder_PB_btn_mini_h.png", UriKind.Relative);
                btn_mini_dSource = new Uri("/updater;component/Images144/mini_btn_window/founder_PB_btn_mini_d.png", UriKind.Relative);
                btn_mini_nSource = new Uri("/updater;component/Images144/mini_btn_window/founder_PB_btn_mini_n.png", UriKind.Relative);
                btn_mini_pSource = new Uri("/updater;component/Images144/mini_btn_window/founder_PB_btn_mini_p.png", UriKind.Relative);

                //RadioButton
                radio_n_hSource = new Uri("/updater;component/Images144/radiobutton/founder_PB_radio_normal.png", UriKind.Relative);
                radio_n2_hSource = new Uri("/updater;component/Images144/radiobutton/founder_PB_radio_normal_2.png", UriKind.Relative);
                radio_p_hSource = new Uri("/updater;component/Images144/radiobutton/founder_PB_radio_pressed.png", UriKind.Relative);
                radio_p2_hSource = new Uri("/updater;component/Images144/radiobutton/founder_PB_radio_pressed2.png", UriKind.Relative);
                radio_h_hSource = new Uri("/updater;component/Images144/radiobutton/founder_PB_radio_hover.png", UriKind.Relative);
                radio_h2_hSource = new Uri("/updater;component/Images144/radiobutton/founder_PB_radio_hover2.png", UriKind.Relative);

                //Tab
                tab_l_hSource = new Uri("/updater;component/Images144/tab/normal_left.png", UriKind.Relative);
                tab_l2_hSource = new Uri("/updater;component/Images144/tab/pressed_left.png", UriKind.Relative);
                tab_m_hSource = new Uri("/updater;component/Images144/tab/normal_mid.png", UriKind.Relative);
                tab_m2_hSource = new Uri("/updater;component/Images144/tab/pressed_mid.png", UriKind.Relative);
                tab_r_hSource = new Uri("/updater;component/Images144/tab/normal_right.png", UriKind.Relative);
                tab_r2_hSource = new Uri("/updater;component/Images144/tab/pressed_right.png", UriKind.Relative);
                tab_line_hSource = new Uri("/updater;component/Images144/tab/v_line.png", UriKind.Relative);

                // Initial window button images for the 144 bucket, taken from the n URIs just
                // assigned.
                closeImg.Source = new System.Windows.Media.Imaging.BitmapImage(btn_close_nSource);
                helpImg.Source = new System.Windows.Media.Imaging.BitmapImage(btn_help_nSource);
                minImg.Source = new System.Windows.Media.Imaging.BitmapImage(btn_mini_nSource);

                //Dialog
                dialog_close_hSource = new Uri("/updater;component/Images144/close_btn_dialog/founder_PB_btn_close02_h.png", UriKind.Relative);
                dialog_close_dSource = new Uri("/updater;component/Images144/close_btn_dialog/founder_PB_btn_close02_d.png", UriKind.Relative);
                dialog_close_nSource = new Uri("/updater;component/Images144/close_btn_dialog/founder_PB_btn_close02_n.png", UriKind.Relative);
                dialog_close_pSource = new Uri("/updater;component/Images144/close_btn_dialog/founder_PB_btn_close02_p.png", UriKind.Relative);

                //Button Style
                defaultStyle = (Style)this.FindResource("ButtonStyle_PB_Founder144");
                CheckBoxStyle = (Style)this.FindResource("CheckBoxStyle_PBfounder144");
            }
            else if (DPI == 120)
            {
                // Same layout again with Images120 paths; this is the first bucket whose window
                // close files carry the PB part in their names.
                Uri resourceLocater = new System.Uri("/updater;component/Images120/logo/PB_120.png", System.UriKind.Relative);
                brandImg.Source = new System.Windows.Media.Imaging.BitmapImage(resourceLocater);

                Uri resourceLocater2 = new System.Uri("/updater;component/Images120/bg/PB_bg_120.png", System.UriKind.Relative);
                bgImg.Source = new System.Windows.Media.Imaging.BitmapImage(resourceLocater2);

                Uri resourceLocater3 = new System.Uri("/updater;component/Images120/app_icon/icon_black__30x30.png", System.UriKind.Relative);
                IconImg.Source = new System.Windows.Media.Imaging.BitmapImage(resourceLocater3);

                Uri resourceLocater4 = new System.Uri("/updater;component/Images120/icon/reboot_icon.png", System.UriKind.Relative);
                rebootImg.Source = new System.Windows.Media.Imaging.BitmapImage(resourceLocater4);

                Uri resourceLocater5 = new System.Uri("/updater;component/Images120/icon/icon_Installing_Finished.png", System.UriKind.Relative);
                finishImg.Source = new System.Windows.Media.Imaging.BitmapImage(resourceLocater5);

                Uri resourceLocater7 = new System.Uri("/updater;component/Images120/icon/delete_icon.png", System.UriKind.Relative);
                cancelImg.Source = new System.Windows.Media.Imaging.BitmapImage(resourceLocater7);

                //close btn
                btn_close_hSource = new Uri("/updater;component/Images120/close_btn_window/founder_PB_btn_close_h.png", UriKind.Relative);
                btn_close_dSource = new Uri("/updater;component/Images120/close_btn_window/founder_PB_btn_close_d.png", UriKind.Relative);
                btn_close_nSource = new Uri("/updater;component/Images120/close_btn_window/founder_PB_btn_close_n.png", UriKind.Relative);
                btn_close_pSource = new Uri("/updater;component/Images120/close_btn_window/founder_PB_btn_close_p.png", UriKind.Relative);

                //help btn
                btn_help_hSource = new Uri("/updater;component/Images120/help_btn_window/founder_pb_btn_help_h.png", UriKind.Relative);
                btn_help_dSource = new Uri("/updater;component/Images120/help_btn_window/founder_pb_btn_help_d.png", UriKind.Relative);
                btn_help_nSource = new Uri("/updater;component/Images120/help_btn_window/founder_pb_btn_help_n.png", UriKind.Relative);
                btn_help_pSource = new Uri("/updater;component/Images120/help_btn_window/founder_pb_btn_help_p.png", UriKind.Relative);

                //mini btn
                btn_mini_hSource = new Uri("/updater;component/Images120/mini_btn_window/founder_PB_btn_mini_h.png", UriKind.Relative);
                btn_mini_dSource = new Uri("/updater;component/Images120/mini_btn_window/founder_PB_btn_mini_d.png", UriKind.Relative);
                btn_mini_nSource = new Uri("/updater;component/Images120/mini_btn_window/founder_PB_btn_mini_n.png", UriKind.Relative);
                btn_mini_pSource = new Uri("/updater;component/Images120/mini_btn_window/founder_PB_btn_mini_p.png", UriKind.Relative);

                //RadioButton
                radio_n_hSource = new Uri("/updater;component/Images120/radiobutton/founder_PB_radio_normal.png", UriKind.Relative);
                radio_n2_hSource = new Uri("/updater;component/Images120/radiobutton/founder_PB_radio_normal_2.png", UriKind.Relative);
                radio_p_hSource = new Uri("/updater;component/Images120/radiobutton/founder_PB_radio_pressed.png", UriKind.Relative);
                radio_p2_hSource = new Uri("/updater;component/Images120/radiobutton/founder_PB_radio_pressed2.png", UriKind.Relative);
                radio_h_hSource = new Uri("/updater;component/Images120/radiobutton/founder_PB_radio_hover.png", UriKind.Relative);
                radio_h2_hSource = new Uri("/updater;component/Images120/radiobutton/founder_PB_radio_hover2.png", UriKind.Relative);

                //Tab
                tab_l_hSource = new Uri("/updater;component/Images120/tab/normal_left.png", UriKind.Relative);
                tab_l2_hSource = new Uri("/updater;component/Images120/tab/pressed_left.png", UriKind.Relative);
                tab_m_hSource = new Uri("/updater;component/Images120/tab/normal_mid.png", UriKind.Relative);
                tab_m2_hSource = new Uri("/updater;component/Images120/tab/pressed_mid.png", UriKind.Relative);
                tab_r_hSource = new Uri("/updater;component/Images120/tab/normal_right.png", UriKind.Relative);
                tab_r2_hSource = new Uri("/updater;component/Images120/tab/pressed_right.png", UriKind.Relative);
                tab_line_hSource = new Uri("/updater;component/Images120/tab/v_line.png", UriKind.Relative);

                // Initial window button images for the 120 bucket.
                closeImg.Source = new System.Windows.Media.Imaging.BitmapImage(btn_close_nSource);
                helpImg.Source = new System.Windows.Media.Imaging.BitmapImage(btn_help_nSource);
                minImg.Source = new System.Windows.Media.Imaging.BitmapImage(btn_mini_nSource);

                //Dialog
                dialog_close_hSource = new Uri("/updater;component/Images120/close_btn_dialog/founder_PB_btn_close02_h.png", UriKind.Relative);
                dialog_close_dSource = new Uri("/updater;component/Images120/close_btn_dialog/founder_PB_btn_close02_d.png", UriKind.Relative);
                dialog_close_nSource = new Uri("/updater;component/Images120/close_btn_dialog/founder_PB_btn_close02_n.png", UriKind.Relative);
                dialog_close_pSource = new Uri("/updater;component/Images120/close_btn_dialog/founder_PB_btn_close02_p.png", UriKind.Relative);

                //Button Style
                defaultStyle = (Style)this.FindResource("ButtonStyle_PB_Founder120");
                CheckBoxStyle = (Style)this.FindResource("CheckBoxStyle_PBfounder120");
            }
            else
            {
                // The default branch covers DPI 96 and also any DPI value that is not exactly 200,
                // 144 or 120. The smallest artwork is therefore used whenever the field holds an
                // unexpected value.
                Uri resourceLocater = new System.Uri("/updater;component/Images96/logo/PB_96.png", System.UriKind.Relative);
                brandImg.Source = new System.Windows.Media.Imaging.BitmapImage(resourceLocater);

                Uri resourceLocater2 = new System.Uri("/updater;component/Images96/bg/PB_bg_96.png", System.UriKind.Relative);
                bgImg.Source = new System.Windows.Media.Imaging.BitmapImage(resourceLocater2);

                Uri resourceLocater3 = new System.Uri("/updater;component/Images96/app_icon/icon_black_26x26.png", System.UriKind.Relative);
                IconImg.Source = new System.Windows.Media.Imaging.BitmapImage(resourceLocater3);

                Uri resourceLocater4 = new System.Uri("/updater;component/Images96/icon/reboot_icon.png", System.UriKind.Relative);
                rebootImg.Source = new System.Windows.Media.Imaging.BitmapImage(resourceLocater4);

                Uri resourceLocater5 = new System.Uri("/updater;component/Images96/icon/icon_Installing_Finished.png", System.UriKind.Relative);
                finishImg.Source = new System.Windows.Media.Imaging.BitmapImage(resourceLocater5);

                Uri resourceLocater7 = new System.Uri("/updater;component/Images96/icon/delete_icon.png", System.UriKind.Relative);
                cancelImg.Source = new System.Windows.Media.Imaging.BitmapImage(resourceLocater7);

                //close btn
                btn_close_hSource = new Uri("/updater;component/Images96/close_btn_window/founder_PB_btn_close_h.png", UriKind.Relative);
                btn_close_dSource = new Uri("/updater;component/Images96/close_btn_window/founder_PB_btn_close_d.png", UriKind.Relative);
                btn_close_nSource = new Uri("/updater;component/Images96/close_btn_window/founder_PB_btn_close_n.png", UriKind.Relative);
                btn_close_pSource = new Uri("/updater;component/Images96/close_btn_window/founder_PB_btn_close_p.png", UriKind.Relative);

                //help btn
                btn_help_hSource = new Uri("/updater;component/Images96/help_btn_window/founder_pb_btn_help_h.png", UriKind.Relative);
                btn_help_dSource = new Uri("/updater;component/Images96/help_btn_window/founder_pb_btn_help_d.png", UriKind.Relative);
                btn_help_nSource = new Uri("/updater;component/Images96/help_btn_window/founder_pb_btn_help_n.png", UriKind.Relative);
                btn_help_pSource = new Uri("/updater;component/Images96/help_btn_window/founder_pb_btn_help_p.png", UriKind.Relative);

                //mini btn
                btn_mini_hSource = new Uri("/updater;component/Images96/mini_btn_window/founder_PB_btn_mini_h.png", UriKind.Relative);
                btn_mini_dSource = new Uri("/updater;component/Images96/mini_btn_window/founder_PB_btn_mini_d.png", UriKind.Relative);
                btn_mini_nSource = new Uri("/updater;component/Images96/mini_btn_window/founder_PB_btn_mini_n.png", UriKind.Relative);
                btn_mini_pSource = new Uri("/updater;component/Images96/mini_btn_window/founder_PB_btn_mini_p.png", UriKind.Relative);

                //RadioButton
                radio_n_hSource = new Uri("/updater;component/Images96/radiobutton/founder_PB_radio_normal.png", UriKind.Relative);
                radio_n2_hSource = new Uri("/updater;component/Images96/radiobutton/founder_PB_radio_normal_2.png", UriKind.Relative);
                radio_p_hSource = new Uri("/updater;component/Images96/radiobutton/founder_PB_radio_pressed.png", UriKind.Relative);
                radio_p2_hSource = new Uri("/updater;component/Images96/radiobutton/founder_PB_radio_pressed2.png", UriKind.Relative);
                radio_h_hSource = new Uri("/updater;component/Images96/radiobutton/founder_PB_radio_hover.png", UriKind.Relative);
                radio_h2_hSource = new Uri("/updater;component/Images96/radiobutton/founder_PB_radio_hover2.png", UriKind.Relative);

                //Tab
                tab_l_hSource = new Uri("/updater;component/Images96/tab/normal_left.png", UriKind.Relative);
                tab_l2_hSource = new Uri("/updater;component/Images96/tab/pressed_left.png", UriKind.Relative);
                tab_m_hSource = new Uri("/updater;component/Images96/tab/normal_mid.png", UriKind.Relative);
                tab_m2_hSource = new Uri("/updater;component/Images96/tab/pressed_mid.png", UriKind.Relative);
                tab_r_hSource = new Uri("/updater;component/Images96/tab/normal_right.png", UriKind.Relative);
                tab_r2_hSource = new Uri("/updater;component/Images96/tab/pressed_right.png", UriKind.Relative);
                tab_line_hSource = new Uri("/updater;component/Images96/tab/v_line.png", UriKind.Relative);

                // Initial window button images for the default bucket.
                closeImg.Source = new System.Windows.Media.Imaging.BitmapImage(btn_close_nSource);
                helpImg.Source = new System.Windows.Media.Imaging.BitmapImage(btn_help_nSource);
                minImg.Source = new System.Windows.Media.Imaging.BitmapImage(btn_mini_nSource);

                //Dialog
                dialog_close_hSource = new Uri("/updater;component/Images96/close_btn_dialog/founder_PB_btn_close02_h.png", UriKind.Relative);
                dialog_close_dSource = new Uri("/updater;component/Images96/close_btn_dialog/founder_PB_btn_close02_d.png", UriKind.Relative);
                dialog_close_nSource = new Uri("/updater;component/Images96/close_btn_dialog/founder_PB_btn_close02_n.png", UriKind.Relative);
                dialog_close_pSource = new Uri("/updater;component/Images96/close_btn_dialog/founder_PB_btn_close02_p.png", UriKind.Relative);

                //Button Style
                defaultStyle = (Style)this.FindResource("ButtonStyle_PB_Founder");
                CheckBoxStyle = (Style)this.FindResource("CheckBoxStyle_PBfounder");
            }

        }

        /// <summary>
        /// Builds the window and runs its setup steps in a fixed order. Each step is wrapped in its
        /// own try/catch that logs the exception and moves on, so one broken step (for example, a
        /// missing image) does not stop the window from being built. A step that fails part way can
        /// leave its own fields half set, while the steps after it still run.
        /// </summary>
        private void init()
        {
            // Must come first: the named XAML elements used by the following steps, such as
            // image_content_left, are only created by InitializeComponent.
            InitializeComponent();

            try
            {
                // Runs before MultiBrand and the other steps so that the DPI field and the image
                // path fields are set before anything later reads them.
                ImgLoading();
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, ex.ToString(), "");
            }

            try
            {
                MultiBrand();
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, ex.ToString(), "");
            }

            try
            {
                // The tab images are switched first and the state is recorded afterwards. If
                // tabImgchange throws, TabState keeps its previous value instead of naming a tab
                // whose images were never applied.
                tabImgchange(MainWindow.TAB.Fixpacks);
                TabState = MainWindow.TAB.Fixpacks;
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, ex.ToString(), "");
            }

            try
            {
                WordSetting();
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, ex.ToString(), "");
            }

            try
            {
                // History and settings loading come after WordSetting and the tab setup, so the
                // controls they fill already have their text and images.
                HistoryLoading();
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, ex.ToString(), "");
            }

            try
            {
                SettingLoading();
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, ex.ToString(), "");
            }

            try
            {
                // The three statements share one try, so an exception in the first skips the key
                // handler and the back-reference assignment as well.
                f.CheckUpgradesCompleted += new Flow.CheckUpgradesCompletedHandler(CBCheck);
                // Hooks the preview key handler at window level, so it sees key presses before any
                // child control does.
                this.PreviewKeyDown += new KeyEventHandler(MainWindowPreviewKeyDown);
                // The window passes itself to f after the event subscription, so a
                // CheckUpgradesCompleted raised afterwards reaches CBCheck on this instance.
                f.MainWindow = this;
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, ex.ToString(), "");
            }

        }

        /// <summary>
        /// Measures the DPI once, stores it in the DPI field, and sets icon path strings and table
        /// header URIs for the matching folder. GetDPI only returns 96, 120, 144 or 200, so the
        /// final else is reached only for 200. This differs from PBImg, where the else branch
        /// stands for 96 and any unmatched value.
        /// </summary>
        private void ImgLoading()
        {

            // DPI is assigned here and nowhere else in this file, so PBImg and any other reader of
            // DPI see 96, 120, 144 or 200 only after this line has run.
            DPI = GetDPI();

            if (DPI == 96)
            {
                // These icons are kept as plain relative path strings without the pack prefix,
                // unlike the Uri fields, and are not applied to any control in this method.
                RebootImg = "Images96/icon/reboot_icon.png";
                DownloadImg = "Images96/icon/download_icon.png";
                DownloadFinishImg = "Images96/icon/download_finish.png";
                DoneImg = "Images96/icon/done_icon.png";
                FailImg = "Images96/icon/delete_icon.png";
                // The PostImg and ShutdownImg file names carry the DPI number (for example
                // Unknown_icon_96.png and shutdown_96.png), while the other icon names are the
                // same in every folder.
                PostImg = "Images96/icon/Unknown_icon_96.png";
                ShutdownImg = "Images96/icon/shutdown_96.png";

                // The left and right table header pieces are kept as Uri fields so the same two
                // images can be reused for all three tables below.
                grid_head_left = new System.Uri("/updater;component/Images96/table/table_head_left.png", System.UriKind.Relative);
                grid_head_right = new System.Uri("/updater;component/Images96/table/table_head_right.png", System.UriKind.Relative);
            }
            else if (DPI == 120)
            {
                // The 120 bucket uses the same seven icon names under Images120, with 120 in the
                // PostImg and ShutdownImg file names.
                RebootImg = "Images120/icon/reboot_icon.png";
                DownloadImg = "Images120/icon/download_icon.png";
                DownloadFinishImg = "Images120/icon/download_finish.png";
                DoneImg = "Images120/icon/done_icon.png";
                FailImg = "Images120/icon/delete_icon.png";
                PostImg = "Images120/icon/Unknown_icon_120.png";
                ShutdownImg = "Images120/icon/shutdown_120.png";

                grid_head_left = new System.Uri("/updater;component/Images120/table/table_head_left.png", System.UriKind.Relative);
                grid_head_right = new System.Uri("/updater;component/Images120/table/table_head_right.png", System.UriKind.Relative);
            }
            else if (DPI == 144)
            {
                // The 144 bucket follows the same pattern under Images144.
                RebootImg = "Images144/icon/reboot_icon.png";
                DownloadImg = "Images144/icon/download_icon.png";
                DownloadFinishImg = "Images144/icon/download_finish.png";
                DoneImg = "Images144/icon/done_icon.png";
                FailImg = "Images144/icon/delete_icon.png";
                PostImg = "Images144/icon/Unknown_icon_144.png";
                ShutdownImg = "Images144/icon/shutdown_144.png";

                grid_head_left = new System.Uri("/updater;component/Images144/table/table_head_left.png", System.UriKind.Relative);
                grid_head_right = new System.Uri("/updater;component/Images144/table/table_head_right.png", System.UriKind.Relative);
            }
            else
            {
                // Reached only for a DPI of 200, the largest bucket GetDPI returns.
                RebootImg = "Images200/icon/reboot_icon.png";
                DownloadImg = "Images200/icon/download_icon.png";
                DownloadFinishImg = "Images200/icon/download_finish.png";
                DoneImg = "Images200/icon/done_icon.png";
                FailImg = "Images200/icon/delete_icon.png";
                PostImg = "Images200/icon/Unknown_icon_200.png";
                ShutdownImg = "Images200/icon/shutdown_200.png";

                grid_head_left = new System.Uri("/updater;component/Images200/table/table_head_left.png", System.UriKind.Relative);
                grid_head_right = new System.Uri("/updater;component/Images200/table/table_head_right.png", System.UriKind.Relative);
            }

            // Applying the header images has its own try, so a failed bitmap load is logged here
            // and leaves the path fields above already set. init's catch around ImgLoading is then
            // not reached for this failure.
            try
            {
                // The content, install and finish tables each get a left and a right header piece.
                // Each control gets its own BitmapImage built from the same URI.
                image_content_left.Source = new System.Windows.Media.Imaging.BitmapImage(grid_head_left);
                image_content_right.Source = new System.Windows.Media.Imaging.BitmapImage(grid_head_right);
                image_install_left.Source = new System.Windows.Media.Imaging.BitmapImage(grid_head_left);
                image_install_right.Source = new System.Windows.Media.Imaging.BitmapImage(grid_head_right);
                image_finish_left.Source = new System.Windows.Media.Imaging.BitmapImage(grid_head_left);
                image_finish_right.Source = new System.Windows.Media.Imaging.BitmapImage(grid_head_right);
            }
            catch (Exception ex)
            {
                LogtoFile.WriteLog("", (int)LogLevel.ERROR, ex.ToString(), "");
            }
        }

        /// <summary>
        /// Marks every Tab key press as handled during the preview (tunnelling) phase. Child
        /// controls therefore never receive Tab, and keyboard focus does not move between controls
        /// with Tab or Shift+Tab. All other keys pass through. The method is static because it uses
        /// no instance state.
        /// </summary>
        private static void MainWindowPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                e.Handled = true;
            }
        }
    }
}
