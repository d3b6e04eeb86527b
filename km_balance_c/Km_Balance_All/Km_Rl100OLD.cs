/*
 * Drives the older 0101 variant of the same networked scale, keeping its list in
 * address_all0101.ini and sending through the native Transfer_Ethernet routine. GetIpByIniFile
 * seeds three sample entries when the list file is missing, and SetIpToIniFile rewrites it from
 * the user's list. Balance_Trans builds scaleaddress.ini and Transscale.ini from the chosen,
 * reachable scales only. In item-class mode it sends each scale separately with its own filtered
 * rows; otherwise it numbers the scales consecutively and makes a single call. Balance_Exp and
 * ItemtoStr write a plain product file with no block headers or extra text.
 */
using km_balance_c.Common;
using km_balance_c.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace km_balance_c.Km_Balance_All
{
    /// <summary>
    /// Handler for scale type 0101, filling in the same base class hooks as Km_Rl100.
    /// </summary>
    public class Km_Rl100OLD : Km_Balance_Class
    {
        /// <summary>
        /// 0101托利多直传秤
        /// </summary>
        public static string BalanceType = "0101:托利多RL00(OLD)*Km_Rl100OLD";
        /// <summary>
        /// Receives the path of Transscale.ini, written just before each call.
        /// </summary>
        [DllImport("Transfereth.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern long Transfer_Ethernet(string szTrfout);

        /// <summary>
        /// The other methods here use DefaultIpFile directly, so they depend on this having run
        /// first.
        /// </summary>
        public override void IniDefaultStr()
        {
            DefaultIpFile = Km_BalanceParm.FileDir + "\\address_all0101.ini";
            AllIpFile = "";
            DefaultPlu = "";
            DefaultMemo = "本款秤支持直接传秤，配置文件 " + DefaultIpFile;
            DefaultNotes = "确保程序目录下存在Transfereth.dll，设置正确的IP地址即可。";
        }

        public override List<IPModle> GetIpByIniFile()
        {
            Km_IniFile ni = new Km_IniFile();
            List<IPModle> tlist = new List<IPModle>();
            // A missing list file is seeded with three sample scales and THREADNUM 3; unlike the
            // 0102 seed, no MEMO keys are written.
            if (!File.Exists(DefaultIpFile))
            {
                ni.WriteStringByFile(DefaultIpFile, "CONFIG", "THREADNUM", "3");
                ni.WriteStringByFile(DefaultIpFile, "1", "IP", "172.30.0.100");
                ni.WriteStringByFile(DefaultIpFile, "1", "PORT", "3001");
                ni.WriteStringByFile(DefaultIpFile, "1", "NAME", "1");
                ni.WriteStringByFile(DefaultIpFile, "2", "IP", "172.30.2.26");
                ni.WriteStringByFile(DefaultIpFile, "2", "PORT", "3001");
                ni.WriteStringByFile(DefaultIpFile, "2", "NAME", "1");
                ni.WriteStringByFile(DefaultIpFile, "3", "IP", "172.30.3.100");
                ni.WriteStringByFile(DefaultIpFile, "3", "PORT", "3001");
                ni.WriteStringByFile(DefaultIpFile, "3", "NAME", "1");
            }

            // A missing THREADNUM reads as 0, so no scales are returned.
            int threadnum = Km_ConverHelper.ToInt(ni.ReadStringByFile(DefaultIpFile, "CONFIG", "THREADNUM", "0"));

            for (int i = 1; i <= threadnum; i++)
            {
                string ip = ni.ReadStringByFile(DefaultIpFile, i.ToString(), "IP", "");
                if (ip != "")
                {
                    // PORT and Name fall back to the section number; no MEMO is read for this
                    // type.
                    IPModle scale = new IPModle
                    {
                        IPAddress = ip,
                        Port = ni.ReadStringByFile(DefaultIpFile, i.ToString(), "PORT", i.ToString()),
                        BalanceName = ni.ReadStringByFile(DefaultIpFile, i.ToString(), "Name", i.ToString()),
                        BalanceType = BalanceType.Substring(0, BalanceType.IndexOf("*"))
                    };
                    // NAME holds the chosen flag: only the exact value 1 marks a scale as chosen,
                    // and a missing key counts as chosen.
                    if (ni.ReadStringByFile(DefaultIpFile, i.ToString(), "NAME", "1") == "1")
                    {
                        scale.IsChoose = "1";
                    }
                    else
                    {
                        scale.IsChoose = "0";
                    }

                    this.GetIPMemo(scale);
                    tlist.Add(scale);
                }
            }
            return tlist;
        }

        /// <summary>
        /// Writes THREADNUM and one section per entry, numbered from 1 in list order, and copies
        /// nothing to other files. A null or empty list deletes the list file instead.
        /// </summary>
        public override void SetIpToIniFile(List<IPModle> ipList)
        {

            if (ipList == null || ipList.Count == 0)
            {
                File.Delete(DefaultIpFile);
                return;
            }
            Km_IniFile ni = new Km_IniFile(DefaultIpFile);
            ni.WriteString("CONFIG", "THREADNUM", ipList.Count.ToString());
            for (int i = 0; i < ipList.Count; i++)
            {
                IPModle scale = ipList[i];
                ni.WriteString((i + 1).ToString(), "IP", scale.IPAddress);
                ni.WriteString((i + 1).ToString(), "PORT", scale.Port);
                ni.WriteString((i + 1).ToString(), "NAME", scale.IsChoose);
                this.SetIPMemo(scale);
            }
        }

        /// <summary>
        /// Returns -1 when no chosen scale of this type exists, and 1 otherwise, even if every ping
        /// fails.
        /// </summary>
        public override int Balance_Trans(DataTable dt)
        {
            Km_IniFile kif = new Km_IniFile(Km_BalanceParm.IniFileName);
            string tld_balancebyitemcls = kif.ReadString("app_env", "tld_balancebyitemcls", "0");
            DataTable dt_filter = new DataTable();
            dt_filter = dt.Clone();

            // Because unchosen scales are dropped here, positions in ipList do not match the list
            // file's sections; scaleaddress.ini is numbered afresh.
            List<IPModle> ipList = Km_BalanceParm.ListIPAddress.Where(p => p.IsChoose == "1" && p.BalanceType == "0101:托利多RL00(OLD)").ToList();
            if (ipList == null || ipList.Count == 0)
            {
                Messages = "0101托利多RL00(OLD):未选择传秤IP信息!";
                this.ErrCollention(Messages);
                return -1;
            }
            string addr = Km_BalanceParm.FileDir + "\\scaleaddress.ini";
            // scaleaddress.ini is deleted and restarted with MEDIA 1 and THREADNUM 0, so only
            // scales added in this call appear in it.
            CommonHelper.DeleteFile(addr);
            Km_IniFile addr_ini = new Km_IniFile(addr);
            addr_ini.WriteString("CONFIG", "MEDIA", "1");
            addr_ini.WriteString("CONFIG", "THREADNUM", "0");
            string plu = Km_BalanceParm.FileDir + "\\Transscale.ini";
            CommonHelper.DeleteFile(plu);
            string plus = "";
            // lnk is the next section number for the combined transfer; it advances only for
            // reachable scales, so lnk - 1 is their count.
            int lnk = 1;
            foreach (var item in ipList)
            {
                if (!this.PingIp(item.IPAddress))
                {
                    Messages = "0101托利多RL00(OLD):IP[" + item.IPAddress + "]连接失败!";
                    this.ErrCollention(Messages);
                    continue;
                }

                if (tld_balancebyitemcls == "1")
                {
                    CommonHelper.DeleteFile(addr);
                    addr_ini.WriteString("CONFIG", "MEDIA", "1");
                    addr_ini.WriteString("CONFIG", "THREADNUM", "1");
                    addr_ini.WriteString("1", "IP", item.IPAddress);
                    addr_ini.WriteString("1", "PORT", item.Port);
                    addr_ini.WriteString("1", "NAME", item.IsChoose);
                    plus = "1" + ":" + Km_BalanceParm.PLUFileName + "\r\n";
                    Km_Balance_Class.Writefile(plu, plus, null);

                    var rows = this.GetFilterRows(dt, item);
                    dt_filter.Clear();
                    foreach (DataRow row in rows)
                    {
                        if (row["auto_flag"].ToString() == "1")
                        {
                            dt_filter.ImportRow(row);
                        }
                    }
                    // PLUFileName must be written before Transfer_Ethernet runs, because the task
                    // file written above names it.
                    this.Balance_Exp(dt_filter);
                    Transfer_Ethernet(plu);
                    Messages = "秤IP:" + item.IPAddress + "传秤完成";
                    this.ErrCollention(Messages);
                    Thread.Sleep(1000);
                }
                else
                {
                    // Reachable scales get consecutive sections, e.g. with the first of three
                    // chosen scales unreachable, the other two become [1] and [2].
                    addr_ini.WriteString(lnk.ToString(), "IP", item.IPAddress);
                    addr_ini.WriteString(lnk.ToString(), "PORT", item.Port);
                    addr_ini.WriteString(lnk.ToString(), "NAME", item.IsChoose);
                    plus = plus + lnk.ToString() + ":" + Km_BalanceParm.PLUFileName + "\r\n";
                    // Each pass rewrites PLUFileName with all of dt.
                    this.Balance_Exp(dt);
                    lnk++;
                }
            }
            // The combined transfer runs only in unfiltered mode and only if some scale answered,
            // and THREADNUM is set before the task file is written. A tld_balancebyitemcls value
            // other than 0 or 1 builds the sections but sends nothing.
            if (tld_balancebyitemcls == "0" && lnk > 1)
            {
                addr_ini.WriteString("CONFIG", "THREADNUM", (lnk - 1).ToString());
                Km_Balance_Class.Writefile(plu, plus, null);
                Transfer_Ethernet(plu);
                Thread.Sleep(3000);
            }
            Messages = "传称完成！";
            this.ErrCollention(Messages);
            return 1;
        }
        /// <summary>
        /// Uses the same supplier-split logic as Km_Rl100, but the unsplit file holds only
        /// ItemtoStr lines, without headers or Extra Text, and always goes to PLUFileName.
        /// </summary>
        public override bool Balance_Exp(DataTable dt, IPModle mode = null)
        {
            StringBuilder file_cont = new StringBuilder();
            if (Km_BalanceParm.FileBySup == "1")
            {
                DialogResult splitAnswer = MessageBox.Show("直传秤不应按供应商分文件，是否强制分文件？", "提示信息",
                MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
                if (Km_BalanceParm.AutoTrans != "1" && splitAnswer == DialogResult.OK && Km_BalanceParm.DWT_Trans != "1" && Km_BalanceParm.GD_Trans != "1")
                {
                    string pre_sup = "";
                    string thissup = "";
                    string sup_file = "";
                    string PluFile = Km_BalanceParm.PLUFileName.Substring(0, Km_BalanceParm.PLUFileName.Length - Path.GetExtension(Km_BalanceParm.PLUFileName).Length);
                    string PluEx = Path.GetExtension(Km_BalanceParm.PLUFileName);
                    int file_count = 1;

                    // Sorting by sup_no keeps each supplier's rows together, and the length check
                    // stops the first row from flushing an empty file.
                    foreach (DataRow item in dt.Select("1=1", "sup_no, item_subno"))
                    {
                        thissup = item["sup_no"].ToString();
                        if (thissup != pre_sup && file_cont.Length != 0)
                        {
                            sup_file = PluFile + pre_sup + PluEx;
                            Km_Balance_Class.Writefile(sup_file, file_cont.ToString(), null);
                            file_cont = new StringBuilder();
                            file_count++;
                        }
                        pre_sup = thissup;
                        file_cont.AppendLine(this.ItemtoStr(item));

                    }

                    // The last supplier's file is written after the loop; file_count starts at 1,
                    // so it equals the number of files written.
                    sup_file = PluFile + pre_sup + PluEx;
                    Km_Balance_Class.Writefile(sup_file, file_cont.ToString(), null);
                    this.Messages = "已经成功导出商品文件到" + PluFile + "[" + file_count.ToString() + "个供应商]" + PluEx + "文件";
                    this.ErrCollention(Messages);
                }
                else
                {
                    foreach (DataRow item in dt.Rows)
                    {
                        file_cont.AppendLine(this.ItemtoStr(item));
                    }
                    Km_Balance_Class.Writefile(Km_BalanceParm.PLUFileName, file_cont.ToString(), null);
                }
            }
            else
            {
                foreach (DataRow item in dt.Rows)
                {
                    file_cont.AppendLine(this.ItemtoStr(item));
                }
                Km_Balance_Class.Writefile(Km_BalanceParm.PLUFileName, file_cont.ToString(), null);
            }
            return true;
        }

        /// <summary>
        /// Uses the same record layout as Km_Rl100.ItemtoStr, except that the order-number and
        /// barcode-flag slots are fixed at 0 instead of the id and the per-item label.
        /// </summary>
        public string ItemtoStr(DataRow item)
        {
            StringBuilder item_cont = new StringBuilder();
            //商品代码
            item_cont.Append(item["id"].ToString() + ",");
            //品名代码
            item_cont.Append(item["item_subno"].ToString() + ",");
            //销售方式
            item_cont.Append("0,");

            string price = "";
            // The special price is sent only when SpecPrice is 1 and spec_price converts to a
            // nonzero value; rounding is half to even, so 12.345 becomes 12.34.
            if (item["spec_price"] == null || Km_ConverHelper.ToDecimal(item["spec_price"]) == 0 || Km_BalanceParm.SpecPrice != "1")
            {
                price = Math.Round(Km_ConverHelper.ToDecimal(item["sale_price"]), 2).ToString();
            }
            else
            {
                price = Math.Round(Km_ConverHelper.ToDecimal(item["spec_price"]), 2).ToString();
            }
            item_cont.Append(price + ",");
            //i3=0 单价
            item_cont.Append("0,");
            //订单号
            item_cont.Append("0,");
            //条码标识码
            item_cont.Append("0,");
            //制优天数
            item_cont.Append(item["valid_days"].ToString() + ",");
            //使用年月日
            item_cont.Append("0,");
            //皮重
            if (item["tare"].ToString() != "")
            {
                // Tare is sent with three decimals, e.g. 1.2 becomes 1.200; an empty tare sends 0.
                item_cont.Append(Km_ConverHelper.ToDecimal(item["tare"]).ToString("#0.000") + ",");
            }
            else
            {
                item_cont.Append("0,");
            }

            // The flag is inverted: weighing 1 sends 0 and any other value sends 1.
            if (item["weighing"].ToString() == "1")
            {
                item_cont.Append("0,");
            }
            else
            {
                item_cont.Append("1,");
            }
            //售价含税
            if (Km_BalanceParm.BalancePrc == "1")
            {
                item_cont.Append("1,");
                item_cont.Append("1,");
            }
            else
            {
                item_cont.Append("0,");
                item_cont.Append("0,");
            }
            string item_name = "";
            if (Km_BalanceParm.FullName == "1")
            {
                item_name = item["item_name"].ToString();
            }
            else
            {
                item_name = item["item_subname"].ToString();
            }
            // The name slot is cut to 36 characters and the short-name slot to 20.
            if (item_name.Length > 36)
            {
                item_name = item_name.Substring(0, 36);
            }

            item_cont.Append(item_name + ",");

            string item_subname = item["item_subname"].ToString();
            if (item_subname.Length > 20)
            {
                item_subname = item_subname.Substring(0, 20);
            }

            item_cont.Append(item_subname + ",");

            return item_cont.ToString();
        }
    }
}
