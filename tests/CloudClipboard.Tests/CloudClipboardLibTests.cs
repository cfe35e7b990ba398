using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using CloudClipboardLib;
using CloudClipboardLib.clipboard;
using CloudClipboardLib.Services;
using Elderix;
using Xunit;

namespace CloudClipboard.Tests
{
    /// <summary>
    /// Uses the real history folder: Mono re-reads the program's settings file on a web request,
    /// and loses it when the per-user folder has moved meanwhile. The clips made here are removed.
    /// </summary>
    public class CloudClipboardLibTests : IDisposable
    {
        private readonly string serverUrl = CloudUtils.getElderixServerUrl();
        private readonly string serverData = Path.Combine(Path.GetTempPath(), "cc-server-" + Guid.NewGuid().ToString("N"));
        private readonly string appFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CloudClipboard");
        private readonly bool appFolderExisted;
        private readonly List<string> clips = new List<string>();
        private ElderixServer server;

        public CloudClipboardLibTests()
        {
            appFolderExisted = Directory.Exists(appFolder);
        }

        public void Dispose()
        {
            if (server != null)
                server.Stop();
            if (Directory.Exists(serverData))
                Directory.Delete(serverData, true);
            foreach (string clip in clips)
                Directory.Delete(clip, true);
            if (!appFolderExisted && Directory.Exists(appFolder))
                Directory.Delete(appFolder, true);
        }

        private void StartServer(long quota)
        {
            server = new ElderixServer(serverUrl, serverData, quota);
            server.Start();
        }

        /// <summary>
        /// Signs in on the server's page and takes the session id from the callback address that
        /// the answer's refresh sends the browser on to, as the sign-in view does.
        /// </summary>
        private string SignIn()
        {
            string page;
            using (WebClient client = new WebClient())
                page = client.DownloadString(serverUrl + "login?account=tester");
            string callback = Regex.Match(page, "http-equiv=\"refresh\" content=\"0; url=([^\"]*)\"").Groups[1].Value;
            Assert.Contains("<a href=\"" + callback + "\">", page);
            return CloudUtils.GetQueryStringParameters(new Uri(WebUtility.HtmlDecode(callback)))["sid"];
        }

        private static bool LogIn(string sid)
        {
            bool result = false;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                CloudUtils.logIn(sid, "elderix", ok => { result = ok; done.Set(); });
                Assert.True(done.WaitOne(10000));
            }
            return result;
        }

        private static int Upload(CloudApi api, string folder)
        {
            int result = -1;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                CloudClipboardUtils.UploadClipboardData(api, folder, (code, sync) => { Assert.True(sync); result = code; done.Set(); });
                Assert.True(done.WaitOne(10000));
            }
            return result;
        }

        private ClipboardData Save(DataObject data, Bitmap thumbnail)
        {
            ClipboardData clip = CloudClipboardUtils.SaveClipboardData(data, thumbnail);
            if (clip != null)
                clips.Add(clip.path);
            return clip;
        }

        private ClipboardData SaveText(string text)
        {
            DataObject data = new DataObject();
            data.SetData(DataFormats.UnicodeText, false, text);
            return Save(data, null);
        }

        [Fact]
        public void FormatNamesAreSortedIntoKinds()
        {
            Assert.True(CloudClipboardUtils.isTypeHtml("HTML Format"));
            Assert.True(CloudClipboardUtils.isTypeText("UnicodeText"));
            Assert.True(CloudClipboardUtils.isTypeText("Rich Text Format"));
            Assert.True(CloudClipboardUtils.isTypeImage("Bitmap"));
            Assert.True(CloudClipboardUtils.isTypeWord("Word.Document.8"));
            Assert.True(CloudClipboardUtils.isTypeCell("Biff8"));
            Assert.True(CloudClipboardUtils.isTypeShow("Show Shapes"));
            Assert.True(CloudClipboardUtils.isTypeHwp("HWP Document"));
            Assert.False(CloudClipboardUtils.isTypeWord("Text"));
            Assert.False(CloudClipboardUtils.isTypeSupport("FileDrop"));
            Assert.False(CloudClipboardUtils.isTypeSupport(null));
        }

        [Fact]
        public void LongTextIsShortenedAtAWordBreak()
        {
            string text = string.Join(" ", Enumerable.Repeat("word", 100));
            string description = CloudClipboardUtils.makeDescription(text);

            Assert.EndsWith("word...", description);
            Assert.True(description.Length <= 303);
            Assert.Equal("short text", CloudClipboardUtils.makeDescription("short text"));
        }

        [Fact]
        public void ClipFolderIsReadBackNewestFirst()
        {
            DataObject data = new DataObject();
            data.SetData(DataFormats.UnicodeText, false, "copied text");
            data.SetData(DataFormats.Bitmap, false, new Bitmap(8, 8));
            ClipboardData saved;
            using (Bitmap thumbnail = new Bitmap(4, 4))
                saved = Save(data, thumbnail);
            ClipboardData newer = SaveText("newer");

            Assert.Equal(Path.GetFileName(saved.path), saved.id);
            Assert.Equal("copied text", saved.description);
            Assert.True(File.Exists(saved.thumbnailpath));
            Assert.Contains("UnicodeText", saved.types);
            Assert.Contains("Bitmap", saved.types);
            Assert.Null(newer.thumbnailpath);
            Assert.Equal(new[] { newer.id, saved.id }, CloudClipboardUtils.LoadClipboardData().Take(2).Select(clip => clip.id));

            DataObject unsupported = new DataObject();
            unsupported.SetData("Custom", false, "x");
            Assert.Null(Save(unsupported, null));
        }

        [Fact]
        public void LogInKeepsOnlyASessionTheServerIssued()
        {
            StartServer(1024 * 1024);
            string sid = SignIn();

            Assert.True(LogIn(sid));
            Assert.Equal(sid, CloudUtils.getElderixApi().Sid);

            Assert.False(LogIn("unknown"));
            Assert.Null(CloudUtils.getElderixApi());

            server.Stop();
            Assert.False(LogIn(sid));
        }

        [Fact]
        public void UploadReportsStoredFullFailedAndNoNetwork()
        {
            ClipboardData clip = SaveText("upload me");
            long clipSize = Directory.GetFiles(clip.path).Sum(file => new FileInfo(file).Length);
            StartServer(clipSize);
            CloudApi api = new CloudApi(serverUrl, SignIn());

            Assert.Equal(0, Upload(api, clip.path));
            foreach (string file in Directory.GetFiles(clip.path))
                Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(serverData, "tester", clip.id, Path.GetFileName(file))));

            Assert.Equal(1, Upload(api, SaveText("no room left").path));
            Assert.Equal(2, Upload(new CloudApi(serverUrl, "unknown"), clip.path));

            server.Stop();
            Assert.Equal(9, Upload(api, clip.path));
        }
    }
}
