/*
 * Edits and applies the scale settings: the selected scale type and its scale list, the [app_env]
 * parameters held as static fields of Km_BalanceParm, the timed auto-transfer and the LAN HTTP
 * service. Each save writes the INI file through Km_IniFile and updates the in-memory values the
 * other pages read. The constructor builds both tables, selects the saved scale type (which raises
 * the type-change handler and loads the scales), then starts the timer and the service from the
 * current settings. Status text reaches the main form through DisPlayMsgFather, and each timer
 * tick raises page1AutoTrans.
 */
using km_balance_c.Comm_Frm;
using km_balance_c.Common;
using km_balance_c.Handler;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Http;
using System.Web.Http.SelfHost;
using System.Windows.Forms;

namespace km_balance_c
{
    /// <summary>
    /// 传秤设置: 秤类型及其秤, balance.ini的[app_env]参数, 定时自动传秤(F2)
    /// </summary>
    public partial class Km_BalanceForm_Page2 : Form
    {
        public delegate void AutoTransHandler();
        public delegate void DisPlayMsgHandler(string info, bool flag);
        /// <summary>
        /// 定时自动传秤
        /// </summary>
        public event AutoTransHandler page1AutoTrans;
        private DisPlayMsgHandler disPlayMsg;
        /// <summary>
        /// 主窗体显示局域网服务地址; 订阅时即显示服务当前状态
        /// </summary>
        public event DisPlayMsgHandler DisPlayMsgFather
        {
            // A new subscriber is called at once with the last status, because StartApi already
            // ran in the constructor, before anyone could subscribe.
            add { disPlayMsg += value; value(apiInfo, apiInfo != ""); }
            remove { disPlayMsg -= value; }
        }
        public DataTable page1_dtItem;

        /// <summary>
        /// [app_env]参数: 键, Km_BalanceParm字段, 说明
        /// </summary>
        private static readonly string[,] Parms =
        {
            { "bs_branchno", "Branch", "仓库/卖场编码" },
            { "bs_specprice", "SpecPrice", "传特价(1是0否)" },
            { "bs_balprc", "BalancePrc", "传会员价(1是0否)" },
            { "bs_itemname", "FullName", "传商品全名(1是0否)" },
            { "bs_filename", "PLUFileName", "PLU导出文件" },
            { "bs_dept", "Part", "部门号" },
            { "bs_cnmsxm", "SXM", "bs_cnmsxm" },
            { "bs_defaultweight", "Weight", "默认称重(1是0否)" },
            { "bs_export18", "Export18", "18位条码(1是0否)" },
            { "bs_anjing", "Jing", "按斤计价(1是0否)" },
            { "tld_balancebyitemcls", "TLD", "按类别传秤(1是0否)" },
            { "bs_tofilebysup", "FileBySup", "按供应商导出文件(1是0否)" },
            { "bs_toscalebysup", "BalanceBySup", "按供应商传秤(1是0否)" },
            { "manybalances", "ManyBalances", "多台秤(1是0否)" },
            { "item_add", "AddChoose", "item_add" },
            { "item_zdypluno", "item_zdypluno", "自定义PLU号(1是0否)" },
            { "bs_dhplulen5", "Bs_dhplulen5", "5位PLU号(1是0否)" },
            { "print2label", "Print2Label", "print2label" },
            { "new_data", "NewData", "new_data" },
            { "LSM3Mode", "LSM3Mode", "中盈中为LSM3方式(1是0否)" },
            { "DisPlayScan", "DisPlayScan", "到店非小程序传秤需要条码匹配(1是0否)" },
            { "AutoCls", "AutoCls", "查单后清空(1是0否)" },
            { "DWT_Trans", "DWT_Trans", "惟客码启动串口服务(1是0否)" },
            { "GD_Trans", "GD_Trans", "个电传秤(1是0否)" },
            { "ApiBalance", "ApiBalance", "开启局域网(地磅)服务(1是0否)" },
            { "ApiPort", "ApiPort", "局域网(地磅)服务端口" },
            { "ProxyBalance", "ProxyBalance", "开启远程地磅服务(1是0否)" }
        };

        private DataTable dtIp = new DataTable();
        private DataTable dtParm = new DataTable();

        public Km_BalanceForm_Page2()
        {
            InitializeComponent();
            dgv_ip.AutoGenerateColumns = false;
            dgv_parm.AutoGenerateColumns = false;
            dtIp.Columns.Add("IsChoose", typeof(bool));
            foreach (string column in new[] { "BalanceName", "IPAddress", "Port", "Memo", "SupNo", "ClassNo", "DeptNo" })
            {
                dtIp.Columns.Add(column);
            }
            dtParm.Columns.Add("key");
            dtParm.Columns.Add("memo");
            dtParm.Columns.Add("value");
            for (int i = 0; i < Parms.GetLength(0); i++)
            {
                // Column 1 of Parms must name a public static field of Km_BalanceParm; otherwise
                // GetField returns null and this line throws.
                dtParm.Rows.Add(Parms[i, 0], Parms[i, 2], typeof(Km_BalanceParm).GetField(Parms[i, 1]).GetValue(null));
            }
            dgv_parm.DataSource = dtParm;
            Km_IniFile ini = new Km_IniFile(Km_BalanceParm.IniFileName);
            string type = ini.ReadString("app_env", "balancetype", "");
            cmb_type.Items.AddRange(Km_Balance_Factory.BalanceTypes.ToArray());
            // An empty or unknown saved type gives IndexOf = -1, so the first type is selected.
            // Moving the index off -1 raises cmb_type_SelectedIndexChanged, which loads the scale
            // list.
            cmb_type.SelectedIndex = Math.Max(0, Km_Balance_Factory.BalanceTypes.IndexOf(type));
            StartAuto();
            StartApi();
        }

        #region 秤
        private void cmb_type_SelectedIndexChanged(object sender, EventArgs e)
        {
            string type = cmb_type.SelectedItem.ToString();
            Km_IniFile ini = new Km_IniFile(Km_BalanceParm.IniFileName);
            // This is true only when the type differs from the saved one. That happens on a user
            // pick, or at startup when the saved type was missing and index 0 was forced.
            bool picked = ini.ReadString("app_env", "balancetype", "") != type;
            ini.WriteString("app_env", "balancetype", type);
            Km_Balance_Class balance = Km_Balance_Factory.CreateBalance(type);
            // 选择的秤类型有默认PLU文件时, 以其为PLU导出文件(启动时读入已保存的秤类型不改)
            if (picked && balance.DefaultPlu != "")
            {
                Km_BalanceParm.PLUFileName = balance.DefaultPlu;
                ini.WriteString("app_env", "bs_filename", balance.DefaultPlu);
                // This relies on the bs_filename row built from Parms in the constructor, so the
                // grid shows the new file name without a reload.
                dtParm.Select("key = 'bs_filename'")[0]["value"] = balance.DefaultPlu;
            }
            lbl_memo.Text = balance.DefaultMemo + Environment.NewLine + balance.DefaultNotes;
            dgv_ip.Visible = !balance.ShowIniFile;
            btn_saveip.Visible = !balance.ShowIniFile;
            btn_addip.Visible = !balance.ShowIniFile;
            LoadIp();
        }

        private void LoadIp()
        {
            // This reads Km_Balance_Factory.balance, not the local instance created in the
            // type-change handler.
            Km_BalanceParm.ListIPAddress = Km_Balance_Factory.balance.GetIpByIniFile();
            dgv_ip.DataSource = null;
            dtIp.Rows.Clear();
            foreach (IPModle ip in Km_BalanceParm.ListIPAddress)
            {
                dtIp.Rows.Add(ip.IsChoose == "1", ip.BalanceName, ip.IPAddress, ip.Port, ip.Memo, ip.SupNo, ip.ClassNo, ip.DeptNo);
            }
            dgv_ip.DataSource = dtIp;
        }

        private void btn_addip_Click(object sender, EventArgs e)
        {
            // The new row is ticked and numbered after the existing rows; with 3 rows it gets "4".
            // Its other columns stay unset until edited.
            dtIp.Rows.Add(true, (dtIp.Rows.Count + 1).ToString());
        }

        private void btn_saveip_Click(object sender, EventArgs e)
        {
            // EndEdit commits the cell being edited, so its value is included in the saved list.
            dgv_ip.EndEdit();
            // Rows whose IPAddress is empty or unset, such as a freshly added row, are not saved.
            // An unset IsChoose fails true.Equals and is stored as "0".
            List<IPModle> list = dtIp.Select("IPAddress <> ''").Select(dr => new IPModle
            {
                IsChoose = true.Equals(dr["IsChoose"]) ? "1" : "0",
                BalanceName = dr["BalanceName"].ToString(),
                IPAddress = dr["IPAddress"].ToString().Trim(),
                Port = dr["Port"].ToString(),
                Memo = dr["Memo"].ToString(),
                SupNo = dr["SupNo"].ToString(),
                ClassNo = dr["ClassNo"].ToString(),
                DeptNo = dr["DeptNo"].ToString(),
                BalanceType = Km_Balance_Factory.balance.TypeName
            }).ToList();
            Km_Balance_Factory.balance.SetIpToIniFile(list);
            // The grid is reloaded from the INI file, so it shows what was actually stored rather
            // than the edited rows.
            LoadIp();
            MessageBox.Show("保存成功！", "提示");
        }
        #endregion

        #region 参数
        private void btn_saveparm_Click(object sender, EventArgs e)
        {
            dgv_parm.EndEdit();
            Km_IniFile ini = new Km_IniFile(Km_BalanceParm.IniFileName);
            for (int i = 0; i < Parms.GetLength(0); i++)
            {
                // Row i matches Parms[i] because the rows were added in Parms order and the grid
                // allows no adding or deleting. Every value is saved as a trimmed string, so each
                // target field must be a string.
                string value = dtParm.Rows[i]["value"].ToString().Trim();
                ini.WriteString("app_env", Parms[i, 0], value);
                typeof(Km_BalanceParm).GetField(Parms[i, 1]).SetValue(null, value);
            }
            // The service is restarted so that changes to ApiBalance or ApiPort take effect right
            // away.
            StartApi();
            MessageBox.Show("保存成功！", "提示");
        }

        /// <summary>
        /// 显示定时自动传秤设置
        /// </summary>
        public void SetAutoParmShow()
        {
            chk_auto.Checked = Km_BalanceParm.AutoTrans == "1";
            txt_interval.Text = Km_BalanceParm.Interval;
            gb_auto.Visible = true;
        }

        private void btn_saveauto_Click(object sender, EventArgs e)
        {
            Km_BalanceParm.AutoTrans = chk_auto.Checked ? "1" : "0";
            Km_BalanceParm.Interval = Km_ConverHelper.ToInt(txt_interval.Text).ToString();
            Km_IniFile ini = new Km_IniFile(Km_BalanceParm.IniFileName);
            ini.WriteString("app_env", "AutoTrans", Km_BalanceParm.AutoTrans);
            ini.WriteString("app_env", "TransInterval", Km_BalanceParm.Interval);
            StartAuto();
            gb_auto.Visible = false;
        }

        /// <summary>
        /// The timer is always stopped first, so a disabled setting or a non-positive interval
        /// leaves it off. Saving new values restarts the countdown from zero.
        /// </summary>
        private void StartAuto()
        {
            int minutes = Km_ConverHelper.ToInt(Km_BalanceParm.Interval);
            timerAuto.Enabled = false;
            if (Km_BalanceParm.AutoTrans == "1" && minutes > 0)
            {
                // The interval is in minutes; for example, 5 gives 300000 ms.
                timerAuto.Interval = minutes * 60000;
                timerAuto.Enabled = true;
            }
        }

        private void timerAuto_Tick(object sender, EventArgs e)
        {
            page1AutoTrans?.Invoke();
        }
        #endregion

        #region 局域网服务
        private HttpSelfHostServer apiServer;
        private string apiInfo = "";

        private void ShowApi(string info)
        {
            apiInfo = info;
            // The flag is true whenever there is a status to show; an empty string tells the main
            // form the service is off.
            disPlayMsg?.Invoke(info, info != "");
        }

        /// <summary>
        /// ApiBalance为"1"时在ApiPort开启局域网服务
        /// </summary>
        private void StartApi()
        {
            // Any running server is closed first so its port is free before reopening, and the
            // shown status is cleared.
            CloseMessage();
            if (Km_BalanceParm.ApiBalance != "1")
            {
                return;
            }
            try
            {
                HttpSelfHostConfiguration config = new HttpSelfHostConfiguration("http://localhost:" + Km_BalanceParm.ApiPort);
                // Requests map to api/{controller}/{action}, with an optional id segment;
                // CorsHandler runs in the message pipeline of every request.
                config.Routes.MapHttpRoute("api", "api/{controller}/{action}/{id}", new { id = RouteParameter.Optional });
                config.MessageHandlers.Add(new CorsHandler());
                apiServer = new HttpSelfHostServer(config);
                // Opening blocks the UI thread. A failure surfaces as an AggregateException, which
                // is why the catch reports GetBaseException().
                apiServer.OpenAsync().Wait();
                ShowApi("局域网[http://" + CommonHelper.GetLocalIP() + ":" + Km_BalanceParm.ApiPort + "]服务已开启");
            }
            catch (Exception ex)
            {
                Km_Log.WriteLog("开启局域网服务", Km_BalanceParm.ApiPort, ex);
                // Clearing the field stops CloseMessage from closing a server that never opened.
                apiServer = null;
                ShowApi("局域网服务开启失败:" + ex.GetBaseException().Message);
            }
        }

        /// <summary>
        /// 关闭局域网服务
        /// </summary>
        public void CloseMessage()
        {
            if (apiServer != null)
            {
                // Closing waits for the server to stop before it is disposed and cleared, so
                // StartApi can reuse the port.
                apiServer.CloseAsync().Wait();
                apiServer.Dispose();
                apiServer = null;
            }
            ShowApi("");
        }
        #endregion
    }
}
