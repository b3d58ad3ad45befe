// Stand-in for UnityEngine.Networking.UnityWebRequest, its async operation and download handlers: real HTTP with
// System.Net.Http on a background task; the main loop sees the result once the operation's isDone is true.
// UNITY_HOST_MAP ("host=http://127.0.0.1:5080 other.host=...") sends a request for a mapped host to that base,
// keeping the path and query.
using System;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        readonly HttpRequestMessage m_Request;
        readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();

        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();
        public string url { get; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            m_Request = new HttpRequestMessage(new HttpMethod(method), MapHost(url));
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET");

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var r = new UnityWebRequest(uri, "POST");
            r.m_Request.Content = new ByteArrayContent(formData.data);
            r.m_Request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
            return r;
        }

        public static UnityWebRequest Put(string uri, byte[] bodyData)
        {
            var r = new UnityWebRequest(uri, "PUT");
            r.m_Request.Content = new ByteArrayContent(bodyData);
            return r;
        }

        /// <summary>The request's URL with its host swapped for the base UNITY_HOST_MAP gives it, if any.</summary>
        static string MapHost(string url)
        {
            var uri = new Uri(url);
            foreach (var pair in (Environment.GetEnvironmentVariable("UNITY_HOST_MAP") ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                if (eq < 0) continue;
                string host = pair.Substring(0, eq);
                if (string.Equals(host, uri.Host, StringComparison.OrdinalIgnoreCase) || string.Equals(host, uri.Authority, StringComparison.OrdinalIgnoreCase))
                    return pair.Substring(eq + 1).TrimEnd('/') + uri.PathAndQuery;
            }
            return url;
        }

        public void SetRequestHeader(string name, string value)
        {
            if (!m_Request.Headers.TryAddWithoutValidation(name, value) && m_Request.Content != null)
                m_Request.Content.Headers.TryAddWithoutValidation(name, value);
        }

        public UnityWebRequestAsyncOperation SendWebRequest() => new UnityWebRequestAsyncOperation(this, Task.Run(Send));

        /// <summary>Background part: the exchange itself; its outcome is applied on the main thread by Finish.</summary>
        async Task<(long code, byte[] body, string error)> Send()
        {
            var token = m_Cancel.Token;
            try
            {
                using var response = await Client.SendAsync(m_Request, token);
                var body = await response.Content.ReadAsByteArrayAsync(token);
                long code = (long)response.StatusCode;
                return (code, body, code >= 400 ? "HTTP/" + response.Version.ToString(2) + " " + code + " " + response.ReasonPhrase : null);
            }
            catch (Exception e)
            {
                return (0, null, token.IsCancellationRequested ? "Request aborted"
                    : (e as HttpRequestException)?.InnerException is SocketException s ? ConnectError(s) : e.Message);
            }
        }

        internal void Finish((long code, byte[] body, string error) r)
        {
            responseCode = r.code;
            error = r.error;
            isNetworkError = r.code == 0;
            isHttpError = r.code >= 400;
            downloadHandler.m_Data = r.body;
        }

        static string ConnectError(SocketException s) => s.SocketErrorCode switch
        {
            SocketError.ConnectionRefused => "Cannot connect to destination host",
            SocketError.HostNotFound or SocketError.NoData or SocketError.TryAgain => "Cannot resolve destination host",
            _ => s.Message,
        };

        /// <summary>Cancels the request if it is still pending.</summary>
        public void Dispose()
        {
            m_Cancel.Cancel();
            m_Request.Dispose();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; }

        readonly Task<(long, byte[], string)> m_Exchange;

        internal UnityWebRequestAsyncOperation(UnityWebRequest request, Task<(long, byte[], string)> exchange)
        {
            webRequest = request;
            m_Exchange = exchange;
        }

        /// <summary>On the main loop: once the exchange is over, the request takes its outcome and this is done.</summary>
        protected internal override void Poll()
        {
            if (!m_Exchange.IsCompleted) return;
            webRequest.Finish(m_Exchange.Result);
            isDone = true;
        }
    }

    /// <summary>Holds the response body (empty until the request is done).</summary>
    public class DownloadHandler
    {
        internal byte[] m_Data;

        public byte[] data => m_Data;
        public string text => m_Data == null ? "" : Encoding.UTF8.GetString(m_Data);
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D m_Texture;

        /// <summary>The body decoded as an image (decoded once, on first use).</summary>
        public Texture2D texture
        {
            get
            {
                if (m_Texture == null && m_Data != null)
                {
                    m_Texture = new Texture2D(2, 2);
                    m_Texture.LoadImage(m_Data);
                }
                return m_Texture;
            }
        }

        public static Texture2D GetContent(UnityWebRequest www) => ((DownloadHandlerTexture)www.downloadHandler).texture;
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture() };
    }
}
