/*
 * Process-wide settings live here as static fields that the forms and scale drivers share. Each
 * starts at a fixed default until other code overwrites it. Start-up values and connection details
 * come first. Then come the [app_env] options, the custom option rows and the scales of the
 * current scale type. Values are kept as plain strings or bools, so each reader converts them
 * where it uses them, and all code sees one single copy.
 */
using System.Collections.Generic;

namespace km_balance_c
{
    /// <summary>
    /// 自定义选项的一项(自定义选项页的一行)
    /// </summary>
    public class Km_SetValue
    {
        /// <summary>
        /// Plain data pair with no logic; both properties stay null until set.
        /// </summary>
        public string strName { get; set; }
        public string strDisplay { get; set; }
    }

    /// <summary>
    /// 传秤全局参数
    /// </summary>
    public static class Km_BalanceParm
    {
        #region 启动参数
        public static string MainParm = "";         //命令行
        public static string VsersionSet = "";      //产品
        public static string KeyPath = "";          //注册表路径
        public static string FileDir = "";          //程序目录
        /// <summary>
        /// GetIPMemo and SetIPMemo in Km_Balance_Class open this file to read and write each
        /// scale's supplier, class, department and memo keys.
        /// </summary>
        public static string IniFileName = "";      //balance.ini
        public static string balance_pluno_filename = "";
        public static string item_label = "";
        public static string SheetNo = "";          //单号
        public static string Pos = "";
        public static string OnlyKey = "";
        public static bool BsTransAuto = false;     //自动传秤
        public static bool gb_allowEdit = true;     //允许编辑
        /// <summary>
        /// ApiForm stays null until some code assigns the main form to it.
        /// </summary>
        public static Km_BalanceForm ApiForm;       //主窗体
        #endregion

        #region 连接
        public static bool DbConnect = false;
        public static string SeverNameSet = "";
        public static string DatabaseSet = "";
        public static string PortSet = "";
        public static string WebUrl = "";
        public static string WebCustid = "";
        public static string merchanId = "";
        public static string userId = "";
        public static string Branch = "";
        #endregion

        #region balance.ini [app_env]
        /// <summary>
        /// These values stay strings, and most defaults are "0" or "1"; numeric ones are converted
        /// where used, e.g. Km_ConverHelper.ToInt(Interval) gives 60 and unparsable text gives 0.
        /// </summary>
        public static string NewData = "0";
        public static string FreshNo = "22";
        public static string FreshAmt = "2";
        public static string SpecPrice = "0";
        public static string Export18 = "0";
        public static string SXM = "1";
        public static string Weight = "0";
        /// <summary>
        /// Km_Balance_Class.Balance_Exp writes its CSV to this path; while it is empty the write
        /// throws, is caught, and the export returns false.
        /// </summary>
        public static string PLUFileName = "";
        public static string FullName = "1";
        public static string Part = "01";
        public static string Jing = "0";
        public static string TLD = "0";
        public static string AddChoose = "0";
        public static string Print2Label = "0";
        public static string FileBySup = "0";
        public static string BalanceBySup = "0";
        public static string ManyBalances = "1";
        public static string BalancePrc = "0";
        public static string AutoTrans = "0";
        public static string Interval = "60";
        public static string item_zdypluno = "0";
        public static string Bs_dhplulen5 = "0";
        public static string DWT_Trans = "0";
        public static string GD_Trans = "0";
        public static string DisPlayScan = "1";
        public static string AutoCls = "0";
        public static string ApiPort = "1014";
        public static string ApiBalance = "0";
        public static string ProxyBalance = "0";
        public static string ProxyUrl = "";
        public static string ProxyPwd = "";
        public static string LSM3Mode = "0";
        public static string DisConTransFlag = "0";
        #endregion

        #region 自定义选项
        /// <summary>
        /// Starts as an empty list of Km_SetValue rows.
        /// </summary>
        public static List<Km_SetValue> DefalutSetValue = new List<Km_SetValue>();
        public static string HotKey = "";           //传输热键 YES
        public static string TransMemo = "";        //传输备注 1
        #endregion

        /// <summary>
        /// 当前秤类型的秤
        /// </summary>
        public static List<IPModle> ListIPAddress = new List<IPModle>();
    }
}
