/*
 * A borderless window that uploads clipboard data for a list of folders, one at a time, and
 * reports the outcome through a setClipboardResult callback. The first activation calls DoUpload.
 * It takes the last remaining folder and passes it to CloudClipboardUtils.UploadClipboardData, and
 * the chain continues from uploadResult through UpdateProgress on the UI thread. The chain stops
 * when the list is empty, when the user cancels or when an upload returns a positive result. The
 * window then closes after one second, and the Closing handler hands the final result, or -1 when
 * cancelled, to the callback.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using CloudClipboardLib;
using CloudClipboardLib.Services;

using Hnc.Controls;
using Hnc.Controls.Native;

namespace CloudClipboard.View
{
	public partial class UploadProgressDlg : Window
	{
		/// <summary>
		/// Consumed from the end as uploads run; count keeps the original total for the progress
		/// caption.
		/// </summary>
		private List<string> folders;
		private int count = 0;
		/// <summary>
		/// Latest upload result; it stays -1 until an upload reports back, and any value above 0
		/// stops further uploads.
		/// </summary>
		private int result = -1;
		private bool cancel = false;
		/// <summary>
		/// Set on the first activation so that reactivating the window does not start a second
		/// chain; Closing clears it, which stops a pending result from continuing.
		/// </summary>
		private bool start = false;

		private bool disposed = false;

		private CloudApi api;
		private setClipboardResult callback;

		public UploadProgressDlg(CloudApi api, List<string> folders, setClipboardResult callback)
		{
			this.api = api;
			this.folders = folders;
			this.count = folders.Count;
			this.callback = callback;

			WindowStyle = WindowStyle.None;
			WindowStartupLocation = WindowStartupLocation.CenterOwner;
			// The current frame's native window becomes the owner, so CenterOwner centers the
			// dialog over it.
			Owner = ((Hnc.Controls.Views.View)App.FrameManager.CurrentFrame).GetNativeImpl() as Window;

			InitializeComponent();

			Activated += UploadProgressDlg_Activated;
			Closing += UploadProgressDlg_Closing;

			this.Width = 300;
			this.Height = 200;
		}

		public void Dispose()
		{
			Dispose(true);
		}

		private void Dispose(bool disposing)
		{
			if (disposed) return;

			if (disposing)
			{
				if (cancelBtn != null)
				{
					cancelBtn.Commanding -= cancel_Commanding;
					cancelBtn.Dispose();
					cancelBtn = null;
				}

				if (partClose != null)
				{
					partClose.Click -= cancel_Commanding;
					partClose.Dispose();
					partClose = null;
				}

				if (message != null)
				{
					message.Dispose();
					message = null;
				}

				if (progressbar != null)
				{
					progressbar.Dispose();
					progressbar = null;
				}

				if (folders != null)
				{
					folders.Clear();
					folders = null;
				}
			}

			this.Resources = null;
			title = null;

			api = null;

			disposed = true;
		}

		ProgressImpl progressbar;
		DialogButtonImpl cancelBtn;
		TitleButtonImpl partClose;
		TextBlock title;
		LabelImpl message;

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			cancelBtn = this.GetTemplateChild("cancelBtn") as DialogButtonImpl;
			cancelBtn.Caption = App.Instance.FrameEngine.ControlEngine.StringManager.GetString("IDS_Cancel");
			cancelBtn.Commanding += cancel_Commanding;
			partClose = this.GetTemplateChild("PART_Close") as TitleButtonImpl;
			// The title-bar close button shares the cancel handler, so it also cancels instead of
			// closing at once.
			partClose.Click += cancel_Commanding;

			title = this.GetTemplateChild("title") as TextBlock;
			title.Text = App.Instance.FrameEngine.ControlEngine.StringManager.GetString("IDS_AppName");

			message = this.GetTemplateChild("message") as LabelImpl;
			message.Caption = App.Instance.FrameEngine.ControlEngine.StringManager.GetString("IDS_UPLOAD_MESSAGE", ContainerType.MessageBox);

			progressbar = GetTemplateChild("progressbar") as ProgressImpl;
			if (progressbar != null)
			{
				progressbar.Value = 0;
				progressbar.Minimum = 0;
				// Maximum is the folder count, so with 3 folders the caption starts as 0/3.
				progressbar.Maximum = folders.Count;
				progressbar.Caption = "0" + "/" + folders.Count;
			}

		}

		private void UploadProgressDlg_Closing(object sender, EventArgs e)
		{
			start = false;

			if (callback != null)
			{
				// A cancelled run reports -1, whatever the last upload returned.
				if (cancel) result = -1;
				callback(result, false);
			}
		}

		private void UploadProgressDlg_Activated(object sender, EventArgs e)
		{
			if (!start)
			{
				start = true;
				DoUpload();
			}
		}

		/// <summary>
		/// Only flags the run as cancelled and disables the controls. An upload in flight keeps
		/// going, and the window closes when uploadResult or DoUpload next checks the flag.
		/// </summary>
		private void cancel_Commanding(object sender, EventArgs e)
		{
			if (!cancel)
			{
				cancel = true;

				if (cancelBtn != null)
				{
					cancelBtn.Caption = App.Instance.FrameEngine.ControlEngine.StringManager.GetString("IDS_Canceling");
					cancelBtn.IsEnabled = false;
				}
				if (progressbar != null)
				{
					progressbar.IsEnabled = false;
				}
			}
		}
		private void DoUpload()
		{
			if (folders.Count > 0)
			{
				if (cancel || result > 0 || !start)
				{
					Delay(1000);
				}
				else
				{
					// Taking from the end uploads folders in reverse order: [a, b, c] uploads c,
					// then b, then a.
					string folder = folders[folders.Count - 1];
					folders.RemoveAt(folders.Count - 1);
					CloudClipboardUtils.UploadClipboardData(api, folder, uploadResult);
				}
			}
			else
			{
				Delay(1000);
			}
		}

		/// <summary>
		/// Runs when an upload finishes. Unless the run has stopped, it stores the result and
		/// continues on the UI thread, where UpdateProgress advances the bar and calls DoUpload for
		/// the next folder.
		/// </summary>
		private void uploadResult(int result, bool sync)
		{
			if (cancel || this.result > 0 || !start)
			{
				Delay(1000);
			}
			else
			{
				this.result = result;
				this.Dispatcher.Invoke(new updateProgress(UpdateProgress));
			}
		}

		private delegate void updateProgress();
		private void UpdateProgress()
		{
			if (progressbar != null)
			{
				progressbar.Value += 1;
				// After the second of 3 uploads, the caption reads 2/3.
				progressbar.Caption = progressbar.Value + "/" + count;
			}

			DoUpload();
		}

		private delegate void closeProgress();
		private void CloseProgress()
		{
			Close();
		}

		/// <summary>
		/// Schedules the window to close after the given delay. The one-shot timer (AutoReset
		/// false) fires once on a worker thread and calls Close through the dispatcher; no caller
		/// awaits the returned task.
		/// </summary>
		private Task Delay(int milliseconds)
		{
			var tcs = new TaskCompletionSource<bool>();
			System.Timers.Timer timer = new System.Timers.Timer();
			timer.Elapsed += new ElapsedEventHandler((obj, args) =>
			{
				this.Dispatcher.Invoke(new closeProgress(CloseProgress));
			});
			timer.Interval = milliseconds;
			timer.AutoReset = false;
			timer.Start();
			return tcs.Task;
		}
	}
}
