/*
 * Settings dialog built from an XML layout. On init it copies stored values from ConfigData into
 * check boxes and a seconds spinner found by ID, then wires three commands. The auto-sync check
 * enables or disables the spinner and the notification check. The set button checks the spinner,
 * writes each control that has a definite state back to ConfigData, raises configChangeEvent and
 * closes; reset only changes the controls, so nothing is stored until set is pressed. Closing the
 * dialog raises closing.
 */
using System;
using System.Windows;
using System.Windows.Resources;
using Hnc.Controls.Widgets;
using Hnc.Controls;
using Hnc.Controls.Views;

namespace CloudClipboard.Dlg
{
    /// <summary>
    /// 设置对话框
    /// </summary>

    internal class ConfigDlg : Dialog
    {
        /// <summary>
        /// Raised after all values are stored, with the set command's sender and arguments passed
        /// through.
        /// </summary>
        public event EventHandler configChangeEvent;
        /// <summary>
        /// Raised from OnClosed with null event arguments.
        /// </summary>
        public event EventHandler closing;
        /// <summary>
        /// Lets Dispose run its work only once.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// The base dialog builds its controls from the named XML layout, which supplies the IDs
        /// looked up below.
        /// </summary>
        public ConfigDlg(Engine engine) : base(engine, "cloudclipboard_configdlg.xml") { }

        /// <summary>
        /// Follows the usual dispose pattern: repeat calls return early, events are cleaned up only
        /// for explicit disposal, and the base dialog is disposed before the flag is set.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            if (disposing)
            {
                UnregisterEvent();
            }
            base.Dispose(disposing);
            this.disposed = true;
        }

        private void UnregisterEvent()
        {
            configChangeEvent.Dispose();
            closing.Dispose();
        }

        protected override void OnClosed()
        {
            if (closing != null) closing(this, null);
        }

        protected override void OnInitDialog()
        {
            // Values are filled in before commands are wired, so setting the controls here cannot
            // reach the handlers attached in InitCommanding.
            base.OnInitDialog();
            InitDefaultValues();
            InitCommanding();
        }

        private void InitDefaultValues()
        {
            // Each control is looked up by ID; the as cast gives null for a missing control or one
            // of another type, and that control is then skipped.
            Check syncAutomaticCheck = this.Find("IDC_SYNC_AUTOMATIC", true) as Check;
            if (syncAutomaticCheck != null)
            {
                syncAutomaticCheck.IsChecked = ConfigData.GetAutoSync();
            }
            Check syncLocalAutomaticCheck = this.Find("IDC_SYNC_LOCALAUTOMATIC", true) as Check;
            if (syncLocalAutomaticCheck != null)
            {
                syncLocalAutomaticCheck.IsChecked = ConfigData.GetAutoSave();
            }
            Spin syncAutomaticSecSp = this.Find("IDC_SYNC_AUTOMATIC_SEC", true) as Spin;
            if (syncAutomaticSecSp != null)
            {
                // The spinner and notification check are enabled only while auto sync is checked;
                // an unchecked or indeterminate (null) state disables them.
                if (syncAutomaticCheck.IsChecked == true)
                {
                    syncAutomaticSecSp.IsEnabled = true;
                }
                else
                {
                    syncAutomaticSecSp.IsEnabled = false;
                }
                // The stored seconds go into both Cur and CurValue, as the reset and toggle
                // handlers also set both.
                syncAutomaticSecSp.Cur = ConfigData.GetAutoSyncSec();
                syncAutomaticSecSp.CurValue = ConfigData.GetAutoSyncSec();
            }
            Check syncNotificationCheck = this.Find("IDC_SYNC_NOTIFICATION", true) as Check;
            if (syncNotificationCheck != null)
            {
                syncNotificationCheck.IsChecked = ConfigData.GetSyncNotification();
                if (syncAutomaticCheck.IsChecked == true)
                {
                    syncNotificationCheck.IsEnabled = true;
                }
                else
                {
                    syncNotificationCheck.IsEnabled = false;
                }
            }
            Check autoStart = this.Find("IDC_AUTO_START", true) as Check;
            if (autoStart != null)
            {
                autoStart.IsChecked = ConfigData.GetAutoStartReg();
            }
            Check startWithTrayIcon = this.Find("IDC_START_WITH_TRAYICON", true) as Check;
            if (startWithTrayIcon != null)
            {
                startWithTrayIcon.IsChecked = ConfigData.GetStartWithTrayIcon();
            }
            Check exitWhenClose = this.Find("IDC_EXIT_WHEN_CLOSE", true) as Check;
            if (exitWhenClose != null)
            {
                exitWhenClose.IsChecked = ConfigData.GetExitWhenClose();
            }
        }

        private void InitCommanding()
        {
            // Only the auto-sync check reacts at once; the other controls are read only when set
            // is pressed.
            Check syncAutomaticCheck = this.Find("IDC_SYNC_AUTOMATIC", true) as Check;
            if (syncAutomaticCheck != null)
            {
                syncAutomaticCheck.Commanding += syncAutoCheck_Commanding;
            }

            // Set saves and closes, while reset only puts the controls back to their defaults.
            DialogButton done = this.Find("IDC_Set", true) as DialogButton;
            if (done != null)
                done.Commanding += done_Commanding;

            DialogButton reset = this.Find("IDC_Reset", true) as DialogButton;
            if (reset != null)
                reset.Commanding += reset_Commanding;
        }

        private void syncAutoCheck_Commanding(object sender, EventArgs e)
        {
            Check syncAutomaticCheck = this.Find("IDC_SYNC_AUTOMATIC", true) as Check;
            if (syncAutomaticCheck != null)
            {
                // An indeterminate (null) state leaves the dependent controls as they are.
                if (syncAutomaticCheck.IsChecked != null)
                {
                    if ((bool)syncAutomaticCheck.IsChecked)
                    {
                        Spin syncAutomaticSecSp = this.Find("IDC_SYNC_AUTOMATIC_SEC", true) as Spin;
                        if (syncAutomaticSecSp != null)
                        {
                            syncAutomaticSecSp.IsEnabled = true;
                        }
                        Check syncNotificationCheck = this.Find("IDC_SYNC_NOTIFICATION", true) as Check;
                        if (syncNotificationCheck != null)
                        {
                            syncNotificationCheck.IsEnabled = true;
                        }
                    }
                    else
                    {
                        Spin syncAutomaticSecSp = this.Find("IDC_SYNC_AUTOMATIC_SEC", true) as Spin;
                        if (syncAutomaticSecSp != null)
                        {
                            syncAutomaticSecSp.IsEnabled = false;
                            // Turning auto sync off puts an out-of-range interval back to 3, so a
                            // disabled spinner never holds a value outside 3 to 60 seconds; for
                            // example, 75 becomes 3 while 10 is kept.
                            if (syncAutomaticSecSp.CurValue < 3 || syncAutomaticSecSp.CurValue > 60)
                            {
                                syncAutomaticSecSp.Cur = 3;
                                syncAutomaticSecSp.CurValue = 3;
                            }
                        }
                        Check syncNotificationCheck = this.Find("IDC_SYNC_NOTIFICATION", true) as Check;
                        if (syncNotificationCheck != null)
                        {
                            syncNotificationCheck.IsEnabled = false;
                        }
                    }
                }
            }
        }

        private void done_Commanding(object sender, EventArgs e)
        {
            Spin syncAutomaticSecSp = this.Find("IDC_SYNC_AUTOMATIC_SEC", true) as Spin;
            if (syncAutomaticSecSp != null)
            {
                // When the spinner reports an error (CheckErrorToolTip returns true), the handler
                // returns before anything is saved and the dialog stays open.
                if (syncAutomaticSecSp.CheckErrorToolTip(true))
                    return;
                // The int cast drops any fractional part of CurValue before it is stored.
                ConfigData.SetAutoSyncSec((int)syncAutomaticSecSp.CurValue);
            }
            Check syncAutomaticCheck = this.Find("IDC_SYNC_AUTOMATIC", true) as Check;
            if (syncAutomaticCheck != null)
            {
                // Each check with a null (indeterminate) state is skipped, leaving its stored
                // setting unchanged.
                if (syncAutomaticCheck.IsChecked != null)
                {
                    ConfigData.SetAutoSync(syncAutomaticCheck.IsChecked.Value);
                }
            }
            Check syncLocalAutomaticCheck = this.Find("IDC_SYNC_LOCALAUTOMATIC", true) as Check;
            if (syncLocalAutomaticCheck != null)
            {
                if (syncLocalAutomaticCheck.IsChecked != null)
                {
                    ConfigData.SetAutoSave(syncLocalAutomaticCheck.IsChecked.Value);
                }
            }
            Check syncNotificationCheck = this.Find("IDC_SYNC_NOTIFICATION", true) as Check;
            if (syncNotificationCheck != null)
            {
                if (syncNotificationCheck.IsChecked != null)
                {
                    ConfigData.SetSyncNotification(syncNotificationCheck.IsChecked.Value);
                }
            }
            Check autoStart = this.Find("IDC_AUTO_START", true) as Check;
            if (autoStart != null)
            {
                if (autoStart.IsChecked != null)
                {
                    // Auto start is written only when it differs from the stored value, so an
                    // unchanged check leaves that setting untouched.
                    if ((bool)autoStart.IsChecked != ConfigData.GetAutoStartReg())
                    {
                        ConfigData.SetAutoStartReg((bool)autoStart.IsChecked);
                    }
                }
            }
            Check startWithTrayIcon = this.Find("IDC_START_WITH_TRAYICON", true) as Check;
            if (startWithTrayIcon != null)
            {
                if (startWithTrayIcon.IsChecked != null)
                {
                    ConfigData.SetStartWithTrayIcon((bool)startWithTrayIcon.IsChecked);
                }
            }
            Check exitWhenClose = this.Find("IDC_EXIT_WHEN_CLOSE", true) as Check;
            if (exitWhenClose != null)
            {
                if (exitWhenClose.IsChecked != null)
                {
                    ConfigData.SetExitWhenClose((bool)exitWhenClose.IsChecked);
                }
            }
            // Listeners hear about the change only after every value is stored and before the
            // dialog closes.
            if (configChangeEvent != null) configChangeEvent(sender, e);
            Close();
        }

        private void reset_Commanding(object sender, EventArgs e)
        {
            // Puts back the default control states: auto sync and notifications on with a 3-second
            // interval, everything else off.
            Check syncAutomaticCheck = this.Find("IDC_SYNC_AUTOMATIC", true) as Check;
            if (syncAutomaticCheck != null)
            {
                syncAutomaticCheck.IsChecked = true;
            }
            Check syncLocalAutomaticCheck = this.Find("IDC_SYNC_LOCALAUTOMATIC", true) as Check;
            if (syncLocalAutomaticCheck != null)
            {
                syncLocalAutomaticCheck.IsChecked = false;
            }
            Spin syncAutomaticSecSp = this.Find("IDC_SYNC_AUTOMATIC_SEC", true) as Spin;
            if (syncAutomaticSecSp != null)
            {
                // The spinner and notification check are enabled here directly, to match the
                // checked auto-sync state, rather than through syncAutoCheck_Commanding.
                syncAutomaticSecSp.IsEnabled = true;
                syncAutomaticSecSp.Cur = 3;
                syncAutomaticSecSp.CurValue = 3;
            }
            Check syncNotificationCheck = this.Find("IDC_SYNC_NOTIFICATION", true) as Check;
            if (syncNotificationCheck != null)
            {
                syncNotificationCheck.IsChecked = true;
                syncNotificationCheck.IsEnabled = true;
            }
            Check autoStart = this.Find("IDC_AUTO_START", true) as Check;
            if (autoStart != null)
            {
                autoStart.IsChecked = false;
            }
            Check startWithTrayIcon = this.Find("IDC_START_WITH_TRAYICON", true) as Check;
            if (startWithTrayIcon != null)
            {
                startWithTrayIcon.IsChecked = false;
            }
            Check exitWhenClose = this.Find("IDC_EXIT_WHEN_CLOSE", true) as Check;
            if (exitWhenClose != null)
            {
                exitWhenClose.IsChecked = false;
            }
        }
    }
}
