/*
 * Prepares and sends item data to networked label scales through a native scale API that works
 * from XML files. GetIpByIniFile and SetIpToIniFile keep the scale list in address_all0105.ini,
 * and keep each IP's supplier, class and department numbers in the shared settings file;
 * SetIpToIniFile also mirrors the list to generic file names. Balance_Trans writes a task folder
 * in which Task.xml points at DeviceList.xml, each device points at its own Command file, and each
 * Command file points at the Item, ExtraText and PresetDefinition files that Balance_Exp_Item
 * builds. It then starts the task without waiting, polls its status until it completes or fails,
 * and reports one result per scale from result.xml. The is_bplus fields carry the generated XML
 * from the first scale to later ones within a run when all scales get the same items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Runtime.InteropServices;
using System.Linq;
using System.Xml;

namespace km_balance_c.Km_Balance_All
{
    /// <summary>
    /// Members used here but not declared, such as ErrCollention, ListBalanceResult, Messages,
    /// BalanceResult, GetFilterRows and Writefile2, come from Km_Balance_Class.
    /// </summary>
    public class Km_Bplusnew : Km_Balance_Class
    {
        /// <summary>
        /// The text before '*' is the type key stored in IPModle.BalanceType and used as an INI
        /// section name; Balance_Trans matches scales against the same key written out literally,
        /// so both must change together.
        /// </summary>
        public static string BalanceType = "0105:托利多bPlus(新)*Km_Bplusnew";

        /// <summary>
        /// DefaultIpFile is also the file SetIpToIniFile writes the selected-scale list to, and the
        /// file whose existence GetIpByIniFile checks before reading.
        /// </summary>
        public override void IniDefaultStr()
        {
            //0105：托利多 直接传称 0105BPLUSNEW
            DefaultIpFile = Km_BalanceParm.FileDir + @"\Transscale0105.ini";//采用IP配置文件 或者 输入框IP地址录入
            AllIpFile = "";
            DefaultPlu = "";
            DefaultMemo = "本款秤支持直接传秤，配置文件 " + DefaultIpFile;
            DefaultNotes = "确保程序目录下存在Transfereth.dll，设置正确的IP地址即可。";
        }

        /// <summary>
        /// Runs a task described by an XML input file and writes its result XML to the output path;
        /// Balance_Trans passes bSynch false and then polls QueryTask for completion.
        /// </summary>
        [DllImport("MTScaleAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern bool ExecuteTaskInFile(string szTaskID, string szInputFile, string szOutputFile, bool bSynch);

        /// <summary>
        /// Returns a pointer to a native ANSI string holding task status XML; the caller copies it
        /// into a managed string and then hands the pointer to Free.
        /// </summary>
        [DllImport("MTScaleAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr QueryTask(string szInput);

        [DllImport("MTScaleAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern void Free(IntPtr p);

        [DllImport("MTScaleAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern void Release();

        /// <summary>
        /// Builds the scale list from address_all0105.ini, whose numbered sections 1 to THREADNUM
        /// each hold IP, PORT, NAME and MEMO.
        /// </summary>
        public override List<IPModle> GetIpByIniFile()
        {
            //采用INI文件模式 
            string ipFile = Km_BalanceParm.FileDir + "\\address_all0105.ini";
            var kf = new Km_IniFile();
            List<IPModle> ipList = new List<IPModle>();
            
            //不存在时写入默认配置
            if (!File.Exists(ipFile))
            {
                // A missing file is seeded with three sample scales, each marked selected through
                // NAME = "1".
                kf.WriteStringByFile(ipFile, "CONFIG", "THREADNUM", "3");
                kf.WriteStringByFile(ipFile, "1", "IP", "172.30.0.100");
                kf.WriteStringByFile(ipFile, "1", "PORT", "3001");
                kf.WriteStringByFile(ipFile, "1", "NAME", "1");
                kf.WriteStringByFile(ipFile, "1", "MEMO", "fruit scale");
                kf.WriteStringByFile(ipFile, "2", "IP", "172.30.2.26");
                kf.WriteStringByFile(ipFile, "2", "PORT", "3001");
                kf.WriteStringByFile(ipFile, "2", "NAME", "1");
                kf.WriteStringByFile(ipFile, "2", "MEMO", "sea food");
                kf.WriteStringByFile(ipFile, "3", "IP", "172.30.3.100");
                kf.WriteStringByFile(ipFile, "3", "PORT", "3001");
                kf.WriteStringByFile(ipFile, "3", "NAME", "1");
                kf.WriteStringByFile(ipFile, "3", "MEMO", "corn scale");
            }

            //读取IP配置文件
            if (File.Exists(DefaultIpFile))
            {
                // THREADNUM sets how many numbered sections are read; with the "0" default an
                // absent value gives an empty list.
                int count = Km_ConverHelper.ToInt(kf.ReadStringByFile(ipFile, "CONFIG", "THREADNUM", "0"));

                string balanceType = BalanceType.Substring(0, BalanceType.IndexOf("*")); //remove dll name
                for (int i = 1; i <= count; i++)
                {
                    string ip = kf.ReadStringByFile(ipFile, i.ToString(), "IP", "");
                    // Sections with an empty IP are skipped, so the list can be shorter than
                    // THREADNUM.
                    if (ip != "")
                    {
                        IPModle model = new IPModle
                        {
                            IPAddress = ip,
                            Port = kf.ReadStringByFile(ipFile, i.ToString(), "PORT", ""),
                            BalanceName = kf.ReadStringByFile(ipFile, i.ToString(), "Name", i.ToString()),
                            Memo = kf.ReadStringByFile(ipFile, i.ToString(), "MEMO", i.ToString()),
                            BalanceType = balanceType,
                            SupNo = kf.ReadStringByFile(Km_BalanceParm.IniFileName, balanceType, ip + "SUP", ""), //供应商 如果有
                            ClassNo = kf.ReadStringByFile(Km_BalanceParm.IniFileName, balanceType, ip + "CLS", ""), //手工大类号 如果有
                            DeptNo = kf.ReadStringByFile(Km_BalanceParm.IniFileName, balanceType, ip + "DEPT", "")//部类号 如果有
                        };
                        // NAME holds the selection flag, not a display name. SetIpToIniFile writes
                        // IsChoose into it, and here "1", which is also the default passed, marks
                        // the scale selected; any other value marks it unselected.
                        if (kf.ReadStringByFile(ipFile, i.ToString(), "NAME", "1") == "1")
                        {
                            model.IsChoose = "1";
                        }
                        else
                        {
                            model.IsChoose = "0";
                        }
                        ipList.Add(model);
                    }
                }
            }
            return ipList;
        }

        /// <summary>
        /// Writes the scale list to address_all0105.ini and each IP's extra values to the shared
        /// settings file, then refreshes the copies kept under other file names.
        /// </summary>
        public override void SetIpToIniFile(List<IPModle> ipList)
        {
            string ipFile = Km_BalanceParm.FileDir + @"\address_all0105.ini";
            string ipScaleFile = Km_BalanceParm.FileDir + @"\scaleaddress0105.ini";

            //非直接传称模式 删除IP列表 和 框IP配置文件
            if (ipList == null || ipList.Count == 0)
            {
                File.Delete(ipFile);
                File.Delete(ipScaleFile);
                return;
            }

            StringBuilder strTransscale = new StringBuilder();

            var kf = new Km_IniFile(ipFile);
            var kfWide = new Km_IniFile(Km_BalanceParm.IniFileName);

            // THREADNUM is set to the list size and sections are numbered from 1, matching the
            // loop in GetIpByIniFile, so writing and then reading gives back the same entries.
            kf.WriteString("CONFIG", "THREADNUM", ipList.Count.ToString());
            string balanceType = BalanceType.Substring(0, BalanceType.IndexOf("*"));//remove dll name
            for (int i = 0; i < ipList.Count; i++)
            {
                IPModle item = ipList[i];
                kf.WriteString((i + 1).ToString(), "IP", item.IPAddress);
                kf.WriteString((i + 1).ToString(), "PORT", item.Port);
                kf.WriteString((i + 1).ToString(), "NAME", item.IsChoose);
                kf.WriteString((i + 1).ToString(), "MEMO", item.Memo);

                //设置部类号等参数
                kfWide.WriteString(balanceType, item.IPAddress + "SUP", item.SupNo);
                kfWide.WriteString(balanceType, item.IPAddress + "CLS", item.ClassNo);
                kfWide.WriteString(balanceType, item.IPAddress + "memo", item.Memo);
                kfWide.WriteString(balanceType, item.IPAddress + "DEPT", item.DeptNo);

                //处理 IP配置文件 可能界面IP配置修改过
                if (item.IsChoose == "1")
                {
                    strTransscale.Append((i + 1).ToString() + ":" + Km_BalanceParm.PLUFileName + "\r\n");
                }
            }

            // scaleaddress0105.ini is an exact copy of address_all0105.ini; both are then mirrored
            // to scaleaddress.ini and address_all.ini, overwriting them.
            File.Copy(ipFile, ipScaleFile, true);
            if (File.Exists(ipScaleFile))//支持scaleaddress
            {
                File.Copy(ipScaleFile, Km_BalanceParm.FileDir + @"\scaleaddress.ini", true);
            }

            if (File.Exists(ipFile))//支持 address_all.ini
            {
                File.Copy(ipFile, Km_BalanceParm.FileDir + @"\address_all.ini", true);
            }

            // The selected-scale text is written to DefaultIpFile only when that file does not
            // exist yet, so an existing file keeps its earlier contents.
            if (!File.Exists(Km_BalanceParm.FileDir + @"\Transscale0105.ini"))
            {
                StreamWriter sw_Endfile = new StreamWriter(new FileStream(DefaultIpFile, FileMode.Create, FileAccess.ReadWrite));
                sw_Endfile.Write(strTransscale.ToString());
                sw_Endfile.Flush();
                sw_Endfile.Close();
            }

            // Transscale.ini is refreshed from Transscale0105.ini only if it already exists; this
            // method never creates it.
            if (File.Exists(Km_BalanceParm.FileDir + @"\Transscale.ini"))
            {
                File.Copy(Km_BalanceParm.FileDir + @"\Transscale0105.ini", Km_BalanceParm.FileDir + @"\Transscale.ini", true);
            }
        }

        /// <summary>
        /// Cached bodies of the PresetDefinition, Item and ExtraText files, stored by
        /// Balance_Exp_Item before their closing tags are added.
        /// </summary>
        public string is_bplusDef = "";
        /// <summary>
        /// True while every scale receives the same rows. Balance_Trans resets it to true and
        /// clears is_bplusitem at the start of each run, and sets it to false when items are
        /// filtered per scale.
        /// </summary>
        public bool ib_bplussame = true;
        public string is_bplusitem = "";
        public string is_bplusextra = "";

        /// <summary>
        /// Sends the rows of dt to every selected scale of this type. Returns -1 when the folder
        /// can't be created, no scale is selected, the task fails to start or result.xml lacks an
        /// MTTaskResult root, and 1 otherwise, even if single scales report errors.
        /// </summary>
        public override int Balance_Trans(DataTable dt)
        {
             var kf = new Km_IniFile(Km_BalanceParm.IniFileName);
             // A value of "1" sends each scale only the rows that GetFilterRows picks for it.
             string balanceByClass = kf.ReadString("app_env", "tld_balancebyitemcls","0");

            BalanceResult = new km_balance_c.Model.RespBalanceResult();

            Random r = new Random();
            string strTaskID, taskDir;
            DateTime d = DateTime.Now;
            // The task ID is 17 timestamp digits followed by four zero-padded random digits, so a
            // random 42 becomes "0042" and the ID is 21 characters long.
            strTaskID = d.ToString("yyyyMMddHHmmssfff") + r.Next(1, 9999).ToString().PadLeft(4, '0');
            taskDir = Km_BalanceParm.FileDir + @"\bPlusNew";

            try
            {
                // CreateDirectory returns an existing folder without error, so only a real failure
                // to create it reaches the catch block.
                DirectoryInfo dirInfo = Directory.CreateDirectory(taskDir);
                if (!dirInfo.Exists) //如果不存在，则创建
                    dirInfo.Create();
            }
            catch
            {
                Messages = "程序创建文件夹[!" + taskDir + "]失败!" + "\r\n请手动创建！";
                ErrCollention(Messages);
                BalanceResult.Message = Messages;
                BalanceResult.Status = -1;
                ListBalanceResult(BalanceResult);
                return -1;
            }

            //一、生成Task文件
            StringBuilder strTask = new StringBuilder();
            // Task.xml names DeviceList.xml as its data file and result.xml in the task folder as
            // its output, under the same task ID that is later passed to ExecuteTaskInFile and
            // QueryTask.
            strTask.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?><MTTask>" +
                                "<TaskID>" + strTaskID + "</TaskID>" +
                                "<TaskType>0</TaskType>" +
                                "<DataFile>DeviceList.xml</DataFile>" +
                                "<OutputFile>" + taskDir + "\\result.xml</OutputFile>" + "</MTTask>");
            Km_Balance_Class.Writefile2(taskDir + "\\Task.xml", strTask.ToString());

            //二、生成设备列表文件 DeviceList.xml
            StringBuilder strDevices = new StringBuilder();

            DataTable dtNew = new DataTable();
            // dtNew copies the schema of dt but none of its rows; in filtered mode it is refilled
            // for each scale.
            dtNew = dt.Clone();
            // Only selected scales of this type are sent; each one's list index i gives it
            // DeviceID i+1 and its file numbers.
            var chosenScales =Km_BalanceParm.ListIPAddress.Where(p => p.IsChoose == "1" && p.BalanceType == "0105:托利多bPlus(新)").ToList();
            if (chosenScales != null && chosenScales.Count > 0)
            {
                var allScales = Km_BalanceParm.ListIPAddress.Where(p => p.BalanceType == "0105:托利多bPlus(新)").ToList();
                // All scales of this type, selected or not, are written back to the INI files
                // before sending, so the saved list matches the current list without a separate
                // save.
                SetIpToIniFile(allScales);//每次点击下载先把IP配置文件写死 不需要点击配置IP 按钮
            }
            else
            {
                Messages = "0105:托利多bPlus(新):未选择传秤IP信息!";
                ErrCollention(Messages);
                BalanceResult.Message = Messages;
                BalanceResult.Status = -1;
                ListBalanceResult(BalanceResult);
                return -1;
            }

            // After this reset the first scale builds the XML, and in unfiltered mode later scales
            // reuse it.
            ib_bplussame = true;
            is_bplusitem = "";//每次点击下传 清空缓存

            //循环IP物理秤发送操作
            for (int i = 0; i < chosenScales.Count; i++)
            {
                StringBuilder strCommand = new StringBuilder();
                // The Devices element is opened at the first scale and closed at the last, and
                // DeviceList.xml is rewritten after every scale, so only the final write holds
                // complete XML.
                if (i == 0)
                {
                    strDevices.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Devices>");
                }

                //给界面返回结果
                BalanceResult = new km_balance_c.Model.RespBalanceResult();
                BalanceResult.Ip = chosenScales[i].IPAddress;
                BalanceResult.Port = chosenScales[i].Port.ToString();
                BalanceResult.ItemCount = dt.Rows.Count.ToString();                
                ListBalanceResult(BalanceResult);

                string scaleType = "bPlus";
                // A scale whose Memo equals the alternate type string is declared with that
                // ScaleType; every other scale keeps the default.
                if (chosenScales[i].Memo == "bCom")
                {
                    scaleType = "bCom";
                }

                // An empty port falls back to 3001; the progress entry above has already reported
                // the empty value.
                if (string.IsNullOrEmpty(chosenScales[i].Port))
                {
                    chosenScales[i].Port = "3001";
                }

                // Scale i+1 is tied to Command{i+1}.xml, which names Item{i+1}.xml, so device
                // numbers and file numbers must stay aligned.
                strDevices.Append("<Scale><DeviceID>" + (i + 1) + "</DeviceID><ScaleNo>" + (i + 1) + "</ScaleNo>" +
                "<ScaleType>" + scaleType + "</ScaleType>" +
                "<ConnectType>Network</ConnectType>" +
                "<ConnectParams><NetworkParams Port=\"" + chosenScales[i].Port + "\" Address=\"" + chosenScales[i].IPAddress + "\" Type=\"Network\"/></ConnectParams>" +
                "<DecimalDigits>2</DecimalDigits>" +
                "<DataFile>Command" + (i + 1) + ".xml</DataFile>"
                + "</Scale>");
                if (i == chosenScales.Count - 1)
                {
                    strDevices.Append("</Devices>");
                }
                Km_Balance_Class.Writefile2(taskDir + "\\DeviceList.xml", strDevices.ToString());//每次循环方便调试

                //生成命令文件 Command*.xml
                d = DateTime.Now;
                string strtime = d.ToString("yyyyMMddHHmmssfff");
                string randomSuffix = r.Next(1, 9999).ToString().PadLeft(4, '0');
                // Built the same way as the task ID; every command in one Command file shares this
                // ID.
                string commandId = strtime + randomSuffix; //定义命令ID

                strCommand.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Commands>");
                strCommand.Append("<Command><CommandText>Item</CommandText>" +
                        "<CommandID>" + commandId + "</CommandID>" +
                        "<Control>Update</Control>" +
                        "<ClearData>false</ClearData><ClearData>false</ClearData>" +
                        "<DataFile>Item" + (i + 1) + ".xml</DataFile>" +
                        "</Command>");

                //小票副标题
                if (Km_BalanceParm.TransMemo == "1")
                {
                    strCommand.Append("<Command><CommandText>ExtraText</CommandText>" +
                       "<CommandID>" + commandId + "</CommandID>" +
                       "<Control>Update</Control>" +
                       "<ClearData>false</ClearData><ClearData>false</ClearData>" +
                       "<DataFile>ExtraText" + (i + 1) + ".xml</DataFile>" +
                       "</Command>");
                }

                //快捷键
                if (Km_BalanceParm.HotKey == "YES")
                {
                    strCommand.Append("<Command><CommandText>PresetDefinition</CommandText>" +
                           "<CommandID>" + commandId + "</CommandID>" +
                           "<Control>Update</Control>" +
                           "<ClearData>false</ClearData><ClearData>false</ClearData>" +
                           "<DataFile>PresetDefinition" + (i + 1) + ".xml</DataFile>" +
                           "</Command>");
                }
                strCommand.Append("</Commands>");

                Km_Balance_Class.Writefile2(taskDir + "\\Command" + (i + 1) + ".xml", strCommand.ToString());

                //按秤过滤商品传称
                if (balanceByClass == "1")
                {
                    // Turning the cache off makes each scale get freshly built files for its own
                    // rows, and only filtered rows whose auto_flag is "1" are kept.
                    ib_bplussame = false;
                    var dataRows = GetFilterRows(dt, chosenScales[i]);
                    dtNew.Clear();
                    foreach (DataRow dr in dataRows)
                    {
                        if (dr["auto_flag"].ToString() == "1")
                        {
                            dtNew.ImportRow(dr);
                        }
                    }
                    Balance_Exp_Item(dtNew, (i + 1).ToString(), new IPModle { IPAddress = (i+1).ToString() });
                }
                else //纯物理秤传称
                {
                    // In unfiltered mode dt goes in whole, and Balance_Exp_Item drops the rows
                    // whose auto_flag is not "1".
                    Balance_Exp_Item(dt, (i+1).ToString(),new IPModle { IPAddress = (i + 1).ToString() });
                }                
            }

            //三、执行下传操作 result.xml日志文件
            if (File.Exists(taskDir + "\\result.xml"))
            {
                File.Delete(taskDir + "\\result.xml");
            }

            // With bSynch false the call returns once the task has started, and the outcome is
            // collected by polling below.
            if (!ExecuteTaskInFile(strTaskID, taskDir + "\\Task.xml", taskDir + "\\result.xml", false))
            {
                Messages = "0105:托利多bPlus(新) 传称失败";
                ErrCollention(Messages);
                BalanceResult.Message = Messages;
                BalanceResult.Status = -1;
                ListBalanceResult(BalanceResult);
                return -1;
            }

            //四、判断结果并给界面返回信息
            string strQuery = "<MTTask><TaskID>" + strTaskID + "</TaskID><TaskType>98</TaskType></MTTask>";
            IntPtr pszResult;
            XmlDocument statusDoc;

            // Each round copies the native status string before Free releases it, and repeats
            // until MTTaskResult/TaskStatus exists and reads Complete or Error, compared without
            // regard to case.
            do //轮询任务状态直到完成或出错
            {
                pszResult = QueryTask(strQuery);
                string resultXml = Marshal.PtrToStringAnsi(pszResult);
                Free(pszResult);
                statusDoc = new XmlDocument();
                statusDoc.LoadXml(resultXml);

            } while ((statusDoc.SelectSingleNode("MTTaskResult") == null || statusDoc.SelectSingleNode("MTTaskResult").SelectSingleNode("TaskStatus") == null) || (!statusDoc.SelectSingleNode("MTTaskResult").SelectSingleNode("TaskStatus").InnerText.Equals("Complete", StringComparison.OrdinalIgnoreCase)
                    && !statusDoc.SelectSingleNode("MTTaskResult").SelectSingleNode("TaskStatus").InnerText.Equals("Error", StringComparison.OrdinalIgnoreCase)));

            Messages = "0105:托利多bPlus(新) 传称失败";

            //读取结果文件
            string xmlRes = "";
            // result.xml is parsed after both Complete and Error statuses.
            using (StreamReader sr = new StreamReader(taskDir + "\\result.xml"))
            {
                xmlRes = sr.ReadToEnd();
                sr.Close();
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xmlRes);
                if (doc.SelectSingleNode("MTTaskResult") != null)
                {
                    // If the root has no ReturnCode child, no per-scale entries are reported and
                    // the method still ends with the completion message and 1.
                    if (doc.SelectSingleNode("MTTaskResult").SelectSingleNode("ReturnCode") != null)
                    {
                        // The i-th ScaleResults child is paired with chosenScales[i], so this
                        // relies on results arriving in DeviceList order.
                        for (int i = 0, loopTo = doc.SelectSingleNode("MTTaskResult").SelectSingleNode("ScaleResults").ChildNodes.Count; i < loopTo; i++)
                        {
                            string retrunCode = doc.SelectSingleNode("MTTaskResult").SelectSingleNode("ScaleResults").ChildNodes[i].SelectSingleNode("ReturnCode").InnerText;
                            Messages = "IP:[" + chosenScales[i].IPAddress + "]传称结果:" + retrunCode;
                            BalanceResult = new km_balance_c.Model.RespBalanceResult();
                            BalanceResult.Ip = chosenScales[i].IPAddress;
                            BalanceResult.Port = chosenScales[i].Port.ToString();
                            BalanceResult.Status = 1;
                            // Any return code other than "OK" marks that scale -1 and appends the
                            // ErrorMessage text; the overall return value stays 1.
                            if (retrunCode != "OK")
                            {
                                string errorMessage = doc.SelectSingleNode("MTTaskResult").SelectSingleNode("ScaleResults").ChildNodes[i].SelectSingleNode("ErrorMessage").InnerText;//错误原因界面提示
                                Messages = "IP:[" + chosenScales[i].IPAddress + "]传称结果:" + retrunCode + ";" + "描述:" + errorMessage;
                                BalanceResult.Status = -1;
                            }
                            ErrCollention(Messages);
                            BalanceResult.Message = Messages;
                            ListBalanceResult(BalanceResult);
                        }
                    }
                }
                else
                {
                    Messages = "0105:托利多bPlus(新) 传称失败";
                    ErrCollention(Messages);
                    BalanceResult = new km_balance_c.Model.RespBalanceResult();
                    BalanceResult.Message = Messages;
                    BalanceResult.Status = -1;
                    ListBalanceResult(BalanceResult);
                    return -1;
                }

            };
            Messages = "0105:托利多bPlus(新) 传输操作完成";
            ErrCollention(Messages);
            BalanceResult = new km_balance_c.Model.RespBalanceResult();
            BalanceResult.Message = Messages;
            BalanceResult.Status = 1;
            ListBalanceResult(BalanceResult);
            return 1;
        }

        //生成 Item/ExtraText/PresetDefinition 文件 item_component 成份表 数据库不一定有
         private bool Balance_Exp_Item(DataTable dt, string fileNo, IPModle mode=null)
        {
            // When no model is passed, the first configured scale is used.
            if (mode == null && Km_BalanceParm.ListIPAddress.Count > 0)
            {
                mode = Km_BalanceParm.ListIPAddress[0];//批量操作名称统一
            }

            string itemFile = Km_BalanceParm.FileDir + @"\bPlusNew\Item" + fileNo + ".xml";
            string extraTextFile = Km_BalanceParm.FileDir + @"\bPlusNew\ExtraText" + fileNo + ".xml";
            string presetFile = Km_BalanceParm.FileDir + @"\bPlusNew\PresetDefinition" + fileNo + ".xml";

            bool hasComponent = false;
            if (dt.Columns.Contains("item_component"))
                hasComponent = true;

            //快捷键布局计算
            decimal exactKeyRows = (dt.Rows.Count / 11m);
            long keyRow = 1;//用于控制换行
            long keyIndex = 1;
            long row = 1;//控制Y轴位置行数
            long column = 1;//控制X轴位置列数
            long level = 1;//层级
            long levelsBefore = 0;
            decimal keyRows = Math.Ceiling(exactKeyRows);

            StringBuilder strPLUXML = new StringBuilder();
            StringBuilder strxmlExtra = new StringBuilder();
            StringBuilder strPresetDefinition = new StringBuilder();

            // With the cache enabled and filled, the stored bodies are closed and written under
            // this fileNo without reading dt, so this scale gets the same content as the scale
            // that built the cache.
            if (ib_bplussame && is_bplusitem.Length > 0) //复用上次生成的内容
            {               
                strPLUXML.Append(is_bplusitem);
                strxmlExtra.Append(is_bplusextra);
                strPresetDefinition.Append(is_bplusDef);
                strPLUXML.Append("</Data>");
                strxmlExtra.Append("</Data>");
                strPresetDefinition.Append("</PresetDefinition></Data>");

                Km_Balance_Class.Writefile2(itemFile, strPLUXML.ToString());
                Km_Balance_Class.Writefile2(extraTextFile, strxmlExtra.ToString());
                Km_Balance_Class.Writefile2(presetFile, strPresetDefinition.ToString());
                return true;
            }
            else
            {
                strPLUXML.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Data>");
                strxmlExtra.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Data>");
                strPresetDefinition.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Data><PresetDefinition>");

                int itemNo = 0;
                foreach (DataRow rw in dt.Rows)
                {
                    // Only rows with auto_flag "1" are exported; itemNo and keyIndex do not advance for
                    // skipped rows, so tare, tax and key positions stay contiguous.
                    if (rw["auto_flag"].ToString() != "1")
                    {
                        continue;
                    }

                    itemNo = itemNo + 1;
                    strPLUXML.Append("<item><PLU>" + rw["item_subno"].ToString() + "</PLU>");//拼凑PLU对象
                    strPLUXML.Append("<DepartmentID>0</DepartmentID>");
                    strPLUXML.Append("<AlternativeItemIDs><AlternativeItemID>" + rw["item_subno"].ToString() + "</AlternativeItemID></AlternativeItemIDs>");
                    strPLUXML.Append("<Descriptions>");
                    // SecurityElement.Escape replaces XML special characters such as & and <.
                    // FullName "1" sends item_name; any other value sends item_subname.
                    strPLUXML.Append("<Description  Type=\"ItemName\" Language=\"zho\" >" + System.Security.SecurityElement.Escape(Km_BalanceParm.FullName == "1" ? rw["item_name"].ToString() : rw["item_subname"].ToString()) + "</Description>");
                    strPLUXML.Append("<Description Type=\"ExtraText\" ID=\"" + rw["item_subno"].ToString().Trim() + "\"/>");
                    strPLUXML.Append("</Descriptions>");
                    // TareID, and TaxRuleID below, are the running count of exported items, so the
                    // third exported item gets 3 for both.
                    strPLUXML.Append("<CategoryIDs><CategoryID>0</CategoryID></CategoryIDs><ItemGroupID>0</ItemGroupID><Tares><TareID>" + itemNo + "</TareID></Tares>");

                    string salePrice;
                    // The special price is used only when it is nonzero and SpecPrice is "1".
                    // Math.Round on a decimal rounds halves to even, so 2.345 becomes 2.34.
                    if (rw["spec_price"] != null && ( Km_ConverHelper.ToDecimal(rw["spec_price"])) != 0 && Km_BalanceParm.SpecPrice == "1")
                    {
                        salePrice = Math.Round(Km_ConverHelper.ToDecimal(rw["spec_price"]), 2).ToString();
                    }
                    else
                    {
                        salePrice = Math.Round(Km_ConverHelper.ToDecimal(rw["sale_price"]), 2).ToString();
                    }

                    // Price index 1 falls back to the sale price when the table has no vip_price
                    // column or the item's vip_price is empty.
                    string vipPrice = salePrice;
                    if (rw.Table.Columns.Contains("vip_price") && !string.IsNullOrEmpty(rw["vip_price"].ToString()))
                    {
                        vipPrice = Math.Round(Km_ConverHelper.ToDecimal(rw["vip_price"]), 2).ToString();
                    }

                    string unitCode;
                    // Weighed items default to kilograms, and unit_no picks grams or half-kilos
                    // after lowercasing and trimming, so "G" also gives GRM; items not weighed are
                    // sold by the piece.
                    if (rw["weighing"].ToString() == "1")
                    {
                        unitCode = "KGM";
                        //unit_no可能有中文字符
                        if (rw["unit_no"].ToString().ToLower().Trim() == "克" || rw["unit_no"].ToString().ToLower().Trim() == "g")
                            unitCode = "GRM";
                        if (rw["unit_no"].ToString().ToLower().Trim() == "斤" || rw["unit_no"].ToString().ToLower().Trim() == "500g")
                            unitCode = "500g";
                    }
                    else
                    {
                        unitCode = "PCS";
                    }

                    //Software Supply PLU to Scale(s); Yes; Prices; 必需打开 Items
                    string bprice = "False";
                    string bdiscount = "False";
                    // BalancePrc "1" sets both the discount flag and the price override flag on
                    // both price entries; otherwise both stay False.
                    if (Km_BalanceParm.BalancePrc == "1")
                    {
                        bprice = "True";
                        bdiscount = "True";
                    }

                    string validDays = rw["valid_days"].ToString();
                    if(string.IsNullOrEmpty(validDays))
                    {
                        validDays = "";
                    }
                    // Index 0 carries the base sale price and index 1 the VIP price, both with the
                    // same unit and flags.
                    strPLUXML.Append("<ItemPrices><ItemPrice index=\"0\" Currency=\"CNY\" Quantity=\"0\" DiscountFlag=\"" + bdiscount + "\" PriceOverrideFlag=\"" + bprice + "\" UnitOfMeasureCode=\"" + unitCode + "\" ValueTypeCode=\"BasePrice\">" + salePrice + "</ItemPrice>");
                    strPLUXML.Append("<ItemPrice index=\"1\" Currency=\"CNY\" Quantity=\"0\" DiscountFlag=\"" + bdiscount + "\" PriceOverrideFlag=\"" + bprice + "\" UnitOfMeasureCode=\"" + unitCode + "\" ValueTypeCode=\"BasePrice\">" + vipPrice + "</ItemPrice></ItemPrices>");
                    strPLUXML.Append("<Taxes><TaxRuleID>" + itemNo + "</TaxRuleID></Taxes>");
                    //有效期取相对天数
                    strPLUXML.Append("<Dates><DateOffset Type=\"BestBefore\" PrintFormat=\"YYMMDD\" UnitOfOffset=\"day\">" + validDays + "</DateOffset>");
                    strPLUXML.Append("<DateOffset Type=\"PackedDate\" PrintFormat=\"YYMMDD\" UnitOfOffset=\"day\">0</DateOffset>");
                    // valid_days fills both the best-before and the sell-by offset; an empty value
                    // leaves both elements empty.
                    strPLUXML.Append("<DateOffset Type=\"SellBy\" PrintFormat=\"Days\" UnitOfOffset=\"day\">" + validDays + "</DateOffset></Dates>");
                    strPLUXML.Append("<Barcodes><BarcodeID>" + rw["item_subno"].ToString() + "</BarcodeID></Barcodes>");
                    strPLUXML.Append("<LabelFormats><LabelFormatID Index=\"1\">" + Km_ConverHelper.ToInt64(rw["item_subno"].ToString()) + "</LabelFormatID></LabelFormats>");
                    strPLUXML.Append("<FixedQuantity UnitOfMeasureCode=\"PCS\">0</FixedQuantity>");
                    strPLUXML.Append("<TraceabilityFlag>True</TraceabilityFlag></item>");

                    // ETTexts comes from item_component when that column exists and has a value;
                    // other2 and other3 fill the second and third lines when their columns exist.
                    string ETTexts = "";
                    if (hasComponent && rw.Table.Columns.Contains("item_component") && !string.IsNullOrEmpty(rw["item_component"].ToString()))
                    {
                        ETTexts = rw["item_component"].ToString();
                    }

                    string ETText1 = "";
                    string ETText2 = "";
                    if (rw.Table.Columns.Contains("other2"))
                    {
                        ETText1 = rw["other2"].ToString();
                    }

                    if (rw.Table.Columns.Contains("other3"))
                    {
                        ETText2 = rw["other3"].ToString();
                    }
                    if (ETText1 == null)
                    {
                        ETText1 = "";
                    }
                    if (ETText2 == null)
                    {
                        ETText2 = "";
                    }

                    if (ETTexts != "" || ETText1 != "" || ETText2 != "")
                    {
                        //三项都为空 不输出小票辅助信息
                        strxmlExtra.Append("<ExtraText><ID>" + Km_ConverHelper.ToInt64(rw["item_subno"].ToString()) + "</ID><Name>ET" + Km_ConverHelper.ToInt64(rw["item_subno"].ToString()) + "</Name><DepartmentID>0</DepartmentID>" +
                        "<Language>zho</Language>" + "<ETTexts>" +
                        "<ETText FontSize=\"1\" Index=\"0\">" + System.Security.SecurityElement.Escape(ETTexts) + "</ETText>" +
                        "<ETText FontSize=\"1\" Index=\"1\">" + System.Security.SecurityElement.Escape(ETText1) + "</ETText>" +
                        "<ETText FontSize=\"1\" Index=\"2\">" + System.Security.SecurityElement.Escape(ETText2) + "</ETText>" + "</ETTexts></ExtraText>");
                    }

                    //快捷键分配 7行11列

                    if (keyRow * 11 <= 154)
                    {
                        // The first 11 items fill row 1 at columns 1 to 11. Keys are placed only
                        // while keyRow * 11 stays within 154, so at most 14 rows of 11 keys.
                        if (keyIndex <= 11)
                        {
                            row = keyRow - 7 * levelsBefore;
                            column = keyIndex;
                        }

                        if (keyIndex > 11)
                        {
                            // After the first row the column count starts again at 1: keyIndex 12
                            // with keyRow 2 gives row 2, column 12 - 11 = 1, and keyIndex 23 with
                            // keyRow 3 gives row 3, column 1.
                            if (keyIndex > 11 * (keyRow - 1))
                            {
                                row = keyRow - 7 * levelsBefore;
                                column = keyIndex - 11 * (keyRow - 1);
                            }
                        }

                        //超过77个 使用第二层
                        if (keyIndex > 77)
                        {
                            // From key 78 on, keys go to level 2 and rows restart. At keyIndex 78
                            // keyRow is 8, so the row is 8 - 7 = 1 and the column is 78 - 77 = 1.
                            level = 2;//层级增加
                            levelsBefore = 1;
                            row = keyRow - 7 * levelsBefore;
                        }

                        // A PresetPage element with ID 1 and KeyCount 77 is appended before every
                        // key, not once per file.
                        strPresetDefinition.Append("<PresetPage><ID>1</ID><KeyCount>77</KeyCount></PresetPage>");
                        strPresetDefinition.Append("<PresetKey><PageID>1</PageID><Type>PLU</Type><Row>" + row + "</Row>" +
                            "<Column>" + column + "</Column><Level>" + level + "</Level>" +
                            "<Destination DepartmentID=\"1\">" + Km_ConverHelper.ToInt64(rw["item_subno"].ToString()) + "</Destination></PresetKey>");

                        // Moves to the next row after every 11th key, but never past the row count
                        // keyRows.
                        if ((keyIndex % 11) == 0 && keyRow < keyRows)
                        {
                            keyRow = keyRow + 1;
                        }
                    }

                    // keyIndex advances for every exported item, also past the 154-key limit.
                    keyIndex = keyIndex + 1;
                }

                // The cache is saved before the closing tags are added, because the reuse path
                // appends those tags itself.
                if (ib_bplussame)//保存操作记录
                {
                    is_bplusitem = strPLUXML.ToString();
                    is_bplusextra = strxmlExtra.ToString();
                    is_bplusDef = strPresetDefinition.ToString();
                }

                strPLUXML.Append("</Data>");
                strxmlExtra.Append("</Data>");
                strPresetDefinition.Append("</PresetDefinition></Data>");

                // All three files are written even when a builder holds only its opening and
                // closing tags.
                Km_Balance_Class.Writefile2(itemFile, strPLUXML.ToString());
                Km_Balance_Class.Writefile2(extraTextFile, strxmlExtra.ToString());
                Km_Balance_Class.Writefile2(presetFile, strPresetDefinition.ToString());
                return true;
            }
        }
    }
}
