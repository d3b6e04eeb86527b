/*
 * Two scale drivers share one base class and the same sequence: read the scale list from INI
 * files, let the user edit it, save it back, then send the product table to every chosen scale
 * through an external program. Km_Sm120 filters and reshapes the rows into a fixed-column table
 * and writes it to a CSV file. It then runs digicon.exe once for all reachable scales and reports
 * each scale from the tool's log files. Km_Niks keeps its scale list in three files that must
 * agree, writes the products as Plu.xml and starts SDLSyncT.exe in the nicks folder. Both read the
 * current selection from Km_BalanceParm.ListIPAddress at send time, not from the files.
 */
using km_balance_c.Comm_Frm;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace km_balance_c.Km_Balance_All
{
    #region 寺岗称系列
    /// <summary>
    /// Driver that prepares a CSV of up to five-digit PLU rows and hands it, with the list of
    /// selected reachable scales, to digicon.exe in FileDir.
    /// </summary>
    public class Km_Sm120 : Km_Balance_Class
    {
        /// <summary>
        /// The text before '*' becomes the type code stored on each scale read from the
        /// numbered-section layout of the INI file.
        /// </summary>
        public static string BalanceType = "0309:寺岗SM-120/SM110直接传秤*Km_Sm120";
        //获取默认的配置
        public override void IniDefaultStr()
        {
            // All four paths sit in Km_BalanceParm.FileDir, so that folder must be set before this
            // runs. The digicon files used by Balance_Trans are looked up in the same folder.
            DefaultIpFile = Km_BalanceParm.FileDir + @"\sm1200309.ini";
            AllIpFile = Km_BalanceParm.FileDir + @"\ScaleAddress0309.ini";
            DefaultPlu = Km_BalanceParm.FileDir + @"\plu.txt";
            DefaultMemo = "本款秤支持直接传秤，配置文件" + DefaultIpFile;
            DefaultNotes = "确保程序目录下存在digicon.exe，正确设置IP地址即可。";
            ShowIniFile = false;
        }

        /// <summary>
        /// 解析配置文件上ip
        /// </summary>
        /// <returns></returns>
        public override List<IPModle> GetIpByIniFile()
        {
            //0309的新配置文件优先级大于sm120配置文件.
            Km_IniFile im = new Km_IniFile(DefaultIpFile);
            // Two INI layouts are accepted. The first is a comma list under CONFIG/IP. The second
            // is numbered sections [1]..[200], each with IP, PORT and configs. The comma list wins
            // when it has any entry.
            List<IPModle> ipList = new List<IPModle>();

            // An older sm120.ini is copied over once, only while the 0309 file is absent, so an
            // existing 0309 file is never overwritten.
            string sm120 = Km_BalanceParm.FileDir + @"\sm120.ini";
            if (!File.Exists(DefaultIpFile) && File.Exists(sm120))
            {
                File.Copy(sm120, DefaultIpFile);
            }

            //直接生成两个默认称信息
            if (!File.Exists(DefaultIpFile))
            {
                // The seed uses the numbered-section layout with no CONFIG/IP key, so the read
                // below takes the section branch and returns two selected scales.
                im.WriteString("CONFIG", "version", "1");
                im.WriteString("1", "configs", "1");
                im.WriteString("1", "PORT", "sm120");
                im.WriteString("1", "IP", "192.168.252.123");

                im.WriteString("2", "configs", "2");
                im.WriteString("2", "PORT", "sm120");
                im.WriteString("2", "IP", "192.168.252.124");
            }

            // This is checked again because the WriteString calls above are what normally bring
            // the file into existence.
            if(File.Exists(DefaultIpFile))
            {
                string ipStr = im.ReadStringByFile(DefaultIpFile, "CONFIG", "IP", "");
                string[] ArrIpStr = ipStr.Split(new string[] { @"," }, StringSplitOptions.RemoveEmptyEntries);
                if (ArrIpStr.Length != 0)
                {
                    //ip=192.168.252.124,192.168.252.123,
                    for (int i = 0; i < ArrIpStr.Length; i++)
                    {
                        string strIp = ArrIpStr[i].ToString().Trim();
                        // An entry made only of spaces trims to "" and ends the whole list here.
                        // Any entries after it are dropped, not skipped.
                        if (strIp == "")
                        {
                            break;
                        }
                        // Scales from the comma list are always selected, get their position (1,
                        // 2, …) as name and keep "sm120" as port unless one is given. BalanceType
                        // is left unset here, unlike in the section branch.
                        IPModle ipmol = new IPModle
                        {
                            IsChoose = "1",
                            IPAddress = strIp,
                            BalanceName = (i + 1).ToString(),
                            Port = "sm120"
                        };
                        if (strIp.Contains(":"))
                        {
                            ipmol.IPAddress = strIp.Split(':')[0];
                            ipmol.Port = strIp.Split(':')[1];
                        }
                        GetIPMemo(ipmol);
                        ipList.Add(ipmol);
                    }

                    // The raw file text is kept in IpIniStr only when the comma-list layout was
                    // found. The section layout leaves IpIniStr as it was.
                    StreamReader readerIp = File.OpenText(DefaultIpFile);//一次性读全部加到IpIniStr中
                    IpIniStr = readerIp.ReadToEnd();
                    readerIp.Close();
                }
                else
                {
                    // Sections 1 to 200 are probed one by one. Gaps are allowed because empty IPs
                    // are skipped, so sections [1] and [5] both load.
                    for (int i = 1, k = 200; i <= k; i++)
                    {
                        string strIp = im.ReadString(i.ToString(), "IP", "");
                        string configs = im.ReadString(i.ToString(), "configs", "0");
                        if (strIp == "")
                        {
                            continue;
                        }
                        // A missing configs key gives "0", so such a scale loads as not selected.
                        // A missing PORT gives "sm120".
                        IPModle ipmol = new IPModle
                        {
                            IsChoose = configs,
                            IPAddress = strIp,
                            Port = im.ReadString(i.ToString(), "PORT", "sm120"),
                            BalanceName = i.ToString(),
                            BalanceType = BalanceType.Substring(0, BalanceType.IndexOf("*"))
                        };
                        GetIPMemo(ipmol);
                        ipList.Add(ipmol);
                    }
                }
            }
            
            return ipList;
        }
        //将ip写入默认的IP配置文件上
        public override void SetIpToIniFile(List<IPModle> ipList)
        {
            // An empty or null list removes the file, and the next GetIpByIniFile then re-seeds
            // the two default scales.
            if (ipList == null || ipList.Count == 0)
            {
                File.Delete(DefaultIpFile);
                return;
            }
            // The file is deleted before writing so that sections left over from a longer earlier
            // list do not survive. Because no CONFIG/IP key is written, the next read uses the
            // numbered-section branch.
            File.Delete(DefaultIpFile);
            Km_IniFile im = new Km_IniFile(DefaultIpFile);
            for (int i = 0; i < ipList.Count; i++)
            {
                IPModle ipmol = ipList[i];
                // Sections are renumbered 1..n in list order, whatever BalanceName the entries
                // had, and IsChoose is saved as configs so the selection comes back on the next
                // read.
                im.WriteString((i + 1).ToString(), "configs", ipmol.IsChoose);
                im.WriteString((i + 1).ToString(), "IP", ipmol.IPAddress);
                im.WriteString((i + 1).ToString(), "PORT", ipmol.Port);

                //sm120 写备注
                SetIPMemo(ipmol);
            }
        }
        //输出传秤文件
        public override int Balance_Trans(DataTable dt)
        {
            // Returns -1 on any failure before digicon runs. Once digicon has run it returns 1,
            // whether or not the tool finished. Per-scale results go through ErrCollention.
            string errmsg = "";
            // Rows are filtered and converted first. If no row passes the filter, nothing is
            // written and no scale is contacted.
            DataTable dts = DataTable_Exp(dt);
            if (dts == null || dts.Rows.Count == 0)
            {
                Messages = "没有数据需要传秤!";
                return -1;
            }

            //csv文件导入
            if (DatatableToCSVFile(dts, Km_BalanceParm.FileDir + @"\plu_import.csv", ref errmsg) == false)
            {
                Messages = "导出CSV格式失败:" + errmsg;
                ErrCollention(Messages);
                return -1;
            }

            StringBuilder ipstr = new StringBuilder();

            // The CSV has already been written at this point, so a missing digicon.exe still
            // leaves a fresh plu_import.csv behind.
            if (!File.Exists(Km_BalanceParm.FileDir + @"\digicon.exe"))
            {
                Messages = "digicon.exe不存在系统请检查!";
                ErrCollention(Messages);
                return -1;
            }

            //删除上一次的文件.
            File.Delete(Km_BalanceParm.FileDir + @"\digicon_detail.log");
            // The four logs from the last run are removed so that the success and failure reports
            // below can only come from this run.
            File.Delete(Km_BalanceParm.FileDir + @"\digicon_failed_scale.log");
            File.Delete(Km_BalanceParm.FileDir + @"\digicon_result.log");
            File.Delete(Km_BalanceParm.FileDir + @"\digicon_succeeded_scale.log");


            // Only entries with IsChoose exactly "1" are sent. All scales go in one call, so
            // digicon receives the full list at once.
            for (int i = 0; i < Km_BalanceParm.ListIPAddress.Count; i++)    //生成ip
            {
                if (Km_BalanceParm.ListIPAddress[i].IsChoose != "1")
                {
                    continue;
                }
                string ip = Km_BalanceParm.ListIPAddress[i].IPAddress;
                // An unreachable scale is logged and left out of the list. The send still goes
                // ahead for the others.
                if (PingIp(ip) == false)
                {
                    Messages = "[" + ip + "]ping不通,传称操作跳过此称！";
                    ErrCollention(Messages);
                    Km_Log.WriteLog("[" + ip + "]ping不通,,传称操作跳过此称！");
                    continue;
                }

                if (Km_BalanceParm.ListIPAddress[i].Port.Length > 0)
                {
                    ipstr.Append(ip + ":" + Km_BalanceParm.ListIPAddress[i].Port);
                }
                else
                {
                    ipstr.Append(ip);
                }
                ipstr.Append(',');
            }
            string digiconip = ipstr.ToString().TrimEnd(',');
            Km_Log.WriteLog("组装传秤的ip:" + digiconip);
            // When no chosen scale answered the ping, this returns -1 without setting Messages, so
            // only the per-scale ping messages explain why.
            if (digiconip.Length <= 0)
            {
                return -1;
            }
            // digicon is given bare file names (plu_template.json, plu_import.csv), so the working
            // directory must be FileDir for them to resolve. This setting stays in effect after
            // the method returns.
            Directory.SetCurrentDirectory(Km_BalanceParm.FileDir);
            int runResult = Km_Balance_Class.RunExeByProcess("digicon.exe", "-P -s " + digiconip + " -m plu_template.json -i plu_import.csv", "", true, true);
            //查看 digicon_failed_scale.log  digicon_succeeded_scale.log
            if (runResult > 0)
            {
                // Each log holds one scale per line. CR is turned into a space and trimmed away,
                // so both CRLF and LF files give clean names. Blank lines, such as the one after a
                // final newline, are skipped.
                if (File.Exists(Km_BalanceParm.FileDir + @"\digicon_failed_scale.log"))
                {
                    string[] failedScales = File.ReadAllText(Km_BalanceParm.FileDir + @"\digicon_failed_scale.log").Replace('\r', ' ').Split('\n');
                    for (int i = 0; i < failedScales.Length; i++)
                    {
                        if (failedScales[i].Length > 0)
                        {
                            Messages = "[" + failedScales[i].Trim(' ') + "]传秤失败!";
                            ErrCollention(Messages);
                        }
                    }
                }
                if (File.Exists(Km_BalanceParm.FileDir + @"\digicon_succeeded_scale.log"))
                {
                    string[] succeededScales = File.ReadAllText(Km_BalanceParm.FileDir + @"\digicon_succeeded_scale.log").Replace('\r', ' ').Split('\n');
                    for (int i = 0; i < succeededScales.Length; i++)
                    {
                        if (succeededScales[i].Length > 0)
                        {
                            Messages = "[" + succeededScales[i].Trim(' ') + "]传秤成功!";
                            ErrCollention(Messages);
                        }
                    }
                }
            }
            else
            {
                // A result of zero or less is reported as a timeout, and the user is asked to
                // check the scale by hand. The method still returns 1 below.
                Messages = "传秤超时，请称上检查是否传秤成功!";
                ErrCollention(Messages);
            }
            return 1;
        }

        #region 导出表内容准备
        /// <summary>
        /// 导出表格的字段设置
        /// </summary>
        /// <returns></returns>
        public DataTable DataTable_Exp(DataTable dtsoucre)
        {
            // The columns are added in the order the CSV is written. The per-row code below fills
            // every one of them, so the CSV has no null cell.
            DataTable dt = new DataTable();
            #region 这些字段都是不能为null的
            dt.Columns.Add(new DataColumn("item_no", typeof(String)));   //商品编码
            dt.Columns.Add(new DataColumn("item_subno", typeof(String)));    //码
            dt.Columns.Add(new DataColumn("item_name", typeof(String)));   //商品名称
            dt.Columns.Add(new DataColumn("item_name1", typeof(String)));   //商品名称1
            dt.Columns.Add(new DataColumn("item_name2", typeof(String)));   //商品名称2
            dt.Columns.Add(new DataColumn("item_name3", typeof(String)));   //商品名称3

            dt.Columns.Add(new DataColumn("sale_price", typeof(decimal))); //售价
            dt.Columns.Add(new DataColumn("weighing", typeof(String)));     //是否称重 0称重（sm110专用）  1 计数                 
            dt.Columns.Add(new DataColumn("item_flag", typeof(String)));     //商品标志 0-非生鲜 1-生鲜（一般不设置请输入默认值1，系统自动赋值） 
            dt.Columns.Add(new DataColumn("code_layout", typeof(String)));  //条码格式
            dt.Columns.Add(new DataColumn("valid_days", typeof(Int64)));    //有效期
            dt.Columns.Add(new DataColumn("sale_days", typeof(Int64)));    //销售日期（一般为0）
            dt.Columns.Add(new DataColumn("pack_days", typeof(Int64)));    //包装日期(一般为0) 
            dt.Columns.Add(new DataColumn("lable_layout", typeof(String)));     //标签格式（这栏输入生鲜模板的编号，和商品标志一起使用）（TT820使用变量标签）
            dt.Columns.Add(new DataColumn("group_no", typeof(String)));     //商品类别

            //动态补充
            dt.Columns.Add(new DataColumn("other1", typeof(String)));     //品牌-成份

            dt.Columns.Add(new DataColumn("other2", typeof(String)));     //用销售时间替代
            dt.Columns.Add(new DataColumn("other3", typeof(String)));     //用销售原材料替代
            dt.Columns.Add(new DataColumn("other4", typeof(String)));     //用原材料替代
            dt.Columns.Add(new DataColumn("other5", typeof(String)));     //适合人群
            dt.Columns.Add(new DataColumn("other6", typeof(String)));     //制图信息     
            dt.Columns.Add(new DataColumn("other7", typeof(String)));     //进货日期
            dt.Columns.Add(new DataColumn("other8", typeof(String)));     //体积     
            dt.Columns.Add(new DataColumn("other9", typeof(String)));     //DSP小时      
            dt.Columns.Add(new DataColumn("other10", typeof(String)));    //DSP分钟

            dt.Columns.Add(new DataColumn("e2code", typeof(String)));     //E2码类型
            dt.Columns.Add(new DataColumn("review_flag", typeof(String)));    //复核标志
            dt.Columns.Add(new DataColumn("review_data", typeof(String)));     //复核信息            
            dt.Columns.Add(new DataColumn("price_flag", typeof(String)));     //降稼标志
            dt.Columns.Add(new DataColumn("unit_no", typeof(String)));     //计量单位
            dt.Columns.Add(new DataColumn("vip_price", typeof(decimal)));     //会员价 
            #endregion

            string itemNo = "";
            string weighing = "";
            // FreshNo becomes the item_flag of every row, but only when it is all digits. Any
            // other value, including an empty one, falls back to "21".
            string fresh = Km_BalanceParm.FreshNo;

            bool hasItemComponent = false;

            decimal dsale = 0;

            Regex digitsOnly = new Regex(@"^[0-9]+$");
            if (digitsOnly.Match(Km_BalanceParm.FreshNo).Success == false)
            {
                fresh = "21";
            }
            // item_component is optional in the source table. When it is present it fills other1,
            // otherwise other1 is blank.
            if (dtsoucre.Columns.Contains("item_component"))
            {
                hasItemComponent = true;
            }
            if (Km_BalanceParm.Export18 == "1") //大条码
            {
                Km_IniFile bi = new Km_IniFile(Km_BalanceParm.FileDir + "\\balance.ini");
                string code_layout = bi.ReadString("app_env", "code_layout", "25");
            }

            // Every source row must have item_subno, auto_flag, item_name, spec_price, sale_price,
            // weighing, bartype and valid_days columns. A missing one throws on first access.
            foreach (DataRow d in dtsoucre.Rows)
            {
                itemNo = NulltoStr(d["item_subno"].ToString());  //导出用的是item_subno的来做码
                // A row is kept only if item_subno is 1 to 5 digits and auto_flag is "1".
                // Examples: "12345" passes, "123456" and "12A" are dropped.
                if (itemNo.Length == 0 || digitsOnly.Match(itemNo).Success == false || d["auto_flag"].ToString() != "1" || itemNo.Length > 5) //最多5位数据
                {
                    continue;
                }
                DataRow dr = dt.NewRow();
                // The short code is written to both item_no and item_subno. The source item_no is
                // never used.
                dr["item_no"] = itemNo;
                dr["item_subno"] = itemNo;
                dr["item_name"] = NulltoStr(d["item_name"].ToString());
                dr["item_name1"] = "";
                dr["item_name2"] = "";
                dr["item_name3"] = "";
                // The special price wins unless it is zero or SpecPrice is "0". Example: spec
                // 8.50, sale 10.00 and SpecPrice "1" give 8.50. SpecPrice "2" also gives 8.50,
                // since only "0" turns the special price off here.
                dsale = Km_ConverHelper.ToDecimal(d["spec_price"]);
                if (dsale == 0 || Km_BalanceParm.SpecPrice == "0") //不使用特价
                {
                    dsale = Km_ConverHelper.ToDecimal(d["sale_price"]);
                }
                dr["sale_price"] = dsale;//特价优先；
                // The flag is inverted between systems. A source "1" becomes "0", and any other
                // value, including empty, becomes "1".
                weighing = NulltoStr(d["weighing"].ToString()) == "1" ? "0" : "1"; //0位计数系统中1是称重

                dr["weighing"] = weighing;
                dr["item_flag"] = fresh;//商品标志 0-非生鲜 1-生鲜（一般不设置请输入默认值1，系统自动赋值）

                // A blank bartype falls back to layout "5". Any non-blank value is copied
                // unchecked.
                dr["code_layout"] = d["bartype"].ToString() == "" ? "5" : d["bartype"].ToString(); //条码格式

                // Shelf life is capped at 360. Example: 400 days is exported as 360, and 30 stays
                // 30.
                if (Km_ConverHelper.ToInt64(d["valid_days"]) > 360)
                {
                    dr["valid_days"] = 360; //应导出quantity_life有效期，此处由寺岗称修改后导入
                }
                else
                {
                    dr["valid_days"] = Km_ConverHelper.ToInt64(d["valid_days"]); //应导出quantity_life有效期，此处由寺岗称修改后导入
                }

                dr["sale_days"] = 0;//销售日期一般为0   
                dr["pack_days"] = 0;//package_days            
                // Label layout, group and the flags below are the same fixed values for every row,
                // not read from the source.
                dr["lable_layout"] = "17";//标签格式
                dr["group_no"] = "181";

                if (hasItemComponent)
                {
                    dr["other1"] = d["item_component"];
                }
                else
                {
                    dr["other1"] = "";
                }
                dr["other2"] = "";
                dr["other3"] = "";
                dr["other4"] = "";
                dr["other5"] = "";
                dr["other6"] = "";
                dr["other7"] = "";
                dr["other8"] = "";
                dr["other9"] = "";
                dr["other10"] = "";
                dr["e2code"] = "";
                dr["review_flag"] = "0";
                dr["review_data"] = "";
                dr["price_flag"] = "1"; //markdown_flag
                // unit_no carries the literal "ITF" when Export18 is "1" and "EAN" for every other
                // value.
                if (Km_BalanceParm.Export18 == "1") //大条码
                {
                    dr["unit_no"] = "ITF";
                }
                else //小条码
                {
                    dr["unit_no"] = "EAN";
                }
                dt.Rows.Add(dr);
            }
            return dt;
        }
        /// <summary>
        /// Maps null to "" and returns any other string unchanged, including whitespace.
        /// </summary>
        public string NulltoStr(string str)
        {
            if (str == null)
            {
                return "";
            }
            return str;
        }
        #endregion
    }
    #endregion

    #region 耐克斯
    /// <summary>
    /// Driver that keeps the scale list in nks.ini, mirrors the selected scales into nicks\Ip.xml
    /// and nicks\ip.ini, and sends products by writing nicks\Plu.xml and starting SDLSyncT.exe
    /// there. Every scale receives the same products.
    /// </summary>
    public class Km_Niks : Km_Balance_Class
    {
        public static string BalanceType = "1401:耐克斯MDS/ADS系列条码*Km_Niks";

        /// <summary>
        /// These paths are built once, when the class is first used, from the FileDir in effect at
        /// that time. A later change to FileDir does not move them.
        /// </summary>
        public static string DefaultIpFile_ipxml = Km_BalanceParm.FileDir + @"\nicks\Ip.xml";
        public static string DefaultIpFile_ipini = Km_BalanceParm.FileDir + @"\nicks\ip.ini";
        public static string DefaultIpFile_ini = Km_BalanceParm.FileDir + @"\nks.ini";
        public override void IniDefaultStr()
        {
            // nks.ini is the file that is edited and read back. Ip.xml and ip.ini are only derived
            // from it in SetIpToIniFile.
            DefaultIpFile = DefaultIpFile_ini;
            AllIpFile = "";
            DefaultPlu = "";
            DefaultMemo = "本款秤支持直接传秤，如存在多个联网秤，其传入的商品都一样！";
            DefaultNotes = "确保程序目录下存在SDLSyncT.exe。传称成功需要录入正确的联网秤IP和端口！";
        }

        //从配置文件上读取ip,该方法是继承类的,当基类没有合适的方法适用该款秤时，则独立写
        public override List<IPModle> GetIpByIniFile()
        {
            List<IPModle> ipList = new List<IPModle>();
            // CreateDirectory returns the folder whether it is new or already there. The Exists
            // check only guards against it not being usable.
            DirectoryInfo di = Directory.CreateDirectory(Km_BalanceParm.FileDir + @"\nicks");
            if (!di.Exists)
            {
                return ipList;
            }
            //当配置文件不存在时，就默认生成配置文件
            if (!File.Exists(DefaultIpFile_ipxml))
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("<?xml version='1.0' standalone='yes'?> \r\n");
                sb.Append("<DocumentElement> \r\n");
                sb.Append("<NetMachine> \r\n");
                sb.Append("<IpAddress>192.168.1.107</IpAddress> \r\n");
                sb.Append("<IpPort>33581</IpPort> \r\n");
                sb.Append("</NetMachine> \r\n");
                sb.Append("</DocumentElement> \r\n");
                // The seed Ip.xml has one NetMachine holding one address and port pair. It is
                // written as gb2312, unlike the files written later.
                StreamWriter sw = new StreamWriter(new FileStream(DefaultIpFile_ipxml, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite), Encoding.GetEncoding("gb2312"));
                sw.Write(sb.ToString());
                sw.Flush();
                sw.Close();
            }

            // The seed ip.ini uses the same comma-terminated IP and port lists that SetIpToIniFile
            // writes, so the two always share one format.
            if (!File.Exists(DefaultIpFile_ipini))
            {
                StringBuilder ipIniText = new StringBuilder();
                ipIniText.Append("[CONFIG]\r\n");
                ipIniText.Append("IP=192.168.1.107,\r\n");
                ipIniText.Append("port=33581,");
                StreamWriter ipIniWriter = new StreamWriter(new FileStream(DefaultIpFile_ipini, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite));
                ipIniWriter.Write(ipIniText.ToString());
                ipIniWriter.Flush();
                ipIniWriter.Close();

                // Writes to the factory's shared balance object, not to this instance, and only on
                // the call that created ip.ini.
                Km_Balance_Factory.balance.DefaultMemo = "本款秤支持直接传秤，如存在多个联网秤，其传入的商品都一样！";
                Km_Balance_Factory.balance.DefaultNotes = "确保程序目录下存在SDLSyncT.exe。传称成功需要录入正确的联网秤IP和端口！";
            }

            // The seed nks.ini has two selected scales in sections [1] and [2], and that layout is
            // the only one read back below. The CONFIG section and the trailing note lines are
            // ignored on load.
            if (!File.Exists(DefaultIpFile_ini))//默认nks.ini
            {
                StringBuilder nksIniText = new StringBuilder();
                nksIniText.Append("[CONFIG] \r\n");
                nksIniText.Append("IP地址=192.168.1.107 \r\n");
                nksIniText.Append("version=1 \r\n \r\n \r\n");
                nksIniText.Append("[1]\r\nIP=192.168.252.123\r\nPORT=1\r\nconfigs=1\r\n");
                nksIniText.Append("\r\n[2]\r\nIP=192.168.252.124");
                nksIniText.Append("\r\nPORT=1\r\nconfigs=1");
                nksIniText.Append("\r\n注意：确保程序目录下存在SDLSyncT.exe。传称成功需要录入正确的联网秤IP和端口!");
                nksIniText.Append("\r\n多台秤时，增加多个ip即可!");
                StreamWriter nksIniWriter = new StreamWriter(new FileStream(DefaultIpFile_ini, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite));
                nksIniWriter.Write(nksIniText.ToString());
                nksIniWriter.Flush();
                nksIniWriter.Close();
            }

            // This object is bound to the main INI file, but every read below names nks.ini
            // explicitly through ReadStringByFile.
            Km_IniFile im = new Km_IniFile(Km_BalanceParm.IniFileName);
            string typeCode = BalanceType.Substring(0, BalanceType.IndexOf("*"));
            if (File.Exists(DefaultIpFile_ini))
            {
                for (int i = 1, ipcount = 200; i <= ipcount; i++)
                {
                    string strIp = im.ReadStringByFile(DefaultIpFile_ini, i.ToString(), "IP", "");
                    string strPort = im.ReadStringByFile(DefaultIpFile_ini, i.ToString(), "PORT", "");
                    // Here a missing configs key means selected ("1"). This differs from Km_Sm120,
                    // where it means not selected.
                    string configs = im.ReadStringByFile(DefaultIpFile_ini, i.ToString(), "configs", "1");
                    if (strIp == "")
                    {
                        continue;
                    }
                    // BalanceName is not set for these scales. The type code lets Balance_Trans
                    // pick out scales of this driver from the shared list.
                    IPModle ipmol = new IPModle
                    {
                        IPAddress = strIp,
                        Port = strPort,
                        IsChoose = configs,
                        BalanceType = typeCode
                    };
                    GetIPMemo(ipmol);
                    ipList.Add(ipmol);
                }
            }
            return ipList;
        }
        //设置秤ip
        public override void SetIpToIniFile(List<IPModle> ipList)
        {
            // A null or empty list leaves all three files unchanged. Km_Sm120 deletes its file in
            // the same case.
            if (ipList == null)
            {
                return;
            }
            if (ipList.Count == 0)
            {
                return;
            }
            Km_IniFile im = new Km_IniFile();
            StringBuilder StrIpXml = new StringBuilder();
            StringBuilder StrIpAddrSel = new StringBuilder();
            StringBuilder StrPortSel = new StringBuilder();

            StringBuilder StrIpAll = new StringBuilder();
            StringBuilder StrPortAll = new StringBuilder();
            if (!File.Exists(DefaultIpFile_ini) && !string.IsNullOrWhiteSpace(Km_Balance_Factory.balance.IpIniStr))
            {
                StreamWriter nksIniWriter = new StreamWriter(new FileStream(DefaultIpFile_ini, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite));
                nksIniWriter.Write(Km_Balance_Factory.balance.IpIniStr);
                nksIniWriter.Flush();
                nksIniWriter.Close();
            }
            // nks.ini is rebuilt from scratch so that sections from a longer earlier list are
            // removed and numbering starts again at 1.
            File.Delete(DefaultIpFile_ini);

            string typeCode = BalanceType.Substring(0, BalanceType.IndexOf("*"));
            for (int i = 0; i < ipList.Count; i++)
            {
                IPModle ipmol = ipList[i];
                // Supplier, class and memo are stored in the main INI under this driver's type
                // code, keyed by IP address. Two entries with the same IP overwrite each other's
                // values.
                im.WriteStringByFile(Km_BalanceParm.IniFileName, typeCode, ipmol.IPAddress + "SUP", ipmol.SupNo);
                im.WriteStringByFile(Km_BalanceParm.IniFileName, typeCode, ipmol.IPAddress + "CLS", ipmol.ClassNo);
                im.WriteStringByFile(Km_BalanceParm.IniFileName, typeCode, ipmol.IPAddress + "memo", ipmol.Memo);
                SetIPMemo(ipmol);
                im.WriteStringByFile(DefaultIpFile_ini, (i + 1).ToString(), "IP", ipmol.IPAddress);
                im.WriteStringByFile(DefaultIpFile_ini, (i + 1).ToString(), "PORT", ipmol.Port);
                im.WriteStringByFile(DefaultIpFile_ini, (i + 1).ToString(), "configs", ipmol.IsChoose);


                // The all-scales lists include unselected entries. Only the CONFIG "IP地址" key uses
                // them.
                StrIpAll.Append(ipmol.IPAddress + ",");
                StrPortAll.Append(ipmol.Port + ",");

                // Only selected scales reach Ip.xml and ip.ini, so an unselected scale stays
                // listed in nks.ini but is not one of the scales these two files list.
                if (ipmol.IsChoose == "1")
                {
                    StrIpAddrSel.Append(ipmol.IPAddress + ",");
                    StrPortSel.Append(ipmol.Port + ",");

                    StrIpXml.Append(@" <IpAddress>" + ipmol.IPAddress + @"</IpAddress>" + "\r\n");
                    StrIpXml.Append(@" <IpPort>" + ipmol.Port + @"</IpPort>" + "\r\n");
                }
            }

            im.WriteStringByFile(DefaultIpFile_ini, "CONFIG", "IP地址", StrIpAll.ToString());

            // All selected pairs are placed inside a single NetMachine element as alternating
            // IpAddress and IpPort tags. With no scale selected, NetMachine is empty.
            StringBuilder ipXmlText = new StringBuilder();
            ipXmlText.Append(@"<?xml version='1.0' standalone='yes'?> " + "\r\n");
            ipXmlText.Append(@"<DocumentElement> " + "\r\n");
            ipXmlText.Append(@"<NetMachine> " + "\r\n");
            ipXmlText.Append(StrIpXml.ToString());
            ipXmlText.Append("</NetMachine> " + "\r\n");
            ipXmlText.Append("</DocumentElement> " + "\r\n");
            StreamWriter ipXmlWriter = new StreamWriter(new FileStream(DefaultIpFile_ipxml, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite));
            ipXmlWriter.Write(ipXmlText.ToString());
            ipXmlWriter.Flush();
            ipXmlWriter.Close();

            StringBuilder IpIni = new StringBuilder();
            IpIni.Append("[CONFIG]\r\n");
            IpIni.Append("IP=" + StrIpAddrSel.ToString() + "\r\n");
            IpIni.Append("port=" + StrPortSel.ToString());
            StreamWriter sw = new StreamWriter(new FileStream(DefaultIpFile_ipini, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite));
            sw.Write(IpIni.ToString());
            sw.Flush();
            sw.Close();
        }

        public override int Balance_Trans(DataTable dt)
        {
            string workdir = Km_BalanceParm.FileDir + @"\nicks";
            BalanceResult = new Model.RespBalanceResult();
            // BalanceResult is replaced on each call. Every exit path sets its Status and Message
            // and passes it to ListBalanceResult.
            DirectoryInfo di = Directory.CreateDirectory(workdir);
            if (di.Exists == false)
            {
                Messages = "请先将接口文件拷贝到安装目录的nicks下!";
                ErrCollention(Messages);
                BalanceResult.Message = Messages;
                BalanceResult.Status = -1;
                ListBalanceResult(BalanceResult);
                return -1;
            }
            string unitId, plu, itemSubno, sprice, expire, itemName;
            // Only scales whose BalanceType equals this code are considered. Scales loaded by
            // another driver are ignored even when selected.
            string typeCode = BalanceType.Substring(0, BalanceType.IndexOf("*"));
            DataRow[] dr;
            int retval = 0;
            // By default every row is sent. The row filter for the first scale that is selected and
            // has this type is then applied to all scales, and the loop stops at that scale.
            dr = dt.Select("1=1");
            for (int i = 0; i < Km_BalanceParm.ListIPAddress.Count; i++)
            {
                if (Km_BalanceParm.ListIPAddress[i].IsChoose == "1" && Km_BalanceParm.ListIPAddress[i].BalanceType == typeCode)
                {
                    dr = GetFilterRows(dt, Km_BalanceParm.ListIPAddress[i]);
                    BalanceResult.Ip = Km_BalanceParm.ListIPAddress[i].IPAddress;
                    BalanceResult.Port = Km_BalanceParm.ListIPAddress[i].Port;
                    ListBalanceResult(BalanceResult);
                    break;
                }
            }
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version='1.0' encoding='UTF-8'?>");
            sb.Append("<DocumentElement>\r\n");
            // The row filter repeats the one in GetFilterRows' result: rows with an empty item_no
            // or an auto_flag other than "1" are left out of Plu.xml.
            foreach (DataRow d in dr)
            {
                plu = d["item_no"].ToString().Trim();
                itemSubno = d["item_subno"].ToString().Trim();
                if (plu == "" || d["auto_flag"].ToString() != "1")
                {
                    continue;
                }
                // A weighing value of "1" maps to UnitID 3, and any other value, including empty,
                // maps to UnitID 2.
                if (d["weighing"] == null || d["weighing"].ToString() == "1")
                {
                    unitId = "3";
                }
                else
                {
                    unitId = "2";
                }
                //spec_price
                if (d["spec_price"] == null || Km_ConverHelper.ToDecimal(d["spec_price"]) == 0 || Km_BalanceParm.SpecPrice != "1")
                {
                    // The special price is used only when SpecPrice is exactly "1" and the special
                    // price is non-zero. Both prices are rounded to four decimals, e.g. 12.345678
                    // becomes "12.3457".
                    sprice = Math.Round(Km_ConverHelper.ToDecimal(d["sale_price"]), 4).ToString();
                }
                else
                {
                    sprice = Math.Round(Km_ConverHelper.ToDecimal(d["spec_price"]), 4).ToString();
                }
                expire = d["valid_days"] == null ? "0" : d["valid_days"].ToString();
                itemName = d["item_name"].ToString().Trim();

                // PLUID comes from the id column, so the source table must have one. item_no only
                // decides whether the row is sent, and item_subno goes to Remark.
                plu = d["id"].ToString();


                // Names and remarks are escaped, so a '<' or '&' in them stays text in Plu.xml.
                sb.Append("<PLU>\r\n");
                sb.Append(" <PLUID>" + plu + "</PLUID>\r\n");
                sb.Append(" <Name>" + System.Security.SecurityElement.Escape(itemName) + "</Name>\r\n");
                sb.Append(" <Remark>" + System.Security.SecurityElement.Escape(itemSubno) + "</Remark> \r\n");
                sb.Append(" <UnitID>" + unitId + "</UnitID> \r\n");
                sb.Append(" <Tare></Tare> \r\n");
                sb.Append(" <Price>" + sprice + "</Price>\r\n");
                sb.Append(" <PC_UD>" + expire + "</PC_UD> \r\n");
                sb.Append(" <Packtype></Packtype> \r\n");
                sb.Append(" <PackValue></PackValue>\r\n");
                sb.Append(" <PackDeviation></PackDeviation> \r\n");
                sb.Append(" <BarF1></BarF1>\r\n");
                sb.Append(" <Text1></Text1>\r\n");
                sb.Append(" </PLU> \r\n");
            }
            sb.Append(" </DocumentElement> \r\n");
            // The XML is written whole and then saved in one step. With no rows sent, it still
            // holds an empty DocumentElement, and the tool is started anyway.
            WritefileXML(Km_BalanceParm.FileDir + @"\nicks\Plu.xml", sb.ToString());
            // SDLSyncT.exe runs with nicks as its working directory, next to Plu.xml, Ip.xml and
            // ip.ini. The working directory goes back to FileDir afterwards.
            Directory.SetCurrentDirectory(Km_BalanceParm.FileDir + @"\nicks");
            retval = Km_Balance_Class.RunExeByProcess(Km_BalanceParm.FileDir + @"\nicks\SDLSyncT.exe", "", "", false);
            Directory.SetCurrentDirectory(Km_BalanceParm.FileDir);
            // Success is reported once the tool has started; it is not waited for. The return value
            // is passed back to the caller, and the user is asked to check the prices on the scale.
            Messages = retval > 0 ? "传称成功！" : "传称失败！";
            ErrCollention(Messages);
            BalanceResult.Message = retval > 0 ? "传输服务成功！为确保传秤成功，请人工核对秤上的价格!" : Messages;
            BalanceResult.Status = retval > 0 ? 1 : -1;
            ListBalanceResult(BalanceResult);
            return retval;
        }

        /// <summary>
        /// Overwrites the file. An error reaches the caller, so a failed write is not reported as a
        /// successful send. The ex parameter is never used.
        /// </summary>
        public static void WritefileXML(string filename, string str, Exception ex = null)
        {
            try
            {
                // FileMode.Create truncates an existing file. StreamWriter's default UTF-8 matches
                // the declaration written in Balance_Trans, and WriteLine adds a final newline.
                StreamWriter sw = new StreamWriter(new FileStream(filename, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite));
                sw.WriteLine(str);
                sw.Flush();
                sw.Close();
            }
            catch { throw; }
        }
    }
    #endregion
}
