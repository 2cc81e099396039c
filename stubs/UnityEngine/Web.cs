// Stand-in for Unity's web requests (UnityEngine.Networking) and the ad service (UnityEngine.Advertisements),
// written for this project. Requests are real HTTP through HttpClient, which honours http_proxy and
// HttpClient.DefaultProxy, and finish before the next frame. The ad service is always ready and a shown ad
// finishes at once.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;

namespace UnityEngine.Networking
{
    public class UploadHandler
    {
        internal byte[] data;
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) => this.data = data;
    }

    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Unity's timeout is set on each request and defaults to none. Here one shared span, five
        /// seconds unless reassigned, bounds every request sent.
        /// </summary>
        public static TimeSpan Timeout = TimeSpan.FromSeconds(5);

        private readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        public string url, method;
        public UploadHandler uploadHandler;
        public DownloadHandler downloadHandler;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public long responseCode { get; private set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public static string EscapeURL(string s) => Uri.EscapeDataString(s);

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        public AsyncOperation SendWebRequest()
        {
            try
            {
                using var client = new HttpClient { Timeout = Timeout };
                var request = new HttpRequestMessage(new HttpMethod(method), url);
                if (uploadHandler != null)
                    request.Content = new ByteArrayContent(uploadHandler.data);
                foreach (var header in headers)
                    if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                        request.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
                using var response = client.Send(request);
                responseCode = (long)response.StatusCode;
                isHttpError = responseCode >= 400;
                if (downloadHandler != null)
                    downloadHandler.text = Encoding.UTF8.GetString(response.Content.ReadAsByteArrayAsync().Result);
            }
            catch (Exception)
            {
                isNetworkError = true;
            }
            return new AsyncOperation { isDone = true };
        }

        /// <summary>Nothing native to release here; the HTTP client and response are disposed in SendWebRequest.</summary>
        public void Dispose()
        {
        }
    }
}

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished,
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static bool IsReady(string placementId = null) => true;

        public static void Show(string placementId, ShowOptions options)
        {
            Engine.Print("[ad] " + placementId + " shown");
            options?.resultCallback?.Invoke(ShowResult.Finished);
        }
    }
}
