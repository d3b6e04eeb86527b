/*
 * Turns loose values into numbers, giving 0 for null, DBNull or unparsable text; every method goes
 * through ToDecimal, which trims before parsing.
 */
using System;

namespace km_balance_c
{
    /// <summary>
    /// 类型转换: 空值或非数字为0
    /// </summary>
    public static class Km_ConverHelper
    {
        public static decimal ToDecimal(object obj)
        {
            decimal d;
            return obj != null && obj != DBNull.Value && decimal.TryParse(obj.ToString().Trim(), out d) ? d : 0;
        }

        public static double ToDouble(object obj)
        {
            return (double)ToDecimal(obj);
        }

        public static int ToInt(object obj)
        {
            return ToInt32(obj);
        }

        public static int ToInt32(object obj)
        {
            return (int)ToInt64(obj);
        }

        public static long ToInt64(object obj)
        {
            // Math.Truncate cuts toward zero: "3.9" gives 3 and "-3.9" gives -3.
            return (long)Math.Truncate(ToDecimal(obj));
        }
    }
}
