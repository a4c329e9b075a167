// Stand-in for the company's fetch relays: "/gotourl?url=" and "/gotourl2?url=" on the file server
// (Static_Config.WinServerSite) and "getHtml.php" on relay.example. They fetch the URL they are given
// through the stand-in's own handlers; a URL that does not parse gives getHtml.php's "False" and the
// gotourl relays' 400.
using System;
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
                return Fetch(request.Query["url"], "") ?? Response.Text("<html><body><h1>400 Bad Request</h1></body></html>", status: 400);
            }
            if (request.Path == "/getHtml.php")
            {
                var form = request.Form;
                Response r = Fetch(form["url"], form["headers"] ?? "");
                if (r == null) return Response.Text("False");
                return Response.Json(new JObject { { "html", System.Text.Encoding.UTF8.GetString(r.Body) }, { "http_code", r.Status } });
            }
            return null;
        }

        /// <summary>
        /// GET url from the handler of its host; headers are "Name:value" lines sent with it. Null when url
        /// does not parse as an absolute URL.
        /// </summary>
        public static Response Fetch(string url, string headers)
        {
            if (!Uri.TryCreate(url ?? "", UriKind.Absolute, out Uri uri)) return null;
            return Program.Dispatch(Request.Create("GET", uri.Host, uri.Port, uri.PathAndQuery, headers.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)));
        }
    }
}
