// Stand-in for the vendor control framework Hnc.Controls.100: the application frame (main window
// with its panels) and its manager.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Hnc.Controls;
using Hnc.Controls.Views;

namespace Hnc.Frame
{
    public delegate void FrameEventHandler(FrameWindow frame);

    public enum ShortCutMode { BaseWindow }

    public class FrameManager
    {
        private readonly Engine engine;

        internal FrameManager(Engine engine)
        {
            this.engine = engine;
        }

        public FrameWindow CurrentFrame { get; private set; }

        /// <summary>
        /// Creates the frame (not shown yet), makes its window the application's main window and
        /// subscribes closed to its Closed event.
        /// </summary>
        public FrameWindow CreateFrame(FrameEventHandler closed, bool a, bool b)
        {
            FrameWindow frame = new FrameWindow(engine);
            Application.Current.MainWindow = (Window)frame.GetNativeImpl();
            frame.Closed += closed;
            CurrentFrame = frame;
            return frame;
        }
    }

    public class FramePanel
    {
        private readonly Border border;

        internal FramePanel(Border border)
        {
            this.border = border;
        }

        public AttrType.Visibility Visibility
        {
            get => (AttrType.Visibility)border.Visibility;
            set => border.Visibility = (System.Windows.Visibility)value;
        }

        public bool IsEnabled { get => border.IsEnabled; set => border.IsEnabled = value; }
    }

    /// <summary>
    /// The main window: menu and tool bars on top, status bar below, side panels left and right,
    /// and the view in the middle.
    /// </summary>
    public class FrameWindow : View
    {
        private readonly Engine engine;
        private readonly Window window;
        private readonly ContentControl viewHost = new ContentControl();

        internal FrameWindow(Engine engine)
        {
            this.engine = engine;
            DockPanel dock = new DockPanel();
            MenuBar = AddPanel(dock, Dock.Top);
            ToolBarPanel = AddPanel(dock, Dock.Top);
            StatusBarPanel = AddPanel(dock, Dock.Bottom);
            LeftPanel = AddPanel(dock, Dock.Left);
            ToolBoxPanel = AddPanel(dock, Dock.Left);
            RightPanel = AddPanel(dock, Dock.Right);
            dock.Children.Add(viewHost);

            window = new Window
            {
                Title = engine.StringManager.GetString("IDS_AppName"),
                Width = 360,
                Height = 640,
                Content = dock
            };
            NativeWindow = window;
            window.Loaded += (sender, e) =>
            {
                if (IsDefaultMaximize)
                {
                    window.WindowState = WindowState.Maximized;
                }
                Loaded?.Invoke(this);
            };
            window.Activated += (sender, e) => Activated?.Invoke(this);
            window.Closed += (sender, e) => Closed?.Invoke(this);
            window.Closing += (sender, e) => Closing?.Invoke(this, e);
            window.KeyDown += (sender, e) => KeyDown?.Invoke(this, e);
        }

        public FramePanel MenuBar { get; }
        public FramePanel RightPanel { get; }
        public FramePanel LeftPanel { get; }
        public FramePanel ToolBoxPanel { get; }
        public FramePanel ToolBarPanel { get; }
        public FramePanel StatusBarPanel { get; }

        public object View { get => viewHost.Content; set => viewHost.Content = value; }

        /// <summary>
        /// When true the window is maximized once it has loaded.
        /// </summary>
        public bool IsDefaultMaximize { get; set; }

        public Dispatcher Dispatcher => window.Dispatcher;

        public event FrameEventHandler Loaded;
        public event FrameEventHandler Activated;
        public event FrameEventHandler Closed;
        public event CancelEventHandler Closing;
        public event KeyEventHandler KeyDown;

        public void Show() => window.Show();
        public void Hide() => window.Hide();
        public void Close() => window.Close();
        public void Normalize() => window.WindowState = WindowState.Normal;
        public WindowState GetWindowState() => window.WindowState;

        /// <summary>
        /// The window's handle, created if the window has not been shown yet.
        /// </summary>
        public IntPtr GetWindowHandle() => new WindowInteropHelper(window).EnsureHandle();

        /// <summary>
        /// Finds the command whose key (with the pressed Ctrl/Shift/Alt) matches, creates its actor
        /// and runs it when run is true. Returns the actor, or null when no command matches.
        /// </summary>
        public IActor ProcessShortCut(KeyEventArgs e, ShortCutMode mode, bool run)
        {
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            foreach (Command command in engine.Commands)
            {
                if (command.Key != Key.None && command.Key == key && command.Modifiers == e.KeyboardDevice.Modifiers)
                {
                    IActor actor = command.CreateActor();
                    if (run)
                    {
                        actor.Run(new RunEventArgs());
                    }
                    return actor;
                }
            }
            return null;
        }

        private static FramePanel AddPanel(DockPanel dock, Dock side)
        {
            Border border = new Border();
            DockPanel.SetDock(border, side);
            dock.Children.Add(border);
            return new FramePanel(border);
        }
    }
}
