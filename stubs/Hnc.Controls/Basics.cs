// Stand-in for the vendor control framework Hnc.Controls.100: images, registry access, actors,
// the command table, help and small shared types.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;

namespace Hnc.Controls
{
    /// <summary>
    /// An image file loaded into memory (the file is not kept open).
    /// </summary>
    public class Image : IDisposable
    {
        public Image(Engine engine, string path)
        {
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new Uri(Path.GetFullPath(path));
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.EndInit();
            bitmap.Freeze();
            Source = bitmap;
        }

        public ImageSource Source { get; private set; }

        public void Dispose() => Source = null;
    }

    /// <summary>
    /// Read access to one key under HKEY_CURRENT_USER.
    /// </summary>
    public class Registry
    {
        private readonly string path;

        public Registry(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// True when the key exists.
        /// </summary>
        public bool IsValid()
        {
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(path))
            {
                return key != null;
            }
        }

        /// <summary>
        /// The value, or null when the key or the value is missing.
        /// </summary>
        public object GetValue(string name)
        {
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(path))
            {
                return key?.GetValue(name);
            }
        }
    }

    /// <summary>
    /// A command's action, created from the command table when its menu item or key is used.
    /// </summary>
    public interface IActor : IDisposable
    {
        bool Run(RunEventArgs args);
    }

    public class RunEventArgs : EventArgs
    {
    }

    public static class HelpUtil
    {
        /// <summary>
        /// Opens &lt;resource root&gt;/help/index.html with the shell's default program.
        /// </summary>
        public static void DoHelp(Engine engine, object a, object b)
        {
            Process.Start(Path.Combine(engine.ResourceRoot, "help", "index.html"));
        }
    }

    public static class AttrType
    {
        /// <summary>
        /// Same values, in the same order, as System.Windows.Visibility.
        /// </summary>
        public enum Visibility { Visible, Hidden, Collapsed }
    }

    public enum ContainerType { Window, MessageBox }

    public static class StringFormatExtensions
    {
        private static readonly Regex placeholder = new Regex("%(%|l?[A-Za-z])");

        /// <summary>
        /// Turns each C-style %d, %s, %ld… into {0}, {1}… in order (%% is a literal %) and
        /// formats the string with the arguments.
        /// </summary>
        public static string ToCSharpFormat(this string format, params object[] args)
        {
            int index = 0;
            string escaped = format.Replace("{", "{{").Replace("}", "}}");
            return string.Format(placeholder.Replace(escaped, m => m.Value == "%%" ? "%" : "{" + index++ + "}"), args);
        }
    }

    /// <summary>
    /// One command: caption string id, actor type ("Type, Assembly") and shortcut key.
    /// </summary>
    internal class Command
    {
        public string Caption, ActorType, KeyText;
        public Key Key;
        public ModifierKeys Modifiers;

        public IActor CreateActor() => (IActor)Activator.CreateInstance(Type.GetType(ActorType, true), true);
    }

    /// <summary>
    /// The command table, &lt;commands&gt;&lt;command caption="IDS_…" actor="Type, Assembly"
    /// key="Ctrl+Shift+F1"/&gt;…&lt;/commands&gt; (key optional).
    /// </summary>
    internal class CommandTable : List<Command>
    {
        public CommandTable(string file)
        {
            if (file == null || !File.Exists(file))
            {
                return;
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            foreach (XmlElement element in doc.DocumentElement.GetElementsByTagName("command"))
            {
                Command command = new Command { Caption = element.GetAttribute("caption"), ActorType = element.GetAttribute("actor"), KeyText = element.GetAttribute("key") };
                string[] parts = command.KeyText.Split(new[] { '+' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < parts.Length; i++)
                {
                    string part = parts[i].Trim();
                    if (i == parts.Length - 1)
                    {
                        command.Key = (Key)Enum.Parse(typeof(Key), part);
                    }
                    else
                    {
                        command.Modifiers |= part == "Ctrl" ? ModifierKeys.Control : (ModifierKeys)Enum.Parse(typeof(ModifierKeys), part);
                    }
                }
                Add(command);
            }
        }
    }
}
