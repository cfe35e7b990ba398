using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Net;
using System.Threading;
using CloudClipboardLib.Services;

namespace CloudClipboardLib
{
    /// <summary>
    /// Sign-in with the cloud service and the signed-in session.
    /// </summary>
    public static class CloudUtils
    {
        private static volatile CloudApi signedInApi;

        /// <summary>
        /// The cloud server address from the appSettings key ElderixServerUrl, ending with "/".
        /// </summary>
        public static string getElderixServerUrl()
        {
            string url = ConfigurationManager.AppSettings["ElderixServerUrl"] ?? "";
            return url.EndsWith("/") ? url : url + "/";
        }

        /// <summary>
        /// The sign-in page address.
        /// </summary>
        public static string getElderixLoginUrl()
        {
            return getElderixServerUrl() + "login";
        }

        /// <summary>
        /// The decoded query parameters of a URI such as the sign-in callback address. (System.Web's
        /// parser is not used: under Mono it replaces the program's settings with a web site's.)
        /// </summary>
        public static NameValueCollection GetQueryStringParameters(Uri uri)
        {
            NameValueCollection parameters = new NameValueCollection();
            foreach (string pair in uri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split(new[] { '=' }, 2);
                parameters.Add(WebUtility.UrlDecode(parts[0]), parts.Length > 1 ? WebUtility.UrlDecode(parts[1]) : "");
            }
            return parameters;
        }

        /// <summary>
        /// On a worker thread asks the server whether the session is valid. On success the session
        /// is kept for getElderixApi; otherwise (invalid, unreachable, any error) it is cleared.
        /// accountType is the kind of account the sign-in page reported; the session alone is
        /// checked. callback may be null.
        /// </summary>
        public static void logIn(string sid, string accountType, loginCompleted callback)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                CloudApi api = new CloudApi(getElderixServerUrl(), sid);
                bool valid;
                try
                {
                    valid = api.IsSessionValid();
                }
                catch (Exception)
                {
                    valid = false;
                }
                signedInApi = valid ? api : null;
                callback?.Invoke(valid);
            });
        }

        /// <summary>
        /// The signed-in session, or null.
        /// </summary>
        public static CloudApi getElderixApi()
        {
            return signedInApi;
        }
    }
}
