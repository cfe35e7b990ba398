/*
 * Starts the application through AppFrameWrapper and keeps a lazily created App singleton that
 * owns the frame engine, the frame window and the MainFrame view. CreateFrame builds the window
 * and wires its Loaded, Activated, Closing and Closed events. It registers the window for Win32
 * clipboard-change notifications and hooks its message loop, so WM_CLIPBOARDUPDATE reaches
 * MainFrame. Closing either hides the window to keep the process alive or, when forced or
 * configured to exit, unhooks events and the clipboard listener. The forceClose flag, set to true
 * only by doExit, lets an explicit exit bypass the hide-instead-of-close rule.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Hnc.Controls.Engines;
using Hnc.Controls.Views;
using Hnc.Controls;
using Hnc.Controls.Widgets;
using Hnc.Controls.Manager;
using Hnc.Frame;
using CloudClipboard.View;
using System.Windows.Interop;
using CloudClipboard.Dlg;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Timers;

namespace CloudClipboard
{
    /// <summary>
    /// Demo 界面框架的应用启动引导器。
    /// 引导并启动框架各功能模块
    /// </summary>

    internal sealed class AppStarter
    {
        /// <summary>
        /// Entry point; the command-line arguments go straight to AppFrameWrapper, which runs the
        /// rest of startup.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            AppFrameWrapper wrapper = new AppFrameWrapper();
            wrapper.Run(args);
        }
    }


    /// <summary>
    /// 应用程序类
    /// 1. 获取程序框架、控件引擎和界面管理的只读引用，为应用程序提供各方面的服务。
    /// 2. 管理应用程序的框架实例。
    /// </summary>

    internal sealed class App
    {
        #region 剪切板通知API
        /// <summary>
        /// Win32 calls that add a window to, or remove it from, the system clipboard format
        /// listener list; a listed window is sent WM_CLIPBOARDUPDATE whenever the clipboard
        /// contents change.
        /// </summary>
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        static extern bool AddClipboardFormatListener(IntPtr hwnd);
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        static extern bool RemoveClipboardFormatListener(IntPtr hwnd);
        private const int WM_CLIPBOARDUPDATE = 0x031D;
        #endregion
        #region 定义及定义访问函数
        /// <summary>
        /// Minimum width and height, applied to the main window in the Loaded handler.
        /// </summary>
        private const int defaultW = 340, defaultH = 600;
        /// <summary>
        /// Both stay null until CreateFrame runs, which is why the handlers and public methods
        /// below check mainFrame or frameWindow first.
        /// </summary>
        private MainFrame mainFrame;
        private FrameWindow frameWindow;
        private bool forceClose = false; // 强制关闭

        /// <summary>
        /// 应用程序类唯一实例
        /// </summary>
        private static App s_Instance;

        /// <summary>
        /// 获取 <b>App</b> 类的唯一实例。
        /// </summary>
        public static App Instance
        {
            get
            {
                // Created on first access with no locking; the first caller runs the private
                // constructor, which builds the frame engine and its context menu manager.
                if (s_Instance == null)
                {
                    s_Instance = new App();
                }
                return s_Instance;
            }
        }

        /// <summary>
        /// 获取程序的框架引擎
        /// </summary>
        public FrameEngine FrameEngine
        {
            // Assigned only in the private constructor, so every static accessor below resolves
            // through this one engine.
            get;
            private set;
        }
        
        /// <summary>
        /// 获取框架管理器
        /// </summary>
        public static FrameManager FrameManager
        {
            get
            {
                // These static shortcuts go through Instance, so reading any of them also creates
                // the singleton if it does not exist yet.
                return App.Instance.FrameEngine.FrameManager;
            }
        }

        /// <summary>
        /// 获取控件系统的引擎
        /// </summary>
        public static Engine ControlEngine
        {
            get
            {
                return App.Instance.FrameEngine.ControlEngine;
            }
        }

        /// <summary>
        /// 获取菜单管理器
        /// </summary>
        public static ContextMenuManager ContextMenuManager
        {
            get
            {
                return App.Instance.FrameEngine.ControlEngine.ContextMenuManager;
            }
        }
        #endregion 定义及定义访问函数

        #region 类初始化及框架相关事件
        /// <summary>
        /// 初始化应用程序
        /// </summary>
        private App()
        {
            // The context menu manager is built on the control engine of this same frame engine
            // and then attached back to it.
            FrameEngine = new FrameEngine(true);
            FrameEngine.ControlEngine.ContextMenuManager = new ContextMenuManager(FrameEngine.ControlEngine);
        }

        /// <summary>
        /// 框架窗口“Loaded”事件消息响应
        /// </summary>
        /// <param name="frame">触发事件的框架窗口</param>
        private void frameWindow_Loaded(FrameWindow frame)
        {
            // Every menu, side panel, tool bar and status bar is both collapsed and disabled, so
            // the frame shows only the main view and the hidden parts cannot take input.
            frame.MenuBar.Visibility = Hnc.Controls.AttrType.Visibility.Collapsed;
            frame.MenuBar.IsEnabled = false;
            frame.RightPanel.Visibility = Hnc.Controls.AttrType.Visibility.Collapsed;
            frame.RightPanel.IsEnabled = false;
            frame.LeftPanel.Visibility = Hnc.Controls.AttrType.Visibility.Collapsed;
            frame.LeftPanel.IsEnabled = false;
            frame.ToolBoxPanel.Visibility = Hnc.Controls.AttrType.Visibility.Collapsed;
            frame.ToolBoxPanel.IsEnabled = false;
            frame.ToolBarPanel.Visibility = Hnc.Controls.AttrType.Visibility.Collapsed;
            frame.ToolBarPanel.IsEnabled = false;
            frame.StatusBarPanel.Visibility = Hnc.Controls.AttrType.Visibility.Collapsed;
            frame.StatusBarPanel.IsEnabled = false;

            // When starting in the tray is configured, the window shown by CreateFrame is hidden
            // right away and any override cursor is cleared.
            if(ConfigData.GetStartWithTrayIcon())
            {
                frameWindow.Hide();
                Mouse.OverrideCursor = null;
            }
            else
            {
                frameWindow.Show();
                // A minimized window is restored and brought forward; setting Topmost to true and
                // then false raises it above other windows without leaving it always on top.
                if (frameWindow.GetWindowState() == WindowState.Minimized)
                {
                    frameWindow.Normalize();
                    Application.Current.MainWindow.Activate();
                    Application.Current.MainWindow.Topmost = true;
                    Application.Current.MainWindow.Topmost = false;
                    Application.Current.MainWindow.Focus();
                }
            }

            // These handlers forward deactivation, and state changes other than minimizing
            // (restore or maximize), to the main frame; they are attached each time Loaded runs.
            Application.Current.MainWindow.Deactivated += (object s, EventArgs e) =>
            {
                if (mainFrame != null)
                {
                    mainFrame.Deactivated();
                }
            };

            Application.Current.MainWindow.StateChanged += (object s, EventArgs e) =>
                {
                    if (Application.Current.MainWindow.WindowState != WindowState.Minimized)
                    {
                        if (mainFrame != null)
                        {
                            mainFrame.StateChanged();
                        }
                    }
                };

            // Applied to the WPF main window, using the constants defined above.
            Application.Current.MainWindow.MinWidth = defaultW;
            Application.Current.MainWindow.MinHeight = defaultH;
        }

        /// <summary>
        /// 关闭框架窗口前消息响应
        /// 未强制关闭且设置为关闭时不退出，则隐藏窗口并取消关闭
        /// </summary>
        private void frameWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A normal close only hides the window and cancels the close, so the application keeps
            // running out of sight; the close goes through only after doExit or when exit-on-close
            // is configured.
            if (forceClose == false && ConfigData.GetExitWhenClose() == false)
            {
                frameWindow.Hide();
                Mouse.OverrideCursor = null;
                e.Cancel = true;
            }
            else
            {
                // On a real exit, the event handlers are removed and the window stops receiving
                // clipboard notifications before it is destroyed.
                UnRegisterEvent();
                RemoveClipboardFormatListener(frameWindow.GetWindowHandle());
            }
        }

        /// <summary>
        /// 框架窗口“Closed”事件消息响应
        /// </summary>
        /// <param name="frame">触发事件的框架窗口</param>
        private void frameWindow_Closed(FrameWindow frame)
        {
            // Lets the main frame react once the window is gone.
            if (mainFrame != null)
            {
                mainFrame.FrameClosed();
            }
        }

        /// <summary>
        /// 框架窗口“Activated”事件消息相应
        /// </summary>
        /// <param name="frame">触发事件的框架窗口</param>
        private void frameWindow_Activated(FrameWindow frame)
        {
            // Forwards window activation to the main frame when one exists.
            if (mainFrame != null) mainFrame.FrameActivated();
        }
        #endregion

        #region 创建框架 和 相关事件及处理函数
        // 创建框架
        public void CreateFrame()
        {
            // 窗口框架
            frameWindow = App.Instance.FrameEngine.FrameManager.CreateFrame(frameWindow_Closed, false, true);
            frameWindow.IsDefaultMaximize = false; // 当文件框架窗口的组件都准备就绪后，是否默认最大化显示

            // 事件订阅
            frameWindow.Loaded += new FrameEventHandler(frameWindow_Loaded);
            // These four subscriptions bind the App handlers above to the window's lifecycle.
            frameWindow.Activated += new FrameEventHandler(frameWindow_Activated);
            frameWindow.Closed += new FrameEventHandler(frameWindow_Closed);
            frameWindow.Closing += new System.ComponentModel.CancelEventHandler(frameWindow_Closing);

            // 主框架
            // The main frame must exist before RegisterEvent, which subscribes to its events.
            mainFrame = new MainFrame();
            // The main frame becomes the window's view; RegisterEvent then subscribes to its
            // events.
            frameWindow.View = mainFrame;

            RegisterEvent();
            frameWindow.Show();
            // Both the clipboard registration and the message hook use the window handle, and they
            // follow Show; from here on, each clipboard change posts WM_CLIPBOARDUPDATE, which the
            // hook passes to WndProc.
            AddClipboardFormatListener(frameWindow.GetWindowHandle());
            HwndSource source = HwndSource.FromHwnd(frameWindow.GetWindowHandle());
            source.AddHook(WndProc);

            forceClose = false; // 修正 关闭程序时删除历史记录DeleteHistoryDlg中的null异常

            // 检查试用版是否过期，过期弹出购买dlg(不能关闭)，退出程序
            if (ProductConfig.isTrialProduct())
            {
                // An expired trial shows the dialog modally; when it closes, a one-shot 500 ms
                // timer calls doExit, so the program quits instead of continuing.
                if (ProductConfig.isExpired())
                {
                    TrialMessageDlg dlg = new TrialMessageDlg(App.Instance.FrameEngine.ControlEngine);
                    dlg.closing += (object s, EventArgs e) => {
                        // AutoReset false makes the timer fire only once; Elapsed runs on a
                        // thread-pool thread, which is why its handler marshals to the dispatcher.
                        expiredExitTimer = new System.Timers.Timer();
                        expiredExitTimer.AutoReset = false;
                        expiredExitTimer.Interval = 500;
                        expiredExitTimer.Elapsed += new ElapsedEventHandler(expiredExitTimer_Elapsed);
                        expiredExitTimer.Start();
                    };
                    dlg.ShowDialog();
                }
                // 每次启动显示dlg
                else if (ProductConfig.isShowTrialDlg())
                {
                    // A trial that has not expired can show the same dialog on each start, with no
                    // exit afterwards.
                    TrialMessageDlg dlg = new TrialMessageDlg(App.Instance.FrameEngine.ControlEngine);
                    dlg.ShowDialog();
                }
            }
        }

        // 定义与main线程相同的委托
        private delegate void ExpiredExit();

        /// <summary>
        /// Created only when the expired-trial dialog closes.
        /// </summary>
        System.Timers.Timer expiredExitTimer;
        private void expiredExitTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Dispatcher.Invoke runs doExit synchronously on the window's UI thread, where closing
            // the window and shutting down the application have to happen.
            ExpiredExit exitHandler = new ExpiredExit(doExit);
            frameWindow.Dispatcher.Invoke(exitHandler, null);
        }

        //注册回调事件
        private void RegisterEvent()
        {
            // UnRegisterEvent removes these with new delegate instances; that works because
            // delegates to the same method on the same object compare equal.
            frameWindow.KeyDown += new KeyEventHandler(frameWindow_KeyDown);
            mainFrame.frameShowEvent += new EventHandler(mainFrame_frameShowEvent);
            mainFrame.frameExitEvent += new EventHandler(mainFrame_frameExitEvent);
            mainFrame.isShowFrame += new IsShowFrame(mainFrame_isShowFrame);
        }

        //取消回调事件
        private void UnRegisterEvent()
        {
            frameWindow.KeyDown -= new KeyEventHandler(frameWindow_KeyDown);
            mainFrame.frameShowEvent -= new EventHandler(mainFrame_frameShowEvent);
            mainFrame.frameExitEvent -= new EventHandler(mainFrame_frameExitEvent);
            mainFrame.isShowFrame -= new IsShowFrame(mainFrame_isShowFrame);
        }

        /// <summary>
        /// 框架窗口事件处理。此函数应用于快捷工作模式的处理
        /// </summary>
        private void frameWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (frameWindow != null)
            {
                // A key counts as handled only when the frame matched it to a shortcut, that is,
                // when ProcessShortCut returned a non-null result.
                e.Handled = (frameWindow.ProcessShortCut(e, ShortCutMode.BaseWindow, true) != null);
            }
        }

        /// <summary>
        /// Raised by the main frame to bring the window back: a hidden window is shown and the main
        /// frame told of the state change, then a minimized window is restored and raised.
        /// </summary>
        private void mainFrame_frameShowEvent(object sender, EventArgs e)
        {
            if (frameWindow != null)
            {
                // 显示App
                if (Application.Current.MainWindow.IsVisible == false)
                {
                    frameWindow.Show();
                    if (mainFrame != null) mainFrame.StateChanged();
                }
                if (frameWindow.GetWindowState() == WindowState.Minimized)
                {
                    frameWindow.Normalize();
                    Application.Current.MainWindow.Activate();
                    Application.Current.MainWindow.Topmost = true;
                    Application.Current.MainWindow.Topmost = false;
                    Application.Current.MainWindow.Focus();
                }
            }
        }

        private void mainFrame_frameExitEvent(object sender, EventArgs e)
        {
            // An exit requested by the main frame goes through doExit, the same path the
            // expired-trial timer uses.
            doExit();
        }

        private void doExit()
        {
            // Set first so the Closing handler lets the close go through instead of hiding the
            // window; Shutdown then ends the WPF application.
            forceClose = true;
            if (frameWindow != null)
                frameWindow.Close();
            Application.Current.Shutdown();
        }

        private bool mainFrame_isShowFrame()
        {
            // Returns false when the application or its main window does not exist, so the main
            // frame can ask at any time.
            if (Application.Current != null && Application.Current.MainWindow != null)
                return Application.Current.MainWindow.IsVisible;
            else
                return false;
        }
        #endregion

        #region 外部调用函数
        /// <summary>
        /// 打开关于对话框
        /// </summary>
        public void openAboutDlg()
        {
            // Does nothing until CreateFrame has created the main frame.
            if(mainFrame != null) mainFrame.ShowInfo();
        }

        /// <summary>
        /// 打开帮助对话框
        /// </summary>
        public void openHelpDlg()
        {
            HelpUtil.DoHelp(App.Instance.FrameEngine.ControlEngine, null, null);
        }
        #endregion

        #region 剪切板变化通知消息处理
        /// <summary>
        /// 窗口消息回调。收到剪切板变化通知时交由主框架处理
        /// </summary>
        public IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Only clipboard updates are acted on. Handled stays false and zero is returned, so
            // every message, this one included, still gets the window's normal processing.
            if (msg == WM_CLIPBOARDUPDATE)
            {
                if (mainFrame != null)
                    mainFrame.ClipboardEventProcess();
            }
            return IntPtr.Zero;
        }
        #endregion
    }
}
