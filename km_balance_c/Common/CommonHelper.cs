/*
 * Small shared helpers: the window title built from the version setting, the first IPv4 address of
 * this host, and a file delete that does nothing when the file is missing.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace km_balance_c.Common
{
    public static class CommonHelper
    {
        /// <summary>
        /// 主窗体标题
        /// </summary>
        public static string MainTitle
        {
            get { return "生鲜传秤小工具 [" + Km_BalanceParm.VsersionSet + "]"; }
        }

        /// <summary>
        /// 本机IPv4地址
        /// </summary>
        public static string GetLocalIP()
        {
            try
            {
                // Takes the first IPv4 address the host name resolves to; the loopback address is
                // returned when there is none or when resolution throws.
                IPAddress ip = Dns.GetHostAddresses(Dns.GetHostName()).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                return ip == null ? "127.0.0.1" : ip.ToString();
            }
            catch (Exception)
            {
                return "127.0.0.1";
            }
        }

        public static void DeleteFile(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
    }
}
