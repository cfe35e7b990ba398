// Stand-in for the vendor control framework Hnc.Controls.100: views and the layout-file dialogs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Hnc.Controls.Widgets;

namespace Hnc.Controls.Views
{
    /// <summary>
    /// Something shown in a WPF window; GetNativeImpl gives that window.
    /// </summary>
    public class View
    {
        internal View()
        {
        }

        internal Window NativeWindow { get; set; }

        public object GetNativeImpl() => NativeWindow;
    }

    /// <summary>
    /// A modal dialog built from &lt;resource root&gt;/layout/&lt;file&gt;:
    /// &lt;dialog caption="IDS_…"&gt; holding check, spin (min, max), label, edit (readonly,
    /// multiline) and button elements, each with an id and a caption string id. Controls are
    /// stacked top to bottom; buttons form a right-aligned row at the bottom.
    /// </summary>
    public class Dialog : View, IDisposable
    {
        private Dictionary<string, object> widgets = new Dictionary<string, object>();
        private bool closed;

        public Dialog(Engine engine, string layoutFile)
        {
            Engine = engine;
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(engine.ResourceRoot, "layout", layoutFile));
            StackPanel controls = new StackPanel { Margin = new Thickness(12, 12, 12, 6) };
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(12, 6, 12, 12) };
            foreach (XmlElement element in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                string id = element.GetAttribute("id");
                string caption = engine.StringManager.GetString(element.GetAttribute("caption"));
                IWidget widget;
                switch (element.Name)
                {
                    case "check":
                        widget = new Check(caption);
                        break;
                    case "spin":
                        widget = new Spin(engine, caption, int.Parse(element.GetAttribute("min")), int.Parse(element.GetAttribute("max")));
                        break;
                    case "label":
                        widget = new Widgets.Label(caption);
                        break;
                    case "edit":
                        widget = new Edit(caption, element.GetAttribute("readonly") == "true", element.GetAttribute("multiline") == "true");
                        break;
                    case "button":
                        DialogButton button = new DialogButton(caption);
                        if (id == "IDOK" || id == "IDCANCEL")
                        {
                            button.AfterCommanding = Close;
                        }
                        widget = button;
                        break;
                    default:
                        continue;
                }
                (widget is DialogButton ? buttons : controls).Children.Add(widget.Element);
                widgets[id] = widget;
            }

            DockPanel content = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Bottom);
            content.Children.Add(buttons);
            content.Children.Add(controls);
            NativeWindow = new Window
            {
                Title = engine.StringManager.GetString(doc.DocumentElement.GetAttribute("caption")),
                Content = content,
                SizeToContent = SizeToContent.WidthAndHeight,
                MaxWidth = 480,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false
            };
            NativeWindow.Closed += (sender, e) =>
            {
                closed = true;
                OnClosed();
                Dispose();
            };
        }

        protected Engine Engine { get; }

        /// <summary>
        /// Runs OnInitDialog, then shows the dialog modally, centred over the main window when
        /// that is visible.
        /// </summary>
        public bool? ShowDialog()
        {
            Window main = Application.Current?.MainWindow;
            if (main != null && main.IsVisible)
            {
                NativeWindow.Owner = main;
                NativeWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                NativeWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            OnInitDialog();
            return NativeWindow.ShowDialog();
        }

        public void Close()
        {
            if (!closed)
            {
                NativeWindow.Close();
            }
        }

        /// <summary>
        /// The widget (Check, Spin, Label, Edit, DialogButton) with the layout id, or null.
        /// </summary>
        public object Find(string id, bool recursive)
        {
            object widget = null;
            widgets?.TryGetValue(id, out widget);
            return widget;
        }

        protected virtual void OnInitDialog()
        {
        }

        /// <summary>
        /// Called once the dialog window has closed, before Dispose.
        /// </summary>
        protected virtual void OnClosed()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                widgets = null;
            }
        }
    }
}
