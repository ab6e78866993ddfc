/*
 * Reads plan data through the Ajax material endpoint and uploads a plan's mobile price factor.
 * Read methods fill an AjaxPostPara with plan fields at planinfo level, fetch with GetMaterial,
 * and usually check with this class's CheckResponseResult, which treats an empty listData as a
 * deleted plan. Each deserialized PlanEntity is then normalized by ConvertPlan into the program's
 * status and device codes. UploadMPriceFactor posts hand-built JSON through the base retry helper
 * and checks it with CheckResponseMPriceFactor. Exceptions raised in the public methods go to
 * ThrowException.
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

namespace VALNOTRA.Ajax.Supplier
{
    internal class AjaxPlanSupplier : AjaxSupplierBase
    {
        public AjaxPlanSupplier(string httpCookie)
            : base(httpCookie)
        { 
        }

        /// <summary>
        /// 获取推广计划的基本信息
        /// </summary>
        /// <param name="pladIds"></param>
        /// <returns></returns>
        public List<PlanEntity> GetPlanBasicInfo(List<long> pladIds)
        {
            var resultPlanList = new List<PlanEntity>();
            var postPara = new AjaxPostPara();
            postPara.Fields = new List<string>();
            postPara.Fields.Add("planid");
            postPara.Fields.Add("planname");
            postPara.Fields.Add("planstat");
            postPara.Fields.Add("pausestat");
            postPara.Fields.Add("deviceprefer");
            postPara.Fields.Add("devicecfgstat");
            postPara.Fields.Add("mPriceFactor");
            postPara.Fields.Add("wregion");
            postPara.Condition = new Dictionary<string, List<long>>();
            // The caller's list object is stored directly in the condition.
            postPara.Condition.Add("planid", pladIds);
            postPara.Level = "planinfo";
            postPara.StartTime = "";
            postPara.EndTime = "";
            try
            {
                var resultJson = this.GetMaterial(postPara);
                // This is the override, so an empty result throws code 802 as a deleted plan.
                CheckResponseResult(resultJson);
                JObject jresult = JObject.Parse(resultJson);
                var planList = jresult["data"]["listData"].Children().ToList();
                PlanEntity planEntity;
                foreach (var plan in planList)
                {
                    planEntity = JsonConvert.DeserializeObject<PlanEntity>(plan.ToString());
                    ConvertPlan(planEntity);
                    resultPlanList.Add(planEntity);
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
            return resultPlanList;
        }

        /// <summary>
        /// 获取推广计划的详细信息，包括推广数据
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public List<PlanEntity> GetPlanDetailInfo(string startTime,string endTime,IEnumerable<long> planIds=null)
        {
            var resultPlanList = new List<PlanEntity>();
            var postPara = new AjaxPostPara();
            postPara.Fields = new List<string>();
            postPara.Fields.Add("planid");
            postPara.Fields.Add("planname");
            postPara.Fields.Add("planstat");
            postPara.Fields.Add("pausestat");
            postPara.Fields.Add("deviceprefer");
            postPara.Fields.Add("devicecfgstat");
            postPara.Fields.Add("shows");
            postPara.Fields.Add("clks");
            postPara.Fields.Add("paysum");
            postPara.Fields.Add("trans");
            postPara.Fields.Add("wbudget");
            postPara.Fields.Add("wregion");
            postPara.Fields.Add("showprob");
            postPara.Fields.Add("plancyc");
            postPara.Fields.Add("negative");
            postPara.Fields.Add("accuratenegative");
            postPara.Fields.Add("ipblack");
            postPara.Fields.Add("mPriceFactor");
            postPara.Level = "planinfo";
            postPara.StartTime = startTime;
            postPara.EndTime = endTime;
            // The condition is set only when ids are given; otherwise it stays null, and the
            // request covers all plans in the account.
            if (planIds != null && planIds.Any())
            {
                postPara.Condition = new Dictionary<string, List<long>>();
                postPara.Condition.Add("planid", planIds.ToList());
            }

            try
            {
                var resultJson = this.GetMaterial(postPara);
                //不指定计划时，计划个数是0只说明账户下没有计划
                if (postPara.Condition != null)
                {
                    CheckResponseResult(resultJson);
                }
                else
                {
                    base.CheckResponseResult(resultJson);
                }
                JObject jresult = JObject.Parse(resultJson);
                var planList = jresult["data"]["listData"].Children().ToList();
                PlanEntity planEntity;
                foreach (var plan in planList)
                {
                    planEntity = JsonConvert.DeserializeObject<PlanEntity>(plan.ToString());
                    ConvertPlan(planEntity);
                    resultPlanList.Add(planEntity);
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }
            return resultPlanList;
        }

        /// <summary>
        /// 获取推荐计划的运行状态
        /// </summary>
        /// <param name="planIds">推广计划ID列表</param>
        /// <returns>IDictionary(long,int):字典，key:计划ID,Value:推广计划状态</returns>
        public IDictionary<long, int> GetPlanStatus(IList<long> planIds)
        {
            var resultPlanStatus = new Dictionary<long, int>();

            var getPlanStatusPostPara = new AjaxPostPara();
            getPlanStatusPostPara.Fields = new List<string>();
            getPlanStatusPostPara.Fields.Add("planid");
            getPlanStatusPostPara.Fields.Add("planstat");
            getPlanStatusPostPara.Condition = new Dictionary<string, List<long>>();
            // A null planIds throws here, inside the try, and goes to ThrowException. No time
            // range is set for this query.
            getPlanStatusPostPara.Condition.Add("planid", planIds.ToList());
            getPlanStatusPostPara.Level = "planinfo";

            try
            {
                var resultJson =  this.GetMaterial(getPlanStatusPostPara);
                CheckResponseResult(resultJson);
                JObject jresult = JObject.Parse(resultJson);
                var planList = jresult["data"]["listData"].Children().ToList();
                PlanEntity planEntity;

                foreach (var plan in planList)
                {
                    planEntity = JsonConvert.DeserializeObject<PlanEntity>(plan.ToString());
                    ConvertPlan(planEntity);
                    // Status is already converted, for example Ajax 0 becomes 21. A duplicate plan
                    // id makes Add throw, which goes to ThrowException.
                    resultPlanStatus.Add(planEntity.PlanId, planEntity.Status);
                }
            }
            catch (Exception ex)
            {
                ThrowException(ex);
            }

            return resultPlanStatus;
        }

        public void UploadMPriceFactor(long planId, float mPriceFactor)
        {
            //调用Ajax接口提交请求
            string result;
            try
            {

                var paramDic = new Dictionary<string, string>();
                paramDic.Add("path", "vega/MOD/plan");
                // For example, plan 12 with factor 1.5 gives
                // {"planid":["12"],"items":{"mPriceFactor":"1.5"}}, with both values sent as
                // strings.
                paramDic.Add("params", string.Format("{{\"planid\":[\"{0}\"],\"items\":{{\"mPriceFactor\":\"{1}\"}}}}", planId, mPriceFactor));
                paramDic.Add("userid", this.UserId);
                paramDic.Add("token", this.UserToken);
                string requestURl = string.Format("{0}?{1}", this.AjaxRequestBaseUrl, "path=vega/MOD/plan");
                HttpRequestUtility webUtility = new HttpRequestUtility(this.UserId, this.RequestedCookie);

                result = base.DoRetryFunction<string>(() =>
                {
                    return webUtility.SendHttpRequest(requestURl, paramDic);
                });

                //检查ajax响应的结果
                CheckResponseMPriceFactor(result);
            }
            catch (Exception ex)
            {
                this.ThrowException(ex);
            }
        }

        /// <summary>
        /// The base check runs first. After that, status 300 always throws code 9005. The message
        /// is filled in only when the raw text contains code 415; otherwise it is empty.
        /// </summary>
        protected void CheckResponseMPriceFactor(string result)
        {
            base.CheckResponseResult(result);

            StringBuilder errInfo = new StringBuilder();
            JObject resultJson = JObject.Parse(result);
            string statusCode = resultJson["status"].ToString();
            switch (statusCode)
            {
                //json响应结果正常
                case "200":
                    break;
                case "300":
                    if (result.Contains("\"code\":415"))
                    {
                        errInfo.AppendLine("当前推广计划不是全设备投放，无需设置移动出价比例");
                    }
                    throw new AjaxRequestException("9005", errInfo.ToString());
                default:
                    break;
            }
        }

        /// <summary>
        /// After the base check, a 200 status with an empty listData throws code 802 as a deleted
        /// plan. Every other status passes here.
        /// </summary>
        protected override void CheckResponseResult(string result)
        {
            base.CheckResponseResult(result);
            JObject resultJson = JObject.Parse(result);

            string statusCode = resultJson["status"].ToString();
            switch (statusCode)
            {
                //json响应结果正常
                case "200":
                    //如果计划个数是0，则是计划已经删除
                    if (resultJson["data"]["listData"].Count() < 1)
                    {
                        throw new AjaxRequestException("802", "Msg:推广计划已删除。JsonString：" + result);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Maps Ajax plan statuses 0, 1, 2, 3 and 11 to 21 through 25 in place; other statuses are
        /// left unchanged. DeviceType is 0 whenever DeviceStatus is null or 0, whatever
        /// DevicePrefer says. Otherwise DevicePrefer 0, 1 and 2 map to 1, 2 and 3, and any other
        /// value falls back to 0.
        /// </summary>
        private void ConvertPlan(PlanEntity plan)
        {
            //暂停却不是预算不足的状态
            switch (plan.Status)
            {
                case 0:
                    plan.Status = 21;
                    break;
                case 1:
                    plan.Status = 22;
                    break;
                case 2:
                    //预算不足的状态，扩大预算之后，恢复默认状态0
                    plan.Status = 23;
                    break;
                case 3:
                    //删除状态
                    plan.Status = 24;
                    break;
                case 11:
                    //删除状态
                    plan.Status = 25;
                    break;
                default:
                    break;
            }

            //设备类型
            if (plan.DeviceStatus==null || plan.DeviceStatus.Value == 0)//全设备
            {
                plan.DeviceType = 0;
            }
            else
            {
                switch (plan.DevicePrefer)
                {
                    case 0://只投放PC设备
                        plan.DeviceType = 1;
                        break;
                    case 1://只投放移动设备
                        plan.DeviceType = 2;
                        break;
                    case 2:
                        plan.DeviceType = 3;
                        break;
                    default:
                        plan.DeviceType = 0;
                        break;
                }
            }
        }
    }
}
