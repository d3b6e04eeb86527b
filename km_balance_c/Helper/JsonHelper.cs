/*
 * String and object extension methods that convert between JSON text and objects with
 * Newtonsoft.Json. Every reading method returns null or default for a null input without calling
 * the parser, and the writing methods format dates through an IsoDateTimeConverter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;

namespace km_balance_c.Helper
{
    /// <summary>
    /// 序列化与反序列化
    /// </summary>
    public static class JsonHelper
    {
        /// <summary>
        /// 将json字符串转为对象
        /// </summary>
        /// <param name="Json">json字符串</param>
        public static dynamic ToJson(this string Json)
        {
            // Without a target type, the result is a JToken tree (JObject, JArray or JValue) used
            // through dynamic. Because this overload takes string, calling ToJson on a
            // string-typed value always resolves here and parses it; it never serializes it.
            return Json == null ? null : JsonConvert.DeserializeObject(Json);
        }

        /// <summary>
        /// 将对象序列化为json字符串
        /// </summary>
        /// <param name="obj">对象</param>
        public static string ToJson(this object obj)
        {
            // Dates are written as year-month-day and 24-hour time to the second, with no fraction
            // or time zone.
            var timeConverter = new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd HH:mm:ss" };
            return JsonConvert.SerializeObject(obj, timeConverter);
        }
        /// <summary>
        /// 将对象序列化为json字符串并指定时间格式
        /// </summary>
        /// <param name="obj">对象</param>
        /// <param name="datetimeformats">时:hh;分:mm;秒daty:dd</param>
        public static string ToJson(this object obj, string datetimeformats)
        {
            // Any .NET custom DateTime pattern can be given, and it replaces the default pattern
            // used above.
            var timeConverter = new IsoDateTimeConverter { DateTimeFormat = datetimeformats };
            return JsonConvert.SerializeObject(obj, timeConverter);
        }
        /// <summary>
        /// 将json类型转为对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="Json"></param>
        /// <returns></returns>
        public static T ToObject<T>(this string Json)
        {
            // A null input yields default(T): null for reference types, and zero or false for
            // value types.
            return Json == null ? default(T) : JsonConvert.DeserializeObject<T>(Json);
        }
        /// <summary>
        /// 将json转为List
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="Json"></param>
        /// <returns></returns>
        public static List<T> ToList<T>(this string Json)
        {
            return Json == null ? null : JsonConvert.DeserializeObject<List<T>>(Json);
        }
    }
}
