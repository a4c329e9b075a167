/*
 * Wraps a site's content API for cooperating partner sites: looking one up, listing them by id,
 * name or resource id, checking whether a resource belongs to one, reading its download hits and
 * saving a new entry. Each public overload that takes a did turns it into the site's API address
 * through DidAPI and calls the string overload. That overload builds a form body, POSTs it through
 * the shared Static_Config.web client and parses the reply with Json_KY. Results come back in a
 * BrileBex, or a CooperResult for lists, carrying an error code and message instead of an
 * exception on failure. An empty site address stops before any request is sent.
 */
using System;
using System.Collections.Generic;

using DotNet4.Utilities;
using JallaNix.Common;
using JallaNix.TypeInfos;
using Newtonsoft.Json.Linq;
using ryCommon;

namespace JallaNix.API
{
	/// <summary>
	/// 合作站
	/// </summary>
	public class HtCooper
	{
		/// <summary>
		/// 合作站信息
		/// </summary>
		/// <param name="did"></param>
		/// <param name="CooperId"></param>
		/// <returns></returns>
		public BrileBex CooperInfo(DidAPI.DidEnum did,Int32 CooperId)
		{
			return CooperInfo(DidAPI.GetSiteApi(did), CooperId);
		}
		public BrileBex CooperInfo(Int32 did,Int32 CooperId)
		{
			return CooperInfo(DidAPI.GetSiteApi(did), CooperId);
		}
		public BrileBex CooperInfo(String site,Int32 CooperId)
		{
			BrileBex dr = new BrileBex();
			// An empty address means the did has no API site, so SiteUnSupport is set and nothing
			// is sent.
			if (site.Length > 0)
			{
				String postdata = "id=" + CooperId.ToString();
				// Trim('/') drops trailing slashes, so a site ending in "/" still joins to the
				// path with a single slash.
				HttpResult r = Static_Config.web.Post(site.Trim('/') + "/index.php?m=content&c=content_api&a=CooperInfo", postdata);
				Json_KY jk = new Json_KY(r.Html);
				dr.Json = jk;
				// On success DataInt holds the reply's code and DataStr the name field of its
				// data. On failure ErrCode stays at its default and the HTTP status description
				// goes into both ErrMsg and DataStr.
				if (jk.IsOK)
				{
					dr.DataInt = jk.Code;
					dr.DataStr = jk.GetData("name");
				}
				else { dr.ErrMsg = r.StatusDescription; dr.DataStr = r.StatusDescription; }
			}
			else { dr.ErrMsg = "不支持的站点"; dr.ErrCode = ErrorCode.SiteUnSupport; }
			return dr;
		}

		/// <summary>
		/// This is the same key that GetDownHits reads from the reply data, exposed here as a
		/// read-only value.
		/// </summary>
		public String DataName { get; } = "down_hits";
		/// <summary>
		/// 资源是否是合作站资源
		/// </summary>
		/// <param name="did"></param>
		/// <param name="ResId"></param>
		/// <returns>
		/// 站点信息:网站id,在线投稿表id与Json
		/// AtCooperId=17,Id=343"}"
		/// </returns>
		public BrileBex IsAtCooperLink(Int32 did, Int32 ResId)
		{
			return IsAtCooperLink(DidAPI.GetSiteApi(did), ResId);
		}
		/// <summary>
		/// 资源是否是合作站资源
		/// </summary>
		/// <param name="did"></param>
		/// <param name="ResId"></param>
		/// <returns>
		/// 站点信息:网站id,在线投稿表id与Json
		/// AtCooperId=17,Id=343"}"
		/// </returns>
		public BrileBex IsAtCooperLink(DidAPI.DidEnum did, Int32 ResId)
		{
			return IsAtCooperLink(DidAPI.GetSiteApi(did), ResId);
		}
		public BrileBex IsAtCooperLink(String site, Int32 ResId)
		{
			BrileBex dr = new BrileBex();
			if (site.Length > 0)
			{
				// The resource id is sent as a keyword searched in the soft_ids field, the same
				// search CooperListByResId uses.
				String postdata = "keyword=" + ResId.ToString() + "&search_name=soft_ids";
				HttpResult r = Static_Config.web.Post(site.Trim('/') + "/index.php?m=content&c=content_api&a=isAtCooperLink", postdata);
				Json_KY jk = new Json_KY(r.Html);
				dr.Json = jk;
				// Msg is copied and DataInt takes the data value converted with ToInt. A failed
				// reply sets UnJson and puts the status description in ErrMsg and DataStr.
				if (jk.IsOK)
				{
					dr.Msg = jk.Msg;
					dr.DataInt = jk.Datas.ToInt();
				}
				else { dr.ErrCode = ErrorCode.UnJson; dr.ErrMsg = r.StatusDescription; dr.DataStr = r.StatusDescription; }
			}
			else { dr.ErrMsg = "不支持的站点"; dr.ErrCode = ErrorCode.SiteUnSupport; }
			return dr;
		}
		/// <summary>
		/// 该资源是否是360合作站
		/// </summary>
		/// <param name="did"></param>
		/// <param name="ResId"></param>
		/// <returns></returns>
		public BrileBex Is360Cooper(Int32 did, Int32 ResId)
		{
			return Is360Cooper(DidAPI.GetSiteApi(did), ResId);
		}
		/// <summary>
		/// 该资源是否是360合作站
		/// </summary>
		/// <param name="did"></param>
		/// <param name="ResId"></param>
		/// <returns></returns>
		public BrileBex Is360Cooper(DidAPI.DidEnum did, Int32 ResId)
		{
			return Is360Cooper(DidAPI.GetSiteApi(did), ResId);
		}
		public BrileBex Is360Cooper(String site, Int32 ResId)
		{
			BrileBex dr = new BrileBex();
			if (site.Length > 0)
			{
				String postdata = "id=" + ResId.ToString();
				HttpResult r = Static_Config.web.Post(site.Trim('/') + "/index.php?m=content&c=content_api&a=downIsCooper", postdata);
				Json_KY jk = new Json_KY(r.Html);
				dr.Json = jk;
				if (jk.IsOK)
				{
					// DataInt is 1 only when the data text is "true" in any letter case, so "True"
					// gives 1 while "false" or any other text gives -1. A failed reply leaves it
					// at its default.
					dr.DataInt = jk.Datas.ToLower() == "true" ? 1 : -1;
				}
				else { dr.ErrCode = ErrorCode.UnJson; dr.ErrMsg = r.StatusDescription; dr.DataStr = r.StatusDescription; }
			}
			else { dr.ErrMsg = "不支持的站点"; dr.ErrCode = ErrorCode.SiteUnSupport; }
			return dr;
		}
		/// <summary>
		/// 获取站点的合作站信息
		/// </summary>
		/// <param name="did"></param>
		/// <param name="CooperId"></param>
		/// <returns></returns>
		public CooperResult CooperListByResId(DidAPI.DidEnum did, Int32 id)
		{
			// Searches partner entries whose soft_ids list holds this resource id.
			return CooperList(DidAPI.GetSiteApi(did), "soft_ids", id.ToString());
		}
		/// <summary>
		/// 获取站点的合作站信息
		/// </summary>
		/// <param name="did"></param>
		/// <param name="CooperId"></param>
		/// <returns></returns>
		public CooperResult CooperListByResId(int did, Int32 id)
		{
			return CooperList(DidAPI.GetSiteApi(did), "soft_ids", id.ToString());
		}
		/// <summary>
		/// 获取站点的合作站信息
		/// </summary>
		/// <param name="did"></param>
		/// <param name="CooperId"></param>
		/// <returns></returns>
		public CooperResult CooperList(DidAPI.DidEnum did, Int32 id)
		{
			// Matches on the partner entry's own id rather than on a resource id.
			return CooperList(DidAPI.GetSiteApi(did), "id", id.ToString());
		}
		/// <summary>
		/// 获取站点的合作站信息
		/// </summary>
		/// <param name="did"></param>
		/// <param name="CooperId"></param>
		/// <returns></returns>
		public CooperResult CooperList(Int32 did, Int32 id)
		{
			return CooperList(DidAPI.GetSiteApi(did), "id", id.ToString());
		}
		/// <summary>
		/// 获取站点的合作站信息
		/// </summary>
		/// <param name="did"></param>
		/// <param name="CooperId"></param>
		/// <returns></returns>
		public CooperResult CooperList(DidAPI.DidEnum did, String name)
		{
			return CooperList(DidAPI.GetSiteApi(did), "name", name);
		}
		/// <summary>
		/// 获取站点的合作站信息
		/// </summary>
		/// <param name="did"></param>
		/// <param name="CooperId"></param>
		/// <returns></returns>
		public CooperResult CooperList(Int32 did, String name)
		{
			return CooperList(DidAPI.GetSiteApi(did), "name", name);
		}
		String ConvertUrl(String url)
		{
			if (url.StartsWith("//", StringComparison.OrdinalIgnoreCase))
			{
				return "https:" + url;
			}
			return url;
		}
		/// <summary>
		/// This is the shared worker for every CooperList overload; search_type names the field the
		/// server matches keyword against.
		/// </summary>
		CooperResult CooperList(String site,string search_type, String keyword)
		{
			CooperResult cr = new CooperResult();
			if (site.Length > 0)
			{
				// Only page 1 is requested, so entries on later pages are not read. The keyword is
				// URL-encoded as UTF-8 so that names with spaces or non-ASCII text survive the
				// form body.
				String postdata = "page=1&search_name="+ search_type + "&keyword=" + Static_Config.web.UrlEncode(keyword,System.Text.Encoding.UTF8);
				HttpResult r = Static_Config.web.Post(site.Trim('/') + "/index.php?m=content&c=content_api&a=CooperList", postdata);
				Json_KY jk = new Json_KY(r.Html);
				if (jk.IsOK)
				{
					JArray jr = jk.GetDataList();
					// Each item of the data list is cast to JObject, so the reply must list
					// objects. A missing id or name gives null, and a missing url becomes an empty
					// string before ConvertUrl.
					foreach (JObject jo in jr)
					{
						CooperInfo cf = new CooperInfo()
						{
							Id = jo["id"]?.ToString(),
							Name = jo["name"]?.ToString(),
							Url = ConvertUrl(jo["url"]?.ToString() ?? ""),
							ChannelId = jo["cooper"].ToInt(),
							CreateTime = jo["inputtime"].ToInt64(),
							UpdateTime = jo["updatetime"].ToInt64(),
							DownTotal = jo["down_total"].ToInt(),
							DownMonth = jo["down_month"].ToInt(),
							DownWeek = jo["down_week"].ToInt(),
							DownToday = jo["down_today"].ToInt()
						};
						// soft_ids is a comma list such as "12,,34"; the empty pieces are skipped,
						// so that example adds 12 and 34; a missing soft_ids adds none.
						String[] softs = (jo["soft_ids"]?.ToString() ?? "").Split(',');
						for (int i = 0; i < softs.Length; i++)
						{
							if (softs[i].Length == 0) continue;
							cf.SoftIds.Add(softs[i].ToInt());
						}
						cr.List.Add(cf);
					}
				}
				else { cr.ErrCode = ErrorCode.UnJson; cr.ErrMsg = r.StatusDescription; }
			}
			else { cr.ErrMsg = "不支持的站点"; cr.ErrCode = ErrorCode.SiteUnSupport; }
			return cr;
		}
		/// <summary>
		/// 获取下载统计
		/// </summary>
		/// <param name="did"></param>
		/// <param name="CooperId"></param>
		/// <param name="starttime"></param>
		/// <param name="endtime"></param>
		/// <returns></returns>
		public BrileBex GetDownHits(int did, Int32 CooperId, long starttime, long endtime)
		{
			// The int did is turned into the enum through DidAPI.GetDid and then resolved by the
			// enum overload, unlike the other int overloads, which call GetSiteApi directly.
			return GetDownHits(DidAPI.GetDid(did), CooperId, starttime, endtime);
		}
		/// <summary>
		/// 获取下载统计
		/// </summary>
		/// <param name="did"></param>
		/// <param name="CooperId"></param>
		/// <param name="starttime"></param>
		/// <param name="endtime"></param>
		/// <returns></returns>
		public BrileBex GetDownHits(DidAPI.DidEnum did, Int32 CooperId, long starttime, long endtime)
		{
			return GetDownHits(DidAPI.GetSiteApi(did), CooperId, starttime, endtime);
		}
		public BrileBex GetDownHits(String site, Int32 CooperId,long starttime,long endtime)
		{
			BrileBex dr = new BrileBex();
			// For an empty site only SiteUnSupport is set here, with no ErrMsg.
			if (site.Length > 0)
			{
				// The cooper id is always sent. The time range is added only when both bounds are
				// above zero, so passing 0 for either sends no range at all.
				String postdata = "cooperid=" + CooperId.ToString();
				if (starttime > 0 && endtime > 0)
				{
					postdata += "&starttime=" + starttime.ToString() + "&endtime=" + endtime.ToString();
				}
				// Only the response body is kept here; a failed request or an error reply sets
				// UnJson with the reply's msg, and DataInt stays at its default.
				String result = Static_Config.web.Post(site.Trim('/') + "/index.php?m=content&c=api&a=getCooperDownHitsByTimeId", postdata).Html;
				Json_KY jk = new Json_KY(result);
				dr.Json = jk;
				if (jk.IsOK)
				{
					// A reply without down_hits in its data yields 0.
					dr.DataInt = jk.GetData("down_hits", 0);
				}
				else { dr.ErrCode = ErrorCode.UnJson; dr.ErrMsg = jk.Msg; }
			}
			else { dr.ErrCode = ErrorCode.SiteUnSupport; }
			return dr;
		}

		/// <summary>
		/// 保存软资讯合作站
		/// </summary>
		/// <param name="did"></param>
		/// <param name="ChannelId"></param>
		/// <param name="url"></param>
		/// <returns></returns>
		public BrileBex SaveSoftCooper(DidAPI.DidEnum did, int ChannelId, string Name, String Url, string Note)
		{
			return SaveSoftCooper(DidAPI.GetSiteApi(did), ChannelId, Name, Url, Note);
		}
		/// <summary>
		/// 保存软资讯合作站
		/// </summary>
		/// <param name="did"></param>
		/// <param name="ChannelId"></param>
		/// <param name="url"></param>
		/// <returns></returns>
		public BrileBex SaveSoftCooper(int did, int ChannelId, string Name, String Url, string Note)
		{
			return SaveSoftCooper(DidAPI.GetSiteApi(did), ChannelId, Name,Url,Note);
		}
		public BrileBex SaveSoftCooper(string site, int ChannelId,string Name, String Url,string Note)
		{
			BrileBex dr = new BrileBex();
			if (site.Length > 0)
			{
				// Name, url and note are URL-encoded as UTF-8, and the channel id goes out as the
				// cooperid field. Like GetDownHits, this call uses the c=api controller rather
				// than content_api.
				String postdata = "cooperid=" + ChannelId.ToString() + "&name=" + Static_Config.web.UrlEncode(Name, System.Text.Encoding.UTF8) + "&url=" + Static_Config.web.UrlEncode(Url, System.Text.Encoding.UTF8) + "&note=" + Static_Config.web.UrlEncode(Note, System.Text.Encoding.UTF8);
				HttpResult r = Static_Config.web.Post(site.Trim('/') + "/index.php?m=content&c=api&a=SaveSoftCooper", postdata);
				Json_KY jk = new Json_KY(r.Html);
				dr.Json = jk;
				// Success copies the reply's code and message. Failure joins the status
				// description and the raw body with "=>" in ErrMsg.
				if (jk.IsOK)
				{
					dr.DataInt = jk.Code;
					dr.DataStr = jk.Msg;
				}
				else { dr.ErrMsg = r.StatusDescription+"=>"+r.Html; dr.DataStr = r.StatusDescription; }
			}
			else { dr.ErrMsg = "不支持的站点"; dr.ErrCode = ErrorCode.SiteUnSupport; }
			return dr;
		}
	}
}
