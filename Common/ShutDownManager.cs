/*
 * Shuts down the machine by running a configured command or the platform's default one.
 */
using System;
using System.Configuration;
using System.Diagnostics;

namespace VALNOTRA.Common
{
    /// <summary>
    /// 关机管理
    /// </summary>
    public static class ShutDownManager
    {
        /// <summary>
        /// 关机：执行设置PowerOffCommand中的命令，未设置时执行本平台的关机命令
        /// </summary>
        public static void PowerOff()
        {
            string command = ConfigurationManager.AppSettings["PowerOffCommand"];
            if (string.IsNullOrEmpty(command))
            {
                command = Environment.OSVersion.Platform == PlatformID.Unix ? "shutdown -h now" : "shutdown -s -t 0";
            }

            // Splits at the first space only, into the program and the rest as arguments, e.g.
            // "shutdown -s -t 0" runs shutdown with "-s -t 0".
            string[] parts = command.Trim().Split(new[] { ' ' }, 2);
            ProcessStartInfo startInfo = new ProcessStartInfo(parts[0], parts.Length > 1 ? parts[1] : string.Empty);
            // With UseShellExecute false the command is started as an executable, and
            // CreateNoWindow can hide its console.
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            Process.Start(startInfo);
        }
    }
}
