// Stand-in for the foreign APK and mod sites that src/Interface/TargetGet reads: liteapks.com,
// getmodsapk.com, gamekillerapp.com, androeed.store, inmodapk.com (AppMagicmodapk), 5play.org and
// apkcombo.com's search (fetched through the gotourl2 relay). Each renders its search page from the
// catalogue "apps" whose name holds the keyword, the app page by its slug, and the download pages
// that lead to the file link, in the markup its store class reads.
using System.Linq;
using System.Web;
using Newtonsoft.Json.Linq;
using static WebStandIn.Apps;

namespace WebStandIn
{
    public class Liteapks : IHostHandler
    {
        public bool Serves(string host, int port) => host == "liteapks.com";

        public Response Handle(Request r)
        {
            if (r.Path == "/" && r.Query["s"] != null)
            {
                return Page(Find(r.Query["s"]), a => "<a class=\"archive-post\" href=\"https://liteapks.com/" + H(a, "slug") + ".html\"><img src=\"" + H(a, "icon") + "\"><h3>" + H(a, "name") + "</h3>" +
                    "<div class=\"archive-post-version\">" + H(a, "version") + "</div><div class=\"archive-post-size\">" + SizeText(a) + "</div></a>", "<div class=\"archive\">", "</div>");
            }
            if (r.Path.StartsWith("/download/"))
            {
                JObject d = By("slug", r.Path.Substring(10));
                return d == null ? Response.NotFound() : Page("<a id=\"download-link\" href=\"https://dl.liteapks.com/" + H(d, "slug") + ".apk\">Download</a>");
            }
            JObject b = r.Path.EndsWith(".html") ? By("slug", r.Path.Substring(1, r.Path.Length - 6)) : null;
            if (b == null) return Response.NotFound();
            return Page("<h1>" + H(b, "name") + " MOD APK</h1><div class=\"app-icon\"><img src=\"" + H(b, "icon") + "\"></div><table class=\"table\">" +
                Row("Name", H(b, "name")) + Row("Publisher", H(b, "developer")) + Row("Version", H(b, "version")) + Row("Size", SizeText(b)) +
                Row("MOD Features", H(b, "modInfo")) + Row("Updated", H(b, "updated")) +
                Row("Get it On", "<a href=\"https://play.google.com/store/apps/details?id=" + H(b, "package") + "&amp;hl=en\">Google Play</a>") +
                "</table><div id=\"whats-new\">" + H(b, "newFeature") + "</div><a class=\"download-btn\" href=\"/download/" + H(b, "slug") + "\">Download</a>");
        }

        private static string Row(string label, string value) => "<tr><th>" + label + "</th><td>" + value + "</td></tr>";
    }

    public class Getmodsapk : IHostHandler
    {
        public bool Serves(string host, int port) => host == "getmodsapk.com";

        public Response Handle(Request r)
        {
            if (r.Path == "/search")
            {
                return Page(Find(r.Query["query"]), a => "<a class=\"app-card\" href=\"https://getmodsapk.com/" + H(a, "slug") + "\"><img src=\"" + H(a, "icon") + "\"><h3>" + H(a, "name") + "</h3>" +
                    "<span class=\"app-version\">" + H(a, "version") + "</span><span class=\"app-size\">" + SizeText(a) + "</span></a>", "<div class=\"apps\">", "</div>");
            }
            string[] seg = r.Path.Trim('/').Split('/');
            JObject b = By("slug", seg[0]);
            if (b == null || seg.Length > 2 || seg.Length == 2 && seg[1] != "download") return Response.NotFound();
            if (seg.Length == 2) return Page("<a class=\"btn download-now\" href=\"https://files.getmodsapk.com/" + H(b, "slug") + ".apk\">Download Now</a>");
            return Page("<h1>" + H(b, "name") + "</h1><div class=\"app-icon\"><img src=\"" + H(b, "icon") + "\"></div><ul class=\"app-info\">" +
                Row("App Name", H(b, "name")) + Row("Package Name", H(b, "package")) + Row("Version", H(b, "version")) + Row("Size", SizeText(b)) +
                Row("MOD Info", H(b, "modInfo")) + Row("Publisher", H(b, "developer")) + Row("Updated On", H(b, "updated")) +
                "</ul><div class=\"whats-new\">" + H(b, "newFeature") + "</div>");
        }

        private static string Row(string label, string value) => "<li><span>" + label + "</span><span>" + value + "</span></li>";
    }

    public class Gamekillerapp : IHostHandler
    {
        public bool Serves(string host, int port) => host == "gamekillerapp.com";

        public Response Handle(Request r)
        {
            if (r.Path == "/" && r.Query["s"] != null)
            {
                return Page(Find(r.Query["s"]), a => "<article class=\"post type-post\"><img class=\"wp-post-image\" src=\"" + H(a, "icon") + "\">" +
                    "<h2 class=\"entry-title\"><a href=\"https://gamekillerapp.com/" + H(a, "slug") + "/\">" + HttpUtility.HtmlEncode(ModTitle(a, " ")) + "</a></h2></article>", "<main>", "</main>");
            }
            string[] seg = r.Path.Trim('/').Split('/');
            JObject b = By("slug", seg[0]);
            if (b == null || seg.Length > 2 || seg.Length == 2 && seg[1] != "download") return Response.NotFound();
            if (seg.Length == 2) return Page("<a id=\"download-link\" href=\"https://dl.gamekillerapp.com/" + H(b, "slug") + ".apk\">Download</a>");
            return Page("<h1 class=\"entry-title\">" + H(b, "name") + "</h1><img class=\"attachment wp-post-image\" src=\"" + H(b, "icon") + "\"><div class=\"entry-content\"><table>" +
                Row("App Name", H(b, "name")) + Row("Package Name", H(b, "package")) + Row("Version", H(b, "version")) + Row("Size", SizeText(b)) +
                Row("MOD Features", H(b, "modInfo")) + Row("Publisher", H(b, "developer")) + Row("Updated", H(b, "updated")) +
                "</table><div class=\"whats-new\">" + H(b, "newFeature") + "</div><a class=\"download-button\" href=\"https://gamekillerapp.com/" + H(b, "slug") + "/download/\">Download</a></div>");
        }

        private static string Row(string label, string value) => "<tr><td>" + label + "</td><td>" + value + "</td></tr>";
    }

    public class Androeed : IHostHandler
    {
        public bool Serves(string host, int port) => host == "androeed.store";

        public Response Handle(Request r)
        {
            if (r.Path == "/index.php" && r.Query["m"] == "search")
            {
                return Page(Find(r.Query["w"]), a => "<a href=\"https://androeed.store/files/" + H(a, "slug") + ".html\"><img src=\"" + H(a, "icon") + "\">" +
                    "<div class=\"title\">" + HttpUtility.HtmlEncode(ModTitle(a, " ")) + "</div><div class=\"dopy\"><div class=\"version\">Version:" + H(a, "version") + "(" + (S(a, "modInfo").Length > 0 ? "MOD" : "Original") + ")</div>" +
                    "<div class=\"date\">" + H(a, "updated") + "</div></div><div class=\"under_size\">" + SizeText(a) + "</div></a>", "<div id=\"res\">", "</div>");
            }
            if (r.Path.StartsWith("/download/"))
            {
                JObject d = By("slug", r.Path.Substring(10).Replace(".html", ""));
                return d == null ? Response.NotFound() : Page("<a action=\"is_download\" href=\"https://androeed.store/apk/" + H(d, "slug") + ".apk\">Download</a>");
            }
            JObject b = r.Path.StartsWith("/files/") ? By("slug", r.Path.Substring(7).Replace(".html", "")) : null;
            if (b == null) return Response.NotFound();
            return Page("<h1 itemprop=\"name\">" + H(b, "name") + "</h1><div class=\"ico\"><img src=\"" + H(b, "icon") + "\"></div><div id=\"screenshotes\">" +
                string.Concat(b["screens"].Values<string>().Select(s => "<div class=\"item\"><img src=\"" + HttpUtility.HtmlEncode(s) + "\"></div>")) + "</div><div class=\"dop_info\">" +
                Row("Package name", H(b, "package")) + Row("Version", H(b, "version")) + Row("Size", SizeText(b)) + Row("Publisher", H(b, "developer")) + Row("Date", H(b, "updated")) +
                "</div>" + (S(b, "modInfo").Length > 0 ? "<div class=\"mod_info\"><h3>Mod info</h3><p>" + H(b, "modInfo") + "</p></div>" : "") +
                "<div class=\"whats_new whats_new_div\"><h3>What's new</h3><p>" + H(b, "newFeature") + "</p></div><div class=\"download_div\"><fieldset>" +
                "<a href=\"/download/" + H(b, "slug") + ".html\"><div class=\"title\">" + HttpUtility.HtmlEncode(ModTitle(b, "")) + "</div><div class=\"subs\"><div class=\"inline apk\">APK</div></div>" +
                "<div class=\"size\">" + SizeText(b) + "</div></a></fieldset></div>");
        }

        private static string Row(string label, string value) => "<div class=\"item\">" + label + "<span>" + value + "</span></div>";
    }

    public class Inmodapk : IHostHandler
    {
        public bool Serves(string host, int port) => host == "inmodapk.com";

        public Response Handle(Request r)
        {
            if (r.Path == "/search.html")
            {
                // Each hit: the icon links to the page (list-item), the card shows title, version and size (app-item).
                return Page(Find(r.Query["q"]), a => "<div class=\"card\"><a class=\"list-item\" href=\"" + Url(a) + "\"><img src=\"" + H(a, "icon") + "\"></a>" +
                    "<a class=\"app-item\" title=\"" + HttpUtility.HtmlAttributeEncode(ModTitle(a, " ")) + "\" href=\"" + Url(a) + "\"><img data-original=\"" + H(a, "icon") + "\">" +
                    "<div class=\"text-muted\"><span>" + H(a, "version") + "</span> • <span>MOD</span></div><div class=\"text-muted\"><span>" + H(a, "developer") + "</span> • <span>" + SizeText(a) + "</span></div></a></div>",
                    "<div class=\"game-list\">", "</div>");
            }
            if (r.Path == "/202406/api/verify_api.php")
            {
                JObject v = By("id", r.Form["p_k_n"]);
                return Response.Json(new JObject { { "url", v == null ? "" : "https://dl.inmodapk.com/" + S(v, "slug") + ".apk" } });
            }
            JObject b = All.FirstOrDefault(a => r.Path == Url(a) || r.Path == Url(a) + "downloading.html");
            if (b == null) return Response.NotFound();
            if (r.Path.EndsWith(".html")) return Page("<input type=\"hidden\" id=\"mod_url_id\" value=\"" + H(b, "id") + "\"><input type=\"hidden\" id=\"url_id\" value=\"" + H(b, "package") + "\">");
            return Page("<div id=\"primaryimage\"><img src=\"" + H(b, "icon") + "\"></div><div id=\"article\"><table>" +
                Row("App Name", H(b, "name")) + Row("Package Name", H(b, "package")) + Row("Latest Version", H(b, "version")) + Row("Size", SizeText(b)) +
                Row("Mod Features", H(b, "modInfo")) + Row("Developer", H(b, "developer")) + Row("Update", H(b, "updated")) +
                "</table><div id=\"toc-container\"><nav>" + H(b, "modInfo") + "</nav></div></div>");
        }

        private static string Row(string label, string value) => "<tr><td>" + label + "</td><td>" + value + "</td></tr>";
        /// <summary>
        /// An app's page, /{category}/{slug}/.
        /// </summary>
        private static string Url(JObject a) => "/" + S(a, "category") + "/" + S(a, "slug") + "/";
    }

    public class FivePlay : IHostHandler
    {
        public bool Serves(string host, int port) => host == "5play.org";

        public Response Handle(Request r)
        {
            if (r.Path == "/index.php" && r.Query["do"] == "search")
            {
                return Page(Find(r.Query["story"]), a => "<div class=\"search-item item\"><img src=\"" + H(a, "icon") + "\"><a class=\"item-link title\" href=\"https://5play.org/en/" + AppId(a) + ".html\">" +
                    H(a, "name") + "</a></div>", "<div class=\"search-list\">", "</div>");
            }
            if (r.Path.StartsWith("/en/download/"))
            {
                JObject d = By("id", r.Path.Substring(13).Replace(".html", ""));
                return d == null ? Response.NotFound() : Page("<a id=\"btn-download-cdn\" href=\"https://cdn.5play.org/apk/" + H(d, "slug") + ".apk\">Download</a>");
            }
            JObject b = All.FirstOrDefault(a => "/en/" + AppId(a) + ".html" == r.Path);
            if (b == null) return Response.NotFound();
            return Page("<figure class=\"appicon\"><img src=\"" + H(b, "icon") + "\"></figure><h1 itemprop=\"name\">" + H(b, "name") + "</h1><span itemprop=\"softwareVersion\">" + H(b, "version") + "</span>" +
                "<ul><li class=\"specs-item\"><meta itemprop=\"url\" content=\"https://play.google.com/store/apps/details?id=" + H(b, "package") + "&amp;hl=en\">Google Play</li></ul>" +
                "<time itemprop=\"datePublished\" datetime=\"" + H(b, "updated") + "\">" + H(b, "updated") + "</time>" +
                "<a class=\"download-line-link\" href=\"https://5play.org/en/download/" + H(b, "id") + ".html\">Download APK (" + SizeText(b) + ")</a>");
        }

        private static string AppId(JObject a) => S(a, "id") + "-" + S(a, "slug");
    }

    /// <summary>
    /// apkcombo.com's search page https://apkcombo.com/zh/search/{words joined by -}.
    /// </summary>
    public class ApkCombo : IHostHandler
    {
        public bool Serves(string host, int port) => host == "apkcombo.com";

        public Response Handle(Request r)
        {
            if (!r.Path.StartsWith("/zh/search/")) return null;
            return Page(Find(HttpUtility.UrlDecode(r.Path.Substring(11)).Replace('-', ' ')), a => "<a class=\"l_item\" href=\"/zh/app/" + H(a, "slug") + "/" + H(a, "package") + "/\">" +
                "<img data-src=\"" + H(a, "icon") + "\"><p class=\"info\"><span class=\"name\">" + H(a, "name") + "</span><span class=\"author\">" + H(a, "developer") + "</span>" +
                "<span class=\"description\"><span class=\"ltr\">" + SizeText(a) + "</span></span></p></a>", "<div class=\"content content-apps\">", "</div>");
        }
    }
}
