// Stand-in for the cloud and sign-in service: a small HTTP server with a sign-in page,
// session checks and clip storage under a data folder with a quota.
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace Elderix
{
    /// <summary>
    /// Serves GET login, GET api/session and PUT api/clips/&lt;clip id&gt;/&lt;file&gt; under
    /// the prefix, one request at a time.
    /// </summary>
    public class ElderixServer
    {
        private readonly string prefix;
        private readonly string dataFolder;
        private readonly long quotaBytes;
        /// <summary>Issued session ids and their accounts.</summary>
        private readonly ConcurrentDictionary<string, string> sessions = new ConcurrentDictionary<string, string>();
        private HttpListener listener;

        public ElderixServer(string prefix, string dataFolder, long quotaBytes)
        {
            this.prefix = prefix.EndsWith("/") ? prefix : prefix + "/";
            this.dataFolder = dataFolder;
            this.quotaBytes = quotaBytes;
        }

        public void Start()
        {
            Directory.CreateDirectory(dataFolder);
            listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            HttpListener current = listener;
            new Thread(() => Serve(current)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Stops listening; the sessions are kept for a later Start.
        /// </summary>
        public void Stop()
        {
            listener?.Close();
            listener = null;
        }

        private void Serve(HttpListener current)
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = current.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Handle(context.Request, context.Response);
                }
                catch (Exception)
                {
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        private void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            string[] url = request.RawUrl.Split(new[] { '?' }, 2);
            NameValueCollection query = request.QueryString;
            string basePath = new Uri(prefix).AbsolutePath;
            string[] parts = url[0].StartsWith(basePath)
                ? url[0].Substring(basePath.Length).Split('/').Select(Uri.UnescapeDataString).ToArray()
                : new string[0];
            string route = request.HttpMethod + " " + string.Join("/", parts.Take(2));

            if (route == "GET login" && parts.Length == 1)
            {
                string account = (query["account"] ?? "").Trim();
                if (!query.AllKeys.Contains("account") || !IsSafeName(account))
                {
                    SendPage(response, query.AllKeys.Contains("account") ? "Please enter an account name (no '..', '/' or '\\')." : null);
                    return;
                }
                string sid = Guid.NewGuid().ToString("N");
                sessions[sid] = account;
                // A page that sends the browser on to the callback itself, so that the program's
                // browser sees the navigation to it.
                string callback = WebUtility.HtmlEncode("elderix://login?sid=" + sid + "&account_type=elderix&server_url="
                    + Uri.EscapeDataString(prefix) + "&provider=elderix");
                SendHtml(response, "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><meta http-equiv=\"refresh\" content=\"0; url="
                    + callback + "\"><title>Signed in</title></head><body><p><a href=\"" + callback + "\">Continue</a></p></body></html>");
            }
            else if (route == "GET api/session" && parts.Length == 2)
            {
                response.StatusCode = sessions.ContainsKey(query["sid"] ?? "") ? 200 : 401;
            }
            else if (route == "PUT api/clips" && parts.Length == 4)
            {
                response.StatusCode = Store(query["sid"] ?? "", parts[2], parts[3], request.InputStream);
            }
            else
            {
                response.StatusCode = 404;
            }
        }

        /// <summary>
        /// Stores a clip file under the session's account; returns the status code.
        /// </summary>
        private int Store(string sid, string clipId, string fileName, Stream input)
        {
            byte[] body;
            using (var buffer = new MemoryStream())
            {
                input.CopyTo(buffer);
                body = buffer.ToArray();
            }
            if (!IsSafeName(clipId) || !IsSafeName(fileName))
                return 400;
            if (!sessions.TryGetValue(sid, out string account))
                return 401;

            string folder = Path.Combine(dataFolder, account, clipId);
            string path = Path.Combine(folder, fileName);
            long stored = new DirectoryInfo(dataFolder).GetFiles("*", SearchOption.AllDirectories).Sum(file => file.Length);
            long replaced = File.Exists(path) ? new FileInfo(path).Length : 0;
            if (stored - replaced + body.Length > quotaBytes)
                return 507;

            Directory.CreateDirectory(folder);
            File.WriteAllBytes(path, body);
            return 200;
        }

        private static bool IsSafeName(string name)
        {
            return !string.IsNullOrEmpty(name) && !name.Contains("..") && name.IndexOfAny(new[] { '/', '\\' }) < 0;
        }

        private static void SendPage(HttpListenerResponse response, string message)
        {
            string html = "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Sign in</title></head><body>"
                + "<h1>Sign in</h1>"
                + (message == null ? "" : "<p>" + WebUtility.HtmlEncode(message) + "</p>")
                + "<form method=\"get\" action=\"login\"><label>Account <input name=\"account\"></label> "
                + "<button type=\"submit\">Sign in</button></form></body></html>";
            SendHtml(response, html);
        }

        private static void SendHtml(HttpListenerResponse response, string html)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(html);
            response.StatusCode = 200;
            response.ContentType = "text/html; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
