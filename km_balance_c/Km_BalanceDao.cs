/*
 * Database access for connected mode. It reads settings from the registry, tests an SQL Server
 * connection with Windows authentication, creates the scale database objects, and reads system
 * variables and fresh items through Km_SqlHelper. ConnectTest stores the connection string
 * Km_SqlHelper uses, and only after a successful open.
 */
using Microsoft.Win32;
using System;
using System.Data;
using System.Data.SqlClient;

namespace km_balance_c
{
    /// <summary>
    /// 数据库产品的数据访问
    /// </summary>
    public static class Km_BalanceDao
    {
        /// <summary>
        /// 生鲜通用传秤存储过程
        /// </summary>
        public const string BalanceTransPro = "pr_balance_trans";

        /// <summary>
        /// 读注册表(先当前用户, 后本机)
        /// </summary>
        public static string GetRegValue(string keyPath, string name)
        {
            // The current user's key is read first, so a per-user value wins over a machine-wide
            // one; "" is returned when neither key has the value, and non-string values come back
            // through ToString.
            foreach (RegistryKey root in new[] { Registry.CurrentUser, Registry.LocalMachine })
            {
                using (RegistryKey key = root.OpenSubKey(keyPath))
                {
                    object value = key == null ? null : key.GetValue(name);
                    if (value != null)
                    {
                        return value.ToString();
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// 测试连接, 成功返回空, 否则返回错误信息
        /// </summary>
        public static string ConnectTest(string server, string port, string database)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            // A port is appended after a comma, so "srv" and "1433" give "srv,1433"; a blank port
            // leaves the server name alone.
            builder.DataSource = string.IsNullOrWhiteSpace(port) ? server : server + "," + port;
            builder.InitialCatalog = database;
            builder.IntegratedSecurity = true;
            builder.ConnectTimeout = 15;
            try
            {
                using (SqlConnection conn = new SqlConnection(builder.ConnectionString))
                {
                    conn.Open();
                }
                // Reached only after Open succeeded, so a failed test leaves the previously stored
                // connection string in place.
                Km_SqlHelper.ConnectionString = builder.ConnectionString;
                return "";
            }
            catch (Exception ex)
            {
                Km_Log.WriteLog("ConnectTest:" + ex.Message);
                return ex.Message;
            }
        }

        /// <summary>
        /// 建立传秤用的数据库对象
        /// </summary>
        public static bool CreateDbScript()
        {
            Km_DbScriptManage script = new Km_DbScriptManage();
            // && stops at the first failure, so the table step is skipped when CreateFunction
            // returns -1.
            return script.CreateFunction() != -1 && script.CreateTable() != -1;
        }

        /// <summary>
        /// 是否有生鲜通用传秤存储过程
        /// </summary>
        public static bool CheckBalanceTransPro()
        {
            // Looks the procedure up by name in sysobjects and counts it only when its type is
            // 'P', a stored procedure.
            DataTable dt = Km_SqlHelper.QueryData("Select 1 From sysobjects Where id = object_id(@name) And xtype = 'P'", new SqlParameter("@name", BalanceTransPro));
            return dt != null && dt.Rows.Count > 0;
        }

        public static DataTable GetSystemFresh(string var)
        {
            // A failed query yields an empty table with no columns, and GetSystemVar then returns
            // "".
            return Km_SqlHelper.QueryData("Select sys_var_value From sys_t_system Where sys_var_id = @var", new SqlParameter("@var", var)) ?? new DataTable();
        }

        public static string GetSystemVar(string var)
        {
            DataTable dt = GetSystemFresh(var);
            return dt.Rows.Count > 0 ? dt.Rows[0]["sys_var_value"].ToString().Trim() : "";
        }

        public static bool ExecuteSQL(string sql, out string err)
        {
            bool ok = Km_SqlHelper.UpdateData(sql);
            // The error text is read back from Km_SqlHelper straight after the update.
            err = Km_SqlHelper.errormsg;
            return ok;
        }

        /// <summary>
        /// 生鲜商品(传秤存储过程), 有单号时取该单的商品; 查询失败时抛出Km_SqlHelper.errormsg
        /// </summary>
        public static DataTable GetFreshItem(string branchNo, string sheetNo)
        {
            // LoadItem passes an empty sheet number to get all items; a null query result becomes
            // an exception carrying Km_SqlHelper.errormsg.
            return Km_SqlHelper.QueryData("exec " + BalanceTransPro + " @branch_no, @sheet_no",
                new SqlParameter("@branch_no", branchNo), new SqlParameter("@sheet_no", sheetNo)) ?? throw new Exception(Km_SqlHelper.errormsg);
        }
    }
}
