/*
 * Pushes product data to barcode scales through the native driver MBLSDRV.dll, and keeps the list
 * of scale IPs in an ini file. GetIpByIniFile makes sure the ini exists, reads numbered sections
 * into IPModle entries and rewrites the CONFIG list of chosen IPs. SetIpToIniFile rebuilds the
 * same file from an edited list. Balance_Trans checks for the DLL and a non-empty CONFIG list,
 * then visits each chosen scale of this type in Km_BalanceParm.ListIPAddress. For each one it
 * connects, turns the filtered DataTable rows into fixed-layout TPlu records sent four at a time,
 * optionally sends the hotkey table and ingredient texts, then disconnects. Each scale's outcome
 * is reported through BalanceResult and ListBalanceResult.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace km_balance_c.Km_Balance_All
{
    /// <summary>
    /// Scale driver for one scale type, built on Km_Balance_Class; all device work goes through the
    /// static P/Invoke entry points declared below.
    /// </summary>
    public class Km_BlsV2 : Km_Balance_Class
    {
        /// <summary>
        /// The text before '*' is the type label stored in each IPModle, and Balance_Trans filters
        /// chosen scales by exactly that label; the text after '*' matches this class name.
        /// </summary>
        public static string BalanceType = "2002:佰伦斯条码秤V2*Km_BlsV2";
        /// <summary>
        /// 连接条码电子秤
        /// </summary>
        /// <param name="IPAddr">电子秤IP</param>
        /// <returns>连接句柄,返回0为连接失败</returns>
        [System.Runtime.InteropServices.DllImport("MBLSDRV.dll", EntryPoint = "PMbsConnectEx", CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern IntPtr PMbsConnectEx([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray, SizeConst = 4)] byte[] IPAddr);

        /// <summary>
        /// 断开条码秤连接
        /// </summary>
        /// <param name="SocketHandle">句柄</param>
        /// <returns>无</returns>
        [System.Runtime.InteropServices.DllImport("MBLSDRV.dll", EntryPoint = "PMbsDisConnectEx", CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int PMbsDisConnectEx(IntPtr SocketHandle);

        /// <summary>
        /// 传送PLU集合
        /// </summary>
        /// <param name="SocketHandle">句柄</param>
        /// <param name="PPC"> 一次传四条</param>
        /// <returns> 大于0失败</returns>
        [System.Runtime.InteropServices.DllImport("MBLSDRV.dll", EntryPoint = "PMbsTransferPLUCluster", CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int PMbsTransferPLUCluster(IntPtr SocketHandle, TPlu[] PPC);

        /// <summary>
        /// 传送电子秤上的热键
        /// </summary>
        /// <param name="SocketHandle">句柄</param>
        /// <param name="HotkeyTable">热键表格集合</param>
        /// <returns> 大于0失败</returns>
        [System.Runtime.InteropServices.DllImport("MBLSDRV.dll", EntryPoint = "PMbsTransferHotkey", CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int PMbsTransferHotkey(IntPtr SocketHandle, int[] HotkeyTable);

        /// <summary>
        /// 清空电子秤 PLU 数据
        /// </summary>
        /// <param name="SocketHandle">句柄</param>
        /// <returns>大于0失败</returns>
        [System.Runtime.InteropServices.DllImport("MBLSDRV.dll", EntryPoint = "PMbsClearPLUData", CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int PMbsClearPLUData(IntPtr SocketHandle);

        /// <summary>
        /// 传送商品成分
        /// </summary>
        /// <param name="SocketHandle">句柄</param>
        /// <param name="LFCode">商品编码</param>
        /// <param name="PSMessage">商品成分</param>
        /// <returns>大于0失败</returns>
        [System.Runtime.InteropServices.DllImport("MBLSDRV.dll", EntryPoint = "PMbsTransferSMessage", CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int PMbsTransferSMessage(IntPtr SocketHandle, int LFCode, TPRMessage[] PSMessage);

        /// <summary>
        /// 传送商品评语
        /// </summary>
        /// <param name="SocketHandle">句柄</param>
        /// <param name="LFCode">商品编码</param>
        /// <param name="PRMessage">商品评语</param>
        /// <returns>大于0失败</returns>
        [System.Runtime.InteropServices.DllImport("MBLSDRV.dll", EntryPoint = "PMbsTransferRMessage", CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int PMbsTransferRMessage(IntPtr SocketHandle, int LFCode, TPRMessage[] PRMessage);

        /// <summary>
        /// One fixed 60-byte text record; Pack = 1 keeps the native layout free of padding.
        /// Balance_Trans sends arrays of twenty of these and fills only the first.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
        public struct TPRMessage
        {
            /// <summary>
            /// Marshalled inline as exactly 60 bytes, so callers allocate a 60-byte array and copy
            /// at most 60 bytes of encoded text into it.
            /// </summary>
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 60)]
            public byte[] PRMessage;
        }

        /// <summary>
        /// 商品PLU建议
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
        public struct TPlu
        {
            /// <summary>
            /// 商品名称,最大30个中文字符（60个英文字母）
            /// </summary>
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 60)]
            public byte[] Name;
            /// <summary>
            /// 条码或节码,最大5个中文字符（10个英文字母）
            /// </summary>
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 10)]
            public byte[] Code;
            /// <summary>
            /// 商品编码
            /// </summary>
            public int LFCode;
            /// <summary>
            /// 条码类型
            /// <para> 0-PEANUT 5位电子称条码</para>
            /// <para> 1-EAN-13条码</para>
            /// <para> 2-GS1-128条码</para>
            /// <para> 3-标准25码条码</para>
            /// <para> 4-标准39码条码</para>
            /// <para> 5-NRL39码条码,新大陆条码, (SC166/100A使用)</para>
            /// <para> 6-HARDWARE对应的条码,</para>
            /// <para> 7-UPCA/E条码</para>
            /// <para> 8-ITF条码</para>
            /// <para> 9-CODE128条码,非标</para>
            /// </summary>
            public int BarCode;
            /// <summary>
            /// 单价
            /// 单位分
            /// </summary>
            public int UnitPrice;
            /// <summary>
            /// 计重单位
            /// <para> 0:公斤</para>
            /// <para> 1：包</para>
            /// </summary>
            public int WeightUnit;
            /// <summary>
            /// 部门号
            /// </summary>
            public int Deptment;
            /// <summary>
            /// 自带皮重
            /// 单位克
            /// </summary>
            public int Tare;
            /// <summary>
            /// 保质期
            /// 单位天
            /// </summary>
            public int ShlefTime;
            /// <summary>
            /// 包装方式，O:否 1:是
            /// <para> Big：包装商品</para>
            /// </summary>
            public int PackageType;
            /// <summary>
            /// 包装重量，为0时使用系统重量
            /// </summary>
            public int PackageWeight;
            /// <summary>
            /// 商品限价
            /// </summary>
            public int Overprice;
            /// <summary>
            /// 称差，为0时使用系统称重公差设置
            /// </summary>
            public int Tolerance;
            /// <summary>
            /// 1号报文是否打印
            /// </summary>
            public byte Message1;
            /// <summary>
            /// 1号报文是否传送
            /// </summary>
            public byte Reserved;
            /// <summary>
            /// 托盘编号
            /// </summary>
            public byte Reserved1;
            /// <summary>
            /// 2号报文是否打印
            /// </summary>
            public byte Message2;
            /// <summary>
            /// 2号报文是否传送
            /// </summary>
            public byte Reserved2;
            /// <summary>
            /// 有无多个标第二标签
            /// </summary>
            public byte MultiLabel;
            /// <summary>
            /// 连打张数,在 PC 端设为 9，下位机则为 RePrint
            /// </summary>
            public int Rebate;
            /// <summary>
            /// GaiPrice,在 PC 端，打包不打折 GaiPrice=3
            /// </summary>
            public int Account;
        }

        /// <summary>
        /// 初始化默认IP文件配置,文件名等默认信息
        /// </summary>
        public override void IniDefaultStr()
        {
            // The ini path used by GetIpByIniFile, SetIpToIniFile and Balance_Trans; they read
            // DefaultIpFile, so it needs to be set here before they run.
            DefaultIpFile = Km_BalanceParm.FileDir + "\\BLSV2.ini";
            AllIpFile = "";
            DefaultPlu = "";
            DefaultMemo = "本型号为佰伦斯传秤V2版本，通过佰伦斯厂商提供的动态库传秤";
            DefaultNotes = "请将厂家提供的SDK文件[MBLSDRV.dll]放于程序目录下！";
        }
        /// <summary>
        /// 初始化类通过ini文件地址获取ip地址
        /// </summary>
        /// <returns></returns>
        public override List<IPModle> GetIpByIniFile()
        {
            // Built fresh on every call; entries appear in section-number order.
            List<IPModle> listIp = new List<IPModle>();
            // When the V2 ini does not exist yet, an older BLS.ini in the same folder is copied
            // over (overwrite allowed), so an earlier scale list carries over.
            if (!File.Exists(DefaultIpFile))
            {
                if (File.Exists(Km_BalanceParm.FileDir + "\\BLS.ini"))
                {
                    File.Copy(Km_BalanceParm.FileDir + "\\BLS.ini", DefaultIpFile, true);
                }
            }
            // The existence check below comes after the copy attempt, so defaults are written only
            // when neither file was there.
            Km_IniFile iniFile = new Km_IniFile(DefaultIpFile);
            if (!File.Exists(DefaultIpFile))
            {
                // Seeds two sample scales in sections 1 and 2, both marked chosen, with the CONFIG
                // list matching them.
                iniFile.WriteString("CONFIG", "IP地址", "192.168.252.123,192.168.252.124");
                iniFile.WriteString("CONFIG", "version", "1");
                iniFile.WriteString("1", "configs", "1");
                iniFile.WriteString("1", "IP", "192.168.252.123");
                iniFile.WriteString("2", "configs", "1");
                iniFile.WriteString("2", "IP", "192.168.252.124");
            }
            else
            {
                // An existing file with an IP list but no version key (read as "0") is only
                // stamped with version 1; its sections are left as they are.
                if (iniFile.ReadString("CONFIG", "version", "0") == "0" && iniFile.ReadString("CONFIG", "IP地址", "") != "")
                {
                    iniFile.WriteString("CONFIG", "version", "1");
                }
            }
            if (File.Exists(DefaultIpFile))
            {
                // Sections "1" to "200" are scanned; gaps are allowed because a section without an
                // IP is skipped, but a scale in section 201 or above is never read.
                int maxSection = 200;
                StringBuilder stringBuilder = new StringBuilder();
                for (int i = 1; i <= maxSection; i++)
                {
                    string ip = iniFile.ReadString(i.ToString(), "IP", "");
                    // A missing configs key reads as "0", so such a scale is listed but not
                    // chosen.
                    string configs = iniFile.ReadString(i.ToString(), "configs", "0");
                    if (!(ip == ""))
                    {
                        // BalanceType here is the prefix before '*', the same value Balance_Trans
                        // compares against when picking scales.
                        IPModle scale = new IPModle
                        {
                            IsChoose = configs,
                            IPAddress = ip,
                            BalanceName = i.ToString(),
                            BalanceType = BalanceType.Substring(0, BalanceType.IndexOf("*"))
                        };
                        GetIPMemo(scale);
                        listIp.Add(scale);
                        // Only chosen scales join the comma list; e.g. sections 1 and 3 chosen and
                        // 2 not gives "ip1,ip3".
                        if (configs == "1")
                        {
                            if (stringBuilder.ToString() == "")
                            {
                                stringBuilder.Append(ip);
                            }
                            else
                            {
                                stringBuilder.Append("," + ip);
                            }
                        }
                    }
                }
                // Written even when empty; an empty CONFIG list later makes Balance_Trans stop
                // with an IP configuration error.
                iniFile.WriteString("CONFIG", "IP地址", stringBuilder.ToString());
            }
            return listIp;
        }

        /// <summary>
        /// 保存IP信息到ini文件
        /// </summary>
        public override void SetIpToIniFile(List<IPModle> ipList)
        {
            // A null or empty list just removes the file; File.Delete does not throw when the file
            // is already gone. The next GetIpByIniFile call then rebuilds it from BLS.ini or the
            // defaults.
            if (ipList == null || ipList.Count == 0)
            {
                File.Delete(DefaultIpFile);
                return;
            }
            // Deleting first drops stale sections, so a shorter list leaves no old numbered
            // sections behind; sections are renumbered from 1 in list order.
            File.Delete(DefaultIpFile);
            Km_IniFile iniFile = new Km_IniFile(DefaultIpFile);
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < ipList.Count; i++)
            {
                IPModle scale = ipList[i];
                iniFile.WriteString((i + 1).ToString(), "configs", scale.IsChoose);
                iniFile.WriteString((i + 1).ToString(), "IP", scale.IPAddress);
                // PORT is saved per section, though GetIpByIniFile does not read it back.
                iniFile.WriteString((i + 1).ToString(), "PORT", scale.Port);
                SetIPMemo(scale);
                if (scale.IsChoose == "1")
                {
                    if (stringBuilder.ToString() == "")
                    {
                        stringBuilder.Append(scale.IPAddress);
                    }
                    else
                    {
                        stringBuilder.Append("," + scale.IPAddress);
                    }
                }
            }
            // Rebuilds the CONFIG list of chosen IPs in the same comma format GetIpByIniFile
            // produces.
            iniFile.WriteString("CONFIG", "IP地址", stringBuilder.ToString());
        }

        /// <summary>
        /// Returns -1 only when the DLL file, the CONFIG list or any chosen scale is missing.
        /// Otherwise it returns 1 even if every scale failed; per-scale outcomes go out through
        /// ListBalanceResult with Status -1 or 1.
        /// </summary>
        public override int Balance_Trans(System.Data.DataTable dt)
        {
            // Only checks that the driver file exists in the program folder; the DllImport methods
            // are not called until a scale is processed.
            string driverDll = Km_BalanceParm.FileDir + "\\MBLSDRV.dll";
            BalanceResult = new km_balance_c.Model.RespBalanceResult();
            if (!File.Exists(driverDll))
            {
                Messages = "缺失传秤关键文件 " + driverDll;
                this.ErrCollention(Messages);
                BalanceResult.Message = Messages;
                BalanceResult.Status = -1;
                ListBalanceResult(BalanceResult);
                return -1;
            }
            Km_IniFile iniFile = new Km_IniFile(DefaultIpFile);
            // The CONFIG list only has to be present and non-empty; the scales actually used come
            // from Km_BalanceParm.ListIPAddress, not from this string.
            string chosenIps = iniFile.ReadString("CONFIG", "IP地址", "0.0.0.0");
            if (chosenIps == "" || chosenIps == "0.0.0.0")
            {
                Messages = "秤IP地址 配置错误!";
                this.ErrCollention(Messages);
                BalanceResult.Message = Messages;
                BalanceResult.Status = -1;
                ListBalanceResult(BalanceResult);
                return -1;
            }
            // Matching is on the exact label string, which must equal the prefix of BalanceType
            // before '*'.
            List<IPModle> chosenScales = Km_BalanceParm.ListIPAddress.Where(p => p.IsChoose == "1" && p.BalanceType == "2002:佰伦斯条码秤V2").ToList();
            if (chosenScales == null || chosenScales.Count == 0)
            {
                Messages = "未选择传秤IP信息!";
                this.ErrCollention(Messages);
                BalanceResult.Message = Messages;
                BalanceResult.Status = -1;
                ListBalanceResult(BalanceResult);
                return -1;
            }
            for (int i = 0; i < chosenScales.Count; i++)
            {
                string ipAddress = chosenScales[i].IPAddress;
                // A new result object per scale is reported once right away with IP and port, then
                // again when a failure or success message is set on it.
                BalanceResult = new km_balance_c.Model.RespBalanceResult();
                BalanceResult.Ip = ipAddress;
                BalanceResult.Port = chosenScales[i].Port;
                ListBalanceResult(BalanceResult);
                string[] ipParts = ipAddress.Split('.');
                if (ipParts.Length < 4)
                {
                    Messages = "佰伦斯条码秤:IP[" + ipAddress + "]格式不正确!";
                    this.ErrCollention(Messages);
                    BalanceResult.Message = Messages;
                    BalanceResult.Status = -1;
                    ListBalanceResult(BalanceResult);
                    continue;
                }
                IntPtr handle = PMbsConnectEx(new byte[4]
                {
                    Convert.ToByte(ipParts[0]),
                    Convert.ToByte(ipParts[1]),
                    Convert.ToByte(ipParts[2]),
                    Convert.ToByte(ipParts[3])
                });
                // The handle is read as an int, and zero or a negative value counts as a failed
                // connection; disconnect is still called on it.
                if ((int)handle <= 0)
                {
                    Messages = "佰伦斯条码秤:IP[" + ipAddress + "]连接失败!";
                    this.ErrCollention(Messages);
                    PMbsDisConnectEx(handle);
                    BalanceResult.Message = Messages;
                    BalanceResult.Status = -1;
                    ListBalanceResult(BalanceResult);
                    continue;
                }
                // When no rows match this scale, the else branch only disconnects, so no success
                // or failure message is added beyond the first report.
                DataRow[] filterRows = GetFilterRows(dt, chosenScales[i]);
                if (filterRows.Length != 0)
                {
                    // ItemCount counts every filtered row, including rows the checks below skip.
                    BalanceResult.ItemCount = filterRows.Length.ToString();
                    List<TPlu> cluster = new List<TPlu>();
                    // The hotkey table holds the first 240 PLU codes in send order, and unused
                    // slots stay 0. pluCount keeps counting past 240, so it is the total number of PLUs
                    // built.
                    int[] hotkeys = new int[240];
                    int pluCount = 0;
                    bool success = true;
                    foreach (DataRow dataRow in filterRows)
                    {
                        // Only rows with auto_flag "1" and non-empty item_no and item_subno become
                        // PLUs; the ingredient pass below uses the same test so both cover the
                        // same rows.
                        if (!(dataRow["auto_flag"].ToString() != "1") && !(dataRow["item_no"].ToString() == "") && !(dataRow["item_subno"].ToString() == ""))
                        {
                            TPlu item = default(TPlu);
                            item.Name = new byte[60];
                            // FullName "1" selects the full name, otherwise the short name is
                            // sent.
                            string name = ((Km_BalanceParm.FullName == "1") ? dataRow["item_name"].ToString() : dataRow["item_subname"].ToString());
                            // Text is encoded with Encoding.Default and cut at 60 bytes; e.g. 35
                            // two-byte characters give 70 bytes and only the first 60 are kept,
                            // which can split a multi-byte character.
                            byte[] nameBytes = Encoding.Default.GetBytes(name);
                            Array.Copy(nameBytes, 0, item.Name, 0, Math.Min(nameBytes.Length, 60));
                            string code = "";
                            // SXM "1" puts item_subno in the code field; otherwise the row id is
                            // used, also cut to 10 bytes.
                            if (Km_BalanceParm.SXM == "1")
                            {
                                code = dataRow["item_subno"].ToString();
                            }
                            else
                            {
                                code = dataRow["id"].ToString();
                            }
                            item.Code = new byte[10];
                            byte[] codeBytes = Encoding.Default.GetBytes(code);
                            Array.Copy(codeBytes, 0, item.Code, 0, Math.Min(codeBytes.Length, 10));
                            // Pads to six characters and keeps the first six: "123" becomes
                            // "000123" and 123, while "12345678" becomes 123456. The ingredient
                            // call repeats this so both refer to the same number.
                            item.LFCode = Km_ConverHelper.ToInt32(dataRow["item_subno"].ToString().PadLeft(6, '0').Substring(0, 6));
                            // The bar type is taken from the first two characters after padding,
                            // so "1" becomes "01" and 1.
                            item.BarCode = Km_ConverHelper.ToInt32(dataRow["bartype"].ToString().PadLeft(2, '0').Substring(0, 2));
                            // The special price is used only when SpecPrice is "1" and the price
                            // is non-zero. Either price is rounded to two decimals and scaled to
                            // cents: 12.345 rounds to 12.34 (decimal Math.Round rounds halves to
                            // even) and becomes 1234.
                            if (dataRow["spec_price"] == null || Km_ConverHelper.ToDecimal(dataRow["spec_price"]) == 0m || Km_BalanceParm.SpecPrice != "1")
                            {
                                item.UnitPrice = Km_ConverHelper.ToInt32(Math.Round(Km_ConverHelper.ToDecimal(dataRow["sale_price"]), 2) * 100m);
                            }
                            else
                            {
                                item.UnitPrice = Km_ConverHelper.ToInt32(Math.Round(Km_ConverHelper.ToDecimal(dataRow["spec_price"]), 2) * 100m);
                            }
                            // weighing "1" maps to 0 (weighed by kilogram); any other value maps
                            // to 1 (sold by pack).
                            if (dataRow["weighing"].ToString() == "1")
                            {
                                item.WeightUnit = 0;
                            }
                            else
                            {
                                item.WeightUnit = 1;
                            }
                            item.Deptment = Km_ConverHelper.ToInt(dataRow["partno"]);
                            // Tare, pack weight and tolerance share the same scaling: round to two
                            // decimals and multiply by 100, so 0.05 becomes 5.
                            item.Tare = Km_ConverHelper.ToInt(Math.Round(Km_ConverHelper.ToDouble(dataRow["tare"]), 2) * 100.0);
                            // Shelf life keeps the first three characters after padding: "7"
                            // becomes "007" and 7, and "1234" becomes 123.
                            item.ShlefTime = Km_ConverHelper.ToInt(dataRow["valid_days"].ToString().PadLeft(3, '0').Substring(0, 3));
                            // Only the first character of packtype is used; an empty value pads to
                            // "0".
                            item.PackageType = Km_ConverHelper.ToInt(dataRow["packtype"].ToString().PadLeft(1, '0').Substring(0, 1));
                            item.PackageWeight = Km_ConverHelper.ToInt32(Math.Round(Km_ConverHelper.ToDouble(dataRow["packweight"]), 2) * 100.0);
                            // Limit price, message flags, label options and the reprint and
                            // account fields are always sent as zero.
                            item.Overprice = 0;
                            item.Tolerance = Km_ConverHelper.ToInt32(Math.Round(Km_ConverHelper.ToDouble(dataRow["packerror"]), 2) * 100.0);
                            item.Message1 = 0;
                            item.Reserved = 0;
                            item.Reserved1 = 0;
                            item.Message2 = 0;
                            item.Reserved2 = 0;
                            item.MultiLabel = 0;
                            item.Rebate = 0;
                            item.Account = 0;
                            cluster.Add(item);
                            // The hotkey table takes the first 240 PLU codes in send order, and
                            // unused slots stay 0. pluCount keeps counting past 240, so it is the
                            // total number of PLUs built.
                            if (pluCount < 240)
                            {
                                hotkeys[pluCount] = item.LFCode;
                            }
                            pluCount++;
                            // The driver takes PLUs in clusters of four. A failed cluster closes
                            // the connection, and success = false skips the tail, hotkeys,
                            // ingredients and the success report for this scale.
                            if (cluster.Count >= 4)
                            {
                                if (PMbsTransferPLUCluster(handle, cluster.ToArray()) > 0)
                                {
                                    Messages = $"IP{ipAddress}商品{cluster[0].LFCode}传输PLU信息失败";
                                    this.ErrCollention(Messages);
                                    PMbsDisConnectEx(handle);
                                    success = false;
                                    BalanceResult.Message = Messages;
                                    BalanceResult.Status = -1;
                                    ListBalanceResult(BalanceResult);
                                    break;
                                }
                                cluster.Clear();
                            }
                        }
                    }
                    // Reached after all full clusters went out; a failed full cluster has already
                    // closed the connection and reported.
                    if (success)
                    {
                        if (cluster.Count > 0)
                        {
                            // The last one to three PLUs go into a four-slot array and the spare
                            // slots stay default structs; e.g. ten PLUs send two full clusters,
                            // then one holding two PLUs and two empty entries.
                            TPlu[] lastCluster = new TPlu[4];
                            int slot = 0;
                            foreach (TPlu plu in cluster)
                            {
                                lastCluster[slot] = plu;
                                slot++;
                            }
                            if (PMbsTransferPLUCluster(handle, lastCluster) > 0)
                            {
                                Messages = $"IP{ipAddress}商品{cluster[0].LFCode}传输PLU信息失败";
                                this.ErrCollention(Messages);
                                PMbsDisConnectEx(handle);
                                BalanceResult.Message = Messages;
                                BalanceResult.Status = -1;
                                ListBalanceResult(BalanceResult);
                                // A failed final cluster moves on to the next scale, skipping
                                // hotkeys, ingredients and the success message.
                                continue;
                            }
                        }
                        // The hotkey table is sent only when at least one PLU was built and HotKey
                        // is "YES"; through short-circuit evaluation the driver call is skipped
                        // otherwise.
                        if (pluCount > 0 && Km_BalanceParm.HotKey == "YES" && PMbsTransferHotkey(handle, hotkeys) > 0)
                        {
                            Messages = $"IP{ipAddress}传输热键信息失败";
                            this.ErrCollention(Messages);
                            PMbsDisConnectEx(handle);
                            BalanceResult.Message = Messages;
                            BalanceResult.Status = -1;
                            ListBalanceResult(BalanceResult);
                            continue;
                        }
                        // A second pass sends ingredients only when the table has an
                        // item_component column and the text is not blank, cut to 60 bytes in slot
                        // 0 of a twenty-entry array.
                        foreach (DataRow dataRow in filterRows)
                        {
                            if (!(dataRow["auto_flag"].ToString() != "1") && !(dataRow["item_no"].ToString() == "") && !(dataRow["item_subno"].ToString() == "") && dt.Columns.Contains("item_component"))
                            {
                                string component = dataRow["item_component"].ToString();
                                if (!string.IsNullOrWhiteSpace(component))
                                {
                                    Km_Log.WriteLog($"商品编码{dataRow["item_no"].ToString()}传成分{component}");
                                    TPRMessage componentMessage = default(TPRMessage);
                                    TPRMessage[] componentMessages = new TPRMessage[20];
                                    componentMessage.PRMessage = new byte[60];
                                    byte[] componentBytes = Encoding.Default.GetBytes(component);
                                    Array.Copy(componentBytes, 0, componentMessage.PRMessage, 0, (componentBytes.Length <= 60) ? componentBytes.Length : 60);
                                    componentMessages[0] = componentMessage;
                                    if (PMbsTransferSMessage(handle, Km_ConverHelper.ToInt32(dataRow["item_subno"].ToString().PadLeft(6, '0').Substring(0, 6)), componentMessages) > 0)
                                    {
                                        Messages = $"IP{ipAddress}商品编码{dataRow["item_no"].ToString()}传成分{component}";
                                        this.ErrCollention(Messages);
                                        PMbsDisConnectEx(handle);
                                        // Clearing success stops the pass and suppresses the
                                        // success message below; the connection is already closed.
                                        success = false;
                                        BalanceResult.Message = Messages;
                                        BalanceResult.Status = -1;
                                        ListBalanceResult(BalanceResult);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // Reaching here with success still true means every cluster, the optional
                    // hotkeys and every ingredient call returned a value of zero or less.
                    if (success)
                    {
                        PMbsDisConnectEx(handle);
                        Messages = $"IP{ipAddress}传秤成功！";
                        this.ErrCollention(Messages);
                        BalanceResult.Message = Messages;
                        BalanceResult.Status = 1;
                        ListBalanceResult(BalanceResult);
                    }
                }
                else
                {
                    PMbsDisConnectEx(handle);
                }
            }
            // The per-scale results are already recorded, so this return does not say whether any
            // scale succeeded.
            return 1;
        }


    }
}
