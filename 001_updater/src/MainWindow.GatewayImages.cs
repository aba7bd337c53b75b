/*
 * Loads the Gateway-branded artwork into the main window. It picks one of four image folders in
 * the updater assembly by comparing the window's DPI field with exactly 200, 144 and 120, and any
 * other value gets Images96. Each branch then does the same three jobs in the same order. It sets
 * Source on the visible Image controls, stores pack URIs for the caption buttons, radio buttons,
 * tabs and dialog close button in fields of the partial class, and looks up a button style by key.
 * Only the folders, a few file names and the style key differ between branches, so supporting
 * another density means adding one complete branch.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Management;
using System.Timers;

namespace updater
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Returns nothing; its results live in the Image controls' Source properties and in class
        /// fields. All four branches write the same set of members, so calling it again after DPI
        /// changes replaces every value the previous call set. It touches WPF controls, so it has
        /// to run on the thread that owns the window.
        /// </summary>
        private void GatewayImg()
        {
            //Gateway
            brandImg.Width = 124;
            brandImg.Height = 22;
            // Matching uses exact equality, not the nearest value. A DPI of 168 or 192 fails all
            // three tests and falls through to the Images96 set, and so does 0.
            if (this.DPI == 200)
            {
                //Logo
                Uri UriSource = new Uri("/updater;component/Images200/logo/Gateway_200.png", UriKind.Relative);
                // A relative pack URI of the form /updater;component/path points at a resource
                // compiled into the assembly named updater. Each path therefore has to name an
                // image built into that assembly, with this folder and file name.
                brandImg.Source = new System.Windows.Media.Imaging.BitmapImage(UriSource);
                //背景
                UriSource = new Uri("/updater;component/Images200/bg/Gateway_bg_200.png", UriKind.Relative);
                bgImg.Source = new System.Windows.Media.Imaging.BitmapImage(UriSource);
                //icon
                UriSource = new Uri("/updater;component/Images200/app_icon/icon_black_52x52.png", UriKind.Relative);
                // The app icon file name includes its pixel size: 52x52 here, 37x37, 30x30 and
                // 26x26 in the other branches. It cannot be built from the folder name alone and
                // has to be edited by hand in each branch.
                IconImg.Source = new System.Windows.Media.Imaging.BitmapImage(UriSource);
                //回首頁_icon
                UriSource = new Uri("/updater;component/Images200/icon/reboot_icon.png", UriKind.Relative);
                // The reboot, finished and delete icons use identical file names in all four
                // folders; only the Images folder part of the path changes between branches.
                rebootImg.Source = new System.Windows.Media.Imaging.BitmapImage(UriSource);
                //完成_icon
                UriSource = new Uri("/updater;component/Images200/icon/icon_Installing_Finished.png", UriKind.Relative);
                finishImg.Source = new System.Windows.Media.Imaging.BitmapImage(UriSource);
                //取消_icon
                UriSource = new Uri("/updater;component/Images200/icon/delete_icon.png", UriKind.Relative);
                cancelImg.Source = new System.Windows.Media.Imaging.BitmapImage(UriSource);



                // Each window control has four images whose file names end in _h, _d, _n and _p,
                // and all four URIs go into fields. Only the _n one is turned into a bitmap in
                // this method, a few lines below. The other three are only stored here, so any
                // switch to them happens outside this method.
                btn_close_hSource = new Uri("/updater;component/Images200/close_btn_window/gateway_btn_close_h.png", UriKind.Relative); btn_close_dSource = new Uri("/updater;component/Images200/close_btn_window/gateway_btn_close_d.png", UriKind.Relative); btn_close_nSource = new Uri("/updater;component/Images200/close_btn_window/gateway_btn_close_n.png", UriKind.Relative); btn_close_pSource = new Uri("/updater;component/Images200/close_btn_window/gateway_btn_close_p.png", UriKind.Relative);
                btn_help_hSource = new Uri("/updater;component/Images200/help_btn_window/gateway_btn_help_h.png", UriKind.Relative); btn_help_dSource = new Uri("/updater;component/Images200/help_btn_window/gateway_btn_help_d.png", UriKind.Relative); btn_help_nSource = new Uri("/updater;component/Images200/help_btn_window/gateway_btn_help_n.png", UriKind.Relative); btn_help_pSource = new Uri("/updater;component/Images200/help_btn_window/gateway_btn_help_p.png", UriKind.Relative);
                btn_mini_hSource = new Uri("/updater;component/Images200/mini_btn_window/gateway_btn_mini_h.png", UriKind.Relative); btn_mini_dSource = new Uri("/updater;component/Images200/mini_btn_window/gateway_btn_mini_d.png", UriKind.Relative); btn_mini_nSource = new Uri("/updater;component/Images200/mini_btn_window/gateway_btn_mini_n.png", UriKind.Relative); btn_mini_pSource = new Uri("/updater;component/Images200/mini_btn_window/gateway_btn_mini_p.png", UriKind.Relative);

                // The six radio-button URIs come in pairs: normal, pressed and hover, each with a
                // second variant ending in 2. The field letters n, p and h follow those words,
                // with 2 marking the second variant. Nothing in this method displays them; it only
                // records which files belong to the chosen density.
                radio_n_hSource = new Uri("/updater;component/Images200/radiobutton/gateway_radio_normal.png", UriKind.Relative);
                radio_n2_hSource = new Uri("/updater;component/Images200/radiobutton/gateway_radio_normal2.png", UriKind.Relative);
                radio_p_hSource = new Uri("/updater;component/Images200/radiobutton/gateway_radio_pressed.png", UriKind.Relative);
                radio_p2_hSource = new Uri("/updater;component/Images200/radiobutton/gateway_radio_pressed2.png", UriKind.Relative);
                radio_h_hSource = new Uri("/updater;component/Images200/radiobutton/gateway_radio_hover.png", UriKind.Relative);
                radio_h2_hSource = new Uri("/updater;component/Images200/radiobutton/gateway_radio_hover2.png", UriKind.Relative);

                // The tab pieces are left, middle and right images in a normal and a pressed form,
                // plus a vertical line. Unlike the button art, these file names have no gateway
                // prefix, and the same names are requested from every Images folder.
                tab_l_hSource = new Uri("/updater;component/Images200/tab/normal_left.png", UriKind.Relative);
                tab_l2_hSource = new Uri("/updater;component/Images200/tab/pressed_left.png", UriKind.Relative);
                tab_m_hSource = new Uri("/updater;component/Images200/tab/normal_mid.png", UriKind.Relative);
                tab_m2_hSource = new Uri("/updater;component/Images200/tab/pressed_mid.png", UriKind.Relative);
                tab_r_hSource = new Uri("/updater;component/Images200/tab/normal_right.png", UriKind.Relative);
                tab_r2_hSource = new Uri("/updater;component/Images200/tab/pressed_right.png", UriKind.Relative);
                tab_line_hSource = new Uri("/updater;component/Images200/tab/v_line.png", UriKind.Relative);

                // These three assignments must come after the URI fields above are set, because
                // they read btn_close_nSource, btn_help_nSource and btn_mini_nSource. If moved
                // earlier, they would show whatever those fields held before this call instead of
                // this folder's images. Each line creates a new BitmapImage, so the window starts
                // with the _n art on all three buttons.
                closeImg.Source = new System.Windows.Media.Imaging.BitmapImage(btn_close_nSource);
                helpImg.Source = new System.Windows.Media.Imaging.BitmapImage(btn_help_nSource);
                minImg.Source = new System.Windows.Media.Imaging.BitmapImage(btn_mini_nSource);

                // The dialog close button has its own four-image set, stored under
                // close_btn_dialog with a close02 file name, separate from the window's close
                // button. As with the window buttons, these URIs are only stored here and nothing
                // is displayed from them yet.
                dialog_close_hSource = new Uri("/updater;component/Images200/close_btn_dialog/gateway_btn_close02_h.png", UriKind.Relative);
                dialog_close_dSource = new Uri("/updater;component/Images200/close_btn_dialog/gateway_btn_close02_d.png", UriKind.Relative);
                dialog_close_nSource = new Uri("/updater;component/Images200/close_btn_dialog/gateway_btn_close02_n.png", UriKind.Relative);
                dialog_close_pSource = new Uri("/updater;component/Images200/close_btn_dialog/gateway_btn_close02_p.png", UriKind.Relative);

                // FindResource searches this window's resources, then its parents and then the
                // application resources. It throws ResourceNotFoundException when the key is
                // missing, and the cast throws if the key names something other than a Style.
                // Either failure happens after every image and URI above has already been
                // replaced, so the window keeps the new art with the old styles. Only a DPI of
                // exactly 200 ever looks up this key.
                defaultStyle = (Style)this.FindResource("ButtonStyle_Gateway200");
                // CheckBoxStyle is fetched with the same key as defaultStyle, so both fields end
                // up with the style registered under that one key. The same pairing repeats in
                // every branch.
                CheckBoxStyle = (Style)this.FindResource("ButtonStyle_Gateway200");
            }

            else if (this.DPI == 144)
            {
                //Logo
                Uri UriSource = new Uri("/updater;component/Images144/logo/Gateway_144.png", UriKind.Relative);
                // The 144 branch follows the 200 one step for step, with Images144 paths, a 37x37
                // app icon file and the ButtonStyle_Gateway144 key.
                brandImg.Source = new System.Windows.Media.Imaging.BitmapImage(UriSource);
                //背景
                UriSource = new Uri("/updater;component/Images144/bg/Gateway_bg_144.png", UriKind.Relative);
                bgImg.Source = new System.Windows.Media.Imaging.BitmapImage(UriSource);
                //icon
                UriSource = new Uri("/updater;component/Images144/app_icon/icon_black_37x37.png", UriKind.Relative);
                IconImg.Source = new System.Windows.Media.Imaging.BitmapImage(UriSource);
                //回首頁_icon
                UriSource = new Uri("/updater;component/Images144/icon/reboot_icon.png", UriKind.Relative);
                rebootImg.Source = new System.Windows.Media.Imaging.BitmapImage(UriSource);
                //完成_icon
                UriSource = new Uri("/updater;component/Images144/icon/icon_Installing_Finished.png", UriKind.Relative);
                finishImg.Source = new System.Windows.Media.Imaging.BitmapImage(UriSource);
                //取消_icon
                UriSource = new Uri("/updater;component/Images144/icon/delete_icon.png", UriKind.Relative);
                cancelImg.Source = new System.Windows.Media.Imaging.BitmapImage(UriSource);


                // Creating a Uri only parses the string and does not check that the resource
                // exists. A path naming the wrong folder here would not fail in this method,
                // because only the _n URIs are turned into bitmaps below.
                btn_close_hSource = new Uri("/updater;component/Images144/close_btn_window/gateway_btn_close_h.png", UriKind.Relative); btn_close_dSource = new Uri("/updater;component/Images144/close_btn_window/gateway_btn_close_d.png", UriKind.Relative); btn_close_nSource = new Uri("/updater;component/Images144/close_btn_window/gateway_btn_close_n.png", UriKind.Relative); btn_close_pSource = new Uri("/updater;component/Images144/close_btn_window/gateway_btn_close_p.png", UriKind.Relative);
                btn_help_hSource = new Uri("/updater;component/Images144/help_btn_window/gateway_btn_help_h.png", UriKind.Relative); btn_help_dSource = new Uri("/updater;component/Images144/help_btn_window/gateway_btn_help_d.png", UriKind.Relative); btn_help_nSource = new Uri("/updater;component/Images144/help_btn_window/gateway_btn_help_n.png", UriKind.Relative); btn_help_pSource = new Uri("/updater;component/Images144/help_btn_window/gateway_btn_help_p.png", UriKind.Relative);
                btn_mini_hSource = new Uri("/updater;component/Images144/mini_btn_window/gateway_btn_mini_h.png", UriKind.Relative); btn_mini_dSource = new Uri("/updater;component/Images144/mini_btn_window/gateway_btn_mini_d.png", UriKind.Relative); btn_mini_nSource = new Uri("/updater;component/Images144/mini_btn_window/gateway_btn_mini_n.png", UriKind.Relative); btn_mini_pSource = new Uri("/updater;component/Images144/mini_btn_window/gateway_btn_mini_p.png", UriKind.Relative);

                radio_n_hSource = new Uri("/updater;component/Images144/radiobutton/gateway_radio_normal.png", UriKind.Relative);
                radio_n2_hSource = new Uri("/updater;component/Images144/radiobutton/gateway_radio_normal2.png", UriKind.Relative);
                radio_p_hSource = new Uri("/updater;component/Images144/radiobutton/gateway_radio_pressed.png", UriKind.Relative);
                radio_p2_hSource = new Uri("/updater;component/Images144/radiobutton/gateway_radio_pressed2.png", UriKind.Relative);
                radio_h_hSource = new Uri("/updater;component/Images144/radiobutton/gateway_radio_hover.png", UriKind.Relative);
                radio_h2_hSource = new Uri("/updater;component/Images144/radiobutton/gateway_radio_hover2.png", UriKind.Relative);


                tab_l_hSource = new Uri("/updater;component/Images144/tab/normal_left.png", UriKind.Relative);
                tab_l2_hSource = new Uri("/updater;component/Images144/tab/pressed_left.png", UriKind.Relative);
                tab_m_hSource = new Uri("/updater;component/Images144/tab/normal_mid.png", UriKind.Relative);
                tab_m2_hSource = new Uri("/updater;component/Images144/tab/pressed_mid.png", UriKind.Relative);
                tab_r_hSource = new Uri("/updater;component/Images144/tab/normal_right.png", UriKind.Relative);
                tab_r2_hSource = new Uri("/updater;component/Images144/tab/pressed_right.png", UriKind.Relative);
                tab_line_hSource = new Uri("/updater;component/Images144/tab/v_line.png", UriKind.Relative);

                // Same order rule as in the 200 branch: the _n fields have just been set to
                // Images144 paths, so the three caption buttons show this folder's art.
                closeImg.Source = new System.Windows.Media.Imaging.BitmapImage(btn_close_nSource);
                helpImg.Source = new System.Windows.Media.Imaging.BitmapImage(btn_help_nSource);
                minImg.Source = new System.Windows.Media.Imaging.BitmapImage(btn_mini_nSource);

                dialog_close_hSource = new Uri("/updater;component/Images144/close_btn_dialog/gateway_btn_close02_h.png", UriKind.Relative);
                dialog_close_dSource = new Uri("/updater;component/Images144/close_btn_dialog/gateway_btn_close02_d.png", UriKind.Relative);
                dialog_close_nSource = new Uri("/updater;component/Images144/close_btn_dialog/gateway_btn_close02_n.png", UriKind.Relative);
                dialog_close_pSource = new Uri("/updater;component/Images144/close_btn_dialog/gateway_btn_close02_p.png", UriKind.Relative);

                // Looked up only when DPI is exactly 144. A missing ButtonStyle_Gateway144 key
                // throws here, after the images and URIs above have already switched to the 144
                // set.
                defaultStyle = (Style)this.FindResource("ButtonStyle_Gateway144");
                CheckBoxStyle = (Style)this.FindResource("ButtonStyle_Gateway144");
            }
           
            else if (this.DPI == 120)
            {
                //Logo
                Uri UriSource = new Uri("/updater;component/Images120/logo/gateway_120.png", UriKind.Relative);
                // File names are used exactly as written, including the lowercase gateway_120 logo
                // name here and the icon_black__30x30 name below. Renaming an image file in the
                // project means changing its string in this branch too.
                brandImg.Source = new System.Windows.Media.Imaging.BitmapImage(UriSource);
                //背景
                UriSource = new Uri("/updater;component/Images120/bg/Gateway_bg_120.png", UriKind.Relative);
                bgImg.Source = new System.Windows.Media.Imaging.BitmapImage(UriSource);
                //icon
                UriSource = new Uri("/updater;component/Images120/app_icon/icon_black__30x30.png", UriKind.Relative);
                IconImg.Source = new System.Windows.Media.Imaging.BitmapImage(UriSource);
                //回首頁_icon
                UriSource = new Uri("/updater;component/Images120/icon/reboot_icon.png", UriKind.Relative);
                rebootImg.Source = new System.Windows.Media.Imaging.BitmapImage(UriSource);
                //完成_icon
                UriSource = new Uri("/updater;component/Images120/icon/icon_Installing_Finished.png", UriKind.Relative);
                finishImg.Source = new System.Windows.Media.Imaging.BitmapImage(UriSource);
                //取消_icon
                UriSource = new Uri("/updater;component/Images120/icon/delete_icon.png", UriKind.Relative);
                cancelImg.Source = new System.Windows.Media.Imaging.BitmapImage(UriSource);

                // The same h, d, n and p quartets as in the other branches, now pointing at
                // Images120; these assignments overwrite whatever an earlier call stored in the
                // fields.
                btn_close_hSource = new Uri("/updater;component/Images120/close_btn_window/gateway_btn_close_h.png", UriKind.Relative); btn_close_dSource = new Uri("/updater;component/Images120/close_btn_window/gateway_btn_close_d.png", UriKind.Relative); btn_close_nSource = new Uri("/updater;component/Images120/close_btn_window/gateway_btn_close_n.png", UriKind.Relative); btn_close_pSource = new Uri("/updater;component/Images120/close_btn_window/gateway_btn_close_p.png", UriKind.Relative);
                btn_help_hSource = new Uri("/updater;component/Images120/help_btn_window/gateway_btn_help_h.png", UriKind.Relative); btn_help_dSource = new Uri("/updater;component/Images120/help_btn_window/gateway_btn_help_d.png", UriKind.Relative); btn_help_nSource = new Uri("/updater;component/Images120/help_btn_window/gateway_btn_help_n.png", UriKind.Relative); btn_help_pSource = new Uri("/updater;component/Images120/help_btn_window/gateway_btn_help_p.png", UriKind.Relative);
                btn_mini_hSource = new Uri("/updater;component/Images120/mini_btn_window/gateway_btn_mini_h.png", UriKind.Relative); btn_mini_dSource = new Uri("/updater;component/Images120/mini_btn_window/gateway_btn_mini_d.png", UriKind.Relative); btn_mini_nSource = new Uri("/updater;component/Images120/mini_btn_window/gateway_btn_mini_n.png", UriKind.Relative); btn_mini_pSource = new Uri("/updater;component/Images120/mini_btn_window/gateway_btn_mini_p.png", UriKind.Relative);

                radio_n_hSource = new Uri("/updater;component/Images120/radiobutton/gateway_radio_normal.png", UriKind.Relative);
                radio_n2_hSource = new Uri("/updater;component/Images120/radiobutton/gateway_radio_normal2.png", UriKind.Relative);
                radio_p_hSource = new Uri("/updater;component/Images120/radiobutton/gateway_radio_pressed.png", UriKind.Relative);
                radio_p2_hSource = new Uri("/updater;component/Images120/radiobutton/gateway_radio_pressed2.png", UriKind.Relative);
                radio_h_hSource = new Uri("/updater;component/Images120/radiobutton/gateway_radio_hover.png", UriKind.Relative);
                radio_h2_hSource = new Uri("/updater;component/Images120/radiobutton/gateway_radio_hover2.png", UriKind.Relative);

                tab_l_hSource = new Uri("/updater;component/Images120/tab/normal_left.png", UriKind.Relative);
                tab_l2_hSource = new Uri("/updater;component/Images120/tab/pressed_left.png", UriKind.Relative);
                tab_m_hSource = new Uri("/updater;component/Images120/tab/normal_mid.png", UriKind.Relative);
                tab_m2_hSource = new Uri("/updater;component/Images120/tab/pressed_mid.png", UriKind.Relative);
                tab_r_hSource = new Uri("/updater;component/Images120/tab/normal_right.png", UriKind.Relative);
                tab_r2_hSource = new Uri("/updater;component/Images120/tab/pressed_right.png", UriKind.Relative);
                tab_line_hSource = new Uri("/updater;component/Images120/tab/v_line.png", UriKind.Relative);

                // These read the _n fields set a few lines above, so they must stay after those
                // assignments to show Images120 art.
                closeImg.Source = new System.Windows.Media.Imaging.BitmapImage(btn_close_nSource);
                helpImg.Source = new System.Windows.Media.Imaging.BitmapImage(btn_help_nSource);
                minImg.Source = new System.Windows.Media.Imaging.BitmapImage(btn_mini_nSource);

                dialog_close_hSource = new Uri("/updater;component/Images120/close_btn_dialog/gateway_btn_close02_h.png", UriKind.Relative);
                dialog_close_dSource = new Uri("/updater;component/Images120/close_btn_dialog/gateway_btn_close02_d.png", UriKind.Relative);
                dialog_close_nSource = new Uri("/updater;component/Images120/close_btn_dialog/gateway_btn_close02_n.png", UriKind.Relative);
                dialog_close_pSource = new Uri("/updater;component/Images120/close_btn_dialog/gateway_btn_close02_p.png", UriKind.Relative);
                // The 120 set uses ButtonStyle_Gateway120 for both style fields. As in the other
                // branches, a missing key throws from FindResource after all the images have
                // already changed.
                defaultStyle = (Style)this.FindResource("ButtonStyle_Gateway120");
                CheckBoxStyle = (Style)this.FindResource("ButtonStyle_Gateway120");

            }

            else
            {
                //Logo
                Uri UriSource = new Uri("/updater;component/Images96/logo/gateway_96.png", UriKind.Relative);
                // The fallback branch covers 96 and every value not matched above, including
                // values between the listed ones. Its paths use Images96, a lowercase gateway_96
                // logo and a 26x26 icon file.
                brandImg.Source = new System.Windows.Media.Imaging.BitmapImage(UriSource);
                //背景
                UriSource = new Uri("/updater;component/Images96/bg/Gateway_bg_96.png", UriKind.Relative);
                bgImg.Source = new System.Windows.Media.Imaging.BitmapImage(UriSource);
                //icon
                UriSource = new Uri("/updater;component/Images96/app_icon/icon_black_26x26.png", UriKind.Relative);
                IconImg.Source = new System.Windows.Media.Imaging.BitmapImage(UriSource);
                //回首頁_icon
                UriSource = new Uri("/updater;component/Images96/icon/reboot_icon.png", UriKind.Relative);
                rebootImg.Source = new System.Windows.Media.Imaging.BitmapImage(UriSource);
                //完成_icon
                UriSource = new Uri("/updater;component/Images96/icon/icon_Installing_Finished.png", UriKind.Relative);
                finishImg.Source = new System.Windows.Media.Imaging.BitmapImage(UriSource);
                //取消_icon
                UriSource = new Uri("/updater;component/Images96/icon/delete_icon.png", UriKind.Relative);
                cancelImg.Source = new System.Windows.Media.Imaging.BitmapImage(UriSource);

                // The Images96 quartets take the same layout as the other branches, so a control's
                // four URIs differ from the other densities only in the folder name.
                btn_close_hSource = new Uri("/updater;component/Images96/close_btn_window/gateway_btn_close_h.png", UriKind.Relative); btn_close_dSource = new Uri("/updater;component/Images96/close_btn_window/gateway_btn_close_d.png", UriKind.Relative); btn_close_nSource = new Uri("/updater;component/Images96/close_btn_window/gateway_btn_close_n.png", UriKind.Relative); btn_close_pSource = new Uri("/updater;component/Images96/close_btn_window/gateway_btn_close_p.png", UriKind.Relative);
                btn_help_hSource = new Uri("/updater;component/Images96/help_btn_window/gateway_btn_help_h.png", UriKind.Relative); btn_help_dSource = new Uri("/updater;component/Images96/help_btn_window/gateway_btn_help_d.png", UriKind.Relative); btn_help_nSource = new Uri("/updater;component/Images96/help_btn_window/gateway_btn_help_n.png", UriKind.Relative); btn_help_pSource = new Uri("/updater;component/Images96/help_btn_window/gateway_btn_help_p.png", UriKind.Relative);
                btn_mini_hSource = new Uri("/updater;component/Images96/mini_btn_window/gateway_btn_mini_h.png", UriKind.Relative); btn_mini_dSource = new Uri("/updater;component/Images96/mini_btn_window/gateway_btn_mini_d.png", UriKind.Relative); btn_mini_nSource = new Uri("/updater;component/Images96/mini_btn_window/gateway_btn_mini_n.png", UriKind.Relative); btn_mini_pSource = new Uri("/updater;component/Images96/mini_btn_window/gateway_btn_mini_p.png", UriKind.Relative);

                radio_n_hSource = new Uri("/updater;component/Images96/radiobutton/gateway_radio_normal.png", UriKind.Relative);
                radio_n2_hSource = new Uri("/updater;component/Images96/radiobutton/gateway_radio_normal2.png", UriKind.Relative);
                radio_p_hSource = new Uri("/updater;component/Images96/radiobutton/gateway_radio_pressed.png", UriKind.Relative);
                radio_p2_hSource = new Uri("/updater;component/Images96/radiobutton/gateway_radio_pressed2.png", UriKind.Relative);
                radio_h_hSource = new Uri("/updater;component/Images96/radiobutton/gateway_radio_hover.png", UriKind.Relative);
                radio_h2_hSource = new Uri("/updater;component/Images96/radiobutton/gateway_radio_hover2.png", UriKind.Relative);

                tab_l_hSource = new Uri("/updater;component/Images96/tab/normal_left.png", UriKind.Relative);
                tab_l2_hSource = new Uri("/updater;component/Images96/tab/pressed_left.png", UriKind.Relative);
                tab_m_hSource = new Uri("/updater;component/Images96/tab/normal_mid.png", UriKind.Relative);
                tab_m2_hSource = new Uri("/updater;component/Images96/tab/pressed_mid.png", UriKind.Relative);
                tab_r_hSource = new Uri("/updater;component/Images96/tab/normal_right.png", UriKind.Relative);
                tab_r2_hSource = new Uri("/updater;component/Images96/tab/pressed_right.png", UriKind.Relative);
                tab_line_hSource = new Uri("/updater;component/Images96/tab/v_line.png", UriKind.Relative);

                // Order matters here as in the other branches: the _n fields must already hold the
                // Images96 URIs before these bitmaps are built.
                closeImg.Source = new System.Windows.Media.Imaging.BitmapImage(btn_close_nSource);
                helpImg.Source = new System.Windows.Media.Imaging.BitmapImage(btn_help_nSource);
                minImg.Source = new System.Windows.Media.Imaging.BitmapImage(btn_mini_nSource);

                dialog_close_hSource = new Uri("/updater;component/Images96/close_btn_dialog/gateway_btn_close02_h.png", UriKind.Relative);
                dialog_close_dSource = new Uri("/updater;component/Images96/close_btn_dialog/gateway_btn_close02_d.png", UriKind.Relative);
                dialog_close_nSource = new Uri("/updater;component/Images96/close_btn_dialog/gateway_btn_close02_n.png", UriKind.Relative);
                dialog_close_pSource = new Uri("/updater;component/Images96/close_btn_dialog/gateway_btn_close02_p.png", UriKind.Relative);

                // This key has no number suffix, unlike the other three. Any DPI value the three
                // tests miss depends on ButtonStyle_Gateway existing, and both style fields again
                // receive the same style.
                defaultStyle = (Style)this.FindResource("ButtonStyle_Gateway");
                CheckBoxStyle = (Style)this.FindResource("ButtonStyle_Gateway");

            }
        }
    }

}
