using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace CloudClipboard.Tests
{
    public class UtilityTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "cc-utility-" + Guid.NewGuid().ToString("N"));

        public UtilityTests()
        {
            Directory.CreateDirectory(Path.Combine(root, "source", "sub"));
            File.WriteAllText(Path.Combine(root, "source", "a.txt"), "a");
            File.WriteAllText(Path.Combine(root, "source", "sub", "b.txt"), "b");
        }

        public void Dispose()
        {
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }

        [Fact]
        public void DirectoryCopyCopiesSubfoldersOnlyWhenAsked()
        {
            string source = Path.Combine(root, "source");
            Utility.DirectoryCopy(source, Path.Combine(root, "deep"), true);
            Utility.DirectoryCopy(source, Path.Combine(root, "flat"), false);

            Assert.Equal("b", File.ReadAllText(Path.Combine(root, "deep", "sub", "b.txt")));
            Assert.Equal("a", File.ReadAllText(Path.Combine(root, "flat", "a.txt")));
            Assert.False(Directory.Exists(Path.Combine(root, "flat", "sub")));
        }

        [Fact]
        public void DirectoryCopyFailsOnAMissingSourceAndAnExistingFile()
        {
            Assert.Throws<DirectoryNotFoundException>(() => Utility.DirectoryCopy(Path.Combine(root, "missing"), Path.Combine(root, "copy"), true));

            Utility.DirectoryCopy(Path.Combine(root, "source"), Path.Combine(root, "copy"), true);
            Assert.Throws<IOException>(() => Utility.DirectoryCopy(Path.Combine(root, "source"), Path.Combine(root, "copy"), true));
        }

        [Fact]
        public void DeleteDirectoryRemovesReadOnlyFilesAndSubfolders()
        {
            string readOnly = Path.Combine(root, "source", "sub", "b.txt");
            File.SetAttributes(readOnly, FileAttributes.ReadOnly);

            Utility.DeleteDirectory(Path.Combine(root, "source"));
            Utility.DeleteDirectory(Path.Combine(root, "missing"));

            Assert.False(Directory.Exists(Path.Combine(root, "source")));
        }

        private static DataObject Data(params string[] formatsAndValues)
        {
            DataObject data = new DataObject();
            for (int i = 0; i < formatsAndValues.Length; i += 2)
                data.SetData(formatsAndValues[i], false, formatsAndValues[i + 1]);
            return data;
        }

        [Fact]
        public void IsSameClipboardComparesFormatsAndSupportedValues()
        {
            Assert.True(Utility.IsSameClipboard(Data("UnicodeText", "x", "Custom", "1"), Data("UnicodeText", "x", "Custom", "2")));
            Assert.False(Utility.IsSameClipboard(Data("UnicodeText", "x"), Data("UnicodeText", "y")));
            Assert.False(Utility.IsSameClipboard(Data("UnicodeText", "x"), Data("UnicodeText", "x", "Custom", "1")));
            Assert.False(Utility.IsSameClipboard(Data("UnicodeText", "x"), Data("HTML Format", "x")));
            Assert.False(Utility.IsSameClipboard(new DataObject(), new DataObject()));
            Assert.False(Utility.IsSameClipboard(null, Data("UnicodeText", "x")));
        }
    }
}
