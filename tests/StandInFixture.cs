using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace VALNOTRA.AutoBid.Tests
{
    /// <summary>
    /// Starts the Baidu stand-in (stubs/, copied beside this assembly) on the port App.config names, with a fresh
    /// copy of its account, and stops it by its pid when the collection is done.
    /// </summary>
    public class StandInFixture : IDisposable
    {
        public const string Prefix = "http://127.0.0.1:18090/";
        public const long UserId = 6300001;
        public const string UserName = "standin_user";
        public const string Password = "standin-Pass1";
        public const string Domain = "www.own-flowers.example";

        /// <summary>A cookie with the token the stand-in always accepts.</summary>
        public const string Cookie = "__cas__st__3=st0StandIn; __cas__id__3=6300001";

        private readonly Process process;
        private readonly string accountFile;

        public StandInFixture() : this(null)
        {
        }

        /// <summary>Starts it with the account that <paramref name="change"/> makes of stubs/account.json.</summary>
        protected StandInFixture(Action<JObject> change)
        {
            string folder = Path.GetDirectoryName(new Uri(typeof(StandInFixture).Assembly.CodeBase).LocalPath);
            this.accountFile = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N") + ".json");
            File.Copy(Path.Combine(folder, "account.json"), this.accountFile);
            if (change != null)
            {
                JObject account = JObject.Parse(File.ReadAllText(this.accountFile));
                change(account);
                File.WriteAllText(this.accountFile, account.ToString());
            }
            ProcessStartInfo info = new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\"",
                Path.Combine(folder, "BaiduStandIn.exe"), Prefix, this.accountFile))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = folder
            };
            this.process = Process.Start(info);
            Task<bool> ready = Task.Run(() =>
            {
                string line;
                while ((line = this.process.StandardOutput.ReadLine()) != null)
                {
                    if (line.StartsWith("Baidu stand-in listening"))
                    {
                        return true;
                    }
                }
                return false;
            });
            if (!ready.Wait(TimeSpan.FromSeconds(60)) || !ready.Result)
            {
                this.Dispose();
                throw new InvalidOperationException("the stand-in did not start on " + Prefix);
            }
        }

        public void Dispose()
        {
            if (!this.process.HasExited)
            {
                this.process.Kill();
                this.process.WaitForExit(5000);
            }
            this.process.Dispose();
            File.Delete(this.accountFile);
        }

        /// <summary>Waits up to 20 s for a condition that a background thread makes true.</summary>
        public static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            return condition();
        }
    }

    /// <summary>All tests that reach the stand-in run in this collection, one at a time, against one stand-in.</summary>
    [CollectionDefinition(Name)]
    public class StandInCollection : ICollectionFixture<StandInFixture>
    {
        public const string Name = "Baidu stand-in";
    }
}
