/*
 * Driver for one label-scale model. It converts item rows from a DataTable into the packed PLU
 * record the native scale driver expects, then either renders them to a text file (Balance_Exp) or
 * pushes them to every selected scale (Balance_Trans). Scale addresses live in an INI file:
 * GetIpByIniFile reads it, first creating a sample if it is missing, and SetIpToIniFile rewrites
 * it. For each scale, Balance_Trans connects, clears messages, sends PLUs in groups of four,
 * optionally sends hotkey pages, and disconnects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace km_balance_c.Km_Balance_All
{
    public class Km_Rls1000 : Km_Balance_Class
    {
        /// <summary>
        /// Sequential layout with one-byte packing puts the fields in declaration order with no
        /// padding. The order and the marshalled types must match the driver's record, because
        /// adding, removing or reordering a field shifts everything after it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct plu_rts
        {
            public string PluName;
            [MarshalAs(UnmanagedType.I4)]
            public int Lfcode;
            public string Code;
            [MarshalAs(UnmanagedType.I4)]
            public int BarCodel;
            [MarshalAs(UnmanagedType.I4)]
            public int UnitPrice;
            [MarshalAs(UnmanagedType.I4)]
            public int WeightUnit;
            [MarshalAs(UnmanagedType.I4)]
            public int Deptment;
            [MarshalAs(UnmanagedType.R8)]
            public double Tare;
            [MarshalAs(UnmanagedType.I4)]
            public int ShlefTime;
            [MarshalAs(UnmanagedType.I4)]
            public int PackageType;
            [MarshalAs(UnmanagedType.R8)]
            public double PackageWeight;
            [MarshalAs(UnmanagedType.I4)]
            public int Tolerance;
            /// <summary>
            /// Holds the number of a text message sent earlier with rtscaleTransferMessage, or 0
            /// for none; Balance_Trans assigns it.
            /// </summary>
            public byte Message1;
            public byte Reserved;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 Reserved1;
            public byte Message2;
            public byte Reserved2;
            public byte Multilabel;
            public byte Rebate;
            [MarshalAs(UnmanagedType.I4)]
            public int Account;
        }
        /// <summary>
        /// All driver entry points use stdcall, and the calling code treats a negative return value
        /// as failure.
        /// </summary>
        [DllImport("rtscaledrv.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern Int64 rtscaleConnect(ref string RefLFZKFileName, ref string RefCFGFileName, Int64 SerialNO, ref string CommName, int BaudRate);

        [DllImport("rtscaledrv.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern Int64 rtscaleConnectEx(StringBuilder lfzkFile, StringBuilder cfgFile, StringBuilder IPAddr);

        [DllImport("rtscaledrv.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern Int64 rtscaleDisConnectEx(StringBuilder IPAddr);

        [DllImport("rtscaledrv.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern Int64 rtscaleDisConnect(Int64 SerialNO);

        /// <summary>
        /// The array is marshalled as exactly four records, so callers always pass a four-element
        /// array and zero its unused slots.
        /// </summary>
        [DllImport("rtscaledrv.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int rtscaleTransferPLUCluster(
                                [MarshalAs(UnmanagedType.LPArray, SizeConst = 4)] plu_rts[] PPLUCluster);

        [DllImport("rtscaledrv.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern Int64 rtscaleTransferHotkey(Int64[] HotkeyTable, int TableIndex);

        [DllImport("rtscaledrv.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int rtscaleClearPLUData();

        [DllImport("rtscaledrv.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int rtscalePLUToStr(plu_rts[] LPPLU, StringBuilder LPStr);


        [DllImport("rtscaledrv.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int rtscaleTransferMessage(int id, StringBuilder pmessage, int datalen);

        [DllImport("rtscaledrv.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int rtscaleClearMessage();

        [DllImport("pbusdrv.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int PBusTransferHotkey(long[] HotkeyTable, int TableIndex);

        /// <summary>
        /// The part before '*' is the display label stored in IPModle.BalanceType and compared in
        /// Balance_Trans; the part after it matches this class name.
        /// </summary>
        public static string BalanceType = "1301:容大条码秤(RLS1000)*Km_Rls1000";
        public override void IniDefaultStr()
        {
            // These paths are built from Km_BalanceParm.FileDir, which must therefore be set
            // first, and DefaultIpFile is then read by the INI methods below.
            DefaultIpFile = Km_BalanceParm.FileDir + "\\RLS1000.ini";
            DefaultPlu = Km_BalanceParm.FileDir + "\\plu.txt";
            DefaultMemo = "本款秤支持直接传秤，配置文件" + DefaultIpFile;
            DefaultNotes = "确保程序目录下存在接口文件EHEScaleCMD.exe和eldevicesdk.dll";
        }
        public override List<IPModle> GetIpByIniFile()
        {
            Km_IniFile iniFile = new Km_IniFile();
            List<IPModle> ipList = new List<IPModle>();
            // On first use, a sample file is written with a CONFIG section and two numbered scale
            // sections, giving the layout the reader below expects.
            if (!System.IO.File.Exists(DefaultIpFile))
            {
                string iniText = "[CONFIG]\r\n容大RSL1000条码标签秤软件LBMNC安装路径=" + Km_BalanceParm.FileDir + "\\\r\n容大RSL1000条码标签秤IP地址=192.168.252.123,192.168.252.124\r\nversion=1\r\n\r\n" +
                         "\r\n[1]\r\nIP=192.168.252.123\r\nconfigs=1\r\n" +
                         "\r\n[2]\r\nIP=192.168.252.124\r\nconfigs=1\r\n" +
                         "\r\n注意\r\n请正确输入容大条码标签秤软件LBMNC2的安装路径，这样才能取到正确的配置!\r\n多台秤时，增加多个ip即可!";

                // The file is written in the system ANSI code page (Encoding.Default), not UTF-8.
                Byte[] iniBytes = Encoding.Default.GetBytes(iniText);
                System.IO.FileStream fs = new System.IO.FileStream(DefaultIpFile, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                fs.Write(iniBytes, 0, iniBytes.Length);
                fs.Flush();
                fs.Close();
            }
            if (System.IO.File.Exists(DefaultIpFile))
            {
                // version is reset to 1 on every read.
                iniFile.WriteStringByFile(DefaultIpFile, "CONFIG", "version", "1");
                // Sections are read in order from 1, and the first one without an IP ends the
                // scan. A gap such as [1], [2], [4] therefore hides every section after it, and at
                // most 50 scales are loaded.
                for (int i = 1; i <= 50; i++)
                {

                    string ipaadress = iniFile.ReadStringByFile(DefaultIpFile, i.ToString(), "IP", "");
                    if (ipaadress == "")
                        break;

                    IPModle scale = new IPModle()
                    {
                        IsChoose = iniFile.ReadStringByFile(DefaultIpFile, i.ToString(), "configs", "0"),
                        IPAddress = ipaadress,
                        BalanceName = i.ToString(),
                        Port = iniFile.ReadStringByFile(DefaultIpFile, i.ToString(), "PORT", ""),
                        BalanceType = BalanceType.Substring(0, BalanceType.IndexOf("*"))
                    };
                    GetIPMemo(scale);
                    ipList.Add(scale);
                }
            }
            return ipList;
        }

        public override void SetIpToIniFile(List<IPModle> ipList)
        {
            // A null or empty list leaves the file untouched, so it cannot clear the configured
            // scales.
            if (ipList == null)
                return;
            if (ipList.Count == 0)
                return;
            Km_IniFile iniFile = new Km_IniFile(DefaultIpFile);
            Km_IniFile parmIniFile = new Km_IniFile(Km_BalanceParm.IniFileName);
            // This type's section in the shared parameter file (Km_BalanceParm.IniFileName) is
            // cleared before the per-scale loop runs.
            parmIniFile.DeleteSection(BalanceType.Substring(0, BalanceType.IndexOf("*")));
            string ipstr = "";
            for (int i = 0; i < ipList.Count; i++)
            {
                IPModle scale = ipList[i];
                // List position i becomes section i+1, so the numbering always restarts at 1 and
                // follows the list order.
                iniFile.WriteStringByFile(DefaultIpFile, (i + 1).ToString(), "IP", scale.IPAddress);
                iniFile.WriteStringByFile(DefaultIpFile, (i + 1).ToString(), "PORT", scale.Port);
                iniFile.WriteStringByFile(DefaultIpFile, (i + 1).ToString(), "configs", scale.IsChoose);
                SetIPMemo(scale);
                if (scale.IsChoose == "1")
                    ipstr += scale.IPAddress + ",";
            }
            // Only chosen scales go into the CONFIG IP list: with A and C chosen out of A, B and
            // C, the value becomes "A,C".
            ipstr = ipstr.TrimEnd(',');
            iniFile.WriteStringByFile(DefaultIpFile, "CONFIG", "容大RSL1000条码标签秤IP地址", ipstr);
            // Sections beyond the new count, up to 100, are deleted so that a shorter list leaves
            // no old scales for GetIpByIniFile to read back.
            for (int j = 1; j <= 100; j++)
            {
                if (j > ipList.Count)
                {
                    iniFile.DeleteSection(j.ToString());
                }
            }
        }
        /// <summary>
        /// Export path. It needs the native driver DLL in FileDir and a non-null table. An empty
        /// table shows a message box and returns false, and only rows whose auto_flag is "1" are
        /// written.
        /// </summary>
        public override bool Balance_Exp(DataTable dt, IPModle mode = null)
        {
            if (!System.IO.File.Exists(Km_BalanceParm.FileDir + "\\RTSCALEDRV.DLL"))
            {
                Messages = Km_BalanceParm.FileDir + "\\RTSCALEDRV.DLL不存在系统请检查!";
                ErrCollention(Messages);
                BalanceResult.Message = Messages;
                BalanceResult.Status = -1;
                ListBalanceResult(BalanceResult);
                return false;
            }
            if (dt.Rows.Count < 1)
            {
                System.Windows.Forms.MessageBox.Show("没有可以导出的数据!", "提示信息");
                return false;
            }
            int index = 0;
            System.Text.StringBuilder pluText = new StringBuilder();
            foreach (DataRow row in dt.Rows)
            {
                // Each row gets its own one-element array, because rtscalePLUToStr takes its
                // record as an array.
                plu_rts[] pplues = new plu_rts[1];
                plu_rts plu;
                plu = new plu_rts();
                if (row["auto_flag"].ToString() != "1")
                    continue;
                plu.PluName = row["item_name"].ToString().Trim();
                // Lfcode is id when id is at least 1; otherwise it is the last six digits of
                // item_subno, left-padded with zeros. For example, "1234" becomes "0000001234",
                // then "001234", then 1234.
                if (Km_ConverHelper.ToInt32(row["id"]) >= 1)
                {
                    plu.Lfcode = Km_ConverHelper.ToInt32(row["id"]);
                }
                else
                {
                    plu.Lfcode = Km_ConverHelper.ToInt32(("000000" + row["item_subno"].ToString()).Substring(("000000" + row["item_subno"].ToString()).Length - 6, 6));
                }
                // When Km_BalanceParm.SXM is "1", the scale code is the trimmed item_subno;
                // otherwise it is id.
                plu.Code = Km_BalanceParm.SXM == "1" ? row["item_subno"].ToString().Trim() : row["id"].ToString();
                int _iCodeTye = Km_ConverHelper.ToInt32("00" + row["bartype"].ToString());
                // The "00" prefix turns an empty bartype into "00", which converts to 0 and so
                // picks the default of 40.
                _iCodeTye = _iCodeTye == 0 ? 40 : _iCodeTye;//条码类型缺省值0是没有类型,39,40,EAN13,
                plu.BarCodel = _iCodeTye;
                // The special price is used only when SpecPrice is "1" and spec_price is nonzero;
                // otherwise sale_price is used. Prices become whole cents: 3.456 rounds to 3.46
                // and is multiplied to 346.
                if (row["spec_price"] == null || Km_ConverHelper.ToDecimal(row["spec_price"]) == 0 || Km_BalanceParm.SpecPrice != "1")
                {
                    plu.UnitPrice = Km_ConverHelper.ToInt32(Math.Round(Km_ConverHelper.ToDecimal(row["sale_price"]), 2) * 100);
                }
                else
                {
                    plu.UnitPrice = Km_ConverHelper.ToInt32(Math.Round(Km_ConverHelper.ToDecimal(row["spec_price"]), 2) * 100);
                }
                if (row["unit"] == null || row["unit"].ToString() == "")
                    plu.WeightUnit = Km_ConverHelper.ToInt32(4);//单位默认为4
                else
                    plu.WeightUnit = Km_ConverHelper.ToInt32(row["unit"]);
                // Here the department keeps the whole zero-padded partno, whereas Balance_Trans
                // keeps only its last two digits.
                plu.Deptment = Km_ConverHelper.ToInt32("00" + row["partno"].ToString());
                plu.Tare = row["tare"] == null ? 0 : Km_ConverHelper.ToDouble(row["tare"]);
                plu.ShlefTime = Km_ConverHelper.ToInt32("000" + row["valid_days"].ToString());
                plu.PackageType = Km_ConverHelper.ToInt32("0" + row["packtype"].ToString());
                plu.PackageWeight = Km_ConverHelper.ToDouble(row["packweight"]);
                plu.Tolerance = Km_ConverHelper.ToInt32("00" + row["packerror"].ToString());
                plu.Message1 = 0;
                pplues[0] = plu;
                // The 2500-character buffer receives one PLU rendered by the driver, and each
                // rendered line is appended to the output text.
                StringBuilder pluLine = new StringBuilder(2500);
                rtscalePLUToStr(pplues, pluLine);
                pluText.AppendLine(pluLine.ToString());
                index++;
            }
            // The file is written even when no row had auto_flag "1"; in that case the text passed
            // in is empty.
            Writefile(Km_BalanceParm.FileDir + "\\plu.txt", pluText.ToString());
            // The confirmation box appears only when AutoTrans, DWT_Trans and GD_Trans are all
            // off.
            if (Km_BalanceParm.AutoTrans != "1" && Km_BalanceParm.DWT_Trans != "1" && Km_BalanceParm.GD_Trans != "1")
            {
                System.Windows.Forms.MessageBox.Show("已经成功导出商品文件到" + DefaultPlu, "提示信息");
            }
            return true;
        }

        /// <summary>
        /// Transfer path. It returns -1 when the configuration or a required file is missing.
        /// Otherwise it returns 1 once every configured scale has been tried, even if some failed;
        /// per-scale outcomes are reported through BalanceResult and ListBalanceResult.
        /// </summary>
        public override int Balance_Trans(DataTable dt)
        {
            string lbmncPath = "", CFGFileName = "", RtscaleIP = "";
            string LFZK_FileName = "", rlsArea = "";
            Km_IniFile iniFile = new Km_IniFile(Km_BalanceParm.FileDir + "\\RLS1000.ini");
            lbmncPath = iniFile.ReadString("CONFIG", "容大RSL1000条码标签秤软件LBMNC安装路径", "");
            // This IP value only feeds the configuration check below; the scales actually
            // contacted come from Km_BalanceParm.ListIPAddress.
            RtscaleIP = iniFile.ReadString("CONFIG", "容大RSL1000条码标签秤IP地址", "0.0.0.0");
            // rls_area from balance.ini, defaulting to "1", decides whether item messages are
            // sent.
            rlsArea = iniFile.ReadStringByFile(Km_BalanceParm.FileDir + "\\balance.ini", "app_env", "rls_area", "1");
            long[] hotkeyTable;
            long[] allHotkeys;
            Int64 hotkeyCount, iCount, iTotalPage, iCurPage;
            int iAll = 0;
            BalanceResult = new Model.RespBalanceResult();
            if (lbmncPath == "" || RtscaleIP == "0.0.0.0")
            {
                Messages = ("LBMNC安装路径 或 容大RSL1000标签条码秤IP地址 配置错误!");
                ErrCollention(Messages);
                BalanceResult.Message = Messages;
                BalanceResult.Status = -1;
                ListBalanceResult(BalanceResult);
                return -1;
            }
            // Both the configuration file and the LFZK data file must be in FileDir, and their
            // paths are handed to the driver on every connect.
            CFGFileName = Km_BalanceParm.FileDir + "\\SYSTEM.CFG";
            LFZK_FileName = Km_BalanceParm.FileDir + "\\LFZK.DAT";
            if (!System.IO.File.Exists(Km_BalanceParm.FileDir + "\\RTSCALEDRV.DLL"))
            {
                Messages = Km_BalanceParm.FileDir + "\\RTSCALEDRV.DLL不存在系统请检查!";
                ErrCollention(Messages);
                BalanceResult.Message = Messages;
                BalanceResult.Status = -1;
                ListBalanceResult(BalanceResult);
                return -1;
            }
            if (!System.IO.File.Exists(CFGFileName))
            {
                Messages=(Km_BalanceParm.FileDir + "\\SYSTEM.CFG不存在系统请检查!");
                ErrCollention(Messages);
                BalanceResult.Message = Messages;
                BalanceResult.Status = -1;
                ListBalanceResult(BalanceResult);
                return -1;
            }
            if (!System.IO.File.Exists(LFZK_FileName))
            {
                Messages=("生鲜字库表文件LFZK.DAT不在目录!");
                ErrCollention(Messages);
                BalanceResult.Message = Messages;
                BalanceResult.Status = -1;
                ListBalanceResult(BalanceResult);
                return -1; ;
            }
            Int64 RetS;
            Int64 batchCount = 0;
            int msgindex = 0;
            string ip, sgetcode;
            int icodetype;
            List<plu_rts> plues = new List<plu_rts>() { };
            // This four-slot cluster buffer is reused for every scale and cleared before each
            // scale and after each group is sent.
            plu_rts[] pplues = new plu_rts[4];
            StringBuilder lfzkstr = new System.Text.StringBuilder(LFZK_FileName);
            StringBuilder cfgstr = new System.Text.StringBuilder(CFGFileName);
            // This fallback weight unit, for rows with an empty unit, is taken from the eighth
            // entry of DefalutSetValue.
            string defaultUnit = Km_BalanceParm.DefalutSetValue[7].strDisplay.ToString();
            for (int i = 0; i < Km_BalanceParm.ListIPAddress.Count; i++)
            {


                ip = Km_BalanceParm.ListIPAddress[i].IPAddress;
                // Only scales marked as chosen, and whose type label exactly matches this driver's
                // label, are contacted.
                if (Km_BalanceParm.ListIPAddress[i].IsChoose != "1")//如果没有被选中，则跳过这里的循环
                {
                    continue;
                }
                if (Km_BalanceParm.ListIPAddress[i].BalanceType != "1301:容大条码秤(RLS1000)")
                {
                    continue;
                }
               
               // A fresh result object is created per scale and registered before connecting,
               // carrying the scale IP and the table's total row count rather than the filtered
               // count.
               BalanceResult = new Model.RespBalanceResult();
               BalanceResult.Ip= Km_BalanceParm.ListIPAddress[i].IPAddress;
                BalanceResult.ItemCount = dt.Rows.Count.ToString();
                ListBalanceResult(BalanceResult);

                StringBuilder ipAddr = new StringBuilder(Km_BalanceParm.ListIPAddress[i].IPAddress);
               // The connection counts as failed if the driver returns a negative value or the IP
               // does not answer a ping. The driver connection is closed here only if it was
               // actually opened.
               RetS = rtscaleConnectEx(lfzkstr, cfgstr, ipAddr);
                bool pinip = PingIp(ip);
                Km_Log.WriteLog(LFZK_FileName + CFGFileName + "RT传称IP：" + Km_BalanceParm.ListIPAddress[i].IPAddress + "||结果：" + RetS.ToString());
                if (RetS < 0 || !pinip)
                {
                    Messages="连接秤" + ip + "失败!";
                    ErrCollention(Messages);
                    BalanceResult.Message = Messages;
                    BalanceResult.Status = -1;
                    ListBalanceResult(BalanceResult);
                    if (RetS >= 0) rtscaleDisConnectEx(ipAddr);
                    continue;
                }
                // Old messages on the scale are cleared before new ones are numbered from 1. A
                // failure here is recorded, but the transfer continues.
                RetS = rtscaleClearMessage();
                if (RetS < 0)
                {
                    Messages=("秤[" + ip + "]清除信息失败！");
                    ErrCollention(Messages);
                }

                Km_Log.WriteLog("IP:" + ip + "--清除Message结果：" + RetS.ToString());

                // Rows are narrowed by this scale's own filter settings, and an empty result jumps
                // straight to the disconnect step.
                DataRow[] drs = GetFilterRows(dt, Km_BalanceParm.ListIPAddress[i]);
                batchCount = 0;
                msgindex = 0;
                Array.Clear(pplues, 0, pplues.Length);
                if (drs.Length == 0)
                {
                    Messages=("秤" + ip + "传输失败!IP设置的过滤条件后没有可传输的数据!");
                    ErrCollention(Messages);
                    BalanceResult.Message = Messages;
                    BalanceResult.Status = -1;
                    ListBalanceResult(BalanceResult);
                    goto OverCon;
                }
                // The last filtered row marks the point where a full group of four can report
                // completion.
                DataRow lastrs = drs.Last();
                foreach (DataRow row in drs)
                {
                    string item_no = row["item_no"].ToString().Trim();
                    sgetcode = row["item_subno"].ToString().Trim();
                    // Rows with no item_no or item_subno, or whose auto_flag is not "1", are
                    // skipped and take no slot in the group.
                    if (item_no == "" || sgetcode == "")
                        continue;
                    if (row["auto_flag"].ToString() != "1")
                        continue;
                    plu_rts plu;
                    plu = new plu_rts();
                    plu.PluName = row["item_name"].ToString().Trim();
                    if (Km_ConverHelper.ToInt32(row["id"]) >= 1)
                    {
                        plu.Lfcode = Km_ConverHelper.ToInt32(row["id"]);
                    }
                    else
                    {
                        plu.Lfcode = Km_ConverHelper.ToInt32(("000000" + row["item_subno"].ToString()).Substring(("000000" + row["item_subno"].ToString()).Length - 6, 6));
                    }
                    plu.Code = Km_BalanceParm.SXM == "1" ? row["item_subno"].ToString().Trim() : row["id"].ToString();
                    icodetype = Km_ConverHelper.ToInt32("00" + row["bartype"].ToString());
                    icodetype = icodetype == 0 ? 40 : icodetype;//条码类型缺省值0是没有类型,39,40,EAN13,
                    plu.BarCodel = icodetype;
                    if (row["spec_price"] == null || Km_ConverHelper.ToDecimal(row["spec_price"]) == 0 || Km_BalanceParm.SpecPrice != "1")
                    {
                        plu.UnitPrice = Km_ConverHelper.ToInt32(Math.Round(Km_ConverHelper.ToDecimal(row["sale_price"]), 2) * 100);
                    }
                    else
                    {
                        plu.UnitPrice = Km_ConverHelper.ToInt32(Math.Round(Km_ConverHelper.ToDecimal(row["spec_price"]), 2) * 100);
                    }
                    if (row["unit"] == null || row["unit"].ToString() == "")
                        plu.WeightUnit = Km_ConverHelper.ToInt32(defaultUnit);
                    else
                        plu.WeightUnit = Km_ConverHelper.ToInt32(row["unit"]);
                    // Department, package type and tolerance keep only their last 2, 1 and 2
                    // digits. For example, partno "123" becomes "00123", then "23", and an empty
                    // partno becomes "00", which is 0.
                    plu.Deptment = Km_ConverHelper.ToInt32(("00" + row["partno"].ToString()).Substring(("00" + row["partno"].ToString()).Length - 2, 2));
                    plu.Tare = row["tare"] == null ? 0 : Km_ConverHelper.ToDouble(row["tare"]);
                    plu.ShlefTime = Km_ConverHelper.ToInt32("000" + row["valid_days"].ToString());
                    plu.PackageType = Km_ConverHelper.ToInt32(("0" + row["packtype"].ToString()).Substring(("0" + row["packtype"].ToString()).Length - 1, 1));
                    plu.PackageWeight = Km_ConverHelper.ToDouble(row["packweight"]);
                    plu.Tolerance = Km_ConverHelper.ToInt32(("00" + row["packerror"].ToString()).Substring(("00" + row["packerror"].ToString()).Length - 2, 2));

                    // With rls_area "1", a non-empty other2 is sent as message number msgindex (1
                    // to 255 per scale), and the PLU points at it through Message1. Once 255
                    // messages are used, later PLUs get Message1 = 0.
                    if (row["other2"].ToString() != "" && rlsArea== "1" && msgindex < 255)
                    {
                        msgindex++;
                        plu.Message1 = (byte)msgindex;
                        string msgtemp = row["other2"].ToString();
                        StringBuilder msgText = new StringBuilder(msgtemp);
                        RetS = rtscaleTransferMessage(msgindex, msgText, msgText.Length);
                        Km_Log.WriteLog("IP:" + ip + "--Message调用结果：" + RetS.ToString() + "--" + msgtemp);
                        if (RetS < 0)
                        {
                            Messages=("Message调用失败！");
                            ErrCollention(Messages);
                        }
                    }
                    else
                    {
                        plu.Message1 = 0;
                    }
                    // batchCount is both the number of filled slots and, after the increment, one
                    // past the slot just written; a group is sent when it reaches four.
                    batchCount++;
                    plues.Add(plu);
                    pplues[batchCount - 1] = plu;

                    if (batchCount == 4)
                    {
                        // A failed group stops this scale immediately, so later rows and hotkeys
                        // are not sent, but the connection is still closed.
                        RetS = rtscaleTransferPLUCluster(pplues);
                        if (RetS < 0)
                        {
                            Messages=(ip + "传秤失败，本次下传失败PLU组中第一个商品PLU为[" + pplues[0].PluName + "] !");
                            ErrCollention(Messages);
                            BalanceResult.Message = Messages;
                            BalanceResult.Status = -1;
                            ListBalanceResult(BalanceResult);
                            goto OverCon;
                        }
                        // Completion is reported here only when a full group ends on the last
                        // filtered row; otherwise the trailing send below reports it.
                        if (lastrs == row)
                        {
                            Messages = (string.Format("容大条码秤(RLS1000){0} 传输完成", ip));
                            ErrCollention(Messages);
                            BalanceResult.Message = Messages;
                            BalanceResult.Status = 1;
                            ListBalanceResult(BalanceResult);
                        }
                        Km_Log.WriteLog(ip + "传秤成功！" + pplues[0].PluName);
                        plues = new List<plu_rts>() { };
                        batchCount = 0;
                        // Clearing after each send leaves zeroed records in the unused slots of a
                        // trailing partial group.
                        Array.Clear(pplues, 0, pplues.Length);
                    }
                }
                // Sends the remaining one to three records; for example, 10 eligible rows go out
                // as groups of 4, 4 and 2, the last with two empty slots.
                if (batchCount > 0)
                {
                    RetS = rtscaleTransferPLUCluster(pplues);
                    if (RetS < 0)
                    {
                        Messages=(ip + "传秤失败，本次下传失败PLU组中第一个商品PLU为[" + pplues[0].PluName + "] !");
                        ErrCollention(Messages);
                        BalanceResult.Message = Messages;
                        BalanceResult.Status = -1;
                        ListBalanceResult(BalanceResult);
                        goto OverCon;
                    }
                    Messages = (string.Format("容大条码秤(RLS1000){0} 传输完成", ip));
                    ErrCollention(Messages);
                    BalanceResult.Message = Messages;
                    BalanceResult.Status = 1;
                    ListBalanceResult(BalanceResult);
                    Km_Log.WriteLog(ip + "传秤成功！" + pplues[0].PluName);
                }

                // Hotkeys are built from every row of the table, not just the filtered rows, in
                // flow_id order. Each key is flow_id when it is at least 1, otherwise the last six
                // digits of item_subno.
                if (Km_BalanceParm.HotKey == "YES")
                {

                    Int32 n = 0; ;
                    System.Data.DataView dv;
                    dv = dt.DefaultView;
                    // Setting Sort on DefaultView changes the view shared by dt, and the view is
                    // left sorted by item_no afterwards.
                    dv.Sort = "flow_id ASC";
                    dv.ToTable();

                    allHotkeys = new Int64[dt.Rows.Count];
                    hotkeyTable = allHotkeys;
                    foreach (DataRowView row in dv)
                    {
                        if (n < dt.Rows.Count)
                        {
                            if (Km_ConverHelper.ToInt32(row["flow_id"]) >= 1)
                            {
                                hotkeyTable[n] = Km_ConverHelper.ToInt32(row["flow_id"]);
                            }
                            else
                            {
                                sgetcode = "000000" + row["item_subno"].ToString();
                                hotkeyTable[n] = Km_ConverHelper.ToInt32(sgetcode.Substring(sgetcode.Length - 6));
                            }
                            n++;
                        }
                    }
                    dv.Sort = "item_no ASC";
                    dv.ToTable();
                    hotkeyCount = allHotkeys.Length;
                    // allHotkeys keeps the full list, while hotkeyTable becomes an 84-slot page
                    // buffer. hotkeyCount/84.00 is rounded up and capped at 3 pages (0 to 2), so
                    // 200 keys go out as pages of 84, 84 and 32, with unused slots zeroed.
                    hotkeyTable = new Int64[84];
                    iTotalPage = Convert.ToInt32(Math.Ceiling(Convert.ToDecimal(hotkeyCount / 84.00)));
                    if (iTotalPage > 3) iTotalPage = 3;
                    for (iCurPage = 1; iCurPage <= iTotalPage; iCurPage++)
                    {
                        Array.Clear(hotkeyTable, 0, hotkeyTable.Length);
                        if (iCurPage == 1)
                        {
                            if (hotkeyCount <= 84) iCount = hotkeyCount; else iCount = 84;
                            for (iAll = 0; iAll < iCount; iAll++) { hotkeyTable[iAll] = allHotkeys[iAll]; }
                            RetS = rtscaleTransferHotkey(hotkeyTable, 0);
                            if (RetS < 0) { Messages=(ip + "热键第0页传输失败!"); ErrCollention(Messages); }
                        }
                        if (iCurPage == 2)
                        {
                            if (hotkeyCount <= 168) iCount = hotkeyCount - 84; else iCount = 84;
                            for (iAll = 0; iAll < iCount; iAll++) { hotkeyTable[iAll] = allHotkeys[iAll + 84]; }
                            RetS = rtscaleTransferHotkey(hotkeyTable, 1);
                            if (RetS < 0) { Messages = (ip + "热键第1页传输失败!"); ErrCollention(Messages); };
                        }
                        if (iCurPage == 3)
                        {
                            // The third page takes at most 56 keys, so no more than 224 keys are
                            // sent in total. A failed page is recorded, and the remaining pages
                            // still go out.
                            if (hotkeyCount <= 224) iCount = hotkeyCount - 168; else iCount = 56;
                            for (iAll = 0; iAll < iCount; iAll++) { hotkeyTable[iAll] = allHotkeys[iAll + 168]; }
                            RetS = rtscaleTransferHotkey(hotkeyTable, 2);
                            if (RetS < 0) { Messages = (ip + "热键第2页传输失败!"); ErrCollention(Messages); }
                        }

                    }
                }


            // Reached both by the goto jumps and by normal completion, so the driver connection is
            // closed for every scale that got past the connect check.
            OverCon:
                rtscaleDisConnectEx(ipAddr);

            }
            return 1;

        }
    }
}
