/*
 * Checks internet reachability by opening a TCP connection to a host and port from app settings
 * (defaulting to port 80). Any exception is logged and reported as false, and the socket is closed
 * afterwards.
 */
using System.Net.Sockets;
using VALNOTRA.Common;
using System;
using System.Net;
using System.Configuration;

namespace VALNOTRA.AutoBid.Engine
{
    class Internet
    {
        /// <summary>  
        /// 测试网络状况  
        /// </summary>  
        internal static bool CheckLocal()
        {
            Socket socket = null;
            try
            {
                // Only the first resolved address is tried. A non-numeric port setting throws here
                // and yields false.
                IPEndPoint ipe = new IPEndPoint(Dns.GetHostEntry(ConfigurationManager.AppSettings["InternetCheckHost"] ?? "www.baidu.com").AddressList[0], int.Parse(ConfigurationManager.AppSettings["InternetCheckPort"] ?? "80"));
                socket = new Socket(ipe.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                socket.Connect(ipe);
                return socket.Connected;
            }
            catch (Exception ex)
            {
                LogHandlerService.DefaultLogger.WriteLog(ex);
                return false;
            }
            finally
            {
                // The socket is still null when name resolution or port parsing failed.
                if (socket != null)
                {
                    socket.Close();
                    socket = null;
                }
            }
        }
    }
}
