/*
 * Checks how Json and Json_KY read reply text, whether strict JSON, loose script-like objects or
 * text that is empty or not an object, and how Json_KY exposes code, msg and data.
 */
using ryCommon;
using Xunit;

namespace JallaNix.Tests
{
    /// <summary>
    /// Reading server replies with Json and Json_KY.
    /// </summary>
    public class JsonTests
    {
        [Fact]
        public void JsonReadsAReply()
        {
            // The BOM is stripped before parsing; the text "True" reads as true.
            var js = new Json("\uFEFF{\"name\":\"App\",\"ok\":\"True\"}");
            Assert.Equal("App", js.GetJsonValue("name"));
            // GetJsonValue with a default converts to the default's type, so the string "True"
            // reads as a bool.
            Assert.True(js.GetJsonValue("ok", false));
        }

        [Fact]
        public void SetJsonValueKeepsADecimalANumber()
        {
            var js = new Json("{\"price\":1}");
            // Setting a decimal replaces the integer with a JSON float, which reads back as 1.50m.
            js.SetJsonValue("price", 1.50m);
            Assert.Equal(Newtonsoft.Json.Linq.JTokenType.Float, js.jo["price"].Type);
            Assert.Equal(1.50m, js.GetJsonValue("price", 0m));
        }

        [Fact]
        public void LooseAndEmptyReplies()
        {
            // Script expressions in a loose reply are rewritten before the second parse.
            var js = new Json("{name:'App', t:+new Date, hide:!true, descUrl: location.protocol + '//a.example/' + id, counterApi:'c', n:2}");
            Assert.Equal("App", js.GetJsonValue("name"));
            Assert.False(js.GetJsonValue("hide", true));
            // Values built from script expressions, such as +new Date or location.protocol + ...,
            // come back empty rather than as the default. Meanwhile !true reads as false.
            Assert.Equal("", js.GetJsonValue("t", "x"));
            Assert.Equal("", js.GetJsonValue("descUrl", "x"));
            Assert.Equal(2, js.GetJsonValue("n", 0));
            // Empty text, non-JSON text and a top-level array all leave no object, so every lookup
            // returns its default.
            foreach (var text in new[] { "", "not json", "[1,2]" })
            {
                Assert.Equal("d", new Json(text).GetJsonValue("name", "d"));
            }
            var ky = new Json_KY("");
            Assert.False(ky.IsJson);
            Assert.Equal(-1000, ky.Code);
            Assert.False(ky.IsOK);
            Assert.Equal(7, ky.GetData("id", 7));
        }

        [Fact]
        public void JsonKYReadsCodeMsgAndData()
        {
            var ky = new Json_KY("{\"code\":200,\"msg\":\"ok\",\"data\":{\"id\":5,\"title\":\"App\"}}");
            Assert.True(ky.IsJson);
            Assert.True(ky.IsOK);
            Assert.Equal("ok", ky.Msg);
            Assert.Equal(5, ky.GetData("id", 0));
            Assert.Equal("App", ky.GetData("title"));
            Assert.Equal("x", ky.GetData("none", "x"));

            // "datas" wins over "data"; a list is read with GetDataList; code 1 also counts as OK.
            ky = new Json_KY("{code:1, data:{id:1}, datas:[{id:2},{id:3}]}");
            Assert.True(ky.IsOK);
            Assert.Equal(2, ky.GetDataList().Count);
            // GetData reads from datas, which is an array here, so id is not found and the default
            // 0 comes back.
            Assert.Equal(0, ky.GetData("id", 0));

            // A code written as a string is converted to a number. 404 is not OK, and with no data
            // GetDataList is empty.
            ky = new Json_KY("{\"code\":\"404\",\"msg\":\"none\"}");
            Assert.False(ky.IsOK);
            Assert.Equal(404, ky.Code);
            Assert.Empty(ky.GetDataList());
        }
    }
}
