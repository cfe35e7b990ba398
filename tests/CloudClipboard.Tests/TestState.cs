using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

// The tests share the registry and the per-user folders, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CloudClipboard.Tests
{
    /// <summary>
    /// Points the per-user folder (ApplicationData; Mono reads XDG_CONFIG_HOME) at a new temp
    /// folder for one test and removes it afterwards.
    /// </summary>
    public class TempAppData : IDisposable
    {
        private readonly string saved = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "cc-tests-" + Guid.NewGuid().ToString("N"));

        public TempAppData()
        {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Folder);
            Assert.Equal(Folder, Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", saved);
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// Keeps a registry key's values (or its absence) and puts them back on Dispose. The path must
    /// be spelled as the program spells it.
    /// </summary>
    public class RegistryState : IDisposable
    {
        private readonly RegistryKey hive;
        private readonly string path;
        private readonly string missingRoot;
        private readonly (string name, object value, RegistryValueKind kind)[] values;

        public RegistryState(RegistryKey hive, string path)
        {
            this.hive = hive;
            this.path = path;
            // Mono keeps one cache entry per spelling of a path, so the ancestors are taken from the
            // path as the program spells it; each is looked at, which drops an entry of a key that an
            // earlier test removed.
            for (int i = 0; i <= path.Length; i++)
            {
                if (i < path.Length && (path[i] != '\\' || path[i - 1] == '\\'))
                    continue;
                using (RegistryKey key = hive.OpenSubKey(path.Substring(0, i)))
                {
                    if (key == null && missingRoot == null)
                        missingRoot = path.Substring(0, i);
                }
            }
            if (missingRoot == null)
            {
                using (RegistryKey key = hive.OpenSubKey(path))
                    values = key.GetValueNames().Select(n => (n, key.GetValue(n), key.GetValueKind(n))).ToArray();
            }
        }

        /// <summary>
        /// Removes the key's values for a test that starts with nothing stored.
        /// </summary>
        public RegistryState Cleared()
        {
            using (RegistryKey key = hive.OpenSubKey(path, true))
            {
                foreach (string name in key?.GetValueNames() ?? new string[0])
                    key.DeleteValue(name);
            }
            return this;
        }

        public void Dispose()
        {
            Cleared();
            if (missingRoot != null)
            {
                hive.DeleteSubKeyTree(missingRoot, false);
                return;
            }
            using (RegistryKey key = hive.OpenSubKey(path, true))
            {
                foreach (var v in values)
                    key.SetValue(v.name, v.value, v.kind);
            }
        }
    }
}
