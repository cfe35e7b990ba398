// Stand-in for the CefSharp.Wpf browser control: the members the program uses, over WPF's own
// WebBrowser (the system's browser engine), which does the real browsing.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace CefSharp
{
    public class NavStateChangedEventArgs : EventArgs
    {
        public NavStateChangedEventArgs(bool isLoading) => IsLoading = isLoading;

        public bool IsLoading { get; }
    }

    public class LoadErrorEventArgs : EventArgs
    {
        public LoadErrorEventArgs(string failedUrl) => FailedUrl = failedUrl;

        public string FailedUrl { get; }
    }
}

namespace CefSharp.Wpf
{
    /// <summary>
    /// A browser element. A navigation it cannot load (a scheme other than http, https, about or
    /// file, a redirect to such a scheme, a server or network failure) raises LoadError. A
    /// right-click on the page opens the control's ContextMenu instead of the engine's menu.
    /// </summary>
    public class ChromiumWebBrowser : ContentControl, IDisposable
    {
        private WebBrowser browser = new WebBrowser();
        private string address;
        private IConnectionPoint errorEvents;
        private int cookie;
        /// <summary>
        /// False until the first blank page has loaded and the error sink is attached.
        /// </summary>
        private bool started;

        public ChromiumWebBrowser()
        {
            Content = browser;
            browser.Navigating += Browser_Navigating;
            browser.LoadCompleted += Browser_LoadCompleted;
            browser.Navigate("about:blank");
            BackCommand = new BrowserCommand(() => browser.CanGoBack, () => browser.GoBack());
            ForwardCommand = new BrowserCommand(() => browser.CanGoForward, () => browser.GoForward());
            PrintCommand = new BrowserCommand(() => browser.Document != null, () => ComCall(browser.Document, "execCommand", BindingFlags.InvokeMethod, "Print", true, null));
            ViewSourceCommand = new BrowserCommand(() => browser.Document != null, ShowSource);
        }

        public event EventHandler<NavStateChangedEventArgs> NavStateChanged;
        public event EventHandler<LoadErrorEventArgs> LoadError;

        public ICommand BackCommand { get; }
        public ICommand ForwardCommand { get; }
        public ICommand PrintCommand { get; }
        public ICommand ViewSourceCommand { get; }

        /// <summary>
        /// The page address; setting it navigates there (once the browser has started).
        /// </summary>
        public string Address
        {
            get => address;
            set
            {
                address = value;
                if (started && !string.IsNullOrEmpty(value))
                {
                    browser.Navigate(value);
                }
            }
        }

        public void Dispose()
        {
            if (browser == null)
            {
                return;
            }
            errorEvents?.Unadvise(cookie);
            errorEvents = null;
            browser.Navigating -= Browser_Navigating;
            browser.LoadCompleted -= Browser_LoadCompleted;
            Content = null;
            browser.Dispose();
            browser = null;
        }

        private void Browser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            if (!started || e.Uri == null)
            {
                return;
            }
            string scheme = e.Uri.Scheme;
            if (scheme == "http" || scheme == "https" || scheme == "about" || scheme == "file")
            {
                NavStateChanged?.Invoke(this, new NavStateChangedEventArgs(true));
                return;
            }
            e.Cancel = true;
            LoadError?.Invoke(this, new LoadErrorEventArgs(e.Uri.OriginalString));
        }

        private void Browser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            AttachMenuSink();
            if (started)
            {
                NavStateChanged?.Invoke(this, new NavStateChangedEventArgs(false));
                return;
            }
            started = true;
            AttachErrorSink();
            Address = address;
        }

        /// <summary>
        /// Reaches the browser object through the blank page's document (IServiceProvider,
        /// SID_SWebBrowserApp) and subscribes to NavigateError of its DWebBrowserEvents2.
        /// </summary>
        private void AttachErrorSink()
        {
            Guid service = new Guid("0002DF05-0000-0000-C000-000000000046");
            Guid webBrowser2 = new Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E");
            Guid events = typeof(DWebBrowserEvents2).GUID;
            try
            {
                if (browser.Document is IServiceProvider provider && provider.QueryService(ref service, ref webBrowser2, out object app) == 0)
                {
                    ((IConnectionPointContainer)app).FindConnectionPoint(ref events, out errorEvents);
                    errorEvents.Advise(new NavigateErrorSink { Owner = this }, out cookie);
                }
            }
            catch (Exception e) when (e is COMException || e is InvalidCastException)
            {
                // Without the sink only the Navigating check reports failed loads.
                errorEvents = null;
            }
        }

        /// <summary>
        /// Subscribes to oncontextmenu of the loaded document's HTMLDocumentEvents2.
        /// </summary>
        private void AttachMenuSink()
        {
            Guid events = typeof(HTMLDocumentEvents2).GUID;
            try
            {
                if (browser.Document is IConnectionPointContainer document)
                {
                    document.FindConnectionPoint(ref events, out IConnectionPoint point);
                    point.Advise(new ContextMenuSink { Owner = this }, out _);
                }
            }
            catch (Exception e) when (e is COMException || e is InvalidCastException)
            {
                // Without the sink the engine shows its own menu on this page.
            }
        }

        private void ShowSource()
        {
            object root = ComCall(browser.Document, "documentElement", BindingFlags.GetProperty);
            TextBox text = new TextBox { Text = (string)ComCall(root, "outerHTML", BindingFlags.GetProperty), IsReadOnly = true, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            new Window { Title = address, Width = 700, Height = 500, Content = text }.Show();
        }

        /// <summary>
        /// Calls a method or reads a property of a COM object of the page through IDispatch.
        /// </summary>
        private static object ComCall(object target, string name, BindingFlags kind, params object[] args)
        {
            return target.GetType().InvokeMember(name, kind, null, target, args);
        }

        private class BrowserCommand : ICommand
        {
            private readonly Func<bool> canExecute;
            private readonly Action execute;

            public BrowserCommand(Func<bool> canExecute, Action execute)
            {
                this.canExecute = canExecute;
                this.execute = execute;
            }

            public event EventHandler CanExecuteChanged
            {
                add => CommandManager.RequerySuggested += value;
                remove => CommandManager.RequerySuggested -= value;
            }

            public bool CanExecute(object parameter) => canExecute();

            public void Execute(object parameter) => execute();
        }

        [ComImport, Guid("6D5140C1-7436-11CE-8034-00AA006009FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IServiceProvider
        {
            [PreserveSig]
            int QueryService(ref Guid service, ref Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object result);
        }

        /// <summary>
        /// The browser's event interface with only the event used here; public so that the
        /// browser can call it through IDispatch.
        /// </summary>
        [ComImport, Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
        public interface DWebBrowserEvents2
        {
            [DispId(271)]
            void NavigateError([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In] ref object url, [In] ref object frame, [In] ref object statusCode, [In, Out] ref bool cancel);
        }

        /// <summary>
        /// The document's event interface with only the event used here; public so that the
        /// document can call it through IDispatch.
        /// </summary>
        [ComImport, Guid("3050F613-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
        public interface HTMLDocumentEvents2
        {
            [DispId(1023)]
            bool oncontextmenu([In, MarshalAs(UnmanagedType.IDispatch)] object pEvtObj);
        }

        /// <summary>
        /// Opens the control's ContextMenu, once the event has returned, in place of the engine's
        /// menu.
        /// </summary>
        [ClassInterface(ClassInterfaceType.None)]
        private class ContextMenuSink : StandardOleMarshalObject, HTMLDocumentEvents2
        {
            public ChromiumWebBrowser Owner;

            public bool oncontextmenu(object pEvtObj)
            {
                ContextMenu menu = Owner.ContextMenu;
                if (menu == null)
                {
                    return true;
                }
                Owner.Dispatcher.BeginInvoke(new Action(() =>
                {
                    menu.PlacementTarget = Owner;
                    menu.IsOpen = true;
                }));
                return false;
            }
        }

        /// <summary>
        /// Replaces the browser's error page for a failed navigation with LoadError.
        /// </summary>
        [ClassInterface(ClassInterfaceType.None)]
        private class NavigateErrorSink : StandardOleMarshalObject, DWebBrowserEvents2
        {
            public ChromiumWebBrowser Owner;

            public void NavigateError(object pDisp, ref object url, ref object frame, ref object statusCode, ref bool cancel)
            {
                cancel = true;
                Owner.LoadError?.Invoke(Owner, new LoadErrorEventArgs(url as string));
            }
        }
    }
}
