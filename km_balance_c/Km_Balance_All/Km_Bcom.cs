/*
 * Builds the scale list and the PLU text for one scale type, then hands a list of per-scale files
 * to the native Transfer_Ethernet routine. GetIpByIniFile and SetIpToIniFile keep the scale list
 * in AllIpFile as numbered sections 1..n, with the count stored in THREADNUM. Balance_Trans pings
 * each chosen scale and calls Balance_Exp once for every scale that answers, writing a separate
 * output file for each. It then writes scaleaddress.ini and Transscale.ini, runs the transfer, and
 * reads each scale's outcome from resultlog.ini. The fields outputNo and plufile carry state
 * between Balance_Trans and Balance_Exp, so outputNo must be set before Balance_Exp runs for the
 * file list to name the right file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Windows.Forms;
using System.IO;
using System.Threading;

using System.Runtime.InteropServices;

using km_balance_c.Model;

namespace km_balance_c.Km_Balance_All
{
	public class Km_Bcom : Km_Balance_Class
	{
		/// <summary>
		/// The text before '*' is the type tag that GetIpByIniFile stores on each IPModle.
		/// Balance_Trans selects scales by that same literal text, so the two must stay equal.
		/// </summary>
		public static string BalanceType = "0103:托利多Acs-JJ(bCom)*Km_Bcom";

		public override void IniDefaultStr()
		{
			this.DefaultIpFile = Km_BalanceParm.FileDir + "\\Acs-JJ-Transscale.ini";
			// GetIpByIniFile and SetIpToIniFile read and write AllIpFile, not DefaultIpFile.
			this.AllIpFile = Km_BalanceParm.FileDir + "\\ScaleAddress0103.ini";
			this.DefaultPlu = "c:\\Acs-JJ-PLU.txt";
			this.DefaultMemo = "本款秤支持直接传秤，配置文件 " + this.DefaultIpFile;
			this.DefaultNotes = "确保程序目录下存在TransferEth.dll,ScaleType.dll,RL00_DLL.dll,bPro_DLL.dll,DLLTable.bin(以上文件可在对应秤的安装光盘中找到)，设置正确的IP地址即可。";
		}

		/// <summary>
		/// Balance_Trans passes the path of the Transscale.ini list it has just written. The return
		/// value is not examined; outcomes are taken from resultlog.ini instead.
		/// </summary>
		[DllImport("Transfereth.dll", EntryPoint = "Transfer_Ethernet", CharSet=CharSet.Ansi, ExactSpelling=false, CallingConvention=CallingConvention.StdCall)]
		public static extern long Transfer_Ethernet(StringBuilder szTrfout);
		public override List<IPModle> GetIpByIniFile()
		{
			Km_IniFile fileReader = new Km_IniFile();
			List<IPModle> acsListMode = new List<IPModle>();
			string balance_Type = BalanceType.Substring(0, BalanceType.IndexOf("*"));
			if (File.Exists(this.AllIpFile))
			{
				// A missing THREADNUM reads as "0", which yields an empty list.
				int scaleCount = Km_ConverHelper.ToInt(fileReader.ReadStringByFile(this.AllIpFile, "config", "THREADNUM", "0"));
				for (int i = 1; i <= scaleCount; i++)
				{
					string sIp = fileReader.ReadStringByFile(this.AllIpFile, i.ToString(), "IP", "");
					if (sIp == "")
					{
						// Reading stops at the first numbered section without an IP, so later
						// sections are ignored even when THREADNUM is larger.
						break;
					}
					IPModle fm = new IPModle();
					// Choose defaults to "1", so a section without it counts as chosen. Name
					// defaults to the section number.
					fm.IsChoose = fileReader.ReadStringByFile(this.AllIpFile, i.ToString(), "Choose", "1");
					fm.IPAddress = sIp;
					fm.BalanceName = fileReader.ReadStringByFile(this.AllIpFile, i.ToString(), "Name", i.ToString());
					fm.Port = fileReader.ReadStringByFile(this.AllIpFile, i.ToString(), "PORT", "");
					fm.BalanceType = balance_Type;
					base.GetIPMemo(fm);
					acsListMode.Add(fm);
				}
				return acsListMode;
			}

            // This point is reached only when AllIpFile is absent; an existing Transscale.ini is
            // then copied in as the starting list.
            string sfilename = Km_BalanceParm.FileDir + "\\Transscale.ini";
            if (File.Exists(sfilename)) File.Copy(sfilename, this.AllIpFile);

			// When neither file exists, a sample list of three scales with THREADNUM=3 is written
			// and then read back below.
			if (!File.Exists(this.AllIpFile))
			{
				StreamWriter sw = new StreamWriter(new FileStream(AllIpFile, FileMode.Create, FileAccess.ReadWrite));
                String str = "[CONFIG]\r\nMEDIA=1\r\nTHREADNUM=3\r\n\r\n[1]\r\nIP=192.168.1.100\r\nPORT=3001\r\nNAME=Fish Scale\r\n\r\n[2]\r\nIP=192.168.1.101\r\nPORT=3001\r\nNAME=Sea Scale\r\n\r\n[3]\r\nIP=192.168.1.102\r\nPORT=3001\r\nNAME=Corn Scale";
				sw.Write(str);
				sw.Flush();
				sw.Close();
			}
			int seededScaleCount = Km_ConverHelper.ToInt(fileReader.ReadStringByFile(this.AllIpFile, "config", "THREADNUM", "0"));
			for (int j = 1; j <= seededScaleCount; j++)
			{
				string sIp = fileReader.ReadStringByFile(this.AllIpFile, j.ToString(), "IP", "");
				if (sIp == "")
				{
					break;
				}
				IPModle fm = new IPModle();
				fm.IsChoose = fileReader.ReadStringByFile(this.AllIpFile, j.ToString(), "Choose", "1");
				fm.IPAddress = sIp;
				fm.BalanceName = fileReader.ReadStringByFile(this.AllIpFile, j.ToString(), "Name", j.ToString());
				fm.Port = fileReader.ReadStringByFile(this.AllIpFile, j.ToString(), "PORT", "");
				fm.BalanceType = balance_Type;
				base.GetIPMemo(fm);
				acsListMode.Add(fm);
			}
			return acsListMode;
		}

		public override void SetIpToIniFile(List<IPModle> ipList)
		{
			// A null or empty list leaves AllIpFile unchanged, so the file keeps its earlier
			// scales.
			if (ipList == null)
			{
				return;
			}
			if (ipList.Count == 0)
			{
				return;
			}
			Km_IniFile iniFile = new Km_IniFile();
			string balance_Type = BalanceType.Substring(0, BalanceType.IndexOf("*"));
			for (int i = 0; i < ipList.Count; i++)
			{
				IPModle mode = ipList[i];
				// Sections are renumbered from 1 in list order. Sections above the new count stay
				// in the file but are not read back, because GetIpByIniFile only loops up to
				// THREADNUM.
				iniFile.WriteStringByFile(this.AllIpFile, (i + 1).ToString(), "IP", mode.IPAddress);
                iniFile.WriteStringByFile(this.AllIpFile, (i + 1).ToString(), "NAME", mode.BalanceName);
				iniFile.WriteStringByFile(this.AllIpFile, (i + 1).ToString(), "PORT", mode.Port);
				iniFile.WriteStringByFile(this.AllIpFile, (i + 1).ToString(), "Choose", mode.IsChoose);
				base.SetIPMemo(mode);
			}
			iniFile.WriteStringByFile(this.AllIpFile, "CONFIG", "THREADNUM", ipList.Count.ToString());
			iniFile.WriteStringByFile(this.AllIpFile, "CONFIG", "MEDIA", "1");
		}

		public override int  Balance_Trans(DataTable dt)
		{
			int result;
			try
			{
                BalanceResult = new RespBalanceResult();
				// Only chosen scales whose tag equals the part of BalanceType before '*' take
				// part.
				List<IPModle> ls_ips = (from p in Km_BalanceParm.ListIPAddress
					where p.IsChoose == "1" && p.BalanceType == "0103:托利多Acs-JJ(bCom)"
					select p).ToList();
				// With no scale chosen, a single failure result is listed and -1 is returned
				// before any file is touched.
				if (ls_ips == null || ls_ips.Count == 0)
				{
                    BalanceResult.Message = this.Messages = "0103托利多Acs-JJ(bCom):未选择传秤IP信息!";
                    this.ErrCollention(this.Messages);
                    BalanceResult.Status = -1;
                    this.ListBalanceResult(BalanceResult);
					result = -1;
				}
				else
				{
					// scaleaddress.ini is rebuilt from nothing on every call. THREADNUM starts at
					// 0 and is set to the reachable count after the loop.
					string addressFile = Km_BalanceParm.FileDir + "\\scaleaddress.ini";

                    km_balance_c.Common.CommonHelper.DeleteFile(addressFile);

					Km_IniFile fileWrite = new Km_IniFile(addressFile);
					fileWrite.WriteString("CONFIG", "MEDIA", "1");
					fileWrite.WriteString("CONFIG", "THREADNUM", "0");
					string transscaleFile = Km_BalanceParm.FileDir + "\\Transscale.ini";

                    // Transscale.ini is deleted here and rewritten after the loop with one
                    // "n:path" line per reachable scale.
                    km_balance_c.Common.CommonHelper.DeleteFile(transscaleFile);

					string sContent = "";
					int i_Ipnum = 1;
					this.plufile = "";
					foreach (IPModle ip in ls_ips)
					{
                        // For a reachable scale, this object is replaced later without being
                        // listed; that scale's outcome is reported from resultlog.ini.
                        BalanceResult = new RespBalanceResult();
                        BalanceResult.Ip = ip.IPAddress;
                        BalanceResult.Port = ip.Port;
                        BalanceResult.ItemCount = dt.Rows.Count.ToString();

						// An unreachable scale is reported as failed and skipped. It gets no
						// section and does not advance i_Ipnum, so the reachable scales are
						// numbered 1, 2, 3 without gaps.
						if (!PingIp(ip.IPAddress))
						{
                            BalanceResult.Message = this.Messages = "0103托利多Acs-JJ(bCom):IP[" + ip.IPAddress + "]连接失败!";
                            this.ErrCollention(this.Messages);
                            BalanceResult.Status = -1;
                            this.ListBalanceResult(BalanceResult);
						}
						else
						{
							// Example: with three chosen scales where the second does not answer,
							// the first and third become sections [1] and [2]. Transscale.ini gets
							// "1:c:\output1.txt" and "2:c:\output2.txt", and THREADNUM ends as 2.
							fileWrite.WriteString(i_Ipnum.ToString(), "IP", ip.IPAddress);
							fileWrite.WriteString(i_Ipnum.ToString(), "PORT", ip.Port);
							fileWrite.WriteString(i_Ipnum.ToString(), "NAME", ip.BalanceName);
							// outputNo makes Balance_Exp write c:\output{outputNo}.txt and set plufile to that
							// path for the list line below.
							this.outputNo = i_Ipnum.ToString();
							this.Balance_Exp(dt, ip);
							string sfilename = Km_BalanceParm.FileDir + "\\Acs-JJ-PLU" + i_Ipnum.ToString() + ".txt";
							// plufile stays empty when Balance_Exp took its supplier-split branch,
							// which never sets it; the list line then names PLUFileName instead.
							if (this.plufile != "")
							{
								sContent += i_Ipnum.ToString() + ":" + this.plufile + "\r\n";
							}
							else
							{
								sContent += i_Ipnum.ToString() + ":" + Km_BalanceParm.PLUFileName + "\r\n";
							}
							i_Ipnum++;
						}
					}
					// This file is written even when no scale was reachable, in which case it is
					// empty.
					StreamWriter sw = new StreamWriter(new FileStream(transscaleFile, FileMode.Create, FileAccess.ReadWrite));
					sw.Write(sContent);
					sw.Flush();
					sw.Close();
					// i_Ipnum is one past the last section used, so this value is the reachable
					// count.
					fileWrite.WriteString("CONFIG", "THREADNUM", (i_Ipnum - 1).ToString());
					// The transfer runs only when at least one scale was reachable.
					if (i_Ipnum > 1)
					{
						km_balance_c.Common.CommonHelper.DeleteFile(Km_BalanceParm.FileDir + "\\resultlog.ini");
						Transfer_Ethernet(new StringBuilder(transscaleFile));
						Thread.Sleep(1000);
						// resultlog.ini, deleted before the call, is read one second after the call
						// returns. If the file is absent, no per-scale results are recorded.
						if (File.Exists(Km_BalanceParm.FileDir + "\\resultlog.ini"))
						{
							Km_IniFile fileReader = new Km_IniFile(Km_BalanceParm.FileDir + "\\resultlog.ini");
							for (int i = 1; i <= i_Ipnum - 1; i++)
							{
								// The IP is read back from scaleaddress.ini, so result i matches
								// section i written above.
								string sIP = fileWrite.ReadString(i.ToString(), "IP", "");
								// Result keys are two-digit section numbers. For i=3 the string
								// "003" keeps its last two characters, "03"; for i=12, "0012"
								// gives "12".
								string Resultlog = fileReader.ReadString("RESULTS", ("00" + i.ToString()).Substring(("00" + i.ToString()).Length - 2, 2), "");
                                BalanceResult = new RespBalanceResult();
                                BalanceResult.Ip = sIP;
                                BalanceResult.Status = -1;
								// Status becomes 1 only when the logged text contains "success" in
								// any letter case; an empty or missing key leaves it at -1.
								if (Resultlog.ToLower().Contains("success") )
								{
                                    BalanceResult.Status = 1;
								}

                                BalanceResult.Message = this.Messages = "0103托利多Acs-JJ(bCom):IP[" + sIP + "]传秤结果：" + Resultlog;
                                this.ErrCollention(this.Messages);
                                this.ListBalanceResult(BalanceResult);
							}
						}
					}
					// Returns 1 once the loop finishes even if some scales failed; per-scale
					// failures appear only in the result list.
					result = 1;
				}
			}
			catch (Exception ex)
			{
                BalanceResult = new RespBalanceResult();
                BalanceResult.Message = this.Messages = "托利多传秤异常:" + ex.Message;
                Km_Log.WriteLog(this.Messages);
                this.ErrCollention(this.Messages);
                BalanceResult.Status = -1;
                this.ListBalanceResult(BalanceResult);
				result = -1;
			}
			return result;
		}

		public override bool Balance_Exp(DataTable dt, IPModle mode = null)
		{
			// The rows for this scale, taken from the base class filter, feed the PLU and Extra
			// Text sections but not the supplier-split branch.
			DataRow[] rows = base.GetFilterRows(dt, mode);
			bool b_component = false;
			// The component column is read only when it exists; b_component passes that fact on to
			// ComponenttoStr.
			if (dt.Columns.Contains("item_component"))
			{
				b_component = true;
			}
			StringBuilder scontent = new StringBuilder();
			if (Km_BalanceParm.FileBySup == "1")
			{
				// The question appears whenever FileBySup is "1", with Cancel as the default
				// button. Splitting happens only on OK, and only when none of AutoTrans, DWT_Trans
				// or GD_Trans is "1".
				DialogResult splitAnswer = MessageBox.Show("直传秤不应按供应商分文件，是否强制分文件？", "提示信息", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
				if (Km_BalanceParm.AutoTrans != "1" && splitAnswer == DialogResult.OK && Km_BalanceParm.DWT_Trans != "1" && Km_BalanceParm.GD_Trans != "1")
				{
					string pre_Sup = "";
					string Sup = "";
					string s_PLUFileName_file = "";
					// Strips the extension. For example, "c:\plu.txt" gives base "c:\plu" and
					// extension ".txt", so supplier "A" is written to "c:\pluA.txt".
					string Sup_PLUFileName_File = Km_BalanceParm.PLUFileName.Substring(0, Km_BalanceParm.PLUFileName.Length - Path.GetExtension(Km_BalanceParm.PLUFileName).Length);
					string Sup_PLUFileName_Ext = Path.GetExtension(Km_BalanceParm.PLUFileName);
					int n_files = 1;
					// Sorts every row of dt by supplier, not the filtered rows, and writes item
					// lines only, without section headers or Extra Text.
					foreach (DataRow row in dt.Select("1=1", "sup_no, item_subno"))
					{
						Sup = row["sup_no"].ToString();
						// Sorting by sup_no makes each supplier one run of rows, so a change of
						// supplier flushes the previous run to its own file.
						if (Sup != pre_Sup && scontent.Length != 0)
						{
							s_PLUFileName_file = Sup_PLUFileName_File + pre_Sup + Sup_PLUFileName_Ext;
							Km_Balance_Class.Writefile(s_PLUFileName_file, scontent.ToString());
							scontent = new StringBuilder();
							n_files++;
						}
						pre_Sup = Sup;
						scontent.AppendLine(this.ItemtoStr(row, b_component));
					}
					// Flushes the last run. With no rows, this writes an empty file named base
					// plus extension, and n_files still reports 1.
					s_PLUFileName_file = Sup_PLUFileName_File + pre_Sup + Sup_PLUFileName_Ext;
					Km_Balance_Class.Writefile(s_PLUFileName_file, scontent.ToString());
					this.Messages = string.Concat(new string[]
					{
						"已经成功导出商品文件到",
						Sup_PLUFileName_File,
						"[",
						n_files.ToString(),
						"个供应商]",
						Sup_PLUFileName_Ext,
						"文件"
					});
					this.ErrCollention(this.Messages);
				}
				else
				{
					// A declined split uses the same two-section layout as the non-split path and
					// writes it to PLUFileName.
					scontent.AppendLine("[MT_STAND_FIRE,PLU,WRITE,0,0,0,0,,]");
					foreach (DataRow item in rows)
					{
						scontent.AppendLine(this.ItemtoStr(item, b_component));
					}
					scontent.AppendLine("[MT_STAND_FIRE,Extra Text,WRITE,0,0,0,0,,]");
					foreach (DataRow item in rows)
					{
						// ComponenttoStr returns an empty string for rows without text, so
						// AppendLine leaves blank lines in the Extra Text section.
						scontent.AppendLine(this.ComponenttoStr(item, b_component));
					}
					Km_Balance_Class.Writefile(Km_BalanceParm.PLUFileName, scontent.ToString());
				}
			}
			else
			{
				scontent.AppendLine("[MT_STAND_FIRE,PLU,WRITE,0,0,0,0,,]");
				foreach (DataRow item in rows)
				{
					scontent.AppendLine(this.ItemtoStr(item, b_component));
				}
				scontent.AppendLine("[MT_STAND_FIRE,Extra Text,WRITE,0,0,0,0,,]");
				foreach (DataRow item in rows)
				{
					scontent.AppendLine(this.ComponenttoStr(item, b_component));
				}
				// Only a per-scale call from Balance_Trans, with outputNo set and a scale given,
				// writes c:\output{outputNo}.txt and records that path in plufile. Every other
				// call writes PLUFileName.
				if (this.outputNo != "" && mode != null)
				{
					this.plufile = "c:\\output" + this.outputNo + ".txt";
					Km_Balance_Class.Writefile(this.plufile, scontent.ToString());
				}
				else
				{
					Km_Balance_Class.Writefile(Km_BalanceParm.PLUFileName, scontent.ToString());
				}
			}
			return true;
		}

		/// <summary>
		/// Builds one comma-separated PLU line ending with a comma. The fields are: id, item_subno,
		/// 0, price, 0, id, label, valid_days, 0, tare, weigh flag, two BalancePrc flags, name.
		/// </summary>
		public string ItemtoStr(DataRow item, bool Bcomponet)
		{
			StringBuilder scontent = new StringBuilder();
			scontent.Append(item["id"].ToString() + ",");
			scontent.Append(item["item_subno"].ToString() + ",");
			scontent.Append("0,");
			string sSalePrice;
			// spec_price is used only when it is nonzero and SpecPrice is "1"; otherwise
			// sale_price is used.
			if (item["spec_price"] == null || Km_ConverHelper.ToDecimal(item["spec_price"]) == 0m || Km_BalanceParm.SpecPrice != "1")
			{
				// The price is rounded to two places and then shown with three: 5.678 becomes 5.68
				// and then "5.680".
				sSalePrice = Math.Round(Km_ConverHelper.ToDecimal(item["sale_price"]), 2).ToString("#0.000");
			}
			else
			{
				sSalePrice = Math.Round(Km_ConverHelper.ToDecimal(item["spec_price"]), 2).ToString("#0.000");
			}
			scontent.Append(sSalePrice + ",");
			scontent.Append("0,");
			scontent.Append(item["id"].ToString() + ",");
			// The label number comes from the item_label INI file, under key "plu" plus the
			// trimmed item_subno, with default "0". It is kept in the label field and overwritten
			// for each row.
			this.label = this.ini_label.ReadStringByFile(Km_BalanceParm.item_label, "item_label", "plu" + item["item_subno"].ToString().Trim(), "0");
			scontent.Append(this.label + ",");
			scontent.Append(item["valid_days"].ToString() + ",");
			scontent.Append("0,");
			decimal d_tare = Km_ConverHelper.ToDecimal(item["tare"]);
			// Zero or negative tare is written as "0". Positive tare is shown with three decimals,
			// so 0.05 becomes "0.050".
			if (d_tare > 0m)
			{
				scontent.Append(d_tare.ToString("#0.000") + ",");
			}
			else
			{
				scontent.Append("0,");
			}
			// The flag is inverted: weighing "1" writes 0, and any other value writes 1.
			if (item["weighing"].ToString() == "1")
			{
				scontent.Append("0,");
			}
			else
			{
				scontent.Append("1,");
			}
			if (Km_BalanceParm.BalancePrc == "1")
			{
				scontent.Append("1,");
				scontent.Append("1,");
			}
			else
			{
				scontent.Append("0,");
				scontent.Append("0,");
			}
			string sItemName;
			if (Km_BalanceParm.FullName == "1")
			{
				sItemName = item["item_name"].ToString();
			}
			else
			{
				sItemName = item["item_subname"].ToString();
			}
			// Names longer than 27 characters are cut to their first 27.
			if (sItemName.Length > 27)
			{
				sItemName = sItemName.Substring(0, 27);
			}
			scontent.Append(sItemName + ",");
			return scontent.ToString();
		}

		/// <summary>
		/// Builds the Extra Text line: the id and a comma, then a tagged paragraph for
		/// item_component (Index=0) and one for other1 (Index=1), each included only when present
		/// and not blank. For example, id 7 with component "salt" and no other1 gives "7,&lt;p
		/// font=1 Index=0 &gt;salt". With neither field, it returns an empty string.
		/// </summary>
		public string ComponenttoStr(DataRow item, bool Bcomponet)
		{
			string s_toStr = "";
			StringBuilder scontent = new StringBuilder();
			if (Bcomponet)
			{
				string s_component = item["item_component"].ToString();
				if (!string.IsNullOrWhiteSpace(s_component))
				{
					scontent.Append("<p font=1 Index=0 >" + s_component);
				}
			}
			if (item.Table.Columns.Contains("other1") && !string.IsNullOrWhiteSpace(item["other1"].ToString()))
			{
				scontent.Append("<p font=1 Index=1 >" + item["other1"].ToString());
			}
			if (!string.IsNullOrWhiteSpace(scontent.ToString()))
			{
				s_toStr = s_toStr + item["id"].ToString() + ",";
				s_toStr += scontent.ToString();
			}
			return s_toStr;
		}

		/// <summary>
		/// Set per scale by Balance_Trans. When it is empty, or Balance_Exp is given no scale,
		/// Balance_Exp writes to PLUFileName instead.
		/// </summary>
		public string outputNo = "";

		/// <summary>
		/// Holds the output path of the last per-scale export. Balance_Exp sets it, Balance_Trans
		/// reads it right after, and Balance_Trans resets it to empty before its loop.
		/// </summary>
		public string plufile = "";

		/// <summary>
		/// Holds the label read for the row being formatted; only ItemtoStr uses it.
		/// </summary>
		private string label = "";

		private string file_label = Km_BalanceParm.FileDir + "\\Item_Label.ini";

		/// <summary>
		/// A single reader shared by all ItemtoStr calls; it is given the file path on each read.
		/// </summary>
		private Km_IniFile ini_label = new Km_IniFile();
	}
}
