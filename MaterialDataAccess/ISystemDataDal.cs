/*
 * Declares storage for account records and for system configuration keyed by ConfigType.
 */
using System.Collections.Generic;
using VALNOTRA.Autobid.Common;
using VALNOTRA.Common;

namespace VALNOTRA.MaterialDataAccess
{
    public interface ISystemDataDal
    {
        List<VALNOTRAAccountData> GetAllBaiduTuiguangUser();

        bool SaveBaiduTuiguangUser(VALNOTRAAccount account);

        VALNOTRAAccount UpdateBaiduTuiguangUser(VALNOTRAAccount account);

        void DeleteBaiduTuiguangUser(IEnumerable<VALNOTRAAccountData> accounts);

        void SaveSystemConfig<T>(ConfigType configType, T config);

        /// <summary>
        /// Returns object, so a caller must cast the result; nothing in the signature ties it to
        /// the T given to SaveSystemConfig.
        /// </summary>
        object GetSystemConfig(ConfigType configType);

        void UpdateAccountDomain(VALNOTRAAccountData account);
    }
}
