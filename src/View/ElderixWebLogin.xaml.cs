/*
 * Hosts an embedded Chromium browser showing the login page and turns its outcome into a
 * loginCompleted callback. The constructor builds the browser, wires its navigation and load-error
 * events, localizes the go-local button and the error panel, and shows the error panel right away
 * if the network is down. A failed navigation to an elderix: URL carries the session in its query
 * string, which is handed to CloudUtils.logIn. Any other load failure swaps the browser for the
 * error panel. The host can toggle the two panels through updateNetworkState, and Dispose unhooks
 * the handlers this control added and releases its children.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using CefSharp;
using CefSharp.Wpf;

using CloudClipboardLib;
using CloudClipboardLib.Services;

namespace CloudClipboard.View
{
	/// <summary>
	/// ElderixWebLogin.xaml에 대한 상호 작용 논리
	/// </summary>
	public partial class ElderixWebLogin : UserControl
	{
		/// <summary>
		/// Login page address, read once when the control is created; Dispose clears it.
		/// </summary>
		private string homeurl = CloudClipboardLib.CloudUtils.getElderixLoginUrl();

		/// <summary>
		/// Receives the final login result; both the early failure path and loginCompleted report
		/// through it.
		/// </summary>
		private loginCompleted			callback;
		private gotoLocalMode			gotoLocal;

		private ChromiumWebBrowser browser;
		/// <summary>
		/// Lets Dispose run only once; later calls return at once.
		/// </summary>
		private bool	disposed = false;

		public ElderixWebLogin(loginCompleted callback, gotoLocalMode gotoLocal)
		{
			this.InitializeComponent();

			this.callback = callback;
			this.gotoLocal = gotoLocal;

			// Create and insert the browser.
			browser = new ChromiumWebBrowser();
			// The page starts loading from this address once the browser joins the layout below.
			browser.Address = homeurl;
			browserLayout.Children.Add(browser);
			// Events for web form.
			browser.NavStateChanged += browser_NavStateChanged;
			browser.LoadError += browser_LoadError;

			// Language Setting
			this.gotoLocalMode.Caption = App.Instance.FrameEngine.ControlEngine.StringManager.GetString("IDS_GotoLocalMode");
			this.gotoLocalMode.Commanding += gotoLocalMode_Click;
			this.browserErrorEmptyText.Caption = App.Instance.FrameEngine.ControlEngine.StringManager.GetString("IDS_ERROR_NETWORK_DISCONNECT");
			// Only the image's Source is kept, so the wrapper returned by the image manager is
			// disposed right after.
			Hnc.Controls.Image image = App.Instance.FrameEngine.ControlEngine.ImageManager.GetImage("ic_info.png", Hnc.Controls.Manager.ImageCategory.ImageResources);
			if (image != null) {
				browserErrorImage.Source = image.Source as ImageSource;
				image.Dispose();
				image = null;
			}

			// Start with the browser showing; the network check below may switch to the error
			// panel before anything loads.
			this.browserLayout.Visibility = Visibility.Visible;
			this.browserError.Visibility = Visibility.Collapsed;

			if (!CloudClipboardLib.CloudClipboardUtils.IsNetworkAvailable())
			{
				updateNetworkState(false);
			}

			initContextMenu();
		}

		private void initContextMenu()
		{
			// Replaces the browser's default menu with localized entries bound to the browser's
			// own back, forward, print and view-source commands.
			browser.ContextMenu = new ContextMenu();
			
			browser.ContextMenu.Items.Add(new MenuItem { Header = App.Instance.FrameEngine.ControlEngine.StringManager.GetString("IDS_OrderBack"), Command = this.browser.BackCommand, HorizontalAlignment = HorizontalAlignment.Left, Width = 150d });
			browser.ContextMenu.Items.Add(new MenuItem { Header = App.Instance.FrameEngine.ControlEngine.StringManager.GetString("IDS_OrderFront"), Command = this.browser.ForwardCommand, HorizontalAlignment = HorizontalAlignment.Left, Width = 150d });

			browser.ContextMenu.Items.Add(new Separator());

			browser.ContextMenu.Items.Add(new MenuItem { Header = App.Instance.FrameEngine.ControlEngine.StringManager.GetString("IDS_PrintDlg"), Command = this.browser.PrintCommand, HorizontalAlignment = HorizontalAlignment.Left, Width = 150d });

			browser.ContextMenu.Items.Add(new MenuItem { Header = App.Instance.FrameEngine.ControlEngine.StringManager.GetString("IDS_ViewSource"), Command = this.browser.ViewSourceCommand, HorizontalAlignment = HorizontalAlignment.Left, Width = 150d });

		}

		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Child controls are released only when disposing is true; the callbacks and panel
		/// references below are cleared either way.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposed) return;

			if (disposing) {
				if (browser != null)
				{
					// Take the browser out of the visual tree and detach both handlers before
					// disposing it, so no late browser event reaches this control.
					browserLayout.Children.Remove(browser);
					browser.NavStateChanged -= browser_NavStateChanged;
					browser.LoadError -= browser_LoadError;
					browser.Dispose();
					browser = null;
				}

				if (browserErrorEmptyText != null) {
					browserErrorEmptyText.Dispose();
					browserErrorEmptyText = null;
				}
				if (gotoLocalMode != null)
				{
					gotoLocalMode.Commanding -= gotoLocalMode_Click;
					gotoLocalMode.Dispose();
					gotoLocalMode = null;
				}
			}

			callback = null;
			gotoLocal = null;
			homeurl = null;

			// With the panels set to null, UpdateVisible and updateNetworkState return early if
			// they are called after disposal.
			this.Resources = null;
			browserLayout = null;
			browserError = null;
			browserErrorImage = null;

			disposed = true;
		}

		private void gotoLocalMode_Click(object sender, EventArgs e)
		{
			if (gotoLocal != null) gotoLocal();
		}

		void browser_NavStateChanged(object sender, NavStateChangedEventArgs args)
		{
			// A finished navigation shows the browser again. The switch goes through the
			// dispatcher because the event may be raised on a browser thread.
			if (!args.IsLoading)
			{
				this.Dispatcher.Invoke(new updateVisible(UpdateVisible), false);
			}
		}

		private delegate void updateVisible(bool error);
		/// <summary>
		/// true hides the browser and shows the error panel; false does the reverse.
		/// </summary>
		private void UpdateVisible(bool error)
		{
			if (this.browserLayout == null || this.browserError == null) return;

			if (error)
			{
				this.browserLayout.Visibility = Visibility.Collapsed;
				this.browserError.Visibility = Visibility.Visible;
			}
			else
			{
				this.browserLayout.Visibility = Visibility.Visible;
				this.browserError.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Switches panels only when the visible one disagrees with the given state. For example,
		/// false while the error panel already shows changes nothing, so repeated calls are
		/// harmless.
		/// </summary>
		public void updateNetworkState(bool networkAvailable)
		{
			if (this.browserLayout == null || this.browserError == null) return;

			if (networkAvailable)
			{
				if (this.browserError.Visibility == Visibility.Visible)
				{
					this.browserLayout.Visibility = Visibility.Visible;
					this.browserError.Visibility = Visibility.Collapsed;
				}
			}
			else
			{
				if (this.browserLayout.Visibility == Visibility.Visible)
				{
					this.browserLayout.Visibility = Visibility.Collapsed;
					this.browserError.Visibility = Visibility.Visible;
				}
			}
		}

		void browser_LoadError(object sender, LoadErrorEventArgs e)
		{
			// The login page ends by navigating to an elderix: address, which cannot load; its
			// query string holds the login outcome.
			if (e.FailedUrl.StartsWith("elderix:"))
			{
				// For a URL ending in ?sid=abc&account_type=user, sid is "abc" and account_type is
				// "user".
				System.Collections.Specialized.NameValueCollection param = CloudUtils.GetQueryStringParameters(new Uri(e.FailedUrl));
				string sid = param["sid"];
				string server_url = param["server_url"];
				string account_type = param["account_type"];
				string provider = param["provider"];

				// A missing session id or account type reports failure. Otherwise logIn completes
				// the login and reports back through loginCompleted.
				if (string.IsNullOrEmpty(sid) || (string.IsNullOrEmpty(account_type) && callback != null))
				{
					callback(false);
				}
				else
				{
					CloudUtils.logIn(sid, account_type, loginCompleted);
				}
			}
			else
			{
				// Any other load failure hides the browser behind the error panel.
				this.Dispatcher.Invoke(new updateVisible(UpdateVisible), true);
			}
		}

		/// <summary>
		/// Forwards logIn's result to the host and ignores it once Dispose has cleared the
		/// callback.
		/// </summary>
		private void loginCompleted(bool result)
		{
			if (callback != null)
			{
				callback(result);
			}
		}
	}
}
