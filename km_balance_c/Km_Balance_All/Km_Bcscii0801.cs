/*
 * Keeps a list of scales in DefaultIpFile and turns the chosen scales' items into a
 * comma-separated PLU file. That file is converted with the ConvertData class and sent to each
 * scale with TRxData.Ethernet. GetIpByIniFile seeds the INI file with one scale when it is
 * missing, mapping 秤号 to BalanceName and 是否传输 to IsChoose; SetIpToIniFile writes these back. For
 * each chosen scale, Balance_Trans checks the configuration and helper files, filters the scale's
 * rows and calls Balance_Exp. It then runs RemoveBOM.bat, converts and sends. Only a failed
 * conversion produces a per-scale result; a send is not reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Windows.Forms;
using System.IO;


using km_balance_c.Model;

using SxCOM_LIB.SxCOM;

namespace km_balance_c.Km_Balance_All
{
    public class Km_Bcscii0801 : Km_Balance_Class
    {
        public static string BalanceType = "0801:碧彩(BCII)*Km_Bcscii0801";

        public override void IniDefaultStr()
        {
            // GetIpByIniFile and SetIpToIniFile use this path as the scale list, and Balance_Trans
            // reads THREADNUM from the same path.
            this.DefaultIpFile = Km_BalanceParm.FileDir + "\\Bizerba.ini";
            this.DefaultPlu = Km_BalanceParm.FileDir + "\\SxCOM\\output.txt";
            this.DefaultMemo = "本款秤支持直接传秤，配置文件" + this.DefaultIpFile;
            this.DefaultNotes = "必须先安装Microsoft.NET framework 2.0版本，运行SxCOM子目录下的reg.bat注册传秤服务，然后再设置正确的IP地址即可。";
            this.ShowIniFile = false;
        }

        public override List<IPModle> GetIpByIniFile()
        {
            // When the list file is missing, one scale with THREADNUM=1 and the transmit flag on
            // is written, and IpIniStr keeps that text. IpIniStr is not set when the file already
            // exists.
            if (!File.Exists(DefaultIpFile))
            {
                StreamWriter sw = new StreamWriter(new FileStream(DefaultIpFile, FileMode.Create, FileAccess.ReadWrite));
                String str = "\r\n[CONFIG]\r\nTHREADNUM =1\r\n[1]\r\n秤号 = 01\r\n\r\n是否传输 = 1\r\nIP = 127.0.0.1\r\n";
                this.IpIniStr = str;
                sw.Write(str);
                sw.Flush();
                sw.Close();
            }
            Km_IniFile fileReader = new Km_IniFile(DefaultIpFile);
            List<IPModle> ipList = new List<IPModle>();


            // A missing THREADNUM reads as 0 and yields an empty list.
            int scaleCount = Km_ConverHelper.ToInt(fileReader.ReadString("CONFIG", "THREADNUM", "0"));
            string balance_Type = BalanceType.Substring(0, BalanceType.IndexOf("*"));
            for (int i = 1; i <= scaleCount; i++)
            {
                string sIp = fileReader.ReadString(i.ToString(), "IP", "");
                // A section without an IP is skipped and the loop goes on, so later sections up to
                // THREADNUM are still read.
                if (sIp == "") continue;

                IPModle fm = new IPModle();
                fm.BalanceName = fileReader.ReadString(i.ToString(), "秤号", "");
                // The transmit flag defaults to "0", so a section without it is not chosen. No
                // port is read for this type.
                fm.IsChoose = fileReader.ReadString(i.ToString(), "是否传输", "0");
                fm.IPAddress = sIp;
                fm.BalanceType = balance_Type;

                this.GetIPMemo(fm);
                ipList.Add(fm);


            }

            return ipList;
        }

        public override void SetIpToIniFile(List<IPModle> ipList)
        {
            // A null or empty list deletes the file, so the next GetIpByIniFile writes the
            // one-scale default again.
            if (ipList == null || ipList.Count == 0)
            {
                File.Delete(DefaultIpFile);
                return;
            }

             Km_IniFile iniFile = new Km_IniFile(DefaultIpFile);

            // Sections above the new count stay in the file but are not read, because reading
            // stops at THREADNUM.
            iniFile.WriteString("CONFIG", "THREADNUM", ipList.Count.ToString());
            for (int i = 0; i < ipList.Count; i++)
            {
                // The name is left-padded to two characters: "1" becomes "01", while "12" and
                // "123" are kept as they are.
                iniFile.WriteString((i + 1).ToString(), "秤号", ipList[i].BalanceName.PadLeft(2,'0'));
                iniFile.WriteString((i + 1).ToString(), "是否传输", ipList[i].IsChoose);
                iniFile.WriteString((i + 1).ToString(), "IP", ipList[i].IPAddress);

                this.SetIPMemo(ipList[i]);
            }
        }

        /// <summary>
        /// The prerequisites are checked in order, and the first missing one ends the call with
        /// status -1. After that, each chosen scale of this type goes through export, BOM removal,
        /// conversion and sending in that order. A failed conversion is reported per scale through
        /// ListBalanceResult, and that scale is not sent.
        /// </summary>
        public override int  Balance_Trans(DataTable dt)
        {
            //生成传秤文件
            string Sfilename = Km_BalanceParm.FileDir + "\\Bizerba.ini";
            Km_IniFile fileReader = new Km_IniFile(Sfilename);

            // Only the count is checked here; a value that is zero, negative or unreadable stops
            // the call.
            string sthreadnum = fileReader.ReadString("CONFIG", "THREADNUM", "0");
            BalanceResult = new RespBalanceResult();
            if (Km_ConverHelper.ToInt(sthreadnum) <= 0)
            {
                Messages = "联网秤配置没有设好，请先设置正确的秤数量！";
                this.ErrCollention(Messages);
                BalanceResult.Message = Messages;
                BalanceResult.Status = -1;
                this.ListBalanceResult(BalanceResult); return -1;
            }


            // CreateDirectory makes SxCOM2010 when it is missing; any exception in this step is
            // swallowed and the checks go on. The helper files below are looked for in SxCOM, not
            // in this folder.
            Sfilename = Km_BalanceParm.FileDir + "\\SxCOM2010";
            try
            {
                if (!Directory.CreateDirectory(Sfilename).Exists)
                {
                    Messages = "请先将接口文件拷贝到安装目录的SxCOM2010下！";
                    this.ErrCollention(Messages);
                    BalanceResult.Message = Messages;
                    BalanceResult.Status = -1;
                    this.ListBalanceResult(BalanceResult); return -1;
                }
                
            }
            catch
            {
            }
            if (!File.Exists(Km_BalanceParm.FileDir + "\\SxCOM\\Fce32.dll"))
            {
                Messages = "动态库文件 Fce32.dll不存在!";
                this.ErrCollention(Messages);
                BalanceResult.Message = Messages;
                BalanceResult.Status = -1;
                this.ListBalanceResult(BalanceResult);
                return -1;
            }

            if (!File.Exists(Km_BalanceParm.FileDir + "\\SxCOM\\plstcsv.if"))
            {
                Messages = "传输格式文件 plstcsv.if 不存在！";
                this.ErrCollention(Messages);
                BalanceResult.Message = Messages;
                BalanceResult.Status = -1;
                this.ListBalanceResult(BalanceResult);
                return -1;
            }

            if (!File.Exists(Km_BalanceParm.FileDir + "\\SxCOM\\Swc_bat.exe") ||
                !File.Exists(Km_BalanceParm.FileDir + "\\SxCOM\\Sxascii.exe"))
            {
                Messages = "缺少必须的传秤文件Swc_bat.exe或Sxascii.exe，请联系碧彩供应商!";
                this.ErrCollention(Messages);
                BalanceResult.Message = Messages;
                BalanceResult.Status = -1;
                this.ListBalanceResult(BalanceResult);
                return -1;
            }
            if (!File.Exists(Km_BalanceParm.FileDir + "\\SxCOM\\RemoveBOM.bat"))
            {
                Messages = "缺少[RemoveBOM.bat]UTF-8转换文件！";
                this.ErrCollention(Messages);
                BalanceResult.Message = Messages;
                BalanceResult.Status = -1;
                this.ListBalanceResult(BalanceResult);
                return -1;
            }

            DataTable dt_filter = new DataTable();
            // Clone copies only the columns, giving an empty table that is reused for each scale.
            dt_filter = dt.Clone();
            List<IPModle> ls_ips = Km_BalanceParm.ListIPAddress.Where(p => p.IsChoose == "1" && p.BalanceType == "0801:碧彩(BCII)").ToList();
            for (int i = 0; i < ls_ips.Count; i++)
            {
                DataRow[] rows = this.GetFilterRows(dt, ls_ips[i]);
                // The table is cleared for each scale so the previous scale's rows are not
                // exported again.
                dt_filter.Clear();
                foreach (DataRow dr in rows)
                {
                    // Only rows with auto_flag "1" are exported.
                    if (dr["auto_flag"].ToString() == "1")
                    { dt_filter.ImportRow(dr); }
                }
                // No scale is passed, so Balance_Exp writes to PLUFileName.
                this.Balance_Exp(dt_filter, null);
                RunExeByProcess(Km_BalanceParm.FileDir + "\\SxCOM\\RemoveBOM.bat", "", "", true, false);
                ConvertData converter = new ConvertData();
                // Convert reads plu_utf.txt in SxCOM with the PLST type and the plstcsv.if format.
                // A nonzero return means failure, and that scale is skipped.
                if (converter.Convert(Km_BalanceParm.FileDir + "\\SxCOM", "plu_utf.txt", "PLST", "plstcsv.if") != 0)
                {
                    Messages = ls_ips[i].IPAddress + "转换传秤文件失败，请检查配置文件是否齐全！";
                    this.ErrCollention(Messages);
                    BalanceResult = new RespBalanceResult();
                    BalanceResult.Ip = ls_ips[i].IPAddress;
                    BalanceResult.Message = Messages;
                    BalanceResult.Status = -1;
                    this.ListBalanceResult(BalanceResult);
                    continue;
                }
                TRxData sx = new TRxData();
                // Sends to port 1025 with "S PLST". The return value is not checked and no success
                // result is listed.
                sx.Ethernet(Km_BalanceParm.FileDir + "\\SxCOM",ls_ips[i].IPAddress,1025, "S PLST");
            }
            // Returns 1 after the loop even when conversions failed; those failures appear only in
            // the result list.
            return 1;
        }

        public override bool Balance_Exp(DataTable dt, IPModle mode = null)
        {
            //拆分文件
            StringBuilder scontent = new StringBuilder();

            if (Km_BalanceParm.FileBySup == "1")
            {

                DialogResult splitAnswer = MessageBox.Show("直传秤不应按供应商分文件，是否强制分文件？", "提示信息", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
                if (Km_BalanceParm.AutoTrans != "1" && splitAnswer == DialogResult.OK && Km_BalanceParm.DWT_Trans != "1" && Km_BalanceParm.GD_Trans != "1")
                {
                    string pre_Sup = "";
                    string Sup = "";
                    string s_PLUFileName_file = "";
                    string Sup_PLUFileName_File = Km_BalanceParm.PLUFileName.Substring(0, Km_BalanceParm.PLUFileName.Length - Path.GetExtension(Km_BalanceParm.PLUFileName).Length);
                    string Sup_PLUFileName_Ext = Path.GetExtension(Km_BalanceParm.PLUFileName);
                    int n_files = 1;
                    // The split branch picks rows with auto_flag '1', sorted by supplier, and
                    // writes one file per supplier named from PLUFileName plus sup_no. With no
                    // rows, it writes a single empty file named like PLUFileName.
                    foreach (DataRow row in dt.Select("auto_flag='1'", "sup_no, item_subno"))
                    {
                        Sup = row["sup_no"].ToString();
                        if (Sup != pre_Sup && scontent.Length != 0)
                        {
                            s_PLUFileName_file = Sup_PLUFileName_File + pre_Sup + Sup_PLUFileName_Ext;
                            Km_Balance_Class.Writefile(s_PLUFileName_file, scontent.ToString());
                            scontent = new StringBuilder();
                            n_files++;
                        }
                        pre_Sup = Sup;
                        scontent.AppendLine(this.ItemtoStr(row));
                    }
                    s_PLUFileName_file = Sup_PLUFileName_File + pre_Sup + Sup_PLUFileName_Ext;
                    Km_Balance_Class.Writefile(s_PLUFileName_file, scontent.ToString());

                    Messages = "已经成功导出商品文件到" + Sup_PLUFileName_File + "[" + n_files.ToString() + "个供应商]" + Sup_PLUFileName_Ext + "文件";
                    this.ErrCollention(Messages);

                }
                else
                {
                    // Without a split, every row of dt is written with no auto_flag check here;
                    // Balance_Trans filters the rows before calling.
                    foreach (DataRow row in dt.Rows)
                    {
                        scontent.AppendLine(this.ItemtoStr(row));
                    }
                    Km_Balance_Class.Writefile(Km_BalanceParm.PLUFileName, scontent.ToString());
                }
            }
            else
            {
                foreach (DataRow row in dt.Rows)
                {
                    scontent.AppendLine(this.ItemtoStr(row));
                }
                Km_Balance_Class.Writefile(Km_BalanceParm.PLUFileName, scontent.ToString());
            }
            return true;
        }

        /// <summary>
        /// Builds one line ending with a comma: id, weigh flag (weighing "1" gives 0, otherwise 1),
        /// price, "00", item_no, valid_days, name. The name is not shortened.
        /// </summary>
        public string ItemtoStr(DataRow item)
        {
            StringBuilder scontent = new StringBuilder();
            scontent.Append(item["id"].ToString() + ",");                               //Pcode
            if (item["weighing"].ToString() == "1") scontent.Append("0,");
            else scontent.Append("1,");

            string sSalePrice = "";

            // spec_price applies only when it is nonzero and SpecPrice is "1".
            if (item["spec_price"] == null || Km_ConverHelper.ToDecimal(item["spec_price"]) == 0 || Km_BalanceParm.SpecPrice != "1")
            {
                // The price is written in hundredths: 3.456 rounds to 3.46, and multiplying by 100
                // gives 346.00. Decimal keeps the scale, so the text can end in ".00".
                sSalePrice = (Math.Round(Km_ConverHelper.ToDecimal(item["sale_price"]), 2) * 100).ToString();
            }
            else
            {
                sSalePrice = (Math.Round(Km_ConverHelper.ToDecimal(item["spec_price"]), 2) * 100).ToString();
            }
            scontent.Append(sSalePrice + ",");                  //sale_price
            scontent.Append("00" + ",");                                         //条码类型

            scontent.Append(item["item_no"].ToString() + ",");                   //PLU

            scontent.Append(item["valid_days"].ToString() + ",");                //保质天数
            string sItemName = "";
            if (Km_BalanceParm.FullName == "1")
                sItemName = item["item_name"].ToString();
            else
                sItemName = item["item_subname"].ToString();

            scontent.Append(sItemName + ",");                       //ItemName
            return scontent.ToString();
        }
    }
}
