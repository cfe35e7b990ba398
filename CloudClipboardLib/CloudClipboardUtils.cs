using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CloudClipboardLib.clipboard;
using CloudClipboardLib.Services;

namespace CloudClipboardLib
{
    /// <summary>
    /// Clipboard format kinds, the clip history folder and the upload of clips.
    /// </summary>
    public static class CloudClipboardUtils
    {
        private const string DescriptionFile = "description.txt";
        private const string ThumbnailFile = "thumbnail.png";
        private const string FormatFileExtension = ".dat";
        private const int DescriptionLength = 300;

        private static readonly string[] htmlFormats = { DataFormats.Html };
        private static readonly string[] textFormats = { DataFormats.Text, DataFormats.UnicodeText, DataFormats.OemText, DataFormats.Rtf };
        private static readonly string[] imageFormats = { DataFormats.Bitmap, DataFormats.Dib, "PNG" };

        // Private formats of the office applications, told by a part of their name.
        private static readonly string[] wordParts = { "word" };
        private static readonly string[] cellParts = { "cell", "biff", "spreadsheet" };
        private static readonly string[] showParts = { "show", "slide" };
        private static readonly string[] hwpParts = { "hwp" };

        /// <summary>
        /// The clip history folder, %APPDATA%\CloudClipboard\history, created when missing.
        /// </summary>
        public static string getDefaultFolder()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CloudClipboard", "history");
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Short form of a long text: its first 300 characters, cut at the last whitespace among
        /// them if any, followed by "...". Shorter text is returned as it is.
        /// </summary>
        public static string makeDescription(string text)
        {
            if (text == null || text.Length <= DescriptionLength)
                return text;

            string head = text.Substring(0, DescriptionLength);
            int cut = head.LastIndexOfAny(new[] { ' ', '\t', '\r', '\n' });
            return (cut > 0 ? head.Substring(0, cut) : head) + "...";
        }

        public static bool isTypeHtml(string format) { return isKind(format, htmlFormats, null); }
        public static bool isTypeText(string format) { return isKind(format, textFormats, null); }
        public static bool isTypeImage(string format) { return isKind(format, imageFormats, null); }
        public static bool isTypeWord(string format) { return isKind(format, null, wordParts); }
        public static bool isTypeCell(string format) { return isKind(format, null, cellParts); }
        public static bool isTypeShow(string format) { return isKind(format, null, showParts); }
        public static bool isTypeHwp(string format) { return isKind(format, null, hwpParts); }

        /// <summary>
        /// True for every format kind the clips store.
        /// </summary>
        public static bool isTypeSupport(string format)
        {
            return isTypeHtml(format) || isTypeText(format) || isTypeImage(format) || isTypeWord(format)
                || isTypeCell(format) || isTypeShow(format) || isTypeHwp(format);
        }

        /// <summary>
        /// A standard format matches its exact name (names), ignoring case; an application's
        /// private format matches a part of its name (parts), and only when it is no standard one.
        /// </summary>
        private static bool isKind(string format, string[] names, string[] parts)
        {
            if (string.IsNullOrEmpty(format))
                return false;
            if (names != null)
                return names.Contains(format, StringComparer.OrdinalIgnoreCase);

            bool standard = htmlFormats.Concat(textFormats).Concat(imageFormats).Contains(format, StringComparer.OrdinalIgnoreCase);
            return !standard && parts.Any(part => format.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        public static bool IsNetworkAvailable()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// Saves the supported formats of data as a new clip folder in the history folder (one
        /// .dat file per format, description.txt, and thumbnail.png when thumbnail is set) and
        /// returns the clip read back, or null when data holds no supported format.
        /// </summary>
        public static ClipboardData SaveClipboardData(System.Windows.Forms.IDataObject data, Bitmap thumbnail)
        {
            var contents = new List<KeyValuePair<string, byte[]>>();
            foreach (string format in data.GetFormats().Where(isTypeSupport))
            {
                byte[] bytes = toBytes(data.GetData(format));
                if (bytes != null)
                    contents.Add(new KeyValuePair<string, byte[]>(format, bytes));
            }
            if (contents.Count == 0)
                return null;

            string root = getDefaultFolder();
            DateTime time = DateTime.UtcNow;
            string folder;
            while (Directory.Exists(folder = Path.Combine(root, time.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture))))
                time = time.AddMilliseconds(1);
            Directory.CreateDirectory(folder);

            foreach (var content in contents)
            {
                string name = new string(content.Key.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
                File.WriteAllBytes(Path.Combine(folder, name + FormatFileExtension), content.Value);
            }

            string text = (data.GetDataPresent(DataFormats.UnicodeText) ? data.GetData(DataFormats.UnicodeText) : null) as string
                ?? (data.GetDataPresent(DataFormats.Text) ? data.GetData(DataFormats.Text) : null) as string;
            File.WriteAllText(Path.Combine(folder, DescriptionFile), text ?? string.Join(", ", contents.Select(c => c.Key)), new UTF8Encoding(false));

            if (thumbnail != null)
                thumbnail.Save(Path.Combine(folder, ThumbnailFile), ImageFormat.Png);

            return ReadClipboardData(folder);
        }

        /// <summary>
        /// A format's value as file content: strings as UTF-8, streams as they are, images as PNG;
        /// null for other values.
        /// </summary>
        public static byte[] toBytes(object value)
        {
            if (value is string text)
                return Encoding.UTF8.GetBytes(text);
            if (value is MemoryStream stream)
                return stream.ToArray();
            if (value is Image image)
            {
                using (var png = new MemoryStream())
                {
                    image.Save(png, ImageFormat.Png);
                    return png.ToArray();
                }
            }
            return null;
        }

        /// <summary>
        /// Every clip in the history folder, newest first.
        /// </summary>
        public static List<ClipboardData> LoadClipboardData()
        {
            return Directory.GetDirectories(getDefaultFolder())
                .Select(ReadClipboardData)
                .OrderByDescending(clip => clip.id, StringComparer.Ordinal)
                .ToList();
        }

        /// <summary>
        /// Reads one clip folder back; types are the stored format names in file name order.
        /// </summary>
        private static ClipboardData ReadClipboardData(string folder)
        {
            string path = Path.GetFullPath(folder);
            string descriptionPath = Path.Combine(path, DescriptionFile);
            string thumbnailPath = Path.Combine(path, ThumbnailFile);
            return new ClipboardData
            {
                id = Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)),
                path = path,
                thumbnailpath = File.Exists(thumbnailPath) ? thumbnailPath : null,
                description = File.Exists(descriptionPath) ? File.ReadAllText(descriptionPath, Encoding.UTF8) : null,
                types = Directory.GetFiles(path, "*" + FormatFileExtension)
                    .Select(Path.GetFileNameWithoutExtension)
                    .OrderBy(name => name, StringComparer.Ordinal)
                    .ToList(),
            };
        }

        /// <summary>
        /// On a worker thread uploads every file of the clip folder and calls callback(result,
        /// true) once: 0 all stored, 1 cloud full, 2 failed, 9 server unreachable.
        /// </summary>
        public static void UploadClipboardData(CloudApi api, string folder, setClipboardResult callback)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                int result = upload(api, folder);
                callback?.Invoke(result, true);
            });
        }

        private static int upload(CloudApi api, string folder)
        {
            if (api == null || folder == null || !Directory.Exists(folder))
                return 2;
            try
            {
                string clipId = ReadClipboardData(folder).id;
                foreach (string file in Directory.GetFiles(folder))
                {
                    int status = (int)api.UploadFile(clipId, file);
                    if (status == 507)
                        return 1;
                    if (status < 200 || status > 299)
                        return 2;
                }
                return 0;
            }
            catch (WebException e) when (e.Status == WebExceptionStatus.ConnectFailure
                || e.Status == WebExceptionStatus.NameResolutionFailure
                || e.Status == WebExceptionStatus.ProxyNameResolutionFailure
                || e.Status == WebExceptionStatus.Timeout)
            {
                return 9;
            }
            catch (Exception)
            {
                return 2;
            }
        }
    }
}
