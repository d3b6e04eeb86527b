/*
 * Builds a signed parameter set for a remote request. A millisecond timestamp serves as the random
 * value and is joined with the key, client id and merchant id. The joined text is hashed with MD5
 * and returned alongside the plain fields.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using km_balance_c.Common;

namespace km_balance_c.Helper
{
    /// <summary>
    /// MD5加签
    /// </summary>
    public class MD5Helper
    {
        private static string ClientId = "YOUR_CLIENT_ID";
        private static string key = "YOUR_CLIENT_KEY";
        /// <summary>
        /// Resolved once, when the class is first used, so later changes to the machine's address
        /// are not seen.
        /// </summary>
        public static string clientIp = CommonHelper.GetLocalIP();

        /// <summary>
        /// MD5加签并返回请求参数
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, Object> GetRequetParamByMd5()
        {
            string random = DateTime.Now.ToString("yyyyMMddHHmmssfff");
            // The concatenation order is key, client id, timestamp, merchant id, and a verifier
            // must use the same order to reproduce the hash.
            string signSource = key + ClientId + random + Km_BalanceParm.merchanId;
            try
            {
                MD5 md5 = new MD5CryptoServiceProvider();
                byte[] signBytes = Encoding.UTF8.GetBytes(signSource);
                string signature = BitConverter.ToString(md5.ComputeHash(signBytes));
                // BitConverter yields pairs such as "0A-1B-…", and removing the dashes and
                // upper-casing gives a 32-character hex string.
                signature = signature.Replace("-", "").ToUpper();//大写
                return new Dictionary<string, Object>()
                {
                    { "clientId", ClientId },
                    { "clientIp", clientIp},
                    { "shopAdminId", Km_BalanceParm.merchanId},
                    { "random", random},
                    { "signature", signature }
                };
            }
            catch (Exception ex)
            {
                // Any failure is logged, and the caller gets null instead of an exception.
                Km_Log.WriteLog("加签异常:" + ex.Message);
            }
            return null;

        }
    }
}
