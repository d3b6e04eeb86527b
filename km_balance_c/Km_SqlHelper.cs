/*
 * Runs SQL Server commands with the static ConnectionString, and each call opens its own
 * connection. Errors are logged, stored in errormsg and returned as null or false rather than
 * thrown. errormsg is one static field shared by all callers and is reset at the start of each
 * call.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace km_balance_c
{
    /// <summary>
    /// SQL Server访问; 出错时errormsg为错误信息, 成功后为空
    /// </summary>
    public static class Km_SqlHelper
    {
        public static string ConnectionString = "";
        public static string errormsg = "";

        public static DataTable QueryData(string sql, params SqlParameter[] parameters)
        {
            errormsg = "";
            try
            {
                using (SqlConnection conn = new SqlConnection(ConnectionString))
                using (SqlCommand cmd = new SqlCommand(sql, conn))
                {
                    // Parameters are optional; with none given an empty array is added.
                    cmd.Parameters.AddRange(parameters);
                    DataTable dt = new DataTable();
                    // Fill opens and closes the connection itself, which is why there is no Open
                    // call here.
                    new SqlDataAdapter(cmd).Fill(dt);
                    return dt;
                }
            }
            catch (Exception ex)
            {
                errormsg = ex.Message;
                Km_Log.WriteLog("QueryData:" + ex.Message);
                return null;
            }
        }

        public static bool UpdateData(string sql)
        {
            errormsg = "";
            try
            {
                using (SqlConnection conn = new SqlConnection(ConnectionString))
                using (SqlCommand cmd = new SqlCommand(sql, conn))
                {
                    // ExecuteNonQuery needs an open connection; the affected row count is
                    // discarded, so true means only that no exception occurred.
                    conn.Open();
                    cmd.ExecuteNonQuery();
                    return true;
                }
            }
            catch (Exception ex)
            {
                errormsg = ex.Message;
                Km_Log.WriteLog("UpdateData:" + ex.Message);
                return false;
            }
        }

        public static bool AddData(string sql)
        {
            // Behaves exactly like UpdateData.
            return UpdateData(sql);
        }
    }
}
