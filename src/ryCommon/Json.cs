/*
 * Wraps a Newtonsoft.Json JObject with lookups that fall back to a caller's default instead of
 * throwing. Json loads text that is given directly or fetched by GET or POST through a shared web
 * client. When parsing fails, it retries once after rewriting some script-style tokens. Getters,
 * setters and Add all read or write the single jo field. Json_KY reads a response envelope with
 * code, msg and datas or data fields, and parses the payload into a second Json that its GetData
 * overloads query.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Data;


namespace ryCommon
{
    /// <summary>
    /// For a null token each conversion returns the default; otherwise the token goes through its
    /// string form.
    /// </summary>
    public static class DYExtend
    {
        public static int ToInt(this JToken input, int defValue)
        {
            if (input == null)
            {
                return defValue;
            }
            // A string token yields its raw text without quotes, and the string ToInt extension
            // converts that text.
            return input.ToString().ToInt(defValue);
        }
        public static string ToString(this JToken input, string defValue)
        {
            if (input == null)
            {
                return defValue;
            }
            return input.ToString();
        }
        public static decimal ToDecimal(this JToken input, decimal defValue)
        {
            if (input == null)
            {
                return defValue;
            }
            return input.ToString().ToDecimal(defValue);
        }
    }

    public class Json
    {
        /// <summary>
        /// Keeps the raw text given to LoadJson, even when parsing falls back to an empty object;
        /// the Json() and Json(JObject) constructors leave it empty.
        /// </summary>
        public string Html { get; private set; } = "";
        public JObject jo = new JObject();

        private string jsonText = "";

        public Json()
        {
            jo = new JObject();
        }

        public Json(JObject jo)
        {
            this.jo = jo;
        }

        public Json(string url, string postdata)
        {
            // An empty postdata selects GET and anything else selects POST, so postdata must not
            // be null because its Length is read first.
            if (postdata.Length == 0)
            {
                LoadJson(JallaNix.API.Static_Config.web.Get(url).Html);
            }
            else
            {
                LoadJson(JallaNix.API.Static_Config.web.Post(url, postdata).Html);
            }
        }

        /// <summary>
        /// Null or empty text gives an empty object. The cast to JObject means a top-level array
        /// throws InvalidCastException and takes the retry path, like any other parse error.
        /// </summary>
        private void LoadJson(string _jsonText)
        {
            Html = _jsonText;
            if (_jsonText == null)
            {
                jo = new JObject();
            }
            else if (_jsonText.Length == 0)
            {
                jo = new JObject();
            }
            else
            {
                try
                {
                    // Trimming strips a leading byte-order mark. Deserializing the literal null
                    // returns null, which the next check replaces with an empty object.
                    jo = (JObject)JsonConvert.DeserializeObject(_jsonText.TrimStart('\uFEFF'));
                    if (jo == null)
                    {
                        jo = new JObject();
                    }
                }
                catch
                {
                    // str is what GetStr returns for the markers descUrl and counterApi; when it
                    // is non-empty, every occurrence of it is replaced by a fixed fragment holding
                    // an empty string value.
                    string str = _jsonText.GetStr("descUrl", "counterApi");
                    // The retry starts again from the untrimmed text. It rewrites script
                    // expressions that are not JSON: "+new Date," becomes an empty string and
                    // "!true," becomes false.
                    jsonText = _jsonText.Replace("+new Date,", "'',");
                    jsonText = jsonText.Replace("!true,", "false,");  
                    if (str.Length > 0)
                    {
                        jsonText = jsonText.Replace(str, "          :'',\r\n        ");
                    }
               

                    try
                    {
                        if (jsonText.Length == 0)
                        {
                            jo = new JObject();
                        }
                        else
                            jo = (JObject)JsonConvert.DeserializeObject(jsonText);

                    }
                    catch (Exception)
                    {
                        // A second failure of any kind, including a non-object top level, resets
                        // jo to an empty object.
                        jo = new JObject();
                    }
                }
            }
        }

        public Json(string _jsonText)
        {
            LoadJson(_jsonText);
        }

        /// <summary>
        /// Unlike LoadJson, the setter trims no byte-order mark, makes no retry and lets parse and
        /// cast exceptions reach the caller.
        /// </summary>
        public string Text
        {
            set
            {
                jsonText = value;
                if (value.Length == 0)
                {
                    jo = new JObject();
                }
                else
                {
                    // The literal null sets jo to null, which the getters treat as a missing key.
                    jo = (JObject)JsonConvert.DeserializeObject(value);
                }
            }

            get
            {
                // Reads jo back out, so the result is Newtonsoft's indented form rather than the
                // exact string that was set.
                return jo.ToString();
            }
        }

        /// <summary>
        /// A missing key or a null jo gives an empty string. Strings come back unquoted, while
        /// objects and arrays come back as indented JSON text.
        /// </summary>
        public string GetJsonValue(string name)
        {
            if (jo == null || jo[name] == null)
            {
                return "";
            }
            else
            {
                return jo[name].ToString();
            }
        }
        public string GetJsonValue(string name, string defvalue)
        {
            //如果数据有问题，返回默认值
            if (jo == null || jo[name] == null)
            {
                return defvalue;
            }
            else
            {
                return jo[name].ToString();
            }
        }
        public bool GetJsonValue(string name, bool defvalue)
        {
            //如果数据有问题，返回默认值
            if (jo == null || jo[name] == null)
            {
                return defvalue;
            }
            else
            {
                // JSON true prints as "True", so lowering it is needed. For example, true and 1
                // give true, while "yes", 0 and 2 give false.
                var yy = jo[name].ToString().ToLower();
                return (yy == "1" || yy == "true");
            }
        }
        public int GetJsonValue(string name, int defvalue)
        {
            //如果数据有问题，返回默认值
            if (jo == null || jo[name] == null)
            {
                return defvalue;
            }
            else
            {
                return jo[name].ToInt(defvalue);
            }
        }

        public int GetJsonValue(string name, int min, int max, int defvalue)
        {
            //如果数据有问题，返回默认值
            if (jo == null || jo[name] == null)
            {
                return defvalue;
            }
            else
            {
                // Only a missing key or a null jo reaches defvalue here; min and max go straight
                // to the JToken ToInt overload.
                return jo[name].ToInt(min, max, defvalue);
            }
        }

        public decimal GetJsonValue(string name, decimal min, decimal max, decimal defvalue)
        {
            //如果数据有问题，返回默认值
            if (jo == null || jo[name] == null)
            {
                return defvalue;
            }
            else
            {
                return jo[name].ToDecimal(min, max, defvalue);
            }
        }

        public long GetJsonValue(string name, long defvalue)
        {
            //如果数据有问题，返回默认值
            if (jo == null || jo[name] == null)
            {
                return defvalue;
            }
            else
            {
                return jo[name].ToInt64(defvalue);
            }
        }

        public decimal GetJsonValue(string name, decimal defvalue)
        {
            //如果数据有问题，返回默认值
            if (jo == null || jo[name] == null)
            {
                return defvalue;
            }
            else
            {
                return jo[name].ToDecimal(defvalue);
            }
        }

        public double GetJsonValue(string name, double defvalue)
        {
            //如果数据有问题，返回默认值
            if (jo == null || jo[name] == null)
            {
                return defvalue;
            }
            else
            {
                return jo[name].ToDouble(defvalue);
            }
        }

        /// <summary>
        /// An explicit cast of a non-object token throws InvalidCastException. That is caught, so a
        /// key holding an array or a scalar yields defvalue.
        /// </summary>
        public JObject GetJsonValue(string name, JObject defvalue)
        {
            //如果数据有问题，返回默认值
            if (jo == null || jo[name] == null)
            {
                return defvalue;
            }

            try
            {
                return (JObject)jo[name];
            }
            catch
            {
                return defvalue;
            }
        }
        public JArray GetJsonValue(string name, JArray defvalue)
        {
            //如果数据有问题，返回默认值
            if (jo == null || jo[name] == null)
            {
                return defvalue;
            }
            try
            {
                // A key holding an object or a scalar fails the cast and yields defvalue.
                return (JArray)jo[name];
            }
            catch
            {
                return defvalue;
            }
        }

        public void SetJsonValue(string name, decimal defvalue)
        {
            // A new key and an existing key both get a numeric token.
            if (jo[name] == null)
            {
                Add(name, defvalue);
            }
            else
            {
                jo[name] = defvalue;
            }
        }

        public void SetJsonValue(string name, double defvalue)
        {
            // The JObject indexer adds a missing key or replaces an existing one, so this needs no
            // Add branch. Unlike the getters, a null jo throws here.
            jo[name] = defvalue;
        }

        public void SetJsonValue(string name, int defvalue)
        {
            jo[name] = defvalue;
        }

        public void SetJsonValue(string name, long defvalue)
        {
            jo[name] = defvalue;
        }

        public void SetJsonValue(string name, string defvalue)
        {
            if (jo[name] == null)
            {
                Add(name, defvalue);
            }
            else
            {
                jo[name] = defvalue;
            }
        }

        public void SetJsonValue(string name, bool defvalue)
        {
            jo[name] = defvalue;
        }

        public void SetJsonValue(string name, JObject defvalue)
        {
            jo[name] = defvalue;
        }
        public void SetJsonValue(string name, JArray defvalue)
        {
            jo[name] = defvalue;
        }
        /// <summary>
        /// The key's value is printed as text and parsed back as a DataTable, so it must be an
        /// array of row objects. A missing key or a parse failure gives an empty table.
        /// </summary>
        public DataTable GetJsonValueByTable(string name)
        {
            if (jo[name] == null)
            {
                return new DataTable();
            }
            try
            {
                return JsonConvert.DeserializeObject(jo[name].ToString(), typeof(DataTable)) as DataTable;
            }
            catch
            {
                return new DataTable();
            }
        }

        /// <summary>
        /// JObject.Add throws when the key already exists. The empty catch swallows that, so Add
        /// never overwrites, and a duplicate key keeps its first value.
        /// </summary>
        public void Add(string Name, string value)
        {
            try
            {
                jo.Add(Name, value);
            }
            catch { }

        }

        public void Add(string Name, JObject value)
        {
            try
            {
                jo.Add(Name, value);
            }
            catch { }
        }
        public void Add(string Name, JArray value)
        {
            try
            {
                jo.Add(Name, value);
            }
            catch { }
        }

        public void Add(string Name, int value)
        {
            try
            {
                jo.Add(Name, value);
            }
            catch { }
        }
        public void Add(string Name, long value)
        {
            try
            {
                jo.Add(Name, value);
            }
            catch { }
        }

        public void Add(string Name, bool value)
        {
            try
            {
                jo.Add(Name, value);
            }
            catch { }
        }

        public void Add(string Name, decimal value)
        {
            try
            {
                jo.Add(Name, value);
            }
            catch { }
        }

        public void Add(string Name, DataTable value)
        {
            try
            {
                // Newtonsoft writes a DataTable as an array of row objects, which is parsed into a
                // JArray. Any failure leaves jo unchanged.
                jo.Add(Name, JArray.Parse(JsonConvert.SerializeObject(value)));
            }
            catch { }
        }


        public override string ToString()
        {
            // The same as Text, so the output is indented JSON and not the loaded string.
            return this.Text;
        }
    }

    public class Json_KY
    {
        public string Html { get; private set; } = "";
        public bool IsJson { get; set; } = false;
        Json json = null;
        Json json_datas = null;

        /// <summary>
        /// Any text in which IndexOfEx finds code is treated as an envelope and parsed. json_datas
        /// is assigned only when data is also found; otherwise it keeps its earlier value, which is
        /// null for a new instance.
        /// </summary>
        void LoadJson(string _jsonText)
        {
            Html = _jsonText;
            if (_jsonText == null)
            {
                IsJson = false;
                json = null;
            }
            else
            {

                if (_jsonText.IndexOfEx("code") >= 0)
                {
                    json = new Json(_jsonText);
                    if (_jsonText.IndexOfEx("data") >= 0)
                    {
                        // Datas reads through json, so json must be set first. Searching for data
                        // also matches a datas key. The payload is parsed as a Json, so GetData
                        // finds keys only when it is an object.
                        json_datas = new Json(this.Datas.TrimStart('\uFEFF'));
                    }

                    IsJson = true;
                }
                else
                {
                    IsJson = false;
                    json = null;
                }
            }                 
        }

        public Json_KY(string _jsonText)
        {
            LoadJson(_jsonText);
        }

        public Json_KY(string url, string postdata)
        {

            LoadJson(JallaNix.API.Static_Config.web.Post(url, postdata).Html);
        }
        public Json_KY(string url, string postdata,string Cookie)
        {

            LoadJson(JallaNix.API.Static_Config.web.Post(url, postdata, Cookie).Html);
        }

        #region 状态码
        public int Code
        {
            get
            {
                if (json == null)
                {
                    // With no envelope, Code reports Json_CodeResult.Error_Json.
                    return Json_CodeResult.Error_Json;
                }
                return json.GetJsonValue("code").ToInt();
            }
        }

        public bool IsOK
        {
            get
            {
                // Either Json_CodeResult.Success or 1 counts as success. Each comparison reads
                // Code, and so the code key, again.
                return Code == Json_CodeResult.Success || Code == 1;
            }
        }

        public string Msg
        {
            get
            {
                if (json == null)
                {
                    return "";
                }
                return json.GetJsonValue("msg");
            }
        }

        public string Datas
        {
            get
            {
                if (json == null)
                {
                    return "";
                }
                // datas wins over data. When datas is absent or an empty string, the data key is
                // used. Objects and arrays come back as indented JSON text for later parsing.
                string Datas = json.GetJsonValue("datas");
                if (Datas.Length == 0)
                {
                    Datas = json.GetJsonValue("data");
                }
                return Datas;
            }
        }
        #endregion

        public string GetData(string id, string defValue)
        {
            if (json_datas == null)
            {
                return defValue;
            }
            return json_datas.GetJsonValue(id, defValue);
        }

        public string GetData(string id)
        {
            return GetData(id, "");
        }

        public int GetData(string id, int defValue)
        {
            // Numeric overloads read the value as text, using the default's own text when the key
            // is missing, and then convert it with the parameterless string extensions.
            return GetData(id, defValue.ToString()).ToInt();
        }
        public double GetData(string id, double defValue)
        {
            return GetData(id, defValue.ToString()).ToDouble();
        }

        public long GetData(string id, long defValue)
        {
            return GetData(id, defValue.ToString()).ToInt64();
        }

        public decimal GetData(string id, decimal defValue)
        {
            return GetData(id, defValue.ToString()).ToDecimal();
        }

        public JArray GetData(string id, JArray defValue)
        {
            if (json_datas == null)
            {
                return defValue;
            }
            return json_datas.GetJsonValue(id, defValue);
        }

        public bool GetData(string id, bool defValue)
        {
            if (json_datas == null)
            {
                return defValue;
            }
            return json_datas.GetJsonValue(id, defValue);
        }

        /// <summary>
        /// Handles a payload that is a top-level array, which json_datas cannot hold because Json
        /// turns a non-object into an empty object. A payload that is not an array, or that fails
        /// to parse, gives an empty JArray.
        /// </summary>
        public JArray GetDataList()
        {
            string str = this.Datas;
            if (str == null || str.Length == 0)
            {
                return new JArray();
            }

            try
            {
                return JArray.Parse(str);
            }
            catch
            {
                return new JArray();
            }
        }
    }
}
