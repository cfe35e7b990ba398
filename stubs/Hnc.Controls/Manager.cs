// Stand-in for the vendor control framework Hnc.Controls.100: the image, string and context menu
// managers, which read the resource folder set by FrameEngine.Init.
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml;

namespace Hnc.Controls.Manager
{
    /// <summary>
    /// Image groups; all of them live in the one images folder here.
    /// </summary>
    public enum ImageCategory { Normal, Default, ImageResources }

    /// <summary>
    /// Finds images in &lt;resource root&gt;/images.
    /// </summary>
    public class ImageManager
    {
        private readonly Engine engine;

        internal ImageManager(Engine engine)
        {
            this.engine = engine;
        }

        /// <summary>
        /// The loaded image, or null when the file is missing.
        /// </summary>
        public Image GetImage(string name, ImageCategory category)
        {
            string path = GetFullPath(name, category);
            return path.Length == 0 ? null : new Image(engine, path);
        }

        /// <summary>
        /// The image file's full path, or "" when it is missing.
        /// </summary>
        public string GetFullPath(string name, ImageCategory category)
        {
            if (engine.ResourceRoot == null)
            {
                return "";
            }
            string path = Path.Combine(engine.ResourceRoot, "images", name);
            return File.Exists(path) ? path : "";
        }
    }

    /// <summary>
    /// Looks up texts in &lt;resource root&gt;/strings.xml:
    /// &lt;strings&gt;&lt;string id="IDS_…"&gt;text&lt;/string&gt;…&lt;/strings&gt;.
    /// </summary>
    public class StringManager
    {
        private readonly Engine engine;
        private Dictionary<string, string> strings;

        internal StringManager(Engine engine)
        {
            this.engine = engine;
        }

        /// <summary>
        /// The text for the id, or the id itself when it is unknown.
        /// </summary>
        public string GetString(string id)
        {
            if (strings == null && engine.ResourceRoot != null)
            {
                strings = new Dictionary<string, string>();
                string file = Path.Combine(engine.ResourceRoot, "strings.xml");
                if (File.Exists(file))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(file);
                    foreach (XmlElement element in doc.DocumentElement.GetElementsByTagName("string"))
                    {
                        strings[element.GetAttribute("id")] = element.InnerText;
                    }
                }
            }
            string text;
            return strings != null && strings.TryGetValue(id, out text) ? text : id;
        }

        public string GetString(string id, ContainerType type)
        {
            return GetString(id);
        }
    }

    /// <summary>
    /// Shows the command table as a context menu; an item runs its actor.
    /// </summary>
    public class ContextMenuManager
    {
        private readonly Engine engine;
        private ContextMenu menu;

        public ContextMenuManager(Engine engine)
        {
            this.engine = engine;
        }

        public void Show(FrameworkElement target)
        {
            Close();
            menu = new ContextMenu { PlacementTarget = target, Placement = PlacementMode.Bottom };
            foreach (Command command in engine.Commands)
            {
                MenuItem item = new MenuItem { Header = engine.StringManager.GetString(command.Caption), InputGestureText = command.KeyText };
                item.Click += (sender, e) =>
                {
                    Close();
                    using (IActor actor = command.CreateActor())
                    {
                        actor.Run(new RunEventArgs());
                    }
                };
                menu.Items.Add(item);
            }
            menu.IsOpen = true;
        }

        public void Close()
        {
            if (menu != null)
            {
                menu.IsOpen = false;
                menu = null;
            }
        }
    }
}
