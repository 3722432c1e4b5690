/*
 * Runs a minimal HTTP server for tests. The listener binds port 0, so the OS picks a free port,
 * and the constructor starts a background accept loop. Each connection is served on its own task:
 * it parses the head, answers 100 Continue when asked, reads a Content-Length body, queues the
 * request and replies with the current Status. Tests take requests off the queue with Next or
 * NextEvent, which block for up to 10 seconds. Dispose stops the listener, which makes the blocked
 * accept throw and ends the loop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Almelio.Tests.Reporting
{
    /// <summary>
    /// A small HTTP server on 127.0.0.1 with a free port: it records each request (also when it is sent to it as a
    /// proxy) and answers every one with the status set in Status, one request per connection.
    /// </summary>
    public sealed class LoopbackServer : IDisposable
    {
        public class Request
        {
            public string Method;
            public string Target;
            public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public string Body;
            /// <summary>
            /// The body is parsed on every access, and the parse throws if the body is not JSON.
            /// </summary>
            public JObject Json { get { return JObject.Parse(Body); } }
        }

        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// The serving tasks add requests here, and the test thread blocks on it in Next.
        /// </summary>
        private readonly BlockingCollection<Request> _requests = new BlockingCollection<Request>();
        /// <summary>
        /// Status is read when each response is written, so a change applies to requests that
        /// arrive after it.
        /// </summary>
        public int Status = 200;

        public LoopbackServer()
        {
            _listener.Start();
            Task.Run(() => AcceptLoop());
        }

        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }
        public string Url { get { return "http://127.0.0.1:" + Port + "/"; } }

        /// <summary>
        /// The next request that matches, waiting at most 10 seconds; requests that do not match are skipped.
        /// </summary>
        public Request Next(Func<Request, bool> match = null)
        {
            Request request;
            var until = DateTime.Now.AddSeconds(10);
            // The time left is computed again on every pass and clamped at zero, since a negative
            // timeout other than infinite makes TryTake throw. Requests that do not match are
            // taken off the queue and lost.
            while (_requests.TryTake(out request, until - DateTime.Now > TimeSpan.Zero ? until - DateTime.Now : TimeSpan.Zero))
                if (match == null || match(request))
                    return request;
            throw new TimeoutException("no matching request reached the server");
        }

        /// <summary>
        /// The next request whose JSON body has this event name.
        /// </summary>
        public Request NextEvent(string name)
        {
            // The StartsWith check keeps form bodies, such as the pixel post, from being parsed as
            // JSON and throwing.
            return Next(r => r.Body.StartsWith("{") && (string)r.Json["event"] == name);
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch { return; }
                Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                var request = new Request();
                // The head is split into lines at CRLF. The first line is "METHOD target version",
                // where target is a path, an absolute URL for a proxied request, or host:port for
                // CONNECT.
                var head = ReadHead(stream).Split(new[] { "\r\n" }, StringSplitOptions.None);
                var first = head[0].Split(' ');
                request.Method = first[0];
                request.Target = first[1];
                for (var i = 1; i < head.Length; i++)
                {
                    var colon = head[i].IndexOf(':');
                    // A colon at position 0 or no colon at all means the line has no header name,
                    // so it is skipped.
                    if (colon > 0)
                        request.Headers[head[i].Substring(0, colon).Trim()] = head[i].Substring(colon + 1).Trim();
                }
                if (request.Headers.ContainsKey("Expect"))
                    Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                var length = request.Headers.ContainsKey("Content-Length") ? int.Parse(request.Headers["Content-Length"]) : 0;
                var body = new byte[length];
                // Read may return fewer bytes than asked, so the loop keeps reading until
                // Content-Length bytes have arrived.
                for (var read = 0; read < length;)
                    read += stream.Read(body, read, length - read);
                request.Body = Encoding.UTF8.GetString(body);
                // The request is queued before the response is written, so it is already visible
                // to Next by the time the client has its status.
                _requests.Add(request);
                // An empty body and Connection: close tell the client to read nothing more and not
                // reuse the socket, which keeps it to one request per connection.
                Write(stream, "HTTP/1.1 " + Status + " Status\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
            }
        }

        private static string ReadHead(Stream stream)
        {
            var head = new StringBuilder();
            // The head is read one byte at a time up to the blank line, so no body bytes are taken
            // from the stream. It also stops if the stream ends first.
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                var b = stream.ReadByte();
                if (b < 0)
                    break;
                head.Append((char)b);
            }
            // TrimEnd drops the closing CRLFs, so splitting the head gives no empty trailing
            // lines.
            return head.ToString().TrimEnd();
        }

        private static void Write(Stream stream, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            // Stopping the listener closes the socket, and that is what ends AcceptLoop.
            _listener.Stop();
        }
    }
}
