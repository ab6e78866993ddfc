/*
 * Reads keywords from the Ajax material endpoint and uploads match-type and bid changes,
 * translating between Ajax numeric codes and the program's own enums. Read methods fill an
 * AjaxPostPara with field names, a level and a condition, fetch with GetMaterial, parse
 * data.listData and normalize each KeywordEntity with ConvertKeyword. Upload methods build the
 * params JSON, post it through HttpRequestUtility inside the base retry helper, check the status,
 * and use CheckKeywordError to turn the per-keyword error object into an id-to-message map.
 * Exceptions raised in each public method go to the base ThrowException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Cache;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using VALNOTRA.Ajax.Supplier.AjaxComm;
using VALNOTRA.Ajax.Supplier.AjaxModel;

using VALNOTRA.Common;

namespace VALNOTRA.Ajax.Supplier
{
    internal class AjaxKeywordSupplier : AjaxSupplierBase
    {
        public AjaxKeywordSupplier(string httpCookie)
            : base(httpCookie)
        {
        }

        /// <summary>
        /// 示例
        ///  http://fengche.baidu.com/vega/MOD/async/entity?path=mod/unittree/load/&level=kwrdinfo&kwrdids=["312433"]
        /// </summary>
        /// <param name="keywordIds"></param>
        /// <returns></returns>
        public List<KeywordEntity> GetKeywordBasicInfo(IList<long> keywordIds)
        {
            //组装获取数据的参数
            var resultKeywords = new List<KeywordEntity>();
            // Only the listed fields are asked for, so KeywordEntity properties outside this set
            // stay at their defaults after deserialization.
            var postPara = new AjaxPostPara();
            postPara.Fields = new List<string>();
            postPara.Fields.Add("winfoid");
            postPara.Fields.Add("bid");
            postPara.Fields.Add("wordstat");
            postPara.Fields.Add("pausestat");
            postPara.Fields.Add("pcshowq");
            postPara.Fields.Add("mshowq");
            postPara.Fields.Add("wctrl");
            postPara.Fields.Add("wmatch");
            postPara.Fields.Add("unitbid");
            postPara.Fields.Add("pcqscore");
            postPara.Fields.Add("mqscore");
            postPara.Level = "wordinfo";
            postPara.Condition = new Dictionary<string, List<long>>();
            // The keyword ids filter the query through the winfoid condition.
            postPara.Condition.Add("winfoid", keywordIds.ToList());
            try
            {
                var resultJson = GetMaterial(postPara);
                // This calls the base check directly and bypasses this class's override, so a 400
                // or 700 status does not throw the keyword-specific exceptions here.
                base.CheckResponseResult(resultJson);
                JObject jresult = JObject.Parse(resultJson);
                // If data or listData is missing, the indexer returns null and the next access
                // throws; the catch below then hands that to ThrowException.
                var keywordDataList = jresult["data"]["listData"].Children().ToList();
                KeywordEntity keywordEntity;
                foreach (var keywordData in keywordDataList)
                {
                    // Each row is deserialized on its own and then converted in place, so every
                    // returned entity already carries the program's status, match-type and score
                    // codes.
                    keywordEntity = JsonConvert.DeserializeObject<KeywordEntity>(keywordData.ToString());
                    ConvertKeyword(keywordEntity);
                    resultKeywords.Add(keywordEntity);
                }
                CheckKeywordError(resultJson);
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
            return resultKeywords;
        }

        /// <summary>
        /// 获取关键词的详细信息，包括推广数据
        /// </summary>
        /// <param name="keywordIds"></param>
        /// <returns></returns>
        public List<KeywordEntity> GetKeywordDetailInfo(string startTime, string endTime,IList<long> planIds,IList<long> unitIds)
        {
            //组装获取数据的参数
            var resultKeywords = new List<KeywordEntity>();
            var postPara = new AjaxPostPara();
            postPara.Fields = new List<string>();
            postPara.Fields.Add("showword");
            postPara.Fields.Add("wordstat");
            postPara.Fields.Add("bid");
            postPara.Fields.Add("wmatch");
            postPara.Fields.Add("pcshowq");
            postPara.Fields.Add("mshowq");
            postPara.Fields.Add("showqstat");
            postPara.Fields.Add("clks");
            postPara.Fields.Add("paysum");
            postPara.Fields.Add("shows");
            postPara.Fields.Add("trans");
            postPara.Fields.Add("avgprice");
            postPara.Fields.Add("winfoid");
            postPara.Fields.Add("unitid");
            postPara.Fields.Add("planid");
            postPara.Fields.Add("unitbid");
            postPara.Fields.Add("wordid");
            postPara.Fields.Add("shadow_wurl");
            postPara.Fields.Add("pausestat");
            postPara.Fields.Add("activestat");
            postPara.Fields.Add("wctrl");
            postPara.Fields.Add("wurl");
            postPara.Fields.Add("shadow_wurl");
            postPara.Fields.Add("mwurl");
            postPara.Fields.Add("shadow_mwurl");
            postPara.Fields.Add("pcqscore");
            postPara.Fields.Add("mqscore");
            postPara.Fields.Add("planname");
            postPara.Fields.Add("unitname");
            postPara.Level = "wordinfo";
            // A row cap is sent with the request.
            postPara.Limit = 18000;
            postPara.StartTime = startTime;
            postPara.EndTime = endTime;
            postPara.Condition=new Dictionary<string,List<long>>();
            // Plan ids win over unit ids; unit ids are used only when planIds is null. If both are
            // null, the condition dictionary stays empty.
            if (planIds != null)
            {
                postPara.Condition.Add("planid",planIds.ToList());
            }
            else if(unitIds!=null)
            {
                postPara.Condition.Add("unitid", unitIds.ToList());
            }
            try
            {
                var resultJson = GetMaterial(postPara);
                // This is the base check again, so a non-200 status does not throw here, and rows
                // that are present are still read.
                base.CheckResponseResult(resultJson);
                JObject jresult = JObject.Parse(resultJson);
                var keywordDataList = jresult["data"]["listData"].Children().ToList();
                KeywordEntity keywordEntity;
                foreach (var keywordData in keywordDataList)
                {
                    keywordEntity = JsonConvert.DeserializeObject<KeywordEntity>(keywordData.ToString());
                    ConvertKeyword(keywordEntity);
                    resultKeywords.Add(keywordEntity);
                }
                CheckKeywordError(resultJson);
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
            return resultKeywords;
        }

        public IDictionary<long, string> UploadKeywordMatchType(IEnumerable<long> keywordIds, WordMatchType matchType)
        {
            //调用Ajax接口提交请求
            string result = string.Empty;
            try
            {
                // Maps the enum to the Ajax wmatch code. Precise, ModifiedMatch and Recommend all
                // become 31; an unmapped value gives -1.
                var ajaxMatchType = GetAjaxMatchType(matchType);

                var jsonObj = new ModifyKeywordAjaxPostPara();
                jsonObj.KeywordIds = keywordIds.Select(k => k.ToString()).ToList();
                jsonObj.CheckAll = false;
                jsonObj.MtlCond = new MtlCond();
                jsonObj.MtlCond.LevelCond = new Dictionary<string, string>();
                // LevelCond scopes the change to the current user id.
                jsonObj.MtlCond.LevelCond.Add("userid", this.UserId);
                jsonObj.Items = new Dictionary<string, string>();
                jsonObj.Items.Add("wmatch", ajaxMatchType.ToString());
                // The three variants that share wmatch 31 are told apart by wctrl 3, 0 and 1.
                // These are the same values ConvertKeyword reads back through ExactPhrase.
                if (matchType == WordMatchType.Precise)
                {
                    jsonObj.Items.Add("wctrl", "3");
                }
                else if (matchType == WordMatchType.ModifiedMatch)
                {
                    jsonObj.Items.Add("wctrl", "0");
                }
                else if (matchType == WordMatchType.Recommend)
                {
                    jsonObj.Items.Add("wctrl", "1");
                }
                // Null properties such as unset members of ModifyKeywordAjaxPostPara are left out
                // of the JSON.
                var paraStr = JsonConvert.SerializeObject(jsonObj, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                var paramDic = new Dictionary<string, string>();
                paramDic.Add("path", "vega/MOD/async/keyword");
                paramDic.Add("params", paraStr);
                paramDic.Add("userid", this.UserId);
                paramDic.Add("token", this.UserToken);
                string requestURl = string.Format("{0}?{1}", this.AjaxRequestBaseUrl, "path=vega/MOD/async/keyword");
                HttpRequestUtility webUtility = new HttpRequestUtility(this.UserId, this.RequestedCookie);

                // Only the HTTP send is retried; the response check below runs once on the final
                // result.
                result = base.DoRetryFunction<string>(() =>
                {
                    return webUtility.SendHttpRequest(requestURl, paramDic);
                });

                //检查ajax响应的结果
                base.CheckResponseResult(result);
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
            // The per-keyword errors are returned even when the request succeeded. If no response
            // was received, the empty string fails to parse inside CheckKeywordError, which logs
            // the failure and returns an empty map.
            return CheckKeywordError(result);
        }

        public IDictionary<long, int> UploadKeywordBid(IDictionary<long, float> keywordBids, out IDictionary<long, string> errorList)
        {
            var resultStatus = new Dictionary<long, int>();
            // Assigned before the try, so the out parameter is set on every path.
            errorList = new Dictionary<long, string>();
            try
            {
                var jsonObj = new ModifyKeywordAjaxPostPara();
                jsonObj.Items = new Dictionary<string, string>();
                jsonObj.Items.Add("bid", keywordBids.ToString());

                var paramDic = new Dictionary<string, string>();
                paramDic.Add("path", "vega/MOD/keyword/diffbid");
                paramDic.Add("params",string.Empty);
                paramDic.Add("userid", this.UserId);
                paramDic.Add("token", this.UserToken);

                StringBuilder bidParams=new StringBuilder();
                foreach(var keywordBid in keywordBids)
                {
                    if (bidParams.Length > 0)
                    {
                        bidParams.Append(",");
                    }
                    // Each pair becomes a quoted id and a bare number. For example, {7: 1.5, 9: 2}
                    // builds "7":1.5,"9":2.
                    bidParams.Append("\"").Append(keywordBid.Key.ToString()).Append("\"").Append(":").Append(keywordBid.Value);
                }
                // Doubled braces are literal braces in string.Format, which gives
                // {"winfoid2bid":{"7":1.5,"9":2}}.
                var paraStr = string.Format("{{\"winfoid2bid\":{{{0}}}}}", bidParams.ToString());

                HttpRequestUtility webUtility = new HttpRequestUtility(this.UserId, this.RequestedCookie);

                // The placeholder added above is replaced with the built JSON before sending.
                paramDic["params"] = paraStr;

                string requestURl = string.Format("{0}?{1}", this.AjaxRequestBaseUrl, "path=vega/MOD/keyword/diffbid");

                var result = base.DoRetryFunction<string>(() =>
                {
                    return webUtility.SendHttpRequest(requestURl, paramDic);
                });

                //检查ajax响应的结果
                base.CheckResponseResult(result);

                JObject jresult = JObject.Parse(result);
                // Each child of data is expected to be a property named by keyword id, whose value
                // holds the new wordstat.
                foreach (var item in jresult["data"])
                {
                    // Children that are not properties, or that have no wordstat, are skipped.
                    if (item.HasValues && item is JProperty && item.First["wordstat"] != null)
                    { 
                        var prop=item as JProperty;
                        long newKeywordId;
                        // Names that are not numbers are ignored, and for a repeated id only the
                        // first status is kept.
                        if(long.TryParse(prop.Name,out newKeywordId) && !resultStatus.ContainsKey(newKeywordId))
                        {
                            // For example, wordstat 13 becomes UnitNotPromote, while 2 becomes 43
                            // through the +41 shift in GetKeywordStatus.
                            var newStatus = this.GetKeywordStatus((int)prop.Value["wordstat"]);
                            resultStatus.Add(newKeywordId, newStatus);
                        }
                    }
                }
                // Ids the server rejected are copied into the out map alongside the statuses of
                // the ids it accepted.
                var failResult = CheckKeywordError(result);
                foreach(var faile in failResult)
                {
                    if (!errorList.ContainsKey(faile.Key))
                    {
                        errorList.Add(faile.Key, faile.Value);
                    }
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
            return resultStatus;
        }

        /// <summary>
        /// Adds keyword-specific handling after the base check. A 200 status passes. A 400 status
        /// throws code 802, with a deleted-id message if the raw text contains code 611 and a
        /// bid-too-low message otherwise. A 700 status throws 802 as deleted. A 401 status and any
        /// other status pass without throwing. The methods in this class call
        /// base.CheckResponseResult directly and so bypass this override.
        /// </summary>
        protected override void CheckResponseResult(string result)
        {
            base.CheckResponseResult(result);
            JObject resultJson = JObject.Parse(result);

            string statusCode = resultJson["status"].ToString();
            var exceptionInfo = new StringBuilder();

            switch (statusCode)
            {
                //json响应结果正常
                case "200":
                    break;
                //关键词操作不合法
                case "400":
                    //关键词不存在
                    if (result.Contains("\"code\":611"))
                    {
                        exceptionInfo.AppendLine("Msg:关键词ID 不存在");
                    }
                    else
                    {
                        exceptionInfo.AppendLine("Msg:关键词价格过低");
                    }
                    exceptionInfo.AppendLine(string.Format("Result:{0}", result));
                    throw new AjaxRequestException("802", exceptionInfo.ToString());
                //关键词已删除
                case "700":
                    throw new AjaxRequestException("802", "Msg:关键词已删除。JsonString：" + result);
                //鉴权错误，token已过期
                case "401":
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds a keyword-id-to-message map from the response's error object. The map stays empty
        /// when the status is 200 or when error has no children.
        /// </summary>
        private IDictionary<long, string> CheckKeywordError(string result)
        {
            var errorList = new Dictionary<long, string>();
            try
            {
                JObject jresult = JObject.Parse(result);
                var status = (int)jresult["status"];
                // If error is missing, the indexer returns null and the call throws; the catch
                // then logs and returns the empty map.
                if (status != 200 && jresult["error"].Children().Count() > 0)
                {
                    var errors = jresult["error"].Children().ToList();
                    string keywordId, errCode, errMessage;
                    long newWordId;
                    foreach (var error in errors)
                    {
                        if (error is JProperty)
                        {
                            // The property name is the keyword id. Its value holds either a
                            // winfoid or a bid sub-object with code and message, and winfoid is
                            // checked first.
                            keywordId = (error as JProperty).Name;
                            errCode = string.Empty;
                            errMessage = string.Empty;
                            if ((error as JProperty).Value.SelectToken("winfoid.code") != null)
                            {
                                errCode = (error as JProperty).Value.SelectToken("winfoid.code").ToString();
                                errMessage = Convert.ToString((error as JProperty).Value.SelectToken("winfoid.message"));
                            }
                            else if ((error as JProperty).Value.SelectToken("bid.code") != null)
                            {
                                errCode = (error as JProperty).Value.SelectToken("bid.code").ToString();
                                errMessage = Convert.ToString((error as JProperty).Value.SelectToken("bid.message"));
                            }
                            // Codes 611 and 5 get fixed messages (deleted, and bid too low). Any
                            // other code keeps the server's message, or an empty string when
                            // neither sub-object was found.
                            switch (errCode)
                            {
                                case "611":
                                    errMessage = "关键词已删除。";
                                    break;
                                case "5":
                                    errMessage = "关键词出价过低。";
                                    break;
                                default:
                            
                                    break;
                            }
                            // Ids that are not numbers are dropped silently.
                            if (long.TryParse(keywordId, out newWordId))
                            {
                                errorList.Add(newWordId, errMessage);
                            }
                        }
                    }
                } 
            }
            catch(Exception ex)
            {
                // Entries added before the failure stay in the returned map, so the caller may get
                // a partial result.
                LogHandlerService.DefaultLogger.WriteLog(ex);
                return errorList;
            }
            return errorList;
        }

        /// <summary>
        /// Normalizes a deserialized keyword in place. The status goes through GetKeywordStatus.
        /// Match codes 15 and 63 become ExactMatch and PlainMatch. Code 31 is split by ExactPhrase:
        /// 3 gives Precise, 0 gives ModifiedMatch, and anything else gives Recommend. Any other
        /// match code is left unchanged.
        /// </summary>
        private void ConvertKeyword(KeywordEntity keyword)
        {
            keyword.Status = GetKeywordStatus(keyword.Status);

            switch (keyword.MatchType)
            {
                case 15:
                    keyword.MatchType = (int)WordMatchType.ExactMatch;
                    break;
                case 63:
                    keyword.MatchType = (int)WordMatchType.PlainMatch;
                    break;
                case 31:
                    if (keyword.ExactPhrase == 3)
                    {
                        keyword.MatchType = (int)WordMatchType.Precise;
                    }
                    else if (keyword.ExactPhrase == 0)
                    {
                        keyword.MatchType = (int)WordMatchType.ModifiedMatch;
                    }
                    else
                    {
                        keyword.MatchType = (int)WordMatchType.Recommend;
                    }
                    break;
            }

            //关键词的出价，优先取bid，bid取不到，则取unitbid            
            if (string.IsNullOrEmpty(keyword.Bid))
            {
                keyword.Bid = keyword.UnitBid;
            }

            // Both scores go through the same remapping. A null score becomes -1.
            keyword.PcQScore = GetKeywordQualityScore(keyword.PcQScore);
            keyword.MQScore = GetKeywordQualityScore(keyword.MQScore);

            //如果取不到关键词的默认到访地址，则取实际生效的用户自定义到访地址
            if (!string.IsNullOrEmpty(keyword.LinkUrlNew))
            {
                keyword.LinkUrl = keyword.LinkUrlNew;
            }
            // The mobile URL follows the same rule as the PC URL above.
            if (!string.IsNullOrEmpty(keyword.MobileLinkUrlNew))
            {
                keyword.MobileLinkUrl = keyword.MobileLinkUrlNew;
            }
        }

        /// <summary>
        /// The reverse of ConvertKeyword's match mapping. Because three variants share 31, the
        /// caller must also send wctrl to tell them apart.
        /// </summary>
        private int GetAjaxMatchType(WordMatchType matchType)
        {
            switch (matchType)
            {
                //精确匹配
                case WordMatchType.ExactMatch:
                    return 15;
                //广泛匹配
                case WordMatchType.PlainMatch:
                    return 63;
                case WordMatchType.Precise:
                    return 31;
                case WordMatchType.Recommend:
                    return 31;
                case WordMatchType.ModifiedMatch:
                    return 31;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Codes 13 and 14 become named display statuses. Every other code is shifted by 41; for
        /// example, 0 becomes 41 and 2 becomes 43.
        /// </summary>
        private int GetKeywordStatus(int ajaxStatusValue)
        {
            switch (ajaxStatusValue)
            {
                case 13:
                    return (int)KeywordDisplayStatus.UnitNotPromote;
                case 14:
                    return (int)KeywordDisplayStatus.PlanNotPromote;
                default:
                    return ajaxStatusValue + 41;
            }
        }

        /// <summary>
        /// Null becomes -1. The function swaps 11 and 13, keeps 12, and maps 21 to 22, 22 to -1, 23
        /// to 21 and 30 to 3. Other values pass through unchanged.
        /// </summary>
        private int GetKeywordQualityScore(int? ajaxQualityScore)
        {
            int realQualityScore = ajaxQualityScore ?? -1;
            switch (ajaxQualityScore ?? -1)
            {
                case 11:
                    realQualityScore = 13;
                    break;
                case 12:
                    break;
                case 13:
                    realQualityScore = 11;
                    break;
                case 21:
                    realQualityScore = 22;
                    break;
                case 22:
                    realQualityScore = -1;
                    break;
                case 23:
                    realQualityScore = 21;
                    break;
                case 30://冷启动中
                    realQualityScore = 3;
                    break;
                default:
                    break;
            }
            return realQualityScore;
        }
    }
}
