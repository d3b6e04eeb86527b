/*
 * Tests the four pages directly, without the main window, each against a fresh program directory
 * and usually a local store service. A test builds a page, calls its load method or runs its
 * private handlers through TestSupport.Click, and then checks three things: the page's txt_msg
 * text, the files the driver wrote, and balance.ini or the Km_BalanceParm statics. A driver and
 * its scales must exist before a send is clicked.
 */
using km_balance_c;
using km_balance_c.Comm_Frm;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace BalanceTool.Tests
{
    /// <summary>
    /// 四个页面: 生鲜商品, 传秤设置, 自定义选项, 断网传秤(含断网备份)
    /// </summary>
    public class PageTests
    {
        /// <summary>
        /// NewProgramDir must run first because it resets every public static of Km_BalanceParm.
        /// The address, merchant, user and branch set afterwards then last until the next test.
        /// </summary>
        private static string StoreProgram()
        {
            string dir = TestSupport.NewProgramDir();
            Km_BalanceParm.WebUrl = TestSupport.StartStoreService();
            Km_BalanceParm.merchanId = "m001";
            Km_BalanceParm.userId = "u1";
            Km_BalanceParm.Branch = "01";
            return dir;
        }

        /// <summary>
        /// Reads the sixth comma-separated field of each line of the GB2312 PLU_ASC.csv that the
        /// 0802 driver writes, one name per line in file order.
        /// </summary>
        private static string[] SentNames(string dir)
        {
            return File.ReadAllLines(dir + "/SxCOMII/PLU_ASC.csv", Encoding.GetEncoding("GB2312")).Select(l => l.Split(',')[5]).ToArray();
        }

        [Fact]
        public void Page1SendsTheChosenServiceItemsAndExportsThem()
        {
            string dir = StoreProgram();
            Km_BalanceForm_Page3 page3 = new Km_BalanceForm_Page3();
            using (Km_BalanceForm_Page1 page1 = new Km_BalanceForm_Page1())
            {
                page1.SaveDataFather += page3.SaveData;
                page1.LoadItem();
                // For merchant m001 the service returns six items. Choosing rows 0 and 3 must send
                // 西红柿 and 鲈鱼, in that order.
                Assert.Equal(6, page1.dtItem.Rows.Count);
                page1.dtItem.Rows[0]["auto_flag"] = "1";
                page1.dtItem.Rows[3]["auto_flag"] = "1";
                TestSupport.Driver("0802");
                TestSupport.Click(page1, "btn_trans_Click");
                Assert.Equal(new[] { "西红柿", "鲈鱼" }, SentNames(dir));
                Assert.StartsWith("传秤完成", TestSupport.Find<TextBox>(page1, "txt_msg").Text);
                // Export writes output.txt, the PLUFileName that NewProgramDir pointed into the
                // program directory, and three lines are expected.
                TestSupport.Click(page1, "btn_exp_Click");
                Assert.Equal(3, File.ReadAllLines(dir + "/output.txt").Length);
            }
        }

        [Fact]
        public void Page1ReportsAServiceOrDatabaseFailureAndANoChoice()
        {
            StoreProgram();
            // Set after StoreProgram, this makes the service answer 商户不存在. LoadItem shows that
            // answer after its 读取商品失败: prefix.
            Km_BalanceParm.merchanId = "m999";
            using (Km_BalanceForm_Page1 page1 = new Km_BalanceForm_Page1())
            {
                TextBox msg = TestSupport.Find<TextBox>(page1, "txt_msg");
                page1.LoadItem();
                Assert.Equal("读取商品失败:商户不存在", msg.Text);
                // DbConnect sends LoadItem to the database through Km_SqlHelper. Port 1 with a
                // one-second timeout makes the connection fail quickly, and the page must show
                // Km_SqlHelper.errormsg unchanged.
                Km_BalanceParm.DbConnect = true;
                Km_SqlHelper.ConnectionString = "Data Source=127.0.0.1,1;Connect Timeout=1";
                page1.LoadItem();
                Assert.NotEqual("", Km_SqlHelper.errormsg);
                Assert.Equal("读取商品失败:" + Km_SqlHelper.errormsg, msg.Text);
                TestSupport.Driver("0802");
                TestSupport.Click(page1, "btn_trans_Click");
                // Neither load left a chosen item, so sending stops with this prompt.
                Assert.Equal("请选择需要传秤的商品!", msg.Text);
            }
        }

        [Fact]
        public void Page1ListsEachScaleOnceAsItsDriverSetIt()
        {
            StoreProgram();
            using (Km_BalanceForm_Page1 page1 = new Km_BalanceForm_Page1())
            {
                page1.LoadItem();
                TestSupport.Click(page1, "btn_all_Click");
                TestSupport.Driver("1301", "127.0.0.1");
                TextBox msg = TestSupport.Find<TextBox>(page1, "txt_msg");
                TestSupport.Click(page1, "btn_trans_Click");   // 6 items: the driver reports its result twice
                // Single fails on a duplicate line. The page must therefore show one line for the
                // scale with the full count of 6, although the driver reports twice.
                Assert.StartsWith("[127.0.0.1] 成功 6 ", msg.Lines.Single(l => l.StartsWith("[127.0.0.1]")));
                page1.dtItem.Rows[0]["auto_flag"] = page1.dtItem.Rows[1]["auto_flag"] = "0";
                TestSupport.Click(page1, "btn_trans_Click");   // 4 items: one full PLU group
                Assert.Equal("[127.0.0.1] 成功 4 容大条码秤(RLS1000)127.0.0.1 传输完成", msg.Lines.Single(l => l.StartsWith("[127.0.0.1]")));
                // With two scales, each address needs exactly one line, and each line must carry
                // the result text for its own address.
                TestSupport.Driver("0902", "127.0.0.1", "127.0.0.2");
                TestSupport.Click(page1, "btn_trans_Click");   // 0902 sets each scale's result after sending to all
                Assert.Equal("[127.0.0.1] 成功 4 [IP:127.0.0.1]传秤成功！", msg.Lines.Single(l => l.StartsWith("[127.0.0.1]")));
                Assert.Equal("[127.0.0.2] 成功 4 [IP:127.0.0.2]传秤成功！", msg.Lines.Single(l => l.StartsWith("[127.0.0.2]")));
            }
        }

        [Fact]
        public void Page2AutoTransferSendsAllItemsThroughPage1()
        {
            string dir = StoreProgram();
            // The 0802 type is written to balance.ini before either page is built.
            new Km_IniFile(Km_BalanceParm.IniFileName).WriteString("app_env", "balancetype", Km_Balance_Factory.BalanceTypes.First(t => t.StartsWith("0802")));
            using (Km_BalanceForm_Page1 page1 = new Km_BalanceForm_Page1())
            using (Km_BalanceForm_Page2 page2 = new Km_BalanceForm_Page2())
            {
                // The automatic transfer reaches Page1 through page2's page1AutoTrans event.
                // SetAutoParmShow must fill the auto controls before they are edited and saved.
                page2.page1AutoTrans += page1.AutoTrans;
                page2.SetAutoParmShow();
                TestSupport.Find<CheckBox>(page2, "chk_auto").Checked = true;
                TestSupport.Find<TextBox>(page2, "txt_interval").Text = "5";
                TestSupport.Click(page2, "btn_saveauto_Click");
                Assert.Equal("1", new Km_IniFile(Km_BalanceParm.IniFileName).ReadString("app_env", "AutoTrans", ""));
                // Calling the Tick handler directly runs one automatic transfer at once. It sends
                // all six items, although none was chosen on Page1.
                TestSupport.Click(page2, "timerAuto_Tick");
                Assert.Equal(6, SentNames(dir).Length);
            }
        }

        [Fact]
        public void Page2SavesScalesAndSettingsThatARestartReadsBack()
        {
            TestSupport.NewProgramDir();
            string type = Km_Balance_Factory.BalanceTypes.First(t => t.StartsWith("0102"));
            TestSupport.AnswerDialogs();
            using (Km_BalanceForm_Page2 page2 = new Km_BalanceForm_Page2())
            {
                TestSupport.Find<ComboBox>(page2, "cmb_type").SelectedItem = type;
                DataTable ips = (DataTable)TestSupport.Find<DataGridView>(page2, "dgv_ip").DataSource;
                // Emptying the grid's table makes the added scale row 0, so the saved list holds
                // just this scale, which Single checks after the restart.
                ips.Clear();
                TestSupport.Click(page2, "btn_addip_Click");
                ips.Rows[0]["IPAddress"] = "127.0.0.1";
                ips.Rows[0]["Memo"] = "水果";
                TestSupport.Click(page2, "btn_saveip_Click");
                DataTable parm = (DataTable)TestSupport.Find<DataGridView>(page2, "dgv_parm").DataSource;
                // Settings are rows keyed by name. Saving an edited bs_branchno must update both
                // Km_BalanceParm.Branch and the ini key of the same name.
                parm.Select("key = 'bs_branchno'")[0]["value"] = "0007";
                TestSupport.Click(page2, "btn_saveparm_Click");
            }
            Assert.Equal("0007", Km_BalanceParm.Branch);
            Assert.Equal("0007", new Km_IniFile(Km_BalanceParm.IniFileName).ReadString("app_env", "bs_branchno", ""));
            // Clearing the list makes the second Page2 rebuild both the scale list and the
            // selected type from the saved files.
            Km_BalanceParm.ListIPAddress.Clear();
            using (Km_BalanceForm_Page2 page2 = new Km_BalanceForm_Page2())
            {
                Assert.Equal(type, TestSupport.Find<ComboBox>(page2, "cmb_type").SelectedItem);
                IPModle scale = Km_BalanceParm.ListIPAddress.Single();
                Assert.Equal("127.0.0.1", scale.IPAddress);
                Assert.Equal("水果", scale.Memo);
            }
        }

        [Fact]
        public void Page3WritesDefaultsAndSavesOptions()
        {
            string dir = TestSupport.NewProgramDir();
            Assert.True(File.Exists(dir + "/export_balance_set.txt"));
            Assert.Equal("NO", Km_BalanceParm.HotKey);
            Km_BalanceForm_Page3 page3 = new Km_BalanceForm_Page3();
            // Option 0 feeds HotKey, and SaveData turns "yes" into YES. Nulling DefalutSetValue
            // makes the next Page3 reload the options, so option 7 must come back as "1" from the
            // file.
            Km_BalanceParm.DefalutSetValue[0].strDisplay = "yes";
            Km_BalanceParm.DefalutSetValue[7].strDisplay = "1";
            page3.SaveData();
            Assert.Equal("YES", Km_BalanceParm.HotKey);
            Km_BalanceParm.DefalutSetValue = null;
            new Km_BalanceForm_Page3();
            Assert.Equal("1", Km_BalanceParm.DefalutSetValue[7].strDisplay);
        }

        [Fact]
        public void OfflineBackupThenPage4LoginOpensTheBackupWithEditablePrices()
        {
            string dir = StoreProgram();
            // GetDisInfo runs with a Page1 attached and the form registered as ApiForm. It stores
            // a password and a last-time stamp in balance.ini and the six items in T_disItem of
            // distranitem.db.
            Km_BalanceForm form = new Km_BalanceForm();
            form.page1 = new Km_BalanceForm_Page1();
            Km_BalanceParm.ApiForm = form;
            form.GetDisInfo();
            Km_IniFile ini = new Km_IniFile(Km_BalanceParm.IniFileName);
            Assert.Equal("Abc123", ini.ReadString("app_env", "DisPwd", ""));
            Assert.NotEqual("", ini.ReadString("app_env", "DisLastTime", ""));
            Assert.Equal(6, SQLiteHelper.GetDataTable(dir + "/distranitem.db", "select * from T_disItem").Rows.Count);

            Km_BalanceForm_Page4 page4 = new Km_BalanceForm_Page4();
            TestSupport.AnswerDialogs();
            TestSupport.Find<TextBox>(page4, "txt_adminId").Text = "m001";
            TestSupport.Find<TextBox>(page4, "txt_adminpwd").Text = "abc123";
            TestSupport.Click(page4, "btn_ok_Click");
            // A password that differs only in letter case is refused with one message and opens no
            // offline page. The exact password opens all six items with sale_price editable.
            Assert.Equal(new[] { "断网传秤密码错误！" }, TestSupport.Messages);
            Assert.Null(form.dispage);
            TestSupport.Find<TextBox>(page4, "txt_adminpwd").Text = "Abc123";
            TestSupport.Click(page4, "btn_ok_Click");
            Assert.Equal(6, form.dispage.dtItem.Rows.Count);
            Assert.False(form.dispage.dgv_item.Columns["sale_price"].ReadOnly);
        }
    }
}
