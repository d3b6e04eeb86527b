/*
 * Shows fresh items in a grid so the user can pick some and send them to the scales, or export
 * them, through the driver held by Km_Balance_Factory. Items come from a local SQLite backup, from
 * the stored procedure when a database is connected, or page by page from the web service.
 * ShowItem copies them into dtItem, fills blanks from the custom defaults and leaves every row
 * unselected. ChooseItem copies the selected rows for RunDriver, and ShowResult lists the outcome.
 */
using km_balance_c.Comm_Frm;
using km_balance_c.Helper;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace km_balance_c
{
    /// <summary>
    /// 生鲜商品: 读取商品, 选择后传到当前秤类型的秤; disMode为"1"时为断网传秤(读本地备份)
    /// </summary>
    public partial class Km_BalanceForm_Page1 : Form
    {
        /// <summary>
        /// Raised by ChooseItem before any check, so the options are saved even when nothing is
        /// sent afterwards.
        /// </summary>
        public delegate void SaveDataHandler();
        /// <summary>
        /// 传秤前保存自定义选项
        /// </summary>
        public event SaveDataHandler SaveDataFather;

        /// <summary>
        /// 商品表(驱动读取的列)
        /// </summary>
        public DataTable dtItem = NewItemTable();
        private string disMode = "";
        private const int PageRows = 500;
        /// <summary>
        /// GetPageData sets this when it returns null, and GetAllPage reads it to build the
        /// exception it throws.
        /// </summary>
        private string lastError = "";

        public Km_BalanceForm_Page1()
        {
            InitializeComponent();
            // choose exists only in dtItem and not in NewItemTable; it backs the grid's check box,
            // and ChooseItem removes it from the copy handed to the driver.
            dtItem.Columns.Add("choose", typeof(bool));
            dtItem.ColumnChanged += dtItem_ColumnChanged;
            dgv_item.AutoGenerateColumns = false;
            dgv_item.DataSource = dtItem;
        }

        /// <summary>
        /// 选择列绑定布尔列choose, 与驱动读取的auto_flag("1"/"0")同步
        /// </summary>
        private void dtItem_ColumnChanged(object sender, DataColumnChangeEventArgs e)
        {
            // Each branch writes the other column only when the two differ, so the second
            // ColumnChanged this raises finds them equal and stops. For example, setting auto_flag
            // to "1" sets choose to true, and unchecking choose sets auto_flag to "0".
            bool chosen = e.ProposedValue.ToString() == "1";
            if (e.Column.ColumnName == "auto_flag" && true.Equals(e.Row["choose"]) != chosen)
            {
                e.Row["choose"] = chosen;
            }
            else if (e.Column.ColumnName == "choose" && (e.Row["auto_flag"].ToString() == "1") != true.Equals(e.ProposedValue))
            {
                e.Row["auto_flag"] = true.Equals(e.ProposedValue) ? "1" : "0";
            }
        }

        public Km_BalanceForm_Page1(string disMode) : this()
        {
            // this() runs first, so the table and the grid binding exist before LoadItem fills
            // them.
            this.disMode = disMode;
            LoadItem();
        }

        /// <summary>
        /// 空商品表
        /// </summary>
        public static DataTable NewItemTable()
        {
            DataTable dt = new DataTable("T_disItem");
            // All columns are strings; this is the schema the drivers read, and the LAN controller
            // builds the same table.
            foreach (string column in ("id,item_no,item_subno,item_name,item_subname,sale_price,spec_price,vip_price,valid_days,tare,weighing,unit,"
                + "auto_flag,sup_no,partno,item_clsno,bartype,packtype,packweight,packerror,flow_id,unit_no,item_component,other1,other2,other3,other4,label_id").Split(','))
            {
                dt.Columns.Add(column, typeof(string));
            }
            return dt;
        }

        #region 读取商品
        private void btn_load_Click(object sender, EventArgs e)
        {
            LoadItem();
        }

        /// <summary>
        /// 读取商品: 断网传秤读本地备份, 数据库产品读传秤存储过程, 其他读服务
        /// </summary>
        public void LoadItem()
        {
            // Errors from any source are caught below and shown in the message box, and dtItem
            // then keeps its previous rows.
            try
            {
                DataTable dt;
                if (disMode == "1")
                {
                    dt = SQLiteHelper.GetDataTable(Km_BalanceParm.FileDir + "\\distranitem.db", "select * from T_disItem");
                }
                else if (Km_BalanceParm.DbConnect)
                {
                    dt = Km_BalanceDao.GetFreshItem(Km_BalanceParm.Branch, "");
                }
                else
                {
                    dt = GetAllPage(Km_BalanceParm.WebUrl + "/open/api/weigh/curd/getFreshItemInfo", "C1", new Dictionary<string, object>());
                }
                ShowItem(dt);
            }
            catch (Exception ex)
            {
                Km_Log.WriteLog("LoadItem", "", ex);
                ShowMessage("读取商品失败:" + ex.Message);
            }
        }

        /// <summary>
        /// 扫描单据: 读取命令行单号的商品并选中
        /// </summary>
        public void ScanSxItem(string mode)
        {
            // Unlike LoadItem, this method does not catch errors, so they reach the caller.
            DataTable dt;
            if (Km_BalanceParm.DbConnect)
            {
                dt = Km_BalanceDao.GetFreshItem(Km_BalanceParm.Branch, Km_BalanceParm.SheetNo);
            }
            else
            {
                dt = GetAllPage(Km_BalanceParm.WebUrl + "/open/api/weigh/curd/getSheetItemInfo", mode,
                    new Dictionary<string, object> { { "sheetNo", Km_BalanceParm.SheetNo } });
            }
            ShowItem(dt);
            // ShowItem leaves every row unselected, so the rows are marked afterwards.
            foreach (DataRow dr in dtItem.Rows)
            {
                dr["auto_flag"] = "1";
            }
        }

        private DataTable GetAllPage(string url, string mode, Dictionary<string, object> parm)
        {
            // Requests pages from 1 upward and appends each one with Merge, which adds rows
            // because the table has no primary key. For example, 1200 items at 500 a page arrive
            // as 500, 500 and 200, and the empty fourth page ends the loop.
            DataTable all = NewItemTable();
            for (int page = 1; ; page++)
            {
                // A new base request is built for each page; the entries in parm then add or
                // replace keys, such as sheetNo.
                Dictionary<string, object> request = MD5Helper.GetRequetParamByMd5();
                request.Add("userId", Km_BalanceParm.userId);
                request.Add("branchId", Km_BalanceParm.Branch);
                request.Add("merchantId", string.IsNullOrEmpty(Km_BalanceParm.merchanId) ? Km_BalanceParm.WebCustid : Km_BalanceParm.merchanId);
                request.Add("itemClsId", "");
                request.Add("supplierId", "");
                foreach (KeyValuePair<string, object> p in parm)
                {
                    request[p.Key] = p.Value;
                }
                DataTable dt = GetPageData(page.ToString(), url, mode, request, PageRows);
                // One failed page stops the whole read with the message GetPageData saved.
                if (dt == null)
                {
                    throw new Exception(lastError);
                }
                if (dt.Rows.Count == 0)
                {
                    return all;
                }
                all.Merge(dt);
            }
        }

        /// <summary>
        /// 取一页商品(线程池中也会调用, 不操作界面); 失败返回null, 最后一页之后返回空表
        /// </summary>
        public DataTable GetPageData(string page, string url, string mode, Dictionary<string, object> disitem, int row)
        {
            // A row count of 0 or less falls back to PageRows; the request is a copy of disitem,
            // so the paging keys do not change the caller's dictionary.
            QueryParm parm = new QueryParm { page = page, url = url, mode = mode, disitem = disitem, row = row > 0 ? row : PageRows };
            Dictionary<string, object> request = new Dictionary<string, object>(parm.disitem ?? new Dictionary<string, object>());
            request["pageIndex"] = parm.page;
            request["pageSize"] = parm.row;
            string result = "";
            string json = Km_HttpHelper.HttpByC("POST", parm.url, "application/json;charset=UTF-8", 90000, JsonHelper.ToJson(request), ref result);
            try
            {
                JObject reply = JObject.Parse(json);
                // Any ResultCode other than "0" counts as a failure, and ResultMsg is kept in
                // lastError.
                if (reply.Value<string>("ResultCode") != "0")
                {
                    lastError = reply.Value<string>("ResultMsg");
                    Km_Log.WriteLog("GetPageData " + parm.url + ":" + lastError);
                    return null;
                }
                DataTable dt = NewItemTable();
                foreach (JObject item in reply["data"])
                {
                    DataRow dr = dt.NewRow();
                    foreach (DataColumn column in dt.Columns)
                    {
                        // Each column takes the JSON property of the same name, and absent or null
                        // properties become ""; auto_flag is then set to "0" so no item arrives
                        // selected.
                        dr[column] = item.Value<string>(column.ColumnName) ?? "";
                    }
                    dr["auto_flag"] = "0";
                    dt.Rows.Add(dr);
                }
                return dt;
            }
            catch (Exception ex)
            {
                // When the HTTP call returned no body, the text it wrote to result is kept as the
                // error; otherwise the exception message is kept.
                lastError = json == null ? result : ex.Message;
                Km_Log.WriteLog("GetPageData " + parm.url + ":" + lastError);
                return null;
            }
        }

        /// <summary>
        /// 显示商品, 空值取自定义选项的默认值
        /// </summary>
        private void ShowItem(DataTable dt)
        {
            dtItem.Clear();
            string[] defaults = { "valid_days", "tare", "bartype", "packtype", "partno" };
            foreach (DataRow source in dt.Rows)
            {
                DataRow dr = dtItem.NewRow();
                // Only NewItemTable's columns are copied, by name; a column the source lacks
                // becomes "".
                foreach (DataColumn column in NewItemTable().Columns)
                {
                    dr[column.ColumnName] = dt.Columns.Contains(column.ColumnName) ? source[column.ColumnName].ToString() : "";
                }
                // Blank valid_days, tare, bartype, packtype and partno take DefalutSetValue
                // entries 2 to 6 in that order; with only 5 entries, the guard i + 2 < Count stops
                // after bartype, at index 4.
                for (int i = 0; i < defaults.Length && i + 2 < Km_BalanceParm.DefalutSetValue.Count; i++)
                {
                    if (dr[defaults[i]].ToString() == "")
                    {
                        dr[defaults[i]] = Km_BalanceParm.DefalutSetValue[i + 2].strDisplay;
                    }
                }
                dr["auto_flag"] = "0";
                dtItem.Rows.Add(dr);
            }
            ShowMessage("共" + dtItem.Rows.Count + "个商品");
        }
        #endregion

        #region 传秤
        private void btn_all_Click(object sender, EventArgs e)
        {
            dgv_item.EndEdit();
            // Selects every row unless all are already selected, in which case it clears them all;
            // EndEdit first commits a check box that is still being edited.
            string autoFlag = dtItem.Rows.Cast<DataRow>().All(dr => dr["auto_flag"].ToString() == "1") ? "0" : "1";
            foreach (DataRow dr in dtItem.Rows)
            {
                dr["auto_flag"] = autoFlag;
            }
        }

        private void btn_trans_Click(object sender, EventArgs e)
        {
            TransItem();
        }

        /// <summary>
        /// 定时自动传秤: 重新读取商品, 全部传到秤
        /// </summary>
        public void AutoTrans()
        {
            // LoadItem shows its own errors, so if loading fails, the rows already loaded are the
            // ones selected and sent.
            LoadItem();
            foreach (DataRow dr in dtItem.Rows)
            {
                dr["auto_flag"] = "1";
            }
            TransItem();
        }

        /// <summary>
        /// 选中的商品传到当前秤类型选中的秤
        /// </summary>
        public int TransItem()
        {
            DataTable dt = ChooseItem();
            if (dt == null) return -1;
            int ret = -1;
            // ret keeps the driver's return value, and RunDriver counts only values above 0 as
            // success; -1 is returned when nothing was chosen or the driver threw.
            RunDriver("传秤", balance => (ret = balance.Balance_Trans(dt)) > 0, "");
            return ret;
        }

        private void btn_exp_Click(object sender, EventArgs e)
        {
            DataTable dt = ChooseItem();
            if (dt == null) return;
            RunDriver("导出", balance => balance.Balance_Exp(dt), ":" + Km_BalanceParm.PLUFileName);
        }

        /// <summary>
        /// 当前驱动传秤或导出, 显示结果
        /// </summary>
        private void RunDriver(string title, Func<Km_Balance_Class, bool> run, string done)
        {
            Km_Balance_Class balance = Km_Balance_Factory.balance;
            bool ok;
            try
            {
                // A driver exception is logged and added to the driver's errors, so ShowResult
                // lists it like any other failure.
                ok = run(balance);
            }
            catch (Exception ex)
            {
                Km_Log.WriteLog(title, "", ex);
                balance.ErrCollention(title + "失败:" + ex.Message);
                ok = false;
            }
            ShowResult(balance, ok ? title + "完成" + done : title + "失败");
        }

        /// <summary>
        /// 选中的商品; 没有选中商品或秤类型时提示并返回null
        /// </summary>
        private DataTable ChooseItem()
        {
            // EndEdit commits a check box click not yet written to dtItem, and the options are
            // saved before the scale type is checked.
            dgv_item.EndEdit();
            SaveDataFather?.Invoke();
            if (Km_Balance_Factory.balance == null)
            {
                ShowMessage("请先到【传秤设置】选择秤类型!");
                return null;
            }
            // Clone copies only the schema; the selected rows are imported and choose is dropped,
            // so the driver gets exactly the NewItemTable columns.
            DataTable dt = dtItem.Clone();
            foreach (DataRow dr in dtItem.Select("auto_flag = '1'"))
            {
                dt.ImportRow(dr);
            }
            dt.Columns.Remove("choose");
            if (dt.Rows.Count == 0)
            {
                ShowMessage("请选择需要传秤的商品!");
                return null;
            }
            // Clears the driver's errors, results and messages from the last run, so ShowResult
            // reports this run only.
            Km_Balance_Factory.balance.Err.Clear();
            Km_Balance_Factory.balance.BalanceResults.Clear();
            Km_Balance_Factory.balance.Messages = "";
            return dt;
        }

        /// <summary>
        /// 显示驱动收集的信息和每台秤的结果
        /// </summary>
        private void ShowResult(Km_Balance_Class balance, string title)
        {
            List<string> lines = new List<string> { title };
            lines.AddRange(balance.Err);
            // Messages is added only when it is not empty and not already among the errors, so it
            // never shows twice.
            if (balance.Messages != "" && !balance.Err.Contains(balance.Messages))
            {
                lines.Add(balance.Messages);
            }
            // Writes one line per scale: its address in brackets, 失败 when Status is -1 and 成功 for
            // any other value, then the item count and the message.
            lines.AddRange(balance.BalanceResults.Select(r => "[" + r.Ip + "] " + (r.Status == -1 ? "失败" : "成功") + " " + r.ItemCount + " " + r.Message));
            ShowMessage(string.Join(Environment.NewLine, lines));
        }

        private void ShowMessage(string msg)
        {
            txt_msg.Text = msg;
        }
        #endregion
    }
}
