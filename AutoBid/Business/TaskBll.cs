/*
 * Business layer for bid tasks, exposed through the single static Instance. Plan status lookups go
 * to the IAjaxService from AjaxServiceFactory, and their int codes are cast to PlanStatus. Price
 * upload sends every price to the remote service first. It then saves locally only the keywords
 * missing from the returned error list, and returns the remote result unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using VALNOTRA.Ajax.Supplier;
using VALNOTRA.Autobid.Common;
using VALNOTRA.Common;
using VALNOTRA.MaterialDataAccess;

namespace VALNOTRA.AutoBid.Business
{
    /// <summary>
    /// 竞价任务业务
    /// </summary>
    public class TaskBll
    {
        /// <summary>
        /// 实例
        /// </summary>
        public static readonly TaskBll Instance = new TaskBll();

        /// <summary>
        /// 获取计划状态
        /// </summary>
        /// <param name="cookie">账户cookie</param>
        /// <param name="planIds">计划ID</param>
        /// <returns>key 计划ID value 计划状态</returns>
        public IDictionary<long, PlanStatus> GetPlanStatus(string cookie, IList<long> planIds)
        {
            // A service instance is obtained from the factory on each call.
            var planStatus = AjaxServiceFactory.GetIAjaxService().GetPlanStatus(cookie, planIds);
            // The cast does not check the value, so an int that names no PlanStatus member passes
            // through as that number.
            return planStatus.ToDictionary(p => p.Key, p => (PlanStatus)p.Value);
        }

        /// <summary>
        /// 上传价格，上传成功的词保存本地价格
        /// </summary>
        /// <param name="accountData">账户</param>
        /// <param name="cookie">账户cookie</param>
        /// <param name="keywordPrices">key 词编号 value 价格</param>
        /// <param name="errorIdList">上传失败的词ID列表</param>
        /// <returns>上传结果：key 词编号 value 词状态</returns>
        public IDictionary<long, int> UploadPrice(VALNOTRAAccountData accountData, string cookie, IDictionary<long, float> keywordPrices, out List<long> errorIdList)
        {
            IDictionary<long, string> errorList;
            var uploadResult = AjaxServiceFactory.GetIAjaxService().UploadPrice(cookie, keywordPrices, out errorList);
            // errorIdList receives the keys of the remote error list, which are the keyword IDs
            // whose upload failed.
            errorIdList = errorList.Keys.ToList();

            // Copied to a local because an out parameter cannot be used inside the lambda below.
            var failedIds = errorIdList;
            // Example: prices {1: 0.5, 2: 0.8, 3: 1.2} with failures {2} leave {1: 0.5, 3: 1.2} to
            // save locally.
            var uploaded = keywordPrices.Where(p => !failedIds.Contains(p.Key)).ToDictionary(p => p.Key, p => p.Value);
            // When every keyword failed, the local update is skipped entirely.
            if (uploaded.Any())
            {
                DataAccessFactory.GetIUpdateMaterialDal().UpdateKeywordPrice(accountData.ID, uploaded);
            }
            return uploadResult;
        }
    }
}
