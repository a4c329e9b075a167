// Stand-in for the company's fetch relays: "/gotourl?url=" and "/gotourl2?url=" on the file server
// (Static_Config.WinServerSite) and "getHtml.php" on relay.example. They fetch the URL they are given
// through the stand-in's own handlers.
using System;
using System.Web;
using Newtonsoft.Json.Linq;

namespace WebStandIn
{
    public class Relay : IHostHandler
    {
        public bool Serves(string host, int port)
        {
            return host == "config.example" || host == "relay.example";
        }

        public Response Handle(Request request)
        {
            if (request.Path == "/gotourl" || request.Path == "/gotourl2")
            {
                return Fetch(request.Query["url"], "");
            }
            if (request.Path == "/getHtml.php")
            {
                var form = request.Form;
                Response r = Fetch(form["url"], form["headers"] ?? "");
                if (r.Status == 0) return Response.Text("False");
                return Response.Json(new JObject { { "html", System.Text.Encoding.UTF8.GetString(r.Body) }, { "http_code", r.Status } });
            }
            return null;
        }

        /// <summary>
        /// GET url from the handler of its host; headers are "Name:value" lines sent with it.
        /// </summary>
        public static Response Fetch(string url, string headers)
        {
            if (!Uri.TryCreate(url ?? "", UriKind.Absolute, out Uri uri)) return new Response { Status = 0 };
            var inner = new Request
            {
                Scheme = uri.Scheme,
                Host = uri.Host.ToLowerInvariant(),
                Port = uri.Port,
                Path = uri.AbsolutePath,
                Query = HttpUtility.ParseQueryString(uri.Query),
            };
            foreach (string line in headers.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int c = line.IndexOf(':');
                if (c > 0) inner.Headers[line.Substring(0, c).Trim()] = line.Substring(c + 1).Trim();
            }
            return Program.Dispatch(inner);
        }
    }
}
