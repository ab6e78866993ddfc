/*
 * Exposes the locally saved promotion accounts; each read of LocalAccounts queries the system data
 * store again, with nothing cached here.
 */
using System.Collections.Generic;
using VALNOTRA.Autobid.Common;
using VALNOTRA.MaterialDataAccess;

namespace VALNOTRA.Common
{
    /// <summary>
    /// 账户缓存管理
    /// </summary>
    public static class AccountCacheManager
    {
        /// <summary>
        /// 本地保存的账户
        /// </summary>
        public static List<VALNOTRAAccountData> LocalAccounts
        {
            get { return DataAccessFactory.GetISystemDataDal().GetAllBaiduTuiguangUser(); }
        }
    }
}
