/*
 * An abstract base for scale drivers: derived classes supply IniDefaultStr, Balance_Trans and a
 * static BalanceType field, while the base handles scale addresses, PLU export and shared helpers.
 * Scale addresses live in the driver's own DefaultIpFile. Each scale's supplier, class, department
 * and memo sit in Km_BalanceParm.IniFileName under the scale type, so GetIpByIniFile and
 * SetIpToIniFile always pair with GetIPMemo and SetIPMemo. During a transfer, GetFilterRows picks
 * the goods meant for one scale, ErrCollention gathers messages into Err, and BalanceResults
 * collects per-scale outcomes. Most file, process and ping helpers catch their exceptions and
 * report through the log or a return value.
 */
using km_balance_c.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;

namespace km_balance_c
{
    /// <summary>
    /// 电子秤驱动基类
    /// </summary>
    public abstract class Km_Balance_Class
    {
        #region 参数
        /// <summary>
        /// GetIpByIniFile reads this path and SetIpToIniFile deletes and rewrites it.
        /// </summary>
        public string DefaultIpFile = "";   //秤地址文件
        public string AllIpFile = "";
        public string DefaultPlu = "";
        public string DefaultMemo = "";     //说明
        public string DefaultNotes = "";    //注意事项
        /// <summary>
        /// Only the latest message is kept here, while Err keeps every message of the run.
        /// </summary>
        public string Messages = "";        //最后一条信息
        public string IpIniStr = "";        //秤地址文件内容
        public bool ShowIniFile = false;    //传秤设置显示配置文件
        public RespBalanceResult BalanceResult = new RespBalanceResult();
        /// <summary>
        /// 本次传秤收集的信息
        /// </summary>
        public List<string> Err = new List<string>();
        /// <summary>
        /// 本次传秤每台秤的结果
        /// </summary>
        public List<RespBalanceResult> BalanceResults = new List<RespBalanceResult>();
        #endregion

        public abstract void IniDefaultStr();

        public abstract int Balance_Trans(DataTable dt);

        /// <summary>
        /// 秤类型(BalanceType中*前的部分)
        /// </summary>
        public string TypeName
        {
            get
            {
                // GetValue(null) reads a static field named BalanceType on the runtime derived
                // type, and its value must contain "*"; e.g. "ABC*1" gives "ABC".
                string type = GetType().GetField("BalanceType").GetValue(null).ToString();
                return type.Substring(0, type.IndexOf("*"));
            }
        }

        /// <summary>
        /// 读秤地址: [CONFIG] THREADNUM, [n] IP/PORT/NAME(是否传秤)/MEMO
        /// </summary>
        public virtual List<IPModle> GetIpByIniFile()
        {
            List<IPModle> list = new List<IPModle>();
            Km_IniFile ini = new Km_IniFile(DefaultIpFile);
            // THREADNUM says how many numbered sections to scan; a missing file, missing key or
            // non-numeric value reads as 0 and yields an empty list.
            int count = Km_ConverHelper.ToInt(ini.ReadString("CONFIG", "THREADNUM", "0"));
            for (int i = 1; i <= count; i++)
            {
                string ip = ini.ReadString(i.ToString(), "IP", "");
                // Sections without IP are skipped, but BalanceName keeps the section number, so
                // with THREADNUM=3 and no IP in [2] the list holds scales "1" and "3".
                if (ip == "") continue;
                // NAME counts as chosen only when it is exactly "1" or missing; any other value,
                // such as "0" or "Y", becomes "0".
                IPModle scale = new IPModle
                {
                    IPAddress = ip,
                    Port = ini.ReadString(i.ToString(), "PORT", ""),
                    BalanceName = i.ToString(),
                    IsChoose = ini.ReadString(i.ToString(), "NAME", "1") == "1" ? "1" : "0",
                    Memo = ini.ReadString(i.ToString(), "MEMO", ""),
                    BalanceType = TypeName
                };
                // GetIPMemo needs BalanceType and IPAddress already set, so it runs after the
                // initializer; a memo found in balance settings replaces the MEMO from the address
                // file.
                GetIPMemo(scale);
                list.Add(scale);
            }
            return list;
        }

        public virtual void SetIpToIniFile(List<IPModle> ipList)
        {
            // Deleting first drops sections of scales removed from the list; a null or empty list
            // leaves no address file, which GetIpByIniFile then reads as zero scales.
            File.Delete(DefaultIpFile);
            if (ipList == null || ipList.Count == 0) return;
            Km_IniFile ini = new Km_IniFile(DefaultIpFile);
            ini.WriteString("CONFIG", "THREADNUM", ipList.Count.ToString());
            // Sections are renumbered 1..n in list order, and BalanceName itself is never written,
            // so a name from an earlier read can differ from the new section number.
            for (int i = 0; i < ipList.Count; i++)
            {
                ini.WriteString((i + 1).ToString(), "IP", ipList[i].IPAddress);
                ini.WriteString((i + 1).ToString(), "PORT", ipList[i].Port);
                ini.WriteString((i + 1).ToString(), "NAME", ipList[i].IsChoose);
                ini.WriteString((i + 1).ToString(), "MEMO", ipList[i].Memo);
                // The per-scale keys go to Km_BalanceParm.IniFileName, which is not deleted, so
                // keys of scales dropped from the list stay there.
                SetIPMemo(ipList[i]);
            }
        }

        /// <summary>
        /// 导出PLU文件(逗号分隔, 首行为列名)
        /// </summary>
        public virtual bool Balance_Exp(DataTable dt, IPModle mode = null)
        {
            // Clone copies only the columns, so the export table has the full schema but only the
            // rows chosen for this scale; mode null exports every row.
            DataTable dtExp = dt.Clone();
            foreach (DataRow dr in GetFilterRows(dt, mode))
            {
                dtExp.ImportRow(dr);
            }
            string err = "";
            // The file at Km_BalanceParm.PLUFileName is overwritten whole each time.
            if (!DatatableToCSVFile(dtExp, Km_BalanceParm.PLUFileName, ref err))
            {
                Messages = "导出PLU文件失败:" + err;
                ErrCollention(Messages);
                return false;
            }
            return true;
        }

        #region 公用方法
        /// <summary>
        /// 收集信息
        /// </summary>
        public void ErrCollention(string msg)
        {
            // Each message is both kept for this transfer and written to the log.
            Err.Add(msg);
            Km_Log.WriteLog(msg);
        }

        /// <summary>
        /// 收集每台秤的结果(同一结果只收一次)
        /// </summary>
        public void ListBalanceResult(RespBalanceResult result)
        {
            // Contains decides duplicates, so passing the same result twice leaves one entry.
            if (!BalanceResults.Contains(result)) BalanceResults.Add(result);
        }

        public bool PingIp(string ip)
        {
            try
            {
                using (Ping ping = new Ping())
                {
                    // The timeout is 1000 ms; any status other than Success, or an exception such
                    // as an unknown host name, gives false.
                    return ping.Send(ip, 1000).Status == IPStatus.Success;
                }
            }
            catch (Exception ex)
            {
                Km_Log.WriteLog("PingIp", ip, ex);
                return false;
            }
        }

        /// <summary>
        /// 读秤的供应商、类别、部门、备注(balance.ini中以秤类型为节, IP+SUP/CLS/DEPT/memo为键)
        /// </summary>
        public void GetIPMemo(IPModle mode)
        {
            Km_IniFile ini = new Km_IniFile(Km_BalanceParm.IniFileName);
            // The section is the scale type and the key is the IP text plus a suffix, e.g. IP "x"
            // gives keys "xSUP", "xCLS", "xDEPT" and "xmemo". Missing keys give "" for the first
            // three but keep the current Memo.
            mode.SupNo = ini.ReadString(mode.BalanceType, mode.IPAddress + "SUP", "");
            mode.ClassNo = ini.ReadString(mode.BalanceType, mode.IPAddress + "CLS", "");
            mode.DeptNo = ini.ReadString(mode.BalanceType, mode.IPAddress + "DEPT", "");
            mode.Memo = ini.ReadString(mode.BalanceType, mode.IPAddress + "memo", mode.Memo);
        }

        public void SetIPMemo(IPModle mode)
        {
            Km_IniFile ini = new Km_IniFile(Km_BalanceParm.IniFileName);
            // Null fields are written as empty values, because Km_IniFile.WriteStringByFile turns
            // a null value into "".
            ini.WriteString(mode.BalanceType, mode.IPAddress + "SUP", mode.SupNo);
            ini.WriteString(mode.BalanceType, mode.IPAddress + "CLS", mode.ClassNo);
            ini.WriteString(mode.BalanceType, mode.IPAddress + "DEPT", mode.DeptNo);
            ini.WriteString(mode.BalanceType, mode.IPAddress + "memo", mode.Memo);
        }

        /// <summary>
        /// 这台秤的商品: 按秤的供应商(sup_no)、类别(item_clsno)、部门(partno)过滤, 秤上未设的不过滤; mode为空取全部
        /// </summary>
        public DataRow[] GetFilterRows(DataTable dt, IPModle mode)
        {
            if (mode == null)
            {
                // Select() with no filter returns every row of the table.
                return dt.Select();
            }
            // A row is kept only when it passes all three filters.
            return dt.Rows.Cast<DataRow>().Where(dr =>
                Match(dr, "sup_no", mode.SupNo, false) && Match(dr, "item_clsno", mode.ClassNo, true) && Match(dr, "partno", mode.DeptNo, false)).ToArray();
        }

        /// <summary>
        /// 值可逗号分隔多个; 类别按前缀匹配(上级类别含下级)
        /// </summary>
        private static bool Match(DataRow dr, string column, string value, bool prefix)
        {
            // A blank setting, or a table without that column, means no filtering on it.
            if (string.IsNullOrWhiteSpace(value) || !dr.Table.Columns.Contains(column)) return true;
            string cell = dr[column].ToString().Trim();
            // Each comma-separated token is trimmed. With ClassNo "01, 03", item_clsno "0102" and
            // "03" match by prefix but "1001" does not, and SupNo "5" does not match "05" because
            // suppliers and departments compare exactly. A value such as "," has no non-empty
            // token, so no row matches.
            return value.Split(',').Any(v => v.Trim() != "" && (prefix ? cell.StartsWith(v.Trim()) : cell == v.Trim()));
        }
        #endregion

        #region 文件
        /// <summary>
        /// 写文件(GB2312)
        /// </summary>
        public static void Writefile(string file, string text, Exception ex = null)
        {
            WriteText(file, text, Encoding.GetEncoding("GB2312"));
        }

        /// <summary>
        /// 写文件(UTF-8)
        /// </summary>
        public static void Writefile2(string file, string text)
        {
            WriteText(file, text, new UTF8Encoding(false));
        }

        /// <summary>
        /// 写文件(Unicode)
        /// </summary>
        public static void WritefileUnicode(string file, string text)
        {
            WriteText(file, text, Encoding.Unicode);
        }

        private static void WriteText(string file, string text, Encoding encoding)
        {
            try
            {
                // The whole file is replaced; on error the exception is only logged, so callers
                // get no sign of failure.
                File.WriteAllText(file, text, encoding);
            }
            catch (Exception ex)
            {
                Km_Log.WriteLog("Writefile", file, ex);
            }
        }

        /// <summary>
        /// 读文件(GB2312)
        /// </summary>
        public static string ReadFile(string file)
        {
            // A missing file reads as an empty string.
            return File.Exists(file) ? File.ReadAllText(file, Encoding.GetEncoding("GB2312")) : "";
        }

        /// <summary>
        /// 运行外部程序: 不等待时启动即返回1; 等待时运行结束返回1, 超时返回0; 无法启动返回-1
        /// </summary>
        public static int RunExeByProcess(string exeFile, string arguments, string workDir = "", bool waitExit = false, bool hideWindow = false)
        {
            try
            {
                ProcessStartInfo info = new ProcessStartInfo(exeFile, arguments);
                // With shell execute off, exeFile is started directly as a program and
                // WorkingDirectory takes effect.
                info.UseShellExecute = false;
                info.CreateNoWindow = hideWindow;
                info.WorkingDirectory = workDir == "" ? Directory.GetCurrentDirectory() : workDir;
                using (Process process = Process.Start(info))
                {
                    // Without waiting it returns 1 as soon as the process starts; disposing
                    // Process releases only the handle and the program keeps running.
                    if (!waitExit) return 1;
                    // 300000 ms is five minutes; on timeout it returns 0 and the process is left
                    // running.
                    return process.WaitForExit(300000) ? 1 : 0;
                }
            }
            catch (Exception ex)
            {
                // Any failure to start, such as a missing exe, is logged and returns -1.
                Km_Log.WriteLog("RunExeByProcess", exeFile, ex);
                return -1;
            }
        }

        /// <summary>
        /// DataTable导出为csv(首行为列名)
        /// </summary>
        public static bool DatatableToCSVFile(DataTable dt, string file, ref string err)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(string.Join(",", dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
                foreach (DataRow dr in dt.Rows)
                {
                    // Fields are not quoted, so commas inside values become spaces to keep columns
                    // aligned, e.g. "a,b" becomes "a b"; DBNull gives an empty field.
                    sb.AppendLine(string.Join(",", dr.ItemArray.Select(v => v.ToString().Replace(",", " "))));
                }
                // The file is written as UTF-8 without BOM and replaces any existing file.
                File.WriteAllText(file, sb.ToString(), new UTF8Encoding(false));
                return true;
            }
            catch (Exception ex)
            {
                // Only the message is returned through err; nothing is logged here.
                err = ex.Message;
                return false;
            }
        }
        #endregion
    }
}
