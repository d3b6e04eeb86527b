/*
 * Exports scale goods data from a DataTable into tab-separated text files and pushes them to label
 * scales through the native AclasSDK library. Scale addresses live in an INI file under
 * Km_BalanceParm.FileDir: GetIpByIniFile reads it and seeds it when it is missing, and
 * SetIpToIniFile rewrites it. Balance_Trans first checks that the SDK files exist. It then either
 * sends to each chosen, reachable scale in turn, or hands over to TaskModeTrans, which sends one
 * export to all reachable scales in a single multi-address call. In both paths Balance_Exp writes
 * the files before the SDK is initialized, and AclasSDK_Finalize runs after the send.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;

namespace km_balance_c.Km_Balance_All
{
    /// <summary>
    ///  0205	顶尖LS系列
    /// </summary>
   public  class Km_Lsm3 : Km_Balance_Class
   {
       /// <summary>
       /// Each transfer path calls this with an empty string passed by reference, and pairs it with
       /// AclasSDK_Finalize after its send calls; a false return stops the whole transfer with -1.
       /// </summary>
       [DllImport("AclasSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
       public static extern bool AclasSDK_Initialize(ref string Adjuct);//初始化动态库

       //释放动态库
       [DllImport("AclasSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
       public static extern bool AclasSDK_Finalize();
      //任务进度回调 
       [DllImport("AclasSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
       public static extern void TASSDKOnProgressEvent(UInt32 nErrorCode, UInt32 Index, UInt32 Total, ref StringBuilder lpUserData);
      //执行任务 阻塞式
       [DllImport("AclasSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
       public static extern Int32 AclasSDK_Sync_ExecTaskA_PB(StringBuilder Addr,UInt32 Port,UInt32 ProtocolType,UInt32 ProcType,UInt32 DataType, StringBuilder FileName);
     
       /// <summary>
        /// 
        /// </summary>
        /// <param name="Addr">标签打印机设备的IP地址列表,最多32个IP地址，单个地址长度不能超过47字节</param>
        /// <param name="ProcType">子任务的类型：参考AC_PROC_TYPE</param>
        /// <param name="DataType">数据类型：参考AC_DATA_TYPE</param>
        /// <param name="FileName">数据文件的名称</param>
        /// <returns></returns>
       [DllImport("AclasSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
       public static extern Int32 AclasSDK_Sync_MT_ExecTaskA_PB(StringBuilder Addr, UInt32 ProcType, UInt32 DataType, [MarshalAs(UnmanagedType.LPStr)] StringBuilder FileName);
       //中断任务
       [DllImport("AclasSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
       public static extern void AclasSDK_StopTask(Int64 THandle);

       /// <summary>
       /// The first four characters are the type code that Balance_Trans compares against each
       /// scale, and the text before the asterisk is stored as the BalanceType of every scale read
       /// from the INI file.
       /// </summary>
       public static string BalanceType = "0205:顶尖LS系列*Km_Lsm3";
       /// <summary>
       /// Static, so it holds the value read for the most recently processed scale and is shared by
       /// every instance.
       /// </summary>
       public static string vipprice = "0";

       //从文件初始化秤的默认名称
       public override void IniDefaultStr()
       {
           // GetIpByIniFile, SetIpToIniFile and Balance_Trans all open this path, so it must be
           // set before any of them runs.
           DefaultIpFile = Km_BalanceParm.FileDir + @"\DJ-LSM3.ini";

           AllIpFile = "";
           DefaultPlu = "C:\\output.txt";
           DefaultMemo = "本款秤支持直接传秤，配置文件 " + DefaultIpFile;
           DefaultNotes = "请确认程序根目录下有文件（AclasSDKConsole.exe，AclasSDK.dll）多台秤时，增加多个ip即可";

       }

       /// <summary>
       /// 从ini文件获取ip
       /// </summary>
       /// <returns></returns>
       public override List<IPModle> GetIpByIniFile()
       {
           List<IPModle> ipList = new List<IPModle>();
           // A missing file is seeded with two chosen sample scales on port 5003, so a first run,
           // or a run after SetIpToIniFile deleted the file for an empty list, still returns
           // entries.
           if (!File.Exists(DefaultIpFile))
           {
               Km_IniFile DefaltIpfile = new Km_IniFile(DefaultIpFile);
               DefaltIpfile.WriteString("CONFIG", "version", "1");
               DefaltIpfile.WriteString("1", "configs", "1");
               DefaltIpfile.WriteString("1", "PORT", "5003");
               DefaltIpfile.WriteString("1", "IP", "192.168.252.123");

               DefaltIpfile.WriteString("2", "configs", "1");
               DefaltIpfile.WriteString("2", "PORT", "5003");
               DefaltIpfile.WriteString("2", "IP", "192.168.252.124");
           }

           if (File.Exists(DefaultIpFile))
           {
               // Sections are read by number from 1 to 200; a section without an IP is skipped
               // rather than ending the scan, so gaps in the numbering are allowed and any scale
               // beyond section 200 is ignored.
               for (int i = 1; i <= 200; i++)
               {
                   Km_IniFile DefaltIpfile = new Km_IniFile(DefaultIpFile);
                   var IP = DefaltIpfile.ReadString(i.ToString(), "IP", "");
                   var IsChoose = DefaltIpfile.ReadString(i.ToString(), "configs", "0");
                   // IsChoose falls back to "0" when the configs key is absent, so an entry
                   // written without that key is listed but not selected for transfer.
                   if (IP != "")
                   {
                       // BalanceName is the section number, so a scale's name shifts whenever
                       // SetIpToIniFile renumbers the list.
                       IPModle newMode = new IPModle()
                       {

                           IsChoose = IsChoose,
                           IPAddress = IP,
                           Port = DefaltIpfile.ReadString(i.ToString(), "PORT", ""),
                           BalanceName = i.ToString(),
                           BalanceType = BalanceType.Substring(0, BalanceType.IndexOf("*"))

                       };
                       // GetIPMemo is called on each entry before it is added, mirroring SetIPMemo
                       // in SetIpToIniFile.
                       GetIPMemo(newMode);
                       ipList.Add(newMode);
                   }
               

               }
              

           }


           return ipList;
       }

       /// <summary>
       /// 把所有秤的文件全部覆盖 
       /// </summary>
       /// <param name="ipList"></param>
       public override void SetIpToIniFile(List<IPModle> ipList)
       {
           // A null or empty list leaves no file at all, so the next GetIpByIniFile call writes
           // the sample entries again.
           if (ipList == null || ipList.Count == 0)
           {
               File.Delete(DefaultIpFile);
               return;
           }


           // The file is deleted and rebuilt with sections numbered 1..n in list order; any other
           // keys in the old file, such as vipprice read by Balance_Trans, are not written back.
           File.Delete(DefaultIpFile);
           Km_IniFile Df_SetIpfile = new Km_IniFile(DefaultIpFile);
           for (int i = 0; i < ipList.Count; i++)
           {
               IPModle newMode = ipList[i];
               // Section numbers are list position plus one, which is the same numbering
               // Balance_Trans uses to look up per-scale keys by loop index.
               Df_SetIpfile.WriteString((i + 1).ToString(), "configs", newMode.IsChoose);
               Df_SetIpfile.WriteString((i + 1).ToString(), "IP", newMode.IPAddress);
               Df_SetIpfile.WriteString((i + 1).ToString(), "PORT", newMode.Port);
               SetIPMemo(newMode);
           }

       }

    


       /// <summary>
       /// 传秤
       /// </summary>
       /// <param name="dt"></param>
       /// <returns></returns>
       public override int Balance_Trans(DataTable dt)
       {
           string Adjuct = "";
           BalanceResult = new Model.RespBalanceResult();
           // Both SDK files must sit in FileDir; when either is missing, one result with status -1
           // is recorded and nothing is exported or sent.
           if (!File.Exists(Km_BalanceParm.FileDir + "\\AclasSDKConsole.exe"))
           {
               Messages = Km_BalanceParm.FileDir + "\\AclasSDKConsole.exe不存在系统请检查!";
               ErrCollention(Messages);
               BalanceResult.Message = Messages;
               BalanceResult.Status = -1;
               ListBalanceResult(BalanceResult);
               return -1;
           }

           if (!System.IO.File.Exists(Km_BalanceParm.FileDir + "\\AclasSDK.dll"))
           {
               Messages = Km_BalanceParm.FileDir + "\\AclasSDK.dll不存在系统请检查!";
               ErrCollention(Messages);
               BalanceResult.Message = Messages;
               BalanceResult.Status = -1;
               ListBalanceResult(BalanceResult);
               return -1;
           }
           // With LSM3Mode "1" the per-scale loop below is skipped entirely, and TaskModeTrans's
           // return value is returned unchanged.
           if (Km_BalanceParm.LSM3Mode == "1")
           {
               return TaskModeTrans(dt);
           }

           Int32 ret;
           Km_IniFile iniFile = new Km_IniFile(DefaultIpFile);
           // Scales are handled one after another, each with its own export, SDK initialization
           // and finalization; a failed scale does not stop the next unless initialization itself
           // fails.
           for (int i = 0; i < Km_BalanceParm.ListIPAddress.Count; i++)
           {
               if (Km_BalanceParm.ListIPAddress[i].IsChoose != "1")
               {
                   continue;
               }

               // Only scales whose type code starts with 0205 are sent here; entries of other
               // scale types in the shared list are passed over.
               if (Km_BalanceParm.ListIPAddress[i].BalanceType.Substring(0, 4) != "0205")
               {
                   continue;
               }


               string ServiceIP = Km_BalanceParm.ListIPAddress[i].IPAddress;
               string PluFilename = Km_BalanceParm.PLUFileName;
               // An empty port is set to 5003 in the shared list itself, so later readers of that
               // entry see the default too.
               if (Km_BalanceParm.ListIPAddress[i].Port.Length <= 0)
               {
                   Km_BalanceParm.ListIPAddress[i].Port = "5003";
               }
               UInt32 ServicePort = (UInt32)Convert.ToInt32(Km_BalanceParm.ListIPAddress[i].Port);

               // A fresh result record is added for each scale before the ping, and later steps
               // update its message and status in place; -1 marks a failure and 1 a completed
               // transfer.
               BalanceResult = new Model.RespBalanceResult();
               BalanceResult.Ip = ServiceIP;
               BalanceResult.Port = ServicePort.ToString();
               BalanceResult.ItemCount = dt.Rows.Count.ToString();
               ListBalanceResult(BalanceResult);
               // An unreachable scale gets status -1 and is skipped without exporting or touching
               // the SDK.
               if (!PingIp(ServiceIP))
               {
                   Messages = "[IP:" + ServiceIP + "]ping不通,传称操作跳过此称！";
                   Km_Log.WriteLog("[IP:" + ServiceIP + "]ping不通,,传称操作跳过此称！");

                   // The message box is suppressed when any of the AutoTrans, DWT_Trans or
                   // GD_Trans flags is "1", but the log line and the result record are still
                   // written.
                   if (Km_BalanceParm.AutoTrans != "1" && Km_BalanceParm.DWT_Trans != "1" && Km_BalanceParm.GD_Trans != "1")   //自动 东方通传秤操作不需要提醒
                   {
                       ErrCollention(Messages);
                   }

                   BalanceResult.Message = Messages;
                   BalanceResult.Status = -1;
                   ListBalanceResult(BalanceResult);
                   continue;
               }

               // The INI section is i + 1 because SetIpToIniFile numbers sections from 1 in list
               // order; the key defaults to "0" when absent.
               vipprice = iniFile.ReadString((i + 1).ToString(), "vipprice", "0");


               // Files are exported per scale because Balance_Exp takes the scale entry to choose
               // its rows, so each scale receives its own PLU file.
               Balance_Exp(dt, Km_BalanceParm.ListIPAddress[i]);

               // A failed initialization returns -1 at once, so the scales after this one are not
               // attempted and keep no result of their own.
               if (!AclasSDK_Initialize(ref Adjuct))
               {
                   Messages = "[0205:顶尖LS系列]初始化失败!";
                   ErrCollention(Messages);
                   BalanceResult.Message = Messages;
                   BalanceResult.Status = -1;
                   ListBalanceResult(BalanceResult);
                   return -1;
               }

               // The PLU file goes first with data type 0; the note and hotkey files are sent only
               // when this first send returns 0.
               ret = AclasSDK_Sync_ExecTaskA_PB(new StringBuilder(ServiceIP), ServicePort, 0x00, 0x00, 0x00, new StringBuilder(PluFilename));


               // On any nonzero code the SDK is finalized here and the scale is marked -1; a
               // return of 266 gets a message asking to check the network, and any other code is
               // reported as it is.
               if (ret != 0)
               {
                   AclasSDK_Finalize();
                   if (ret == 266)
                   {
                       Messages = "[IP: " + ServiceIP + "]连接不通：" + ret.ToString() + ";请检查网络！";

                       ErrCollention(Messages);
                       BalanceResult.Message = Messages;
                       BalanceResult.Status = -1;
                       ListBalanceResult(BalanceResult);
                   }
                   else
                   {
                       Messages = "[IP: " + ServiceIP + "]发送数据结果：" + ret.ToString();

                       ErrCollention(Messages);
                       BalanceResult.Message = Messages;
                       BalanceResult.Status = -1;
                       ListBalanceResult(BalanceResult);
                   }
               }
               else
               {
                   Km_Log.WriteLog("0205 传称IP：" + ServiceIP + "||结果：" + ret.ToString());


                    // Note1 to Note4 are sent with data types 12, 13, 14 and 28 in that order; a
                    // file that Balance_Exp did not write is not sent, and a failed note send is
                    // only logged and still lets the scale end with status 1.
                    if (Km_BalanceParm.TransMemo == "1")  //传输备注信息
                    {
                        UInt32 Memo_Num = 12;
                        for (int j = 1; j < 5; j++)
                        {
                            string Memo_filename = "C:\\Note" + j.ToString() + ".txt";
                            if (j == 1)
                            {
                                Memo_Num = 12;
                            }
                            if (j == 2)
                            {
                                Memo_Num = 13;
                            }
                            if (j == 3)
                            {
                                Memo_Num = 14;
                            }
                            if (j == 4)
                            {
                                Memo_Num = 28;
                            }
                            // Balance_Exp deletes all four note files before writing only the
                            // non-empty ones, so a file from an earlier export is never sent with
                            // new data.
                            if (File.Exists(Memo_filename))
                            {
                                ret = AclasSDK_Sync_ExecTaskA_PB(new StringBuilder(ServiceIP), ServicePort, 0x00, 0x00, Memo_Num, new StringBuilder(Memo_filename));
                                if (ret != 0)
                                {
                                    Messages = "[IP: " + ServiceIP + "]备注"+j.ToString()+"信息发送失败：" + ret.ToString();
                                    Km_Log.WriteLog(Messages);
                                }
                                Km_Log.WriteLog("0205 传称IP备注"+j.ToString()+"："+ ServiceIP + "||结果：" + ret.ToString());
                            }
                        }
                    }
                    // The hotkey file always exists after Balance_Exp, but it is sent only when
                    // HotKey is exactly "YES"; a failure here is logged and does not change the
                    // status.
                    if (Km_BalanceParm.HotKey == "YES")  //传输热键信息
                   {
                       string Hotkey_filename = "C:\\HotKey.txt";
                       ret = AclasSDK_Sync_ExecTaskA_PB(new StringBuilder(ServiceIP), ServicePort, 0x00, 0x00, 3, new StringBuilder(Hotkey_filename));
                       if (ret != 0)
                       {
                           Messages = "[IP: " + ServiceIP + "]热键信息发送失败：" + ret.ToString();
                           Km_Log.WriteLog(Messages);
                       }
                   }
                   // The SDK is finalized once per scale, matching the initialization done for
                   // that scale.
                   AclasSDK_Finalize();
                   Messages = "[IP: " + ServiceIP + "]传称完成！";
                   ErrCollention(Messages);
                   BalanceResult.Message = Messages;
                   BalanceResult.Status = 1;
                   ListBalanceResult(BalanceResult);


               }
           }
           // Returns 1 whenever the loop completes, even if every scale failed or none was chosen;
           // per-scale outcomes are only in the result records.
           return 1;
       }

       /// <summary>
       /// Builds one address list from the chosen scales that answer a ping, writes one export that
       /// is not tied to any scale, and sends it to all of them in one blocking call under a single
       /// initialize/finalize pair.
       /// </summary>
       public  int TaskModeTrans(DataTable dt)
       {
                  
           string Adjuct = "";
           StringBuilder  multipleString = new StringBuilder();
           string serviceIP;
           // Unlike the sequential path, scales are picked only by IsChoose, and the message box
           // for an unreachable scale is always shown.
           for (int i = 0; i < Km_BalanceParm.ListIPAddress.Count; i++)
           {
             
               if (Km_BalanceParm.ListIPAddress[i].IsChoose != "1")
               {
                   continue;
               }

               serviceIP = Km_BalanceParm.ListIPAddress[i].IPAddress;

               if (Km_BalanceParm.ListIPAddress[i].Port.Length <= 0)
               {
                   Km_BalanceParm.ListIPAddress[i].Port = "5003";
               }

               BalanceResult = new Model.RespBalanceResult();
               BalanceResult.Ip = serviceIP;
               BalanceResult.Port = Km_BalanceParm.ListIPAddress[i].Port;
               BalanceResult.ItemCount = dt.Rows.Count.ToString();
               ListBalanceResult(BalanceResult);
               if (!PingIp(serviceIP))
               {
                   Messages = "[" + serviceIP + "]ping不通,传称操作跳过此称！";
                   ErrCollention(Messages);
                   Km_Log.WriteLog("[" + serviceIP + "]ping不通,,传称操作跳过此称！");
                   BalanceResult.Message = Messages;
                   BalanceResult.Status = -1;
                   ListBalanceResult(BalanceResult);
                   continue;
               }
               // Each reachable address is followed by a comma, and the trailing comma is trimmed
               // below; two reachable scales give "first,second".
               multipleString.Append(serviceIP);
               multipleString.Append(',');
           }

           string multiIP = multipleString.ToString().TrimEnd(',');
           Km_Log.WriteLog("顶尖LS系列(多线程) 组装传秤的ip:" + multiIP);
           // With no reachable chosen scale, nothing is exported or sent and -1 is returned
           // without adding another result record.
           if (multiIP.Length <= 0)
           {
               return -1;
           }
           // No scale entry is passed, so GetFilterRows gets null and the same file set goes to
           // every scale in the list.
           Balance_Exp(dt);
           if (!AclasSDK_Initialize(ref Adjuct))
           {
               Messages = "[0205:顶尖LS系列(多线程)]初始化失败!";
               ErrCollention(Messages);
               BalanceResult.Message = Messages;
               BalanceResult.Status = -1;
               ListBalanceResult(BalanceResult);
               return -1;
           }

         // Ports are not part of this call; the port of each entry only appears in its result
         // record.
         Int32  ret = AclasSDK_Sync_MT_ExecTaskA_PB(new StringBuilder(multiIP), 0x00, 0x00, new StringBuilder(Km_BalanceParm.PLUFileName));
          AclasSDK_Finalize();
          // The batch outcome goes to each reachable scale's result; a nonzero code fails them all.
          Messages = ret == 0 ? "[0205:顶尖LS系列(多线程)]传称完成！" : "[0205:顶尖LS系列(多线程)]发送数据结果：" + ret.ToString();
          ErrCollention(Messages);
          // Scales that failed the ping were already set to -1, so their records are not
          // overwritten here.
          foreach (Model.RespBalanceResult result in BalanceResults.Where(r => r.Status == 0))
          {
              result.Message = Messages;
              result.Status = ret == 0 ? 1 : -1;
          }


           // Returns 1 whenever the SDK was initialized, even if the batch send returned an error
           // code.
           return 1;
       }



       /// <summary>
       /// Writes the PLU file to Km_BalanceParm.PLUFileName, a hotkey file, and up to four note
       /// files from the rows that GetFilterRows returns for the given scale; only rows with
       /// auto_flag "1" are written, and the method always returns true.
       /// </summary>
       public override bool Balance_Exp(DataTable dt, IPModle mode = null)
       {
         


           DataRow[] drs = GetFilterRows(dt, mode);

           // These fixed paths must match the ones Balance_Trans sends after a successful PLU
           // transfer.
           string HotKey_filename = "C:\\HotKey.txt";     //热键

           string Infor_Buf1 = "C:\\Note1.txt";//信息缓冲区1
           string Infor_Buf2 = "C:\\Note2.txt";//信息缓冲区2
           string Infor_Buf3 = "C:\\Note3.txt";//信息缓冲区3
        string Info_buf4 = "C:\\Note4.txt";//信息缓冲区4 
           string Label_id	 = "";
        Km_IniFile item_labelIni = new Km_IniFile(Km_BalanceParm.FileDir+"\\Item_Label.ini");

        // The component column is optional; without it no Note1 content is gathered.
        bool isComponent = false;
           if (dt.Columns.Contains("item_component"))
           {
               isComponent = true;          
           }
           // Old note files are removed first, so a note type with no content in this export
           // leaves no file behind and is not sent.
           if (File.Exists(Infor_Buf1))
               File.Delete(Infor_Buf1);
           if (File.Exists(Infor_Buf2))
               File.Delete(Infor_Buf2);
           if (File.Exists(Infor_Buf3))
               File.Delete(Infor_Buf3);
           if (File.Exists(Info_buf4))
               File.Delete(Info_buf4);


           // The PLU file is tab-separated with a header row of 34 column names; each data row
           // appends 34 values in the same order, so adding or removing a column means changing
           // both.
           StringBuilder pluText = new StringBuilder();//商品资料
           StringBuilder strComponent = new StringBuilder();
           StringBuilder fileText = new StringBuilder();//热键
           StringBuilder other2Notes = new StringBuilder();//信息缓冲区1
           StringBuilder other1Notes = new StringBuilder();//信息缓冲区2
           StringBuilder other4Notes = new StringBuilder();//信息缓冲区4

                         //商品资料
           //文件头
           pluText.AppendLine("ID\t" +
               "ItemCode\t" +
               "DepartmentID\t" +
               "GroupID\t" +
               "Name1\t" +
               "Name2\t" +
               "Name3\t" +

               "Price\t" +
               "MemberPrice\t" +
               "UnitID\t" +

               "BarcodeType1\t" +
               "BarcodeType2\t" +

               "Label1ID\t" +
               "Label2ID\t" +

               "ProducedDate\t" +
               "FreshnessDate\t" +
               "ValidDate\t" +
               "PackageType\t" +
               "PackageWeight\t" +
               "PackagePrice\t" +
               "PackageRange\t" +
               "PackageDays\t" +
               "PackageHours\t" +
               "DiscountID\t" +
               "DiscountRate\t" +
               "TareID\t" +
               "LimitPrice\t" +
               "Flag1\t" +
               "Flag2\t" +
               "Flag3\t" +
               "ProducedDateRule\t" +
               "FreshnessDateFrom\t" +
               "ValidDateFrom\t" +
               "PackageDateFrom");


           // The hotkey file gets this header even when no row qualifies, so it is always written.
           fileText.AppendLine("ButtonIndex\tButtonValue");



           // The counter counts only rows that pass the auto_flag check, so the 224 hotkey limit
           // applies to exported rows, not to table rows.
           int i = 0;
           foreach (DataRow dr in drs)
           {
            

               // Rows not flagged "1" contribute to no file at all, neither PLU, hotkey nor notes.
               if (dr["auto_flag"].ToString() != "1") continue;

               i++;
               //热键
               if (i <= 224)
               {
                   if (dr["item_subno"].ToString() != "")
                   {
                       // The button index comes from flow_id and the value is the item_subno; a
                       // row with an empty item_subno gets no hotkey.
                       fileText.AppendLine(Km_ConverHelper.ToInt64(dr["flow_id"].ToString()) + "\t" + dr["item_subno"].ToString());
                   }

               }

               //组合商品
               if (isComponent == true)
               {
                   if (dr["item_component"].ToString() != "")
                   {
                       string strItem_component = dr["item_component"].ToString();
                       // Line breaks become the literal marker {$0A} and tabs are removed, so each
                       // entry stays on one line with exactly two tab-separated fields; the same
                       // cleaning is used for the other2, other1 and other4 texts below.
                       strItem_component = strItem_component.Replace("\r\n", "{$0A}").Replace("\n", "{$0A}").Replace("\t", "");

                       //商品资料
                       strComponent.AppendLine(Km_ConverHelper.ToInt64(dr["id"].ToString()) + "\t" + strItem_component);
                      
                   }
               }

               //信息缓冲区1
               if (dr.Table.Columns.Contains("other2"))
               {
                   // other2 text is gathered into the Note2 file, other1 into Note3 and other4
                   // into Note4, each keyed by the row id.
                   if (dr["other2"].ToString() != "")
                   {
                       string stritem_other2 = dr["other2"].ToString();
                       stritem_other2 = stritem_other2.Replace("\r\n", "{$0A}").Replace("\n", "{$0A}").Replace("\t", "");
                       other2Notes.AppendLine(Km_ConverHelper.ToInt64(dr["id"].ToString()) + "\t" + stritem_other2);
                       
                       
                   }
               }


               //信息缓冲区2
               if (dr.Table.Columns.Contains("other1"))
               {
                   if (dr["other1"].ToString() != "")
                   {
                       string stritem_other1 = dr["other1"].ToString();
                       stritem_other1 = stritem_other1.Replace("\r\n", "{$0A}").Replace("\n", "{$0A}").Replace("\t", "");
                       other1Notes.AppendLine(Km_ConverHelper.ToInt64(dr["id"].ToString()) + "\t" + stritem_other1);
                       
                   }
               }

               //信息缓冲区4
               if (dr.Table.Columns.Contains("other4"))
               {
                   if (dr["other4"].ToString() != "")
                   {
                       String stritem_other4 = dr["other4"].ToString();
                       stritem_other4 = stritem_other4.Replace("\r\n", "{$0A}").Replace("\n", "{$0A}").Replace("\t", "");
                       other4Notes.AppendLine(Km_ConverHelper.ToInt64(dr["id"].ToString()) + "\t" + stritem_other4);

                   }
               }

               //商品资料begin
               String item_subno = dr["item_subno"].ToString();

               //ID
               if (Km_ConverHelper.ToInt64(dr["id"].ToString()) >= 1)
               {
                   // A positive id is used as the PLU number; otherwise the last six characters of
                   // item_subno are used, so an id of 0 with item_subno "12345678" gives "345678",
                   // and a shorter item_subno is used whole.
                   pluText.Append(dr["id"].ToString() + "\t");
               }
               else if (item_subno.Length > 6)
               {
                   pluText.Append(item_subno.Substring(item_subno.Length - 6, 6) + "\t");
               }
               else
               {
                   pluText.Append(item_subno + "\t");
               }

               //ItemCode
               if (Km_BalanceParm.SXM == "1")
               {
                   // With SXM "1" the item code is item_subno; otherwise it is the id again.
                   pluText.Append(item_subno + "\t");   //商品内码
               }
               else
               {
                   pluText.Append(dr["id"].ToString() + "\t");
               }

               
               // FreshNo is padded on the left with spaces to two characters, so "5" becomes " 5";
               // a longer value is kept whole.
               pluText.Append(Km_BalanceParm.FreshNo.PadLeft(2, ' ') + "\t"); //DepartmentID
               pluText.Append("0\t");          //GroupID

               // The two extra tabs leave Name2 and Name3 empty.
               pluText.Append(dr["item_name"].ToString() + "\t\t\t");   //Name1/Name2/Name3

               String  price;
               // sale_price is used unless spec_price is non-zero and SpecPrice is "1"; the value
               // is rounded to two places and always printed with two decimals, so 3.456 gives
               // "3.46" and 5 gives "5.00".
               if ((dr["spec_price"] == null) || (Km_ConverHelper.ToDecimal(dr["spec_price"]) == 0) || (Km_BalanceParm.SpecPrice != "1"))
               {
                   price = Math.Round(Km_ConverHelper.ToDecimal(dr["sale_price"]), 2).ToString("######0.00");
               }
               else
               {
                   price = Math.Round(Km_ConverHelper.ToDecimal(dr["spec_price"]), 2).ToString("######0.00");
               }
               pluText.Append(price + "\t");   //Price
               // A null vip_price writes "0"; any other value is rounded and formatted like the
               // price.
               if (dr?["vip_price"] == null)
               {
                   pluText.Append("0" + "\t");
               } else
               {
                   pluText.Append(Math.Round(Km_ConverHelper.ToDecimal(dr["vip_price"]), 2).ToString("######0.00") + "\t");
               }
               // A unit that converts to 0 is written as 4; any other unit text is copied as it
               // is.
               if (Km_ConverHelper.ToInt64(dr["unit"].ToString()) == 0) //UnitID
               {
                   pluText.Append("4" + "\t");
               }
               else
               {
                   pluText.Append(dr["unit"].ToString() + "\t");
               }

               // The label comes from Item_Label.ini, keyed by "plu" plus the trimmed item_subno,
               // and defaults to "0".
               Label_id = item_labelIni.ReadString("item_label", "plu" + dr["item_subno"].ToString().Trim(), "0");          
               // The row's own label_id replaces the INI value only when the column exists,
               // VsersionSet matches that exact text and the INI gave a value other than "0".
               if (dt.Columns.Contains("label_id") && Km_BalanceParm.VsersionSet == "BALANCETOOLDIR:XLS" && Label_id != "0" )
               {
                   Label_id = dr["label_id"].ToString();
               }
                       
               //BarcodeType1/BarcodeType2
               pluText.Append((dr["bartype"].ToString() == "" ? "40" : dr["bartype"].ToString()) + "\t0\t");
               // An empty bartype is sent as 40, followed by a fixed 0 for the second barcode
               // column.
               pluText.Append(Label_id + "\t0\t");     //Label1ID/Label2ID
               // The date written is the time of export, so every row in one export carries the
               // same timestamp down to the second.
               pluText.Append(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "\t0\t");   //ProducedDate 和FreshnessDate

               pluText.Append(dr["valid_days"].ToString() + "\t0\t");   //ValidDate

               pluText.Append("0\t0\t");    //PackageType和PackageWeight
               // An empty packerror is written as 0.
               pluText.Append((dr["packerror"].ToString() == "" ? "0" : dr["packerror"].ToString()) + "\t");//PackagePrice
               pluText.Append("0\t0\t");    //PackageRange和PackageDays
               pluText.Append("0\t0\t0\t");     //PackageHours、DiscountID和DiscountRate
               pluText.Append("0\t");   //TareID
               // These and the remaining values are fixed constants, identical for every row.
               pluText.Append("60\t240\t1\t");  //LimitPrice秤最低限价,Flag1双价格开关,Flag2价盘价格开关
               pluText.Append("0\t"); //是否启用称端差额、议价、内码、全部不打印按钮，可选值：0:不启用，1:启用

               //日期、有效期读取方式，可选值： 
               //1:称端读取（当前时间日期YYYMMDD文件左补０）
               //2:打开状态读取
               //关闭状态，再按日期按钮,输入YYYMMDD后再按日期按钮
               //3:打开状态读取，在称端可以修改
               //4:称端读取（当前时间日期YYYMMDD文件左补空格）

               pluText.Append("1\t0\t1");  //ProducedDateRule,日期设置；FreshnessDateFrom生产日期格式；ValidDateFrom保质期格式

                   // Each data row ends with a bare line feed, while the header line was ended by
                   // AppendLine.
                   pluText.Append("\n");
           }

           // The hotkey file is written before the note files; Writefile is given null as its
           // third argument for every file written here.
           Writefile(HotKey_filename, fileText.ToString(), null);


           fileText.Clear();
           // Note1 holds the component texts and is written only when at least one non-blank entry
           // exists, under its own two-column header.
           if (!string.IsNullOrEmpty(strComponent.ToString().Trim()))
           {
               fileText.AppendLine("PLUID\tValue");
               fileText.AppendLine(strComponent.ToString().Trim());
           }
           if (!string.IsNullOrEmpty(fileText.ToString().Trim()))
           {
               Writefile(Infor_Buf1, fileText.ToString(), null);
           }
          


           fileText.Clear();
           // Same pattern for Note2, built from the other2 column.
           if (!string.IsNullOrEmpty(other2Notes.ToString().Trim()))
           {
               fileText.AppendLine("PLUID\tValue");
               fileText.AppendLine(other2Notes.ToString().Trim());
           }
           if (!string.IsNullOrEmpty(fileText.ToString().Trim()))
           {
               Writefile(Infor_Buf2, fileText.ToString(), null);
           }
          

           fileText.Clear();
           // Same pattern for Note3, built from the other1 column.
           if (!string.IsNullOrEmpty(other1Notes.ToString().Trim()))
           {
               fileText.AppendLine("PLUID\tValue");
               fileText.AppendLine(other1Notes.ToString().Trim());
           }
           if (!string.IsNullOrEmpty(fileText.ToString().Trim()))
           {
               Writefile(Infor_Buf3, fileText.ToString(), null);
           }
          


         //信息缓冲区4 
         fileText.Clear();
         // Same pattern for Note4, built from the other4 column.
         if (!string.IsNullOrEmpty(other4Notes.ToString().Trim()))
         {
             fileText.AppendLine("PLUID\tValue");
             fileText.AppendLine(other4Notes.ToString().Trim());
         }
         if (!string.IsNullOrEmpty(fileText.ToString().Trim()))
         {
             Writefile(Info_buf4, fileText.ToString(), null);
         }
         
           
          // The PLU file is written last, to the same path that both transfer paths pass to the
          // SDK.
          Writefile(Km_BalanceParm.PLUFileName, pluText.ToString(), null);


           // True is returned whether or not any row was exported; an empty result still leaves a
           // PLU file with only the header.
           return true;

       }
   }
}
