// Stand-in for Baidu's ad and sign-in services, for runs and tests on this machine only.
// It answers, on the loopback prefix given on its command line, the four services the library reaches:
//   <prefix>nirvana/request.ajax  the Fengchao (Baidu Tuiguang) request endpoint (form fields path, userid, token, params)
//   <prefix>login                 the sign-in service (username + password -> cookie __cas__st__3 / __cas__id__3)
//   <prefix>s                     the search-result page for a keyword, area and device
//   <prefix>rank                  the rank API (the same ad order as JSON, with a quota that counts down)
// Every answer is computed from one account read from account.json beside the program; bids, match types
// and mobile factors it is told to change stay changed in memory until it stops.
// Usage: mono BaiduStandIn.exe http://127.0.0.1:18080/ [path/to/account.json] [--verbose]
// It prints one line when it listens; --verbose also prints one line per request.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BaiduStandIn
{
    /// <summary>
    /// Reads one account into static fields at start-up and then serves requests one at a time from
    /// a single loop, so every handler works on that shared in-memory account without locks. Handle
    /// merges the query-string fields with form fields from any body that is not JSON, then routes
    /// on the last segment of the path. Fengchao checks the user id and token against the account
    /// and against the tokens issued by Login before it dispatches on the path field. SearchPage
    /// and Rank both build their answers from Ranking followed by Layout, so a bid changed through
    /// DiffBid or a factor changed through ModPlan shows in the next page or rank answer.
    /// </summary>
    public class Competitor
    {
        public string Domain { get; set; }
        public float Bid { get; set; }
    }

    public class Plan
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public int Status { get; set; }
        public int Pause { get; set; }
        public int DevicePrefer { get; set; }
        public int DeviceConfig { get; set; }
        public float MobileFactor { get; set; }
        public string Region { get; set; }
        public float Budget { get; set; }
    }

    public class Unit
    {
        public long Id { get; set; }
        public long PlanId { get; set; }
        public string Name { get; set; }
        public int Status { get; set; }
        public int Pause { get; set; }
        public float Bid { get; set; }
    }

    public class Keyword
    {
        public long Id { get; set; }
        public long UnitId { get; set; }
        public string Name { get; set; }
        public float Bid { get; set; }
        public int MatchType { get; set; }
        public int Phrase { get; set; }
        public int Status { get; set; }
        public int Pause { get; set; }
        public int PcShowQ { get; set; }
        public int MShowQ { get; set; }
        public int PcQScore { get; set; }
        public int MQScore { get; set; }
        public string Url { get; set; }
        public List<Competitor> Competitors { get; set; }
    }

    public class MonitorFolder
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public List<long> KeywordIds { get; set; }
    }

    public class Account
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public long UserId { get; set; }
        public string Token { get; set; }
        public string Domain { get; set; }
        public int RankQuota { get; set; }
        public List<Plan> Plans { get; set; }
        public List<Unit> Units { get; set; }
        public List<Keyword> Keywords { get; set; }
        public List<MonitorFolder> MonitorFolders { get; set; }
    }

    /// <summary>One ad for a keyword: its display domain, the bid it stands on, and whether it is the account's own.</summary>
    public class Ad
    {
        public string Domain;
        public float Bid;
        public bool Own;
    }

    public static class Program
    {
        static Account account;
        static readonly HashSet<string> tokens = new HashSet<string>();
        static int logins;
        static bool verbose;

        public static int Main(string[] arguments)
        {
            verbose = arguments.Contains("--verbose");
            string[] args = arguments.Where(a => a != "--verbose").ToArray();
            if (args.Length < 1 || !args[0].StartsWith("http://127.") && !args[0].StartsWith("http://localhost"))
            {
                Console.Error.WriteLine("usage: mono BaiduStandIn.exe http://127.0.0.1:PORT/ [account.json] [--verbose]");
                return 2;
            }
            string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "account.json");
            account = JsonConvert.DeserializeObject<Account>(File.ReadAllText(dataFile, Encoding.UTF8));
            tokens.Add(account.Token);

            var listener = new HttpListener();
            listener.Prefixes.Add(args[0].EndsWith("/") ? args[0] : args[0] + "/");
            listener.Start();
            Console.WriteLine("Baidu stand-in listening on " + args[0] + " for user " + account.UserName);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Handle(context);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    try { Reply(context.Response, 500, "text/plain", ex.Message); } catch (Exception) { }
                }
            }
        }

        static void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            var form = ParseForm(request.Url.Query.TrimStart('?'));
            if (!(request.ContentType ?? "").StartsWith("application/json"))
            {
                foreach (var pair in ParseForm(body))
                {
                    form[pair.Key] = pair.Value;
                }
            }
            string route = request.Url.AbsolutePath.TrimEnd('/');
            route = route.Substring(route.LastIndexOf('/') + 1);
            if (verbose)
            {
                Console.WriteLine("{0} {1} {2}", request.HttpMethod, request.Url.PathAndQuery, Get(form, "path"));
            }
            switch (route)
            {
                case "request.ajax":
                    JObject answer = Fengchao(form, request.Headers["Cookie"]);
                    if (answer == null)
                    {
                        // what Fengchao shows a request whose token or user id it does not know: its sign-in page
                        Reply(context.Response, 200, "text/html", "<html><body>login</body></html>");
                        break;
                    }
                    Reply(context.Response, 200, "application/json", answer.ToString(Formatting.None));
                    break;
                case "login":
                    Login(context.Response, form);
                    break;
                case "s":
                    SearchPage(context.Response, form);
                    break;
                case "rank":
                    Reply(context.Response, 200, "application/json", Rank(JObject.Parse(body)).ToString(Formatting.None));
                    break;
                default:
                    Reply(context.Response, 404, "text/plain", "not found");
                    break;
            }
        }

        #region Fengchao

        /// <summary>The answer to a Fengchao request, or null when its user id or token is not the account's (or not its cookie's).</summary>
        static JObject Fengchao(Dictionary<string, string> form, string cookie)
        {
            string userId = Get(form, "userid");
            string token = Get(form, "token");
            var cookieToken = Regex.Match(cookie ?? "", "__cas__st__3=(\\w*)");
            var cookieUserId = Regex.Match(cookie ?? "", "__cas__id__3=(\\w*)");
            if (userId != account.UserId.ToString() || !tokens.Contains(token ?? "")
                || cookieToken.Success && cookieToken.Groups[1].Value != token || cookieUserId.Success && cookieUserId.Groups[1].Value != userId)
            {
                return null;
            }
            JObject para = string.IsNullOrEmpty(Get(form, "params")) ? new JObject() : JObject.Parse(form["params"]);
            switch (Get(form, "path"))
            {
                case "vega/GET/material":
                    return Material(para);
                case "vega/GET/accounttree/childrennodes":
                    return TreeNodes(para);
                case "vega/MOD/keyword/diffbid":
                    return DiffBid(para);
                case "vega/MOD/async/keyword":
                    return ModKeyword(para);
                case "vega/MOD/plan":
                    return ModPlan(para);
                default:
                    return new JObject { { "status", 400 }, { "data", null }, { "error", new JObject { { "code", 404 }, { "message", "unknown path" } } } };
            }
        }

        static JObject Material(JObject para)
        {
            string level = (string)para["level"];
            List<JObject> rows;
            switch (level)
            {
                case "planinfo":
                    rows = account.Plans.Select(PlanRow).ToList();
                    break;
                case "unitinfo":
                    rows = account.Units.Select(UnitRow).ToList();
                    break;
                case "wordinfo":
                    rows = account.Keywords.Select(KeywordRow).ToList();
                    break;
                case "folder":
                    rows = account.MonitorFolders.Select(FolderRow).ToList();
                    break;
                case "moniword":
                    rows = account.MonitorFolders.SelectMany(f => f.KeywordIds.Select(id => new JObject { { "folderid", f.Id }, { "winfoid", id } })).ToList();
                    break;
                default:
                    return new JObject { { "status", 400 }, { "data", null }, { "error", new JObject { { "code", 400 }, { "message", "unknown level" } } } };
            }
            var condition = para["condition"] as JObject;
            if (condition != null)
            {
                foreach (var cond in condition.Properties())
                {
                    var ids = new HashSet<long>(cond.Value.Select(v => (long)v));
                    if (cond.Name == "folderid" && level == "wordinfo")
                    {
                        var inFolders = new HashSet<long>(account.MonitorFolders.Where(f => ids.Contains(f.Id)).SelectMany(f => f.KeywordIds));
                        rows = rows.Where(r => inFolders.Contains((long)r["winfoid"])).ToList();
                    }
                    else
                    {
                        rows = rows.Where(r => r[cond.Name] != null && ids.Contains((long)r[cond.Name])).ToList();
                    }
                }
            }
            if (para["limit"] != null && para["limit"].Type == JTokenType.Integer)
            {
                rows = rows.Take((int)para["limit"]).ToList();
            }
            var fields = para["fields"] as JArray;
            var listData = new JArray();
            foreach (var row in rows)
            {
                if (fields == null)
                {
                    listData.Add(row);
                    continue;
                }
                var item = new JObject();
                foreach (string field in fields.Select(f => (string)f).Distinct())
                {
                    if (row[field] != null)
                    {
                        item[field] = row[field];
                    }
                }
                listData.Add(item);
            }
            return Ok(new JObject { { "listData", listData }, { "totalCount", rows.Count } });
        }

        static JObject PlanRow(Plan p)
        {
            return new JObject
            {
                { "planid", p.Id }, { "planname", p.Name }, { "planstat", p.Status }, { "pausestat", p.Pause },
                { "deviceprefer", p.DevicePrefer }, { "devicecfgstat", p.DeviceConfig }, { "mPriceFactor", p.MobileFactor.ToString("0.0#", CultureInfo.InvariantCulture) },
                { "wregion", p.Region ?? "" }, { "wbudget", p.Budget }, { "showprob", 1 }, { "plancyc", new JArray() },
                { "negative", new JArray() }, { "accuratenegative", new JArray() }, { "ipblack", new JArray() },
                { "shows", 0 }, { "clks", 0 }, { "paysum", 0 }, { "trans", 0 }
            };
        }

        static JObject UnitRow(Unit u)
        {
            return new JObject
            {
                { "unitid", u.Id }, { "unitname", u.Name }, { "planid", u.PlanId }, { "unitstat", u.Status },
                { "unitbid", Money(u.Bid) }, { "pausestat", u.Pause }, { "negative", new JArray() },
                { "shows", 0 }, { "clks", 0 }, { "paysum", 0 }, { "trans", 0 }
            };
        }

        static JObject KeywordRow(Keyword k)
        {
            Unit u = UnitOf(k);
            Plan p = PlanOf(u);
            // a word under a paused unit or plan reports "unit/plan not promoting" (13/14), as Fengchao does
            int wordstat = p.Pause != 0 || p.Status != 0 ? 14 : u.Pause != 0 || u.Status != 0 ? 13 : k.Status;
            return new JObject
            {
                { "winfoid", k.Id }, { "wordid", k.Id }, { "showword", k.Name }, { "bid", Money(k.Bid) }, { "wordstat", wordstat },
                { "pausestat", k.Pause }, { "activestat", 0 }, { "wmatch", k.MatchType }, { "wctrl", k.Phrase },
                { "pcshowq", k.PcShowQ }, { "mshowq", k.MShowQ }, { "showqstat", 0 }, { "pcqscore", k.PcQScore }, { "mqscore", k.MQScore },
                { "unitbid", Money(u.Bid) }, { "unitid", u.Id }, { "unitname", u.Name }, { "planid", p.Id }, { "planname", p.Name },
                { "wurl", k.Url ?? "" }, { "mwurl", k.Url ?? "" }, { "shadow_wurl", "" }, { "shadow_mwurl", "" },
                { "clks", 0 }, { "paysum", 0 }, { "shows", 0 }, { "trans", 0 }, { "avgprice", 0 }
            };
        }

        static JObject FolderRow(MonitorFolder f)
        {
            return new JObject
            {
                { "folderid", f.Id }, { "foldername", f.Name }, { "fstat", 0 }, { "moniwordcount", f.KeywordIds.Count },
                { "clks", 0 }, { "paysum", 0 }, { "shows", 0 }
            };
        }

        /// <summary>Children of the account (its plans) or of a plan (its units), with the count of their own children.</summary>
        static JObject TreeNodes(JObject para)
        {
            string level = (string)para.SelectToken("mtlTreeNode.mtlLevel");
            long id = long.Parse((string)para.SelectToken("mtlTreeNode.mtlId") ?? "0");
            var data = new JArray();
            if (level == "useracct" && id == account.UserId)
            {
                foreach (var p in account.Plans)
                {
                    data.Add(TreeNode(p.Id, p.Name, "planinfo", account.Units.Count(u => u.PlanId == p.Id)));
                }
            }
            else if (level == "planinfo")
            {
                foreach (var u in account.Units.Where(u => u.PlanId == id))
                {
                    data.Add(TreeNode(u.Id, u.Name, "unitinfo", account.Keywords.Count(k => k.UnitId == u.Id)));
                }
            }
            return Ok(data);
        }

        static JObject TreeNode(long id, string name, string level, int subCount)
        {
            return new JObject { { "mtlId", id }, { "mtlName", name }, { "mtlLevel", level }, { "subMtlCount", subCount } };
        }

        /// <summary>Sets each word's bid; unknown ids fail with 611, bids under 0.01 with 5, over 999.99 with 6.</summary>
        static JObject DiffBid(JObject para)
        {
            var data = new JObject();
            var error = new JObject();
            var bids = para["winfoid2bid"] as JObject ?? new JObject();
            foreach (var pair in bids.Properties())
            {
                Keyword k = account.Keywords.FirstOrDefault(w => w.Id.ToString() == pair.Name);
                float bid = (float)pair.Value;
                if (k == null)
                {
                    error[pair.Name] = ErrorOf("winfoid", 611, "keyword does not exist");
                }
                else if (bid < 0.01f)
                {
                    error[pair.Name] = ErrorOf("bid", 5, "bid too low");
                }
                else if (bid > 999.99f)
                {
                    error[pair.Name] = ErrorOf("bid", 6, "bid too high");
                }
                else
                {
                    k.Bid = (float)Math.Round(bid, 2);
                    var row = KeywordRow(k);
                    data[pair.Name] = new JObject { { "winfoid", k.Id }, { "bid", row["bid"] }, { "wordstat", row["wordstat"] } };
                }
            }
            return Result(data, error);
        }

        /// <summary>Sets the match type (wmatch, wctrl) of the words named in mtlIds.</summary>
        static JObject ModKeyword(JObject para)
        {
            var data = new JObject();
            var error = new JObject();
            var items = para["items"] as JObject ?? new JObject();
            int wmatch = items["wmatch"] != null ? (int)items["wmatch"] : 0;
            foreach (string id in (para["mtlIds"] as JArray ?? new JArray()).Select(v => (string)v))
            {
                Keyword k = account.Keywords.FirstOrDefault(w => w.Id.ToString() == id);
                if (k == null)
                {
                    error[id] = ErrorOf("winfoid", 611, "keyword does not exist");
                }
                else if (items["wmatch"] != null && wmatch != 15 && wmatch != 31 && wmatch != 63)
                {
                    error[id] = ErrorOf("wmatch", 606, "invalid match type");
                }
                else
                {
                    if (items["wmatch"] != null)
                    {
                        k.MatchType = wmatch;
                    }
                    if (items["wctrl"] != null)
                    {
                        k.Phrase = (int)items["wctrl"];
                    }
                    data[id] = new JObject { { "winfoid", k.Id }, { "wmatch", k.MatchType }, { "wctrl", k.Phrase } };
                }
            }
            return Result(data, error);
        }

        /// <summary>Sets the mobile factor of plans; a plan not shown on all devices refuses it with 415.</summary>
        static JObject ModPlan(JObject para)
        {
            var items = para["items"] as JObject ?? new JObject();
            foreach (string id in (para["planid"] as JArray ?? new JArray()).Select(v => (string)v))
            {
                Plan p = account.Plans.FirstOrDefault(x => x.Id.ToString() == id);
                if (p == null)
                {
                    return Refused(404, "plan " + id + " does not exist");
                }
                if (items["mPriceFactor"] != null)
                {
                    float factor = float.Parse((string)items["mPriceFactor"], CultureInfo.InvariantCulture);
                    if (p.DeviceConfig != 0)
                    {
                        return Refused(415, "plan " + id + " is not shown on all devices");
                    }
                    if (factor < 0.1f || factor > 10f)
                    {
                        return Refused(416, "mobile factor out of range [0.1, 10]");
                    }
                    p.MobileFactor = (float)Math.Round(factor, 2);
                }
            }
            return Ok(new JObject());
        }

        static JObject Refused(int code, string message)
        {
            return new JObject { { "status", 300 }, { "data", null }, { "error", new JObject { { "code", code }, { "message", message } } } };
        }

        static JObject ErrorOf(string field, int code, string message)
        {
            return new JObject { { field, new JObject { { "code", code }, { "message", message } } } };
        }

        /// <summary>200 when nothing failed, 300 (partly failed) with the errors by id otherwise.</summary>
        static JObject Result(JToken data, JObject error)
        {
            return new JObject { { "status", error.Count == 0 ? 200 : 300 }, { "data", data }, { "error", error } };
        }

        static JObject Ok(JToken data)
        {
            return new JObject { { "status", 200 }, { "data", data }, { "error", new JObject() } };
        }

        #endregion

        #region Login

        /// <summary>Right name and password: a fresh token in __cas__st__3 and the user id in __cas__id__3; otherwise 401.</summary>
        static void Login(HttpListenerResponse response, Dictionary<string, string> form)
        {
            if (Get(form, "username") != account.UserName || Get(form, "password") != account.Password)
            {
                Reply(response, 401, "application/json", new JObject { { "status", 1 }, { "message", "wrong user name or password" } }.ToString(Formatting.None));
                return;
            }
            string token = account.Token + "_" + (++logins);
            tokens.Add(token);
            response.Headers.Add("Set-Cookie", "__cas__st__3=" + token + "; Path=/");
            response.Headers.Add("Set-Cookie", "__cas__id__3=" + account.UserId + "; Path=/");
            Reply(response, 200, "application/json", new JObject { { "status", 0 }, { "userid", account.UserId } }.ToString(Formatting.None));
        }

        #endregion

        #region Result page and rank

        /// <summary>
        /// The ads shown for a keyword, area and device, highest bid first: the competitors of every account word of
        /// that name, and the account's own ad when its word, unit and plan run, its plan serves the device and the area.
        /// The own bid is the word's bid, times the plan's mobile factor on mobile. A tie goes to the competitor.
        /// </summary>
        static List<Ad> Ranking(string keyword, string area, bool mobile)
        {
            var ads = new List<Ad>();
            var words = account.Keywords.Where(k => string.Equals(k.Name, (keyword ?? "").Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
            foreach (var c in words.SelectMany(k => k.Competitors ?? new List<Competitor>()))
            {
                if (!ads.Any(a => a.Domain == c.Domain))
                {
                    ads.Add(new Ad { Domain = c.Domain, Bid = c.Bid });
                }
            }
            Ad own = null;
            foreach (var k in words)
            {
                Unit u = UnitOf(k);
                Plan p = PlanOf(u);
                bool runs = k.Pause == 0 && k.Status == 0 && u.Pause == 0 && u.Status == 0 && p.Pause == 0 && p.Status == 0;
                bool device = p.DeviceConfig == 0 || p.DevicePrefer == (mobile ? 1 : 0);
                if (!runs || !device || !InRegion(p.Region, area))
                {
                    continue;
                }
                float bid = (float)Math.Round(mobile ? k.Bid * p.MobileFactor : k.Bid, 2);
                if (own == null || bid > own.Bid)
                {
                    own = new Ad { Domain = account.Domain, Bid = bid, Own = true };
                }
            }
            if (own != null)
            {
                ads.Add(own);
            }
            return ads.OrderByDescending(a => a.Bid).ThenBy(a => a.Own ? 1 : 0).ToList();
        }

        /// <summary>
        /// Area 0 (no region) matches every plan; another area matches an empty region, an Ajax region code in it,
        /// or an API code whose province (code / 1000) or city (code % 1000) Ajax code is in it.
        /// </summary>
        static bool InRegion(string region, string area)
        {
            var codes = (region ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim()).ToList();
            long code;
            if (codes.Count == 0 || string.IsNullOrEmpty(area) || area == "0" || codes.Contains(area))
            {
                return true;
            }
            return long.TryParse(area, out code) && code >= 1000 && (codes.Contains((code / 1000).ToString()) || codes.Contains((code % 1000).ToString()));
        }

        /// <summary>
        /// Where each ad of the order stands: on PC the first 5 in the main column (position 1, 左) and up to 8 more
        /// on the right (3, 右), the rest not shown; on mobile the first 3 on top (2, 顶) and the others at the bottom (3).
        /// Each is { domain, position, rank within its position }.
        /// </summary>
        static List<JObject> Layout(List<Ad> ads, bool mobile)
        {
            int first = mobile ? 3 : 5;
            int second = mobile ? int.MaxValue - first : 8;
            var shown = new List<JObject>();
            for (int i = 0; i < ads.Count && i < first + second; i++)
            {
                int position = i < first ? (mobile ? 2 : 1) : 3;
                int rank = i < first ? i + 1 : i - first + 1;
                shown.Add(new JObject { { "domain", ads[i].Domain }, { "position", position }, { "rank", rank } });
            }
            return shown;
        }

        /// <summary>GET ?wd=keyword&amp;area=Ajax region code&amp;device=pc|mobile: one &lt;div class="ad"&gt; per ad, in page order.</summary>
        static void SearchPage(HttpListenerResponse response, Dictionary<string, string> form)
        {
            string keyword = Get(form, "wd");
            string area = Get(form, "area");
            string device = Get(form, "device") ?? "pc";
            long code;
            if (string.IsNullOrEmpty(keyword) || string.IsNullOrEmpty(area) || device != "pc" && device != "mobile")
            {
                Reply(response, 400, "text/plain", "wd, area and device (pc|mobile) are required");
                return;
            }
            if (!long.TryParse(area, out code) || code < 0)
            {
                Reply(response, 404, "text/plain", "unknown area");
                return;
            }
            bool mobile = device == "mobile";
            var html = new StringBuilder("<html><head><meta charset=\"utf-8\"><title>")
                .Append(WebUtility.HtmlEncode(keyword)).Append("</title></head><body>\n");
            foreach (var ad in Layout(Ranking(keyword, area, mobile), mobile))
            {
                html.AppendFormat("<div class=\"ad\" data-position=\"{0}\" data-rank=\"{1}\" data-url=\"{2}\"><a>{2}</a></div>\n",
                    ad["position"], ad["rank"], WebUtility.HtmlEncode((string)ad["domain"]));
            }
            Reply(response, 200, "text/html", html.Append("</body></html>").ToString());
        }

        /// <summary>
        /// POST {"userid","device":"pc"|"mobile","region":API region code,"keywords":[...]}: the page's order per keyword
        /// as JSON. Each keyword costs 1 of the account's quota; when it does not cover the request, an error.
        /// </summary>
        static JObject Rank(JObject para)
        {
            if ((string)para["userid"] != account.UserId.ToString())
            {
                return new JObject { { "quota", 0 }, { "error", "unknown user" } };
            }
            var words = (para["keywords"] as JArray ?? new JArray()).Select(k => (string)k).ToList();
            if (account.RankQuota < words.Count || account.RankQuota == 0)
            {
                return new JObject { { "quota", account.RankQuota }, { "error", "quota exhausted" } };
            }
            account.RankQuota -= words.Count;
            bool mobile = (string)para["device"] == "mobile";
            var results = new JArray();
            foreach (var word in words)
            {
                results.Add(new JObject { { "keyword", word }, { "ads", new JArray(Layout(Ranking(word, (string)para["region"], mobile), mobile)) } });
            }
            return new JObject { { "quota", account.RankQuota }, { "results", results } };
        }

        #endregion

        #region Helpers

        static Unit UnitOf(Keyword k)
        {
            return account.Units.First(u => u.Id == k.UnitId);
        }

        static Plan PlanOf(Unit u)
        {
            return account.Plans.First(p => p.Id == u.PlanId);
        }

        /// <summary>A price as Fengchao writes it, e.g. "2.35".</summary>
        static string Money(float value)
        {
            return value.ToString("0.00", CultureInfo.InvariantCulture);
        }

        static string Get(Dictionary<string, string> form, string key)
        {
            string value;
            return form.TryGetValue(key, out value) ? value : null;
        }

        static Dictionary<string, string> ParseForm(string text)
        {
            var form = new Dictionary<string, string>();
            foreach (string pair in (text ?? "").Split('&'))
            {
                if (pair.Length == 0)
                {
                    continue;
                }
                int eq = pair.IndexOf('=');
                string key = eq < 0 ? pair : pair.Substring(0, eq);
                string value = eq < 0 ? "" : pair.Substring(eq + 1);
                form[Uri.UnescapeDataString(key.Replace('+', ' '))] = Uri.UnescapeDataString(value.Replace('+', ' '));
            }
            return form;
        }

        static void Reply(HttpListenerResponse response, int status, string contentType, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            response.StatusCode = status;
            response.ContentType = contentType + "; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.OutputStream.Close();
        }

        #endregion
    }
}
