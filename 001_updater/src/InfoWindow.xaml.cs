/*
 * Shows an information dialog with the given text, a fixed title, an OK button and an image close
 * button, both of which close the window. Images load from the updater assembly's resources, the
 * button style follows the computer brand, and a window-procedure hook swallows WM_SIZE messages.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Interop;

namespace updater
{
	public partial class InfoWindow : Window
	{
		public const int WM_SIZE = 0x0005;

		/// <summary>
		/// The hook needs the window's HwndSource, which exists only after
		/// base.OnSourceInitialized; if the cast gives null, AddHook throws into the empty catch
		/// and the window runs without the hook.
		/// </summary>
		protected override void OnSourceInitialized( EventArgs e )
		{
			try
			{
				base.OnSourceInitialized( e );

				var source = PresentationSource.FromVisual( this ) as HwndSource;
				source.AddHook( WndProc );
			}
			catch ( Exception )
			{

			}
		}

		/// <summary>
		/// Marking WM_SIZE as handled keeps WPF from processing that message for this window; every
		/// other message passes through with handled left false.
		/// </summary>
		IntPtr WndProc( IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled )
		{
			try
			{
				if ( msg == WM_SIZE )
				{
					handled = true;
					return IntPtr.Zero;
				}

				return IntPtr.Zero;
			}
			catch ( Exception )
			{
				return IntPtr.Zero;
			}
		}

		/// <summary>
		/// InitializeComponent must run first because it creates the named elements used below.
		/// </summary>
		public InfoWindow( string infotext )
		{
			InitializeComponent();
			ButtonStyleLoading();
			ImgLoading( );
			txt_info_des.Text = infotext;
			lab_info_title.Content = "Live Updater";
			but_info_ok.Content = "Ok";
		}

		private void ImgLoading()
		{
			// bg img
			Uri res_bg_img = new Uri( "/updater;component/Images144/dialog/dialog_bg_144.png", UriKind.Relative );
			// Each URI is relative to the updater assembly's component resources, so these images
			// must be compiled into that assembly.
			bgImg.Source = new BitmapImage( res_bg_img );

			// app icon
			Uri res_app_icon = new Uri( "/updater;component/Images144/dialog/app_icon_144.png", UriKind.Relative );
			iconImg.Source = new BitmapImage( res_app_icon );

			// close
			Uri res_close_img = new Uri( "/updater;component/Images144/close_btn_dialog/btn_close02_n.png", UriKind.Relative );
			closeImg.Source = new BitmapImage( res_close_img );

			// info img
			Uri res_info_img = new Uri( "/updater;component/Images144/dialog/info_icon_2_84x84.png", UriKind.Relative );
			infoImg.Source = new BitmapImage( res_info_img );
		}

		/// <summary>
		/// display different style according different branding
		/// </summary>
		private void ButtonStyleLoading()
		{
			// FindResource throws when a key is absent, so every key used here must exist in the
			// resources. Unlisted brands keep the alririo style, and TelmeTix shares the Founder
			// style.
			Style style = (Style) this.FindResource( "ButtonStyle_alririo144" );

			if ( UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.Founder )
			{
				style = (Style) this.FindResource( "ButtonStyle_PB_Founder144" );
			}
			else if ( UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.Gateway )
			{
				style = (Style) this.FindResource( "ButtonStyle_Gateway144" );
			}
			else if ( UpdaterEnvironment.ComputerBrand.Brand == UpdaterEnvironment.BrandEnum.TelmeTix )
			{
				style = (Style) this.FindResource( "ButtonStyle_PB_Founder144" );
			}

			but_info_ok.Style = style;
		}

		private void closeImg_MouseLeftButtonUp( object sender, MouseButtonEventArgs e )
		{
			this.Close();
		}
		private void closeImg_MouseEnter( object sender, MouseEventArgs e )
		{
			// Enter, left-button down and leave swap closeImg between three images; leave restores
			// the image set in ImgLoading, and the button-up handler closes the window.
			Uri res_close_img = new Uri( "/updater;component/Images144/close_btn_dialog/btn_close02_h.png", UriKind.Relative );
			closeImg.Source = new BitmapImage( res_close_img );
		}

		private void closeImg_MouseLeave( object sender, MouseEventArgs e )
		{
			Uri res_close_img = new Uri( "/updater;component/Images144/close_btn_dialog/btn_close02_n.png", UriKind.Relative );
			closeImg.Source = new BitmapImage( res_close_img );
		}

		private void closeImg_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			Uri res_close_img = new Uri( "/updater;component/Images144/close_btn_dialog/btn_close02_p.png", UriKind.Relative );
			closeImg.Source = new BitmapImage( res_close_img );
		}

		/// <summary>
		/// close window
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void but_info_ok_Click( object sender, RoutedEventArgs e )
		{
			this.Close();
		}

		/// <summary>
		/// drag the windows
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void lab_drag_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			// DragMove needs the left button held down, which is true inside this
			// MouseLeftButtonDown handler.
			this.DragMove();
		}
	}
}
