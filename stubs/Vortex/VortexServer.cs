// Stand-in for the Vortex cross-promotion server: a small HTTP server on 127.0.0.1 that serves the config and the ad files from a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Vortex {
    /// <summary>
    /// GET /configs answers the folder's config.json, with "{server}" replaced by the server's own
    /// address, and an ETag; a request whose If-None-Match holds that ETag gets 304. GET /ads/{id}
    /// answers the file ads/{id}. Every request's path and query is recorded.
    /// </summary>
    public sealed class VortexServer : IDisposable {
        /// <summary>
        /// Serves a folder's files over HTTP on a loopback port found by briefly opening a
        /// TcpListener on port 0. A background thread takes requests until Dispose closes the
        /// listener, logs each path and query under a lock for Requests, and answers with the
        /// config and its ETag, an ad file or 404.
        /// </summary>
        readonly string folder;
        readonly HttpListener listener = new HttpListener();
        readonly List<string> requests = new List<string>();

        public string BaseUrl { get; }
        public string ConfigUrl => BaseUrl + "configs";

        public VortexServer(string folder) {
            this.folder = folder;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string[] Requests {
            get { lock (requests) return requests.ToArray(); }
        }

        void Serve() {
            while (listener.IsListening) {
                HttpListenerContext context;
                try {
                    context = listener.GetContext();
                }
                catch (Exception) {
                    return;
                }
                try {
                    Answer(context);
                }
                catch (Exception) {
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        void Answer(HttpListenerContext context) {
            var url = context.Request.Url;
            lock (requests) requests.Add(url.PathAndQuery);
            var response = context.Response;
            string path = url.AbsolutePath.Trim('/');
            if (path == "configs") {
                var body = Encoding.UTF8.GetBytes(File.ReadAllText(Path.Combine(folder, "config.json")).Replace("{server}", BaseUrl));
                string etag = "\"" + Convert.ToHexString(SHA1.HashData(body)) + "\"";
                response.AddHeader("ETag", etag);
                if (context.Request.Headers["If-None-Match"] == etag) {
                    response.StatusCode = 304;
                    return;
                }
                Write(response, body);
            }
            else if (path.StartsWith("ads/") && File.Exists(Path.Combine(folder, "ads", Path.GetFileName(path)))) {
                Write(response, File.ReadAllBytes(Path.Combine(folder, "ads", Path.GetFileName(path))));
            }
            else {
                response.StatusCode = 404;
            }
        }

        static void Write(HttpListenerResponse response, byte[] body) {
            response.StatusCode = 200;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }

        public void Dispose() {
            listener.Close();
        }
    }
}
