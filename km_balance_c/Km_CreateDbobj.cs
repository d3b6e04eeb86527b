/*
 * Installs or upgrades a SQL Server object from a script, keyed on a version date kept for each
 * object in sys_t_dbobj_verinfo. CreateDbobj checks the type and name, then looks the object up in
 * sysindexes or sysobjects. Existing tables and indexes are left alone. For other existing objects
 * it compares the recorded date with the script date, and drops the object when the record is
 * older or absent. It then runs the script and updates or inserts the version row.
 * CheckVerInfoTable creates the version table on demand, and CheckQueryData reduces a query to a
 * yes/no "returned rows" answer.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Newtonsoft.Json;
using System.Data.SqlClient;
using System.Data;

namespace km_balance_c
{
    /// <summary>
    /// CreateDbobj returns -1 on any failure, 0 when nothing needed doing, and 1 when the script
    /// ran and its version was recorded.
    /// </summary>
    public class Km_CreateDbobj
    {
        /*
         * 创建数据库对象
         *      单独引入sys_t_dbobj_verinfo表记录对象的版本信息，以此来判断是否要更新脚本
         * */
        /// <summary>
        /// 创建数据对象：存储过程、表、视图、索引等。梳理所有的批处理对象，通过文件脚本传过去自动创建
        /// </summary>
        /// <param name="as_objtype">对象类型：存储过程(procedure)、表(table)、视图(view)、索引(index)、函数(function)、触发器(trigger)</param>
        /// <param name="as_objid">对象名称</param>
        /// <param name="as_objsql">创建或者更新对象的脚本</param>
        /// <param name="as_newver">对象脚本的版本日期</param>
        /// <param name="as_flag1">暂时不用</param>
        /// <param name="as_flag2">暂时不用</param>
        /// <param name="as_flag3">暂时不用</param>
        /// <returns></returns>
        public static int CreateDbobj(string as_objtype, string as_objid, string as_objsql, string as_newver, string as_flag1, string as_flag2 = "", string as_flag3 = "")
        {
            string ls_verexists = "";
            string ls_err = "";
            // This is parsed before any other check, so an as_newver that cannot be read as a date
            // throws here. Only the date part is written to the version table later.
            DateTime newver = Convert.ToDateTime(as_newver);
            if (!string.IsNullOrWhiteSpace(as_objtype) &&
                   !string.IsNullOrWhiteSpace(as_objid) && !string.IsNullOrWhiteSpace(as_objsql))
            {
                // The type must match one of these six lowercase words exactly, so "Table" or
                // "PROCEDURE" returns -1.
                if (Array.IndexOf(new string[] { "table", "index", "procedure", "trigger", "view", "function" }, as_objtype) < 0) return -1;
                // The name may hold only word characters, dot, #, @ and $. For example
                // "dbo.pub_f_xsubs" passes, while a name with a space or a quote returns -1.
                if (!Regex.IsMatch(as_objid, @"^[\w.#@$]+$")) return -1;
            }
            else
            {
                return -1;
            }
            string strSql = string.Empty;
            // Indexes are looked up by name in sysindexes; every other type is resolved through
            // object_id against sysobjects.
            if (as_objtype == "index")
            {
                strSql = string.Format("Select 1 From sysindexes Where Name = '{0}'", as_objid);
            }
            else
            {
                strSql = string.Format("Select 1 From sysobjects Where id = object_id('{0}')", as_objid);
            }

            // CheckQueryData also returns false when the query itself fails, so a failed lookup is
            // treated the same as a missing object.
            bool objisexists = CheckQueryData(strSql);
            // Tables and indexes are never replaced once present, whatever their version, so
            // changing their script has no effect on an existing database.
            if (as_objtype == "table" || as_objtype == "index")
            {
                //对于表和索引，凡是存在的话，都不去管
                if (objisexists)
                {
                    return 0;   //已经存在不必创建该对象
                }
            }
            // The version table must exist before the version row below is read or written.
            CheckVerInfoTable();    //记录版本信息的表不存在就去创建它
            if (objisexists)
            {
                // This default is only a placeholder: if no version row is found, ls_verexists
                // stays empty, so the early return below is skipped and the object is rebuilt.
                DateTime objdate = Convert.ToDateTime("2000-01-01");
                // The constant '1' column marks that a row was found and sets ls_verexists, which later
                // picks Update over Insert.
                strSql = string.Format("Select top 1 last_date, '1' as verExists From sys_t_dbobj_verinfo  Where obj_name = '{0}' ", as_objid);
                DataTable dts = Km_SqlHelper.QueryData(strSql);
                if (Km_SqlHelper.errormsg != "")
                {
                    MessageBox.Show("查询dbobj版本信息失败" + Km_SqlHelper.errormsg, "提示信息");
                    return -1;
                }
                if (dts != null && dts.Rows.Count > 0)
                {
                    objdate = Convert.ToDateTime(dts.Rows[0][0].ToString().Trim());
                    ls_verexists = dts.Rows[0][1].ToString().Trim();
                }
                // Example: a recorded date of 2013-07-05 and a script date of 2013-7-5 compare
                // equal (result 0), so the function returns 0. A script dated 2014-01-01 would go
                // on to drop and recreate the object.
                if (ls_verexists == "1" && (DateTime.Compare(objdate, newver) >= 0))
                {   //有版本记录且对象创建时间大于等于最新对象脚本版本时间则不用再创建该对象
                    return 0;
                }
                //能走到这里，说明对象存在但没有版本记录或对象创建时间小于最新对象脚本版本时间
                strSql = string.Format("drop {0}  {1}", as_objtype, as_objid);
                // This builds a statement such as "drop function pub_f_xsubs". The object is
                // dropped before its script runs, so if the script then fails, the object is left
                // absent.
                if (!Km_BalanceDao.ExecuteSQL(strSql, out ls_err))
                {
                    Km_Log.WriteLog("执行升级对象语句失败！错误信息：" + ls_err);
                    MessageBox.Show("执行升级对象语句失败！错误信息请查看日志", "提示信息");
                    return -1;
                }
            }
            else //对象不存在，判断记录版本信息的表是否有记录有的话标记为修改模式
            {
                // A version row can remain for an object that no longer exists. Marking it "1"
                // makes the code update that row rather than insert a second row with the same
                // obj_name, which is the primary key.
                strSql = string.Format("Select 1 From sys_t_dbobj_verinfo  Where obj_name = '{0}' ", as_objid);
                ls_verexists = CheckQueryData(strSql) ? "1" : "0";
            }
            // The caller's script normally holds a CREATE statement. It runs only after any old
            // copy has been dropped, so the names do not collide.
            if (!Km_BalanceDao.ExecuteSQL(as_objsql, out ls_err))
            {
                Km_Log.WriteLog("执行升级对象语句失败！错误信息：" + ls_err);
                MessageBox.Show("执行升级对象语句失败！错误信息请查看日志", "提示信息");
                return -1;
            }

            //写入版本信息
            if (ls_verexists == "1")
            {
                // The time of day is dropped, so several scripts on the same date share one
                // version.
                strSql = string.Format("Update sys_t_dbobj_verinfo Set last_date = '{0}' Where obj_name = '{1}'", newver.ToString("yyyy-MM-dd"), as_objid);
                if (!Km_SqlHelper.UpdateData(strSql))
                {
                    Km_Log.WriteLog("更新dbobj版本信息失败！错误信息：" + Km_SqlHelper.errormsg);
                    MessageBox.Show("更新dbobj版本信息失败！错误信息请查看日志", "提示信息");
                    return -1;
                }
            }
            else
            {
                strSql = string.Format("Insert Into sys_t_dbobj_verinfo(obj_name, obj_type, last_date) values ('{0}', '{1}', '{2}')", as_objid, as_objtype, newver.ToString("yyyy-MM-dd"));
                if (!Km_SqlHelper.AddData(strSql))
                {
                    Km_Log.WriteLog("写入dbobj版本信息失败！错误信息：" + Km_SqlHelper.errormsg);
                    MessageBox.Show("写入dbobj版本信息失败！错误信息请查看日志", "提示信息");
                    return -1;
                }
            }

            return 1;
        }

        //检测记录修改时间的表，不存在则创建
        public static bool CheckVerInfoTable()
        {
            string ls_tablesql = string.Empty;
            // xtype 'U' restricts the match to user tables, so a view or procedure with this name
            // does not count.
            if (!CheckQueryData("select 1 from sysobjects where name = 'sys_t_dbobj_verinfo' AND xtype = 'U'"))
            {
                // The script repeats the existence test inside SQL, so it does nothing if the
                // table appears between the check above and this run.
                ls_tablesql = @"if not exists(select 1 from sysobjects where name = 'sys_t_dbobj_verinfo' AND xtype = 'U')
                            create table sys_t_dbobj_verinfo 
                            ( 
                                obj_name     varchar(80)            not null, 
                                obj_desc     varchar(80)            null    ,
                                obj_type     varchar(20)            null    , 
                                obj_memo     varchar(256)           null    ,
                                create_date  datetime               null    ,
                                last_date    datetime               null    ,
                                ver_no       varchar(40)            null    ,
                                flag1        char(1)                null    ,
                                flag2        char(1)                null    ,
                                flag3        char(1)                null    ,
                                other1       varchar(40)            null    , 
                                other2       varchar(40)            null    ,
                                other3       varchar(40)            null    ,
                                num1         numeric(14,4)          null    ,
                                num2         numeric(14,4)          null    ,
                                num3         numeric(14,4)          null    ,
                                primary key (obj_name)
                            )		
                            ";
                string ls_err = "";
                if (!Km_BalanceDao.ExecuteSQL(ls_tablesql, out ls_err))
                {
                    Km_Log.WriteLog("检测表 sys_t_dbobj_verinfo ，错误信息：" + ls_err);
                    return false;
                }
            }

            // True both when the table already existed and when it has just been created.
            return true;
        }

        /*查询本地数据库信息*/
        public static bool CheckQueryData(string sql)
        {
            // After the call, failures are read from the shared Km_SqlHelper.errormsg. A non-empty
            // message gives false, the same as an empty or null result.
            DataTable dts = Km_SqlHelper.QueryData(sql);
            if (Km_SqlHelper.errormsg != "")
            {
                return false;
            }
            if (dts == null || dts.Rows.Count < 1)
            {
                return false;
            }
            return true;
        }
    }
}
