/*
 * Static helpers for plugins: text translation through the public Google Translate web endpoint,
 * reading the server clock, and posting to a site resolved from a did. All requests go through the
 * shared Static_Config.web client.
 */
using System;
using System.Net;
using DotNet4.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ryCommon;

namespace JallaNix.API
{
	/// <summary>
	/// 栏目插件通用API
	/// </summary>
	public class ProAPI
	{
		/// <summary>
		/// 谷歌翻译
		/// </summary>
		/// <param name="txt">文本</param>
		/// <param name="SourceLang">原语言</param>
		/// <param name="TargetLang">目标语言</param>
		/// <param name="ErrorMsg"></param>
		/// <returns></returns>
		public static string GoogleTran(String txt, string SourceLang, string TargetLang, out string ErrorMsg)
		{
			ErrorMsg = "";
			String translatedText = "";
			var url = "https://translate.googleapis.com/translate_a/single";

			// Only the text is URL-encoded; the language codes go in as given, and "auto" lets the
			// service detect the source language.
			var data = $"client=gtx&sl={SourceLang}&tl={TargetLang}&dt=t&q=" + Static_Config.web.UrlEncode(txt);
			var hr = Static_Config.web.Post(url, data);
			if (hr.StatusCode == HttpStatusCode.OK)
			{
				try
				{
					JArray j = JArray.Parse(hr.Html);
					// The reply is nested arrays whose first element lists segments, each starting
					// with its translated piece. The pieces are joined in order, so
					// [[["A",..],["B",..]],..] gives "AB".
					if (j[0] is JArray)
					{
						for (int i = 0; i < ((JContainer)j[0]).Count; i++)
						{
							if (j[0][i][0].Type == JTokenType.String)
							{
								translatedText += j[0][i][0].Value<string>();
							}
						}
					}
				}
				catch (Exception ex)
				{
					// A parse error keeps any text joined so far and reports the exception
					// message. A non-OK status returns empty text with the body as ErrorMsg.
					ErrorMsg = ex.Message;
				}
			}
			else ErrorMsg = hr.Html;
			return translatedText;
		}
		/// <summary>
		/// 英>中
		/// </summary>
		/// <param name="txt"></param>
		/// <returns></returns>
		public static string GoogleTran_EnToChs(string txt)
		{
			return GoogleTran(txt, "en", "zh-CN", out string _);
		}
		/// <summary>
		/// 自动>中
		/// </summary>
		/// <param name="txt"></param>
		/// <returns></returns>
		public static string GoogleTran_ToChs(string txt)
		{
			return GoogleTran(txt, "auto", "zh-CN", out string _);
		}
		/// <summary>
		/// 中>英
		/// </summary>
		/// <param name="txt"></param>
		/// <returns></returns>
		public static string GoogleTran_ChsToEn(string txt)
		{
			return GoogleTran(txt, "zh-CN", "en", out string _);
		}
		/// <summary>
		/// 自动>英
		/// </summary>
		/// <param name="txt"></param>
		/// <returns></returns>
		public static string GoogleTran_ToEn(string txt)
		{
			return GoogleTran(txt, "auto", "en", out string _);
		}

		/// <summary>
		/// 获取服务器时间
		/// </summary>
		/// <param name="OK"></param>
		/// <returns></returns>
		public static DateTime GetServerTime(out bool OK)
		{
			HttpResult r = Static_Config.web.Post(Static_Config.WebServerSite+"/Dy.aspx", "api=GetServerTime");
			// A reply of "time=" followed by a number is converted with ToInt64 and ToDateTime.
			// Any other reply falls back to the local clock with OK set to false.
			if (r.Html.StartsWith("time=", StringComparison.OrdinalIgnoreCase))
			{
				OK = true;
				return r.Html.Substring(5).ToInt64().ToDateTime();
			}
			OK = false;
			return DateTime.Now;
		}
		/// <summary>
		/// 获取服务器时间
		/// </summary>
		/// <returns></returns>
		public static DateTime GetServerTime()
		{
			bool OK;
			return GetServerTime(out OK);
		}
		public static HttpResult Post(int Did,string Url,string PostData)
		{
			// Url and the API address of Did are combined through web.ConvertUrl before posting.
			return Static_Config.web.Post(Static_Config.web.ConvertUrl(Url, DidAPI.GetSiteApi(Did)), PostData);
		}
	}
}
