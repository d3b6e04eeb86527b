/*
 * Turns item rows from a DataTable into comma-separated PLU text files and passes them to the
 * native Transfer_Ethernet function in Transfereth.dll, handing it the path of Transscale.ini. The
 * ini files under Km_BalanceParm.FileDir hold the scale list. GetIpByIniFile reads that list back
 * and SetIpToIniFile writes it, then copies the files to names without the 0104 suffix.
 * Balance_Trans saves the list, pings each chosen scale and has Balance_Exp write its PLU file,
 * then writes address_all.ini and Transscale.ini and calls the DLL. The outputNo and plufile
 * fields carry the per-scale file name between Balance_Trans and Balance_Exp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using System.Data;
using km_balance_c.Model;
using System.Net;
using System.Net.Sockets;

namespace km_balance_c.Km_Balance_All
{
    /// <summary>
    /// 托利多bplus
    /// </summary>
    public class Km_Bplus : Km_Balance_Class
    {
        /// <summary>
        /// The part before '*' is the ini section name and the type stored on each IPModle, and
        /// Balance_Trans only sends to entries whose BalanceType starts with the first four
        /// characters, "0104".
        /// </summary>
        public static String BalanceType = "0104:托利多bPlus*Km_Bplus";


        /// <summary>
        /// Called once per transfer with the full path of Transscale.ini, after that file and
        /// address_all.ini are written; the returned value is not checked.
        /// </summary>
        [DllImport("Transfereth.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall,
            EntryPoint = "Transfer_Ethernet")]
        public static extern long Transfer_Ethernet(String szTrfout);

        /// <summary>
        /// Sets the default file and help texts for this scale type; AllIpFile and DefaultPlu stay
        /// empty.
        /// </summary>
        public override void IniDefaultStr()
        {
            DefaultIpFile = Km_BalanceParm.FileDir + "\\Transscale0104.ini";
            AllIpFile = "";
            DefaultPlu = "";
            DefaultMemo = "本款秤支持直接传秤，配置文件 " + DefaultIpFile;
            DefaultNotes = "确保程序目录下存在Transfereth.dll，设置正确的IP地址即可。";
        }

        /// <summary>
        /// Builds the scale list from address_all0104.ini, whose sections are named "1" to
        /// THREADNUM, and adds the supplier, class and department keys kept per IP in the shared
        /// settings ini.
        /// </summary>
        public override List<IPModle> GetIpByIniFile()
        {
            String filename = Km_BalanceParm.FileDir + "\\address_all0104.ini";
            Km_IniFile inifile = new Km_IniFile();
            List<IPModle> ipList = new List<IPModle>();

            // On first use, seeds three sample sections and THREADNUM=3, so the file always exists
            // before it is read.
            if (!File.Exists(filename))
            {
                inifile.WriteStringByFile(filename, "CONFIG", "THREADNUM", "3");
                inifile.WriteStringByFile(filename, "1", "IP", "172.30.0.100");
                inifile.WriteStringByFile(filename, "1", "PORT", "3001");
                inifile.WriteStringByFile(filename, "1", "NAME", "fruit scale");
                inifile.WriteStringByFile(filename, "1", "MEMO", "fruit scale");

                inifile.WriteStringByFile(filename, "2", "IP", "172.30.2.26");
                inifile.WriteStringByFile(filename, "2", "PORT", "3001");
                inifile.WriteStringByFile(filename, "2", "NAME", "sea food");
                inifile.WriteStringByFile(filename, "2", "MEMO", "sea food");

                inifile.WriteStringByFile(filename, "3", "IP", "172.30.3.100");
                inifile.WriteStringByFile(filename, "3", "PORT", "3001");
                inifile.WriteStringByFile(filename, "3", "NAME", "corn scale");
                inifile.WriteStringByFile(filename, "3", "MEMO", "corn scale");
            }

            // Reading depends on Transscale0104.ini, not the address file, so the list stays empty
            // until SetIpToIniFile has written that file at least once.
            if (File.Exists(DefaultIpFile))
            {
                // THREADNUM bounds the loop; with its default "0" no section is read, and a
                // section with an empty IP is skipped without stopping the loop.
                int totalip = Km_ConverHelper.ToInt(inifile.ReadStringByFile(filename, "CONFIG", "THREADNUM", "0"));
                String balancetype = BalanceType.Substring(0, BalanceType.IndexOf("*"));

                for (int i = 1; i <= totalip; i++)
                {
                    String ip = inifile.ReadStringByFile(filename, i.ToString(), "IP", "");
                    if (ip != "")
                    {
                        IPModle moudle = new IPModle();
                        moudle.IPAddress = ip;
                        // A missing PORT, NAME or MEMO falls back to the section number itself,
                        // for example "2" in section 2.
                        moudle.Port = inifile.ReadStringByFile(filename, i.ToString(), "PORT", i.ToString());
                        moudle.BalanceName = inifile.ReadStringByFile(filename, i.ToString(), "NAME", i.ToString());
                        moudle.Memo = inifile.ReadStringByFile(filename, i.ToString(), "MEMO", i.ToString());

                        moudle.BalanceType = balancetype;
                        moudle.SupNo = inifile.ReadStringByFile(Km_BalanceParm.IniFileName, balancetype, ip + "SUP", "");
                        moudle.ClassNo = inifile.ReadStringByFile(Km_BalanceParm.IniFileName, balancetype, ip + "CLS", "");
                        moudle.DeptNo = inifile.ReadStringByFile(Km_BalanceParm.IniFileName, balancetype, ip + "DEPT", "");

                        // NAME holds the selection flag written by SetIpToIniFile, not a display
                        // name: NAME=1 or a missing key gives IsChoose "1", while NAME=0, or a
                        // seeded text such as "fruit scale", gives "0".
                        if (inifile.ReadStringByFile(filename, i.ToString(), "NAME", "1") == "1")
                        {
                            moudle.IsChoose = "1";
                        }
                        else
                        {
                            moudle.IsChoose = "0";
                        }
                        ipList.Add(moudle);
                    }
                }
            }

            return ipList;
        }

        /// <summary>
        /// Persists the scale list. Section numbers are 1-based list positions, so they match the
        /// numbering Balance_Trans later uses in address_all.ini and Transscale.ini.
        /// </summary>
        public override void SetIpToIniFile(List<IPModle> ipList)
        {
            String filename = Km_BalanceParm.FileDir + "\\address_all0104.ini";
            String iniName = Km_BalanceParm.FileDir + "\\scaleaddress0104.ini";

            // An empty or null list removes both address files and returns, leaving
            // Transscale0104.ini as it was.
            if (ipList == null || ipList.Count == 0)
            {
                File.Delete(filename);
                File.Delete(iniName);
                return;
            }

            String balancetype = BalanceType.Substring(0, BalanceType.IndexOf("*"));
            StringBuilder stbTransscale = new StringBuilder();
            Km_IniFile inifile = new Km_IniFile(filename);
            Km_IniFile otherFile = new Km_IniFile(Km_BalanceParm.IniFileName);

            // Sections above the new count may stay in the file from an earlier, longer list, but
            // they are not read because GetIpByIniFile stops at THREADNUM.
            inifile.WriteString("CONFIG", "THREADNUM", ipList.Count.ToString());

            for (int i = 0; i < ipList.Count; i++)
            {
                IPModle moudle = ipList[i];
                inifile.WriteString((i + 1).ToString(), "IP", moudle.IPAddress);
                inifile.WriteString((i + 1).ToString(), "PORT", moudle.Port);
                // Writes IsChoose into NAME so that GetIpByIniFile can restore the selection from
                // it.
                inifile.WriteString((i + 1).ToString(), "NAME", moudle.IsChoose);
                inifile.WriteString((i + 1).ToString(), "MEMO", moudle.Memo);

                otherFile.WriteString(balancetype, moudle.IPAddress + "SUP", moudle.SupNo);
                otherFile.WriteString(balancetype, moudle.IPAddress + "CLS", moudle.ClassNo);
                otherFile.WriteString(balancetype, moudle.IPAddress + "memo", moudle.Memo);
                otherFile.WriteString(balancetype, moudle.IPAddress + "DEPT", moudle.DeptNo);

                // Only chosen scales get a "position:PLU file" line; for example, a chosen second
                // entry gives "2:" followed by PLUFileName.
                if (moudle.IsChoose == "1")
                {
                    stbTransscale.Append((i + 1).ToString() + ":" + Km_BalanceParm.PLUFileName + "\r\n");
                }
            }


            // The suffixed files are mirrored to scaleaddress.ini and address_all.ini, which
            // Balance_Trans overwrites again before calling the DLL.
            File.Copy(filename, iniName, true);
            if (File.Exists(iniName))
            {
                File.Copy(iniName, Km_BalanceParm.FileDir + "\\scaleaddress.ini", true);
            }

            if (File.Exists(filename))
            {
                File.Copy(filename, Km_BalanceParm.FileDir + "\\address_all.ini", true);
            }

            // FileMode.Create truncates the file, so when nothing is chosen it exists but is
            // empty, which still lets GetIpByIniFile load the list.
            StreamWriter sw = new StreamWriter(
                new FileStream(Km_BalanceParm.FileDir + "\\Transscale0104.ini", FileMode.Create, FileAccess.ReadWrite));
            sw.Write(stbTransscale.ToString());
            sw.Flush();
            sw.Close();

            // The unsuffixed Transscale.ini is refreshed only when it already exists.
            if (File.Exists(Km_BalanceParm.FileDir + "\\Transscale.ini"))
            {
                File.Copy(Km_BalanceParm.FileDir + "\\Transscale0104.ini",
                                    Km_BalanceParm.FileDir + "\\Transscale.ini",
                                    true);
            }
        }

        /// <summary>
        /// Shared with Balance_Exp: a non-empty outputNo sends the export to "c:\output" + outputNo
        /// + ".txt", and plufile then holds that path; both are empty outside the per-class loop.
        /// </summary>
        public String outputNo = "";
        public String plufile = "";

        /// <summary>
        /// Returns -1 only when the DLL file is missing or no scale list is set. Otherwise it
        /// returns 1, even if a scale failed every ping, because that scale is still exported and
        /// passed to the DLL.
        /// </summary>
        public override int Balance_Trans(System.Data.DataTable dt)
        {
            BalanceResult = new RespBalanceResult();
            // Checks for the DLL in FileDir before any file is written, so a missing library
            // leaves the ini files untouched.
            if (!File.Exists(Km_BalanceParm.FileDir + "\\Transfereth.dll"))
            {
                Messages = "[" + BalanceType.Substring(0, BalanceType.IndexOf('*')) + "]缺少动态库文件" + Km_BalanceParm.FileDir + "\\Transfereth.dll";
                ErrCollention(Messages);

                BalanceResult.Message = Messages;
                BalanceResult.Status = -1;
                ListBalanceResult(BalanceResult);
                return -1;
            }


            Km_IniFile ini = new Km_IniFile(Km_BalanceParm.IniFileName);

            // A setting of "1" gives each scale its own filtered item file; any other value sends
            // the whole table to every chosen scale.
            String balanceItemByCls = ini.ReadString("app_env", "tld_balancebyitemcls", "0");
            DataTable dtTemp = new DataTable();
            // Clone copies only the schema, giving an empty table with the same columns that
            // ImportRow can fill for each scale.
            dtTemp = dt.Clone();

            String configHeader = "";
            StringBuilder stbPlu = new StringBuilder();
            StringBuilder stbTransscale = new StringBuilder();
            List<IPModle> ipList = Km_BalanceParm.ListIPAddress;
            List<IPModle> chooseIps = new List<IPModle>();

            if (ipList == null || ipList.Count == 0)
            {
                Messages = "托利多bPlus:未选择传秤IP信息!";
                ErrCollention(Messages);

                BalanceResult.Message = Messages;
                BalanceResult.Status = -1;
                ListBalanceResult(BalanceResult);
                return -1;
            }
            // Saves the list first, so the suffixed ini files match what is about to be sent.
            SetIpToIniFile(ipList);

            for (int i = 0; i < ipList.Count; i++)
            {
                if (ipList[i].IsChoose != "1")
                {
                    continue;
                }
                // Substring(0, 4) needs a BalanceType of at least four characters; entries of
                // other types are skipped.
                if (ipList[i].BalanceType.Substring(0, 4) != "0104")
                {
                    continue;
                }

                // A fresh result for each scale; ItemCount is the full table size even when the
                // rows are later filtered per class.
                BalanceResult = new RespBalanceResult();
                BalanceResult.Ip = ipList[i].IPAddress;
                BalanceResult.Port = ipList[i].Port.ToString();
                BalanceResult.ItemCount = dt.Rows.Count.ToString();
                ListBalanceResult(BalanceResult);

                // Up to ten pings with 50 ms pauses, about half a second in all; a success breaks
                // out before the pause, and the failure is reported only after the tenth attempt.
                for (int j = 0; j < 10; j++)
                {
                    Boolean isPing = PingIp(ipList[i].IPAddress);
                    if (isPing)
                    {
                        break;
                    }
                    else
                    {
                        if (j == 9)
                        {
                            Messages = "托利多bPlus:IP[" + ipList[i].IPAddress + "]连接失败!";
                            ErrCollention(Messages);

                            BalanceResult.Message = Messages;
                            BalanceResult.Status = -1;
                            ListBalanceResult(BalanceResult);
                        }
                    }
                    System.Threading.Thread.Sleep(50);
                }
                chooseIps.Add(ipList[i]);

                // Reset before every scale so Balance_Exp falls back to PLUFileName, and a file
                // name left from the previous scale is never reused. Setting outputNo makes Balance_Exp
                // write "c:\output" + outputNo + ".txt" and store that path in plufile. outputNo is cleared after
                // the last scale, so that an export writes PLUFileName.
                outputNo = "";
                plufile = "";
                DataRow[] rows;
                if (balanceItemByCls == "1")
                {
                    // Of the rows GetFilterRows returns for this scale, only those with auto_flag
                    // "1" are copied into the cleared temp table.
                    rows = GetFilterRows(dt, ipList[i]);
                    dtTemp.Clear();
                    foreach (DataRow row in rows)
                    {
                        if (row["auto_flag"].ToString() == "1")
                        {
                            dtTemp.ImportRow(row);
                        }

                    }

                    // Uses the list position, so the third entry writes c:\output3.txt and
                    // Transscale.ini points section 3 at that file.
                    outputNo = (i + 1).ToString();
                    Balance_Exp(dtTemp, null);

                    // The header is written once, and THREADNUM counts the whole list, not just
                    // the chosen scales, so that section numbers keep their list positions.
                    if (configHeader == "")
                    {
                        configHeader = "[CONFIG]\r\nTHREADNUM=" + ipList.Count.ToString() + "\r\n\r\n";
                        stbTransscale.Append(configHeader);
                    }
                    stbTransscale.Append("\r\n[" + (i + 1).ToString() + "]\r\nIP=" + ipList[i].IPAddress + "\r\nPORT=" +
                                       ipList[i].Port + "\r\nNAME=" + ipList[i].IsChoose + "\r\n");
                    // plufile stays empty when Balance_Exp took the per-supplier path, and the
                    // line then points at PLUFileName.
                    if (plufile != "")
                    {
                        stbPlu.Append((i + 1).ToString() + ":" + plufile + "\r\n");
                    }
                    else
                    {
                        stbPlu.Append((i + 1).ToString() + ":" + Km_BalanceParm.PLUFileName + "\r\n");
                    }
                }
                else
                {
                    // Without per-class filtering each chosen scale rewrites the same PLUFileName
                    // with identical content, and every Transscale.ini line points to it.
                    Balance_Exp(dt, null);
                    if (configHeader == "")
                    {
                        configHeader = "\r\n[CONFIG]\r\nTHREADNUM=" + ipList.Count.ToString() + "\r\n\r\n";
                        stbTransscale.Append(configHeader);
                    }
                    stbTransscale.Append("\r\n[" + (i + 1).ToString() + "]\r\nIP=" + ipList[i].IPAddress + "\r\nPORT=" +
                                       ipList[i].Port + "\r\nNAME=" + ipList[i].IsChoose + "\r\n");
                    stbPlu.Append((i + 1).ToString() + ":" + Km_BalanceParm.PLUFileName + "\r\n");
                }

            }
            outputNo = "";

            // When no 0104 scale was chosen, the DLL is not called and the method still ends with
            // status 1.
            if (chooseIps.Count > 0)
            {
                // Overwrites the address_all.ini that SetIpToIniFile copied, so only the chosen
                // scales' sections reach the DLL.
                Writefile(Km_BalanceParm.FileDir + "\\address_all.ini", stbTransscale.ToString(), null);//                 --写 address_all.ini文件

                Writefile(Km_BalanceParm.FileDir + "\\Transscale.ini", stbPlu.ToString(), null);//                 --写 Transscale.ini文件

                Transfer_Ethernet(Km_BalanceParm.FileDir + "\\Transscale.ini");
                // Waits a fixed second after the call before the completion message is reported.
                System.Threading.Thread.Sleep(1000);
            }

            Messages = "传称完成！";
            ErrCollention(Messages);

            Messages = "传输完成,为确保传秤成功,请人工核对秤上的价格!";

            BalanceResult = new RespBalanceResult();
            BalanceResult.Message = Messages;
            BalanceResult.Status = 1;
            ListBalanceResult(BalanceResult);
            return 1;
        }


        /// <summary>
        /// Writes the PLU text in one of three ways. With FileBySup "1", the user is asked in a
        /// modal box whose default is Cancel, and files are split by supplier only on OK when
        /// AutoTrans, DWT_Trans and GD_Trans are all not "1". Every other case writes one file with
        /// a PLU section and an Extra Text section.
        /// </summary>
        public override bool Balance_Exp(System.Data.DataTable dt, IPModle mode = null)
        {
            StringBuilder stbPlu = new StringBuilder();
            if (Km_BalanceParm.FileBySup == "1")
            {
                DialogResult dr = MessageBox.Show("直传秤不应按供应商分文件，是否强制分文件？", "提示信息",
                     MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
                if (Km_BalanceParm.AutoTrans != "1" && dr == DialogResult.OK
                     && Km_BalanceParm.DWT_Trans != "1" && Km_BalanceParm.GD_Trans != "1")
                {
                    #region 根据供应商分文件
                    string oldsupno = "";
                    string supno = "";
                    String FILEName_1 = "";

                    // For example, "c:\plu.txt" gives "c:\plu" and ".txt", and supplier 05 is then
                    // written to "c:\plu05.txt".
                    String Filehead = Km_BalanceParm.PLUFileName.Substring(0, Km_BalanceParm.PLUFileName.Length -
                                                                             Path.GetExtension(Km_BalanceParm.PLUFileName).Length);
                    String Filebottom = Path.GetExtension(Km_BalanceParm.PLUFileName);
                    int i = 1;

                    // Sorting by supplier and then by sub number groups each supplier's rows
                    // together; i counts the supplier files written.
                    DataRow[] rowSup = dt.Select("1=1", "sup_no, item_subno");
                    for (int j = 0; j < rowSup.Length; j++)
                    {
                        DataRow item = rowSup[j];
                        supno = item["sup_no"].ToString();
                        // j != 0 keeps an empty file from being written before the first group,
                        // since oldsupno starts empty.
                        if (supno != oldsupno && j != 0)
                        {
                            FILEName_1 = Filehead + oldsupno + Filebottom;
                            // Split files contain only ItemtoStr lines, without the MT_STAND_FIRE
                            // section headers or the Extra Text lines.
                            Writefile(FILEName_1, stbPlu.ToString());
                            stbPlu = new StringBuilder();
                            i++;
                        }
                        oldsupno = supno;
                        stbPlu.AppendLine(ItemtoStr(item));
                    }
                    // The last group is written after the loop; an empty table writes an empty
                    // file named PLUFileName itself, because oldsupno is still empty.
                    FILEName_1 = Filehead + oldsupno + Filebottom;
                    Writefile(FILEName_1, stbPlu.ToString());//                     --写 PLUFile文件
                    Messages = "已经成功导出商品文件到" + Filehead + "[" + i.ToString() + "个供应商]" + Filebottom + "文件";
                    ErrCollention(Messages);

                    #endregion
                }
                else
                {
                    // Every row adds one PLU line and, under the second header, one Extra Text
                    // line; that line is blank when the row has no component or other1 text.
                    stbPlu.AppendLine("[MT_STAND_FIRE,PLU,WRITE,0,0,0,0,,]");
                    foreach (DataRow item in dt.Rows)
                    {
                        stbPlu.AppendLine(ItemtoStr(item));
                    }

                    stbPlu.AppendLine("[MT_STAND_FIRE,Extra Text,WRITE,0,0,0,0,,]");
                    foreach (DataRow item in dt.Rows)
                    {
                        stbPlu.AppendLine(ComponenttoStr(item));
                    }
                    if (outputNo != "")
                    {
                        plufile = "c:\\output" + outputNo + ".txt";
                        Writefile(plufile, stbPlu.ToString());//                     --写 PLUFile文件
                    }
                    else
                    {
                        Writefile(Km_BalanceParm.PLUFileName, stbPlu.ToString());//                     --写 PLUFile文件
                    }
                }
            }
            else
            {
                stbPlu.AppendLine("[MT_STAND_FIRE,PLU,WRITE,0,0,0,0,,]");
                foreach (DataRow item in dt.Rows)
                {
                    stbPlu.AppendLine(ItemtoStr(item));
                }

                stbPlu.AppendLine("[MT_STAND_FIRE,Extra Text,WRITE,0,0,0,0,,]");
                foreach (DataRow item in dt.Rows)
                {
                    stbPlu.AppendLine(ComponenttoStr(item));
                }
                // outputNo is non-empty only when Balance_Trans runs per class, giving one output file
                // per scale.
                if (outputNo != "")
                {
                    plufile = "c:\\output" + outputNo + ".txt";
                    Writefile(plufile, stbPlu.ToString());//                     --写 PLUFile文件
                }
                else
                {
                    Writefile(Km_BalanceParm.PLUFileName, stbPlu.ToString());//                     --写PLUFile文件
                }
            }
            return true;
        }

        #region "--item to str--"
        /// <summary>
        /// Builds one PLU record: id, sub number, 0, price, 0, id again, label id, valid days, 0,
        /// tare, the weighed flag, two BalancePrc flags, name, short name and unit code, with a
        /// trailing comma.
        /// </summary>
        public String ItemtoStr(DataRow item)
        {
            StringBuilder stbPlu = new StringBuilder();
            stbPlu.Append(item["id"].ToString() + ",");
            stbPlu.Append(item["item_subno"].ToString() + ",");
            stbPlu.Append("0" + ",");

            String sprice;
            String labelid = "0";
            // The special price is used only when SpecPrice is "1" and spec_price is non-zero.
            // Math.Round on a decimal rounds half to even, so a sale price of 12.345 becomes
            // "12.34".
            if (item["spec_price"] == null || Km_ConverHelper.ToDecimal(item["spec_price"]) == 0 || Km_BalanceParm.SpecPrice != "1")
            {
                sprice = (Math.Round(Km_ConverHelper.ToDecimal(item["sale_price"]), 2)).ToString();
            }
            else
            {
                sprice = (Math.Round(Km_ConverHelper.ToDecimal(item["spec_price"]), 2)).ToString();
            }
            stbPlu.Append(sprice + ",");


            stbPlu.Append("0" + ",");
            stbPlu.Append(item["id"].ToString() + ",");

            // label_id is optional; tables without that column send label 0.
            if (item.Table.Columns.Contains("label_id"))
            {
                labelid = item["label_id"].ToString();
            }

            stbPlu.Append(labelid + ",");


            stbPlu.Append(item["valid_days"].ToString() + ",");
            stbPlu.Append("0" + ",");

            // An empty tare gives "0", while any other value gets three decimals, so 0.05 becomes
            // "0.050".
            if (item["tare"].ToString() != "")
            {
                stbPlu.Append(Km_ConverHelper.ToDecimal(item["tare"]).ToString("#0.000") + ",");
            }
            else
            {
                stbPlu.Append("0" + ",");
            }

            // The flag is inverted: weighing "1" writes 0, and any other value, including empty,
            // writes 1.
            if (item["weighing"].ToString() == "1")
            {
                stbPlu.Append("0" + ",");
            }
            else
            {
                stbPlu.Append("1" + ",");
            }

            if (Km_BalanceParm.BalancePrc == "1")
            {
                stbPlu.Append("1" + ",");
                stbPlu.Append("1" + ",");
            }
            else
            {
                stbPlu.Append("0" + ",");
                stbPlu.Append("0" + ",");
            }

            String itemname;
            if (Km_BalanceParm.FullName == "1")
            {
                itemname = item["item_name"].ToString();
            }
            else
            {
                itemname = item["item_subname"].ToString();
            }
            // The name is cut to 36 characters, and the short name below to 20.
            if (itemname.Length > 36)
            {
                itemname = itemname.Substring(0, 36);
            }
            stbPlu.Append(itemname + ",");

            String itemsubname = item["item_subname"].ToString();
            if (itemsubname.Length > 20)
            {
                itemsubname = itemsubname.Substring(0, 20);
            }

            stbPlu.Append(itemsubname + ",");

            String unit = item["unit"].ToString();
            if (unit == "")
            {
                unit = "0";
            }


            // The comparison is exact and case-sensitive: 斤, 500g, 500G, G or 克 give code 7, and
            // anything else, including "g", gives 4.
            if (item["unit_no"].ToString() == "斤" || item["unit_no"].ToString() == "500g" || item["unit_no"].ToString() == "500G" || item["unit_no"].ToString() == "G"
                 || item["unit_no"].ToString() == "克")
            {
                unit = "7";
            }
            else
            {
                unit = "4";
            }

            stbPlu.Append(unit + ",");
            return stbPlu.ToString();
        }
        #endregion

        /// <summary>
        /// Builds the Extra Text line for one row, "id," followed by a font-1 paragraph with Index
        /// 0 for item_component and one with Index 1 for other1. Each part is added only when its
        /// column exists and is not blank. For example, id 15 with component "salt" gives "15,&lt;p
        /// font=1 Index=0 &gt;salt". When neither part is present the result is an empty string.
        /// </summary>
        public String ComponenttoStr(DataRow item)
        {
            StringBuilder stbPlu = new StringBuilder();
            StringBuilder stbitem = new StringBuilder();
            if (item.Table.Columns.Contains("item_component"))
            {
                String itemcomponent = item["item_component"].ToString();
                if (!String.IsNullOrWhiteSpace(itemcomponent))
                {
                    stbPlu.Append("<p font=1 Index=0 >" + itemcomponent);
                }
            }

            if (item.Table.Columns.Contains("other1"))
            {
                if (!String.IsNullOrWhiteSpace(item["other1"].ToString()))
                {
                    stbPlu.Append("<p font=1 Index=1 >" + item["other1"].ToString());
                }
            }
            if(!String.IsNullOrWhiteSpace(stbPlu.ToString()))
            {
            stbitem.Append(item["id"].ToString() + ",");
            stbitem.Append(stbPlu.ToString());
            }
            return stbitem.ToString();
        }
    }
}
