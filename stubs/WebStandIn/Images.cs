// Stand-in for the files that HtRes.CheckError loads from the company's and other sites (catalogue.json's
// cms.files): images, drawn as PNG at the width and height given; download files, answered to HEAD and GET
// with their Content-Length.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace WebStandIn
{
    public class Images : IHostHandler
    {
        static IEnumerable<JObject> Files => ((JArray)Catalogue.Data["cms"]["files"]).Cast<JObject>();

        public bool Serves(string host, int port)
        {
            return Catalogue.WithUrl(Files, host).Any();
        }

        public Response Handle(Request request)
        {
            var file = Catalogue.WithUrl(Files, request.Host, request.Path).FirstOrDefault();
            if (file == null) return null;
            if (file["size"] != null) return new Response { ContentType = "application/octet-stream", Body = new byte[(long)file["size"]] };
            using (var bmp = new Bitmap((int)file["width"], (int)file["height"]))
            using (var g = Graphics.FromImage(bmp))
            using (var ms = new MemoryStream())
            {
                g.Clear(Color.SteelBlue);
                bmp.Save(ms, ImageFormat.Png);
                return new Response { ContentType = "image/png", Body = ms.ToArray() };
            }
        }
    }
}
