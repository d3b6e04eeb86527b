/*
 * Wraps SQLite file access for two kinds of database. A fixed km_pos.db in the working directory
 * is reached through ExecuteNonQuery, ExecuteScalar and the one-argument GetDataTable.
 * Caller-named database files are handled by NewTable, AddData, DeleteData and the path-taking
 * GetDataTable. Every call opens its own connection and disposes it before returning, so no
 * connection is shared between calls. CreateDBFile creates a database file, or, when the file
 * already exists, can copy it into a backup folder and prunes old backups once per process.
 * NewTable derives a schema from a DataTable, and AddData and DeleteData then push its rows in
 * batches of 2000.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Text;

namespace km_balance_c
{
    public class SQLiteHelper
    {
        /// <summary>
        /// Backup folder under Km_BalanceParm.FileDir. CreateDBFile copies old databases here and
        /// DeleteFiles prunes it.
        /// </summary>
        private static readonly string backupDir = Km_BalanceParm.FileDir + @"\disItem";
        /// <summary>
        /// Set after the first pruning pass, so DeleteFiles scans the backup folder at most once
        /// per process. It is static and is never reset.
        /// </summary>
        private static bool CheckFlag = false;
        /// <summary>
        /// Age limit in days for pruned backups. Files created more than 7 days before now are
        /// deleted.
        /// </summary>
        private static int FileDays = 7;

        /// <summary>
        /// 创建数据库文件
        /// </summary>
        /// <param name="fileName">文件名（带路径）</param>
        /// <param name="backdb">备份老数据库名称，为空则不备份</param>
        public static bool CreateDBFile(string fileName, string backdb = "")
        {
            // Returns false when the file had to be created and true when it already existed, so
            // the caller can tell a fresh empty database from an existing one. Only the existing
            // case touches the backup folder.
            if (!File.Exists(fileName))
            {
                SQLiteConnection.CreateFile(fileName);
                return false;
            }
            else
            {
                if (!new DirectoryInfo(backupDir).Exists)
                {
                    Directory.CreateDirectory(backupDir);
                }
                if (!string.IsNullOrWhiteSpace(backdb))
                {
                    // The copy overwrites a backup of the same name, so two calls with the same
                    // backdb keep only the latest copy.
                    File.Copy(fileName, backupDir + "\\" + backdb, true);
                }
                // Pruning runs even when no backup was made, but only on the first call in a
                // process because of CheckFlag.
                DeleteFiles(backupDir);
                return true;
            }
        }

        /// <summary>
        /// 删除数据库文件
        /// </summary>
        /// <param name="filePath"></param>
        private static void DeleteFiles(string filePath)
        {
            if (!CheckFlag)
            {
                // Only files named distranitem_*.db are candidates, and they are judged by
                // creation time. For example, a file created 8 days ago is older than now minus 7
                // days and is deleted, while one created 6 days ago stays.
                foreach (FileInfo file in GetDir(filePath).GetFiles())
                {
                    string name = file.Name;
                    if (name.StartsWith("distranitem_") && name.EndsWith(".db"))
                    {
                        if (file.CreationTime < DateTime.Now.AddDays(-FileDays))
                        {
                            file.Delete();
                        }
                    }
                }
                CheckFlag = true;
            }
        }

        private static DirectoryInfo GetDir(string path)
        {
            // Creates the folder when it is missing and then grants the Everyone group write
            // access. An existing folder is returned unchanged, and its permissions are not
            // touched.
            DirectoryInfo info = new DirectoryInfo(path);
            if (!info.Exists)
            {
                Directory.CreateDirectory(path);
                SetPathAccessPower(path, @"Everyone", "Write");
                // A fresh DirectoryInfo is built because the earlier instance still reports the
                // cached non-existing state.
                info = new DirectoryInfo(path);
            }
            return info;
        }

        /// <summary>
        /// 获取当天的日志文件路径
        /// 日志文件名称：yyyyMMdd.log
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        private static string GetLogFilePath(string dir)
        {
            // Builds today's distranitem_yyyyMMdd.db path in dir and rolls the file over once it
            // reaches 100 MB.
            string path = System.IO.Path.Combine(dir, string.Format("distranitem_{0}.db", DateTime.Now.ToString("yyyyMMdd")));
            FileInfo info = new FileInfo(path);
            if (!info.Exists)
            {
                return info.FullName;
            }
            // The size is integer-divided by 1024 twice, giving whole megabytes. A file of
            // 104,857,599 bytes counts as 99 and keeps being used, while 100 MB or more triggers
            // the rename below.
            if ((info.Length / 0x400L) / 0x400L < 100L)
            {
                return info.FullName;
            }
            // Searches for the first unused numeric suffix. If the _1 and _2 files already exist
            // for today, the current file is moved to _3. The renamed file gets a .log extension,
            // and the original path, now free, is returned so a new file can be started there.
            int index = 1;
            FileInfo targetInfo = new FileInfo(System.IO.Path.Combine(dir, string.Format("distranitem_{0}_{1}.log", DateTime.Now.ToString("yyyyMMdd"), index)));
            while (targetInfo.Exists)
            {
                index++;
                targetInfo = new FileInfo(System.IO.Path.Combine(dir, string.Format("distranitem_{0}_{1}.log", DateTime.Now.ToString("yyyyMMdd"), index)));
            }
            info.MoveTo(targetInfo.FullName);
            return path;
        }

        // 修改该文件的访问权
        private static void SetPathAccessPower(string pathname, string username, string power)
        {
            DirectoryInfo dInfo = new DirectoryInfo(pathname);
            // A read-only attribute is cleared by setting the attributes to Normal, which replaces
            // every other attribute flag as well.
            if ((dInfo.Attributes & FileAttributes.ReadOnly) != 0)
            {
                dInfo.Attributes = FileAttributes.Normal;
            }
            DirectorySecurity dSecurity = dInfo.GetAccessControl();
            // Only the four listed power strings add a rule, and any other value leaves the ACL
            // untouched. Each rule is added as an allow entry alongside the existing ones rather
            // than replacing them.
            switch (power)
            {
                case "FullControl":
                    dSecurity.AddAccessRule(new FileSystemAccessRule(username, FileSystemRights.FullControl, AccessControlType.Allow));
                    dInfo.SetAccessControl(dSecurity);
                    break;
                case "ReadOnly":
                    dSecurity.AddAccessRule(new FileSystemAccessRule(username, FileSystemRights.Read, AccessControlType.Allow));
                    dInfo.SetAccessControl(dSecurity);
                    break;
                case "Write":
                    dSecurity.AddAccessRule(new FileSystemAccessRule(username, FileSystemRights.Write, AccessControlType.Allow));
                    dInfo.SetAccessControl(dSecurity);
                    break;
                case "Modify":
                    dSecurity.AddAccessRule(new FileSystemAccessRule(username, FileSystemRights.Modify, AccessControlType.Allow));
                    dInfo.SetAccessControl(dSecurity);
                    break;
            }
        }

        /// <summary>
        /// 获取连接字符串,根据条件不同可自行更改
        /// </summary>
        /// <returns></returns>
        private static string CreateConnectionString()
        {
            // FailIfMissing makes Open throw when km_pos.db is absent, instead of creating an
            // empty database. The path follows Environment.CurrentDirectory, so it moves if the
            // working directory changes.
            SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder
            {
                DataSource = Environment.CurrentDirectory + "\\km_pos.db",
                Version = 3,
                FailIfMissing = true
            };
            return builder.ToString();
        }

        /// <summary>
        /// Same settings as the parameterless overload, but pointing at an explicit database file.
        /// </summary>
        private static string CreateConnectionString(string dbName)
        {
            SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder
            {
                DataSource = dbName,
                Version = 3,
                FailIfMissing = true
            };
            return builder.ToString();
        }

        /// <summary>
        /// 数据值转换,将空值转为DBNull
        /// </summary>
        public static object ToDbValue(object value)
        {
            // Lets callers pass null as a parameter value and have it stored as SQL NULL.
            if (value == null)
            {
                return DBNull.Value;
            }
            return value;
        }

        /// <summary>
        /// 数据值转换,将DBNull转为空
        /// </summary>
        public static object FromDbValue(object value)
        {
            // Reverses ToDbValue for values read back from a DataTable or a reader.
            if (value == DBNull.Value)
            {
                return null;
            }
            return value;
        }

        /// <summary>
        /// 开启SQLite,执行增删查改
        /// </summary>
        /// <param name="sqlString">sql语句</param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static int ExecuteNonQuery(string sqlString, params SQLiteParameter[] parameters)
        {
            // Opens a fresh connection to km_pos.db on every call. Parameters are attached in the
            // order given, and the count of affected rows is returned.
            using (SQLiteConnection connection = new SQLiteConnection(CreateConnectionString()))
            {
                connection.Open();
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    command.CommandText = sqlString;
                    foreach (SQLiteParameter parameter in parameters)
                    {
                        command.Parameters.Add(parameter);
                    }
                    return command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// 开启SQLite,执行单条查询语句,获取查询结果集中第一行第一列
        /// </summary>
        /// <param name="sqlString">sql语句</param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static object ExecuteScalar(string sqlString, params SQLiteParameter[] parameters)
        {
            using (SQLiteConnection connection = new SQLiteConnection(CreateConnectionString()))
            {
                connection.Open();
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    command.CommandText = sqlString;
                    foreach (SQLiteParameter parameter in parameters)
                    {
                        command.Parameters.Add(parameter);
                    }
                    // Returns the first column of the first row, or null when the query yields no
                    // rows.
                    return command.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// 开启SQLite,执行单条查询语句,获取数据表DataTable
        /// </summary>
        /// <param name="sqlString">sql语句</param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static DataTable GetDataTable(string sqlString, params SQLiteParameter[] parameters)
        {
            // Fills a DataSet and returns only its first table, so any further result sets from a
            // multi-statement query are dropped. Tables[0] requires the statement to produce at
            // least one result set.
            using (SQLiteConnection connection = new SQLiteConnection(CreateConnectionString()))
            {
                connection.Open();
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    command.CommandText = sqlString;
                    foreach (SQLiteParameter parameter in parameters)
                    {
                        command.Parameters.Add(parameter);
                    }
                    DataSet dataSet = new DataSet();
                    new SQLiteDataAdapter(command).Fill(dataSet);
                    return dataSet.Tables[0];
                }
            }
        }

        /// <summary>
        /// 在本地数据库创建一张表
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static bool NewTable(string dbPath, string tableName, DataTable dt, ref string msg)
        {
            // Column types are chosen from the CLR type name of each DataColumn. Double, Decimal
            // and Single become numeric(14,2), the integer types become int, and unmatched types
            // become varchar(100).
            try
            {
                // Each column becomes a "name type" pair. The pairs are joined with commas into a
                // single CREATE TABLE statement.
                List<string> columnDefs = new List<string>(); ;

                foreach (DataColumn column in dt.Columns)
                {
                    string columnType = "";
                    string columnName = column.ColumnName;
                    switch (column.DataType.Name)
                    {
                        case "Boolean":
                            columnType = "bool";
                            break;

                        case "Double":
                        case "Decimal":
                        case "Float":
                        case "Single":
                            columnType = "numeric(14,2)";
                            break;

                        case "Int16":
                        case "Int32":
                        case "Int64":
                        case "Int":
                            columnType = "int";
                            break;

                        case "Date":
                        case "DateTime":
                            columnType = "DateTime";
                            break;

                        case "String":
                            // String columns keep their MaxLength up to 100. An unlimited length
                            // (-1) or a larger one becomes 100, so MaxLength 20 gives varchar(20)
                            // and MaxLength 500 gives varchar(100).
                            int len = (column.MaxLength > 100 || column.MaxLength < 0) ? 100 : column.MaxLength;
                            columnType = "varchar(" + len.ToString() + ")";
                            break;

                        default:
                            columnType = "varchar(100)";
                            break;
                    }                   
                    columnDefs.Add(string.Format("{0} {1}", columnName, columnType));
                }

                string columnList = string.Join(",", columnDefs);
                string sql = string.Format("CREATE TABLE {0} ({1})", tableName, columnList);
                // FailIfMissing is not set here, so opening a path whose file does not exist
                // creates an empty database there. A table that already exists makes CREATE TABLE
                // fail, which lands in the catch and returns false with the message.
                using (SQLiteConnection connection = new SQLiteConnection("data source=" + dbPath))
                {
                    if (connection.State != ConnectionState.Open)
                    {
                        connection.Open();
                        using (SQLiteCommand cmd = new SQLiteCommand()
                        {
                            Connection = connection,
                            CommandText = sql
                        })
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    connection.Close();
                }
                // msg is cleared on success so callers can test it alongside the return value.
                msg = "";
                return true;
            }
            catch (Exception ex)
            {
                msg = "创建本地表异常:" + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 插入数据
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static bool AddData(string dbPath, string tableName, DataTable dt, ref string msg)
        {
            // Declared outside the try so the failing statement can be written to the log in the
            // catch block.
            string sql = "";
            try
            {
                using (SQLiteConnection connection = new SQLiteConnection("data source=" + dbPath))
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    cmd.Connection = connection;
                    if (connection.State != ConnectionState.Open)
                    {
                        connection.Open();
                    }
                    // The batches are not wrapped in a transaction, so if a later batch fails, the
                    // rows from earlier batches stay in the table.
                    StringBuilder valueRows = new StringBuilder();
                    int rowCount = 0;
                    // Column names are bracket-quoted once and reused for every batch. The order
                    // of the values follows dt.Columns.
                    string sqlCols = string.Join(",", dt.Columns.Cast<DataColumn>().Select(column => "[" + column.ColumnName + "]").ToArray());
                    foreach (DataRow row in dt.Rows)
                    {
                        // Every value is written as a single-quoted string literal with embedded
                        // quotes doubled, whatever the column type. DBNull turns into an empty
                        // string through ToString, so nulls are stored as empty strings.
                        string val = string.Join(",", dt.Columns.Cast<DataColumn>().Select(column => "'" + row[column].ToString().Replace("'", "''") + "'").ToArray());
                        valueRows.Append("(" + val + "),");
                        rowCount++;
                        // Flushes a multi-row INSERT every 2000 rows. For 4500 rows, statements
                        // run after rows 2000 and 4000, and the remaining 500 rows go out after
                        // the loop.
                        if (rowCount % 2000 == 0)
                        {
                            sql = "INSERT INTO " + tableName + " (" + sqlCols + ") VALUES " + valueRows.ToString().TrimEnd(',') + ";\n";
                            cmd.CommandText = sql;
                            cmd.ExecuteNonQuery();
                            valueRows.Clear();
                        }
                    }
                    // Sends the final partial batch. An empty DataTable sends nothing and still
                    // returns true.
                    if (valueRows.Length > 0)
                    {
                        sql = "INSERT INTO " + tableName + " (" + sqlCols + ") VALUES " + valueRows.ToString().TrimEnd(',') + ";\n";
                        cmd.CommandText = sql;
                        cmd.ExecuteNonQuery();
                    }
                    connection.Close();
                }
                msg = "";
                return true;
            }
            catch (Exception ex)
            {
                msg = "插入本地表数据异常:" + ex.Message;
                Km_Log.WriteLog(msg);
                Km_Log.WriteLog("异常语法：" + sql);
                return false;
            }
        }

        /// <summary>
        /// 删除数据
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static bool DeleteData(string dbPath, string tableName, DataTable dt, ref string msg)
        {
            string sql = "";
            try
            {
                using (SQLiteConnection connection = new SQLiteConnection("data source=" + dbPath))
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    cmd.Connection = connection;
                    if (connection.State != ConnectionState.Open)
                    {
                        connection.Open();
                    }
                    string where = "";
                    int rowCount = 0;
                    foreach (DataRow row in dt.Rows)
                    {
                        // The rows must have an item_no column, which is the only column read. Its
                        // value is quoted the same way as in AddData and matched through an IN
                        // list.
                        string val = "'" + row["item_no"].ToString().Replace("'", "''") + "'";
                        where += val + ",";
                        rowCount++;
                        // Uses the same 2000-row batching as AddData and resets the IN list after
                        // each delete.
                        if (rowCount % 2000 == 0)
                        {
                            sql = "delete from " + tableName + " where item_no in (" + where.TrimEnd(',') + ");\n";
                            cmd.CommandText = sql;
                            cmd.ExecuteNonQuery();
                            where = "";
                        }
                    }
                    // Deletes the keys left after the last full batch. With no rows, nothing is
                    // executed.
                    if (where.Length > 0)
                    {
                        sql = "delete from " + tableName + " where item_no in (" + where.TrimEnd(',') + ");\n";
                        cmd.CommandText = sql;
                        cmd.ExecuteNonQuery();
                    }
                    connection.Close();
                }
                msg = "";
                return true;
            }
            catch (Exception ex)
            {
                msg = "删除本地表数据异常:" + ex.Message;
                Km_Log.WriteLog(msg);
                Km_Log.WriteLog("异常语法：" + sql);
                return false;
            }
        }

        /// <summary>
        /// 开启SQLite,执行单条查询语句,获取数据表DataTable
        /// </summary>
        /// <param name="sqlString">sql语句</param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static DataTable GetDataTable(string dbPath, string sqlString, params SQLiteParameter[] parameters)
        {
            // Works like the one-argument GetDataTable but against the given file. FailIfMissing
            // is not set, so a missing file is created empty rather than raising an error on open.
            using (SQLiteConnection connection = new SQLiteConnection("data source=" + dbPath))
            {
                connection.Open();
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    command.CommandText = sqlString;
                    foreach (SQLiteParameter parameter in parameters)
                    {
                        command.Parameters.Add(parameter);
                    }
                    DataSet dataSet = new DataSet();
                    new SQLiteDataAdapter(command).Fill(dataSet);
                    return dataSet.Tables[0];
                }
            }
        }
    }
}
