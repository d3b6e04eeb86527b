/*
 * Sends items to scales through a batch file in SxCOMII instead of a managed IP list:
 * GetIpByIniFile returns an empty list and SetIpToIniFile does nothing. Balance_Trans writes every
 * row that has auto_flag "1" and a non-blank item_no to PLU_ASC.csv, then runs Transmit_PLU.bat.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Windows.Forms;
using System.IO;
using km_balance_c.Model;

namespace km_balance_c.Km_Balance_All
{
    public class Km_Bcscii0802 : Km_Balance_Class
    {
        public static string BalanceType = "0802:碧彩(多线程)*Km_Bcscii0802";

        public override void IniDefaultStr()
        {
            this.DefaultIpFile = "";
            this.DefaultPlu = "";
            this.DefaultMemo = "本款秤支持直接传秤，支持多线程多称传输。在SxCOMII目录下每1个子文件夹表示1台称，例如，将1复制成2即可实现2台称传输。";
            this.DefaultNotes = "必须先安装Microsoft.NET framework 2.0或以上版本，再在IP_Address.txt里面设置正确的IP地址即可传输。";
            this.ShowIniFile = true;
        }

        public override List<IPModle> GetIpByIniFile()
        {
            List<IPModle> ipList = new List<IPModle>();

            return ipList;
        }

        public override void SetIpToIniFile(List<IPModle> ipList)
        {
        }

        public override int  Balance_Trans(DataTable dt)
        {
            //生成传秤文件
            string sxcomDir = Km_BalanceParm.FileDir + "\\SxCOMII";

            try
            {
                // A missing SxCOMII folder ends the call with -1 and a collected message, but no
                // result is listed.
                if (!Directory.Exists(sxcomDir))
                {
                    Messages = "请先将接口文件拷贝到安装目录的SxCOMII下！";
                    this.ErrCollention(Messages);
                    return -1;
                }
                
            }
            catch
            {
            }
            StringBuilder scontent = new StringBuilder();
            foreach(DataRow dr in dt.Rows)
            {
                if (dr["auto_flag"].ToString() == "1" && !string.IsNullOrWhiteSpace(dr["item_no"].ToString()))
                {
                    // Line layout: weigh flag (weighing "1" gives 0), price in hundredths, "00",
                    // item_no, valid_days as an integer, full item_name, then a trailing comma and
                    // a line break.
                    scontent.Append((dr["weighing"].ToString() == "1") ? "0," :  "1,");
                    string sSalePrice = "";

                    if (dr["spec_price"] == null || Km_ConverHelper.ToDecimal(dr["spec_price"]) == 0 || Km_BalanceParm.SpecPrice != "1")
                    {
                        // Rounded to two places and multiplied by 100, so 2.5 becomes 250.
                        sSalePrice = (Math.Round(Km_ConverHelper.ToDecimal(dr["sale_price"]), 2) * 100).ToString();
                    }
                    else
                    {
                        sSalePrice = (Math.Round(Km_ConverHelper.ToDecimal(dr["spec_price"]), 2) * 100).ToString();
                    }
                    scontent.Append(sSalePrice + ",");                  //sale_price
                    scontent.Append("00,");  

                    scontent.Append(dr["item_no"].ToString() + ",");        //PLU
                    scontent.Append(Km_ConverHelper.ToInt64(dr["valid_days"]).ToString() + ",");              //保质天数
                    scontent.Append(dr["item_name"].ToString() + ",");       //ItemName
                    scontent.Append("\r\n");
                }
            }
            Km_Balance_Class.Writefile(Km_BalanceParm.FileDir + "\\SxCOMII\\PLU_ASC.csv", scontent.ToString());
            // Returns 1 without checking how the batch file ran.
            Km_Balance_Class.RunExeByProcess(Km_BalanceParm.FileDir + "\\SxCOMII\\Transmit_PLU.bat", "","",false,false);
            return 1;
            
        }
    }
}
