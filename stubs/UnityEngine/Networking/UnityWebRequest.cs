// Stand-in for UnityEngine.Networking.UnityWebRequest over HttpClient: the request runs on a background task and completes on the frame loop; with no network (Application.internetReachability) it fails at once.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking {
    public class UnityWebRequestAsyncOperation : AsyncOperation {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class DownloadHandler : IDisposable {
        byte[] received;

        public bool isDone { get; private set; }

        public byte[] data => received;

        /// <summary>The received bytes as UTF-8; empty when nothing was received.</summary>
        public string text => received == null ? "" : Encoding.UTF8.GetString(received);

        internal void Receive(byte[] bytes) {
            received = bytes;
            isDone = true;
        }

        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    /// <summary>
    /// SendWebRequest starts the HTTP call on a background task; the frame loop (Engine.Updated) notices when it has
    /// finished and only then fills in the result and marks the operation done, so game code never sees it change
    /// mid-frame. timeout is in real seconds, as in Unity. A host that cannot be reached, or any host while
    /// Application.internetReachability is NotReachable, ends with ConnectionError.
    /// </summary>
    public class UnityWebRequest : IDisposable {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public const string kHttpVerbGET = "GET";

        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        static readonly List<UnityWebRequest> inFlight = new List<UnityWebRequest>();

        static UnityWebRequest() {
            Engine.Updated += CompleteFinished;
            Engine.Resetting += () => {
                foreach (var r in inFlight.ToArray()) r.cancel?.Cancel();
                inFlight.Clear();
            };
        }

        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> responseHeaders;
        Task<Outcome> task;
        CancellationTokenSource cancel;
        UnityWebRequestAsyncOperation operation;
        bool aborted;

        sealed class Outcome {
            public long code;
            public byte[] body;
            public Dictionary<string, string> headers;
            public string error;
        }

        public UnityWebRequest() { }

        public UnityWebRequest(string url) { this.url = url; }

        public UnityWebRequest(string url, string method) {
            this.url = url;
            this.method = method;
        }

        /// <summary>
        /// uploadHandler is ignored here, so no request body is ever sent; Unity sends the upload
        /// handler's data.
        /// </summary>
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, object uploadHandler) : this(url, method) {
            this.downloadHandler = downloadHandler;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        /// <summary>Seconds before the request is given up; 0 waits for ever.</summary>
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public bool isDone { get; private set; }
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;
        /// <summary>
        /// Progress jumps from 0 to 1, and downloadedBytes stays 0 until the request is done; Unity
        /// reports both as data arrives.
        /// </summary>
        public float downloadProgress => isDone ? 1f : 0f;
        public ulong downloadedBytes => (ulong)(downloadHandler?.data?.Length ?? 0);

        public void SetRequestHeader(string name, string value) {
            if (task != null) throw new InvalidOperationException("UnityWebRequest has already been sent and its request headers cannot be altered");
            requestHeaders[name] = value;
        }

        public string GetRequestHeader(string name) => requestHeaders.TryGetValue(name, out var v) ? v : null;

        /// <summary>Case-insensitive; null when the response has no such header.</summary>
        public string GetResponseHeader(string name) =>
            responseHeaders != null && responseHeaders.TryGetValue(name, out var v) ? v : null;

        public Dictionary<string, string> GetResponseHeaders() => responseHeaders == null ? null : new Dictionary<string, string>(responseHeaders);

        public UnityWebRequestAsyncOperation SendWebRequest() {
            if (task != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent again");
            operation = new UnityWebRequestAsyncOperation { webRequest = this };
            cancel = new CancellationTokenSource();
            if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            var message = BuildMessage();
            var token = cancel.Token;
            task = message == null || Application.internetReachability == NetworkReachability.NotReachable
                ? Task.FromResult(new Outcome { error = "Cannot connect to destination host" })
                : Task.Run(() => Send(message, token));
            inFlight.Add(this);
            return operation;
        }

        HttpRequestMessage BuildMessage() {
            // Only absolute http and https URLs are sent; any other URL, including the file: URLs
            // that Unity can read, ends as a ConnectionError.
            if (!Uri.TryCreate(url ?? "", UriKind.Absolute, out var uri) || (uri.Scheme != "http" && uri.Scheme != "https")) return null;
            var message = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), uri);
            foreach (var h in requestHeaders) message.Headers.TryAddWithoutValidation(h.Key, h.Value);
            return message;
        }

        static async Task<Outcome> Send(HttpRequestMessage message, CancellationToken token) {
            try {
                using (var response = await client.SendAsync(message, HttpCompletionOption.ResponseContentRead, token).ConfigureAwait(false)) {
                    var body = await response.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var h in response.Headers.Concat(response.Content.Headers)) headers[h.Key] = string.Join(", ", h.Value);
                    return new Outcome { code = (long)response.StatusCode, body = body, headers = headers };
                }
            }
            catch (OperationCanceledException) {
                return new Outcome { error = "Request timeout" };
            }
            catch (HttpRequestException e) {
                var socket = e.InnerException as SocketException;
                bool unresolved = socket != null && (socket.SocketErrorCode == SocketError.HostNotFound || socket.SocketErrorCode == SocketError.TryAgain || socket.SocketErrorCode == SocketError.NoData);
                return new Outcome { error = unresolved ? "Cannot resolve destination host" : "Cannot connect to destination host" };
            }
            catch (Exception) {
                return new Outcome { error = "Cannot connect to destination host" };
            }
        }

        static void CompleteFinished() {
            foreach (var request in inFlight.ToArray()) {
                if (!request.task.IsCompleted) continue;
                inFlight.Remove(request);
                request.Finish(request.task.Result);
            }
        }

        void Finish(Outcome outcome) {
            if (aborted) outcome = new Outcome { error = "Request aborted" };
            if (outcome.error != null) {
                result = Result.ConnectionError;
                error = outcome.error;
                responseCode = 0;
            }
            else {
                responseCode = outcome.code;
                responseHeaders = outcome.headers;
                downloadHandler?.Receive(outcome.body);
                result = responseCode >= 400 ? Result.ProtocolError : Result.Success;
                error = result == Result.ProtocolError ? "HTTP/1.1 " + responseCode + " " + ReasonPhrase(responseCode) : null;
            }
            isDone = true;
            operation.Complete();
        }

        static string ReasonPhrase(long code) {
            var name = Enum.GetName(typeof(System.Net.HttpStatusCode), (int)code);
            if (name == null) return "";
            var sb = new StringBuilder();
            foreach (char c in name) {
                if (char.IsUpper(c) && sb.Length > 0) sb.Append(' ');
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>Stops the request; it finishes with a ConnectionError on the next frame.</summary>
        public void Abort() {
            if (task == null || isDone) return;
            aborted = true;
            cancel.Cancel();
        }

        /// <summary>Cancels a request still in flight; its operation never completes.</summary>
        public void Dispose() {
            if (task != null && !isDone) {
                cancel.Cancel();
                inFlight.Remove(this);
            }
            downloadHandler?.Dispose();
        }
    }
}
