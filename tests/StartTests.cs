/*
 * Starts the whole main form the way the program is launched. It sets or removes the
 * BalanceToolDir registry value and the command line, then shows the form. The tests check what
 * the start wrote to balance.ini, the tabs built, the items chosen from a sheet, and when closing
 * really ends the form.
 */
using km_balance_c;
using km_balance_c.Common;
using Microsoft.Win32;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BalanceTool.Tests
{
    /// <summary>
    /// 启动: 命令行、balance.ini的产品键、首次选择产品和服务地址、托盘
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// Show runs the form's start-up work. The caller owns the returned form and must dispose
        /// of it.
        /// </summary>
        private static Km_BalanceForm Start(string commandLine, string dir)
        {
            RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\KM\BalanceTool");
            if (dir == null)
            {
                key.DeleteValue("BalanceToolDir", false);
            }
            else
            {
                key.SetValue("BalanceToolDir", dir);
            }
            Km_BalanceParm.MainParm = commandLine;
            Km_BalanceForm form = new Km_BalanceForm();
            form.Show();
            return form;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]   // no BalanceToolDir yet (fresh install): the current directory
        public void StoreCommandLineWritesIniBuildsTabsAndScansTheSheet(bool registered)
        {
            string dir = TestSupport.NewProgramDir();
            string url = TestSupport.StartStoreService();
            TestSupport.AnswerDialogs();
            // The address is given in brackets with a trailing slash, and wcf_addr must hold it
            // without that slash. The ini is read from the program directory in both cases, since
            // NewProgramDir made it the current directory.
            using (Km_BalanceForm form = Start("XLS/[" + url + "/]/m001/C23001/u1/x/k1", registered ? dir : null))
            {
                Km_IniFile ini = new Km_IniFile(dir + "\\balance.ini");
                Assert.Equal(url, ini.ReadString("app_env", "wcf_addr", ""));
                Assert.Equal("BALANCETOOLDIR:XLS", ini.ReadString("app_env", "key", ""));
                Assert.Equal("m001", ini.ReadString("app_env", "merchanId", ""));
                Assert.Equal(CommonHelper.MainTitle, form.Text);
                Assert.Equal(4, TestSupport.Find<TabControl>(form, "tabControl1").TabPages.Count);
                // From sheet C23001 exactly 6000101 and 6000104 must end up chosen.
                Assert.Equal(new[] { "6000101", "6000104" }, form.page1.dtItem.Select("auto_flag = '1'").Select(r => r["item_no"].ToString()));
            }
        }

        [Fact]
        public void FirstStartAsksProductAndAddressThenAWebCommandLineScansItsSheet()
        {
            string dir = TestSupport.NewProgramDir();
            string url = TestSupport.StartStoreService();
            // An empty command line leads to the product list and then the address form. Each
            // answer fills the controls and clicks OK later, and returning true keeps the timer
            // from touching that dialog again.
            TestSupport.AnswerDialogs(dialog =>
            {
                if (dialog is Km_SelectSystem)
                {
                    TestSupport.Find<ListBox>(dialog, "lst_product").SelectedItem = "WX";
                    TestSupport.ClickLater(dialog, "btn_ok_Click");
                    return true;
                }
                if (dialog is Km_WebAddressForm)
                {
                    TestSupport.Find<TextBox>(dialog, "txt_url").Text = url;
                    TestSupport.Find<TextBox>(dialog, "txt_id").Text = "m001";
                    TestSupport.ClickLater(dialog, "btn_ok_Click");
                    return true;
                }
                return false;
            });
            Start("", dir).Dispose();
            Km_IniFile ini = new Km_IniFile(dir + "\\balance.ini");
            Assert.Equal("WX", ini.ReadString("app_env", "key", ""));
            Assert.Equal(url, ini.ReadString("app_env", "wcf_addr", ""));
            Assert.Equal("m001", ini.ReadString("app_env", "web_cust", ""));

            // A later start with only a sheet and the product takes the address from the ini. This
            // product builds three tabs and chooses two items.
            using (Km_BalanceForm form = Start("C23001/x/WX", dir))
            {
                Assert.Equal(url, Km_BalanceParm.WebUrl);
                Assert.Equal(3, TestSupport.Find<TabControl>(form, "tabControl1").TabPages.Count);
                Assert.Equal(2, form.page1.dtItem.Select("auto_flag = '1'").Length);
            }
        }

        [Fact]
        public void ABackupOrTheServiceKeepsItRunningUntilTrayExit()
        {
            string dir = TestSupport.NewProgramDir();
            string url = TestSupport.StartStoreService();
            Km_BalanceForm form = Start("XLS/[" + url + "]/m001/C23001/u1/x/k1", dir);
            // Both a running backup (_IsGetInfo) and ApiBalance "1" make Close leave the form
            // alive. Only the tray's close handler disposes it here.
            form._IsGetInfo = true;
            form.Close();
            Assert.False(form.IsDisposed);
            form._IsGetInfo = false;
            Km_BalanceParm.ApiBalance = "1";
            form.Close();
            Assert.False(form.IsDisposed);
            TestSupport.Click(form, "cms_close_Click");
            Assert.True(form.IsDisposed);
        }
    }
}
