/*
 * Sends a single HTTP request with HttpWebRequest and returns the response body as UTF-8 text. The
 * status code or the error message comes back through the ref result.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace km_balance_c
{
    public static class Km_HttpHelper
    {
        /// <summary>
        /// 发送http请求, 返回应答内容; 失败返回null, result为错误信息
        /// </summary>
        public static string HttpByC(string method, string url, string contentType, int timeout, string body, ref string result)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = method;
                request.ContentType = contentType;
                // Timeout is in milliseconds.
                request.Timeout = timeout;
                // A body is sent only for non-GET methods with non-null text, encoded as UTF-8.
                if (method != "GET" && body != null)
                {
                    byte[] data = Encoding.UTF8.GetBytes(body);
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(data, 0, data.Length);
                    }
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    // On success result holds the numeric status such as "200"; GetResponse throws
                    // WebException for error statuses, so those land in the catch and return null.
                    result = ((int)response.StatusCode).ToString();
                    return reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                result = ex.Message;
                Km_Log.WriteLog("HttpByC " + url + ":" + ex.Message);
                return null;
            }
        }
    }
}
