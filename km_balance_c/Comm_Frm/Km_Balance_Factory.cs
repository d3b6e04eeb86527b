/*
 * Maps each scale type string of the form code:name*ClassName to a driver class and keeps the most
 * recently created driver in the static balance field, which the item form and the LAN controller
 * both read. CreateBalance finds the class by name through reflection in this assembly.
 */
using km_balance_c.Km_Balance_All;
using System;
using System.Collections.Generic;

namespace km_balance_c.Comm_Frm
{
    /// <summary>
    /// 电子秤驱动工厂
    /// </summary>
    public static class Km_Balance_Factory
    {
        /// <summary>
        /// 当前秤类型的驱动
        /// </summary>
        public static Km_Balance_Class balance;

        /// <summary>
        /// 秤类型: 编号:名称*驱动类名
        /// </summary>
        public static readonly List<string> BalanceTypes = new List<string>
        {
            Km_Rl100OLD.BalanceType, Km_Rl100.BalanceType, Km_Bcom.BalanceType, Km_Bplus.BalanceType,
            Km_Bplusnew.BalanceType, Km_Lsm3.BalanceType, Km_Sm120.BalanceType, Km_Dibao0702.BalanceType,
            Km_Dibao0703.BalanceType, Km_Bcscii0801.BalanceType, Km_Bcscii0802.BalanceType,
            "0902:数衡DB3API电子秤*Km_Sh0902", Km_Rls1000.BalanceType, Km_Rls015.BalanceType,
            Km_Niks.BalanceType, Km_BlsV2.BalanceType
        };

        /// <summary>
        /// 按秤类型建立驱动(取*后的类名)
        /// </summary>
        public static Km_Balance_Class CreateBalance(string balanceType)
        {
            // Takes the text after the first '*', so "0902:数衡DB3API电子秤*Km_Sh0902" gives
            // "Km_Sh0902"; with no '*', IndexOf returns -1 and the whole string is used as the
            // class name.
            string className = balanceType.Substring(balanceType.IndexOf("*") + 1);
            // throwOnError is true, so an unknown class name throws instead of returning null.
            Type type = typeof(Km_Balance_Factory).Assembly.GetType("km_balance_c.Km_Balance_All." + className, true);
            balance = (Km_Balance_Class)Activator.CreateInstance(type);
            balance.IniDefaultStr();
            return balance;
        }
    }
}
