using CloudClipboardLib;
using Hnc.Controls;
using Hnc.Controls.Manager;
using Hnc.Controls.Views;
using Hnc.Controls.Widgets;
using System;
using System.Diagnostics;
using System.Text;
using System.Windows;


namespace CloudClipboard.Dlg
{
    /// <summary>
    /// About dialog showing the logo, version, the application and user-data folders, and the
    /// licence text.
    /// </summary>
    class InfoDlg : Dialog
    {
        #region Properties

        /// <summary>
        /// Raised from OnClosed so the owner can react after the dialog closes.
        /// </summary>
        public event EventHandler closing;
        private bool disposed = false;

        #endregion

        #region Constructor

        public InfoDlg(Engine engine)
            : base(engine, "cloudclipboard_about_dlg.xml")
        { }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Guarded by the disposed flag so that repeated Dispose calls run the cleanup and the base
        /// disposal only once.
        /// </summary>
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
            // Called as a static method to make clear it is the extension in this namespace, not a
            // Dispose on the dialog.
            CloudClipboard.Dlg.ExtensionMethods.Dispose(closing);
        }

        /// <summary>
        /// The handler receives null event args.
        /// </summary>
        protected override void OnClosed()
        {
            if (closing != null)
                closing(this, null);
        }

        /// <summary>
        /// The base initialisation runs first so the controls exist before Find is used on them.
        /// </summary>
        protected override void OnInitDialog()
        {
            base.OnInitDialog();
            InitDefaultValues();

            InitCommanding();
        }
        #endregion

        #region Private Methods

        private void InitDefaultValues()
        {
            // Each control is looked up and skipped if absent, so the layout file may omit any of
            // them.
            Label logoLabel = this.Find("IDC_Logo", true) as Label;
            if (logoLabel != null)
            {
                var logo = App.Instance.FrameEngine.ControlEngine.ImageManager.GetFullPath("ic_infodlg.png", ImageCategory.Default);
                if (String.IsNullOrEmpty(logo))
                {
                    return;
                }
                logoLabel.Image = new Image(Engine, logo);
            }

            Label productVersion = this.Find("IDC_ProductID", true) as Label;
            if (productVersion != null)
            {
                string version = App.Instance.FrameEngine.ControlEngine.StringManager.GetString("IDS_ProductVersion", ContainerType.Window);
                version += " ";
                version += System.Diagnostics.Process.GetCurrentProcess().MainModule.FileVersionInfo.FileVersion;
                productVersion.Caption = version;
            }

            Edit folderPath = this.Find("IDC_AppFolder", true) as Edit;
            if (folderPath != null)
            {
                folderPath.Text = AppDomain.CurrentDomain.BaseDirectory;
            }

            Edit dataPath = this.Find("IDC_UserDataFolder", true) as Edit;
            if (dataPath != null)
            {
                dataPath.Text = CloudClipboardUtils.getDefaultFolder();
                
            }

            Edit copyrightInfo = this.Find("IDC_CopyrightInfo", true) as Edit;
            if (copyrightInfo != null)
            {
                string copyright = "";
                // An event trial shows the trial contract text. Every other edition shows the
                // full-version text.
                if (ProductConfig.isEventTrial())
                    copyright = App.Instance.FrameEngine.ControlEngine.StringManager.GetString("IDS_UseContractContents_Trial", ContainerType.Window);
                else
                    copyright = App.Instance.FrameEngine.ControlEngine.StringManager.GetString("IDS_UseContractContents_Fullversion", ContainerType.Window);
                copyright += Environment.NewLine;
                copyright += "Copyright 2017. Drameza Inc. All rights reserved.";
                copyrightInfo.Text = copyright;
            }
        }

        private void InitCommanding()
        {
            DialogButton set = this.Find("IDC_Set", true) as DialogButton;
            if (set != null)
            {
                set.Commanding += done_Commanding;
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// The Set button just closes the dialog.
        /// </summary>
        private void done_Commanding(object sender, EventArgs e)
        {
            
            Close();
        }

        #endregion
    }
}
