/*
 * Fetches ad unit records through the base class's material request and turns each JSON list item
 * into a UnitEntity. Both public methods build an AjaxPostPara at the unitinfo level, send it,
 * check the response, and read data.listData. They pass every item through ConvertUnit so raw
 * status codes become UnitStatus values. Any failure goes to ThrowException, so a list is returned
 * only when the whole response parsed.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VALNOTRA.Ajax.Supplier.AjaxModel;
using VALNOTRA.Common;

namespace VALNOTRA.Ajax.Supplier
{
	internal class AjaxUnitSupplier:AjaxSupplierBase
	{
		#region Constructor
		public AjaxUnitSupplier(string httpCookie)
			: base(httpCookie)
		{
		}
		#endregion

        /// <summary>
        /// Filters by the given unit ids and asks only for id, state, bid and pause fields. If data
        /// or listData is missing from the response, the indexer yields null and the next access
        /// throws. ThrowException reports that as code 9007.
        /// </summary>
        public List<UnitEntity> GetUnitBasicInfo(List<long> unitIds)
        {
            var unitList = new List<UnitEntity>();
            var postParameter = new AjaxPostPara();
            postParameter.Fields = new List<string>();
            postParameter.Fields.Add("unitid");
            postParameter.Fields.Add("unitstat");
            postParameter.Fields.Add("unitbid");
            postParameter.Fields.Add("pausestat");
            postParameter.Condition = new Dictionary<string, List<long>>();
            postParameter.Condition.Add("unitid", unitIds);
            postParameter.Level = "unitinfo";
            try
            {
                string materialString = GetMaterial(postParameter);
                CheckResponseResult(materialString);
                var responseJson = JObject.Parse(materialString);
                var entities = responseJson["data"]["listData"].Children().ToList();
                foreach (var entity in entities)
                {
                    UnitEntity unit = JsonConvert.DeserializeObject<UnitEntity>(entity.ToString());
                    ConvertUnit(unit);
                    unitList.Add(unit);
                }

            }
            catch (System.Exception exception)
            {
                // ThrowException never returns, so the return below is reached only on success.
                ThrowException(exception);
            }
            return unitList;
        }
        /// <summary>
        /// Adds traffic and cost figures over the date range and caps the result at 18000 rows.
        /// When planIds is null no planid filter is added and the condition stays empty.
        /// </summary>
        public List<UnitEntity> GetUnitDetailInfo(string startDate, string endDate, IEnumerable<long> planIds)
		{
			var unitList = new List<UnitEntity>();
			var postParameter = new AjaxPostPara();
			postParameter.Fields = new List<string>();
			postParameter.Fields.Add("unitname");
			postParameter.Fields.Add("unitid");
			postParameter.Fields.Add("planid");
			postParameter.Fields.Add("unitstat");
			postParameter.Fields.Add("unitbid");
		    postParameter.Fields.Add("pausestat");
			postParameter.Fields.Add("shows");
			postParameter.Fields.Add("clks");
			postParameter.Fields.Add("paysum");
			postParameter.Fields.Add("trans");
			postParameter.Fields.Add("negative");
			postParameter.Level = "unitinfo";
			postParameter.Limit = 18000;
			postParameter.StartTime = startDate;
			postParameter.EndTime = endDate;
			postParameter.Condition = new Dictionary<string, List<long>>();
			if (planIds != null)
			{
				postParameter.Condition.Add("planid", planIds.ToList());
			}
			try
			{
				string materialString = GetMaterial(postParameter);
				CheckResponseResult(materialString);
				var responseJson = JObject.Parse(materialString);
				var entities = responseJson["data"]["listData"].Children().ToList();
			    foreach (var entity in entities)
			    {
			        UnitEntity unit = JsonConvert.DeserializeObject<UnitEntity>(entity.ToString());
                    ConvertUnit(unit);
			        unitList.Add(unit);
			    }

			}
			catch (System.Exception exception)
			{
				ThrowException(exception);
			}
			return unitList;
		}

        /// <summary>
        /// Maps raw status codes to enum values. For example, a raw 11 becomes
        /// (int)UnitStatus.PlanPaused. Any code other than 0, 1 or 11 is kept as received.
        /// </summary>
        private void ConvertUnit(UnitEntity unit)
        {
            switch (unit.Status)
            {
                case 0: unit.Status = (int)UnitStatus.Normal;break;
                case 1: unit.Status = (int)UnitStatus.Paused; break;
                case 11: unit.Status = (int)UnitStatus.PlanPaused; break;
            }
        }
    }
}
