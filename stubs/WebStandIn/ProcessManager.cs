// Stand-in for the process manager on 127.0.0.1:19955 (ProcessAPI.SendToProcess, OpenFuns): api=open&name=
// opens a function that it knows (catalogue.json's cms.process) and answers code 200; a function that it
// does not know gives 404, another api 400.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace WebStandIn
{
    public class ProcessManager : IHostHandler
    {
        public bool Serves(string host, int port)
        {
            return port == 19955;
        }

        public Response Handle(Request request)
        {
            var form = request.Form;
            if (form["api"] != "open") return Reply(400, "未知的api:" + form["api"]);
            if (((JArray)Catalogue.Data["cms"]["process"]).Any(f => (string)f == form["name"])) return Reply(200, "已打开:" + form["name"]);
            return Reply(404, "没有这个功能:" + form["name"]);
        }

        static Response Reply(int code, string msg)
        {
            return Response.Json(new JObject { { "code", code }, { "msg", msg } });
        }
    }
}
