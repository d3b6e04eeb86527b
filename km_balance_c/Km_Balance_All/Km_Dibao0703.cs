/*
 * Sends item data to the chosen networked scales through an external library. Balance_Trans writes
 * the reachable scales to an INI file and each row flagged for sending to a comma-separated text
 * file, then calls DataSend and judges success from the text it returns. Both file paths are
 * fixed, so each run overwrites what the library reads, and the INI is deleted first so that no
 * scales from an earlier run remain.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace km_balance_c.Km_Balance_All
{
    public class Km_Dibao0703 : Km_Balance_Class
    {
        /// <summary>
        /// The text before '*' is the type tag a scale entry must carry for Balance_Trans to pick
        /// it up.
        /// </summary>
        public static String BalanceType = "0703:迪宝清风/劲风/L系列电子秤*Km_Dibao0703";
        private string realIpFile = Km_BalanceParm.FileDir + "\\dibalscopScales.ini";
        private string realItemFile = Km_BalanceParm.FileDir + "\\dibalscopItems.txt";
        /// <summary>
        /// DataSend takes no arguments; what it sends comes from the files this class writes just
        /// before the call.
        /// </summary>
        [DllImport("Dibalscop.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern string DataSend();
        /// <summary>
        /// 默认设置
        /// </summary>
        public override void IniDefaultStr()
        {
            DefaultIpFile = Km_BalanceParm.FileDir + "\\DiBao0703.ini";
            AllIpFile = "";
            DefaultPlu = "";
            DefaultMemo = "迪宝动态库传称，通过文件方式传称";
            DefaultNotes = "";
        }


        /// <summary>
        /// 电子秤数据传输
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        #region 电子秤数据传输及其他函数
        public override int Balance_Trans(DataTable dt)
        {
            string dllPath = Km_BalanceParm.FileDir + "\\Dibalscop.dll";
            if (!File.Exists(dllPath))
            {
                Messages = "缺失传秤关键文件 " + dllPath;
                ErrCollention(Messages);
                return -1;
            }

            /*迪宝动态库功能暂时选取有效IP*/
            List<IPModle> chosenScales = Km_BalanceParm.ListIPAddress.Where(p => p.IsChoose == "1" && p.BalanceType == "0703:迪宝清风/劲风/L系列电子秤").ToList();
            // Only entries marked chosen and carrying this exact type tag are used; if there are
            // none, the call returns -1 with a message.
            if (chosenScales == null || chosenScales.Count == 0)
            {
                Messages = "未选择传秤IP信息!";
                ErrCollention(Messages);
                return -1;
            }
            if (File.Exists(realIpFile))
            {
                File.Delete(realIpFile);
            }
            Km_IniFile INI = new Km_IniFile(realIpFile);

            Int32 i = 1;
            foreach (IPModle scale in chosenScales)
            {
                // Scales that fail the ping are reported and skipped without using up a number, so
                // sections stay scale01, scale02 and so on in order, and the Nth written scale
                // gets MasterAddress N.
                if (PingIp(scale.IPAddress) != true)
                {
                    Messages = "0703迪宝秤:IP[" + scale.IPAddress + "]连接失败!";
                    ErrCollention(Messages);
                    continue;
                }
                string section = "scale" + i.ToString("00");
                INI.WriteString(section, "MasterAddress", i.ToString());
                INI.WriteString(section, "IpAddress", scale.IPAddress);
                // The receive port comes from each scale's own Port value, while the transmit port
                // is always 3002.
                INI.WriteString(section, "RxPort", scale.Port);
                INI.WriteString(section, "TxPort", "3002");
                INI.WriteString(section, "Model", "GAMMA500");
                INI.WriteString(section, "Display", "GRAPHIC");
                INI.WriteString(section, "Sections", "*");
                INI.WriteString(section, "Group", "0");
                INI.WriteString(section, "LogsPath", "");
                i++;
            }
            // i is still 1 when no chosen scale answered the ping; the call then returns -1
            // without adding a message.
            if (i == 1)
            { return -1; }

            // i has been raised once per written section, so i minus 1 is the number of scales in
            // the file.
            INI.WriteString("config", "scales", (i - 1).ToString());
            INI.WriteString("config", "showWindow", "1");
            INI.WriteString("config", "closeTime", "2");

            string realItemFile = Km_BalanceParm.FileDir + "\\dibalscopItems.txt";
            long itemnumber = 0;
            StringBuilder SB = new StringBuilder();

            // Rows are written once for all scales; the item file is not split by scale.
            foreach (DataRow row in dt.Rows)
            {
                if (row["auto_flag"].ToString() != "1") continue;

                itemnumber++;

                /*商品编号*/
                long currentnumber = Km_ConverHelper.ToInt64(row["item_subno"].ToString().PadLeft(6, '0'));

                /*商品名称*/
                string name;
                if (Km_BalanceParm.FullName == "1")
                {
                    name = row["item_name"].ToString();
                }
                else
                {
                    name = row["item_subname"].ToString();
                }
                // Names longer than 36 characters are cut; shorter ones are not padded, because
                // the fields are comma-separated.
                if (name.Length > 36) { name = name.Substring(0, 36); }

                /*判断是否使用促销价*/
                string price;
                if (row["spec_price"] == null || Km_ConverHelper.ToDecimal(row["spec_price"]) == 0
                        || Km_BalanceParm.SpecPrice != "1")
                {
                    // Prices keep two decimals here, for example 12.5 gives "12.50"; halves round
                    // to even.
                    price = Math.Round(Km_ConverHelper.ToDecimal(row["sale_price"]), 2).ToString("#######0.00");
                }
                else
                {
                    price = Math.Round(Km_ConverHelper.ToDecimal(row["spec_price"]), 2).ToString("#######0.00");
                }

                string Partno = row["partno"].ToString();
                string frequency = "0";
                string Itemid = row["id"].ToString();
                // The id is cut to its first nine characters.
                if (Itemid.Length > 9)
                {
                    Itemid = Itemid.Substring(0, 9);
                }


                string Unit = row["unit_no"].ToString();
                // Latin unit names match in any case: kg, 千克 and 公斤 give 0, g and 克 give 3, 斤
                // gives 1, and any other unit falls back to 0.
                switch (Unit.ToLower())
                {
                    case "kg": case "千克": case "公斤": Unit = "0"; break;
                    case "g": case "克": Unit = "3"; break;
                    case "斤": Unit = "1"; break;
                    default: Unit = "0"; break;
                }

                SB.Append(currentnumber.ToString("000000") + ",");                              // 商品编号
                SB.Append(currentnumber.ToString("000") + ",");                                 // 敏感类型
                SB.Append(price + ",");                                                         // 标准售价
                SB.Append(name + ",");                                                          // 中文名称
                SB.Append((row["weighing"].ToString()=="1" ? "0" : "1") + ",");                 // 称重类型:0->称重  1->计件
                SB.Append(Partno + ",");
                Int64 Validdays = Km_ConverHelper.ToInt64(row["valid_days"]);
                string validDate = "0";
                if (Validdays > 0)
                {  
                    DateTime validUntil = DateTime.Now;
                    validUntil = validUntil.AddDays(Validdays);
                    // Formatted with '-' and then changed to '/', because '/' in a .NET custom
                    // format would be replaced by the culture's date separator. The result is
                    // today plus valid_days as day/month/year, or "0" when valid_days is zero or
                    // less.
                    validDate = validUntil.ToString("dd-MM-yyyy").Replace("-", "/");
                }
                SB.Append(validDate + ",");                 // 保质期
                SB.Append(frequency + ",");                                                     // 设定值
                SB.Append(Itemid + ",");                                                        // 植物码
                SB.Append(Unit + ",");                                                          // 商品单位

                // Each line holds ten fields and ends with a comma before the CRLF.
                SB.Append("\r\n");
            }
            /* 以Unicode模式写入文件，突破中文20字符， */
            WritefileUnicode(realItemFile, SB.ToString());

            // The result is logged. An empty string or "OK" in any case means success, "No
            // commL.dll" is reported as a missing library, and any other text is shown as the
            // scale that failed.
            string result = DataSend();
            Km_Log.WriteLog("下传plu结果:" + result);
            if (result == "" || result.ToUpper() == "OK")
            {
                Messages = "传输完成！";
                ErrCollention(Messages);
                return 1;
            }
            else if (result == "No commL.dll")
            {
                Messages = "0703迪宝秤:缺少No commL.dll库!";
                ErrCollention(Messages);
                return -1;
            }
            else
            {
                Messages = "0703迪宝秤IP:" + result + "传称失败!";
                ErrCollention(Messages);
                return -1;
            }


            
        }
      
        #endregion

     
    }
}
