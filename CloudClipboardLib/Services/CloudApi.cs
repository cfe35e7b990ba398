using System;
using System.IO;
using System.Net;

namespace CloudClipboardLib.Services
{
    /// <summary>
    /// HTTP client of the cloud server for one signed-in session.
    /// </summary>
    public class CloudApi
    {
        public CloudApi(string serverUrl, string sid)
        {
            ServerUrl = serverUrl.EndsWith("/") ? serverUrl : serverUrl + "/";
            Sid = sid;
        }

        /// <summary>Server address, ending with "/".</summary>
        private string ServerUrl { get; }

        /// <summary>Session id issued by the sign-in page.</summary>
        public string Sid { get; }

        /// <summary>
        /// True when the server knows the session (200), false otherwise (401). A WebException
        /// without a response (server unreachable) propagates.
        /// </summary>
        public bool IsSessionValid()
        {
            return Send("GET", "api/session", null) == HttpStatusCode.OK;
        }

        /// <summary>
        /// Stores the file under the clip on the server and returns the server's status code
        /// (507 when the cloud is full). Connection failures propagate as WebException.
        /// </summary>
        public HttpStatusCode UploadFile(string clipId, string filePath)
        {
            string path = "api/clips/" + Uri.EscapeDataString(clipId) + "/" + Uri.EscapeDataString(Path.GetFileName(filePath));
            return Send("PUT", path, File.ReadAllBytes(filePath));
        }

        /// <summary>
        /// Sends one request with the session id and returns the status code, error codes included.
        /// </summary>
        private HttpStatusCode Send(string method, string path, byte[] body)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerUrl + path + "?sid=" + Uri.EscapeDataString(Sid ?? ""));
            request.Method = method;
            if (body != null)
            {
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    return response.StatusCode;
                }
            }
            catch (WebException e) when (e.Response is HttpWebResponse response)
            {
                using (response)
                {
                    return response.StatusCode;
                }
            }
        }
    }
}
