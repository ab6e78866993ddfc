/*
 * Reads and writes the account rows of tblBaiduTuiguangAccount and XML system configuration
 * records in a SQLite store through SqlLiteHelper. Account passwords are encrypted with
 * SecurityHelper on write and decrypted on read. List fields are stored as comma-joined strings
 * and split back into arrays on load. Saving an account replaces the whole row but carries over
 * the per-account domain settings, which only UpdateAccountDomain changes, while updating an
 * account rewrites a subset of columns in place.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using VALNOTRA.Autobid.Common;
using VALNOTRA.Common;
using ConfigModel = VALNOTRA.Autobid.Common.ConfigModel;

namespace VALNOTRA.MaterialDataAccess
{
    /// <summary>
    /// Every method builds its SQL with named parameters and runs it through SqlLiteHelper, so this
    /// class keeps no connection or state of its own.
    /// </summary>
    internal class SystemDataDal : ISystemDataDal
    {
        #region BaiduTuiguangUser

        /// <summary>
        /// Loads every account row, with no filter or order, into a VALNOTRAAccountData each; an
        /// empty table gives an empty list.
        /// </summary>
        public List<VALNOTRAAccountData> GetAllBaiduTuiguangUser()
        {
            string sql = "select * from tblBaiduTuiguangAccount";
            SQLiteDataReader reader = SqlLiteHelper.ExecuteReader(sql, null);
            List<VALNOTRAAccountData> accounts = new List<VALNOTRAAccountData>();
            while (reader.Read())
            {
                var account = new VALNOTRAAccountData();
                // A NULL Id or ParentId turns into an empty string and makes long.Parse throw, so
                // these columns must always hold a number.
                account.ID = long.Parse(reader["Id"].ToString());
                account.Name = reader["UserName"].ToString();
                account.Password = SecurityHelper.DecryptVALNOTRA(reader["Password"].ToString());
                account.Token = reader["Token"].ToString();
                account.ParentID = long.Parse(reader["ParentId"].ToString());
                account.AccountType = (AccountType)int.Parse(reader["AccountType"].ToString());
                // Empty entries are dropped, so an empty column gives an empty array and a
                // trailing comma does no harm.
                account.AccountDomains = reader["AccountDomains"].ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                account.UserSettingDomain = reader["UserSettingDomain"].ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                account.IsSpecifiedDomains = bool.Parse(reader["IsSpecifiedDomains"].ToString());
                // For example, "1,5," becomes [1, 5]; any non-numeric entry makes int.Parse throw
                // and aborts the whole load.
                account.RegionTarget = reader["RegionTarget"].ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(p => int.Parse(p)).ToArray();
                account.AccountType = (AccountType)reader["AccountType"];
                account.SecretQuestion = reader["Question"].ToString();
                account.SecretAnwser = reader["Answer"].ToString();
                account.Mobile = reader["Mobile"].ToString();
                // A NULL or empty TotalCost reads as 0 instead of throwing; the other numeric
                // columns have no such guard.
                account.AccountCost = double.Parse(!string.IsNullOrEmpty(reader["TotalCost"].ToString()) ? reader["TotalCost"].ToString() : "0");
                accounts.Add(account);
            }
            reader.Close();
            return accounts;
        }

        /// <summary>
        /// Inserts or replaces one account row. When the statement fails it logs the exception and
        /// returns false instead of throwing.
        /// </summary>
        public bool SaveBaiduTuiguangUser(VALNOTRAAccount account)
        {
            // The as-cast gives null for an account that is not a VALNOTRAAccountData; the first
            // member access then throws inside the try, so the call logs and returns false.
            VALNOTRAAccountData accountData = account as VALNOTRAAccountData;
            try
            {
                // The two coalesce subqueries read the existing row's UserSettingDomain and
                // IsSpecifiedDomains before it is replaced, so saving again keeps them, and a new
                // Id gets an empty string and 0. LastUpdateTime comes from SQLite's clock as Unix
                // seconds in local time.
                string sql =
                    "replace into [tblBaiduTuiguangAccount](Id,ParentId,UserName,Password,Token,Question,Answer,AccountType,AccountDomains,RegionTarget,LastUpdateTime,Mobile,TotalCost,UserSettingDomain,IsSpecifiedDomains)values(@Id,@ParentId,@UserName,@Password,@Token,@Question,@Answer,@AccountType,@AccountDomains,@RegionTarget,strftime('%s','now','localtime'),@Mobile,@TotalCost,"
                    + "coalesce((select UserSettingDomain from tblBaiduTuiguangAccount where Id=@Id),''),coalesce((select IsSpecifiedDomains from tblBaiduTuiguangAccount where Id=@Id),0));";
                // There are twelve parameters because the domain columns come from the subqueries,
                // not from the account. RegionTarget is written in the comma form the reader
                // splits, for example [1, 5] as "1,5".
                SQLiteParameter[] parameters = new[]
                {
                    new SQLiteParameter("@Id",DbType.Int64){Value=account.ID},
                    new SQLiteParameter("@ParentId",DbType.String){Value=account.ParentID},
                    new SQLiteParameter("@UserName",DbType.String){Value=account.Name},
                    new SQLiteParameter("@Password",DbType.String){Value=SecurityHelper.EncryptVALNOTRA(account.Password)},
                    new SQLiteParameter("@Token",DbType.String){Value=account.Token},
                    new SQLiteParameter("@Question",DbType.String){Value=accountData.SecretQuestion},
                    new SQLiteParameter("@Answer",DbType.String){Value=accountData.SecretAnwser},
                    new SQLiteParameter("@AccountType",DbType.Int32){Value=accountData.AccountType},
                    new SQLiteParameter("@AccountDomains",DbType.String){Value=string.Join(",",accountData.AccountDomains)},
                    new SQLiteParameter("@RegionTarget",DbType.String){Value=string.Join(",",accountData.RegionTarget.Select(p=>p.ToString()).ToArray())},
                    new SQLiteParameter("@Mobile",DbType.String){Value=accountData.Mobile},
                    new SQLiteParameter("@TotalCost",DbType.Decimal){Value=accountData.AccountCost}
                };
                SqlLiteHelper.ExecuteNonQuery(sql, parameters);
                return true;
            }
            catch (Exception ex)
            {
                DbHelper.DbRecordLog(ex);
                return false;
            }
        }

        /// <summary>
        /// Rewrites the row with the account's Id and returns the same account object, or null
        /// after logging if the statement throws. An Id with no row changes nothing yet still
        /// returns the account. ParentId, Mobile and both domain columns stay as they were.
        /// </summary>
        public VALNOTRAAccount UpdateBaiduTuiguangUser(VALNOTRAAccount account)
        {
            try
            {
                VALNOTRAAccountData accountData = account as VALNOTRAAccountData;
                string sql =
                    "update tblBaiduTuiguangAccount set LastUpdateTime=strftime('%s','now','localtime') ,UserName=@UserName,Password=@Password,Token=@Token,Question=@Question,Answer=@Answer,AccountDomains=@AccountDomains,AccountType=@AccountType,RegionTarget=@RegionTarget,TotalCost=@TotalCost  where Id=@Id;";
                SQLiteParameter[] parameters = new[]
                {
                    new SQLiteParameter("@Id",DbType.Int64){Value=account.ID},
                    new SQLiteParameter("@UserName",DbType.String){Value=account.Name},   
                    new SQLiteParameter("@Password",DbType.String){Value=SecurityHelper.EncryptVALNOTRA(account.Password)},
                    new SQLiteParameter("@Token",DbType.String){Value=account.Token},
                    new SQLiteParameter("@Question",DbType.String){Value=accountData.SecretQuestion},
                    new SQLiteParameter("@Answer",DbType.String){Value=accountData.SecretAnwser},  
                    new SQLiteParameter("@AccountDomains",DbType.String){Value=string.Join(",",accountData.AccountDomains)},
                    new SQLiteParameter("@AccountType",DbType.Int32){Value=(int)accountData.AccountType},
                    new SQLiteParameter("@RegionTarget",DbType.String){Value=string.Join(",",accountData.RegionTarget.Select(p=>p.ToString()).ToArray())},
                    new SQLiteParameter("@TotalCost",DbType.Decimal){Value=accountData.AccountCost},
                };
                SqlLiteHelper.ExecuteNonQuery(sql, parameters);
                return account;
            }
            catch (Exception ex)
            {
                DbHelper.DbRecordLog(ex);
                return null;
            }
        }

        /// <summary>
        /// Deletes all given accounts in one statement with one numbered parameter per Id; an empty
        /// sequence leaves idString empty, so no SQL runs.
        /// </summary>
        public void DeleteBaiduTuiguangUser(IEnumerable<VALNOTRAAccountData> accounts)
        {
            string idString = string.Empty;
            SQLiteParameter[] parameters = null;
            if (accounts.Any())
            {
                // For example, two accounts give @Id0 and @Id1, so the statement reads "where Id
                // in (@Id0,@Id1)" with the Ids bound as values rather than written into the text.
                parameters = accounts.Select((p, i) => new SQLiteParameter("@Id" + i, DbType.Int64) { Value = p.ID }).ToArray();
                string[] ids = parameters.Select(p => p.ParameterName).ToArray();
                idString = string.Join(",", ids);
            }
            if (!string.IsNullOrEmpty(idString))
            {
                try
                {
                    string sql = "delete from tblBaiduTuiguangAccount where Id in (" + idString + "); ";
                    SqlLiteHelper.ExecuteNonQuery(sql, parameters);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        #endregion BaiduTuiguangUser

        #region SystemConfig

        /// <summary>
        /// Stores any config object as XML text under its ConfigType, taking the place of the
        /// earlier value for that type. Failures are logged and then rethrown to the caller.
        /// </summary>
        public void SaveSystemConfig<T>(ConfigType configType, T config)
        {
            try
            {
                string sql = "replace into [tblSystemConfig](ConfigType,ConfigValue)values(@ConfigType,@ConfigValue);";
                SQLiteParameter[] parameters = new[]
                {
                    new SQLiteParameter("@ConfigType",DbType.Int32){Value=(int)configType},
                    new SQLiteParameter("@ConfigValue",DbType.String){Value=XmlSerializerHelper.Serialize(config)}
                };
                SqlLiteHelper.ExecuteNonQuery(sql, parameters);
            }
            catch (Exception ex)
            {
                DbHelper.DbRecordLog(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the stored config deserialized into the class that matches configType, or null
        /// when nothing comes back or the type has no case below. Unlike the account methods,
        /// errors are logged and rethrown.
        /// </summary>
        public object GetSystemConfig(ConfigType configType)
        {
            try
            {
                string sql = "select  ConfigValue  from  tblSystemConfig where ConfigType=@ConfigType ;";
                SQLiteParameter[] parameters = new[]
                {
                    new SQLiteParameter("@ConfigType",DbType.Int32){Value=(int)configType}
                };
                object configValue = SqlLiteHelper.ExecuteScalar(sql, parameters);
                if (configValue != null)
                {
                    // Only CommonConfig and TimerPowerOffConfig map to a class, so a value that
                    // SaveSystemConfig stored under any other type reads back as null.
                    switch (configType)
                    {
                        case ConfigType.CommonConfig:
                            return XmlSerializerHelper.Deserialize(typeof(ConfigModel.CommonConfig), configValue.ToString());
                        case ConfigType.TimerPowerOffConfig:
                            return XmlSerializerHelper.Deserialize(typeof(ConfigModel.PowerOffConfig), configValue.ToString());
                        default:
                            return null;
                    }
                }
            }
            catch (Exception ex)
            {
                DbHelper.DbRecordLog(ex);
                throw ex;
            }
            return null;
        }

        #endregion SystemConfig

        /// <summary>
        /// Among these methods, only this one writes UserSettingDomain and IsSpecifiedDomains,
        /// since SaveBaiduTuiguangUser carries them over and UpdateBaiduTuiguangUser leaves them
        /// out. The domain list is stored comma-joined, in the form GetAllBaiduTuiguangUser splits,
        /// and errors are logged and rethrown.
        /// </summary>
        public void UpdateAccountDomain(VALNOTRAAccountData account)
        {
            try
            {
                string sql = "update tblBaiduTuiguangAccount set  UserSettingDomain=@UserSettingDomain,IsSpecifiedDomains=@IsSpecifiedDomains  where Id=@AccountId;";
                SQLiteParameter[] parameters =
                {
                    new SQLiteParameter("@UserSettingDomain",DbType.String){Value=string.Join(",",account.UserSettingDomain)},
                    new SQLiteParameter("@IsSpecifiedDomains",DbType.Boolean){Value=account.IsSpecifiedDomains},
                    new SQLiteParameter("@AccountId",DbType.Int64){Value=account.ID}, 
                };
                SqlLiteHelper.ExecuteNonQuery(sql, parameters);
            }
            catch (Exception ex)
            {
                DbHelper.DbRecordLog(ex);
                throw;
            }
        }
    }
}
