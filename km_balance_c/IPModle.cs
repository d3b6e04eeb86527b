/*
 * Holds one scale's settings as strings: how to reach it, its name and type, a memo, and supplier,
 * category and department codes.
 */
namespace km_balance_c
{
    /// <summary>
    /// 一台秤
    /// </summary>
    public class IPModle
    {
        public string IsChoose { get; set; }     //是否传秤 1
        public string IPAddress { get; set; }
        public string BalanceName { get; set; }
        public string Port { get; set; }
        public string BalanceType { get; set; }
        public string Memo { get; set; }
        public string SupNo { get; set; }        //供应商
        public string ClassNo { get; set; }      //类别
        public string DeptNo { get; set; }       //部门
    }
}
