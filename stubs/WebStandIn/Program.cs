// Stand-in web program for the servers the library calls and that cannot be reached here. It listens
// on 127.0.0.1 as an HTTP proxy: plain "GET http://host/..." requests and "CONNECT host:443" tunnels
// (TLS with a self-signed certificate) are answered by the handler for that host. It also listens on
// 127.0.0.1:19955 as the process manager. Handlers (IHostHandler, found by reflection) work on the data
// in catalogue.json; what they are sent to save is kept in memory for the next read.
// Usage: mono WebStandIn.exe <proxy port> <certificate.pfx> <pfx password>
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Newtonsoft.Json.Linq;

namespace WebStandIn
{
    /// <summary>
    /// One request as a handler sees it.
    /// </summary>
    public class Request
    {
        public string Method = "GET";
        /// <summary>
        /// Host name without port, lower case.
        /// </summary>
        public string Host = "";
        public int Port;
        /// <summary>
        /// Path without the query.
        /// </summary>
        public string Path = "/";
        public NameValueCollection Query = new NameValueCollection();
        public NameValueCollection Headers = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
        public string Body = "";

        /// <summary>
        /// A request for target (path and query) on host:port with "Name: value" header lines. Repeated '/'
        /// in the path are taken as one, as web servers take them.
        /// </summary>
        public static Request Create(string method, string host, int port, string target, IEnumerable<string> headerLines)
        {
            var request = new Request { Method = method, Host = host.ToLowerInvariant(), Port = port };
            foreach (string line in headerLines)
            {
                int c = line.IndexOf(':');
                if (c > 0) request.Headers[line.Substring(0, c).Trim()] = line.Substring(c + 1).Trim();
            }
            int q = target.IndexOf('?');
            request.Path = Regex.Replace(q >= 0 ? target.Substring(0, q) : target, "/{2,}", "/");
            request.Query = HttpUtility.ParseQueryString(q >= 0 ? target.Substring(q + 1) : "");
            return request;
        }

        /// <summary>
        /// The body read as a url-encoded form.
        /// </summary>
        public NameValueCollection Form => HttpUtility.ParseQueryString(Body);

        /// <summary>
        /// The body read as JSON; an empty object when it is not.
        /// </summary>
        public JObject Json
        {
            get
            {
                try { return JObject.Parse(Body); } catch { return new JObject(); }
            }
        }
    }

    public class Response
    {
        public int Status = 200;
        public string ContentType = "text/html; charset=utf-8";
        public byte[] Body = new byte[0];
        public NameValueCollection Headers = new NameValueCollection();

        public static Response Text(string text, string contentType = "text/html; charset=utf-8", int status = 200)
        {
            return new Response { Status = status, ContentType = contentType, Body = Encoding.UTF8.GetBytes(text) };
        }

        public static Response Json(JToken json)
        {
            return Text(json.ToString(Newtonsoft.Json.Formatting.None), "application/json; charset=utf-8");
        }

        public static Response NotFound()
        {
            return Text("<html><body><h1>404 Not Found</h1></body></html>", status: 404);
        }
    }

    /// <summary>
    /// A server the stand-in plays. Every class that implements it is started.
    /// </summary>
    public interface IHostHandler
    {
        /// <summary>
        /// Whether this handler answers the host (lower case, without port).
        /// </summary>
        bool Serves(string host, int port);
        /// <summary>
        /// The answer; null when this handler has nothing at that path (the next one is asked, else 404).
        /// </summary>
        Response Handle(Request request);
    }

    /// <summary>
    /// The data the handlers work on.
    /// </summary>
    public static class Catalogue
    {
        public static readonly JObject Data = JObject.Parse(File.ReadAllText(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalogue.json")));

        /// <summary>
        /// The objects of the array under name in owner; none when it is missing.
        /// </summary>
        public static IEnumerable<JObject> List(JToken owner, string name)
        {
            return (owner[name] as JArray ?? new JArray()).OfType<JObject>();
        }

        /// <summary>
        /// The objects of the catalogue's array under name; none when it is missing.
        /// </summary>
        public static IEnumerable<JObject> List(string name)
        {
            return List(Data, name);
        }

        /// <summary>
        /// The records whose "url" is on host and, when path is given, at that path.
        /// </summary>
        public static IEnumerable<JObject> WithUrl(IEnumerable<JObject> records, string host, string path = null)
        {
            return records.Where(r => Uri.TryCreate((string)r["url"], UriKind.Absolute, out Uri u) && u.Host == host && (path == null || u.AbsolutePath == path));
        }
    }

    public static class Program
    {
        private static readonly List<IHostHandler> handlers = new List<IHostHandler>();
        private static X509Certificate2 certificate;

        public static void Main(string[] args)
        {
            int proxyPort = int.Parse(args[0]);
            certificate = new X509Certificate2(args[1], args[2]);
            foreach (Type t in typeof(Program).Assembly.GetTypes().Where(t => typeof(IHostHandler).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract))
            {
                handlers.Add((IHostHandler)Activator.CreateInstance(t));
            }
            var listeners = new[] { proxyPort, 19955 }.Select(p => new TcpListener(IPAddress.Loopback, p)).ToList();
            foreach (var l in listeners)
            {
                l.Start();
                var listener = l;
                new Thread(() => Accept(listener)) { IsBackground = true }.Start();
            }
            Console.WriteLine("WebStandIn listening on 127.0.0.1:" + proxyPort + " and 127.0.0.1:19955");
            Thread.Sleep(Timeout.Infinite);
        }

        private static void Accept(TcpListener listener)
        {
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client, port)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client, int localPort)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    string[] head = ReadHead(stream);
                    if (head == null) return;
                    string[] first = head[0].Split(' ');
                    if (first[0] == "CONNECT")
                    {
                        string[] target = first[1].Split(':');
                        WriteAscii(stream, "HTTP/1.1 200 Connection established\r\n\r\n");
                        var ssl = new SslStream(stream, false);
                        ssl.AuthenticateAsServer(certificate, false, SslProtocols.Tls12, false);
                        string[] inner = ReadHead(ssl);
                        if (inner == null) return;
                        Answer(ssl, inner, target[0], target.Length > 1 ? int.Parse(target[1]) : 443);
                        ssl.Flush();
                        return;
                    }
                    if (first[1].StartsWith("http://"))
                    {
                        var uri = new Uri(first[1]);
                        head[0] = first[0] + " " + uri.PathAndQuery + " " + first[2];
                        Answer(stream, head, uri.Host, uri.Port);
                    }
                    else
                    {
                        Answer(stream, head, "127.0.0.1", localPort);
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("WebStandIn: " + ex.Message);
                }
            }
        }

        private static void Answer(Stream stream, string[] head, string host, int port)
        {
            string[] first = head[0].Split(' ');
            var request = Request.Create(first[0], host, port, first[1], head.Skip(1));
            int length = int.TryParse(request.Headers["Content-Length"], out int l) ? l : 0;
            byte[] body = new byte[length];
            for (int read = 0; read < length;)
            {
                int n = stream.Read(body, read, length - read);
                if (n <= 0) break;
                read += n;
            }
            request.Body = Encoding.UTF8.GetString(body);

            Response response = Dispatch(request);
            var sb = new StringBuilder();
            sb.Append("HTTP/1.1 " + response.Status + " " + Reason(response.Status) + "\r\n");
            sb.Append("Content-Type: " + response.ContentType + "\r\n");
            sb.Append("Content-Length: " + response.Body.Length + "\r\n");
            foreach (string key in response.Headers)
            {
                sb.Append(key + ": " + response.Headers[key] + "\r\n");
            }
            // Mono keeps a connection through a proxy open unless Proxy-Connection says otherwise.
            sb.Append("Connection: close\r\nProxy-Connection: close\r\n\r\n");
            WriteAscii(stream, sb.ToString());
            if (request.Method != "HEAD") stream.Write(response.Body, 0, response.Body.Length);
            stream.Flush();
        }

        /// <summary>
        /// The first answer of the handlers that serve the request's host; 404 when none answers.
        /// </summary>
        public static Response Dispatch(Request request)
        {
            try
            {
                return handlers.Where(h => h.Serves(request.Host, request.Port)).Select(h => h.Handle(request)).FirstOrDefault(r => r != null) ?? Response.NotFound();
            }
            catch (Exception ex)
            {
                return Response.Text(ex.ToString(), "text/plain", 500);
            }
        }

        private static string Reason(int status)
        {
            string reason = HttpWorkerRequest.GetStatusDescription(status);
            return reason.Length > 0 ? reason : "Status";
        }

        /// <summary>
        /// The request line and header lines, read up to the empty line.
        /// </summary>
        private static string[] ReadHead(Stream stream)
        {
            var bytes = new List<byte>();
            while (true)
            {
                int b = stream.ReadByte();
                if (b < 0) return null;
                bytes.Add((byte)b);
                int n = bytes.Count;
                if (n >= 4 && bytes[n - 4] == '\r' && bytes[n - 3] == '\n' && bytes[n - 2] == '\r' && bytes[n - 1] == '\n') break;
            }
            return Encoding.UTF8.GetString(bytes.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static void WriteAscii(Stream stream, string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            stream.Write(data, 0, data.Length);
        }
    }
}
