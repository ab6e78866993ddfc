/*
 * Asks the remote account tree for the children of one account or plan node and returns them as a
 * flat list. The request posts user id, token, path and a JSON params string, sends it through
 * DoRetryFunction and checks the reply with CheckResponseResult before parsing its "data" array.
 * Each element becomes an AccountTreeEntity whose ParentId is set to the requested id. At account
 * level with getSubNode set, each child is followed in the list by its own plan-level children.
 */
using Newtonsoft.Json.Linq;
using VALNOTRA.Ajax.Supplier.AjaxModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALNOTRA.Ajax.Supplier
{
    internal class AjaxAccountSupplier : AjaxSupplierBase
    {
        public AjaxAccountSupplier(string httpCookie) : base(httpCookie) { }

        public List<AccountTreeEntity> GetAccountTree(AjaxComm.TreeNodeLevel level, long id, bool getSubNode = false)
        {
            List<AccountTreeEntity> TreeList = new List<AccountTreeEntity>();
            // Any level other than Account is sent as "planinfo".
            string mtlLevel = level == AjaxComm.TreeNodeLevel.Account ? "useracct" : "planinfo";

            try
            {
                Dictionary<string, string> postData = new Dictionary<string, string>();
                postData.Add("userid", this.UserId);
                postData.Add("token", this.UserToken);
                postData.Add("path", "vega/GET/accounttree/childrennodes");
                // Doubled braces are literal braces for string.Format; for level Account and id 42
                // the value is {"mtlTreeNode":{"mtlLevel":"useracct","mtlId":"42"}}, with the id
                // quoted as a string.
                postData.Add("params", string.Format(@"{{""mtlTreeNode"":{{""mtlLevel"":""{0}"",""mtlId"":""{1}""}}}}", mtlLevel, id));
                string requestUrl = string.Format("{0}?{1}", this.AjaxRequestBaseUrl, "path=vega/GET/accounttree/childrennodes");

                HttpRequestUtility webUtility = new HttpRequestUtility(this.UserId, this.RequestedCookie);
                string resposeStr = DoRetryFunction(() =>
                {
                    return webUtility.SendHttpRequest(requestUrl, postData);
                });
                CheckResponseResult(resposeStr);

                JObject jObj = JObject.Parse(resposeStr);
                var jTokenList = jObj["data"].Children().ToList();
                foreach (var tokenItem in jTokenList)
                {
                    AccountTreeEntity item = Newtonsoft.Json.JsonConvert.DeserializeObject<AccountTreeEntity>(tokenItem.ToString());
                    item.ParentId = id;
                    TreeList.Add(item);
                    if (level == AjaxComm.TreeNodeLevel.Account)
                    {
                        if (getSubNode)
                        {
                            // The recursive call leaves getSubNode at its false default, so the
                            // walk stops two levels down.
                            TreeList.AddRange(GetAccountTree(AjaxComm.TreeNodeLevel.Plan, item.Id));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // If ThrowException returns, the list gathered before the failure is returned.
                ThrowException(ex);
            }
            return TreeList;
        }
    }
}
