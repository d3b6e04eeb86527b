/*
 * A settings dialog that saves the service address and a customer or merchant code. OK only writes
 * once CheckUrl has fetched one item from that address. The code is saved under "merchanId" in the
 * store mode and under "web_cust" otherwise. The same storeMode flag also picks the label shown
 * for the code field.
 */
using km_balance_c.Helper;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace km_balance_c
{
    /// <summary>
    /// 服务地址设置: 网络产品保存wcf_addr和web_cust, 到店产品保存wcf_addr和merchanId
    /// </summary>
    public partial class Km_WebAddressForm : Form
    {
        /// <summary>
        /// Fixed when the form is built. It is true when VsersionSet starts with "BALANCETOOLDIR";
        /// both the label text and the ini key follow it.
        /// </summary>
        private bool storeMode = Km_BalanceParm.VsersionSet.StartsWith("BALANCETOOLDIR");

        public Km_WebAddressForm()
        {
            InitializeComponent();
            label2.Text = storeMode ? "商户编码：" : "客户编号：";
        }

        /// <summary>
        /// 检测服务地址: 用客户/商户编号取一条商品
        /// </summary>
        public bool CheckUrl(string url, string id)
        {
            // The request starts from the parameters that MD5Helper returns, and then gets the
            // merchant, the branch and a one-item page.
            Dictionary<string, object> request = MD5Helper.GetRequetParamByMd5();
            request.Add("merchantId", id);
            request.Add("branchId", Km_BalanceParm.Branch);
            request.Add("pageIndex", "1");
            request.Add("pageSize", 1);
            string msg = "";
            string json = Km_HttpHelper.HttpByC("POST", url.TrimEnd('/') + "/open/api/weigh/curd/getFreshItemInfo", "application/json;charset=UTF-8", 30000, JsonHelper.ToJson(request), ref msg);
            try
            {
                JObject reply = JObject.Parse(json);
                if (reply.Value<string>("ResultCode") == "0")
                {
                    return true;
                }
                // Any ResultCode other than "0" replaces msg with the reply's ResultMsg. If the
                // parse throws, msg keeps HttpByC's text and the error is logged.
                msg = reply.Value<string>("ResultMsg");
            }
            catch (Exception ex)
            {
                Km_Log.WriteLog("CheckUrl", url, ex);
            }
            MessageBox.Show("服务地址[" + url + "]检测失败:" + msg, "提示信息");
            return false;
        }

        private void btn_ok_Click(object sender, EventArgs e)
        {
            string url = txt_url.Text.Trim();
            string id = txt_id.Text.Trim();
            if (url == "" || id == "")
            {
                // TrimEnd drops the full-width colon, so "商户编码：" reads as "商户编码" in the prompt.
                MessageBox.Show("请输入服务地址和" + label2.Text.TrimEnd('：') + "！", "提示");
                return;
            }
            if (!CheckUrl(url, id))
            {
                return;
            }
            // The ini file is reached only after a passed check, so a failed address never
            // replaces the saved one.
            Km_IniFile ini = new Km_IniFile(Km_BalanceParm.IniFileName);
            ini.WriteString("app_env", "wcf_addr", url);
            ini.WriteString("app_env", storeMode ? "merchanId" : "web_cust", id);
            this.DialogResult = DialogResult.Yes;
        }

        private void btn_cancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }
    }
}
