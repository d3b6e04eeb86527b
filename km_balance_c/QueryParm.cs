/*
 * Plain holder of paging, address, mode and extra parameters, with no behavior of its own.
 */
using System.Collections.Generic;


namespace km_balance_c
{
    public class QueryParm
    {
        public string page;         //当前页码
        public string url;          //数据地址
        public string mode;         //数据处理模式
        public int row;             //单页条数

        /// <summary>
        /// Null until assigned, so readers must check it first.
        /// </summary>
        public Dictionary<string, object> disitem = null;    //dis参数
    }
}
