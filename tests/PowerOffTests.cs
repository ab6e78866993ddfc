using System;
using System.Configuration;
using System.IO;
using System.Threading;
using VALNOTRA.Autobid.Common.Common;
using VALNOTRA.Autobid.Common.ConfigModel;
using Xunit;

namespace VALNOTRA.AutoBid.Tests
{
    public class PowerOffTests
    {
        /// <summary>App.config's PowerOffCommand is "touch poweroff.flag": the file appears in the working directory.</summary>
        const string Flag = "poweroff.flag";

        /// <summary>
        /// RunAutoPowerOff sleeps a minute before each check, so the first check falls about 60 s after the call:
        /// the chosen time is 30 s after the call, and that check lies inside the one-minute window after it.
        /// </summary>
        [Fact]
        public void RaisesBeforePowerOffActionThenRunsCommandInsideWindow()
        {
            Assert.Equal("touch " + Flag, ConfigurationManager.AppSettings["PowerOffCommand"]);
            string flag = Path.GetFullPath(Flag);
            File.Delete(flag);
            DateTime time = DateTime.Now.AddSeconds(30);
            DateTime? raised = null;
            bool flagBeforeAction = true;
            Action before = () => { raised = DateTime.Now; flagBeforeAction = File.Exists(flag); };
            CommonConfigManager.PowerOffConfig = new PowerOffConfig { IsTimerPowerOffEnabled = true, IsSpecifiedPowerOffTime = true, SpecifiedPowerOffTime = time };
            CommonConfigManager.BeforePowerOffAction += before;
            try
            {
                CommonConfigManager.RunAutoPowerOff();
                while (!File.Exists(flag) && DateTime.Now < time.AddSeconds(75))
                {
                    Thread.Sleep(200);
                }

                Assert.True(File.Exists(flag), "the power-off command did not run");
                Assert.NotNull(raised);
                Assert.False(flagBeforeAction, "BeforePowerOffAction must run before the command");
                Assert.InRange(raised.Value, time, time.AddMinutes(1));
            }
            finally
            {
                CommonConfigManager.BeforePowerOffAction -= before;
                CommonConfigManager.PowerOffConfig = null;
                File.Delete(flag);
            }
        }
    }
}
