/*
 * Gates the offline scale-transfer page behind a merchant code and password check. The OK click
 * stops with a message at the first failed check: no branch code configured, no offline password
 * yet stored in the ini file, an empty box, a wrong merchant code, or a wrong password. If all
 * checks pass, it asks the shared Km_BalanceParm.ApiForm to set up that page.
 */
using System;
using System.Windows.Forms;

namespace km_balance_c
{
    public partial class Km_BalanceForm_Page4 : Form
    {
        public Km_BalanceForm_Page4()
        {
            InitializeComponent();
        }

        private void btn_ok_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(Km_BalanceParm.Branch))
            {
                MessageBox.Show("检测机构编码不能为空！请先到【传秤设置】页面配置【仓库/卖场编码】", "提示");
                return;
            }
            Km_IniFile iniFile = new Km_IniFile(Km_BalanceParm.IniFileName);
            // The password is stored under section app_env, key DisPwd; an empty value means it
            // has not been saved yet, so no typed password can be accepted.
            string disPwd = iniFile.ReadString("app_env", "DisPwd", "");//断网传秤密码
            if (disPwd == "")
            {
                MessageBox.Show("请稍后再试，断网密码还未下载成功！", "提示");
                return;
            }
            string adminId = txt_adminId.Text; //超市管理员账号
            string adminPwd = txt_adminpwd.Text; //超市管理员密码
            if (adminId == "" || adminPwd == "")
            {
                MessageBox.Show("请输入管理员账号和密码！", "提示");
                return;
            }
            if (adminId != Km_BalanceParm.merchanId) //校验超市编码
            {
                MessageBox.Show("商户编码错误！", "提示");
                return;
            }
            // The typed password must equal the stored one exactly, with case and spaces counted.
            if (disPwd != adminPwd) //校验
            {
                MessageBox.Show("断网传秤密码错误！", "提示");
                return;
            }
            Km_BalanceParm.ApiForm.InitDisTransPage();
        }
    }
}
