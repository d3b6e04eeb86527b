/*
 * Static helpers that wrap an API result in a ResponseData envelope holding a code, a message and,
 * on success, a payload, so controllers deriving from BaseController can return them directly.
 */
using km_balance_c.Handler;
using km_balance_c.Model;
using System.Net.Http;
using System.Web.Http;

namespace km_balance_c.Controllers
{
    public class BaseController : ApiController
    {

        /// <summary>
        /// 正常响应
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="code"></param>
        /// <param name="msg"></param>
        /// <param name="data"></param>
        /// <returns></returns>
       public static ResponseData<T> ResponseResult<T>(int code, string msg, T data)
        {
            // All three envelope fields are filled, and T fixes the payload type, so callers get a
            // typed Data.
            return new ResponseData<T>()
            {
                Code = code,
                Message = msg,
                Data = data
            };
        }
        /// <summary>
        /// 异常响应
        /// </summary>
        /// <param name="code"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static ResponseData<object> ResponseResult(int code, string msg)
        {
            // Data is left unset, so an error envelope carries only the code and the message.
            return new ResponseData<object>()
            {
                Code = code,
                Message = msg
            };
        }
    }
}
