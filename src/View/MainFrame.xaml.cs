using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using CloudClipboard.Dlg;

using CloudClipboardLib;
using CloudClipboardLib.clipboard;
using CloudClipboardLib.Services;

namespace CloudClipboard.View
{
	/// <summary>
	/// Main view shown in the frame window: the sign-in page in online mode until signed in,
	/// otherwise the clip history. It saves every clipboard change, uploads the clips while signed
	/// in and owns the tray icon.
	/// </summary>
	public partial class MainFrame : UserControl
	{
		/// <summary>
		/// Stored in ConfigData's OnOffMode.
		/// </summary>
		private const int ONLINE_MODE = 0;
		private const int LOCAL_MODE = 1;

		public event EventHandler frameShowEvent;
		public event EventHandler frameExitEvent;
		public event IsShowFrame isShowFrame;

		private ObservableCollection<Utility.ClipDataItem> clipItems = new ObservableCollection<Utility.ClipDataItem>();
		private ObservableCollection<Utility.IconItem> typeIconItems = new ObservableCollection<Utility.IconItem>();

		/// <summary>
		/// Clip folders captured while signed in, uploaded one per timer tick.
		/// </summary>
		private List<string> syncQueue = new List<string>();
		/// <summary>
		/// Clip folders captured while not signed in, offered for upload after sign-in.
		/// </summary>
		private List<string> localClips = new List<string>();
		private bool syncing = false;

		/// <summary>
		/// Copy of the supported formats of the last clipboard change, to skip a repeat.
		/// </summary>
		private System.Windows.Forms.IDataObject lastData;
		/// <summary>
		/// Set when a clip is saved while the frame is hidden; the list is reloaded when the frame
		/// is shown again, however it was shown.
		/// </summary>
		private bool savedWhileHidden = false;

		private CloudApi api;
		private ElderixWebLogin loginView;
		private DispatcherTimer syncTimer = new DispatcherTimer();
		private System.Windows.Forms.NotifyIcon trayIcon;

		public MainFrame()
		{
			InitializeComponent();

			historyList.ItemsSource = clipItems;
			typeIcons.ItemsSource = typeIconItems;

			loginBtn.Text = GetString("IDS_Login");
			loginBtn.Click += loginBtn_Click;
			settingBtn.Text = GetString("IDS_Setting");
			settingBtn.Click += settingBtn_Click;
			menuBtn.Text = GetString("IDS_Menu");
			menuBtn.Click += menuBtn_Click;

			syncTimer.Tick += syncTimer_Tick;
			IsVisibleChanged += (s, e) => { if (IsVisible && savedWhileHidden) LoadHistory(); };
			InitTrayIcon();
			LoadHistory();

			if (ConfigData.GetOnOffMode() == ONLINE_MODE)
				ShowLogin();
			else
				ShowHistory();
		}

		private static string GetString(string id)
		{
			return App.ControlEngine.StringManager.GetString(id);
		}

		#region Frame events
		/// <summary>
		/// Closes the command menu when the window loses focus.
		/// </summary>
		public void Deactivated()
		{
			App.ContextMenuManager.Close();
		}

		/// <summary>
		/// The list is only updated while the frame is shown, so it is reloaded when it comes back.
		/// </summary>
		public void StateChanged()
		{
			LoadHistory();
		}

		public void FrameActivated()
		{
			if (loginView != null)
				loginView.updateNetworkState(CloudClipboardUtils.IsNetworkAvailable());
		}

		/// <summary>
		/// Runs twice on close (the frame's closed handler and its Closed event); the second call
		/// finds everything released.
		/// </summary>
		public void FrameClosed()
		{
			syncTimer.Stop();
			if (trayIcon != null)
			{
				trayIcon.Visible = false;
				trayIcon.Dispose();
				trayIcon = null;
			}
			CloseLogin();
		}

		public void ShowInfo()
		{
			new InfoDlg(App.ControlEngine).ShowDialog();
		}
		#endregion

		#region Sign-in and mode
		private void ShowLogin()
		{
			if (loginView == null)
			{
				loginView = new ElderixWebLogin(loginCompleted, gotoLocalMode);
				loginHost.Content = loginView;
			}
			loginHost.Visibility = Visibility.Visible;
			historyList.Visibility = Visibility.Collapsed;
			loginBtn.Visibility = Visibility.Collapsed;
		}

		private void ShowHistory()
		{
			CloseLogin();
			historyList.Visibility = Visibility.Visible;
			loginBtn.Visibility = (api == null) ? Visibility.Visible : Visibility.Collapsed;
		}

		private void CloseLogin()
		{
			if (loginView != null)
			{
				loginHost.Content = null;
				loginHost.Visibility = Visibility.Collapsed;
				loginView.Dispose();
				loginView = null;
			}
		}

		private void gotoLocalMode()
		{
			ConfigData.SetOnOffMode(LOCAL_MODE);
			ShowHistory();
		}

		private void loginBtn_Click(object sender, RoutedEventArgs e)
		{
			ConfigData.SetOnOffMode(ONLINE_MODE);
			ShowLogin();
		}

		/// <summary>
		/// Reported on a worker thread by CloudUtils.logIn.
		/// </summary>
		private void loginCompleted(bool result)
		{
			Dispatcher.BeginInvoke(new Action<bool>(LoginResult), result);
		}

		private void LoginResult(bool result)
		{
			if (!result)
			{
				// A fresh sign-in page for another try.
				CloseLogin();
				ShowLogin();
				return;
			}

			api = CloudUtils.getElderixApi();
			ShowHistory();
			ApplySyncSetting();

			if (localClips.Count > 0)
			{
				// The dialog consumes the list it gets, so it gets a copy.
				UploadProgressDlg dlg = new UploadProgressDlg(api, new List<string>(localClips), localUploadResult);
				dlg.ShowDialog();
				dlg.Dispose();
			}
		}

		/// <summary>
		/// Summary of the upload dialog, given as it closes. Only a complete upload releases the
		/// local clips; otherwise they wait for the next sign-in.
		/// </summary>
		private void localUploadResult(int result, bool sync)
		{
			if (result == Consts.NOTITYPE_COPY_COMPLETE)
			{
				foreach (string folder in localClips)
					Uploaded(folder);
				localClips.Clear();
			}
			if (result >= 0)
				Notify(result);
		}
		#endregion

		#region History list
		private void LoadHistory()
		{
			savedWhileHidden = false;
			clipItems.Clear();
			foreach (ClipboardData data in CloudClipboardUtils.LoadClipboardData())
				clipItems.Add(ToItem(data));

			if (clipItems.Count > 0)
				Utility.setTypeIcon(typeIconItems, clipItems[0].types);
			else
				typeIconItems.Clear();
		}

		private static Utility.ClipDataItem ToItem(ClipboardData data)
		{
			Utility.ClipDataItem item = new Utility.ClipDataItem(data);
			item.localPath = data.path;
			item.types = data.types;
			return item;
		}

		/// <summary>
		/// Called for each clipboard change. Repeats and data put there by this program or by the
		/// input tools are skipped.
		/// </summary>
		public void ClipboardEventProcess()
		{
			System.Windows.Forms.IDataObject data = System.Windows.Forms.Clipboard.GetDataObject();
			if (data == null)
				return;
			if (data.GetDataPresent(Consts.appTag) || data.GetDataPresent(Consts.appSmartInputTag) || data.GetDataPresent(Consts.appSpeechInputTag))
				return;

			// The clipboard's data object reads the clipboard as it is now, so a copy is kept.
			System.Windows.Forms.DataObject copy = new System.Windows.Forms.DataObject();
			foreach (string format in data.GetFormats())
			{
				if (!CloudClipboardUtils.isTypeSupport(format))
					continue;
				object value = data.GetData(format);
				if (value != null)
					copy.SetData(format, value);
			}
			if (Utility.IsSameClipboard(lastData, copy))
				return;
			lastData = copy;

			ClipboardData saved;
			using (System.Drawing.Bitmap thumbnail = MakeThumbnail())
			{
				saved = CloudClipboardUtils.SaveClipboardData(copy, thumbnail);
			}
			if (saved == null)
				return;

			// While hidden the list is left alone; it is reloaded when the frame is shown again.
			if (isShowFrame != null && isShowFrame())
			{
				clipItems.Insert(0, ToItem(saved));
				Utility.setTypeIcon(typeIconItems, saved.types);
			}
			else
				savedWhileHidden = true;

			if (ConfigData.GetOnOffMode() == ONLINE_MODE && api != null)
				syncQueue.Add(saved.path);
			else
				localClips.Add(saved.path);
		}

		/// <summary>
		/// The clipboard image scaled to THUMBNAIL_SIZE wide in the 32-bit premultiplied layout
		/// that BitmapSourceToBitmap copies; null when the clipboard holds no image.
		/// </summary>
		private static System.Drawing.Bitmap MakeThumbnail()
		{
			if (!Clipboard.ContainsImage())
				return null;
			BitmapSource image = Clipboard.GetImage();
			if (image == null || image.PixelWidth == 0)
				return null;

			double scale = (double)Consts.THUMBNAIL_SIZE / image.PixelWidth;
			BitmapSource scaled = new TransformedBitmap(image, new ScaleTransform(scale, scale));
			return Utility.BitmapSourceToBitmap(new FormatConvertedBitmap(scaled, PixelFormats.Pbgra32, null, 0));
		}

		/// <summary>
		/// Without local auto-save an uploaded clip is kept only in the cloud.
		/// </summary>
		private void Uploaded(string folder)
		{
			if (ConfigData.GetAutoSave() || ConfigData.GetOnOffMode() != ONLINE_MODE)
				return;

			Utility.DeleteDirectory(folder);
			for (int i = clipItems.Count - 1; i >= 0; i--)
			{
				if (clipItems[i].localPath == folder)
					clipItems.RemoveAt(i);
			}
		}
		#endregion

		#region Sync
		/// <summary>
		/// Runs the sync timer while auto-sync is on and signed in. Also applied after the settings
		/// dialog saves.
		/// </summary>
		private void ApplySyncSetting()
		{
			syncTimer.Stop();
			if (ConfigData.GetAutoSync() && api != null)
			{
				syncTimer.Interval = TimeSpan.FromSeconds(ConfigData.GetAutoSyncSec());
				syncTimer.Start();
			}
		}

		/// <summary>
		/// Uploads the oldest waiting clip; the next one waits for its result. A clip that fails
		/// stays in the local history.
		/// </summary>
		private void syncTimer_Tick(object sender, EventArgs e)
		{
			if (syncing || syncQueue.Count == 0 || api == null)
				return;

			syncing = true;
			string folder = syncQueue[0];
			syncQueue.RemoveAt(0);
			CloudClipboardUtils.UploadClipboardData(api, folder, (result, sync) =>
			{
				Dispatcher.BeginInvoke(new Action(() =>
				{
					syncing = false;
					if (result == Consts.NOTITYPE_COPY_COMPLETE)
						Uploaded(folder);
					Notify(result);
				}));
			});
		}
		#endregion

		#region Header buttons
		private void settingBtn_Click(object sender, RoutedEventArgs e)
		{
			ConfigDlg dlg = new ConfigDlg(App.ControlEngine);
			dlg.configChangeEvent += (s, args) => ApplySyncSetting();
			dlg.ShowDialog();
		}

		private void menuBtn_Click(object sender, RoutedEventArgs e)
		{
			App.ContextMenuManager.Show(menuBtn);
		}
		#endregion

		#region Tray
		private void InitTrayIcon()
		{
			trayIcon = new System.Windows.Forms.NotifyIcon();
			string iconPath = App.ControlEngine.ImageManager.GetFullPath("cloudclipboard.ico", Hnc.Controls.Manager.ImageCategory.Normal);
			if (!String.IsNullOrEmpty(iconPath))
				trayIcon.Icon = new System.Drawing.Icon(iconPath);
			trayIcon.Text = GetString("IDS_AppName");

			trayIcon.ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
			trayIcon.ContextMenuStrip.Items.Add(GetString("IDS_TrayOpen"), null, (s, e) => RaiseFrameEvent(frameShowEvent));
			trayIcon.ContextMenuStrip.Items.Add(GetString("IDS_TrayExit"), null, (s, e) => RaiseFrameEvent(frameExitEvent));
			trayIcon.DoubleClick += (s, e) => RaiseFrameEvent(frameShowEvent);
			trayIcon.Visible = true;
		}

		private void RaiseFrameEvent(EventHandler handler)
		{
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		/// <summary>
		/// Tells an upload result, by its NOTITYPE code, when sync notification is on.
		/// </summary>
		private void Notify(int type)
		{
			if (trayIcon == null || !ConfigData.GetSyncNotification())
				return;

			string id;
			switch (type)
			{
				case Consts.NOTITYPE_COPY_COMPLETE: id = "IDS_NotiCopyComplete"; break;
				case Consts.NOTITYPE_COPY_FAIL_FULL: id = "IDS_NotiCopyFailFull"; break;
				case Consts.NOTITYPE_COPY_NETWORK_DISCONNECT: id = "IDS_NotiNetworkDisconnect"; break;
				default: id = "IDS_NotiCopyFail"; break;
			}
			trayIcon.ShowBalloonTip(3000, GetString("IDS_AppName"), GetString(id), System.Windows.Forms.ToolTipIcon.Info);
		}
		#endregion
	}
}
