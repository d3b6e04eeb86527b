/*
 * Sends item (PLU) data to networked scales through an external communication program that swaps
 * plain-text files in its install folder. Scale entries live in an INI file that GetIpByIniFile
 * reads and SetIpToIniFile rewrites. For each chosen scale of this type, Balance_Trans writes
 * DIBCTRL.TXT with SetCtrl and probes the link with TestCommunication. It then appends fixed-width
 * L2, L3 and optional L4 records to one shared buffer. The buffer goes to tx.txt and SendData
 * sends it once, with CtrlDibalcom driving the program by single-letter commands in ctrl.txt.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace km_balance_c.Km_Balance_All
{


    /*电子秤物理接口IP配置
     * 称号:自定义电子秤物理编号 
     * 秤号:自定义电子秤内部编号，如不需要使用，请赋值"00"
    */



    /*电子秤商品数据资料Pludata 
     * L2对应KM_Balance_Export 秤商品资料L2
     * 全部英文字符串长度为24，中文字符串长度为12
     * "秤名称sname"将两边的数据进行了交换
    */

    /*
     * 电子秤下传plu数据内容范例：
     * 与原厂数据不符，请参照Km_Balance_Export中秤商品资料相应字段值
     * 00L2002625610024000000000000000000000000000000000000020000000000000000000000000000000000000000
     * 00L3002625600000099999900020000000000000000000000000000000000000000000000000000000000000000000
     * 秤号：00，秤组号：L26，称号：00，商品编号：256，商品名：0024，商品名：00000000000000000000 
     * 单价：2000000000，称重类别：0（0为称重商品，1为计件商品）重 
     * 保质期类型：0（0为天数，1为日期）保质时间：999999，条码类型：00 000000，预留：0000
     */

    public class Km_Dibao0702 : Km_Balance_Class
    {

        /// <summary>
        /// Holds the type code and display name before '*' and the class name after it;
        /// GetIpByIniFile stores only the part before '*' in each IPModle, and Balance_Trans
        /// selects scales by that same text.
        /// </summary>
        public static string BalanceType = "0702:迪宝L系列电子秤*Km_Dibao0702";
        /// <summary>
        /// Counts PLU rows queued by Balance_Trans; SendData picks its polling interval from it and
        /// sets it back to 0 after a completed send.
        /// </summary>
        public static long NumberLine = 0;


        /// <summary>
        /// Blocks the calling thread for the given number of milliseconds; SendData uses it between
        /// reads of TX.TXT.
        /// </summary>
        [DllImport("KERNEL32.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void Sleep(Int32 DataType);


        /// <summary>
        /// Shows a waiting window with the given message text from the external library;
        /// Close_Wait_window hides it again.
        /// </summary>
        [DllImport("seinweb.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void Open_Wait_window(StringBuilder path,StringBuilder as_exe);

        [DllImport("seinweb.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void Close_Wait_window();
        #region 功能函数




        /// <summary>
        /// 默认设置
        /// </summary>
        public override void IniDefaultStr()
        {
            // GetIpByIniFile and SetIpToIniFile both use this path, so it has to be set before
            // they are called; Balance_Trans builds the same path itself.
            DefaultIpFile = Km_BalanceParm.FileDir + "\\DibalCOM_L.ini";
            AllIpFile = "";
            DefaultPlu = "";
            DefaultMemo = "本款秤支持直接传秤，配置文件 " + DefaultIpFile;
            DefaultNotes = "先安装好厂家提供的dibalcom程序，确保程序目录下存在SEINWEB.DLL，设置安装路径、多秤传输数和正确的IP地址即可";
        }

        /// <summary>
        /// 取ini文件存储的秤IP地址
        /// </summary>
        /// <returns></returns>
        public override List<IPModle> GetIpByIniFile()
        {
            Km_IniFile iniFile = new Km_IniFile(DefaultIpFile);
            Km_IniFile mainIniFile = new Km_IniFile(Km_BalanceParm.IniFileName);
            List<IPModle> lstIp = new List<IPModle>();
            // When the file is absent, a default is written first: a CONFIG section with the
            // install path, group 00 and a count of three, plus sections 1 to 3 holding scale
            // numbers 00 to 02, so a fresh install lists three scales.
            if (File.Exists(DefaultIpFile) == false)
            {
                iniFile.WriteString("CONFIG", "DibalCom安装路径", Km_BalanceParm.FileDir + "\\DibalCOM\\");
                iniFile.WriteString("CONFIG", "组号", "00");
                iniFile.WriteString("CONFIG", "多秤传输", "3");
                iniFile.WriteString("1", "秤号", "00");
                iniFile.WriteString("1", "迪宝秤IP地址", "192.168.252.158");
                iniFile.WriteString("2", "秤号", "01");
                iniFile.WriteString("2", "迪宝秤IP地址", "192.168.252.159");
                iniFile.WriteString("3", "秤号", "02");
                iniFile.WriteString("3", "迪宝秤IP地址", "192.168.252.160");
            }
            if (File.Exists(DefaultIpFile) == true)
            {

                // Sections are read as "1" up to the count stored in CONFIG; a missing count reads
                // as "0", so the loop never runs and an empty list is returned.
                int scaleCount = Km_ConverHelper.ToInt(iniFile.ReadString("CONFIG", "多秤传输", "0"));
                for (int i = 1; i <= scaleCount; i++)
                {
                    string ip = iniFile.ReadString(i.ToString(), "迪宝秤IP地址", "");
                    // configs is the selection flag and defaults to "1" (chosen); a section with
                    // an empty IP is skipped, but later sections keep their own numbers.
                    string configs = iniFile.ReadString(i.ToString(), "configs", "1");
                    if (ip == "") continue;
                    string balanceName = iniFile.ReadString(i.ToString(), "秤号", "");

                    IPModle ipmodle = new IPModle()
                    {
                        IsChoose = configs,
                        IPAddress = ip,
                        BalanceName = balanceName == "" ? i.ToString("00") : balanceName,
                        BalanceType = Km_Dibao0702.BalanceType.Substring(0, BalanceType.IndexOf("*"))
                    };
                    GetIPMemo(ipmodle);
                    lstIp.Add(ipmodle);
                }

            }
            return lstIp;
        }
        /// <summary>
        /// 将秤IP地址存储到ini文件
        /// </summary>
        /// <param name="ipList"></param>
        public override void SetIpToIniFile(List<IPModle> ipList)
        {
            // The file is deleted on both paths, so saving an empty list leaves no file and the
            // next GetIpByIniFile writes the three-scale default again; File.Delete does not throw
            // when the file is already missing.
            if (ipList == null || ipList.Count == 0)
            {
                File.Delete(DefaultIpFile);
                return;
            }
            File.Delete(DefaultIpFile);
            Km_IniFile iniFile = new Km_IniFile(DefaultIpFile);

            // The install path and group are written with their default values on every save,
            // replacing whatever the INI held before.
            iniFile.WriteString("CONFIG", "DibalCom安装路径", Km_BalanceParm.FileDir + "\\DibalCOM\\");
            iniFile.WriteString("CONFIG", "组号", "00");
            iniFile.WriteString("CONFIG", "多秤传输", ipList.Count.ToString());
            // Sections are renumbered 1..n in list order and the count above is n, which is
            // exactly what GetIpByIniFile reads back.
            for (int i = 0; i < ipList.Count; i++)
            {
                IPModle item = ipList[i];
                iniFile.WriteString((i + 1).ToString(), "秤号", item.BalanceName);
                iniFile.WriteString((i + 1).ToString(), "迪宝秤IP地址", item.IPAddress);
                iniFile.WriteString((i + 1).ToString(), "configs", item.IsChoose);
                SetIPMemo(item);
            }
        }


        /// <summary>
        /// 电子秤数据传输
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        #region 电子秤数据传输及其他函数
        public override int Balance_Trans(DataTable dt)
        {


            // Reads the same INI as GetIpByIniFile; the install path gets a trailing backslash so
            // file names can be appended to it directly.
            Km_IniFile iniFile = new Km_IniFile(Km_BalanceParm.FileDir + "\\DibalCOM_L.ini");
            string syspath = iniFile.ReadString("CONFIG", "DibalCom安装路径", Km_BalanceParm.FileDir + "\\DibalCOM\\");
            if (!syspath.EndsWith("\\"))
            {
                syspath += "\\";
            }
            string groupStr = iniFile.ReadString("CONFIG", "组号", "00");
            StringBuilder SB = new StringBuilder();
            // The program and its tx.txt and rx.txt files must all be present in the install
            // folder before anything is sent; a missing one ends the call with -1.
            if (File.Exists(syspath + "dibalcom.exe") == false)
            {
                Messages = "0702:迪宝L系列电子秤dibalcom路径不正确,dibalcom.exe不存在!!";
                ErrCollention(Messages);
                return -1;
            }
            if (File.Exists(syspath + "tx.txt") == false)
            {
                Messages = "0702:迪宝L系列电子秤dibalcom路径不正确,tx.txt不存在!!";
                ErrCollention(Messages);
                return -1;
            }
            if (File.Exists(syspath + "rx.txt") == false)
            {
                Messages = "0702:迪宝L系列电子秤dibalcom路径不正确,tx.txt不存在!!";
                ErrCollention(Messages);
                return -1;
            }

            // Records for all selected scales go into one buffer, which is written to tx.txt and
            // sent once after the loop; DIBCTRL.TXT names every scale that answered, so that send
            // reaches each of them.
            string ctrlScales = "";
            // Only entries marked chosen and tagged with this class's type are handled; all others
            // are passed over.
            for (int k = 0; k < Km_BalanceParm.ListIPAddress.Count; k++)
            {
                //逐台传输
                if (Km_BalanceParm.ListIPAddress[k].IsChoose != "1") continue;
                if (Km_BalanceParm.ListIPAddress[k].BalanceType != "0702:迪宝L系列电子秤") continue;

                // The program is launched minimized for every handled scale, before that scale's
                // control file is written.
                RunExeByProcess(syspath + "dibalcom.exe", "min");

                DataRow[] rows = base.GetFilterRows(dt, Km_BalanceParm.ListIPAddress[k]);
                string scaleNo = Km_BalanceParm.ListIPAddress[k].BalanceName;

                //程序控制文件写入，写入序号，和IP地址
                SetCtrl(syspath + "DIBCTRL.TXT", "", scaleNo, Km_BalanceParm.ListIPAddress[k].IPAddress.ToString());
                // SetCtrl writes only the current scale's -d line; appending ctrlScales adds the
                // -d line of each earlier scale that passed the probe. The file left by the last
                // handled scale therefore names that scale plus every earlier one that answered.
                File.AppendAllText(syspath + "DIBCTRL.TXT", ctrlScales);

                //小窗口显示等待
                Open_Wait_window(new StringBuilder(""), new StringBuilder("正在写入数据......."));

                //检查与秤的通讯，检查LX号称是否连通
                if (TestCommunication(syspath, scaleNo) != "0")
                {
                    // A scale that fails the probe is reported and skipped: it gets no records and
                    // no ctrlScales entry, and the loop moves on to the next scale.
                    Messages = "0702:迪宝L系列电子秤" + Km_BalanceParm.ListIPAddress[k].IPAddress.ToString() + "连接不成功！";
                    ErrCollention(Messages);
                    Close_Wait_window();
                    continue;
                }
                // Same form as the last line SetCtrl writes: scale number 01 adds "-d 01#"
                // followed by its IP, ":3000" and CRLF.
                ctrlScales += "-d " + scaleNo + "#" + Km_BalanceParm.ListIPAddress[k].IPAddress.ToString() + ":3000\r\n";

                //关闭windows回写功能
                CtrlDibalcom(syspath, "S");
                //清空TX.TXT文件
                Writefile(syspath + "tx.txt", "");

                //逐笔获取PLU下传数据
                foreach (DataRow drow in rows)
                {
                    // Only rows with auto_flag "1" are sent; each one raises NumberLine, which
                    // later sets SendData's polling interval.
                    if (drow["auto_flag"].ToString() != "1") continue;
                    NumberLine++;
                    string itemName, price;


                    //商品编号(对象为JX)
                    string pluID = drow["item_subno"].ToString();
                    // pluID is always 6 characters: "256" becomes "000256". Longer ids keep only
                    // their first 6 characters, so "1234567" becomes "123456".
                    if (pluID.Length > 6)
                    {
                        pluID = pluID.Substring(0, 6);
                    }
                    else
                    {
                        pluID = pluID.PadLeft(6, '0');
                    }

                    // flow_id becomes a three-character label code: 5 gives "005", while 1234
                    // gives "1234" and is cut to "123".
                    string labletype = Km_ConverHelper.ToInt64(drow["flow_id"].ToString()).ToString("000").Substring(0, 3);
                    //商品名称
                    if (Km_BalanceParm.FullName == "1")
                    {
                        itemName = drow["item_name"].ToString();
                    }
                    else
                    {
                        itemName = drow["item_subname"].ToString();
                    }

                    //判断是否使用促销价
                    if (drow["spec_price"] == null || Km_ConverHelper.ToDecimal(drow["spec_price"]) == 0
                            || Km_BalanceParm.SpecPrice != "1")
                    {
                        // The price is sent in hundredths with no decimal point: 12.5 becomes
                        // "1250". Math.Round on decimal rounds halves to even, so 12.345 becomes
                        // 12.34 and then "1234".
                        price = (Math.Round(Km_ConverHelper.ToDecimal(drow["sale_price"]), 2) * 100).ToString("#######0");
                    }
                    else
                    {
                        price = (Math.Round(Km_ConverHelper.ToDecimal(drow["spec_price"]), 2) * 100).ToString("#######0");
                    }

                    // The limit is compared with the hundredths value, so any price of 100.00 or
                    // more ("10000") is sent as "0", while 99.99 ("9999") still passes.
                    if (Convert.ToDouble(price) > 9999.99)
                    {
                        price = "0";
                    }
                    //影响价格
                    int affectprice = 1;
                    //包装（皮）重量
                    double d_tare = Km_ConverHelper.ToDouble(drow["tare"]);

                    //条形码类型
                    int _barcode = 0;

                    // The three remark fields become optional L4 records further down.
                    string _other1 = drow["other1"].ToString();
                    string _other2 = drow["other2"].ToString();
                    string _other3 = drow["other3"].ToString();

                    /* 中英文自动分割
                    * 长度判断按照6位计算，不定位，之前因为缺少英文分组
                    * 此处由于自动判断中英文后，不适合强行固定字符长度的模式，
                    * 转为使用比较理想的补足空格的方式。
                    * */

                    itemName = ChinaString(itemName);

                    // Length is counted in converted characters, not bytes; the name always ends
                    // up exactly 24 characters long.
                    if (itemName.Length > 24)
                    {
                        itemName = itemName.Substring(0, 24);
                    }
                    else
                    {
                        itemName = itemName.PadRight(24, ' ');
                    }
                    // Records for every scale share SB and are told apart only by this leading
                    // scale number; each L2 line ends with CRLF.
                    SB.Append(scaleNo);
                    SB.Append("L2" + groupStr + "A");               // 秤号+秤组号+L2+固定字段
                    SB.Append(pluID);                               // 商品编号
                    SB.Append(labletype);                               // 标签码
                    SB.Append(itemName);                               // 中文商品名,代码中自动截取12个中文字符
                    SB.Append("".PadLeft(24, ' '));                               // 英文商品名
                    SB.Append("000000000000000000000000");          // 单价2
                    SB.Append(price);                               // 单价1,4位小数点
                    SB.Append("000000");                            // Mini价格
                    SB.Append("0".PadLeft(34, '0'));
                    SB.Append("\r\n");

                    // 参数资料
                    SB.Append(scaleNo);
                    // The L3 record for the same PLU carries the weighing mode, shelf life, tare
                    // and label settings.
                    SB.Append("L3" + groupStr);                        // 秤号+秤组号＋L3+固定字段
                    SB.Append(pluID);                               // 商品编号
                    SB.Append(drow["weighing"].ToString() == "1" ? "0" : "1"); // 称重类型:0->称重  1->计件
                    // valid_days is written as six digits: 7 gives "000007".
                    SB.Append(Km_ConverHelper.ToInt64(drow["valid_days"]).ToString("000000"));    // 保质期（天）dibao的默认是不识别百秤的日期类型的，此处无日期字段
                    SB.Append(affectprice.ToString("000000"));      // 影响价格
                    // Tare is converted to thousandths and formatted as five digits: 0.5 gives
                    // "00500", and 0.015 gives 15, written "00015".
                    SB.Append((d_tare * 1000).ToString("00000"));   // 包装（皮）重量
                    SB.Append("0000");                              // 价格标签 (3000 默认，为了兼容不同宽度的标签纸)
                    SB.Append("0000");                              // 价格标签 (1000 固定)
                    SB.Append((_barcode).ToString("0000"));         // 条码类型
                    SB.Append("00");                                // 递增次数
                    SB.Append("0".PadLeft(128, '0'));                //  预留
                    SB.Append("\r\n");
                    //备注1
                    if (_other1.Length > 2)
                    {
                        // A remark is sent only when longer than two characters. It is converted
                        // like the name, cut or padded to 48 characters, and sent as an L4 record
                        // whose digit after the PLU (1, 2 or 3) says which remark it is.
                        _other1 = ChinaString(_other1);
                        if (_other1.Length > 48)
                        {
                            _other1 = _other1.Substring(0, 48);
                        }
                        else
                        {
                            _other1 = _other1.PadRight(48, ' ');
                        }
                        SB.Append(scaleNo);
                        SB.Append("L4" + groupStr);                        // 秤号+秤组号＋L4+固定字段
                        SB.Append(pluID);                               // 商品编号
                        SB.Append("1");                                 // 内码
                        SB.Append(_other1);                             // 中文商品名,代码中自动截取24个中文字符
                        SB.Append("".PadRight(128, '0'));    //  预留
                        SB.Append("\r\n");
                    }

                    //备注2
                    if (_other2.Length > 2)
                    {
                        // Same handling as remark 1, sent with index 2.
                        _other2 = ChinaString(_other2);
                        if (_other2.Length > 48)
                        {
                            _other2 = _other2.Substring(0, 48);
                        }
                        else
                        {
                            _other2 = _other2.PadRight(48, ' ');
                        }
                        SB.Append(scaleNo);
                        SB.Append("L4" + groupStr);                        // 秤号+秤组号＋L4+固定字段
                        SB.Append(pluID);                               // 商品编号
                        SB.Append("2");                                 // 内码
                        SB.Append(_other2);                             // 中文商品名,代码中自动截取24个中文字符
                        SB.Append("".PadRight(128, '0'));    //  预留
                        SB.Append("\r\n");
                    }

                    //备注3
                    if (_other3.Length > 2)
                    {
                        // Same handling as remark 1, sent with index 3.
                        _other3 = ChinaString(_other3);
                        if (_other3.Length > 48)
                        {
                            _other3 = _other3.Substring(0, 48);
                        }
                        else
                        {
                            _other3 = _other3.PadRight(48, ' ');
                        }
                        SB.Append(scaleNo);
                        SB.Append("L4" + groupStr);                        // 秤号+秤组号＋L4+固定字段
                        SB.Append(pluID);                               // 商品编号
                        SB.Append("3");                                 // 内码
                        SB.Append(_other3);                             // 中文商品名,代码中自动截取24个中文字符
                        SB.Append("".PadRight(128, '0'));    //  预留
                        SB.Append("\r\n");
                    }
                }
                // Closes the wait window opened for this scale once its records are in the buffer.
                Close_Wait_window();
            }

            //对tx.txt写入pluData

            if (string.IsNullOrWhiteSpace(SB.ToString()))
            {
                // An empty buffer means no chosen scale passed the probe, or none of their rows
                // had auto_flag "1"; the call ends with -1 before anything is sent.
                Messages = "Pludata为空，请检查!!";
                ErrCollention(Messages);
                return -1;
            }
            else
            {
                // The whole buffer replaces the probe text left in tx.txt, so the records of all
                // scales go out in one send.
                Writefile(syspath + "tx.txt", SB.ToString());
            }


            // Sends "s" before the transfer and "S" after it, the same letters used around each
            // probe; SendData itself issues "R".
            CtrlDibalcom(syspath, "s");
            if (SendData(syspath) != 0)//为了写入数据顺序，一次传输
            {
                // The wait window is closed here because SendData returns -1 without closing it.
                Close_Wait_window();
                Messages = "0702:迪宝L系列电子秤发送资料失败!";
                ErrCollention(Messages);
                return -1;
            }
            CtrlDibalcom(syspath, "S");

            return 1;
        }



        /// <summary>
        /// dibalcom程序开关设置
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="port"></param>
        /// <param name="DBscalecode"></param>
        /// <param name="ip"></param>
        public void SetCtrl(string filename, string port, string DBscalecode, string ip)
        {
            // Every line is a switch for the external program; the fixed lines name TX.TXT and
            // RX.TXT as its exchange files, and only the -p value and the final -d line vary.
            // Balance_Trans passes an empty port, which leaves "-p " with no value.
            StringBuilder SB = new StringBuilder();
            SB.Append("-t TX.TXT\r\n");
            SB.Append("-r RX.TXT\r\n");
            SB.Append("-b 8\r\n");
            SB.Append("-v 19200\r\n");
            SB.Append("-p " + port + "\r\n");
            SB.Append("-P \r\n");
            SB.Append("-a 0\r\n");
            SB.Append("-T 04,50\r\n");
            SB.Append("-I 1\r\n");
            SB.Append("-w 0\r\n");
            SB.Append("-f 0\r\n");
            SB.Append("-C 0\r\n");
            SB.Append("-D 25000\r\n");
            SB.Append("-R 25001\r\n");
            SB.Append("-e 0\r\n");
            SB.Append("-m 1\r\n");
            SB.Append("-L 1\r\n");
            SB.Append("-S 1\r\n");
            SB.Append("-i c:\\user\\scaleuser\\dibalcom\\InfoService\\" + "\r\n");
            SB.Append("-A 1\r\n");
            SB.Append("-j 3000,30001\r\n");
            SB.Append("-k 3000,30001\r\n");
            SB.Append("-B COM1\r\n");
            SB.Append("-U 2\r\n");
            // Joins scale number and IP with '#' and fixes port 3000: scale 00 gives "-d 00#",
            // then its IP and ":3000".
            SB.Append("-d " + DBscalecode + "#" + ip + ":3000\r\n");
            Writefile(filename, SB.ToString());
        }
        /// <summary>
        /// 检查与秤的通讯
        /// </summary>
        /// <param name="path">DibalCOM路径</param>
        /// <param name="fs_blanceid">秤号</param>
        /// <returns>成功返回0</returns>
        public string TestCommunication(string path, string fs_blanceid)
        {
            // TX.TXT and tx.txt name the same file, since Windows file names ignore case.
            string tx_filename = path + "TX.TXT";
            string result = "0";
            StringBuilder SB = new StringBuilder();
            // 写入0702:迪宝L系列电子秤数据
            SB.Append(fs_blanceid + "L200" + "".PadLeft(124, '0'));
            Writefile(tx_filename, SB.ToString());

            // The probe record is written without a trailing CRLF; after "s" and a 20 ms pause,
            // "R" is sent and the reply is then looked for in TX.TXT itself.
            CtrlDibalcom(path, "s");
            Thread.Sleep(20);
            CtrlDibalcom(path, "R");

            string txText;
            // Up to three checks, one second apart. A text whose third character is '*' (for
            // example "00*...") counts as success and returns "0"; otherwise the scale number is
            // returned, so callers compare the result with "0".
            for (int i = 1; i <= 3; i++)
            {
                Thread.Sleep(1000);
                txText = ReadFile(tx_filename);
                if (txText.Length > 3)
                {
                    if (txText.Substring(2, 1) == "*")
                    {
                        result = "0";
                        break;
                    }
                    else
                    {
                        result = fs_blanceid;
                    }
                }
                else
                {
                    result = fs_blanceid;
                }
            }
            return result;
        }

        /// <summary>
        /// 对dibalcom.exe写入控制数据
        /// </summary>
        /// <param name="path">DibalCOM路径</param>
        /// <param name="fs_ctrlstr">控制字符</param>
        public void CtrlDibalcom(string path, string fs_ctrlstr)
        {
            // Each command is a single letter written to ctrl.txt. The loop then polls every 100
            // ms, with no time limit, until the file no longer exists, so commands are strictly
            // one after another.
            string ctrlfilename = path + "ctrl.txt";
            StringBuilder SB = new StringBuilder();
            SB.Append(fs_ctrlstr);
            Writefile(ctrlfilename, SB.ToString());
            while (File.Exists(ctrlfilename)) { Thread.Sleep(100); }
        }

        /// <summary>
        /// 中英文自动分离
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public string ChinaString(string str)
        {
            // 中文汉字的编码是:[0xA0,0xA1]-[0xFE,0xFE],范围为0 - 65024
            // 换个角度来理解就是汉字的高低位的a组和b组一定满足160 < a <=254 && 160 < b <= 254;
            // 如果满足此条件，则是汉字而非ASCII字符。

            String result = "";
            string Code = "";


            // 要判断的汉字
            byte[] bts = System.Text.Encoding.GetEncoding(936).GetBytes(str);
            // The work is done on code page 936 bytes (the Chinese Windows default), so the length
            // of the returned string can differ from the input's.
            for (int i = 0; i < bts.Length; i++)
            {
                byte first_p = bts[i];
                byte[] charBytes = new byte[2];
                charBytes[0] = bts[i];
                // A byte above 160 is taken as the first of a two-byte character and also consumes
                // the next byte through the i++ below; lower bytes are handled one at a time.
                if (first_p > 160)  // 表示是汉字
                {
                    short last_p = bts[i + 1];
                    charBytes[1] = bts[i + 1];
                    String charText = System.Text.Encoding.GetEncoding(936).GetString(charBytes);

                    switch (charText)
                    {
                        // Full-width punctuation is mapped to ASCII look-alikes; the left double
                        // quote and the right single quote both become an apostrophe.
                        case "！": Code = "!"; break;
                        case "·": Code = "@"; break;
                        case "￥": Code = "$"; break;
                        case "—": Code = "-"; break;
                        case "（": Code = "("; break;
                        case "）": Code = ")"; break;
                        case "？": Code = "?"; break;
                        case "》": Code = ">"; break;
                        case "《": Code = "<"; break;
                        case "。": Code = "."; break;
                        case "，": Code = ","; break;
                        case "“": Code = "'"; break;
                        case "’": Code = "'"; break;
                        case "；": Code = ";"; break;
                        case "：": Code = ":"; break;
                        default:
                            // Bytes 176 and 161 give 16 and 01, the decimal 1601, binary
                            // 0000011001000001. Bits 2-8 ("0001100") and the last seven
                            // ("1000001"), each prefixed with 1, give bytes 140 and 193, which are
                            // decoded back as a code page 936 string.
                            first_p = (byte)(first_p - 160);
                            last_p = (short)(last_p - 160);
                            Code = first_p.ToString().PadLeft(2, '0') + last_p.ToString().PadLeft(2, '0');
                            String bits = Convert.ToString(Convert.ToInt64(Code), 2).PadLeft(16, '0');
                            string firstByteBits = "";
                            string secondByteBits = "";
                            // The two top bits are dropped; the largest possible code, 9595, is
                            // below 2^14, so those bits are always 0.
                            firstByteBits = "1" + bits.Substring(2, 7);//先计算第一个字节
                            secondByteBits = "1" + bits.Substring(bits.Length - 7, 7);//先计算第二个字节
                            byte[] outBytes = new byte[] { Convert.ToByte(Convert.ToInt64(firstByteBits, 2)), Convert.ToByte(Convert.ToInt64(secondByteBits, 2)) };
                            Code = System.Text.Encoding.GetEncoding(936).GetString(outBytes);//两个字节转字符串
                            break;
                    }
                    i++;
                }
                else // 非汉字字符 
                {
                    Code = System.Text.Encoding.GetEncoding(936).GetString(charBytes);
                }
                result += Code;
            }
            return result;
        }
        /// <summary>
        /// 对Dibalcom发送资料
        /// </summary>
        /// <param name="path">DibalCOM路径</param>
        /// <returns></returns>
        public int SendData(string path)
        {
            string txText;
            int waitTime = 0;

            // The polling interval grows with NumberLine: 6000 queued rows give 5000 ms, 12000
            // give 10000 ms, and fewer than 5000 give 3000 ms.
            if (NumberLine >= 10000)
            {
                waitTime = 10000;
            }
            else if (NumberLine >= 5000)
            {
                waitTime = 5000;
            }
            else
            {
                waitTime = 3000;
            }

            // "R" is sent first; an empty or blank TX.TXT then returns -1 before the wait window
            // opens.
            CtrlDibalcom(path, "R");

            txText = ReadFile(path + "TX.TXT");
            if (string.IsNullOrWhiteSpace(txText))
            {
                return -1;
            }

            Open_Wait_window(new StringBuilder(""), new StringBuilder("开始传输数据.......请稍后"));

            while (true)
            {
                var tempbytes = new byte[500];
                try
                {
                    // Each pass reopens TX.TXT and reads from 133 bytes before its end. A file
                    // shorter than that makes Seek throw IOException, as does a failed open, and
                    // either ends the send with -1.
                    using (FileStream aFile = new FileStream(path + "TX.TXT", FileMode.Open))
                    {
                        aFile.Seek(-133, SeekOrigin.End);
                        aFile.Read(tempbytes, 0, 500);
                    }
                }
                catch (IOException ex)
                {
                    Messages = "0702:迪宝L系列电子秤发送资料失败!" + ex.Message;
                    ErrCollention(Messages);
                    return -1;
                }

                // The tail is decoded with Encoding.Default; the exit test depends only on the
                // position IndexOf reports for '*' in it, and until the test is met the thread
                // sleeps waitTime milliseconds between reads.
                txText = Encoding.Default.GetString(tempbytes);
                if (txText.IndexOf("*") != 0 && txText.IndexOf("*") <= 10) { break; }
                Sleep(waitTime);
            }
            Close_Wait_window();
            // Reset after a completed send, so the next transfer's interval counts only its own
            // rows.
            NumberLine = 0;
            return 0;
        }
        #endregion
        #endregion



    }




}
