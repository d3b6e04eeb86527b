/*
 * Lets a POS on the local network push items to the scales. Items turns the posted list into the
 * same item table the form uses and runs the current driver's Balance_Trans, on the form's thread
 * when one is set. It stores that run's per-scale results under a new sync id, which the caller
 * later passes to Result to fetch them.
 */
using km_balance_c.Comm_Frm;
using km_balance_c.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Http;

namespace km_balance_c.Controllers
{
    /// <summary>
    /// 局域网服务: POS发来的商品传到当前秤类型选中的秤
    /// </summary>
    public class BalanceController : BaseController
    {
        /// <summary>
        /// 每次同步的传秤结果
        /// </summary>
        private static readonly Dictionary<string, List<RespBalanceResult>> SyncResults = new Dictionary<string, List<RespBalanceResult>>();

        /// <summary>
        /// POST api/balance/items
        /// </summary>
        [HttpPost]
        public object Items([FromBody] List<ProxyItemData> items)
        {
            if (items == null || items.Count == 0)
            {
                return ResponseResult(-1, "商品数据为空或格式错误");
            }
            Km_Balance_Class balance = Km_Balance_Factory.balance;
            if (balance == null)
            {
                return ResponseResult(-1, "请先设置秤类型");
            }
            DataTable dt = Km_BalanceForm_Page1.NewItemTable();
            foreach (ProxyItemData item in items)
            {
                DataRow dr = dt.NewRow();
                foreach (DataColumn column in dt.Columns)
                {
                    // Every column starts as an empty string, so columns the POS does not send,
                    // such as tare or bartype, reach the driver as "" rather than DBNull.
                    dr[column] = "";
                }
                // The POS sequence number serves as both the row id and the PLU number.
                dr["id"] = item.sequence.ToString();
                dr["item_subno"] = item.sequence.ToString();
                dr["item_no"] = item.itemCode;
                dr["item_name"] = item.itemName;
                dr["unit_no"] = item.unitName;
                dr["weighing"] = item.pricingMode;
                dr["sale_price"] = item.retailPrice.ToString();
                dr["spec_price"] = item.promotePrice.ToString();
                dr["vip_price"] = item.vipPrice.ToString();
                dr["valid_days"] = item.validDays.ToString();
                dr["item_component"] = item.memo;
                dr["other1"] = item.itemBarcode;
                dr["auto_flag"] = "1";
                dt.Rows.Add(dr);
            }
            int ret = -1;
            List<RespBalanceResult> results = null;
            Action send = () =>
            {
                // Clears what the previous run left in the driver, so the errors and results
                // belong to this push only; a driver exception is logged and recorded as an error
                // instead of escaping.
                balance.Err.Clear();
                balance.BalanceResults.Clear();
                balance.Messages = "";
                try
                {
                    ret = balance.Balance_Trans(dt);
                }
                catch (Exception ex)
                {
                    Km_Log.WriteLog("局域网传秤", "", ex);
                    balance.ErrCollention("传秤失败:" + ex.Message);
                }
                results = balance.BalanceResults.ToList();
            };
            // 与界面的传秤一样在主线程执行
            if (Km_BalanceParm.ApiForm == null)
            {
                send();
            }
            else
            {
                // Invoke waits until send has finished on the form's thread, so ret and results
                // are set before the sync id is stored.
                Km_BalanceParm.ApiForm.Invoke(send);
            }
            string syncId = Guid.NewGuid().ToString("N");
            lock (SyncResults)
            {
                SyncResults[syncId] = results;
            }
            // With no errors, DefaultIfEmpty yields the driver's Messages as the only entry; two
            // errors "a" and "b" give "a;b".
            string msg = string.Join(";", balance.Err.DefaultIfEmpty(balance.Messages));
            // A driver return above 0 is reported as code 0; anything else, including the -1 left
            // when the driver throws, is reported as -1.
            return ResponseResult(ret > 0 ? 0 : -1, msg, new RespItemSyncId { SyncId = syncId });
        }

        /// <summary>
        /// GET api/balance/result/{id}
        /// </summary>
        [HttpGet]
        public object Result(string id)
        {
            lock (SyncResults)
            {
                if (id == null || !SyncResults.ContainsKey(id))
                {
                    return ResponseResult(-1, "同步编号不存在");
                }
                return ResponseResult(0, "成功", SyncResults[id]);
            }
        }
    }
}
