// Stand-in for the vendor control framework Hnc.Controls.100: the engines that hold the
// resource root, the managers and the frame manager.
using System;
using System.IO;
using Hnc.Controls.Manager;
using Hnc.Frame;

namespace Hnc.Controls.Engines
{
    /// <summary>
    /// Owns the control engine and the frame manager; resources are usable after Init.
    /// </summary>
    public class FrameEngine
    {
        public FrameEngine(bool useFrame)
        {
            ControlEngine = new Engine();
            FrameManager = new FrameManager(ControlEngine);
        }

        public FrameManager FrameManager { get; }

        public Engine ControlEngine { get; }

        /// <summary>
        /// Points the engine at the Resources folder beside the program and creates the per-user
        /// folder %APPDATA%\HNC\User. The other arguments are not used.
        /// </summary>
        public void Init(string product, string version, string appName, object a, object b, object c, object d)
        {
            ControlEngine.ResourceRoot = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "HNC", "User"));
        }

        public void Exit() => ControlEngine.ContextMenuManager?.Close();
    }
}

namespace Hnc.Controls
{
    /// <summary>
    /// The control engine: the resource root and the managers that read from it.
    /// </summary>
    public class Engine
    {
        private CommandTable commands;

        internal Engine()
        {
            ImageManager = new ImageManager(this);
            StringManager = new StringManager(this);
        }

        public ContextMenuManager ContextMenuManager { get; set; }

        public ImageManager ImageManager { get; }

        public StringManager StringManager { get; }

        /// <summary>
        /// Folder with strings.xml, commands.xml, layout/, images/ and help/; null before Init.
        /// </summary>
        internal string ResourceRoot { get; set; }

        /// <summary>
        /// The command table from commands.xml, read on first use after Init.
        /// </summary>
        internal CommandTable Commands
        {
            get
            {
                if (commands == null && ResourceRoot != null)
                {
                    commands = new CommandTable(Path.Combine(ResourceRoot, "commands.xml"));
                }
                return commands ?? new CommandTable(null);
            }
        }
    }
}
