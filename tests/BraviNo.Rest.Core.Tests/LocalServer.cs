/*
 * Serves one request per TCP connection. Accept loops on the listener and hands each client to
 * Serve on its own task. Serve reads the header block, parses the request line and headers, reads
 * Content-Length body bytes, records the request and writes Respond's answer with Connection:
 * close. Requests is a concurrent queue because connections are served in parallel; Last reads its
 * tail. Port 0 lets the OS pick a free port, read back through Port and Url, and Dispose stops the
 * listener, which ends the accept loop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace BraviNo.Rest.Core.Tests
{
    /// <summary>
    /// A small HTTP/1.1 server on 127.0.0.1 that records each request and answers it through
    /// Respond. As a proxy it sees the absolute address in the request line.
    /// </summary>
    sealed class LocalServer : IDisposable
    {
        public sealed class Request
        {
            public string Method, Target, Body;
            public byte[] RawBody;
            /// <summary>
            /// Lookups ignore case, so any casing the client used is found; a repeated header keeps
            /// only its last value.
            /// </summary>
            public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        public readonly ConcurrentQueue<Request> Requests = new ConcurrentQueue<Request>();
        /// <summary>
        /// Runs on the serving task, so a test may block in it to act as a slow server; tests
        /// replace it before making calls.
        /// </summary>
        public Func<Request, (int status, string body, string[] headers)> Respond = r => (200, "hello", new string[0]);

        public LocalServer()
        {
            listener.Start();
            // The listener starts first so Port is known at once; accepting runs in the background
            // so the constructor returns immediately.
            Task.Run(Accept);
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;
        public Uri Url(string path) => new Uri($"http://127.0.0.1:{Port}{path}");
        /// <summary>
        /// Enumerable.Last throws when no request has arrived yet.
        /// </summary>
        public Request Last => Requests.Last();

        async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                // Not awaited, so a slow Respond does not hold up other connections.
                _ = Task.Run(() => Serve(client));
            }
        }

        void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                var head = new StringBuilder();
                // Reads one byte at a time so nothing past the blank line is consumed before the
                // body read; each byte is taken as one char.
                while (!head.ToString().EndsWith("\r\n\r\n"))
                {
                    var b = stream.ReadByte();
                    // A client that closes early is dropped without being recorded.
                    if (b < 0) return;
                    head.Append((char)b);
                }
                // Dropping empty entries removes the blank lines that end the header block.
                var lines = head.ToString().Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
                var first = lines[0].Split(' ');
                var req = new Request { Method = first[0], Target = first[1] };
                foreach (var line in lines.Skip(1))
                {
                    var i = line.IndexOf(':');
                    // Splits at the first colon only, so values that contain colons stay whole.
                    req.Headers[line.Substring(0, i)] = line.Substring(i + 1).Trim();
                }
                // A client sending Expect: 100-continue waits for this interim reply before
                // sending its body, so without it the body read would stall.
                if (req.Headers.TryGetValue("Expect", out var expect) && expect.Contains("100"))
                {
                    var cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                    stream.Write(cont, 0, cont.Length);
                }
                // Without Content-Length the body is taken as empty.
                var length = req.Headers.TryGetValue("Content-Length", out var l) ? int.Parse(l) : 0;
                req.RawBody = new byte[length];
                for (int read = 0; read < length;)
                {
                    var n = stream.Read(req.RawBody, read, length - read);
                    // Stops if the connection closes, leaving the rest of RawBody as zero bytes.
                    if (n <= 0) break;
                    read += n;
                }
                req.Body = Encoding.UTF8.GetString(req.RawBody);
                // Recorded before answering, so it is already in Requests when the client gets its
                // response.
                Requests.Enqueue(req);

                var (status, body, headers) = Respond(req);
                var bytes = Encoding.UTF8.GetBytes(body);
                // The reason phrase is the HttpStatusCode member name: 404 prints "NotFound", and
                // a code without a member prints its number.
                var answer = new StringBuilder($"HTTP/1.1 {status} {(HttpStatusCode)status}\r\n");
                // The check is case-sensitive on the "Content-Type:" prefix; if it finds nothing,
                // a plain-text default is added.
                if (!headers.Any(h => h.StartsWith("Content-Type:"))) answer.Append("Content-Type: text/plain; charset=utf-8\r\n");
                // Content-Length counts UTF-8 bytes, not characters: "é" adds 2.
                answer.Append($"Content-Length: {bytes.Length}\r\nConnection: close\r\n");
                foreach (var h in headers) answer.Append(h).Append("\r\n");
                answer.Append("\r\n");
                var top = Encoding.ASCII.GetBytes(answer.ToString());
                stream.Write(top, 0, top.Length);
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        public void Dispose() => listener.Stop();
    }
}
