/*
 * Declares batch updates to stored plans and keywords for one account, either by naming a property
 * and its value or through dedicated methods for keyword prices and for plan, unit and keyword
 * info arrays. Each method returns a bool.
 */
using System.Collections.Generic;
using VALNOTRA.Autobid.Common;

namespace VALNOTRA.MaterialDataAccess
{
    public interface IUpdateMaterialDal
    {

        /// <summary>
        /// Writes the same value to every id in objectIds; the overload below instead gives each id
        /// its own value.
        /// </summary>
        bool UpdatePlanBaseProperty(long accountId, string propertyName, IEnumerable<long> objectIds, object value);

        /// <summary>
        /// 修改计划基础属性，key为计划ID，object为属性值
        /// </summary>
        bool UpdatePlanBaseProperty(long accountId, string propertyName, IDictionary<long, object> objects);

        /// <summary>
        /// Works like the plan version above, with one value applied to every keyword id.
        /// </summary>
        bool UpdateKeywordBaseProperty(long accountId, string propertyName, IEnumerable<long> objectIds, object value);

        /// <summary>
        /// 修改关键词价格，key为关键词ID，value为价格
        /// </summary>
        bool UpdateKeywordPrice(long accountId, IDictionary<long, float> keywordPrices);

        /// <summary>
        /// 修改计划下推广组个数，关键词个数
        /// </summary>
        bool UpdatePlanBaseInfo(long accountId, IDictionary<long, float[]> planInfos);

        /// <summary>
        /// 修改推广组下关键词个数
        /// </summary>
        bool UpdateUnitBaseInfo(long accountId, IDictionary<long, float[]> unitInfos);

        /// <summary>
        /// 修改关键词基础信息
        /// </summary>
        bool UpdateKeywordBaseInfo(long accountId, IDictionary<long, float[]> keywordInfos);

    }
}
