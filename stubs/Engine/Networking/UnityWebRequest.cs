// Stand-in for the Unity engine: UnityWebRequest (UnityEngine.Networking), doing real HTTP with HttpClient.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// An HTTP request. The request runs on the thread pool; its AsyncOperation completes at the end of a frame, on the
    /// frame loop's thread. The frame in which a request is sent waits for its answer (at most <see cref="timeout"/>
    /// seconds, 10 when unset), so a request sent in frame N is done when frame N ends, whatever the virtual clock.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";

        private const int DefaultTimeout = 10;

        private static readonly HttpClient _client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        private static readonly List<UnityWebRequest> _pending = new List<UnityWebRequest>();
        private static bool _hooked;

        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>();
        private readonly byte[] _body;
        private UnityWebRequestAsyncOperation _operation;
        private Task _task;
        private string _text;
        private long _code;
        private string _failure;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
            downloadHandler = new DownloadHandler();
        }

        private UnityWebRequest(string url, string method, byte[] body) : this(url, method)
        {
            _body = body;
        }

        public string url { get; set; }

        public string method { get; set; }

        /// <summary>Seconds before the request is given up as a network error; 0 means the default of 10.</summary>
        public int timeout { get; set; }

        public DownloadHandler downloadHandler { get; private set; }

        public long responseCode { get; private set; }

        public bool isDone { get; private set; }

        /// <summary>True when no answer came (refused, unreachable, timed out).</summary>
        public bool isNetworkError { get; private set; }

        /// <summary>True when the server answered with a status of 400 or more.</summary>
        public bool isHttpError
        {
            get { return responseCode >= 400; }
        }

        public string error { get; private set; }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET);
        }

        /// <summary>A PUT whose body is the string's UTF-8 bytes, sent as they are.</summary>
        public static UnityWebRequest Put(string uri, string bodyData)
        {
            return new UnityWebRequest(uri, kHttpVerbPUT, Encoding.UTF8.GetBytes(bodyData ?? string.Empty));
        }

        public void SetRequestHeader(string name, string value)
        {
            _headers[name] = value;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_operation != null)
                return _operation;
            _operation = new UnityWebRequestAsyncOperation(this);
            HttpRequestMessage message = BuildMessage();
            int seconds = timeout > 0 ? timeout : DefaultTimeout;
            _task = Task.Run(() => Run(message, seconds));
            if (!_hooked)
            {
                _hooked = true;
                EngineHost.FrameEnded += CompletePending;
            }
            _pending.Add(this);
            return _operation;
        }

        public void Dispose()
        {
        }

        private HttpRequestMessage BuildMessage()
        {
            HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), url);
            if (_body != null)
                message.Content = new ByteArrayContent(_body);
            foreach (KeyValuePair<string, string> header in _headers)
            {
                if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    if (message.Content != null)
                        message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(header.Value);
                }
                else
                {
                    message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            return message;
        }

        /// <summary>Runs on the thread pool: only fills the private fields that <see cref="Complete"/> publishes.</summary>
        private async Task Run(HttpRequestMessage message, int seconds)
        {
            try
            {
                using (System.Threading.CancellationTokenSource cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(seconds)))
                using (HttpResponseMessage response = await _client.SendAsync(message, cts.Token).ConfigureAwait(false))
                {
                    _code = (long)response.StatusCode;
                    _text = await response.Content.ReadAsStringAsync(cts.Token).ConfigureAwait(false);
                    if (_code >= 400)
                        _failure = "HTTP/1.1 " + _code + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                _code = 0;
                _text = string.Empty;
                _failure = e is OperationCanceledException ? "Request timeout" : "Cannot connect to destination host: " + e.Message;
            }
            finally
            {
                message.Dispose();
            }
        }

        /// <summary>At a frame's end: waits for the requests sent so far and completes their operations on this thread.</summary>
        private static void CompletePending()
        {
            if (_pending.Count == 0)
                return;
            foreach (UnityWebRequest request in _pending.ToArray())
            {
                int seconds = request.timeout > 0 ? request.timeout : DefaultTimeout;
                if (!request._task.Wait(TimeSpan.FromSeconds(seconds + 1)))
                    continue;
                _pending.Remove(request);
                request.Complete();
            }
        }

        private void Complete()
        {
            responseCode = _code;
            downloadHandler.text = _text ?? string.Empty;
            isNetworkError = _code == 0;
            error = _failure;
            isDone = true;
            _operation.Finish();
        }
    }

    /// <summary>The answer's body.</summary>
    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    /// <summary>What SendWebRequest returns: a coroutine can yield on it until the answer is in.</summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }

        public UnityWebRequest webRequest { get; private set; }
    }
}
