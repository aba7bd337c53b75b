/*
 * Picks one of four resolution-specific asset sets and applies it to the window. The choice is an
 * exact match of DPI against 200, 144 and 120, and every other value falls to the Images96 set.
 * For each asset a relative pack URI into the updater assembly is built. A few are loaded into
 * Image elements at once, while the hover, down, normal and pressed variants for the title bar
 * buttons, dialog close button, radio buttons and tabs are only kept as Uri fields on the partial
 * class. Each branch then looks up a Button style and a CheckBox style whose keys carry the same
 * DPI suffix. Every branch assigns the same members, so a new asset must be added to all four.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Microsoft.Win32;
using System.Windows.Media.Imaging;

using System.Xml.XPath;
using System.Management;
using System.Windows.Controls.Primitives;

using System.Runtime.InteropServices.ComTypes;
using System.Configuration.Install;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Runtime;
namespace updater
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Each call overwrites every Source, Uri field and style it touches, so calling it again
        /// after DPI changes replaces the whole set instead of merging with the old one. It reads
        /// DPI but never sets it, so DPI must already hold the value wanted before the call.
        /// </summary>
        private void AlririoImg()
        {
            // The tests are exact equality, so only 200, 144 and 120 select their own folders. For
            // example, DPI 192 or 168 matches none of the three and lands in the else branch with
            // the Images96 assets, as does any value below 120.
            if (DPI == 200)
            {
                // The leading slash and the ";component" segment make this a relative pack URI
                // that points into the assembly named updater. The rest of the path must match the
                // resource's folder and file name as it sits in the project.
                Uri resourceLocater = new Uri("/updater;component/Images200/logo/Alririo_200.png", System.UriKind.Relative);
                // brandImg and the other named Image elements are only set once the window's XAML
                // has been loaded, so this method works only after that point; before it, the
                // assignment would hit a null reference.
                brandImg.Source = new System.Windows.Media.Imaging.BitmapImage(resourceLocater);

                // Every Images folder carries its own bg/bg.png under the same name, so for the
                // background only the folder segment differs between branches.
                Uri bgImg_Uri = new Uri("/updater;component/Images200/bg/bg.png", System.UriKind.Relative);
                bgImg.Source = new System.Windows.Media.Imaging.BitmapImage(bgImg_Uri);

                // The icon file name carries its pixel size: 52x52 here, then 37x37, 30x30 and
                // 26x26 in the other branches. The name therefore changes per branch along with
                // the folder.
                Uri iconUriSource = new Uri("/updater;component/Images200/app_icon/icon_white_52x52.png", System.UriKind.Relative);
                IconImg.Source = new System.Windows.Media.Imaging.BitmapImage(iconUriSource);

                // The reboot, finished and delete icons share the icon subfolder and keep
                // identical file names in all four folders.
                Uri rebootUri = new Uri("/updater;component/Images200/icon/reboot_icon.png", System.UriKind.Relative);
                rebootImg.Source = new System.Windows.Media.Imaging.BitmapImage(rebootUri);

                Uri finishUri = new Uri("/updater;component/Images200/icon/icon_Installing_Finished.png", System.UriKind.Relative);
                finishImg.Source = new System.Windows.Media.Imaging.BitmapImage(finishUri);

                Uri cancelUri = new Uri("/updater;component/Images200/icon/delete_icon.png", System.UriKind.Relative);
                cancelImg.Source = new System.Windows.Media.Imaging.BitmapImage(cancelUri);

                // The four close-button Uris differ only in the last letter of the file name: h,
                // d, n or p. Only the n one is turned into an image in this method; the other
                // three are just stored in fields.
                btn_close_hSource = new Uri("/updater;component/Images200/close_btn_window/btn_close_h.png", UriKind.Relative);
                btn_close_dSource = new Uri("/updater;component/Images200/close_btn_window/btn_close_d.png", UriKind.Relative);
                btn_close_nSource = new Uri("/updater;component/Images200/close_btn_window/btn_close_n.png", UriKind.Relative);
                btn_close_pSource = new Uri("/updater;component/Images200/close_btn_window/btn_close_p.png", UriKind.Relative);

                // The help button variants follow the same h, d, n, p naming under
                // help_btn_window.
                btn_help_hSource = new Uri("/updater;component/Images200/help_btn_window/btn_help_h.png", UriKind.Relative);
                btn_help_dSource = new Uri("/updater;component/Images200/help_btn_window/btn_help_d.png", UriKind.Relative);
                btn_help_nSource = new Uri("/updater;component/Images200/help_btn_window/btn_help_n.png", UriKind.Relative);
                btn_help_pSource = new Uri("/updater;component/Images200/help_btn_window/btn_help_p.png", UriKind.Relative);

                // The minimize files live in mini_btn_window and use the mini prefix, while the
                // Image element they feed below is named minImg.
                btn_mini_hSource = new Uri("/updater;component/Images200/mini_btn_window/btn_mini_h.png", UriKind.Relative);
                btn_mini_dSource = new Uri("/updater;component/Images200/mini_btn_window/btn_mini_d.png", UriKind.Relative);
                btn_mini_nSource = new Uri("/updater;component/Images200/mini_btn_window/btn_mini_n.png", UriKind.Relative);
                btn_mini_pSource = new Uri("/updater;component/Images200/mini_btn_window/btn_mini_p.png", UriKind.Relative);

                // The radio fields map n to radio_normal, p to radio_pressed and h to radio_hover.
                // Each 2 field points at the second file of its pair.
                radio_n_hSource = new Uri("/updater;component/Images200/radiobutton/radio_normal.png", UriKind.Relative);
                // This file is radio_normal_2 with an underscore, whereas the second pressed and
                // hover files are radio_pressed2 and radio_hover2 without one. The names have to
                // be copied exactly as they are, or the resource is not found.
                radio_n2_hSource = new Uri("/updater;component/Images200/radiobutton/radio_normal_2.png", UriKind.Relative);
                radio_p_hSource = new Uri("/updater;component/Images200/radiobutton/radio_pressed.png", UriKind.Relative);
                radio_p2_hSource = new Uri("/updater;component/Images200/radiobutton/radio_pressed2.png", UriKind.Relative);
                radio_h_hSource = new Uri("/updater;component/Images200/radiobutton/radio_hover.png", UriKind.Relative);
                radio_h2_hSource = new Uri("/updater;component/Images200/radiobutton/radio_hover2.png", UriKind.Relative);

                // For the tab images the 2 suffix selects the pressed file. So tab_l_hSource is
                // normal_left and tab_l2_hSource is pressed_left, and mid and right pair up the
                // same way.
                tab_l_hSource = new Uri("/updater;component/Images200/tab/normal_left.png", UriKind.Relative);
                tab_l2_hSource = new Uri("/updater;component/Images200/tab/pressed_left.png", UriKind.Relative);
                tab_m_hSource = new Uri("/updater;component/Images200/tab/normal_mid.png", UriKind.Relative);
                tab_m2_hSource = new Uri("/updater;component/Images200/tab/pressed_mid.png", UriKind.Relative);
                tab_r_hSource = new Uri("/updater;component/Images200/tab/normal_right.png", UriKind.Relative);
                tab_r2_hSource = new Uri("/updater;component/Images200/tab/pressed_right.png", UriKind.Relative);
                // tab_line_hSource is the only tab asset with a single file, the v_line image, and
                // it has no pressed counterpart.
                tab_line_hSource = new Uri("/updater;component/Images200/tab/v_line.png", UriKind.Relative);

                // Title Bar Img Path
                closeImg.Source = new BitmapImage(btn_close_nSource);
                // These title bar assignments must stay after the btn_*_nSource assignments above.
                // Moved ahead of them, the first call would pass a null Uri, which BitmapImage
                // rejects with an ArgumentNullException, and later calls would show the previous
                // DPI's files.
                helpImg.Source = new BitmapImage(btn_help_nSource);
                // Each title bar image starts from its n variant; the h, d and p Uris are not
                // loaded here.
                minImg.Source = new BitmapImage(btn_mini_nSource);

                // Dialog 共用圖檔 (dp200)
                dialog_close_hSource = new Uri("/updater;component/Images200/close_btn_dialog/btn_close02_h.png", UriKind.Relative);
                // The dialog close button uses its own close_btn_dialog folder and btn_close02
                // file names. Its four Uris are therefore separate from the window close button's,
                // even though the state letters match.
                dialog_close_dSource = new Uri("/updater;component/Images200/close_btn_dialog/btn_close02_d.png", UriKind.Relative);
                dialog_close_nSource = new Uri("/updater;component/Images200/close_btn_dialog/btn_close02_n.png", UriKind.Relative);
                dialog_close_pSource = new Uri("/updater;component/Images200/close_btn_dialog/btn_close02_p.png", UriKind.Relative);

                // FindResource throws if no resource with this key can be found. The style key has
                // to exist wherever the window's resource lookup reaches, with the _alririo200
                // suffix spelled exactly as here.
                defaultStyle = (Style)FindResource("ButtonStyle_alririo200");
                // The cast throws InvalidCastException if the key exists but holds something other
                // than a Style. Both lookups run after all images are set, so a failure here
                // leaves this DPI's images applied while defaultStyle and CheckBoxStyle keep their
                // earlier values.
                CheckBoxStyle = (Style)FindResource("CheckBoxStyle_alririo200");
                
            }
            else if (DPI == 144)
            {
                // The logo name here is logo_alririo_144.png, while the 200 folder uses
                // Alririo_200.png. Each branch names its own file, so a renamed logo needs its Uri
                // changed in that branch only.
                Uri resourceLocater = new Uri("/updater;component/Images144/logo/logo_alririo_144.png", System.UriKind.Relative);
                // Apart from the folder and the logo and app icon file names, this branch repeats
                // the 200 branch line for line.
                brandImg.Source = new System.Windows.Media.Imaging.BitmapImage(resourceLocater);

                Uri bgImg_Uri = new Uri("/updater;component/Images144/bg/bg.png", System.UriKind.Relative);
                bgImg.Source = new System.Windows.Media.Imaging.BitmapImage(bgImg_Uri);

                // The 144 folder's app icon is the 37x37 file.
                Uri iconUriSource = new Uri("/updater;component/Images144/app_icon/icon_white_37x37.png", System.UriKind.Relative);
                IconImg.Source = new System.Windows.Media.Imaging.BitmapImage(iconUriSource);

                Uri rebootUri = new Uri("/updater;component/Images144/icon/reboot_icon.png", System.UriKind.Relative);
                rebootImg.Source = new System.Windows.Media.Imaging.BitmapImage(rebootUri);

                Uri finishUri = new Uri("/updater;component/Images144/icon/icon_Installing_Finished.png", System.UriKind.Relative);
                finishImg.Source = new System.Windows.Media.Imaging.BitmapImage(finishUri);

                Uri cancelUri = new Uri("/updater;component/Images144/icon/delete_icon.png", System.UriKind.Relative);
                cancelImg.Source = new System.Windows.Media.Imaging.BitmapImage(cancelUri);

                btn_close_hSource = new Uri("/updater;component/Images144/close_btn_window/btn_close_h.png", UriKind.Relative);
                btn_close_dSource = new Uri("/updater;component/Images144/close_btn_window/btn_close_d.png", UriKind.Relative);
                btn_close_nSource = new Uri("/updater;component/Images144/close_btn_window/btn_close_n.png", UriKind.Relative);
                btn_close_pSource = new Uri("/updater;component/Images144/close_btn_window/btn_close_p.png", UriKind.Relative);

                btn_help_hSource = new Uri("/updater;component/Images144/help_btn_window/btn_help_h.png", UriKind.Relative);
                btn_help_dSource = new Uri("/updater;component/Images144/help_btn_window/btn_help_d.png", UriKind.Relative);
                btn_help_nSource = new Uri("/updater;component/Images144/help_btn_window/btn_help_n.png", UriKind.Relative);
                btn_help_pSource = new Uri("/updater;component/Images144/help_btn_window/btn_help_p.png", UriKind.Relative);

                btn_mini_hSource = new Uri("/updater;component/Images144/mini_btn_window/btn_mini_h.png", UriKind.Relative);
                btn_mini_dSource = new Uri("/updater;component/Images144/mini_btn_window/btn_mini_d.png", UriKind.Relative);
                btn_mini_nSource = new Uri("/updater;component/Images144/mini_btn_window/btn_mini_n.png", UriKind.Relative);
                btn_mini_pSource = new Uri("/updater;component/Images144/mini_btn_window/btn_mini_p.png", UriKind.Relative);

                radio_n_hSource = new Uri("/updater;component/Images144/radiobutton/radio_normal.png", UriKind.Relative);
                radio_n2_hSource = new Uri("/updater;component/Images144/radiobutton/radio_normal_2.png", UriKind.Relative);
                radio_p_hSource = new Uri("/updater;component/Images144/radiobutton/radio_pressed.png", UriKind.Relative);
                radio_p2_hSource = new Uri("/updater;component/Images144/radiobutton/radio_pressed2.png", UriKind.Relative);
                radio_h_hSource = new Uri("/updater;component/Images144/radiobutton/radio_hover.png", UriKind.Relative);
                radio_h2_hSource = new Uri("/updater;component/Images144/radiobutton/radio_hover2.png", UriKind.Relative);

                // The tab files keep the same normal_ and pressed_ names as in Images200, so the
                // left, mid and right pairing is unchanged here.
                tab_l_hSource = new Uri("/updater;component/Images144/tab/normal_left.png", UriKind.Relative);
                tab_l2_hSource = new Uri("/updater;component/Images144/tab/pressed_left.png", UriKind.Relative);
                tab_m_hSource = new Uri("/updater;component/Images144/tab/normal_mid.png", UriKind.Relative);
                tab_m2_hSource = new Uri("/updater;component/Images144/tab/pressed_mid.png", UriKind.Relative);
                tab_r_hSource = new Uri("/updater;component/Images144/tab/normal_right.png", UriKind.Relative);
                tab_r2_hSource = new Uri("/updater;component/Images144/tab/pressed_right.png", UriKind.Relative);
                tab_line_hSource = new Uri("/updater;component/Images144/tab/v_line.png", UriKind.Relative);

                // Title Bar Img Path
                closeImg.Source = new BitmapImage(btn_close_nSource);
                helpImg.Source = new BitmapImage(btn_help_nSource);
                minImg.Source = new BitmapImage(btn_mini_nSource);

                // Dialog 共用圖檔 (dp144)
                dialog_close_hSource = new Uri("/updater;component/Images144/close_btn_dialog/btn_close02_h.png", UriKind.Relative);
                // The dialog close variants again sit under close_btn_dialog, now inside
                // Images144.
                dialog_close_dSource = new Uri("/updater;component/Images144/close_btn_dialog/btn_close02_d.png", UriKind.Relative);
                dialog_close_nSource = new Uri("/updater;component/Images144/close_btn_dialog/btn_close02_n.png", UriKind.Relative);
                dialog_close_pSource = new Uri("/updater;component/Images144/close_btn_dialog/btn_close02_p.png", UriKind.Relative);

                // Both keys here end in alririo144, the same number the branch tested for, and
                // both must resolve for the method to finish.
                defaultStyle = (Style)FindResource("ButtonStyle_alririo144");
                CheckBoxStyle = (Style)FindResource("CheckBoxStyle_alririo144");
                
            }
            else if (DPI == 120)
            {
                // For 120 the logo is logo_alririo_120.png, which follows the 144 naming pattern
                // rather than the 200 one.
                Uri resourceLocater = new Uri("/updater;component/Images120/logo/logo_alririo_120.png", System.UriKind.Relative);
                brandImg.Source = new System.Windows.Media.Imaging.BitmapImage(resourceLocater);

                Uri bgImg_Uri = new Uri("/updater;component/Images120/bg/bg.png", System.UriKind.Relative);
                bgImg.Source = new System.Windows.Media.Imaging.BitmapImage(bgImg_Uri);

                // The 120 folder's app icon is the 30x30 file.
                Uri iconUriSource = new Uri("/updater;component/Images120/app_icon/icon_white_30x30.png", System.UriKind.Relative);
                IconImg.Source = new System.Windows.Media.Imaging.BitmapImage(iconUriSource);

                Uri rebootUri = new Uri("/updater;component/Images120/icon/reboot_icon.png", System.UriKind.Relative);
                rebootImg.Source = new System.Windows.Media.Imaging.BitmapImage(rebootUri);

                Uri finishUri = new Uri("/updater;component/Images120/icon/icon_Installing_Finished.png", System.UriKind.Relative);
                finishImg.Source = new System.Windows.Media.Imaging.BitmapImage(finishUri);

                Uri cancelUri = new Uri("/updater;component/Images120/icon/delete_icon.png", System.UriKind.Relative);
                cancelImg.Source = new System.Windows.Media.Imaging.BitmapImage(cancelUri);

                btn_close_hSource = new Uri("/updater;component/Images120/close_btn_window/btn_close_h.png", UriKind.Relative);
                btn_close_dSource = new Uri("/updater;component/Images120/close_btn_window/btn_close_d.png", UriKind.Relative);
                btn_close_nSource = new Uri("/updater;component/Images120/close_btn_window/btn_close_n.png", UriKind.Relative);
                btn_close_pSource = new Uri("/updater;component/Images120/close_btn_window/btn_close_p.png", UriKind.Relative);

                btn_help_hSource = new Uri("/updater;component/Images120/help_btn_window/btn_help_h.png", UriKind.Relative);
                btn_help_dSource = new Uri("/updater;component/Images120/help_btn_window/btn_help_d.png", UriKind.Relative);
                btn_help_nSource = new Uri("/updater;component/Images120/help_btn_window/btn_help_n.png", UriKind.Relative);
                btn_help_pSource = new Uri("/updater;component/Images120/help_btn_window/btn_help_p.png", UriKind.Relative);

                btn_mini_hSource = new Uri("/updater;component/Images120/mini_btn_window/btn_mini_h.png", UriKind.Relative);
                btn_mini_dSource = new Uri("/updater;component/Images120/mini_btn_window/btn_mini_d.png", UriKind.Relative);
                btn_mini_nSource = new Uri("/updater;component/Images120/mini_btn_window/btn_mini_n.png", UriKind.Relative);
                btn_mini_pSource = new Uri("/updater;component/Images120/mini_btn_window/btn_mini_p.png", UriKind.Relative);

                // The radio file names, including the odd radio_normal_2, repeat unchanged inside
                // Images120.
                radio_n_hSource = new Uri("/updater;component/Images120/radiobutton/radio_normal.png", UriKind.Relative);
                radio_n2_hSource = new Uri("/updater;component/Images120/radiobutton/radio_normal_2.png", UriKind.Relative);
                radio_p_hSource = new Uri("/updater;component/Images120/radiobutton/radio_pressed.png", UriKind.Relative);
                radio_p2_hSource = new Uri("/updater;component/Images120/radiobutton/radio_pressed2.png", UriKind.Relative);
                radio_h_hSource = new Uri("/updater;component/Images120/radiobutton/radio_hover.png", UriKind.Relative);
                radio_h2_hSource = new Uri("/updater;component/Images120/radiobutton/radio_hover2.png", UriKind.Relative);

                tab_l_hSource = new Uri("/updater;component/Images120/tab/normal_left.png", UriKind.Relative);
                tab_l2_hSource = new Uri("/updater;component/Images120/tab/pressed_left.png", UriKind.Relative);
                tab_m_hSource = new Uri("/updater;component/Images120/tab/normal_mid.png", UriKind.Relative);
                tab_m2_hSource = new Uri("/updater;component/Images120/tab/pressed_mid.png", UriKind.Relative);
                tab_r_hSource = new Uri("/updater;component/Images120/tab/normal_right.png", UriKind.Relative);
                tab_r2_hSource = new Uri("/updater;component/Images120/tab/pressed_right.png", UriKind.Relative);
                tab_line_hSource = new Uri("/updater;component/Images120/tab/v_line.png", UriKind.Relative);

                // Title Bar Img Path
                closeImg.Source = new BitmapImage(btn_close_nSource);
                helpImg.Source = new BitmapImage(btn_help_nSource);
                minImg.Source = new BitmapImage(btn_mini_nSource);

                 // Dialog 共用圖檔 (dp120)
                dialog_close_hSource = new Uri("/updater;component/Images120/close_btn_dialog/btn_close02_h.png", UriKind.Relative);
                dialog_close_dSource = new Uri("/updater;component/Images120/close_btn_dialog/btn_close02_d.png", UriKind.Relative);
                dialog_close_nSource = new Uri("/updater;component/Images120/close_btn_dialog/btn_close02_n.png", UriKind.Relative);
                dialog_close_pSource = new Uri("/updater;component/Images120/close_btn_dialog/btn_close02_p.png", UriKind.Relative);

                // The pattern of alririo followed by the tested DPI number holds only for the
                // three matched values; the fallback keys below drop the number.
                defaultStyle = (Style)FindResource("ButtonStyle_alririo120");
                CheckBoxStyle = (Style)FindResource("CheckBoxStyle_alririo120");
                
            }
            else
            {
                // The fallback logo has a different base name from the three DPI logos and carries
                // no DPI number, so renaming logos by a shared pattern would miss this one.
                Uri resourceLocater = new Uri("/updater;component/Images96/logo/acerlogo.png", System.UriKind.Relative);
                brandImg.Source = new System.Windows.Media.Imaging.BitmapImage(resourceLocater);


                // This branch covers every DPI other than 200, 144 and 120, so any unlisted scale
                // also gets these assets.
                Uri bgImg_Uri = new Uri("/updater;component/Images96/bg/bg.png", System.UriKind.Relative);
                bgImg.Source = new System.Windows.Media.Imaging.BitmapImage(bgImg_Uri);

                // The fallback app icon is the 26x26 file, the smallest of the four.
                Uri iconUriSource = new Uri("/updater;component/Images96/app_icon/icon_white_26x26.png", System.UriKind.Relative);
                IconImg.Source = new System.Windows.Media.Imaging.BitmapImage(iconUriSource);

                Uri rebootUri = new Uri("/updater;component/Images96/icon/reboot_icon.png", System.UriKind.Relative);
                rebootImg.Source = new System.Windows.Media.Imaging.BitmapImage(rebootUri);

                Uri finishUri = new Uri("/updater;component/Images96/icon/icon_Installing_Finished.png", System.UriKind.Relative);
                finishImg.Source = new System.Windows.Media.Imaging.BitmapImage(finishUri);

                Uri cancelUri = new Uri("/updater;component/Images96/icon/delete_icon.png", System.UriKind.Relative);
                cancelImg.Source = new System.Windows.Media.Imaging.BitmapImage(cancelUri);

                btn_close_hSource = new Uri("/updater;component/Images96/close_btn_window/btn_close_h.png", UriKind.Relative);
                btn_close_dSource = new Uri("/updater;component/Images96/close_btn_window/btn_close_d.png", UriKind.Relative);
                btn_close_nSource = new Uri("/updater;component/Images96/close_btn_window/btn_close_n.png", UriKind.Relative);
                btn_close_pSource = new Uri("/updater;component/Images96/close_btn_window/btn_close_p.png", UriKind.Relative);

                btn_help_hSource = new Uri("/updater;component/Images96/help_btn_window/btn_help_h.png", UriKind.Relative);
                btn_help_dSource = new Uri("/updater;component/Images96/help_btn_window/btn_help_d.png", UriKind.Relative);
                btn_help_nSource = new Uri("/updater;component/Images96/help_btn_window/btn_help_n.png", UriKind.Relative);
                btn_help_pSource = new Uri("/updater;component/Images96/help_btn_window/btn_help_p.png", UriKind.Relative);

                btn_mini_hSource = new Uri("/updater;component/Images96/mini_btn_window/btn_mini_h.png", UriKind.Relative);
                btn_mini_dSource = new Uri("/updater;component/Images96/mini_btn_window/btn_mini_d.png", UriKind.Relative);
                btn_mini_nSource = new Uri("/updater;component/Images96/mini_btn_window/btn_mini_n.png", UriKind.Relative);
                btn_mini_pSource = new Uri("/updater;component/Images96/mini_btn_window/btn_mini_p.png", UriKind.Relative);

                // The fallback radio set uses the same six file names as the scaled folders, so
                // the radio fields mean the same thing whatever branch ran.
                radio_n_hSource = new Uri("/updater;component/Images96/radiobutton/radio_normal.png", UriKind.Relative);
                radio_n2_hSource = new Uri("/updater;component/Images96/radiobutton/radio_normal_2.png", UriKind.Relative);
                radio_p_hSource = new Uri("/updater;component/Images96/radiobutton/radio_pressed.png", UriKind.Relative);
                radio_p2_hSource = new Uri("/updater;component/Images96/radiobutton/radio_pressed2.png", UriKind.Relative);
                radio_h_hSource = new Uri("/updater;component/Images96/radiobutton/radio_hover.png", UriKind.Relative);
                radio_h2_hSource = new Uri("/updater;component/Images96/radiobutton/radio_hover2.png", UriKind.Relative);

                tab_l_hSource = new Uri("/updater;component/Images96/tab/normal_left.png", UriKind.Relative);
                tab_l2_hSource = new Uri("/updater;component/Images96/tab/pressed_left.png", UriKind.Relative);
                tab_m_hSource = new Uri("/updater;component/Images96/tab/normal_mid.png", UriKind.Relative);
                tab_m2_hSource = new Uri("/updater;component/Images96/tab/pressed_mid.png", UriKind.Relative);
                tab_r_hSource = new Uri("/updater;component/Images96/tab/normal_right.png", UriKind.Relative);
                tab_r2_hSource = new Uri("/updater;component/Images96/tab/pressed_right.png", UriKind.Relative);
                tab_line_hSource = new Uri("/updater;component/Images96/tab/v_line.png", UriKind.Relative);

                // Title Bar Img Path
                closeImg.Source = new BitmapImage(btn_close_nSource);
                // As in the other branches, the title bar images here are built from the n Uris
                // assigned just above in this same branch.
                helpImg.Source = new BitmapImage(btn_help_nSource);
                minImg.Source = new BitmapImage(btn_mini_nSource);

                // Dialog 共用圖檔 (dp96)
                dialog_close_hSource = new Uri("/updater;component/Images96/close_btn_dialog/btn_close02_h.png", UriKind.Relative);
                // After this branch all four dialog close fields point into Images96, just as the
                // window button fields do.
                dialog_close_dSource = new Uri("/updater;component/Images96/close_btn_dialog/btn_close02_d.png", UriKind.Relative);
                dialog_close_nSource = new Uri("/updater;component/Images96/close_btn_dialog/btn_close02_n.png", UriKind.Relative);
                dialog_close_pSource = new Uri("/updater;component/Images96/close_btn_dialog/btn_close02_p.png", UriKind.Relative);

                // The fallback keys have no numeric suffix, ButtonStyle_alririo and
                // CheckBoxStyle_alririo, so they are the only pair outside the alririo plus DPI
                // naming.
                defaultStyle = (Style)FindResource("ButtonStyle_alririo");
                // The method stores the two styles in fields but applies them to no control
                // itself, in this branch or any other.
                CheckBoxStyle = (Style)FindResource("CheckBoxStyle_alririo");
                
            }
        }
    }
}
