/*
 * Runs the main window of a scale-transfer tool, and keeps its shared state in the static
 * Km_BalanceParm fields. On Load, ReadIni turns the launch parameter in Km_BalanceParm.MainParm,
 * or the key stored in balance.ini, into a product key, a working directory and an ini path. It
 * then resolves a registry path, checks the web address or database connection, loads options from
 * the ini and builds the tabs by hosting four child forms. In store mode ("BALANCETOOLDIR:XLS") a
 * timer starts a background pull of item data from a web API into a local SQLite file once the
 * recorded pull day is at least 180 days old. With a background service option on, a user close
 * only minimizes to the tray unless it comes from the tray menu's exit; otherwise a close is
 * cancelled while a pull is running.
 */
using km_balance_c.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using km_balance_c.Helper;

namespace km_balance_c
{
    /// <summary>
    /// 生鲜传秤小工具
    /// </summary>
    public partial class Km_BalanceForm : Form
    {
        #region 参数
        /// <summary>
        /// Child forms hosted inside the tab pages; AddTabPage creates all four in this order, and
        /// later code reaches page2 from the exit menu and F2 handling and replaces page4 when the
        /// offline tab is rebuilt.
        /// </summary>
        public Km_BalanceForm_Page1 page1;
        public Km_BalanceForm_Page2 page2;
        public Km_BalanceForm_Page3 page3;
        public Km_BalanceForm_Page4 page4;
        /// <summary>
        /// A second Page1 instance, built with the argument "1" by InitDisTransPage and hosted in
        /// tabPage4 in place of page4 while offline transfer is shown.
        /// </summary>
        public Km_BalanceForm_Page1 dispage; 
        /// <summary>
        /// Set only by the tray menu's exit item, so that Km_BalanceForm_FormClosing lets the close
        /// through instead of minimizing to the tray.
        /// </summary>
        private bool _CloseFlag = false;
        /// <summary>
        /// True while GetDisInfo runs on a thread-pool thread; the timer checks it to avoid
        /// starting a second pull, and FormClosing checks it to cancel closes during a pull.
        /// </summary>
        public bool _IsGetInfo = false;
        /// <summary>
        /// Receives the rows of every page in GetDisInfo; it is created as a copy of the first
        /// non-null page and later pages are appended with ImportRow.
        /// </summary>
        public DataTable dt_allItem;
        #endregion

        #region kb事件
        /// <summary>
        /// 空格键
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lparam"></param>
        /// <returns></returns>
        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SendMessage(long hWnd, int msg, int wParam, int lparam);

        [DllImport("user32.dll", EntryPoint = "FindWindow", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr FindWindow(string strClass, string strWindow);


        /// <summary>
        /// Overload taking the target window as an IntPtr, the type FindWindow returns.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int SendMessage(
         IntPtr hWnd,
         int msg,
         int wParam,
         int lparam
        );
        #endregion

        /// <summary>
        /// 最后一次显示断网时间
        /// </summary>
        private string _DisPointTime { get; set; }

        /// <summary>
        /// 最后一次显示断网时间 yyyy-MM-dd
        /// </summary>
        private string _DisPoint = "";

        #region ini
        /// <summary>
        /// 初始化
        /// </summary>
        public Km_BalanceForm()
        {
            // Only the designer layout is built here; reading parameters, connection checks and
            // the child pages all wait for the Load event.
            InitializeComponent();
        }
        /// <summary>
        /// 窗体加载事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FrmBalanceMain_Load(object sender, EventArgs e)
        {
            // Any exception during startup, such as a registry write without administrator rights,
            // is logged and shown, and the form stays open with whatever was built so far.
            try
            {
                // The designer makes the tray icon visible; it is hidden here and shown again only
                // by Km_BalanceForm_SizeChanged when the window is minimized.
                notifyIcon1.Visible = false;
                // ReadIni must come first: it fills the Km_BalanceParm values (product key,
                // branch) that the following lines read, and it also builds the tab pages.
                ReadIni();
                // Publishes this form instance in the shared parameter class so that other code
                // can reach it through Km_BalanceParm.ApiForm.
                Km_BalanceParm.ApiForm = this;
                this.Text = CommonHelper.MainTitle;
                txtBranchno.Text = "当前机构:" + Km_BalanceParm.Branch;
                //到店获取档口信息
                if (Km_BalanceParm.VsersionSet == "BALANCETOOLDIR:XLS")
                {
                    // A 2000 ms tick; most ticks return early in timerGetInfo_Tick, so the pull
                    // itself starts rarely.
                    timerGetInfo.Interval = 2000;
                    timerGetInfo.Start();
                }
            }
            catch (Exception er)
            {
                // Only the message is logged, not the stack trace.
                Km_Log.WriteLog("FrmBalanceMain_Load ERROR:" + er.Message);
                MessageBox.Show("初始化:" + er.Message.ToString());
            }
        }
        /// <summary>
        /// 动态添加子窗体
        /// </summary>
        private void AddTabPage()
        {
            //Page1
            page1 = new Km_BalanceForm_Page1();
            // A Form can be placed inside a tab page only as a non-top-level control: no border,
            // fill docking, and TopLevel false before Parent is assigned, since Windows Forms
            // rejects a top-level form as a child control.
            page1.FormBorderStyle = FormBorderStyle.None;
            page1.Dock = DockStyle.Fill;
            page1.TopLevel = false;
            page1.Show();
            page1.Parent = tabPage1;
            // The handler forwards to page3.SaveData, and page3 is only assigned further down, so
            // this wiring works as long as page1 raises the event after AddTabPage has finished.
            page1.SaveDataFather += SaveDataFather;
            //Page2
            page2 = new Km_BalanceForm_Page2();
            // Lets the settings page trigger an automatic transfer on the item page by calling
            // page1.AutoTrans through its page1AutoTrans event.
            page2.page1AutoTrans += page1.AutoTrans;
            // page2 reports the scale-service address through this callback, which shows or hides
            // lb_ApiAddress above the tabs.
            page2.DisPlayMsgFather += DisPlayMsgFather;
            page2.FormBorderStyle = FormBorderStyle.None;
            page2.Dock = DockStyle.Fill;
            page2.TopLevel = false;
            // Hands page2 a reference to page1's item table, so both pages work on the same
            // DataTable object as long as page1 keeps that instance.
            page2.page1_dtItem = page1.dtItem;
            page2.Show();
            page2.Parent = tabPage2;
            //添加page3
            page3 = new Km_BalanceForm_Page3();
            page3.FormBorderStyle = FormBorderStyle.None;
            page3.Dock = DockStyle.Fill;
            page3.TopLevel = false;
            page3.Show();
            page3.Parent = tabPage3;

            // The offline-transfer page; it stays only in store mode and may be replaced later by
            // InitDisTransPage or tabControl1_SelectedIndexChanged.
            page4 = new Km_BalanceForm_Page4();
            page4.FormBorderStyle = FormBorderStyle.None;
            page4.Dock = DockStyle.Fill;
            page4.TopLevel = false;
            page4.Show();
            page4.Parent = tabPage4;
            //初始化
            if (!File.Exists(Km_BalanceParm.FileDir + "\\export_balance_set.txt"))
            {
                // When export_balance_set.txt is absent from FileDir, page3 sets up its default
                // options.
                page3.IniDefaultData();
            }
            // gb_allowEdit is false only when ReadIni saw an ADV, ADV9 or ADV10 key together with
            // "/EDIT:0" in the launch parameter.
            if (!Km_BalanceParm.gb_allowEdit)
            {
                //隐藏 传秤设置,自定义选项
                tabPage2.Hide();
                tabPage3.Hide();
                // Removing the pages from TabPages is what takes their headers away; Hide alone
                // leaves the tab header in place.
                tabControl1.TabPages.Remove(tabPage2);
                tabControl1.TabPages.Remove(tabPage3);
            }
            //非到店
            if (Km_BalanceParm.VsersionSet != "BALANCETOOLDIR:XLS")
            {
                // Every key other than "BALANCETOOLDIR:XLS", including the "HMY" store key, loses
                // the offline-transfer tab.
                tabPage4.Hide();
                tabControl1.TabPages.Remove(tabPage4);
                // With one tab header fewer, the branch label, which sits on the header row, moves
                // 50 pixels left, from x 264 to 214.
                txtBranchno.Location = new Point(txtBranchno.Location.X - 50, txtBranchno.Location.Y);
            }
        }

        /// <summary>
        /// 读Ini文件
        /// </summary>
        private void ReadIni()
        {
            // Stays null until a branch below opens the ini; the check after the parameter parsing
            // opens it for the remaining cases.
            Km_IniFile ini = null;
            //注file文件路径定义
            Km_BalanceParm.FileDir = Application.StartupPath;
            Km_BalanceParm.IniFileName = Km_BalanceParm.FileDir + "\\balance.ini";
            Km_BalanceParm.balance_pluno_filename = Km_BalanceParm.FileDir + "\\balance_pluno.ini";
            Km_BalanceParm.item_label = Km_BalanceParm.FileDir + "\\item_label.ini";

            //允许编辑
            Km_BalanceParm.gb_allowEdit = true;

            #region 获取参数
            //获取参数mainparm
            if (!string.IsNullOrWhiteSpace(Km_BalanceParm.MainParm))
            {
                // The part of MainParm that carries the product and its arguments, chosen by the
                // format checks below.
                string commandLine = "";
                //读新格式
                if (Km_BalanceParm.MainParm.IndexOf(":") >= 0 && Km_BalanceParm.MainParm.IndexOf("BLD") >= 0&& Km_BalanceParm.MainParm.IndexOf("POS") < 0)
                {
                    // A colon and "BLD" but no "POS": everything after the first colon is taken.
                    // For "A:12/BLD" the colon is at 1 and the length is 8, so Substring(2, 6)
                    // gives "12/BLD".
                    commandLine = Km_BalanceParm.MainParm.Substring(Km_BalanceParm.MainParm.IndexOf(":") + 1, Km_BalanceParm.MainParm.Length - Km_BalanceParm.MainParm.IndexOf(":") - 1);
                }
                else if (Km_BalanceParm.MainParm.IndexOf(":") >= 0 && Km_BalanceParm.MainParm.IndexOf("BLD") >= 0 && Km_BalanceParm.MainParm.IndexOf("POS") >= 0)
                {
                    // With "POS" present the string is split at the first colon: the left part
                    // becomes the command line and the right part the POS value, so "12/BLD:P01"
                    // gives "12/BLD" and "P01".
                    commandLine = Km_BalanceParm.MainParm.Substring(0,Km_BalanceParm.MainParm.IndexOf(":"));
                    // Pos keeps everything after the first colon, including any further colons.
                    Km_BalanceParm.Pos = Km_BalanceParm.MainParm.Substring(Km_BalanceParm.MainParm.IndexOf(":") + 1, Km_BalanceParm.MainParm.Length - Km_BalanceParm.MainParm.IndexOf(":") - 1);
                }
                else if (Km_BalanceParm.MainParm.LastIndexOf("balancetooldir") >= 0 || Km_BalanceParm.MainParm.LastIndexOf("BALANCETOOLDIR") >= 0 )
                {
                    //到店
                    commandLine = Km_BalanceParm.MainParm.Substring(Km_BalanceParm.MainParm.IndexOf(":") + 1, Km_BalanceParm.MainParm.Length - Km_BalanceParm.MainParm.IndexOf(":") - 1);
                }
                else
                {
                    // None of the known markers: the whole parameter is the command line, for
                    // example a bare product key such as "ADV9".
                    commandLine = Km_BalanceParm.MainParm;
                }
                // The log records the command line after the prefix has been removed.
                Km_Log.WriteLog("commandline = " + commandLine);
                // A slash means a structured command line whose first segment selects store mode
                // or a transfer passed on from the cashier.
                if (commandLine.LastIndexOf("/") >= 0)
                {
                    // date001/balancetools/zy9
                    string productOne = "";
                    // The first segment is upper-cased before comparison, so "xls/..." and
                    // "XLS/..." both select store mode.
                    productOne = commandLine.ToString().Substring(0, commandLine.ToString().IndexOf("/")).ToUpper();
                    //到店模式
                    if (productOne == "XLS" || productOne == "HMY")
                    {
                        // "HMY" and "XLS" both run store mode and differ only in the stored key;
                        // only the XLS key gets the timer and the offline tab.
                        if (productOne == "HMY")
                        {
                            Km_BalanceParm.VsersionSet = "BALANCETOOLDIR:HMY";
                        }
                        else
                        {
                            //到店模式
                            Km_BalanceParm.VsersionSet = "BALANCETOOLDIR:XLS";
                        }
                        //程序目录 || 控制台目录
                        Check_FileDir();
                        // Opened only after Check_FileDir, because that call moves IniFileName to
                        // the resolved FileDir.
                        ini = new Km_IniFile(Km_BalanceParm.IniFileName);
                        //解析commandline
                        Km_BalanceParm.WebUrl = commandLine.ToString().Substring(commandLine.ToString().IndexOf("[") + 1, commandLine.ToString().IndexOf("]") - commandLine.ToString().IndexOf("[")-1);
                        //去掉最后的斜线
                        if (Km_BalanceParm.WebUrl.Substring(Km_BalanceParm.WebUrl.Length - 1, 1) == "/")
                        {
                            // A single trailing slash is dropped so that later code can append
                            // paths such as "/open/api/..." without a double slash.
                            Km_BalanceParm.WebUrl = Km_BalanceParm.WebUrl.Substring(0, Km_BalanceParm.WebUrl.Length - 1);
                        }
                        // The remainder starts at "]", so the first element of the split is
                        // whatever lies before the first slash and the real fields start at index
                        // 1.
                        string merchanIdstrs = commandLine.ToString().Substring(commandLine.ToString().IndexOf("]"));
                        // For "]/m1/s1/u1/x/k1" the split gives "]", "m1", "s1", "u1", "x", "k1":
                        // merchanId "m1", SheetNo "s1", userId "u1", OnlyKey "k1"; the fifth
                        // element is not read.
                        string[] merchanIdmenus =  merchanIdstrs.Split('/');
                        Km_BalanceParm.merchanId = merchanIdmenus[1];
                        Km_BalanceParm.userId = merchanIdmenus[3];
                        Km_BalanceParm.SheetNo= merchanIdmenus[2];
                        // OnlyKey is read only when at least six elements exist, otherwise it is
                        // empty; indexes 1 to 3 are read without a length check.
                        Km_BalanceParm.OnlyKey = merchanIdmenus.Length>5?merchanIdmenus[5]:"";
                        // These four values are written so that a later start without a parameter
                        // can read them back in the branch that loads the ini key.
                        ini.WriteString("app_env", "wcf_addr", Km_BalanceParm.WebUrl);
                        ini.WriteString("app_env", "key", Km_BalanceParm.VsersionSet);
                        ini.WriteString("app_env", "merchanId", Km_BalanceParm.merchanId);
                        ini.WriteString("app_env", "userId", Km_BalanceParm.userId);
                        //20200609 开启强制安全协议支持
                        RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\.NETFramework\v4.0.30319");
                        // SchUseStrongCrypto under the .NET Framework 4 key in HKLM makes the
                        // framework use strong cryptography (newer TLS versions) for its HTTPS
                        // calls; the string "00000001" is stored as DWord 1, and writing HKLM
                        // needs administrator rights.
                        key.SetValue("SchUseStrongCrypto", "00000001", RegistryValueKind.DWord);
                        key.Close();
                    }
                    else
                    {
                        //传秤第二次启动,隔台收银的传秤参数临时带过来
                        // 取得传秤产品
                        Km_BalanceParm.VsersionSet = commandLine.Substring(commandLine.LastIndexOf("/")+1, commandLine.Length - commandLine.LastIndexOf("/") - 1);
                        // 9.0 products take the sheet number from the first segment, so
                        // "S001/x/ZY9" gives VsersionSet "ZY9" and SheetNo "S001"; the key is not
                        // upper-cased, so "zy9" would not match.
                        if (Km_BalanceParm.VsersionSet == "ZY9" || Km_BalanceParm.VsersionSet == "CX9" || Km_BalanceParm.VsersionSet == "YY"
                            || Km_BalanceParm.VsersionSet == "BLD" || Km_BalanceParm.VsersionSet == "WX" || Km_BalanceParm.VsersionSet == "XWZX")
                        {
                            //9.0
                            Km_BalanceParm.SheetNo = commandLine.Substring(0, commandLine.IndexOf("/"));
                        }
                        else if (commandLine.IndexOf("AUTO") > 0)                        //参数如果是键盘精灵，设置为直接保存到pos
                        {
                            // "AUTO" counts only at a position after the start of the command
                            // line; it makes Load minimize the window to the tray when no sheet
                            // number is set.
                            Km_BalanceParm.BsTransAuto = true;
                        }
                        else
                        {
                            // Every other key without "AUTO" is an ordinary manual start.
                            Km_BalanceParm.BsTransAuto = false;
                        }
                        //程序目录 || 控制台目录
                        Check_FileDir();
                        // As in store mode, the ini is opened at the path Check_FileDir has just
                        // set.
                        ini = new Km_IniFile(Km_BalanceParm.IniFileName);
                    }
                }
                else
                {
                    // Without a slash the whole command line is the product key; FileDir stays the
                    // startup path and ini stays null.
                    Km_BalanceParm.VsersionSet = commandLine;
                }
                // The "/EDIT:0" check looks at the raw MainParm, not at the parsed command line,
                // and applies only to the three ADV keys.
                if ((Km_BalanceParm.VsersionSet == "ADV" || Km_BalanceParm.VsersionSet == "ADV9" || Km_BalanceParm.VsersionSet == "ADV10")
                    && Km_BalanceParm.MainParm.Contains("/EDIT:0"))
                {
                    Km_BalanceParm.gb_allowEdit = false;
                }
            }
            else
            {
                //读取配置文件key参数
                ini = new Km_IniFile(Km_BalanceParm.IniFileName);
                // No launch parameter: the product key, merchant and user come from the [app_env]
                // section written by an earlier store-mode start or by the product dialog.
                Km_BalanceParm.VsersionSet = ini.ReadString("app_env", "key", "");
                Km_BalanceParm.merchanId = ini.ReadString("app_env", "merchanId", "");
                Km_BalanceParm.userId = ini.ReadString("app_env", "userId", "");
                // Only store-mode keys update the registry here.
                if (Km_BalanceParm.VsersionSet == "BALANCETOOLDIR:XLS"|| Km_BalanceParm.VsersionSet == "BALANCETOOLDIR:HMY")
                {
                    //20200609 开启强制安全协议支持
                    RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\.NETFramework\v4.0.30319");
                    key.SetValue("SchUseStrongCrypto", "00000001", RegistryValueKind.DWord);
                    key.Close();
                }
            }
            // ini is still null when the command line had no "/". It is opened here; a missing
            // balance.ini is reported first, and writing creates it.
            if (ini == null)
            {
                if (!File.Exists(Km_BalanceParm.IniFileName))
                {
                    MessageBox.Show(Km_BalanceParm.IniFileName + "文件不存在，请检查路径！", "提示");
                    ini = new Km_IniFile(Km_BalanceParm.IniFileName);
                }
                else
                {
                    ini = new Km_IniFile(Km_BalanceParm.IniFileName);
                }
            }
            // Other processes with the same process name are killed before this instance writes
            // its window handle to the ini, so the stored handle belongs to the instance that
            // remains.
            CheckOneTool();

            //如果进入程序仍然没有键
            if (Km_BalanceParm.VsersionSet == "")
            {
                //弹出一个选择form,写入ini文件
                Km_SelectSystem selectSys = new Km_SelectSystem();
                // ShowDialog blocks until the product is chosen; Km_SelectSystem is expected to
                // supply the key through KeyStr.
                selectSys.ShowDialog();
                if (selectSys.DialogResult == DialogResult.OK)
                {
                    Km_BalanceParm.VsersionSet = selectSys.KeyStr;
                    // The chosen key can change FileDir, so the ini is reopened at the new path
                    // before the key is saved for later starts.
                    Check_FileDir();
                    ini = new Km_IniFile(Km_BalanceParm.IniFileName);
                    ini.WriteString("app_env", "key", Km_BalanceParm.VsersionSet);
                }
                else
                {
                    MessageBox.Show("您未选择需要传秤的产品,程序将终止!", "提示信息");
                    // Close during Load followed by return skips every later step, including the
                    // tab pages.
                    this.Close();
                    return;
                }
            }
            Km_Log.WriteLog("Km_BalanceParm.VsersionSet = " + Km_BalanceParm.VsersionSet.ToString());
            //获取注册表路径
            if (!this.GetKeyPathByProduct())
            {
                // On an unknown key GetKeyPathByProduct has already shown a message and ended the
                // process.
                return;
            }

            //获取服务器连接信息
            if (!this.GetConnectInfo(ini))
            {
                // GetConnectInfo ends the process itself when the address check, the database test
                // or the script checks fail.
                return;
            }

            //判断是否是新的通用传秤工具
            ini.WriteString("app_env", "balancenew", "1");
            //将句柄存到ini中
            ini.WriteString("app_env", "handle", this.Handle.ToString());
            //读ini
            this.GetBalanceParmFromIni(ini);
            //添加在选项卡上子窗体
            this.AddTabPage();
            // A sheet number comes from a store-mode or 9.0 command line; page1 then starts
            // loading that sheet at once in mode "C23".
            if (!string.IsNullOrWhiteSpace(Km_BalanceParm.SheetNo))
            {
                page1.ScanSxItem("C23");
            }
            else if (Km_BalanceParm.BsTransAuto)
            {
                // An AUTO start with no sheet number goes to the tray: minimizing raises
                // SizeChanged, which hides the taskbar button and shows the tray icon.
                this.WindowState = FormWindowState.Minimized;
            }
            #endregion
        }

        /// <summary>
        /// 根据产品获取注册表路径
        /// </summary>
        private bool GetKeyPathByProduct()
        {
            // Maps the product key to the registry path later passed to Km_BalanceDao.GetRegValue;
            // matching is exact and case-sensitive, so "qfbl" works only in lower case.
            string keyPath = "";
            //标准
            switch (Km_BalanceParm.VsersionSet)
            {
                case "STD":
                    keyPath = @"Software\KM\kmstd\8.0";
                    break;
                case "MNP":
                    keyPath = @"Software\迷你POS";
                    break;
                case "PRO":
                    keyPath = @"Software\KM\kmjxc\pro";
                    break;
                case "ADV":
                    keyPath = @"Software\KM\kmjxc\adv";
                    break;
                case "ADV9":
                    keyPath = @"Software\KM\kmadv\9.0";
                    break;
                case "ZY":
                    keyPath = @"Software\KM\kmzy\8.0";
                    break;
                case "ZY9":
                    keyPath = @"Software\KM\kmzy\9.0";
                    break;
                case "CX9":
                    keyPath = @"Software\KM\kmcx\9.0";
                    break;
                case "PFW":
                    keyPath = @"Software\KM\kmpfw\8.0";
                    break;
                case "ES":
                    keyPath = @"Software\KM\kmes\10.0";
                    break;
                // ES10 and ES11 share one registry path.
                case "ES10":
                    keyPath = @"Software\KM\kmes\11.0";
                    break;
                case "ES11":
                    keyPath = @"Software\KM\kmes\11.0";
                    break;
                case "CZ11":
                    keyPath = @"Software\KM\kmcz\11.0";
                    break;
                case "TOU":
                    keyPath = @"Software\KM\kmtou\8.0";
                    break;
                case "FZV8":
                    keyPath = @"Software\KM\kmfz\8.0";
                    break;
                case "HB":
                    keyPath = @"Software\KM\kmhb\9.0";
                    break;
                case "PROV3":
                    keyPath = @"Software\KM\kmjxc\3.0";
                    break;
                case "qfbl":
                    keyPath = @"Software\KM\kmjxc\pro";
                    break;
                case "qfcs":
                    keyPath = @"Software\KM\kmjxc\3.0";
                    break;
                case "kmrt":
                    keyPath = @"Software\KM\kmjxc\std";
                    break;
                case "YYV5":
                    keyPath = @"Software\KM\kmyy\5.0";
                    break;
                case "YYV8":
                    keyPath = @"Software\KM\kmyy\8.0";
                    break;
                case "CY_YS":
                    keyPath = @"Software\KM\kmcy\8.0";
                    break;
                case "CY_MSGC":
                    keyPath = @"Software\KM\kmcy\MSGC";
                    break;
                case "CY_MCBZ":
                    keyPath = @"Software\KM\kmcy\MC";
                    break;
                case "CY_MCPJ":
                    keyPath = @"Software\KM\kmcy\MCDJ";
                    break;
                case "CY_KSF":
                    keyPath = @"Software\KM\kmcy\KSF";
                    break;
                // ADV10 and YD01 share the same path.
                case "ADV10":
                case "YD01":
                    keyPath = @"Software\KM\kmadv\10.0";
                    break;

                // The web-service keys and the store keys share the BalanceTool path that
                // Check_FileDir also uses for BalanceToolDir.
                case "BLD":
                case "WX":
                case "YY":
                    keyPath = @"Software\KM\BalanceTool";
                    break;
                case "XWZX":
                    keyPath = @"Software\KM\WebPos";
                    break;
                //到店
                case "BALANCETOOLDIR:XLS":
                case "BALANCETOOLDIR:HMY":
                    keyPath = @"Software\KM\BalanceTool";
                    break;

                default:
                    keyPath = "";
                    break;
            }
            // Any key not listed above, including "DWCX9", "DWES11" and "DWCZ11", lands here.
            if (keyPath == "")
            {
                MessageBox.Show("尚未定义[" + Km_BalanceParm.VsersionSet + "]接口，系统将终止运行！", "提示信息");
                // Environment.Exit ends the process, so the return after it is not reached.
                Environment.Exit(Environment.ExitCode);
                return false;
            }
            // GetConnectInfo, GetBalanceParmFromIni and Check_FileDir read registry values under
            // this path.
            Km_BalanceParm.KeyPath = keyPath;
            return true;
        }

        /// <summary>
        /// 获取服务器连接信息
        /// </summary>
        private bool GetConnectInfo(Km_IniFile ini)
        {
            //WebServices方式
            if ("/WX/DWCX9/DWES11/DWCZ11/BLD/XWZX/YY/".IndexOf("/" + Km_BalanceParm.VsersionSet + "/") >= 0)
            {
                // The key is wrapped in slashes before the lookup so that only whole entries
                // match: "CX9" becomes "/CX9/", which this list does not contain even though
                // "/DWCX9/" is in it.
                Km_BalanceParm.DbConnect = false;
                // The key is written again in case it came from the launch parameter rather than
                // from the ini.
                ini.WriteString("app_env", "key", Km_BalanceParm.VsersionSet);
                //读取web_adder节点
                string webUrl = ini.ReadString("app_env", "wcf_addr", "").Trim();
                string custId = ini.ReadString("app_env", "web_cust", "").Trim();
                Km_WebAddressForm webForm = new Km_WebAddressForm();
                // An empty address opens the address dialog; after Yes both values are read again
                // from the ini, so the dialog's result reaches this code only through balance.ini.
                if (webUrl == "")
                {
                    webForm.ShowDialog();
                    if (webForm.DialogResult == DialogResult.Yes)
                    {
                        webForm.Dispose();
                        webUrl = ini.ReadString("app_env", "wcf_addr", "").Trim();
                        custId = ini.ReadString("app_env", "web_cust", "").Trim();
                    }
                    else
                    {
                        // Cancelling the dialog ends the process.
                        Environment.Exit(0);
                        return false;
                    }
                }
                else
                {
                    // A stored address is checked through the dialog's CheckUrl without showing
                    // it; a false result ends the process.
                    if (!webForm.CheckUrl(webUrl, custId))
                    {
                        webForm.Dispose();
                        Environment.Exit(0);
                        return false;
                    }
                    webForm.Dispose();
                }
                //判断是否多了一斜杠
                if (webUrl.Substring(webUrl.Length - 1, 1) == "/")
                {
                    webUrl = webUrl.Substring(0, webUrl.Length - 1);
                }
                Km_BalanceParm.WebUrl = webUrl;
                // The customer id is kept in WebCustid; the store branch below uses merchanId
                // instead.
                Km_BalanceParm.WebCustid = custId;
            }
            //到店模式
            else if ("/BALANCETOOLDIR:XLS/BALANCETOOLDIR:HMY/".IndexOf("/" + Km_BalanceParm.VsersionSet + "/") >= 0)
            {
                // Store mode follows the same steps as the web-service branch but checks the
                // address together with merchanId.
                Km_BalanceParm.DbConnect = false;
                ini.WriteString("app_env", "key", Km_BalanceParm.VsersionSet);
                //读取web_adder节点
                string webUrl = ini.ReadString("app_env", "wcf_addr", "").Trim();
                string merchanId = ini.ReadString("app_env", "merchanId", "").Trim();
                Km_WebAddressForm webForm = new Km_WebAddressForm();
                if (webUrl == "")
                {
                    webForm.ShowDialog();
                    if (webForm.DialogResult == DialogResult.Yes)
                    {
                        webForm.Dispose();
                        webUrl = ini.ReadString("app_env", "wcf_addr", "").Trim();
                        merchanId = ini.ReadString("app_env", "merchanId", "").Trim();
                    }
                    else
                    {
                        Environment.Exit(0);
                        return false;
                    }
                }
                else
                {
                    if (!webForm.CheckUrl(webUrl, merchanId))
                    {
                        webForm.Dispose();
                        Environment.Exit(0);
                        return false;
                    }
                    webForm.Dispose();
                }
                //判断是否多了一斜杠
                if (webUrl.Substring(webUrl.Length - 1, 1) == "/")
                {
                    webUrl = webUrl.Substring(0, webUrl.Length - 1);
                }
                // Values read from the ini replace the ones ReadIni parsed from the command line.
                Km_BalanceParm.WebUrl = webUrl;
                Km_BalanceParm.merchanId = merchanId;
            }
            else
            {
                //读取数据库连接信息
                Km_BalanceParm.SeverNameSet = Km_BalanceDao.GetRegValue(Km_BalanceParm.KeyPath, "SERVERNAME");
                // Database products read server, database and port from the registry path chosen
                // by GetKeyPathByProduct.
                Km_BalanceParm.DatabaseSet = Km_BalanceDao.GetRegValue(Km_BalanceParm.KeyPath, "DATABASE");
                Km_BalanceParm.PortSet = Km_BalanceDao.GetRegValue(Km_BalanceParm.KeyPath, "SERVER_PORT");
                // When remote access is "1" and the server name is "kmjxc", the server IP from the
                // registry replaces the name before the connection test.
                if ((Km_BalanceDao.GetRegValue(Km_BalanceParm.KeyPath, "remoteaccess") == "1") && Km_BalanceParm.SeverNameSet == "kmjxc")
                {
                    Km_BalanceParm.SeverNameSet = Km_BalanceDao.GetRegValue(Km_BalanceParm.KeyPath, "server_ip");
                    Km_Log.WriteLog("启用了远程登录  替换 " + "SeverName");
                }
                Km_Log.WriteLog(" SeverNameSet " + Km_BalanceParm.SeverNameSet);
                Km_Log.WriteLog(" DatabaseSet " + Km_BalanceParm.DatabaseSet);
                Km_Log.WriteLog(" PortSet " + Km_BalanceParm.PortSet);
                // ConnectTest returns an empty string on success and error text otherwise, which
                // is shown before the process ends.
                string connectResult = Km_BalanceDao.ConnectTest(Km_BalanceParm.SeverNameSet, Km_BalanceParm.PortSet, Km_BalanceParm.DatabaseSet);
                if (connectResult != "")
                {
                    MessageBox.Show("连接数据库失败！" + connectResult, "提示信息");
                    Environment.Exit(0);
                    return false;
                }

                //判断类型 创建DLL存储过程
                if (!Km_BalanceDao.CreateDbScript())
                {
                    Environment.Exit(0);
                    return false;
                }
                //判断是否有生鲜通用传秤存储过程
                if (!Km_BalanceDao.CheckBalanceTransPro())
                {
                    MessageBox.Show("系统未找到接口参数！无法使用通用传秤小工具.", "提示信息");
                    Environment.Exit(0);
                    return false;
                }

                // DbConnect true marks the database route; the two web branches set it to false.
                Km_BalanceParm.DbConnect = true;
            }
            return true;
        }

        /// <summary>
        /// 读ini附加参数信息
        /// </summary>
        /// <param name="ini"></param>
        private void GetBalanceParmFromIni(Km_IniFile ini)
        {
            // new_data defaults to "0" when the ini has no value.
            Km_BalanceParm.NewData = ini.ReadString("app_env", "new_data", "0");
            // Web-service and store keys take the fresh-item code prefix and amount length from
            // the ini, with defaults "22" and "2"; database products read them from the system
            // variable table.
            if ("/WX/DWCX9/DWES11/DWCZ11/BLD/XWZX/BALANCETOOLDIR:XLS/YY/BALANCETOOLDIR:HMY/".IndexOf("/" + Km_BalanceParm.VsersionSet + "/") >= 0)
            {
                Km_BalanceParm.FreshNo = ini.ReadString("app_sysvar", "pos_plu_freshno", "22");
                Km_BalanceParm.FreshAmt = ini.ReadString("app_sysvar", "pos_plu_freshamt", "2");
            }
            else
            {
                string fresh_No = "22", fresh_Amt = "2";
                // When a query returns no row, the defaults "22" and "2" stay; only the database
                // values are trimmed.
                DataTable dtSys = Km_BalanceDao.GetSystemFresh("pos_plu_freshno");
                if (dtSys.Rows.Count > 0)
                {
                    fresh_No = dtSys.Rows[0]["sys_var_value"].ToString();
                }
                dtSys = Km_BalanceDao.GetSystemFresh("pos_plu_freshamt");
                if (dtSys.Rows.Count > 0)
                {
                    fresh_Amt = dtSys.Rows[0]["sys_var_value"].ToString();
                }
                Km_BalanceParm.FreshNo = fresh_No.Trim();
                Km_BalanceParm.FreshAmt = fresh_Amt.Trim();
            }
            // Each option is read from [app_env] with the default shown; most are "0"/"1" switches
            // used by the child pages.
            Km_BalanceParm.SpecPrice = ini.ReadString("app_env", "bs_specprice", "0");
            Km_BalanceParm.Export18 = ini.ReadString("app_env", "bs_export18", "0");
            Km_BalanceParm.SXM = ini.ReadString("app_env", "bs_cnmsxm", "1");
            Km_BalanceParm.Weight = ini.ReadString("app_env", "bs_defaultweight", "0");
            Km_BalanceParm.PLUFileName = ini.ReadString("app_env", "bs_filename", @"c:\output.txt");
            Km_BalanceParm.FullName = ini.ReadString("app_env", "bs_itemname", "1");
            Km_BalanceParm.Part = ini.ReadString("app_env", "bs_dept", "01");
            Km_BalanceParm.Jing = ini.ReadString("app_env", "bs_anjing", "0");
            Km_BalanceParm.TLD = ini.ReadString("app_env", "tld_balancebyitemcls", "0");
            Km_BalanceParm.AddChoose = ini.ReadString("app_env", "item_add", "0");
            Km_BalanceParm.Print2Label = ini.ReadString("app_env", "print2label", "0");
            Km_BalanceParm.FileBySup = ini.ReadString("app_env", "bs_tofilebysup", "0");
            Km_BalanceParm.BalanceBySup = ini.ReadString("app_env", "bs_toscalebysup", "0");
            Km_BalanceParm.ManyBalances = ini.ReadString("app_env", "manybalances", "1");
            Km_BalanceParm.BalancePrc = ini.ReadString("app_env", "bs_balprc", "0");
            Km_BalanceParm.AutoTrans = ini.ReadString("app_env", "AutoTrans", "0");
            Km_BalanceParm.Interval = ini.ReadString("app_env", "TransInterval", "60");//60分钟
            Km_BalanceParm.item_zdypluno = ini.ReadString("app_env", "item_zdypluno", "0");
            Km_BalanceParm.Bs_dhplulen5 = ini.ReadString("app_env", "bs_dhplulen5", "0");
            Km_BalanceParm.DWT_Trans = ini.ReadString("app_env", "DWT_Trans", "0");//惟客码启动is串口服务
            Km_BalanceParm.GD_Trans = ini.ReadString("app_env", "GD_Trans", "0");//个电传秤is
            Km_BalanceParm.DisPlayScan = ini.ReadString("app_env", "DisPlayScan", "1");//用于控制到店非小程序传秤，是否需要条码匹配
            Km_BalanceParm.AutoCls = ini.ReadString("app_env", "AutoCls", "0");//查单后是否清空
            // The default port 1014 matches the address shown in lb_ApiAddress at design time.
            Km_BalanceParm.ApiPort = ini.ReadString("app_env", "ApiPort", "1014");//地磅端口
            Km_BalanceParm.ApiBalance = ini.ReadString("app_env", "ApiBalance", "0");//是否开启地磅服务
            Km_BalanceParm.ProxyBalance = ini.ReadString("app_env", "ProxyBalance", "0");//是否开启远程地磅服务
            Km_BalanceParm.LSM3Mode = ini.ReadString("app_env", "LSM3Mode", "0");//中盈中为LSM3方式
            // DisPoint is the day of the last offline pull and DisPointTime the time of day after
            // which a due pull may start; timerGetInfo_Tick uses both.
            _DisPoint = ini.ReadString("app_env", "DisPoint", "");
            _DisPointTime = ini.ReadString("app_env", "DisPointTime", "");
            // Any value other than "1" or "2", including the default "3", selects the last server
            // and credential pair.
            string proxyFlag = ini.ReadString("app_env", "ProxyFlag", "3");//用于切换远程登录的服务器
            if (proxyFlag=="1")
            {
                Km_BalanceParm.ProxyUrl = "192.168.239.78";
                Km_BalanceParm.ProxyPwd = "<PROXY_PASSWORD_1>";
            }
            else if (proxyFlag == "2")
            {
                Km_BalanceParm.ProxyUrl = "emq-internal.example";
                Km_BalanceParm.ProxyPwd = "<PROXY_PASSWORD_2>";
            }
            else
            {
                Km_BalanceParm.ProxyUrl = "emq.example";
                Km_BalanceParm.ProxyPwd = "<PROXY_PASSWORD_3>";
            }
            
            // An empty value is written back to the ini as "0" for later starts; Bs_dhplulen5
            // itself stays empty in this run.
            if (string.IsNullOrEmpty(Km_BalanceParm.Bs_dhplulen5))
            {
                ini.WriteString("app_env", "bs_dhplulen5", "0");
            }

            // These three keys take the branch from the registry and fall back to "000001".
            if (Km_BalanceParm.VsersionSet == "ES11" || Km_BalanceParm.VsersionSet == "CZ11" || Km_BalanceParm.VsersionSet == "CX9")
            {
                Km_BalanceParm.Branch = Km_BalanceDao.GetRegValue(Km_BalanceParm.KeyPath, "branchno");
                if (string.IsNullOrWhiteSpace(Km_BalanceParm.Branch))
                {
                    Km_BalanceParm.Branch = "000001";
                }
            }
            else if ("/BALANCETOOLDIR:XLS/WX/YY/BALANCETOOLDIR:HMY/BLD/".Contains("/" + Km_BalanceParm.VsersionSet + "/"))
            {
                Km_BalanceParm.Branch = ini.ReadString("app_env", "bs_branchno", "");
            }
            else
            {
                // All other keys fall back to the database variable g_branch_no for the listed
                // products, and to "00" otherwise; a key such as "XWZX" with no ini branch gets
                // "00".
                Km_BalanceParm.Branch = ini.ReadString("app_env", "bs_branchno", "");
                if (string.IsNullOrEmpty(Km_BalanceParm.Branch))
                {
                    if ("/PRO/ZY9/TOU/ZY/FZV8/ES/HB/ADV/ADV9/ADV10/YD01/".Contains("/" + Km_BalanceParm.VsersionSet + "/"))
                    {
                        Km_BalanceParm.Branch = Km_BalanceDao.GetSystemVar("g_branch_no");
                        if (string.IsNullOrEmpty(Km_BalanceParm.Branch))
                        {
                            Km_BalanceParm.Branch = "00";
                        }
                    }
                    else
                        Km_BalanceParm.Branch = "00";
                }
            }
        }

        /// <summary>
        /// 父窗体的保存
        /// </summary>
        public void SaveDataFather()
        {
            // page1's SaveDataFather event ends here, so saving on the item page stores page3's
            // custom options.
            page3.SaveData();
        }

        /// <summary>
        /// 地磅页面显示在地磅上 修改父窗体的label
        /// </summary>
        /// <param name="info"></param>
        public void DisPlayMsgFather(string info, bool flag)
        {
            // flag true shows the given text above the tabs; false clears and hides the label.
            if (flag)
            {
                this.lb_ApiAddress.Text = info;
                this.lb_ApiAddress.Visible = true;
            }
            else
            {
                this.lb_ApiAddress.Text = "";
                this.lb_ApiAddress.Visible = false;
            }
        }

        /// <summary>
        /// 客户端大小改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Km_BalanceForm_SizeChanged(object sender, EventArgs e)
        {
            // Minimizing hides the taskbar button and shows the tray icon; only
            // notifyIcon1_DoubleClick brings the taskbar button back.
            if (this.WindowState == FormWindowState.Minimized)
            {
                this.ShowInTaskbar = false; // 不显示在系统任务栏
                notifyIcon1.Visible = true;  // 托盘图标可见
            }
            else
            {
                notifyIcon1.Visible = false;
            }
        }
        /// <summary>
        /// 检查目录
        /// </summary>
        public void Check_FileDir()
        {
            //WebServices 的应用，9.0的应用，的目录     
            if (Km_BalanceParm.VsersionSet == "BLD" || Km_BalanceParm.VsersionSet == "WX" || Km_BalanceParm.VsersionSet == "XWZX"||Km_BalanceParm.VsersionSet=="YY")
            {
                //BalanceTool目录
                Km_BalanceParm.KeyPath = @"Software\KM\BalanceTool";
                // Web-service keys look for BalanceToolDir first, then derive a folder from the
                // POS program path, then fall back to the current directory.
                Km_BalanceParm.FileDir = Km_BalanceDao.GetRegValue(Km_BalanceParm.KeyPath, "BalanceToolDir");
                if (string.IsNullOrWhiteSpace(Km_BalanceParm.FileDir))
                {
                    Km_BalanceParm.FileDir = Km_BalanceDao.GetRegValue(@"Software\KM\WebPos", "posFullName");
                    // The match is case-insensitive because the path is upper-cased; the character
                    // before the executable name is dropped too, so "D:\p\X.EXE" with the name at
                    // index 5 gives Substring(0, 4), "D:\p".
                    if (Km_BalanceParm.FileDir.ToUpper().IndexOf("KMSHOP_POS.EXE") > 0)
                    {
                        Km_BalanceParm.FileDir = Km_BalanceParm.FileDir.Substring(0, Km_BalanceParm.FileDir.ToUpper().IndexOf("KMSHOP_POS.EXE") - 1);
                    }
                }
                if (string.IsNullOrWhiteSpace(Km_BalanceParm.FileDir))
                {
                    Km_BalanceParm.FileDir = System.Environment.CurrentDirectory;
                }
            }
            //读取ini文件获取
            else if (Km_BalanceParm.VsersionSet == "BALANCETOOLDIR:XLS"|| Km_BalanceParm.VsersionSet == "BALANCETOOLDIR:HMY")
            {
                // KeyPath is set here as well, before GetKeyPathByProduct sets it again from the
                // key.
                Km_BalanceParm.KeyPath = @"Software\KM\BalanceTool";
                // Store mode falls back to the current directory when BalanceToolDir is not set.
                Km_BalanceParm.FileDir = Km_BalanceDao.GetRegValue(Km_BalanceParm.KeyPath, "BalanceToolDir");
                if (string.IsNullOrWhiteSpace(Km_BalanceParm.FileDir))
                {
                    Km_BalanceParm.FileDir = System.Environment.CurrentDirectory;
                }
            }
            //其他的按照KM目录
            System.IO.Directory.SetCurrentDirectory(Km_BalanceParm.FileDir);
            // Keys handled by neither branch keep the FileDir already set, normally the startup
            // path; the current-directory change fails if that folder does not exist.
            Km_Log.WriteLog("路径: " + Km_BalanceParm.FileDir.ToString());
            // IniFileName follows FileDir, which is why every caller reopens the ini after this
            // method.
            Km_BalanceParm.IniFileName = Km_BalanceParm.FileDir + "\\balance.ini";
        }
        private void notifyIcon1_DoubleClick(object sender, EventArgs e)
        {
            // Restoring the window raises SizeChanged, which hides the tray icon again.
            this.WindowState = FormWindowState.Normal;
            this.Activate();
            this.ShowInTaskbar = true;  // 显示在系统任务栏 
        }
        /// <summary>
        /// 检查进程，如果多开，关闭老进程
        /// </summary>
        public void CheckOneTool()
        {
            try
            {
                // Every process with the same name other than this one is killed, whoever started
                // it.
                Process current = Process.GetCurrentProcess();  //进程ID
                Process[] myProcesses = Process.GetProcessesByName(current.ProcessName);

                if (myProcesses.Length > 1) //如果有多个
                {
                    foreach (var p in myProcesses)
                    {
                        if (p.Id != current.Id) //已启动进程不相同
                        {
                            // The try wraps the whole loop, so an exception from one Kill ends the
                            // loop and any later processes keep running.
                            p.Kill();//关闭老进程
                        }
                    }
                }
            }
            catch (Exception er)
            {
                Km_Log.WriteLog("检测多开进程发生异常:" + er.Message);
            }
        }
        /// <summary>
        /// 关闭前
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Km_BalanceForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a user close of the window is redirected; closes for other reasons skip to the
            // pull check below.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                // With the scale API, remote scale or serial-port service enabled, the X button
                // minimizes to the tray so that the service keeps running.
                if (Km_BalanceParm.ApiBalance == "1" || Km_BalanceParm.ProxyBalance == "1" || Km_BalanceParm.DWT_Trans == "1")
                {
                    //如果是通过右键退出
                    if (!_CloseFlag)
                    {
                        e.Cancel = true;
                        this.WindowState = FormWindowState.Minimized;
                    }
                    else
                    {
                        // The tray exit goes through here and returns before the pull check, so it
                        // closes even while a pull is running.
                        e.Cancel = false;
                    }
                    return;
                }
            }
            // Without those services, and for non-user closes, a running GetDisInfo cancels the
            // close without a message.
            if (_IsGetInfo)
            {
                e.Cancel = true;
            }
        }
        /// <summary>
        /// 退出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cms_close_Click(object sender, EventArgs e)
        {
            // page2 is told to close its message handling before the window closes.
            page2.CloseMessage();
            _CloseFlag = true;
            this.Close();
        }

        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Leaving tab index 3 after InitDisTransPage raised DisConTransFlag to "1" swaps the
            // offline tab back from dispage to a new page4; index 3 is the fourth position, which
            // the offline tab holds only when no tab was removed.
            if (tabControl1.SelectedIndex != 3 && Km_BalanceParm.VsersionSet == "BALANCETOOLDIR:XLS" && Km_BalanceParm.DisConTransFlag == "1")
            {
                //断网传秤界面刷新
                if (tabPage4 != null)
                {
                    tabControl1.TabPages.Remove(tabPage4);
                    tabPage4.Dispose();
                    // The new tab page is appended at the end and does not carry the designer's
                    // white background.
                    tabPage4 = new TabPage("断网传秤");
                    tabControl1.TabPages.Add(tabPage4);
                }
                page4 = new Km_BalanceForm_Page4();
                page4.FormBorderStyle = FormBorderStyle.None;
                page4.Dock = DockStyle.Fill;
                page4.TopLevel = false;
                page4.Show();
                page4.Parent = tabPage4;
                // Resetting the flag limits the rebuild to once after each InitDisTransPage.
                Km_BalanceParm.DisConTransFlag = "0";
            }
        }

        public void InitDisTransPage()
        {
            // Leave the tab before removing it; Mono's TabControl fails when the selected tab goes.
            tabControl1.SelectedIndex = 0;
            // The old tab page and its hosted form are disposed and a new, empty tab page takes
            // its place at the end.
            tabControl1.TabPages.Remove(tabPage4);
            tabPage4.Dispose();
            tabPage4 = new TabPage("断网传秤");
            tabControl1.TabPages.Add(tabPage4);
            // The argument "1" creates the offline variant of the item page.
            dispage = new Km_BalanceForm_Page1("1");
            dispage.FormBorderStyle = FormBorderStyle.None;
            dispage.Dock = DockStyle.Fill;
            dispage.TopLevel = false;
            dispage.Show();
            dispage.Parent = tabPage4;
            // Selecting index 3 raises SelectedIndexChanged while the flag is still unchanged, so
            // the handler does not rebuild the tab; the flag is raised only afterwards.
            tabControl1.SelectedIndex = 3;
            Km_BalanceParm.DisConTransFlag = "1";
            // In the offline view the three price columns become editable.
            dispage.dgv_item.Columns["sale_price"].ReadOnly=false;
            dispage.dgv_item.Columns["spec_price"].ReadOnly = false;
            dispage.dgv_item.Columns["vip_price"].ReadOnly = false;
        }

        public void GetDisInfo()
        {
            // Runs on a thread-pool thread started by timerGetInfo_Tick; the flag holds off
            // further ticks and closes until the end of the method.
            _IsGetInfo = true;
            // The offline password is fetched and stored before the item pull.
            GetDisTransPwd();
            //在获取个人物产基础物料基本说  以及条码信息
            int i = 1;
            // Page numbers start at 1 and the request mode "C1" is passed to page1.GetPageData
            // with each page.
            string mode = "C1";
            string remoteurl = Km_BalanceParm.WebUrl + "/open/api/weigh/curd/getFreshItemInfo"; //每次的请求的地址   
            DataTable dt = new DataTable();
            Km_IniFile ini = new Km_IniFile(Km_BalanceParm.IniFileName);
            string lastTime = ini.ReadString("app_env", "DisLastTime", "");//本地最新一笔
            string pullStartTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // A stored DisLastTime switches to the incremental endpoint and adds timestamp and
            // type to each request.
            if (!string.IsNullOrWhiteSpace(lastTime))
            {
                 remoteurl = Km_BalanceParm.WebUrl + "/open/api/weigh/curd/getIncrementFreshItemInfo";
            }
           Km_Log.WriteLog("开始获取商品信息备份");
            do
            {
                // A fresh dictionary is built for every page, so the Add calls below never meet a
                // key already present, which Dictionary.Add would reject.
                Dictionary<string, object> requestdata = MD5Helper.GetRequetParamByMd5();
                //拼接请求参数
                requestdata.Add("userId", Km_BalanceParm.userId);
                requestdata.Add("branchId", Km_BalanceParm.Branch);
                requestdata.Add("merchantId", Km_BalanceParm.merchanId);
                requestdata.Add("itemClsId", "");
                requestdata.Add("supplierId", "");
                if (!string.IsNullOrWhiteSpace(lastTime))
                {
                    requestdata.Add("timestamp", lastTime);
                    requestdata.Add("type", "addTrans");//增量
                }
                // page1's request code is called from this worker thread; null or an empty table
                // ends the loop, so rows on pages 1 and 2 and none on page 3 mean three requests.
                dt = page1.GetPageData(i.ToString(), remoteurl, mode, requestdata, 0);
                i++;
                if (dt != null)
                {
                    if (dt_allItem == null)
                    {
                        // Copy brings the first page's columns, which the rows of later pages are
                        // imported into.
                        dt_allItem = dt.Copy();
                    }
                    else
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            dt_allItem.ImportRow(dr);
                        }
                    }

                }
            } while (dt != null && dt.Rows.Count > 0);
            // The null-conditional prints an empty count when no page returned a table.
            Km_Log.WriteLog("获取商品信息数据完成,总商品数:" + dt_allItem?.Rows.Count);
            // DisLastTime is written only when rows were received. It takes the local clock at the
            // start of the pull, so changes made during the pull come again in the next one.
            if (dt_allItem?.Rows.Count > 0)
            {
                // WriteToSqlLite reports failures only through message boxes, so DisLastTime below
                // is written even after a failed local write.
                WriteToSqlLite(dt_allItem);
                ini.WriteString("app_env", "DisLastTime", pullStartTime);
            }
            Km_Log.WriteLog("获取商品信息备份完成！");
            // The flag is cleared only when the method reaches its end.
            _IsGetInfo = false;
        }

        public void GetDisTransPwd()
        {
            string strResult = "";
            try
            {
                Dictionary<string, object> requestpwd = MD5Helper.GetRequetParamByMd5();
                //拼接请求参数
                requestpwd.Add("branchId", Km_BalanceParm.Branch);
                requestpwd.Add("merchantId", Km_BalanceParm.merchanId);
                string requestpwdrlurl = Km_BalanceParm.WebUrl + "/open/api/weigh/curd/getOfflineTransmission"; //每次的请求的地址
                Km_Log.WriteLog("获取pwd请求地址:" + requestpwdrlurl);
                // The password request posts the signed branch and merchant parameters as JSON.
                string pwd = Km_HttpHelper.HttpByC("POST", requestpwdrlurl, "application/json;charset=UTF-8", 90000,JsonHelper.ToJson(requestpwd), ref strResult);
                Km_Log.WriteLog("获取pwd返回数据长度:" + (pwd == null ? 0 : pwd.Length));
                // Only a non-empty string of ASCII letters and digits is stored; a null response
                // makes Regex.IsMatch throw, which the catch logs together with strResult.
                bool pwdValid = Regex.IsMatch(pwd, "^[a-zA-Z0-9]+$");
                if (pwdValid)
                {
                    Km_IniFile ini = new Km_IniFile(Km_BalanceParm.IniFileName);
                    // DisPwd is saved in the same ini as the other options.
                    ini.WriteString("app_env", "DisPwd", pwd);
                }
            }
            catch (Exception ex)
            {
                Km_Log.WriteLog("获取pwd异常:" + ex.Message + ";" + strResult);
            }
        }

        /// <summary>
        /// 写入到数据库
        /// </summary>
        public void WriteToSqlLite(DataTable dt)
        {
            string err = "";
            // The offline item database lives in FileDir next to balance.ini.
            string path = Km_BalanceParm.FileDir + "\\distranitem.db";
            // The backup name carries the current DisPoint day, as in "distranitem_" followed by
            // that day and ".db".
            string backupDbName = "distranitem_"+ _DisPoint+ ".db";
            // When CreateDBFile returns false, the T_disItem table is created with dt passed in.
            if (!SQLiteHelper.CreateDBFile(path,backupDbName))
            {
                //先建库
                if (!SQLiteHelper.NewTable(path, "T_disItem", dt, ref err))
                {
                    MessageBox.Show("断网商品本地备份失败," + err);
                }
            }
           
            //删除原数据
            if (!SQLiteHelper.DeleteData(path, "T_disItem", dt, ref err))
            {
                MessageBox.Show("断网商品本地删除失败," + err);
            }

            //插入数据
            if (!SQLiteHelper.AddData(path, "T_disItem", dt, ref err))
            {
                MessageBox.Show("断网商品本地备份失败," + err);
            }
            
        }

        private void timerGetInfo_Tick(object sender, EventArgs e)
        {
            //判断是否已经缓存过断网信息
            if (string.IsNullOrEmpty(_DisPoint)|| !_DisPoint.Contains("-"))
            {
                // A missing or malformed day becomes "1990-01-01", which makes the 180-day check
                // below pass on the first tick.
                _DisPoint = "1990-01-01";
            }
            if (string.IsNullOrEmpty(_DisPointTime))
            {
                // Without a stored time, midnight lets the pull start at any time of day.
                _DisPointTime = "00:00:00";
            }
            //如果离上一次拉取数 小于6个月 不执行
            DateTime dueDate = Convert.ToDateTime(_DisPoint).AddDays(180);
            // The pull is due once 180 days have passed: for a DisPoint day D the due day is D +
            // 180, and every tick before that day returns.
            if (dueDate.Date > DateTime.Now.Date)
            {
                return;
            }
            //在指定的时间执行
            DateTime pullTime = Convert.ToDateTime(_DisPointTime);//获取时间部分
            // A time-only string converts to today at that time, and the right side is today at
            // the current time, so only the time of day is compared; with "22:00:00", ticks before
            // 22:00 return.
            if (pullTime > Convert.ToDateTime(DateTime.Now.ToString("HH:mm:ss")))
            {
                return;
            }
            // A pull still running from an earlier tick is not started again.
            if (_IsGetInfo)//如果是正在拉取数据
            {
                return;
            }
            //如果云翻机构不存在
            if (string.IsNullOrEmpty(Km_BalanceParm.Branch))
            {
                return;
            }
            //去拉取商品资料
            ThreadPool.QueueUserWorkItem(new WaitCallback((a) => { GetDisInfo(); }));
            // The day is recorded as soon as the pull is queued, so the next 180-day wait starts
            // even if the pull later fails.
            _DisPoint = DateTime.Now.ToString("yyyy-MM-dd");
            Km_IniFile ini = new Km_IniFile(Km_BalanceParm.IniFileName);
            // DisPoint is saved so that a restart keeps the wait.
            ini.WriteString("app_env", "DisPoint", _DisPoint);
        }

        private void tabControl1_KeyDown(object sender, KeyEventArgs e)
        {
            // Index 1 is the transfer-settings tab only while all tabs are present; F2 there opens
            // page2's automatic-transfer parameter display.
            if (tabControl1.SelectedIndex == 1)
            {
                //需要判断是批发标签，还是生鲜标签
                if (e.KeyCode == Keys.F2)//按下F2  提示密码呢 
                {
                    page2.SetAutoParmShow();
                }
            }
        }
        #endregion
    }
}
