/*
 * Drives a networked label scale of type 0102 by writing product and address files and handing a
 * task file to the native Transfer_Ethernet routine. GetIpByIniFile and SetIpToIniFile keep the
 * scale list in address_all0102.ini, and GetIpByIniFile seeds three sample entries when that file
 * is absent. SetIpToIniFile also copies the list to scaleaddress.ini and address_all.ini.
 * Balance_Trans pings each chosen scale and has Balance_Exp write that scale's product file. It
 * then writes address_all.ini and Transscale.ini with one numbered section and line per reachable
 * scale, and calls Transfer_Ethernet once. Balance_Exp formats rows with ItemtoStr and
 * ComponenttoStr, and learns which output file to use through the shared outputNo and plufile
 * fields.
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
    /// Handler for scale type 0102, filling in the base class hooks for listing, saving and sending
    /// to scales.
    /// </summary>
    public class Km_Rl100 : Km_Balance_Class
    {
        /// <summary>
        /// 0102托利多直传秤
        /// </summary>
        public static string BalanceType = "0102:托利多RL00*Km_Rl100";

        /// <summary>
        /// DefaultIpFile names the same file that GetIpByIniFile and SetIpToIniFile build from
        /// FileDir, and GetIpByIniFile reads PORT, Name and MEMO through it, so the two paths have
        /// to stay equal.
        /// </summary>
        public override void IniDefaultStr()
        {
            DefaultIpFile = Km_BalanceParm.FileDir + "\\address_all0102.ini";
            AllIpFile = "";
            DefaultPlu = "";
            DefaultMemo = "本款秤支持直接传秤，配置文件 " + DefaultIpFile;
            DefaultNotes = "确保程序目录下存在Transfereth.dll，设置正确的IP地址即可。";
        }

        public override List<IPModle> GetIpByIniFile()
        {
            string _ipAddressFile = Km_BalanceParm.FileDir + "\\address_all0102.ini";
            Km_IniFile ni = new Km_IniFile();
            List<IPModle> tlist = new List<IPModle>();
            // When the list file is missing, three sample scales are written with THREADNUM 3, so
            // the caller gets an editable list instead of an empty one.
            if (!File.Exists(_ipAddressFile))
            {
                ni.WriteStringByFile(_ipAddressFile, "CONFIG", "THREADNUM", "3");
                ni.WriteStringByFile(_ipAddressFile, "1", "IP", "172.30.0.100");
                ni.WriteStringByFile(_ipAddressFile, "1", "PORT", "3001");
                ni.WriteStringByFile(_ipAddressFile, "1", "NAME", "1");
                ni.WriteStringByFile(_ipAddressFile, "1", "MEMO", "fruit scale");
                ni.WriteStringByFile(_ipAddressFile, "2", "IP", "172.30.2.26");
                ni.WriteStringByFile(_ipAddressFile, "2", "PORT", "3001");
                ni.WriteStringByFile(_ipAddressFile, "2", "NAME", "1");
                ni.WriteStringByFile(_ipAddressFile, "2", "MEMO", "sea food");
                ni.WriteStringByFile(_ipAddressFile, "3", "IP", "172.30.3.100");
                ni.WriteStringByFile(_ipAddressFile, "3", "PORT", "3001");
                ni.WriteStringByFile(_ipAddressFile, "3", "NAME", "1");
                ni.WriteStringByFile(_ipAddressFile, "3", "MEMO", "corn scale");
            }
            if (File.Exists(DefaultIpFile))
            {
                // THREADNUM is the number of numbered sections to scan; a missing key reads as 0,
                // so no scales are returned.
                int threadnum = Km_ConverHelper.ToInt(ni.ReadStringByFile(_ipAddressFile, "CONFIG", "THREADNUM", "0"));
                for (int i = 1; i <= threadnum; i++)
                {
                    string ip = ni.ReadStringByFile(_ipAddressFile, i.ToString(), "IP", "");
                    // Sections without an IP are skipped, so the returned list can be shorter than
                    // THREADNUM and its positions no longer match the section numbers.
                    if (ip != "")
                    {
                        // PORT, Name and MEMO fall back to the section number when absent;
                        // BalanceType keeps only the part before the asterisk, the key
                        // Balance_Trans filters on.
                        IPModle scale = new IPModle
                        {
                            IPAddress = ip,
                            Port = ni.ReadStringByFile(DefaultIpFile, i.ToString(), "PORT", i.ToString()),
                            BalanceName = ni.ReadStringByFile(DefaultIpFile, i.ToString(), "Name", i.ToString()),
                            Memo = ni.ReadStringByFile(DefaultIpFile, i.ToString(), "MEMO", i.ToString()),
                            BalanceType = BalanceType.Substring(0, BalanceType.IndexOf("*"))
                        };
                        // NAME holds the chosen flag: only the exact value 1 marks the scale as
                        // chosen, any other value unchecks it, and a missing key counts as chosen.
                        if (ni.ReadStringByFile(_ipAddressFile, i.ToString(), "NAME", "1") == "1")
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
            }
            return tlist;
        }
        /// <summary>
        /// Rewrites the scale list with one numbered section per entry in list order, starting at
        /// 1. It then copies the result under fixed names and writes Transscale0102.ini with one
        /// line per chosen scale. A null or empty list deletes the list file and its
        /// scaleaddress0102.ini copy and writes nothing.
        /// </summary>
        public override void SetIpToIniFile(List<IPModle> ipList)
        {
            string _ipAddressFile = Km_BalanceParm.FileDir + "\\address_all0102.ini";
            string _scaleAddressFile = Km_BalanceParm.FileDir + "\\scaleaddress0102.ini";
            if (ipList == null || ipList.Count == 0)
            {
                File.Delete(_ipAddressFile);
                File.Delete(_scaleAddressFile);
                return;
            }
            StringBuilder plus = new StringBuilder();
            Km_IniFile ni = new Km_IniFile(_ipAddressFile);
            Km_IniFile kif = new Km_IniFile(Km_BalanceParm.IniFileName);
            ni.WriteString("CONFIG", "THREADNUM", ipList.Count.ToString());
            for (int i = 0; i < ipList.Count; i++)
            {
                IPModle scale = ipList[i];
                ni.WriteString((i + 1).ToString(), "IP", scale.IPAddress);
                ni.WriteString((i + 1).ToString(), "PORT", scale.Port);
                ni.WriteString((i + 1).ToString(), "NAME", scale.IsChoose);
                ni.WriteString((i + 1).ToString(), "MEMO", scale.Memo);
                SetIPMemo(scale);

                if (scale.IsChoose == "1")
                {
                    // Each chosen scale's line carries its section number, e.g. with the first
                    // entry unchosen and the second chosen the file starts with 2: followed by
                    // PLUFileName.
                    plus.Append((i + 1).ToString() + ":" + Km_BalanceParm.PLUFileName);
                    plus.Append("\r\n");
                }
            }
            //因Tansfer要固定字符，另设文件名,因插入了IP数量和名称变更太多，用另外文件处理
            File.Copy(_ipAddressFile, _scaleAddressFile, true);
            // scaleaddress.ini and address_all.ini receive the same content; Balance_Trans later
            // rewrites address_all.ini with sections for reachable chosen scales only.
            if (File.Exists(_scaleAddressFile))
            {
                File.Copy(_scaleAddressFile, Km_BalanceParm.FileDir + "\\scaleaddress.ini", true);
            }
            if (File.Exists(_ipAddressFile))
            {
                File.Copy(_ipAddressFile, Km_BalanceParm.FileDir + "\\address_all.ini", true);
            }
            // FileMode.Create truncates any earlier content, so the file holds only this call's
            // chosen scales; the copy to Transscale.ini happens only when that file already
            // exists.
            FileStream fs = new FileStream(Km_BalanceParm.FileDir + "\\Transscale0102.ini", FileMode.Create, FileAccess.ReadWrite);
            StreamWriter sw = new StreamWriter(fs);
            sw.Write(plus.ToString());
            sw.Flush();
            sw.Close();
            if (File.Exists(Km_BalanceParm.FileDir + "\\Transscale.ini"))
            {
                File.Copy(Km_BalanceParm.FileDir + "\\Transscale0102.ini", Km_BalanceParm.FileDir + "\\Transscale.ini", true);
            }
        }

        /// <summary>
        /// Receives the path of Transscale.ini, written just before the call; Transfereth.dll has
        /// to be found by the loader, as DefaultNotes tells the user.
        /// </summary>
        [DllImport("Transfereth.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern long Transfer_Ethernet(string szTrfout);

        /// <summary>
        /// These fields pass state from Balance_Trans to Balance_Exp. outputNo selects a per-scale output
        /// file and plufile receives its path, so both must be reset before each scale, and outputNo after the
        /// last one, so that an export writes PLUFileName.
        /// </summary>
        public string outputNo = "";
        public string plufile = "";
        /// <summary>
        /// Holds the barcode flag of the row ItemtoStr is formatting and is overwritten for every
        /// row.
        /// </summary>
        private string label = "";
        private string file_label = Km_BalanceParm.FileDir + "\\Item_Label.ini";
        /// <summary>
        /// Reads the per-item barcode flag from the file named by Km_BalanceParm.item_label.
        /// </summary>
        private Km_IniFile ini_label = new Km_IniFile();
        /// <summary>
        /// Sends dt to every chosen scale of type 0102 and always returns 1; failures appear only
        /// as per-scale entries in the result list. When tld_balancebyitemcls is 1, each scale gets
        /// only its own filtered rows in c:\outputN.txt. Otherwise every scale gets all rows in
        /// PLUFileName, which is rewritten once per scale with the same content.
        /// </summary>
        public override int Balance_Trans(DataTable dt)
        {
            Km_IniFile kif = new Km_IniFile(Km_BalanceParm.IniFileName);
            string tld_balancebyitemcls = kif.ReadString("app_env", "tld_balancebyitemcls", "0");
            DataTable dt_filter = new DataTable();
            // Clone copies the columns but no rows, so ImportRow can later fill it with rows taken
            // from dt.
            dt_filter = dt.Clone();
            string addrHeader = "";
            StringBuilder plus = new StringBuilder();
            StringBuilder addr = new StringBuilder();
            // Unchosen scales stay in the list so that positions here match the sections
            // SetIpToIniFile writes, and i + 1 is each scale's section number.
            List<IPModle> ipList = Km_BalanceParm.ListIPAddress.Where(p => p.BalanceType == "0102:托利多RL00").ToList();
            //传秤前先保存IP信息
            if (ipList != null && ipList.Count > 0)
            {
                // Saving first rewrites address_all0102.ini and its copies from the current list
                // before anything is sent.
                SetIpToIniFile(ipList);
            }
            List<IPModle> suclist = new List<IPModle>();
            // With no scales of this type the loop does nothing and no transfer runs, yet the
            // method still records a status 1 result.
            for (int i = 0; i < ipList.Count; i++)
            {
                if (ipList[i].IsChoose != "1")
                {
                    continue;
                }
                // A fresh result per scale carries its IP, port and the full row count of dt, even
                // in filtered mode.
                BalanceResult = new RespBalanceResult();
                BalanceResult.Ip = ipList[i].IPAddress;
                BalanceResult.Port = ipList[i].Port;
                BalanceResult.ItemCount = dt.Rows.Count.ToString();

                // Unreachable scales are recorded with status -1 and left out of the address and
                // task files, so their section numbers are skipped.
                if (!this.PingIp(ipList[i].IPAddress))
                {
                    Messages = "连接秤" + ipList[i].IPAddress + "失败!";
                    this.ErrCollention(Messages);
                    BalanceResult.Message = Messages;
                    BalanceResult.Status = -1;
                    ListBalanceResult(BalanceResult);
                    continue;
                }
                suclist.Add(ipList[i]);
                // Both fields are cleared so a path from the previous scale cannot carry over into
                // this one.
                outputNo = "";
                plufile = "";
                if (tld_balancebyitemcls == "1")
                {
                    // Only the rows GetFilterRows returns for this scale that also have auto_flag
                    // 1 are exported; the shared table is cleared first so it holds just this
                    // scale's rows.
                    var rows = this.GetFilterRows(dt, ipList[i]);
                    dt_filter.Clear();
                    foreach (DataRow row in rows)
                    {
                        if (row["auto_flag"].ToString() == "1")
                        {
                            dt_filter.ImportRow(row);
                        }
                    }
                    // outputNo is the scale's 1-based list position, so the second listed scale's
                    // products go to c:\output2.txt.
                    outputNo = (i + 1).ToString();
                    this.Balance_Exp(dt_filter);
                    if (addrHeader == "")
                    {
                        // THREADNUM counts every listed scale, chosen or not, while sections are
                        // written only for reachable chosen ones; e.g. three listed scales with
                        // only the second reachable give THREADNUM=3 and a single [2] section.
                        addrHeader = "[CONFIG]\r\nTHREADNUM=" + ipList.Count.ToString() + "\r\n\r\n";
                        addr.Append(addrHeader);
                    }
                    addr.Append("\r\n[" + (i + 1).ToString() + "]\r\nIP=" +
                       ipList[i].IPAddress + "\r\nPORT=" + ipList[i].Port + "\r\nNAME=" + ipList[i].IsChoose + "\r\n");

                    // plufile stays empty when the user forced the split by supplier, which writes
                    // one file per supplier, so the line points to PLUFileName instead.
                    if (plufile != "")
                    {
                        plus.Append((i + 1).ToString() + ":" + plufile + "\r\n");
                    }
                    else
                    {
                        plus.Append((i + 1).ToString() + ":" + Km_BalanceParm.PLUFileName + "\r\n");
                    }
                }
                else
                {
                    // The unfiltered path exports all of dt to PLUFileName for each reachable
                    // scale, so every line of Transscale.ini names the same file.
                    this.Balance_Exp(dt);
                    if (addrHeader == "")
                    {
                        addrHeader = "[CONFIG]\r\nTHREADNUM=" + ipList.Count.ToString() + "\r\n\r\n";
                        addr.Append(addrHeader);
                    }
                    addr.Append("\r\n[" + (i + 1).ToString() + "]\r\nIP=" +
                        ipList[i].IPAddress + "\r\nPORT=" + ipList[i].Port + "\r\nNAME=" + ipList[i].IsChoose + "\r\n");

                    plus.Append((i + 1).ToString() + ":" + Km_BalanceParm.PLUFileName + "\r\n");
                }
            }
            outputNo = "";
            if (suclist.Count > 0)
            {
                // The address and task files are written and the transfer runs only when at least
                // one scale answered the ping.
                Km_Balance_Class.Writefile(Km_BalanceParm.FileDir + "\\address_all.ini", addr.ToString(), null);
                Km_Balance_Class.Writefile(Km_BalanceParm.FileDir + "\\Transscale.ini", plus.ToString(), null);
                Transfer_Ethernet(Km_BalanceParm.FileDir + "\\Transscale.ini");
                Thread.Sleep(1000);
            }
            // These completion messages are recorded even when every scale failed the ping.
            Messages = "传称完成！";
            this.ErrCollention(Messages);
            Messages = "传输完成,为确保传秤成功,请人工核对秤上的价格!";
            BalanceResult = new RespBalanceResult();
            BalanceResult.Message = Messages;
            BalanceResult.Status = 1;
            ListBalanceResult(BalanceResult);
            return 1;
        }
        /// <summary>
        /// Writes one product file from dt and always returns true. The normal layout is a PLU
        /// block of ItemtoStr lines, then an Extra Text block of ComponenttoStr lines, each opened
        /// by its bracketed header.
        /// </summary>
        public override bool Balance_Exp(DataTable dt, IPModle mode = null)
        {
            StringBuilder file_cont = new StringBuilder();
            if (Km_BalanceParm.FileBySup == "1")
            {
                // With FileBySup 1 the question is asked on every call, which in Balance_Trans
                // means once per reachable scale; splitting needs OK and AutoTrans, DWT_Trans and
                // GD_Trans all different from 1.
                DialogResult splitAnswer = MessageBox.Show("直传秤不应按供应商分文件，是否强制分文件？", "提示信息",
                MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
                if (Km_BalanceParm.AutoTrans != "1" && splitAnswer == DialogResult.OK && Km_BalanceParm.DWT_Trans != "1" && Km_BalanceParm.GD_Trans != "1")
                {
                    string pre_sup = "";
                    string thissup = "";
                    string sup_file = "";
                    // PluFile is PLUFileName without its extension, e.g. d:\plu.txt gives d:\plu
                    // and .txt, so supplier 0012 is written to d:\plu0012.txt.
                    string PluFile = Km_BalanceParm.PLUFileName.Substring(0, Km_BalanceParm.PLUFileName.Length - Path.GetExtension(Km_BalanceParm.PLUFileName).Length);
                    string PluEx = Path.GetExtension(Km_BalanceParm.PLUFileName);
                    int file_count = 1;

                    // Sorting by sup_no, then item_subno, keeps each supplier's rows together, so
                    // a change of sup_no closes the previous supplier's file.
                    foreach (DataRow item in dt.Select("1=1", "sup_no, item_subno"))
                    {
                        thissup = item["sup_no"].ToString();
                        // The length check keeps the first row from flushing an empty file under
                        // the empty starting supplier.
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
                    // The last supplier's file is written after the loop; with an empty dt this
                    // writes an empty PLUFileName. Split files hold only ItemtoStr lines, without
                    // headers or the Extra Text block.
                    sup_file = PluFile + pre_sup + PluEx;
                    Km_Balance_Class.Writefile(sup_file, file_cont.ToString(), null);
                    this.Messages = "已经成功导出商品文件到" + PluFile + "[" + file_count.ToString() + "个供应商]" + PluEx + "文件";
                    this.ErrCollention(Messages);
                }
                else
                {
                    // Declining the split, or any of the mode flags being 1, falls back to the
                    // same layout as the branch used when FileBySup is not 1.
                    file_cont.AppendLine("[MT_STAND_FIRE,PLU,WRITE,0,0,0,0,,]");
                    foreach (DataRow item in dt.Rows)
                    {
                        file_cont.AppendLine(this.ItemtoStr(item));
                    }
                    file_cont.AppendLine("[MT_STAND_FIRE,Extra Text,WRITE,0,0,0,0,,]");
                    foreach (DataRow item in dt.Rows)
                    {
                        file_cont.AppendLine(this.ComponenttoStr(item));
                    }
                    if (outputNo != "")
                    {
                        plufile = @"c:\output" + outputNo + ".txt";
                        Km_Balance_Class.Writefile(plufile, file_cont.ToString(), null);
                    }
                    else
                    {
                        Km_Balance_Class.Writefile(Km_BalanceParm.PLUFileName, file_cont.ToString(), null);
                    }
                }
            }
            else
            {
                // Every row appears once in each block, so a row with no extra text still adds an
                // empty line to the Extra Text block.
                file_cont.AppendLine("[MT_STAND_FIRE,PLU,WRITE,0,0,0,0,,]");
                foreach (DataRow item in dt.Rows)
                {
                    file_cont.AppendLine(this.ItemtoStr(item));
                }
                file_cont.AppendLine("[MT_STAND_FIRE,Extra Text,WRITE,0,0,0,0,,]");
                foreach (DataRow item in dt.Rows)
                {
                    file_cont.AppendLine(this.ComponenttoStr(item));
                }
                // When outputNo is set, the file name carries the scale's position and the path is kept
                // in plufile for the Transscale line.
                if (outputNo != "")
                {
                    plufile = @"c:\output" + outputNo + ".txt";
                    Km_Balance_Class.Writefile(plufile, file_cont.ToString(), null);
                }
                else
                {
                    Km_Balance_Class.Writefile(Km_BalanceParm.PLUFileName, file_cont.ToString(), null);
                }
            }
            return true;
        }

        /// <summary>
        /// Builds one comma-separated PLU record with a trailing comma; the slot order is fixed,
        /// and the comments name each slot, e.g. id 15, item_subno 15 and sale price 9.5 give a
        /// line starting 15,15,0,9.5,0,15,.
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
            // The special price is used only when SpecPrice is 1 and spec_price converts to a
            // nonzero value; otherwise sale_price is sent.
            if (item["spec_price"] == null || Km_ConverHelper.ToDecimal(item["spec_price"]) == 0 || Km_BalanceParm.SpecPrice != "1")
            {
                // Math.Round on a decimal rounds half to even, so 12.345 becomes 12.34 and 12.355
                // becomes 12.36; ToString uses the current culture.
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
            item_cont.Append(item["id"].ToString() + ",");
            // The key is plu followed by the trimmed item_subno, e.g. item_subno 1001 reads key
            // plu1001 in section item_label, and a missing key gives 0.
            label = ini_label.ReadStringByFile(Km_BalanceParm.item_label, "item_label", "plu" + item["item_subno"].ToString().Trim(), "0");
            //条码标识码
            item_cont.Append(label + ",");
            //制优天数
            item_cont.Append(item["valid_days"].ToString() + ",");
            //使用年月日
            item_cont.Append("0,");
            //皮重
            if (item["tare"].ToString() != "")
            {
                // Tare is sent with three decimals, e.g. 0.05 becomes 0.050; an empty tare sends
                // 0.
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
                // BalancePrc sets two consecutive slots together, both 1 or both 0.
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
            // The name slot is cut to 36 characters and the short-name slot to 20, counted in
            // characters.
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

        /// <summary>
        /// Returns the id followed by the extra text, or an empty string when neither
        /// item_component nor other1 has text; both columns are optional. For example, component
        /// flour and an empty other1 give 15,&lt;p font=1 Index=0 &gt;flour.
        /// </summary>
        public string ComponenttoStr(DataRow item)
        {
            StringBuilder extra_text = new StringBuilder();
            StringBuilder addinfo = new StringBuilder();
            if (item.Table.Columns.Contains("item_component"))
            {
                string componet = item["item_component"].ToString();
                if (!string.IsNullOrWhiteSpace(componet))
                {
                    extra_text.Append("<p font=1 Index=0 >" + componet);
                }
            }
            if (item.Table.Columns.Contains("other1") && !string.IsNullOrWhiteSpace(item["other1"].ToString()))
            {
                extra_text.Append("<p font=1 Index=1 >" + item["other1"].ToString());
            }
            if (!string.IsNullOrWhiteSpace(extra_text.ToString()))
            {
                addinfo.Append(item["id"].ToString() + ",");
                addinfo.Append(extra_text.ToString());
            }
            return addinfo.ToString();
        }
    }
}
