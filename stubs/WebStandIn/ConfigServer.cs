// Stand-in for the company's web server on Static_Config's sites (config.example, any port):
// OnlineUpgrade/dconfig.txt, the settings file that Static_Config.InitConfig reads, written as SaveConfig
// writes dconfig.db ("#D001#" + AES("#001#" + json) + "#DD00#"; the json is catalogue.json's cms.config),
// and Dy.aspx, whose api=GetServerTime answers "time=" and the server's Unix time.
using System;

namespace WebStandIn
{
    public class ConfigServer : IHostHandler
    {
        public bool Serves(string host, int port)
        {
            return host == "config.example";
        }

        public Response Handle(Request request)
        {
            if (request.Path == "/OnlineUpgrade/dconfig.txt")
            {
                return Response.Text("#D001#" + rySafe.AES.Encode("#001#" + Catalogue.Data["cms"]["config"], "YOUR_CONFIG_KEY") + "#DD00#", "text/plain; charset=utf-8");
            }
            if (request.Path == "/Dy.aspx")
            {
                string api = request.Form["api"] ?? request.Query["api"];
                if (api == "GetServerTime") return Response.Text("time=" + DateTimeOffset.UtcNow.ToUnixTimeSeconds(), "text/plain; charset=utf-8");
                return Response.Text("error=未知的api:" + api, "text/plain; charset=utf-8");
            }
            return null;
        }
    }
}
