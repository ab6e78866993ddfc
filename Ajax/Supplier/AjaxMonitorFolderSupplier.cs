/*
 * Loads the monitor folders and the keyword IDs in each one, using two GetMaterial requests from
 * the base class. The folder-level request yields the folders, and each folder starts with an
 * empty KeywordIds list. If any folders exist, a second moniword-level request, filtered by all
 * folder IDs, returns folder/keyword pairs that are appended to the matching folder. An exception
 * from either step is passed to ThrowException.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VALNOTRA.Ajax.Supplier.AjaxModel;

namespace VALNOTRA.Ajax.Supplier
{
    internal class AjaxMonitorFolderSupplier : AjaxSupplierBase
    {
        public AjaxMonitorFolderSupplier(string httpCookie)
            : base(httpCookie)
        {
        }

        /// <summary>
        /// 获取监控文件夹及其中的关键词ID
        /// </summary>
        public List<MonitorFolderEntity> GetMonitorFolder()
        {
            var folderList = new List<MonitorFolderEntity>();
            var folderPara = new AjaxPostPara();
            // Requests folder-level rows with these four fields; each row is then deserialized
            // into a MonitorFolderEntity.
            folderPara.Fields = new List<string> { "folderid", "foldername", "fstat", "moniwordcount" };
            folderPara.Level = "folder";
            try
            {
                string materialString = GetMaterial(folderPara);
                // The response is checked before its data.listData array is parsed.
                CheckResponseResult(materialString);
                foreach (var entity in JObject.Parse(materialString)["data"]["listData"].Children())
                {
                    var folder = JsonConvert.DeserializeObject<MonitorFolderEntity>(entity.ToString());
                    // Set here so the second pass can add keyword IDs to it directly.
                    folder.KeywordIds = new List<long>();
                    folderList.Add(folder);
                }
                // With no folders there is nothing to filter by, so the keyword request is skipped
                // and the empty list is returned.
                if (folderList.Count == 0)
                {
                    return folderList;
                }

                //监控文件夹中的关键词
                var wordPara = new AjaxPostPara();
                wordPara.Fields = new List<string> { "folderid", "winfoid" };
                wordPara.Level = "moniword";
                wordPara.Condition = new Dictionary<string, List<long>>();
                // Example: folders 7 and 9 give the condition folderid = [7, 9], so only pairs
                // from those folders come back.
                wordPara.Condition.Add("folderid", folderList.Select(f => f.Id).ToList());
                materialString = GetMaterial(wordPara);
                CheckResponseResult(materialString);
                foreach (var entity in JObject.Parse(materialString)["data"]["listData"].Children())
                {
                    // Each row is placed by its folderid. First throws if the ID matches no loaded
                    // folder, and that exception lands in the catch below. If folder IDs are
                    // duplicated, only the first such folder receives the keyword.
                    folderList.First(f => f.Id == (long)entity["folderid"]).KeywordIds.Add((long)entity["winfoid"]);
                }
            }
            catch (System.Exception exception)
            {
                ThrowException(exception);
            }
            return folderList;
        }
    }
}
