/*
 * Plain data holders with no behaviour: an item record carrying codes, names, a pricing mode,
 * three decimal prices and a validity period in days; a wrapper holding one sync id; a per-scale
 * sync outcome; and a generic envelope that pairs a numeric code and a message with a payload of
 * any type.
 */
namespace km_balance_c.Model
{
    /// <summary>
    /// 代理商商品
    /// </summary>
    public class ProxyItemData
    {
        public string unitName { get; set; }

        public string itemCode { get; set; }

        public string itemBarcode { get; set; }

        public string memo { get; set; }

        public int sequence { get; set; }

        public string itemName { get; set; }

        public string pricingMode { get; set; }

        public decimal vipPrice { get; set; }
        public decimal retailPrice { get; set; }
        public decimal promotePrice { get; set; }

        public int validDays { get; set; }

        public ProxyItemData()
        {
        }
    }

    public class RespItemSyncId
    {
        public string SyncId { get; set; }
    }

    /// <summary>
    /// Status uses 1 for success and -1 for failure, and ScaleId identifies the scale. ItemCount
    /// and Port are held as strings rather than numbers, so callers must parse them before doing
    /// arithmetic.
    /// </summary>
    public class RespBalanceResult
    {
        /// <summary>
        /// 同步类型：SingleSync单次同步,MultipleSync多次同步
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 电子秤ip
        /// </summary>
        public string Ip { get; set; }

        /// <summary>
        /// 端口
        /// </summary>
        public string Port { get; set; }

        /// <summary>
        /// 同步的商品数量
        /// </summary>
        public string ItemCount { get; set; }

        /// <summary>
        /// 状态——1：成功，-1：失败
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 电子秤ID
        /// </summary>
        public long ScaleId { get; set; }
    }

    public class ResponseData<T>
    {
        public int Code { get; set; }

        /// <summary>
        /// 返回的信息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 返回的数据
        /// </summary>
        public T Data { get; set; }
    }
}
