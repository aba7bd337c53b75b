/*
 * Picks the Founder-branded artwork and styles for the main window according to the DPI value,
 * then installs them. The single method, FounderImg, branches on DPI and does the same three
 * things in each branch. It loads the logo, background, app icon and status icons straight into
 * their Image controls. It stores pack URIs in the window's fields for every window and dialog
 * button state, radio button state and tab piece. It then looks up a matching button Style and
 * CheckBox Style. Only the `_n` button images are loaded right away, and the method writes to
 * XAML-named controls, so it must run on the UI thread after those controls exist.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace updater
{
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Every branch writes the same set of fields and controls, so after any call all the
        /// button, radio and tab URI fields point into one DPI folder. A field added to one branch
        /// but not the others would keep whatever it held before whenever a different DPI is
        /// active.
        /// </summary>
        private void FounderImg()
        {
            // The logo box keeps a fixed 107 by 19 size in WPF device-independent units at every
            // DPI, so the higher-resolution bitmaps are drawn into the same logical area. At DPI
            // 200 the box covers about 107 × 200 / 96 ≈ 223 by 19 × 200 / 96 ≈ 40 physical pixels.
            brandImg.Width = 107;
            brandImg.Height = 19;

            // DPI is matched with exact equality, so only 200, 144 and 120 get their own folders.
            // Any other value, such as 168 or 192, falls through to the Images96 assets in the
            // final branch.
            if (DPI == 200)
            {
                // A pack URI of the form /updater;component/... names a resource compiled into the
                // assembly called updater. The Images200 folder carries this branch's assets, and
                // BitmapImage(Uri) builds the bitmap from that resource.
                var img_logo = new Uri("/updater;component/Images200/logo/Founder_200.png", UriKind.Relative);
                brandImg.Source = new BitmapImage(img_logo);

                // The background follows the logo's pattern: a local Uri used once, because only
                // the Image control needs it afterwards.
                var bgimg = new Uri("/updater;component/Images200/bg/founder_bg_200.png", UriKind.Relative);
                bgImg.Source = new BitmapImage(bgimg);

                // The app icon's file name carries its pixel size, 52x52 here, and 37x37, 30x30
                // and 26x26 in the other branches. Editing this path therefore takes more than
                // swapping the folder name.
                var icon = new Uri("/updater;component/Images200/app_icon/icon_black_52x52.png", UriKind.Relative);
                IconImg.Source = new BitmapImage(icon);
                // The reboot, finished and delete icons share one file name in every DPI folder.
                // Note that delete_icon.png is loaded into cancelImg.
                var rebootimg = new Uri("/updater;component/Images200/icon/reboot_icon.png", UriKind.Relative);
                rebootImg.Source = new BitmapImage(rebootimg);
                var finish = new Uri("/updater;component/Images200/icon/icon_Installing_Finished.png", UriKind.Relative);
                finishImg.Source = new BitmapImage(finish);
                var delete = new Uri("/updater;component/Images200/icon/delete_icon.png", UriKind.Relative);
                cancelImg.Source = new BitmapImage(delete);

                // Window close button: four URIs whose `_h`, `_d`, `_n` and `_p` suffixes match
                // the file names. They are only stored here, and this method turns only the `_n`
                // one into an image. At 200 and 144 the files start with founder_btn_close, while
                // 120 and 96 use founder_PB_btn_close, so check names per folder when editing.
                btn_close_hSource = new Uri("/updater;component/Images200/close_btn_window/founder_btn_close_h.png", UriKind.Relative);
                btn_close_dSource = new Uri("/updater;component/Images200/close_btn_window/founder_btn_close_d.png", UriKind.Relative);
                btn_close_nSource = new Uri("/updater;component/Images200/close_btn_window/founder_btn_close_n.png", UriKind.Relative);
                btn_close_pSource = new Uri("/updater;component/Images200/close_btn_window/founder_btn_close_p.png", UriKind.Relative);

                // Help button URIs follow the same four-suffix pattern, and all four DPI folders
                // use the lowercase founder_pb_btn_help prefix.
                btn_help_hSource = new Uri("/updater;component/Images200/help_btn_window/founder_pb_btn_help_h.png", UriKind.Relative);
                btn_help_dSource = new Uri("/updater;component/Images200/help_btn_window/founder_pb_btn_help_d.png", UriKind.Relative);
                btn_help_nSource = new Uri("/updater;component/Images200/help_btn_window/founder_pb_btn_help_n.png", UriKind.Relative);
                btn_help_pSource = new Uri("/updater;component/Images200/help_btn_window/founder_pb_btn_help_p.png", UriKind.Relative);

                // Minimize button URIs are stored for the same four suffixes, with
                // founder_PB_btn_mini in every folder; only the `_n` one is loaded below.
                btn_mini_hSource = new Uri("/updater;component/Images200/mini_btn_window/founder_PB_btn_mini_h.png", UriKind.Relative);
                btn_mini_dSource = new Uri("/updater;component/Images200/mini_btn_window/founder_PB_btn_mini_d.png", UriKind.Relative);
                btn_mini_nSource = new Uri("/updater;component/Images200/mini_btn_window/founder_PB_btn_mini_n.png", UriKind.Relative);
                btn_mini_pSource = new Uri("/updater;component/Images200/mini_btn_window/founder_PB_btn_mini_p.png", UriKind.Relative);

                // Six radio button URIs whose file names mark normal, pressed and hover, each with
                // a plain and a second variant. pressed2 and hover2 have no underscore before the
                // 2, while normal_2 does.
                radio_n_hSource = new Uri("/updater;component/Images200/radiobutton/founder_PB_radio_normal.png", UriKind.Relative);
                radio_n2_hSource = new Uri("/updater;component/Images200/radiobutton/founder_PB_radio_normal_2.png", UriKind.Relative);
                radio_p_hSource = new Uri("/updater;component/Images200/radiobutton/founder_PB_radio_pressed.png", UriKind.Relative);
                radio_p2_hSource = new Uri("/updater;component/Images200/radiobutton/founder_PB_radio_pressed2.png", UriKind.Relative);
                radio_h_hSource = new Uri("/updater;component/Images200/radiobutton/founder_PB_radio_hover.png", UriKind.Relative);
                radio_h2_hSource = new Uri("/updater;component/Images200/radiobutton/founder_PB_radio_hover2.png", UriKind.Relative);

                // Tab pieces: left, middle and right each get a normal and a pressed URI, plus the
                // v_line image, seven fields in all.
                tab_l_hSource = new Uri("/updater;component/Images200/tab/normal_left.png", UriKind.Relative);
                tab_l2_hSource = new Uri("/updater;component/Images200/tab/pressed_left.png", UriKind.Relative);
                tab_m_hSource = new Uri("/updater;component/Images200/tab/normal_mid.png", UriKind.Relative);
                tab_m2_hSource = new Uri("/updater;component/Images200/tab/pressed_mid.png", UriKind.Relative);
                tab_r_hSource = new Uri("/updater;component/Images200/tab/normal_right.png", UriKind.Relative);
                tab_r2_hSource = new Uri("/updater;component/Images200/tab/pressed_right.png", UriKind.Relative);
                tab_line_hSource = new Uri("/updater;component/Images200/tab/v_line.png", UriKind.Relative);

                // These three assignments must come after the btn_*_nSource fields above are set,
                // because they read those fields. Moved earlier, they would load whatever URIs the
                // fields held before, or throw ArgumentNullException from the BitmapImage
                // constructor if a field were still null.
                closeImg.Source = new BitmapImage(btn_close_nSource);
                helpImg.Source = new BitmapImage(btn_help_nSource);
                minImg.Source = new BitmapImage(btn_mini_nSource);

                // Dialog close button URIs come from a separate close_btn_dialog folder with a
                // close02 file name, so they stay distinct from the window close set above.
                dialog_close_hSource = new Uri("/updater;component/Images200/close_btn_dialog/founder_PB_btn_close02_h.png", UriKind.Relative);
                dialog_close_dSource = new Uri("/updater;component/Images200/close_btn_dialog/founder_PB_btn_close02_d.png", UriKind.Relative);
                dialog_close_nSource = new Uri("/updater;component/Images200/close_btn_dialog/founder_PB_btn_close02_n.png", UriKind.Relative);
                dialog_close_pSource = new Uri("/updater;component/Images200/close_btn_dialog/founder_PB_btn_close02_p.png", UriKind.Relative);

                // FindResource searches the window's resources and then outward to the
                // application's, and throws ResourceReferenceKeyNotFoundException if the key is
                // missing. The cast throws if the resource is not a Style. Keys in this branch end
                // in 200, matching the image folder.
                defaultStyle = (Style)this.FindResource("ButtonStyle_PB_Founder200");
                CheckBoxStyle = (Style)this.FindResource("CheckBoxStyle_PBfounder200");
            }
            else if (DPI == 144)
            {
                // Same sequence as the 200 branch but with Images144 paths. The 144 and 200
                // branches share a capitalised logo name and the close-button naming, unlike 120
                // and 96.
                var img_logo = new Uri("/updater;component/Images144/logo/Founder_144.png", UriKind.Relative);
                brandImg.Source = new BitmapImage(img_logo);

                var bgimg = new Uri("/updater;component/Images144/bg/founder_bg_144.png", UriKind.Relative);
                bgImg.Source = new BitmapImage(bgimg);

                // The 144 folder's app icon is the 37x37 file.
                var icon = new Uri("/updater;component/Images144/app_icon/icon_black_37x37.png", UriKind.Relative);
                IconImg.Source = new BitmapImage(icon);
                var rebootimg = new Uri("/updater;component/Images144/icon/reboot_icon.png", UriKind.Relative);
                rebootImg.Source = new BitmapImage(rebootimg);
                var finish = new Uri("/updater;component/Images144/icon/icon_Installing_Finished.png", UriKind.Relative);
                finishImg.Source = new BitmapImage(finish);
                var delete = new Uri("/updater;component/Images144/icon/delete_icon.png", UriKind.Relative);
                cancelImg.Source = new BitmapImage(delete);

                // As at 200, the window close files in Images144 have no PB in their names.
                btn_close_hSource = new Uri("/updater;component/Images144/close_btn_window/founder_btn_close_h.png", UriKind.Relative);
                btn_close_dSource = new Uri("/updater;component/Images144/close_btn_window/founder_btn_close_d.png", UriKind.Relative);
                btn_close_nSource = new Uri("/updater;component/Images144/close_btn_window/founder_btn_close_n.png", UriKind.Relative);
                btn_close_pSource = new Uri("/updater;component/Images144/close_btn_window/founder_btn_close_p.png", UriKind.Relative);

                btn_help_hSource = new Uri("/updater;component/Images144/help_btn_window/founder_pb_btn_help_h.png", UriKind.Relative);
                btn_help_dSource = new Uri("/updater;component/Images144/help_btn_window/founder_pb_btn_help_d.png", UriKind.Relative);
                btn_help_nSource = new Uri("/updater;component/Images144/help_btn_window/founder_pb_btn_help_n.png", UriKind.Relative);
                btn_help_pSource = new Uri("/updater;component/Images144/help_btn_window/founder_pb_btn_help_p.png", UriKind.Relative);

                btn_mini_hSource = new Uri("/updater;component/Images144/mini_btn_window/founder_PB_btn_mini_h.png", UriKind.Relative);
                btn_mini_dSource = new Uri("/updater;component/Images144/mini_btn_window/founder_PB_btn_mini_d.png", UriKind.Relative);
                btn_mini_nSource = new Uri("/updater;component/Images144/mini_btn_window/founder_PB_btn_mini_n.png", UriKind.Relative);
                btn_mini_pSource = new Uri("/updater;component/Images144/mini_btn_window/founder_PB_btn_mini_p.png", UriKind.Relative);

                radio_n_hSource = new Uri("/updater;component/Images144/radiobutton/founder_PB_radio_normal.png", UriKind.Relative);
                radio_n2_hSource = new Uri("/updater;component/Images144/radiobutton/founder_PB_radio_normal_2.png", UriKind.Relative);
                radio_p_hSource = new Uri("/updater;component/Images144/radiobutton/founder_PB_radio_pressed.png", UriKind.Relative);
                radio_p2_hSource = new Uri("/updater;component/Images144/radiobutton/founder_PB_radio_pressed2.png", UriKind.Relative);
                radio_h_hSource = new Uri("/updater;component/Images144/radiobutton/founder_PB_radio_hover.png", UriKind.Relative);
                radio_h2_hSource = new Uri("/updater;component/Images144/radiobutton/founder_PB_radio_hover2.png", UriKind.Relative);

                tab_l_hSource = new Uri("/updater;component/Images144/tab/normal_left.png", UriKind.Relative);
                tab_l2_hSource = new Uri("/updater;component/Images144/tab/pressed_left.png", UriKind.Relative);
                tab_m_hSource = new Uri("/updater;component/Images144/tab/normal_mid.png", UriKind.Relative);
                tab_m2_hSource = new Uri("/updater;component/Images144/tab/pressed_mid.png", UriKind.Relative);
                tab_r_hSource = new Uri("/updater;component/Images144/tab/normal_right.png", UriKind.Relative);
                tab_r2_hSource = new Uri("/updater;component/Images144/tab/pressed_right.png", UriKind.Relative);
                tab_line_hSource = new Uri("/updater;component/Images144/tab/v_line.png", UriKind.Relative);

                // Kept after the `_n` fields are assigned, for the same reason as in the 200
                // branch.
                closeImg.Source = new BitmapImage(btn_close_nSource);
                helpImg.Source = new BitmapImage(btn_help_nSource);
                minImg.Source = new BitmapImage(btn_mini_nSource);

                dialog_close_hSource = new Uri("/updater;component/Images144/close_btn_dialog/founder_PB_btn_close02_h.png", UriKind.Relative);
                dialog_close_dSource = new Uri("/updater;component/Images144/close_btn_dialog/founder_PB_btn_close02_d.png", UriKind.Relative);
                dialog_close_nSource = new Uri("/updater;component/Images144/close_btn_dialog/founder_PB_btn_close02_n.png", UriKind.Relative);
                dialog_close_pSource = new Uri("/updater;component/Images144/close_btn_dialog/founder_PB_btn_close02_p.png", UriKind.Relative);

                // Style keys for this branch end in 144; both must exist in a reachable resource
                // dictionary or the lookup throws.
                defaultStyle = (Style)this.FindResource("ButtonStyle_PB_Founder144");
                CheckBoxStyle = (Style)this.FindResource("CheckBoxStyle_PBfounder144");
            }
            else if (DPI == 120)
            {
                // The 120 branch writes its logo file name in lowercase, founder_120, unlike the
                // 200 and 144 branches.
                var img_logo = new Uri("/updater;component/Images120/logo/founder_120.png", UriKind.Relative);
                brandImg.Source = new BitmapImage(img_logo);

                var bgimg = new Uri("/updater;component/Images120/bg/founder_bg_120.png", UriKind.Relative);
                bgImg.Source = new BitmapImage(bgimg);

                // This icon's file name has a double underscore before 30x30, so it cannot be
                // formed by changing only the size in another branch's path.
                var icon = new Uri("/updater;component/Images120/app_icon/icon_black__30x30.png", UriKind.Relative);
                IconImg.Source = new BitmapImage(icon);
                var rebootimg = new Uri("/updater;component/Images120/icon/reboot_icon.png", UriKind.Relative);
                rebootImg.Source = new BitmapImage(rebootimg);
                var finish = new Uri("/updater;component/Images120/icon/icon_Installing_Finished.png", UriKind.Relative);
                finishImg.Source = new BitmapImage(finish);
                var delete = new Uri("/updater;component/Images120/icon/delete_icon.png", UriKind.Relative);
                cancelImg.Source = new BitmapImage(delete);

                // From this branch on, the window close files carry the founder_PB_btn_close
                // prefix.
                btn_close_hSource = new Uri("/updater;component/Images120/close_btn_window/founder_PB_btn_close_h.png", UriKind.Relative);
                btn_close_dSource = new Uri("/updater;component/Images120/close_btn_window/founder_PB_btn_close_d.png", UriKind.Relative);
                btn_close_nSource = new Uri("/updater;component/Images120/close_btn_window/founder_PB_btn_close_n.png", UriKind.Relative);
                btn_close_pSource = new Uri("/updater;component/Images120/close_btn_window/founder_PB_btn_close_p.png", UriKind.Relative);

                btn_help_hSource = new Uri("/updater;component/Images120/help_btn_window/founder_pb_btn_help_h.png", UriKind.Relative);
                btn_help_dSource = new Uri("/updater;component/Images120/help_btn_window/founder_pb_btn_help_d.png", UriKind.Relative);
                btn_help_nSource = new Uri("/updater;component/Images120/help_btn_window/founder_pb_btn_help_n.png", UriKind.Relative);
                btn_help_pSource = new Uri("/updater;component/Images120/help_btn_window/founder_pb_btn_help_p.png", UriKind.Relative);

                btn_mini_hSource = new Uri("/updater;component/Images120/mini_btn_window/founder_PB_btn_mini_h.png", UriKind.Relative);
                btn_mini_dSource = new Uri("/updater;component/Images120/mini_btn_window/founder_PB_btn_mini_d.png", UriKind.Relative);
                btn_mini_nSource = new Uri("/updater;component/Images120/mini_btn_window/founder_PB_btn_mini_n.png", UriKind.Relative);
                btn_mini_pSource = new Uri("/updater;component/Images120/mini_btn_window/founder_PB_btn_mini_p.png", UriKind.Relative);

                radio_n_hSource = new Uri("/updater;component/Images120/radiobutton/founder_PB_radio_normal.png", UriKind.Relative);
                radio_n2_hSource = new Uri("/updater;component/Images120/radiobutton/founder_PB_radio_normal_2.png", UriKind.Relative);
                radio_p_hSource = new Uri("/updater;component/Images120/radiobutton/founder_PB_radio_pressed.png", UriKind.Relative);
                radio_p2_hSource = new Uri("/updater;component/Images120/radiobutton/founder_PB_radio_pressed2.png", UriKind.Relative);
                radio_h_hSource = new Uri("/updater;component/Images120/radiobutton/founder_PB_radio_hover.png", UriKind.Relative);
                radio_h2_hSource = new Uri("/updater;component/Images120/radiobutton/founder_PB_radio_hover2.png", UriKind.Relative);

                tab_l_hSource = new Uri("/updater;component/Images120/tab/normal_left.png", UriKind.Relative);
                tab_l2_hSource = new Uri("/updater;component/Images120/tab/pressed_left.png", UriKind.Relative);
                tab_m_hSource = new Uri("/updater;component/Images120/tab/normal_mid.png", UriKind.Relative);
                tab_m2_hSource = new Uri("/updater;component/Images120/tab/pressed_mid.png", UriKind.Relative);
                tab_r_hSource = new Uri("/updater;component/Images120/tab/normal_right.png", UriKind.Relative);
                tab_r2_hSource = new Uri("/updater;component/Images120/tab/pressed_right.png", UriKind.Relative);
                tab_line_hSource = new Uri("/updater;component/Images120/tab/v_line.png", UriKind.Relative);

                // Again placed after the `_n` fields are set, since these lines read them.
                closeImg.Source = new BitmapImage(btn_close_nSource);
                helpImg.Source = new BitmapImage(btn_help_nSource);
                minImg.Source = new BitmapImage(btn_mini_nSource);

                dialog_close_hSource = new Uri("/updater;component/Images120/close_btn_dialog/founder_PB_btn_close02_h.png", UriKind.Relative);
                dialog_close_dSource = new Uri("/updater;component/Images120/close_btn_dialog/founder_PB_btn_close02_d.png", UriKind.Relative);
                dialog_close_nSource = new Uri("/updater;component/Images120/close_btn_dialog/founder_PB_btn_close02_n.png", UriKind.Relative);
                dialog_close_pSource = new Uri("/updater;component/Images120/close_btn_dialog/founder_PB_btn_close02_p.png", UriKind.Relative);

                // Style keys end in 120 and follow the same lookup and cast rules as the other
                // branches.
                defaultStyle = (Style)this.FindResource("ButtonStyle_PB_Founder120");
                CheckBoxStyle = (Style)this.FindResource("CheckBoxStyle_PBfounder120");
            }
            else
            {
                // Fallback for every DPI not matched above, 96 included. It loads from Images96
                // and uses a lowercase logo name like the 120 branch.
                var img_logo = new Uri("/updater;component/Images96/logo/founder_96.png", UriKind.Relative);
                brandImg.Source = new BitmapImage(img_logo);

                var bgimg = new Uri("/updater;component/Images96/bg/founder_bg_96.png", UriKind.Relative);
                bgImg.Source = new BitmapImage(bgimg);

                // The 26x26 app icon, the smallest of the four sizes.
                var icon = new Uri("/updater;component/Images96/app_icon/icon_black_26x26.png", UriKind.Relative);
                IconImg.Source = new BitmapImage(icon);
                var rebootimg = new Uri("/updater;component/Images96/icon/reboot_icon.png", UriKind.Relative);
                rebootImg.Source = new BitmapImage(rebootimg);
                var finish = new Uri("/updater;component/Images96/icon/icon_Installing_Finished.png", UriKind.Relative);
                finishImg.Source = new BitmapImage(finish);
                var delete = new Uri("/updater;component/Images96/icon/delete_icon.png", UriKind.Relative);
                cancelImg.Source = new BitmapImage(delete);

                // Same PB-prefixed close file names as the 120 branch.
                btn_close_hSource = new Uri("/updater;component/Images96/close_btn_window/founder_PB_btn_close_h.png", UriKind.Relative);
                btn_close_dSource = new Uri("/updater;component/Images96/close_btn_window/founder_PB_btn_close_d.png", UriKind.Relative);
                btn_close_nSource = new Uri("/updater;component/Images96/close_btn_window/founder_PB_btn_close_n.png", UriKind.Relative);
                btn_close_pSource = new Uri("/updater;component/Images96/close_btn_window/founder_PB_btn_close_p.png", UriKind.Relative);

                btn_help_hSource = new Uri("/updater;component/Images96/help_btn_window/founder_pb_btn_help_h.png", UriKind.Relative);
                btn_help_dSource = new Uri("/updater;component/Images96/help_btn_window/founder_pb_btn_help_d.png", UriKind.Relative);
                btn_help_nSource = new Uri("/updater;component/Images96/help_btn_window/founder_pb_btn_help_n.png", UriKind.Relative);
                btn_help_pSource = new Uri("/updater;component/Images96/help_btn_window/founder_pb_btn_help_p.png", UriKind.Relative);

                btn_mini_hSource = new Uri("/updater;component/Images96/mini_btn_window/founder_PB_btn_mini_h.png", UriKind.Relative);
                btn_mini_dSource = new Uri("/updater;component/Images96/mini_btn_window/founder_PB_btn_mini_d.png", UriKind.Relative);
                btn_mini_nSource = new Uri("/updater;component/Images96/mini_btn_window/founder_PB_btn_mini_n.png", UriKind.Relative);
                btn_mini_pSource = new Uri("/updater;component/Images96/mini_btn_window/founder_PB_btn_mini_p.png", UriKind.Relative);

                radio_n_hSource = new Uri("/updater;component/Images96/radiobutton/founder_PB_radio_normal.png", UriKind.Relative);
                radio_n2_hSource = new Uri("/updater;component/Images96/radiobutton/founder_PB_radio_normal_2.png", UriKind.Relative);
                radio_p_hSource = new Uri("/updater;component/Images96/radiobutton/founder_PB_radio_pressed.png", UriKind.Relative);
                radio_p2_hSource = new Uri("/updater;component/Images96/radiobutton/founder_PB_radio_pressed2.png", UriKind.Relative);
                radio_h_hSource = new Uri("/updater;component/Images96/radiobutton/founder_PB_radio_hover.png", UriKind.Relative);
                radio_h2_hSource = new Uri("/updater;component/Images96/radiobutton/founder_PB_radio_hover2.png", UriKind.Relative);

                tab_l_hSource = new Uri("/updater;component/Images96/tab/normal_left.png", UriKind.Relative);
                tab_l2_hSource = new Uri("/updater;component/Images96/tab/pressed_left.png", UriKind.Relative);
                tab_m_hSource = new Uri("/updater;component/Images96/tab/normal_mid.png", UriKind.Relative);
                tab_m2_hSource = new Uri("/updater;component/Images96/tab/pressed_mid.png", UriKind.Relative);
                tab_r_hSource = new Uri("/updater;component/Images96/tab/normal_right.png", UriKind.Relative);
                tab_r2_hSource = new Uri("/updater;component/Images96/tab/pressed_right.png", UriKind.Relative);
                tab_line_hSource = new Uri("/updater;component/Images96/tab/v_line.png", UriKind.Relative);

                // Depends on the `_n` fields assigned just above.
                closeImg.Source = new BitmapImage(btn_close_nSource);
                helpImg.Source = new BitmapImage(btn_help_nSource);
                minImg.Source = new BitmapImage(btn_mini_nSource);

                dialog_close_hSource = new Uri("/updater;component/Images96/close_btn_dialog/founder_PB_btn_close02_h.png", UriKind.Relative);
                dialog_close_dSource = new Uri("/updater;component/Images96/close_btn_dialog/founder_PB_btn_close02_d.png", UriKind.Relative);
                dialog_close_nSource = new Uri("/updater;component/Images96/close_btn_dialog/founder_PB_btn_close02_n.png", UriKind.Relative);
                dialog_close_pSource = new Uri("/updater;component/Images96/close_btn_dialog/founder_PB_btn_close02_p.png", UriKind.Relative);

                // The fallback style keys carry no DPI suffix, ButtonStyle_PB_Founder and
                // CheckBoxStyle_PBfounder, so every DPI that reaches this branch shares these
                // styles with the Images96 artwork.
                defaultStyle = (Style)this.FindResource("ButtonStyle_PB_Founder");
                CheckBoxStyle = (Style)this.FindResource("CheckBoxStyle_PBfounder");
            }
        }
    }
}
