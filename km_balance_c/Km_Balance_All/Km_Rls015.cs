/*
 * Drives two kinds of label scales from a DataTable of goods, with settings read from
 * Km_BalanceParm and progress reported through the base class's BalanceResult, Messages and
 * ErrCollention members. Km_Rls015 keeps its scale list in an INI file. For each chosen scale of
 * its type it connects through a native DLL, sends each row's text message, sends the goods as
 * JSON in groups of four and can then send up to three pages of hotkeys, disconnecting in a
 * finally block. Km_Sh0902 writes one comma-separated goods file per chosen scale and an INI that
 * maps each address to its file. It then makes a single native batch call and reads a result file
 * to mark each scale as failed or successful.
 */
using km_balance_c.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace km_balance_c.Km_Balance_All
{
    /// <summary>
    /// 标签秤通用接口
    /// </summary>
    public class Km_Rls015 : Km_Balance_Class
    {
        /// <summary>
        /// The text before "*" is the type label stored on each scale entry, and the text after it
        /// matches this class's name.
        /// </summary>
        public static string BalanceType = "1302:容大条码秤(LS015)*Km_Rls015";

        /// <summary>
        /// Fills connid, the handle that every other call here takes; Balance_Trans treats a
        /// negative return as a failed connection.
        /// </summary>
        [DllImport("rtslabelscale.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int rtscaleConnect([MarshalAs(UnmanagedType.LPStr)] string Addr, int BaudRate, ref int connid);

        [DllImport("rtslabelscale.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int rtscaleDisConnect(int connid);

        [DllImport("rtslabelscale.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int rtscaleLoadIniFile([MarshalAs(UnmanagedType.LPStr)] string cfgFileName);

        [DllImport("rtslabelscale.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int rtscaleClearPLUData(int connid);

        /// <summary>
        /// ipack receives the group number, counting from 0, and PluJson is an array of up to four
        /// objects shaped like Pludata.
        /// </summary>
        [DllImport("rtslabelscale.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int rtscaleDownLoadPLU(int connid, [MarshalAs(UnmanagedType.LPStr)] string PluJson, int ipack);

        /// <summary>
        /// Takes one page of 84 keys and the page number 0, 1 or 2.
        /// </summary>
        [DllImport("rtslabelscale.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int rtscaleDownLoadHotkey(int connid, int[] HotkeyTable, int TableIndex);

        /// <summary>
        /// MsgId is the message slot, one less than the numeric Code of a PLU.
        /// </summary>
        [DllImport("rtslabelscale.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int rtscaleDownLoadMessage(int connid, int MsgId, [MarshalAs(UnmanagedType.LPStr)] string PMessage, int Datalen, ref int iLongMsg);

        [DllImport("rtslabelscale.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int rtscaleClearMessage(int connid);

        /// <summary>
        /// Points the address INI and the PLU text at the program directory; GetIpByIniFile and
        /// SetIpToIniFile both depend on DefaultIpFile being set here.
        /// </summary>
        public override void IniDefaultStr()
        {
            this.DefaultIpFile = Km_BalanceParm.FileDir + "\\RLS015.ini";
            this.DefaultPlu = Km_BalanceParm.FileDir + "\\plu.txt";
            this.DefaultMemo = "本款秤支持直接传秤，配置文件" + this.DefaultIpFile;
            this.DefaultNotes = "确保程序目录下存在接口文件rtslabelscale.dll";
        }

        //获取IP参数： 从 DefaultIpFile
        public override List<IPModle> GetIpByIniFile()
        {
            List<IPModle> ipList = new List<IPModle>();
            // A missing file is seeded with a version entry and two sample scales, both chosen, so
            // the first read never comes back empty. The same happens on the next read after
            // SetIpToIniFile has deleted the file for an empty list.
            if (!File.Exists(this.DefaultIpFile))
            {
                Km_IniFile iniFile = new Km_IniFile(this.DefaultIpFile);
                iniFile.WriteString("CONFIG", "version", "1");
                iniFile.WriteString("1", "configs", "1");
                iniFile.WriteString("1", "PORT", "5003");
                iniFile.WriteString("1", "IP", "192.168.252.123");
                iniFile.WriteString("2", "configs", "1");
                iniFile.WriteString("2", "PORT", "5003");
                iniFile.WriteString("2", "IP", "192.168.252.124");
            }
            if (File.Exists(this.DefaultIpFile))
            {
                // Sections are scanned by number from 1 to 200. A missing number is skipped rather
                // than ending the scan, and sections above 200 are never read.
                for (int j = 1; j <= 200; j++)
                {
                    Km_IniFile iniFile = new Km_IniFile(this.DefaultIpFile);
                    string sIpaddress = iniFile.ReadString(j.ToString(), "IP", "");
                    // A section without configs reads as "0", so the scale is listed but not
                    // chosen for transfer.
                    string sConfigs = iniFile.ReadString(j.ToString(), "configs", "0");
                    if (!(sIpaddress == ""))
                    {
                        IPModle scale = new IPModle();
                        scale.IsChoose = sConfigs;
                        scale.IPAddress = sIpaddress;
                        scale.Port = iniFile.ReadString(j.ToString(), "PORT", "");
                        scale.BalanceName = j.ToString();
                        // The label is the part of BalanceType before "*", and Balance_Trans only
                        // sends to entries whose BalanceType equals this exact text.
                        scale.BalanceType = BalanceType.Substring(0, BalanceType.IndexOf("*"));
                        GetIPMemo(scale);
                        ipList.Add(scale);
                    }
                }
            }
            return ipList;
        }

        //保存IP参数： 到 DefaultIpFile
        public override void SetIpToIniFile(List<IPModle> ipList)
        {
            // The file is deleted on both branches, so the given list fully replaces it, and an
            // empty or null list leaves no file at all.
            if (ipList == null || ipList.Count <= 0)
            {
                File.Delete(this.DefaultIpFile);
                return;
            }
            else
            {
                File.Delete(this.DefaultIpFile);
            }
            Km_IniFile iniFile = new Km_IniFile(this.DefaultIpFile);
            // Entries are renumbered from 1 in list order, so the section number read back as
            // BalanceName can differ from the one the entry had before.
            for (int j = 0; j < ipList.Count; j++)
            {
                IPModle modle = ipList[j];
                iniFile.WriteString((j + 1).ToString(), "configs", modle.IsChoose);
                iniFile.WriteString((j + 1).ToString(), "IP", modle.IPAddress);
                iniFile.WriteString((j + 1).ToString(), "PORT", modle.Port);
                SetIPMemo(modle);
            }
        }

        //秤商品传输
        /// <summary>
        /// 标签秤通用接口
        /// </summary>
        /// <returns>传称结果：-1 类型中返回的-1；1代表成功</returns>
        public override int Balance_Trans(DataTable dt)
        {
            int[] plutemplist = null;
            int[] hotkeytemplist = null;

            int hotkeyCount, ipagecount, pageCount, result;
            int ipluindex = 0;

            // Both this configuration file and the native DLL must exist in FileDir; if either is
            // missing, the whole call ends with -1 before any scale is touched.
            string SystemCfgFile = Km_BalanceParm.FileDir + "\\SYSTEM.CFG"; //配置文件

            if (!File.Exists(SystemCfgFile))
            {
                base.Messages = Km_BalanceParm.FileDir + "\\SYSTEM.CFG不存在系统请检查!";
                base.ErrCollention(base.Messages);
                base.BalanceResult.Message = base.Messages;
                base.BalanceResult.Status = -1;
                base.ListBalanceResult(base.BalanceResult);
                return -1;
            }
            if (!File.Exists(Km_BalanceParm.FileDir + "\\rtslabelscale.dll"))
            {
                base.Messages = Km_BalanceParm.FileDir + "\\rtslabelscale.dll不存在系统请检查!";
                base.ErrCollention(base.Messages);
                base.BalanceResult.Message = base.Messages;
                base.BalanceResult.Status = -1;
                base.ListBalanceResult(base.BalanceResult);
                return -1;
            }

            // Each scale is handled on its own: a failure records -1 for that address and moves
            // on, and the method still returns 1 once the loop ends.
            for (int k = 0; k < Km_BalanceParm.ListIPAddress.Count; k++)
            {
                string ip = Km_BalanceParm.ListIPAddress[k].IPAddress;
                // Only entries marked "1" and labelled with the same type text that GetIpByIniFile
                // assigns are sent to.
                if ((Km_BalanceParm.ListIPAddress[k].IsChoose != "1") ||
                    (Km_BalanceParm.ListIPAddress[k].BalanceType != "1302:容大条码秤(LS015)"))
                {
                    continue;
                }

                // A fresh result object per scale keeps the statuses of different addresses apart;
                // GetFilterRows applies the entry's own filter settings.
                base.BalanceResult = new RespBalanceResult();
                DataRow[] filRows = base.GetFilterRows(dt, Km_BalanceParm.ListIPAddress[k]);
                if (filRows.Length == 0)
                {
                    base.Messages = "秤" + ip + "传输失败!IP设置的过滤条件后没有可传输的数据!";
                    base.ErrCollention(base.Messages);
                    base.BalanceResult.Message = base.Messages;
                    base.BalanceResult.Status = -1;
                    base.ListBalanceResult(base.BalanceResult);
                    continue;
                }

                base.BalanceResult.Ip = ip;
                base.BalanceResult.ItemCount =filRows.Length.ToString();
                base.ListBalanceResult(base.BalanceResult);

                int connid = 0;
                // The configuration file is loaded again before each connect, once per scale.
                int iret = rtscaleLoadIniFile(SystemCfgFile);

                // connid is filled by the DLL and is the handle for every later call on this
                // scale.
                iret = rtscaleConnect(ip, 0, ref connid);
                Km_Log.WriteLog("容大秤IP[" + ip + "]连接返回值：" + iret, "", null);

                if (iret < 0)
                {
                    base.Messages = "容大秤IP[" + ip + "]连接失败!";
                    base.ErrCollention(base.Messages);
                    base.BalanceResult.Message = base.Messages;
                    base.BalanceResult.Status = -1;
                    base.ListBalanceResult(base.BalanceResult);
                    // Disconnect is called even after a failed connect, before skipping to the
                    // next scale.
                    rtscaleDisConnect(connid);
                    continue;
                }

                try
                {
                    // Stored messages are cleared first; a failure here is only logged and the
                    // transfer goes on.
                    iret = rtscaleClearMessage(connid);
                    if (iret < 0)
                    {
                        Km_Log.WriteLog("清除失败" + iret, "", null);
                    }

                    // batchCount counts the goods in the current group, pluBatch holds them, and
                    // Group numbers the groups from 0 for the DLL's pack argument.
                    int batchCount = 0;
                    JArray pluBatch = new JArray();
                    int Group = 0;
                    bool bFail = false;
                    foreach (DataRow item in filRows)
                    {
                        JObject pluObj = GetPluData(item);
                        // Rows rejected by GetPluData are skipped without any message and do not
                        // count toward a group.
                        if (pluObj == null) continue;
                        int MessageLen = 0;
                        int templateNo = 1;

                        // TryParse writes 0 when Code is not a whole number, overriding the 1
                        // above, so no message is downloaded for that row; Code "A12" gives 0.
                        int.TryParse(pluObj["Code"].ToString(), out templateNo);
                        StringBuilder sb = new StringBuilder();
                        // other2 and item_component, when present and not empty, each become one
                        // line of the message text; absent columns are left out.
                        if (item.Table.Columns.Contains("other2"))
                        {
                            if (!string.IsNullOrEmpty(item["other2"]?.ToString()))
                            {
                                sb.AppendLine(item["other2"]?.ToString());
                            }
                        }
                        if (item.Table.Columns.Contains("item_component"))
                        {
                            if (!string.IsNullOrEmpty(item["item_component"]?.ToString()))
                            {
                                sb.AppendLine(item["item_component"]?.ToString());
                            }
                        }
                        // Message slots are numbered from 0, so Code 7 goes to slot 6. This runs
                        // before the row joins a group, so a message is sent even if its group
                        // later fails.
                        if (!string.IsNullOrEmpty(sb.ToString()) && templateNo != 0)
                        {
                            iret=rtscaleDownLoadMessage(connid, templateNo - 1, sb.ToString(), sb.ToString().Length, ref MessageLen);
                            Km_Log.WriteLog("IP:" + ip + "--Message调用结果：" + templateNo + "--" + sb.ToString().TrimEnd('\n').TrimEnd('\r'), "", null);
                            if (iret < 0)
                            {
                                base.Messages = "Message调用失败！";
                                base.ErrCollention(base.Messages);
                            }
                        }
                        batchCount++;
                        pluBatch.Add(pluObj);
                        // With 10 accepted rows, groups 0 and 1 of four rows go inside the loop
                        // and group 2 of two rows goes after it.
                        if (batchCount == 4)
                        {
                            // The first name in the group is used only in the log and error text.
                            string firstPluName = pluBatch[0].ToObject<Pludata>().PluName;
                            string PluJson = JsonConvert.SerializeObject(pluBatch);
                            // Any nonzero return counts as failure, unlike the negative test for
                            // connect. bFail then stops all later groups and the hotkey step, and
                            // the finally block still disconnects.
                            if (rtscaleDownLoadPLU(connid, PluJson, Group) != 0)
                            {
                                base.Messages = ip + "传秤失败，本次下传失败PLU【" + batchCount + "】中第一个商品PLU为[" + firstPluName + "] !";
                                base.ErrCollention(base.Messages);
                                base.BalanceResult.Message = base.Messages;
                                base.BalanceResult.Status = -1;
                                base.ListBalanceResult(base.BalanceResult);
                                bFail = true;
                                break;
                            }
                            else
                            {
                                Km_Log.WriteLog(ip + "传秤PLU【" + batchCount + "】个成功！第一个商品PLU为[" + firstPluName + "] !", "", null);
                            }

                            // The counter and array reset, and Group advances, only after a group
                            // was accepted.
                            batchCount = 0;
                            pluBatch = new JArray();
                            Group++;

                        }

                    }
                    // Sends the rows left over when the accepted count is not a multiple of four.
                    if (!bFail && batchCount > 0)
                    {
                        string firstPluName = pluBatch[0].ToObject<Pludata>().PluName;
                        string PluJson = JsonConvert.SerializeObject(pluBatch);
                        if (rtscaleDownLoadPLU(connid, PluJson, Group) != 0)
                        {
                            base.Messages = ip + "传秤失败，本次下传失败PLU【" + batchCount + "】中第一个商品PLU为[" + firstPluName + "] !";
                            base.ErrCollention(base.Messages);
                            base.BalanceResult.Message = base.Messages;
                            base.BalanceResult.Status = -1;
                            base.ListBalanceResult(base.BalanceResult);
                            bFail = true;
                        }
                        else
                        {
                            Km_Log.WriteLog(ip + "传秤PLU【" + batchCount + "】个成功！第一个商品PLU为[" + firstPluName + "] !", "", null);
                        }

                    }
                    // Reported once every batch has gone, also when the last batch of four went
                    // inside the loop and no rows are left here.
                    if (!bFail && Group + batchCount > 0)
                    {
                        // Reached only when at least one group was sent. When GetPluData rejected
                        // every filtered row, the scale gets no final status here.
                        base.Messages = string.Format("容大条码秤(LS015){0} 传输完成", ip);
                        base.ErrCollention(base.Messages);
                        base.BalanceResult.Message = base.Messages;
                        base.BalanceResult.Status = 1;
                        base.ListBalanceResult(base.BalanceResult);
                    }

                    // Hotkeys go only when HotKey is "YES" and every group was accepted.
                    if (!bFail && Km_BalanceParm.HotKey == "YES")
                    {
                        int iCount = 0;
                        DataView dv = dt.DefaultView;
                        // Sorting the DefaultView reorders what dv[rowIndex] returns, while the
                        // table's own rows keep their order.
                        dv.Sort = "flow_id ASC";
                        dv.ToTable();
                        // plutemplist holds the key of every row of dt, in flow_id order, sized to
                        // every row rather than to the filtered rows. Each page below is copied into
                        // a fresh table of 84 keys, so the slots a page does not fill stay 0.
                        plutemplist = new int[dt.Rows.Count];
                        for (int rowIndex = 0; rowIndex < dt.Rows.Count; rowIndex++)
                        {
                            // The hotkey is flow_id when it is at least 1, otherwise the last six
                            // digits of item_subno, left-padded with zeros. An empty flow_id reads as 0.
                            DataRow item = dv[rowIndex].Row;
                            if (iCount < dt.Rows.Count)
                            {
                                if (Km_ConverHelper.ToInt32(item["flow_id"]) >= 1)
                                {
                                    plutemplist[iCount] = Km_ConverHelper.ToInt32(item["flow_id"]);
                                }
                                else
                                {
                                    // item_subno "123" becomes "000000123" and then 123, while a
                                    // longer value such as "12345678" keeps 345678.
                                    string paddedSubno = "000000" + item["item_subno"].ToString();
                                    plutemplist[iCount] = Convert.ToInt32(paddedSubno.Substring(paddedSubno.Length - 6));
                                }
                                iCount++;
                            }
                        }

                        // Leaves the table's default view sorted by item_no after the hotkey step.
                        dv.Sort = "item_no ASC";
                        dv.ToTable();
                        hotkeyCount = plutemplist.Length;
                        // 100 keys give ceil(100 / 84.0) = 2 pages. The cap of 3 pages means at
                        // most 84 + 84 + 56 = 224 keys are sent, and later ones are dropped.
                        pageCount = Convert.ToInt32(Math.Ceiling(Convert.ToDecimal(hotkeyCount / 84.0)));
                        if (pageCount > 3)
                        {
                            pageCount = 3;
                        }
                        for (int i = 1; i <= pageCount; i++)
                        {
                            hotkeytemplist = new int[84];
                            if (i == 1)
                            {
                                // The first page takes up to 84 keys, starting at key 0.
                                if (hotkeyCount <= 84)
                                {
                                    ipagecount = hotkeyCount;
                                }
                                else
                                {
                                    ipagecount = 84;
                                }
                                for (ipluindex = 0; ipluindex < ipagecount; ipluindex++)
                                {
                                    hotkeytemplist[ipluindex] = plutemplist[ipluindex];
                                }
                                // Pages go to tables 0, 1 and 2 in turn. A failed page is only
                                // recorded in the messages, and the next page is still sent.
                                result = rtscaleDownLoadHotkey(connid, hotkeytemplist, 0);
                                if (result < 0)
                                {
                                    // The text names the last key copied into the page.
                                    base.Messages = hotkeytemplist[ipluindex - 1].ToString() + "热键第0页传输失败!";
                                    base.ErrCollention(base.Messages);
                                }
                            }

                            if (i == 2)
                            {
                                // With 100 keys, the second page holds 100 - 84 = 16 keys taken
                                // from positions 84 to 99, and its other 68 slots stay 0.
                                if (hotkeyCount <= 84 + 84)
                                {
                                    ipagecount = hotkeyCount - 84;
                                }
                                else
                                {
                                    ipagecount = 84;
                                }
                                for (ipluindex = 0; ipluindex < ipagecount; ipluindex++)
                                {
                                    hotkeytemplist[ipluindex] = plutemplist[ipluindex + 84];
                                }
                                result = rtscaleDownLoadHotkey(connid, hotkeytemplist, 1);
                                if (result < 0)
                                {
                                    base.Messages = hotkeytemplist[ipluindex - 1].ToString() + "热键第1页传输失败!";
                                    base.ErrCollention(base.Messages);
                                }
                            }

                            if (i == 3)
                            {
                                // The third page holds at most 56 keys, starting at position 168.
                                // With 250 keys it takes positions 168 to 223 and leaves its last
                                // 28 slots 0.
                                if (hotkeyCount <= 224)
                                {
                                    ipagecount = hotkeyCount - 168;
                                }
                                else
                                {
                                    ipagecount = 56;
                                }
                                for (ipluindex = 0; ipluindex < ipagecount; ipluindex++)
                                {
                                    hotkeytemplist[ipluindex] = plutemplist[ipluindex + 168];
                                }
                                result = rtscaleDownLoadHotkey(connid, hotkeytemplist, 2);
                                if (result < 0)
                                {
                                    base.Messages = hotkeytemplist[ipluindex - 1].ToString() + "热键第2页传输失败!";
                                    base.ErrCollention(base.Messages);
                                }
                            }

                        }

                    }
                }
                finally
                {
                    // Runs after every path through the try, including a failed group, so each
                    // scale that reached this point is disconnected.
                    rtscaleDisConnect(connid);
                }
            }

            // Reached whatever each scale's outcome was; per-scale success or failure is found
            // only in the result list.
            return 1;
        }

        /// <summary>
        /// Serialized as is to build each JSON PLU object, so property names become the JSON keys
        /// sent to the DLL. HotKey, Message2, Reserved2, LabelId, Rebate, Account and QtyUnit are
        /// not set by GetPluData and go out as 0.
        /// </summary>
        public class Pludata
        {
            public int HotKey { get; set; }
            public string PluName { get; set; }
            public int LFCode { get; set; }
            public string Code { get; set; }
            public int BarCode { get; set; }
            public int UnitPrice { get; set; }
            public int WeightUnit { get; set; }
            public int Deptment { get; set; }
            public double Tare { get; set; }
            public int ShlefTime { get; set; }
            public int PackageType { get; set; }
            public double PackageWeight { get; set; }
            public int Tolerance { get; set; }
            public int Message1 { get; set; }
            public byte Message2 { get; set; }
            public byte Reserved2 { get; set; }
            public byte LabelId { get; set; }
            public byte Rebate { get; set; }
            public int Account { get; set; }
            public int QtyUnit { get; set; }
        }

        /// <summary>
        /// Turns one row into the JSON object for a single PLU, or returns null when auto_flag is
        /// not "1" or id is empty; Balance_Trans skips the nulls.
        /// </summary>
        public JObject GetPluData(DataRow item)
        {
            Pludata pd = new Pludata();

            if (item["auto_flag"].ToString() != "1" || item["id"].ToString() == "")
            {
                return null;
            }
            pd.PluName = item["item_name"].ToString().Trim();//商品名
            // LFCode is id when it is at least 1, otherwise the last six digits of item_subno,
            // padded the same way as in the hotkey step.
            if (Km_ConverHelper.ToInt32(item["id"]) >= 1)
            {
                pd.LFCode = Km_ConverHelper.ToInt32(item["id"]); //商品条码
            }
            else
            {
                pd.LFCode = Km_ConverHelper.ToInt32(("000000" + item["item_subno"].ToString()).Substring(("000000" + item["item_subno"].ToString()).Length - 6, 6));
            }

            // With SXM "1", item_subno goes out as Code, otherwise id does; the same Code later
            // picks the message slot and Message1.
            pd.Code = Km_BalanceParm.SXM == "1" ? item["item_subno"].ToString().Trim() : item["id"].ToString(); //外码

            // The "00" prefix makes an empty bartype parse as 0, which is then replaced by 40.
            int bt = Km_ConverHelper.ToInt32("00" + item["bartype"].ToString()); //条码类型
            bt = bt == 0 ? 40 : bt;
            pd.BarCode = bt;
            // spec_price is used only when SpecPrice is "1" and the value is not zero.
            if (item["spec_price"] == null || Km_ConverHelper.ToDecimal(item["spec_price"]) == 0 || Km_BalanceParm.SpecPrice != "1")
            {
                // The price is sent in hundredths after decimal rounding to two places, which
                // rounds halves to even: 12.345 becomes 12.34 and then 1234.
                pd.UnitPrice = Km_ConverHelper.ToInt32(Math.Round(Km_ConverHelper.ToDecimal(item["sale_price"]), 2) * 100);//价钱

            }
            else
            {
                pd.UnitPrice = Km_ConverHelper.ToInt32(Math.Round(Km_ConverHelper.ToDecimal(item["spec_price"]), 2) * 100);//价钱

            }

            if (item["unit"] == null || item["unit"].ToString() == "")
            {
                // An empty unit falls back to the entry at index 7 of DefalutSetValue.
                string defaultUnit = Km_BalanceParm.DefalutSetValue[7].strDisplay.ToString();
                pd.WeightUnit = Km_ConverHelper.ToInt32(defaultUnit); //称重单位1斤 2公斤
            }
            else
            {
                pd.WeightUnit = Km_ConverHelper.ToInt32(item["unit"]); //称重单位1斤 2公斤
            }
            pd.Deptment = Km_ConverHelper.ToInt32(Km_BalanceParm.FreshNo.PadLeft(2, '0'));
            pd.Tare = item["tare"] == null ? 0 : Km_ConverHelper.ToDouble(item["tare"]);//皮重
            // The "000" prefix makes an empty valid_days parse as 0.
            pd.ShlefTime = Km_ConverHelper.ToInt32("000" + item["valid_days"].ToString());//保质期
            // Only the last character of packtype is kept, so "12" gives 2 and an empty value
            // gives 0.
            pd.PackageType = Km_ConverHelper.ToInt32(("0" + item["packtype"].ToString()).Substring(("0" + item["packtype"].ToString()).Length - 1, 1));//包装属性
            pd.PackageWeight = Km_ConverHelper.ToDouble(item["packweight"]);//包装称重
            // Only the last two characters of packerror are kept: "5" gives 5 and "123" gives 23.
            pd.Tolerance = Km_ConverHelper.ToInt32(("00" + item["packerror"].ToString()).Substring(("00" + item["packerror"].ToString()).Length - 2, 2));
            int messageNo = 1;
            // Message1 is Code as a number, or 0 when Code is not a whole number.
            int.TryParse(pd.Code, out messageNo);
            pd.Message1 = messageNo;//信息
            // The round trip through JSON text yields a JObject whose keys match Pludata's
            // property names.
            return (JObject)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(pd));
        }
    }

    public class Km_Sh0902 : Km_Balance_Class
    {
        /// <summary>
        /// With "*" as the whole value, the text before it is empty, so GetIpByIniFile gives every
        /// entry an empty BalanceType.
        /// </summary>
        public static string BalanceType = "*";
        /// <summary>
        /// Balance_Trans sets both fields, and Balance_Exp reads filename to decide where to write,
        /// so filename must be set before each call.
        /// </summary>
        public string inifile = "";
        public string filename = "";


        [DllImport("DB3API.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int DB3DownloadPLUSimple(string DownloadDefineFileName, string ResultDefineFileName);

        /// <summary>
        /// Takes the path of the INI that maps each address to its PLU file and the path where the
        /// DLL writes its per-address results; Balance_Trans calls only this batch form.
        /// </summary>
        [DllImport("DB3API.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int DB3DownloadPLUBatchSimple(string DownloadDefineFileName, string ResultDefineFileName);
        public override void IniDefaultStr()
        {
            this.DefaultIpFile = Km_BalanceParm.FileDir + "\\DB3IP.ini";
            this.DefaultPlu = "";
            this.DefaultMemo = "本款秤支持直接传秤，配置文件" + this.DefaultIpFile;
            this.DefaultNotes = "后台新增数衡DB3API直接传秤功能，在" + this.DefaultIpFile + "设置正确的IP地址即可。";
        }

        //获取IP参数： 从 DefaultIpFile
        public override List<IPModle> GetIpByIniFile()
        {
            List<IPModle> ipList = new List<IPModle>();
            // A missing file is seeded with a thread-count entry and two sample chosen scales with
            // empty ports.
            if (!File.Exists(this.DefaultIpFile))
            {
                Km_IniFile iniFile = new Km_IniFile(this.DefaultIpFile);
                iniFile.WriteString("GeneralDefine", "MaxThread", "2");
                iniFile.WriteString("1", "configs", "1");
                iniFile.WriteString("1", "PORT", "");
                iniFile.WriteString("1", "IP", "192.168.252.123");
                iniFile.WriteString("2", "configs", "1");
                iniFile.WriteString("2", "PORT", "");
                iniFile.WriteString("2", "IP", "192.168.252.124");
            }

            if (File.Exists(this.DefaultIpFile))
            {
                Km_IniFile iniFile = new Km_IniFile(this.DefaultIpFile);
                // Sections 1 to 200 are scanned, skipping numbers that have no IP.
                for (int j = 1; j <= 200; j++)
                {
                    string sIpaddress = iniFile.ReadString(j.ToString(), "IP", "");
                    string sConfigs = iniFile.ReadString(j.ToString(), "configs", "0");
                    if (!(sIpaddress == ""))
                    {
                        IPModle scale = new IPModle();
                        scale.IsChoose = sConfigs;
                        scale.IPAddress = sIpaddress;
                        scale.Port = iniFile.ReadString(j.ToString(), "PORT", "");
                        scale.BalanceName = j.ToString();
                        scale.BalanceType = BalanceType.Substring(0, BalanceType.IndexOf("*"));
                        GetIPMemo(scale);
                        ipList.Add(scale);
                    }
                }
            }
            return ipList;
        }

        //保存IP参数： 到 DefaultIpFile
        public override void SetIpToIniFile(List<IPModle> ipList)
        {
            // The file is replaced outright by the given list, and an empty or null list only
            // deletes it.
            if (ipList == null || ipList.Count <= 0)
            {
                File.Delete(this.DefaultIpFile);
                return;
            }
            else
            {
                File.Delete(this.DefaultIpFile);
            }
            Km_IniFile ipfile = new Km_IniFile(this.DefaultIpFile);
            Km_IniFile parmIniFile = new Km_IniFile(Km_BalanceParm.IniFileName);
            for (int j = 0; j < ipList.Count; j++)
            {
                IPModle modle = ipList[j];
                ipfile.WriteString((j + 1).ToString(), "configs", modle.IsChoose);
                ipfile.WriteString((j + 1).ToString(), "IP", modle.IPAddress);
                ipfile.WriteString((j + 1).ToString(), "PORT", modle.Port);
                SetIPMemo(modle);
            }
        }

        //秤商品传输
        public override int Balance_Trans(DataTable dt)
        {
            try
            {
                base.BalanceResult = new RespBalanceResult();
                // Only the DLL's presence is checked up front; any later exception is caught below
                // and turns the whole call into -1.
                if (!File.Exists(Km_BalanceParm.FileDir + "\\DB3API.dll"))
                {
                    base.Messages = "[0902:数衡DB3API电子秤] 根目录下 DB3API.dll 不存在！";
                    base.ErrCollention(base.Messages);
                    base.BalanceResult.Message = base.Messages;
                    base.BalanceResult.Status = -1;
                    base.ListBalanceResult(base.BalanceResult);
                    return -1;
                }
                Km_IniFile iniFile = new Km_IniFile();
                int ThreadNum = 0;
                inifile = Km_BalanceParm.FileDir + "\\DB3API.ini";
                // The mapping INI is rebuilt from scratch on each call, so scales from an earlier
                // run are not carried over.
                File.Delete(inifile);

                for (int k = 0; k < Km_BalanceParm.ListIPAddress.Count; k++)
                {
                    // Unlike Km_Rls015, entries are picked by IsChoose alone; their BalanceType is
                    // not checked.
                    if (Km_BalanceParm.ListIPAddress[k].IsChoose == "1")
                    {
                        string ip = Km_BalanceParm.ListIPAddress[k].IPAddress;
                        base.BalanceResult = new RespBalanceResult();
                        base.BalanceResult.Ip = ip;
                        base.BalanceResult.Port = "";
                        // ItemCount reports every row of dt, not the rows left after this scale's
                        // filter.
                        base.BalanceResult.ItemCount = dt.Rows.Count.ToString();
                        base.ListBalanceResult(base.BalanceResult);

                        // The file is named by the entry's position k in the list, so the names
                        // can skip numbers: DB3Plu0.txt and DB3Plu2.txt when the second entry is
                        // not chosen.
                        filename = Km_BalanceParm.FileDir + "\\DB3Plu" + k.ToString() + ".txt";
                        File.Delete(filename);
                        // MaxThread is rewritten after each chosen scale, so it ends equal to the
                        // number of chosen scales.
                        ThreadNum++;
                        iniFile.WriteStringByFile(inifile, "GeneralDefine", "MaxThread", ThreadNum.ToString());
                        // Each address becomes a key under DownloadDefine pointing to its own PLU
                        // file, which Balance_Exp then writes through the filename field.
                        iniFile.WriteStringByFile(inifile, "DownloadDefine", ip, filename);

                        Balance_Exp(dt, Km_BalanceParm.ListIPAddress[k]);
                    }


                }
                string resultfile = Km_BalanceParm.FileDir + "\\DB3Result.txt";
                File.Delete(resultfile);
                Km_Log.WriteLog("[0902:数衡DB3API电子秤]即将执行传称！", "", null);
                // One call sends to all scales, and its return value is not used; results come
                // only from the result file.
                DB3DownloadPLUBatchSimple(inifile, resultfile);
                Km_Log.WriteLog("[0902:数衡DB3API电子秤]即将执行传称处理完成！", "", null);
                if (File.Exists(resultfile))
                {
                    string[] lines = File.ReadAllLines(resultfile);
                    foreach (string line in lines)
                    {
                        // Each line of the form "address=reason" counts as a failure for that
                        // address, set on its own entry. Lines without "=" are ignored.
                        string[] fields = line.Split('=');
                        if (fields.Length >= 2)
                        {
                            // This "[IP:address]" form is what the success check below searches
                            // for, so the two texts must stay in step.
                            base.Messages = "[IP:" + fields[0] + "]传秤失败：" + fields[1];
                            base.ErrCollention(base.Messages);
                            Km_Log.WriteLog(base.Messages, "", null);
                            // The matching entry is the one added for that address above; when
                            // none matches, the current result object is used instead.
                            base.BalanceResult = BalanceResults.Find(r => r.Ip == fields[0]) ?? base.BalanceResult;
                            base.BalanceResult.Message = base.Messages;
                            base.BalanceResult.Status = -1;
                            base.ListBalanceResult(base.BalanceResult);
                        }
                    }
                }
                // Runs after the result file is read, so failures are already among the collected
                // messages.
                for (int k = 0; k < Km_BalanceParm.ListIPAddress.Count; k++)
                {
                    if (Km_BalanceParm.ListIPAddress[k].IsChoose == "1")
                    {
                        string ip = Km_BalanceParm.ListIPAddress[k].IPAddress;
                        // A chosen address counts as successful when no collected message names
                        // it as "[IP:address]".
                        if (Err.FindIndex(s => s.Contains("[IP:" + ip + "]")) < 0)
                        {
                            base.Messages = "[IP:" + ip + "]传秤成功！";
                            base.ErrCollention(base.Messages);
                            Km_Log.WriteLog(base.Messages, "", null);
                            base.BalanceResult = BalanceResults.Find(r => r.Ip == ip);
                            base.BalanceResult.Message = base.Messages;
                            base.BalanceResult.Status = 1;
                            base.ListBalanceResult(base.BalanceResult);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // The failure is recorded on whichever result object was current when the
                // exception happened.
                base.Messages = "数衡DB3API电子秤传称失败！" + ex.Message;
                base.ErrCollention(base.Messages);
                base.BalanceResult.Message = base.Messages;
                base.BalanceResult.Status = -1;
                base.ListBalanceResult(base.BalanceResult);
                return -1;
            }
            return 1;
        }

        /// <summary>
        /// Builds one comma-separated line per row flagged for automatic upload and writes the text
        /// to the file in filename (PLUFileName for an export, where no scale is given). The
        /// method always returns true, and with no matching rows an empty text is written.
        /// </summary>
        public override bool Balance_Exp(DataTable dt, IPModle mode = null)
        {
            // mode is null for a plain export and is passed to GetFilterRows as is.
            DataRow[] filRows = GetFilterRows(dt, mode);
            StringBuilder sb = new StringBuilder();
            string name, price;
            foreach (DataRow item in filRows)
            {
                // Rows not flagged auto_flag "1" are left out of the file.
                if (item["auto_flag"].ToString() != "1") continue;
                sb.Append(item["id"].ToString() + ",");
                // FullName "1" writes item_name; any other value writes item_subname.
                if (Km_BalanceParm.FullName == "1")
                {
                    name = item["item_name"].ToString();
                }
                else
                {
                    name = item["item_subname"].ToString();
                }
                sb.Append(name + ",");
                sb.Append(item["item_subno"].ToString() + ",");
                if (item["spec_price"] == null || Km_ConverHelper.ToDecimal(item["spec_price"]) == 0 || Km_BalanceParm.SpecPrice != "1")
                {
                    // The price is rounded to two places with halves to even, so 3.125 gives 3.12,
                    // and it is written with the decimal's default text.
                    price = Math.Round(Km_ConverHelper.ToDecimal(item["sale_price"]), 2).ToString();

                }
                else
                {
                    price = Math.Round(Km_ConverHelper.ToDecimal(item["spec_price"]), 2).ToString();

                }
                sb.Append(price + ",");
                // Without an item_component column, a blank field keeps the number of fields the
                // same.
                if (dt.Columns.Contains("item_component")) //营养成分
                {
                    sb.Append(item["item_component"].ToString() + ",");
                }
                else
                {
                    sb.Append(" ,");
                }
                sb.Append(" ,");
                // item_subno is written twice, as the third and the seventh field.
                sb.Append(item["item_subno"].ToString() + ",");
                // A row with weighing "1" writes 0, and any other value writes 1.
                sb.Append((item["weighing"].ToString() == "1" ? "0" : "1") + ",");  //1称重0计数
                sb.Append(Km_ConverHelper.ToInt64(item["valid_days"].ToString()) + ","); //有效天数
                // Each line ends with a constant 1, a trailing comma and a CRLF.
                sb.Append("1,");
                sb.Append("\r\n");
            }
            // filename is used only when it is set and a scale entry was given; otherwise the text
            // goes to PLUFileName.
            Km_Balance_Class.Writefile(filename == "" || mode == null ? Km_BalanceParm.PLUFileName : filename, sb.ToString());

            return true;
        }
    }

}
