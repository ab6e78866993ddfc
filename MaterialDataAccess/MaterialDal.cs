/*
 * Reads plans, units, keywords and monitor folders from SQLite tables, and deletes plans with
 * their units and keywords. Each query goes to SqlLiteHelper together with the account id, and
 * each result row is mapped into a VALNOTRA model object. Every keyword query passes its reader to
 * GetKeywordFromReader, which reads and closes it. The keyword's MPriceFactor comes either from a
 * plan join read inside that method or from the plan-id map built by GetPlanMPriceFactor. The
 * search methods bind user text as SQLite parameters, while numeric id lists are written straight
 * into the SQL text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;

using VALNOTRA.Autobid.Common;
using VALNOTRA.Autobid.Common.VALNOTRAModelExtension;
using VALNOTRA.Common;
using VALNOTRA.MaterialDataAccess;
using System.Collections;
using System.Data.Common;

namespace VALNOTRA.MaterialDataAccess
{
    /// <summary>
    /// Has no fields, so calls share no state; each method opens its own reader or command through
    /// SqlLiteHelper.
    /// </summary>
    class MaterialDal : IMaterialDal
    {
        #region Plan

        /// <summary>
        /// Returns every plan row sorted by name. Rows are not filtered by accountId in the SQL;
        /// the id only goes to the helper and becomes each plan's ParentID.
        /// </summary>
        public List<VALNOTRAPlanData> GetAllPlan(long accountId)
        {
            string strSql = "select * from tblBaiduTuiguangPlan order by Name";
            SQLiteDataReader reader = SqlLiteHelper.ExecuteReader(strSql, accountId, null);
            List<VALNOTRAPlanData> list = new List<VALNOTRAPlanData>();
            while (reader.Read())
            {
                VALNOTRAPlanData plan = new VALNOTRAPlanData();
                plan.ID = long.Parse(reader["Id"].ToString());
                plan.Name = reader["Name"].ToString();
                // The stored integer is cast to PlanStatus unchecked, so a value with no matching
                // member is kept as a raw number.
                plan.Status = (PlanStatus)int.Parse(reader["Status"].ToString());
                plan.ParentID = accountId;
                list.Add(plan);
            }
            reader.Close();
            return list;
        }
        #endregion

        #region Unit

        /// <summary>
        /// Unlike plans, a unit's ParentID comes from its own PlanId column, which links units to
        /// the plans from GetAllPlan.
        /// </summary>
        public List<VALNOTRAUnitData> GetAllUnit(long accountId)
        {
            string strSql = "select * from tblBaiduTuiguangUnit order by Name";
            SQLiteDataReader reader = SqlLiteHelper.ExecuteReader(strSql, accountId, null);
            List<VALNOTRAUnitData> list = new List<VALNOTRAUnitData>();
            while (reader.Read())
            {
                VALNOTRAUnitData unit = new VALNOTRAUnitData();
                unit.ID = long.Parse(reader["Id"].ToString());
                unit.Name = reader["Name"].ToString();
                unit.ParentID = long.Parse(reader["PlanId"].ToString());
                unit.Status = (UnitStatus)int.Parse(reader["Status"].ToString());
                list.Add(unit);
            }
            reader.Close();
            return list;
        }
        #endregion

        #region Keyword

        /// <summary>
        /// Passes false to GetKeywordFromReader, so MPriceFactor is not set on the returned words.
        /// </summary>
        public List<VALNOTRAWordData> GetAllKeyword(long accountId)
        {
            string strSql = "select * from tblBaiduTuiguangKeyword";
            SQLiteDataReader reader = SqlLiteHelper.ExecuteReader(strSql, accountId, null);
            return GetKeywordFromReader(reader, false);
        }

        /// <summary>
        /// Returns the keywords whose ids are listed, or all keywords when the list is null or
        /// empty. Each word gets its plan's MPriceFactor through a left join.
        /// </summary>
        public List<VALNOTRAWordData> GetKeywordByCondition(long accountId, List<long> keywordIds)
        {
            string strSql = string.Empty;
            string ids = string.Empty;
            if (keywordIds != null && keywordIds.Any())
            {
                var strIds = keywordIds.Select(p => p.ToString()).ToArray();
                // Ids are longs, so the joined text holds only digits, minus signs and commas,
                // e.g. [5, 9] gives "5,9".
                ids = string.Join(",", strIds);
            }
            if (string.IsNullOrEmpty(ids))
            {
                strSql = "select kw.*,plan.MPriceFactor from tblBaiduTuiguangKeyword kw left join tblBaiduTuiguangPlan plan on kw.PlanId=plan.Id";
            }
            else
            {
                strSql = "select kw.*,plan.MPriceFactor from tblBaiduTuiguangKeyword kw left join tblBaiduTuiguangPlan plan on kw.PlanId=plan.Id where kw.Id in (" + ids + ");";
            }

            SQLiteDataReader reader = SqlLiteHelper.ExecuteReader(strSql, accountId, null);
            // true tells GetKeywordFromReader to read the joined MPriceFactor column, which only
            // this query selects.
            return GetKeywordFromReader(reader, true);
        }
		
        /// <summary>
        /// Filters keywords by plan ids, unit ids, both (AND), or neither. A null or empty list
        /// means no filter on that column.
        /// </summary>
        public List<VALNOTRAWordData> GetKeywordByCondition(long accountId , List<long> planIds, List<long> unitIds)
        {
            string strSql = string.Empty;
            string pids = string.Empty;
            string uids = string.Empty;
            if (planIds != null && planIds.Any())
            {
                var strPids = planIds.Select(p => p.ToString()).ToArray();
                pids = string.Join(",", strPids);
            }
            if (unitIds != null && unitIds.Any())
            {
                var strUids = unitIds.Select(p => p.ToString()).ToArray();
                uids = string.Join(",", strUids);
            }

            if (string.IsNullOrEmpty(pids) && string.IsNullOrEmpty(uids))
            {
                strSql = "select * from tblBaiduTuiguangKeyword";
            }
            else if (!string.IsNullOrEmpty(pids) && string.IsNullOrEmpty(uids))
            {
                strSql = "select * from tblBaiduTuiguangKeyword where  PlanId in (" + pids + "); ";
            }
            else if (string.IsNullOrEmpty(pids) && !string.IsNullOrEmpty(uids))
            {
                strSql = "select * from tblBaiduTuiguangKeyword where UnitId in (" + uids + ");";
            }
            else
            {
                strSql = "select * from tblBaiduTuiguangKeyword where UnitId in (" + uids + ") and PlanId in (" + pids + ") ";
            }
            SQLiteDataReader reader = SqlLiteHelper.ExecuteReader(strSql, accountId, null);
            // The lookup is built after the keyword reader is opened but before it is read. The
            // indexer throws KeyNotFoundException for any keyword whose PlanId has no plan row.
            var planFactors = GetPlanMPriceFactor(accountId);
            var list = GetKeywordFromReader(reader, false);
            foreach (var item in list)
            {
                item.MPriceFactor = planFactors[item.PlanID];
            }
            return list;
        }

        /// <summary>
        /// 根据查询条件搜索关键词
        /// </summary>
        /// <returns>搜索到的关键词</returns>
        public List<VALNOTRAWordData> GetKeywordsForSearch(long accountId, IEnumerable<long> planIds, IEnumerable<string> searchKeywords)
        {
            // Errors are logged through DbHelper and then rethrown unchanged, so callers still see
            // the exception.
            try
            {
                if (searchKeywords == null || !searchKeywords.Any())
                {
                    // Returns null rather than an empty list when there are no search terms, so
                    // callers must check for null.
                    return null;
                }
                StringBuilder sb = new StringBuilder();
                List<SQLiteParameter> parameters = new List<SQLiteParameter>();
                // "where 1=1" lets every later filter be appended as " and ...".
                sb.Append("select * from tblBaiduTuiguangKeyword  where 1=1");

                // A null planIds throws here, and that exception is logged and rethrown.
                if (planIds.Any())//如果有搜索计划条件，加上限制
                {
                    sb.Append(string.Format(" and PlanId in ({0})", planIds.Concat()));
                }
                if (searchKeywords.Any())
                {
                    //如果搜索关键词的格式是[关键词名称]或者【关键词名称】则把前后的[],【】取掉，做模糊查询；不在[]或【】里做等值判断
                    List<string> exeactKeywords = new List<string>();
                    string like = " Keyword  collate nocase like {0} ";
                    string likeQueryString = string.Empty;
                    string exactQueryString = string.Empty;

                    foreach (var item in searchKeywords)
                    {
                        // Brackets may be mixed, so "[abc】" also counts as a fuzzy term. The trims
                        // strip every leading or trailing bracket character, e.g. "[[abc]]"
                        // becomes "abc".
                        if ((item.StartsWith("[") || item.StartsWith("【")) && (item.EndsWith("]") || item.EndsWith("】")))
                        {
                            string value = item.TrimStart('[').TrimEnd(']').TrimStart('【').TrimEnd('】');
                            // A term such as "[]" trims to empty and adds no condition.
                            if (!string.IsNullOrEmpty(value))
                            {
                                // Using parameters.Count as the suffix keeps each name unique
                                // across both loops. For ["[ab]", "x"] the names are @like0 and
                                // @kw1.
                                string paramName = "@like" + parameters.Count;
                                parameters.Add(new SQLiteParameter(paramName, "%" + value + "%"));
                                // Each fuzzy condition starts with " OR ", so it has to follow an
                                // existing condition inside the parentheses.
                                likeQueryString = likeQueryString + " OR " + string.Format(like, paramName);
                            }
                        }
                        else
                        {
                            exeactKeywords.Add(item);
                        }
                    }
                    if (exeactKeywords.Any())
                    {
                        List<string> paramNames = new List<string>();
                        foreach (var keyword in exeactKeywords)
                        {
                            string paramName = "@kw" + parameters.Count;
                            parameters.Add(new SQLiteParameter(paramName, keyword));
                            paramNames.Add(paramName);
                        }
                        // Exact terms match case-insensitively through collate nocase.
                        exactQueryString = string.Format(" keyword collate nocase in ({0}) ", string.Join(",", paramNames));
                    }

                    //拼接最终的查询语句
                    if (!string.IsNullOrEmpty(exactQueryString))
                    {
                        // Example: for ["x", "[ab]"] this gives " and ( keyword collate nocase in
                        // (@kw1)    OR  Keyword  collate nocase like @like0 )".
                        sb.Append(string.Format(" and ({0}  {1})", exactQueryString, likeQueryString));
                    }
                    else
                    {
                        // 1=2 is always false. It gives the leading " OR " a left operand, so only
                        // the fuzzy terms can match. If every term trimmed to empty, the clause is
                        // " and (1=2  )" and no keyword is returned.
                        sb.Append(string.Format(" and (1=2  {0})", likeQueryString));

                    }

                    sb.Append(";");
                }
                var strSql = sb.ToString();

                SQLiteDataReader reader = SqlLiteHelper.ExecuteReader(strSql, accountId, parameters.ToArray());
                var planFactors = GetPlanMPriceFactor(accountId);
                var list = GetKeywordFromReader(reader, false);
                foreach (var item in list)
                {
                    item.MPriceFactor = planFactors[item.PlanID];
                }
                return list;
            }
            catch (Exception exc)
            {
                DbHelper.DbRecordLog(exc);
                throw;
            }
        }

        /// <summary>
        /// Works like GetKeywordsForSearch but takes a single search term and also requires exact
        /// plan and unit names. A null searchKeywords throws inside the try block and is logged and
        /// rethrown.
        /// </summary>
        public List<VALNOTRAWordData> GetKeywordsForSearchByPUW (long accountId, IEnumerable<long> planIds, string planName, string unitName, string searchKeywords)
		{
			try {
				StringBuilder sb = new StringBuilder ();
				List<SQLiteParameter> parameters = new List<SQLiteParameter> ();
				sb.Append ("select * from tblBaiduTuiguangKeyword  where 1=1");

				if (planIds.Any ())//如果有搜索计划条件，加上限制
				{
                    sb.Append (string.Format (" and PlanId in ({0})", planIds.Concat ()));
				}

				//如果搜索关键词的格式是[关键词名称]或者【关键词名称】则把前后的[],【】取掉，做模糊查询；不在[]或【】里做等值判断
				List<string> exeactKeywords = new List<string> ();
				string like = " Keyword  collate nocase like {0} ";
				string likeQueryString = string.Empty;
				string exactQueryString = string.Empty;

					if ((searchKeywords.StartsWith ("[") || searchKeywords.StartsWith ("【")) && 
						(searchKeywords.EndsWith ("]") || searchKeywords.EndsWith ("】"))) {
						string value = searchKeywords.TrimStart ('[').TrimEnd (']').TrimStart ('【').TrimEnd ('】');
						if (!string.IsNullOrEmpty (value)) {
							// With one term there is only ever one fuzzy parameter, so its name is
							// fixed.
							parameters.Add (new SQLiteParameter ("@like0", "%" + value + "%"));
							likeQueryString = likeQueryString + " OR " + string.Format (like, "@like0");
						}
					} else {
						exeactKeywords.Add (searchKeywords);
					}
				if (exeactKeywords.Any ()) {
					List<string> paramNames = new List<string> ();
					foreach (var keyword in exeactKeywords) {
						// Here parameters.Count is 0 whenever this loop runs, because the term
						// went to the fuzzy branch or to this list, never both; so the name is
						// @kw0.
						string paramName = "@kw" + parameters.Count;
						parameters.Add (new SQLiteParameter (paramName, keyword));
						paramNames.Add (paramName);
					}
                    exactQueryString = string.Format (" keyword collate nocase in ({0}) ", string.Join (",", paramNames));
				}

				//拼接最终的查询语句
				if (!string.IsNullOrEmpty (exactQueryString)) {
					sb.Append (string.Format (" and ({0}  {1})", exactQueryString, likeQueryString));
				} else {
					sb.Append (string.Format (" and (1=2  {0})", likeQueryString));

				}


				// These are equality tests on the keyword row's own PlanName and UnitName columns,
				// joined to the earlier filters with AND.
				sb.Append (" and PlanName=@planName and UnitName=@unitName ");
				// Null names are bound as empty strings, which only match rows whose name column
				// is an empty string.
				parameters.Add (new SQLiteParameter ("@planName", planName ?? string.Empty));
				parameters.Add (new SQLiteParameter ("@unitName", unitName ?? string.Empty));

				sb.Append (";");
				var strSql = sb.ToString ();

				SQLiteDataReader reader = SqlLiteHelper.ExecuteReader (strSql, accountId, parameters.ToArray ());
                var planFactors = GetPlanMPriceFactor(accountId);
                var list = GetKeywordFromReader(reader, false);
                foreach (var item in list)
                {
                    item.MPriceFactor = planFactors[item.PlanID];
                }
                return list;
			} catch (Exception exc) {
				DbHelper.DbRecordLog (exc);
				throw;
			}
		}

        /// <summary>
        /// KeywordIds is stored as one comma-separated string per folder.
        /// </summary>
        public List<VALNOTRAMonitorFolder> GetMonitorFolders(long accountId)
        {
            string strSql = "select * from tblMonitorFolder order by Name";
            SQLiteDataReader reader = SqlLiteHelper.ExecuteReader(strSql, accountId, null);
            List<VALNOTRAMonitorFolder> list = new List<VALNOTRAMonitorFolder>();
            while (reader.Read())
            {
                VALNOTRAMonitorFolder folder = new VALNOTRAMonitorFolder()
                {
                    Id = long.Parse(reader["Id"].ToString()),
                    Name = reader["Name"].ToString(),
                    KeywordIds = reader["KeywordIds"].ToString().Split(',').Where(p => !string.IsNullOrEmpty(p)).Select(p => long.Parse(p)).ToArray()
                };
                list.Add(folder);
            }
            reader.Close();
            return list;
        }

        //Key：unitid value:COUNT
		public Dictionary<long,int> GetUnitKeywordCount (long accountId)
		{
            // 5000 only presizes the dictionary; it does not limit the result.
            Dictionary<long, int> result = new Dictionary<long, int>(5000);
			try {
				// Columns are read by position below: 0 is UnitId and 1 is the count. Units with
				// no keywords get no entry.
				string strSql = "select UnitId,Count(*) from tblBaiduTuiguangKeyword group by UnitId";
				SQLiteDataReader reader = SqlLiteHelper.ExecuteReader (strSql, accountId, null);
				while (reader.Read ()) {
					// group by yields each UnitId once, so Add does not meet a duplicate key.
					result.Add (reader.GetInt64 (0), reader.GetInt32 (1));
				}
				reader.Close();
			} catch (Exception exc) {
				DbHelper.DbRecordLog (exc);
				throw;
			}
			return result;
		}

        #endregion

        /// <summary>
        /// Deletes the given plans, then the units under them, then the keywords under them, as
        /// three separate statements. An empty planIds adds no where clause, so all rows in the
        /// three tables are deleted.
        /// </summary>
        public void DeletePlans(long accountId, long[] planIds)
        {
            string strSql = "delete from tblBaiduTuiguangPlan ";
            string ids = string.Empty;
            if (planIds.Any())//如果有搜索计划条件，加上限制
            {
                ids = string.Format(" where Id in ({0})", planIds.Concat());
                strSql += ids;
            }
            strSql +=";";
            SqlLiteHelper.ExecuteNonQuery(strSql, accountId, null);

            strSql = "delete from tblBaiduTuiguangUnit ";
            string unitids = string.Empty;
            if (planIds.Any())//如果有搜索计划条件，加上限制
            {
                // This clause filters on PlanId and is reused for the keyword delete, because both
                // tables have a PlanId column.
                unitids = string.Format(" where PlanId in ({0})", planIds.Concat());
                strSql += unitids;
            }
            strSql += ";";
            SqlLiteHelper.ExecuteNonQuery(strSql, accountId, null);
            strSql = "delete from tblBaiduTuiguangKeyword ";
            if (planIds.Any())//如果有搜索计划条件，加上限制
            {
                strSql += unitids;
            }
            strSql += ";";
            SqlLiteHelper.ExecuteNonQuery(strSql, accountId, null);
        }

        /// <summary>
        /// Maps each plan id to its MPriceFactor. A duplicate Id makes Add throw, and a null factor
        /// turns into "" and makes float.Parse throw.
        /// </summary>
        private Dictionary<long,float> GetPlanMPriceFactor(long accountId)
        {
            string strSql = "select * from tblBaiduTuiguangPlan";
            SQLiteDataReader reader = SqlLiteHelper.ExecuteReader(strSql, accountId, null);
            Dictionary<long, float> result = new Dictionary<long, float>();
            while (reader.Read())
            {
                result.Add(long.Parse(reader["Id"].ToString()), float.Parse(reader["MPriceFactor"].ToString()));
            }
            reader.Close();
            return result;
        }

        /// <summary>
        /// 从读取器中读取关键词列表
        /// </summary>
        private List<VALNOTRAWordData> GetKeywordFromReader(SQLiteDataReader reader, bool isForTask)
        {
            List<VALNOTRAWordData> list = new List<VALNOTRAWordData>();
            while (reader.Read())
            {
                VALNOTRAWordData word = new VALNOTRAWordData();
                word.ID = long.Parse(reader["Id"].ToString());
                word.Name = reader["Keyword"].ToString();
                word.ParentID = long.Parse(reader["UnitId"].ToString());
                word.PlanID = long.Parse(reader["PlanId"].ToString());
                word.Status = (WordStatus)int.Parse(reader["Status"].ToString());
                word.MatchType = GetWordMatchType(int.Parse(reader["MatchType"].ToString()));
                word.PcLinkUrl = reader["LinkUrl"].ToString();
                word.PlanName = reader["PlanName"].ToString();
                word.UnitName = reader["UnitName"].ToString();
                // An empty quality score, including a null column, becomes 0 instead of failing to
                // parse.
                word.PcQScore = !string.IsNullOrEmpty(reader["PcQScore"].ToString()) ? int.Parse(reader["PcQScore"].ToString()) : 0;
                word.MQScore = !string.IsNullOrEmpty(reader["MQScore"].ToString()) ? int.Parse(reader["MQScore"].ToString()) : 0;
                // Price, Show, Click, Conversion and Cost get no such default, so an empty value
                // in any of them throws FormatException.
                word.Price = float.Parse(reader["Price"].ToString());
                word.Impressions = int.Parse(reader["Show"].ToString());
                word.Clicks = int.Parse(reader["Click"].ToString());
                word.Conversions = int.Parse(reader["Conversion"].ToString());
                word.TotalCost = float.Parse(reader["Cost"].ToString());

                if (isForTask)
                {
                    word.MPriceFactor = float.Parse(reader["MPriceFactor"].ToString());
                }
                list.Add(word);
            }
            reader.Close();
            return list;
        }

        #region 类型转换函数

        /// <summary>
        /// Maps stored codes 1 to 5 to match types. Any other code falls back to PlainMatch, the
        /// same result as code 1.
        /// </summary>
        private WordMatchType GetWordMatchType(int matchType)
        {
            switch (matchType)
            {
                case 1:
                    return WordMatchType.PlainMatch;
                case 2:
                    return WordMatchType.ModifiedMatch;
                case 3:
                    return WordMatchType.ExactMatch;
                case 4:
                    return WordMatchType.Precise;
                case 5:
                    return WordMatchType.Recommend;
                default:

                    break;
            }
            return WordMatchType.PlainMatch;
        }
        #endregion
    }
}
