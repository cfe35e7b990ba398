using Hnc.Controls;
using Hnc.Controls.Manager;
using Hnc.Controls.Views;
using Hnc.Controls.Widgets;
using System;
using System.Text;
using System.Windows;


namespace CloudClipboard.Dlg
{
    /// <summary>
    /// Trial reminder dialog. It shows days remaining or an expiry notice, and can be muted for a
    /// week.
    /// </summary>
    class TrialMessageDlg : Dialog
    {
        #region Properties

        public event EventHandler closing;
        private bool disposed = false;

        #endregion

        #region Constructor

        public TrialMessageDlg(Engine engine)
            : base(engine, "common_certify_trial_global_dlg.xml")
        { }

        #endregion

        #region Protected Methods

        protected override void Dispose(bool disposing)
        {
            if (disposed) return;

            if (disposing)
            {
                UnregisterEvent();
            }

            base.Dispose(disposing);

            disposed = true;
        }
        private void UnregisterEvent()
        {
            CloudClipboard.Dlg.ExtensionMethods.Dispose(closing);
        }

        /// <summary>
        /// The "hide for a week" choice is saved before the closing event fires, so listeners see
        /// the updated hide time.
        /// </summary>
        protected override void OnClosed()
        {
            Check hideNoti = this.Find("IDC_HideDlgForAWeek", true) as Check;
            if (hideNoti != null)
            {
                // IsChecked is nullable. Only an explicit true records the hide time.
                if (hideNoti.IsChecked.HasValue == true && hideNoti.IsChecked.Value == true)
                {
                    ProductConfig.setTrialDlgHideTime();
                }
            }

            if (closing != null)
                closing(this, null);
        }

        protected override void OnInitDialog()
        {
            base.OnInitDialog();
            InitString();
        }
        #endregion

        #region Private Methods

        private void InitString()
        {
            Label msg = this.Find("IDC_NotifyTrialMessage", true) as Label;
            if (msg != null)
            {
                if (ProductConfig.isExpired() == true)
                {
                    msg.Caption = App.Instance.FrameEngine.ControlEngine.StringManager.GetString("IDS_NotifyTrialExpiration", ContainerType.Window);
                    // After expiry the hide option is hidden, so the user cannot mute the expiry
                    // notice.
                    Check hideCheck = this.Find("IDC_HideDlgForAWeek", true) as Check;
                    if (hideCheck != null)
                    {
                        hideCheck.Visibility = AttrType.Visibility.Hidden;
                    }
                }
                else
                {
                    DateTime startTime = ProductConfig.getStartTime();
                    // Adds one extra day so the day of expiry still counts. With a start of day 0,
                    // at 12:00 on day 10 this gives 31 − 10.5 = 20.5 days, shown as 20.
                    var span = startTime.AddDays(ProductConfig.TRIAL_LIMITE_DATE+1.0) - DateTime.UtcNow ;
                    string remain = App.Instance.FrameEngine.ControlEngine.StringManager.GetString("IDS_NotifyTrialDays", ContainerType.Window).ToCSharpFormat(span.Days);
                    msg.Caption = remain;
                }
            }
        }

        #endregion
    }
}
