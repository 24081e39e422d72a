/*
 * Shows a message dialog whose buttons, captions and panels are chosen by a mode, and reports
 * which button the user pressed. Callers call ArrangeButtons before showing the window, and it
 * stores the mode in the buttons field. OnButtonClicked reads that field later to decide whether
 * proxy input must be checked. OK and cancel answer through DialogResult, while the buy button
 * sets Cancel and closes the window instead. The window can also be dragged with the left mouse
 * button and opens hyperlinks in an external process.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;

namespace ResponseSystem.Controls
{
	public partial class MessageWindow : Window
	{
		/// <summary>
		/// Mode passed to ArrangeButtons. YesNoCancel has no case there, so apart from the update
		/// panel being collapsed it keeps whatever captions and visibilities the controls already
		/// have.
		/// </summary>
		public enum MessageButtons
		{
			Ok,
			OkCancel,
			OkBuy,
			YesNo,
			Proxy,
			YesNoCancel,
			ViewResultExitCancel,
			ScreenshotOption,
			PrivevanMessageFromUpdate,
			OptionalUpdate,
			MandatoryUpdate,
			YesClose,
			ContinueClose
		}

		private MessageButtons buttons;

		/// <summary>
		/// Set only by the buy button, which closes the window without setting DialogResult, so
		/// callers check this flag to tell a buy click from a plain close.
		/// </summary>
		public bool Cancel
		{
			get;
			set;
		}

		/// <summary>
		/// This and the next two properties are filled only when the dialog is accepted in Proxy
		/// mode, and other modes leave them untouched.
		/// </summary>
		public string ProxyUsername
		{
			get;
			set;
		}

		public string ProxyPassword
		{
			get;
			set;
		}

		public bool SaveProxyCredentials
		{
			get;
			set;
		}

		public MessageWindow()
		{
			this.InitializeComponent();
		}

		public void ArrangeButtons(MessageWindow.MessageButtons btns)
		{
			this.buttons = btns;
			// Only this panel is reset on every call, so it shows only in the three update-related
			// modes.
			this.pnlPrivevanMessageFromUpdate.Visibility = Visibility.Collapsed;
			switch (this.buttons)
			{
			case MessageWindow.MessageButtons.Ok:
				this.btnOk.Content = na.nu.DX();
				this.btnCancel.Visibility = (this.btnBuy.Visibility = Visibility.Collapsed);
				break;
			case MessageWindow.MessageButtons.OkCancel:
				this.btnCancel.Visibility = Visibility.Collapsed;
				this.btnOk.Content = na.nu.DX();
				break;
			case MessageWindow.MessageButtons.OkBuy:
				this.btnBuy.Visibility = Visibility.Collapsed;
				this.btnOk.Content = na.nu.DX();
				this.btnCancel.Content = na.nu.Dx();
				break;
			case MessageWindow.MessageButtons.ContinueClose:
				this.btnBuy.Visibility = Visibility.Collapsed;
				this.btnOk.Content = na.nu.DY();
				this.btnCancel.Content = na.nu.Dy();
				break;
			case MessageWindow.MessageButtons.YesNo:
			case MessageWindow.MessageButtons.YesClose:
				this.btnBuy.Visibility = Visibility.Collapsed;
				if (this.buttons == MessageWindow.MessageButtons.YesClose)
				{
					this.btnCancel.Content = na.nu.DZ();
				}
				break;
			case MessageWindow.MessageButtons.Proxy:
				this.btnOk.Content = na.nu.da();
				this.btnCancel.Content = na.nu.dB();
				// Hidden, unlike Collapsed, keeps the message panel's layout space while the proxy
				// fields are shown.
				this.pnlPrivevanMessage.Visibility = Visibility.Hidden;
				this.pnlProxyDetails.Visibility = Visibility.Visible;
				this.btnBuy.Visibility = Visibility.Collapsed;
				break;
			case MessageWindow.MessageButtons.ViewResultExitCancel:
				this.btnOk.Content = na.nu.Dz();
				this.btnCancel.Content = na.nu.dA();
				break;
			case MessageWindow.MessageButtons.PrivevanMessageFromUpdate:
				this.pnlPrivevanMessageFromUpdate.Visibility = Visibility.Visible;
				this.btnOk.Content = na.nu.DX();
				this.btnCancel.Visibility = (this.btnBuy.Visibility = Visibility.Collapsed);
				break;
			case MessageWindow.MessageButtons.OptionalUpdate:
				this.pnlPrivevanMessageFromUpdate.Visibility = Visibility.Visible;
				this.btnOk.Content = na.nu.dc();
				this.btnCancel.Content = na.nu.dD();
				this.btnBuy.Visibility = Visibility.Collapsed;
				break;
			case MessageWindow.MessageButtons.MandatoryUpdate:
				this.pnlPrivevanMessageFromUpdate.Visibility = Visibility.Visible;
				this.btnOk.Content = na.nu.dc();
				this.btnCancel.Content = na.nu.dB();
				this.btnBuy.Visibility = Visibility.Collapsed;
				break;
			case MessageWindow.MessageButtons.ScreenshotOption:
				this.lnkPasteClipboard.Visibility = Visibility.Visible;
				this.btnOk.Content = na.nu.db();
				this.btnCancel.Content = na.nu.dC();
				this.btnBuy.Visibility = Visibility.Collapsed;
				break;
			}
		}

		private void OnButtonClicked(object sender, RoutedEventArgs e)
		{
			if (this.buttons == MessageWindow.MessageButtons.Proxy)
			{
				// If either field is empty, the window stays open with no result, so the dialog
				// cannot be accepted without both values.
				if (string.IsNullOrEmpty(this.txtUsername.Text) || string.IsNullOrEmpty(this.txtPassword.Password))
				{
					return;
				}
				this.ProxyUsername = this.txtUsername.Text;
				this.ProxyPassword = this.txtPassword.Password;
				this.SaveProxyCredentials = this.chkRemember.IsChecked.Value;
			}
			this.DialogResult = new bool?(true);
		}

		private void OnButtonCancel(object sender, RoutedEventArgs e)
		{
			this.DialogResult = new bool?(false);
		}

		private void OnButtonBuy(object sender, RoutedEventArgs e)
		{
			this.Cancel = true;
			this.Close();
		}

		private void Form_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// DragMove needs the left button to be down, so clicks with other buttons are ignored.
			if (e.ChangedButton == MouseButton.Left)
			{
				base.DragMove();
			}
		}

		private void grdRoot_TouchDown(object sender, TouchEventArgs e)
		{
		}

		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			try
			{
				Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
				e.Handled = true;
			}
			catch (Exception exception)
			{
				try
				{
					// The URI is checked for null before use, and any failure while logging is
					// swallowed so the handler never throws.
					log4net.LogManager.GetLogger(typeof(App)).Error(na.nu.dd() + ((e.Uri != null) ? e.Uri.AbsoluteUri : na.nu.ar()), exception);
				}
				catch
				{
				}
			}
		}
	}
}
