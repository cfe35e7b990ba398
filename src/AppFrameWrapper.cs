/*
 * Hosts a WPF application inside the Visual Basic single-instance application base, so a second
 * launch brings the existing main window forward instead of opening another. OnStartup runs the
 * WPF message loop itself and returns false once it ends. The WPF Startup handler initializes the
 * frame engine, calls ProductConfig.setExecuteDate, then creates the frame, and Exit shuts the
 * engine down. Unhandled dispatcher exceptions are reported in a message box.
 */
using System;
using Microsoft.VisualBasic.ApplicationServices;
using System.Windows.Threading;
using System.Windows;

namespace CloudClipboard
{
    internal sealed class AppFrameWrapper : WindowsFormsApplicationBase
    {
        private Application application;

        public AppFrameWrapper()
        {
            // With this set, the base class routes later launches of the same program to
            // OnStartupNextInstance in this process.
            IsSingleInstance = true;
        }

        private void InitFrameEngine()
        {
            App.Instance.FrameEngine.Init("hoffice", "100", "CloudClipboard", null, null, null, null);
        }

        protected override bool OnStartup(Microsoft.VisualBasic.ApplicationServices.StartupEventArgs eventArgs)
        {
            var currentProcess = System.Diagnostics.Process.GetCurrentProcess();
            var localProcesses = System.Diagnostics.Process.GetProcessesByName(currentProcess.ProcessName);
            foreach (var process in localProcesses)
            {
                // A process with the same name and company also counts as running, so this copy
                // quits before any window is created. One whose module cannot be read, such as
                // another user's, is not counted.
                try
                {
                    if (process.Id != currentProcess.Id &&
                        string.Equals(process.MainModule.FileVersionInfo.CompanyName, currentProcess.MainModule.FileVersionInfo.CompanyName))
                    {
                        return false;//如果已经启动，则直接返回
                    }
                }
                catch (System.ComponentModel.Win32Exception) { }
            }

            application = new Application();
            application.Startup += new System.Windows.StartupEventHandler(application_Startup);
            application.Exit += new ExitEventHandler(application_Exit);
            application.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(application_DispatcherUnhandledException);
            // Run blocks here until the WPF application exits.
            application.Run();

            // Returning false tells the base class not to continue with its own startup, since the
            // WPF loop has already run and ended.
            return false;
        }

        private void application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(e.Exception, true);
            // Frame 0 is where the exception was thrown; file name, line and column come from
            // debug symbols and are null or 0 without them.
            System.Diagnostics.StackFrame sf = st.GetFrame(0);
            string fileName = sf.GetFileName();
            string methodName = sf.GetMethod().ReflectedType.FullName;
            int line = sf.GetFileLineNumber();
            int col = sf.GetFileColumnNumber();
            MessageBox.Show(e.Exception.StackTrace + "\r\nfileName :" + fileName + "\r\nmethodName :" + methodName + "\r\nline :" + line + "\r\ncol :" + col);
        }

        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
            // A hidden window is shown; a visible one is restored from minimized and activated.
            if (!Application.Current.MainWindow.IsVisible) Application.Current.MainWindow.Show();
            else
            {
                Application.Current.MainWindow.WindowState = System.Windows.WindowState.Normal;
                Application.Current.MainWindow.Activate();
                // Turning Topmost on and then off raises the window above others without leaving
                // it pinned there.
                Application.Current.MainWindow.Topmost = true;
                Application.Current.MainWindow.Topmost = false;
                Application.Current.MainWindow.Focus();
            }
        }

        private void application_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            // The engine is initialized before the frame is created.
            InitFrameEngine();
            ProductConfig.setExecuteDate();
            App.Instance.CreateFrame();
        }

        private void application_Exit(object sender, ExitEventArgs e)
        {
            App.Instance.FrameEngine.Exit();
        }
    }
}
