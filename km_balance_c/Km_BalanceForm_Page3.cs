/*
 * Keeps eight custom options in export_balance_set.txt under Km_BalanceParm.FileDir and edits them
 * in a grid. Each option is found by its line position, not by its name. The constructor loads the
 * file only if it exists; otherwise IniDefaultData must be called to create it. Loading publishes
 * the list as Km_BalanceParm.DefalutSetValue and binds the same list to the grid, so grid edits
 * change it directly. SaveData writes the list back, and both load and save copy the first two
 * options into HotKey and TransMemo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace km_balance_c
{
    /// <summary>
    /// 自定义选项: 保存在程序目录的export_balance_set.txt, 每行"名称=值"
    /// </summary>
    public partial class Km_BalanceForm_Page3 : Form
    {
        /// <summary>
        /// 选项及默认值; 0热键, 1备注, 2-6商品空值的默认值, 7称重单位
        /// </summary>
        private static readonly string[,] Options =
        {
            { "传输热键(YES/NO)", "NO" },
            { "传输备注(1是/0否)", "0" },
            { "默认保质期(天)", "0" },
            { "默认皮重", "0" },
            { "默认条码类型", "" },
            { "默认包装类型", "0" },
            { "默认部门", "" },
            { "默认称重单位(1斤/2公斤)", "2" }
        };

        private string SetFile
        {
            get { return Km_BalanceParm.FileDir + "\\export_balance_set.txt"; }
        }

        public Km_BalanceForm_Page3()
        {
            InitializeComponent();
            dgv_set.AutoGenerateColumns = false;
            if (File.Exists(SetFile))
            {
                LoadData();
            }
        }

        /// <summary>
        /// 写入默认选项
        /// </summary>
        public void IniDefaultData()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < Options.GetLength(0); i++)
            {
                sb.AppendLine(Options[i, 0] + "=" + Options[i, 1]);
            }
            File.WriteAllText(SetFile, sb.ToString(), Encoding.UTF8);
            LoadData();
        }

        private void LoadData()
        {
            string[] lines = File.ReadAllLines(SetFile, Encoding.UTF8);
            List<Km_SetValue> list = new List<Km_SetValue>();
            for (int i = 0; i < Options.GetLength(0); i++)
            {
                // Line i is used only if it exists and contains '='; otherwise the default
                // applies. With a five-line file, options 5 to 7 take their defaults. The value is
                // the trimmed text after the first '='.
                string line = i < lines.Length && lines[i].Contains("=") ? lines[i] : Options[i, 0] + "=" + Options[i, 1];
                list.Add(new Km_SetValue { strName = Options[i, 0], strDisplay = line.Substring(line.IndexOf('=') + 1).Trim() });
            }
            Km_BalanceParm.DefalutSetValue = list;
            dgv_set.DataSource = list;
            SetParm();
        }

        /// <summary>
        /// 保存选项
        /// </summary>
        public void SaveData()
        {
            dgv_set.EndEdit();
            // The list written here is the one bound to the grid, so committed edits are saved. A
            // null value is written as an empty string.
            File.WriteAllLines(SetFile, Km_BalanceParm.DefalutSetValue.Select(v => v.strName + "=" + (v.strDisplay ?? "").Trim()).ToArray(), Encoding.UTF8);
            SetParm();
        }

        private static void SetParm()
        {
            // The first option is stored upper-cased, so "yes" becomes "YES"; the second option is
            // stored trimmed.
            Km_BalanceParm.HotKey = Km_BalanceParm.DefalutSetValue[0].strDisplay.Trim().ToUpper();
            Km_BalanceParm.TransMemo = Km_BalanceParm.DefalutSetValue[1].strDisplay.Trim();
        }

        private void btn_save_Click(object sender, EventArgs e)
        {
            SaveData();
            MessageBox.Show("保存成功！", "提示");
        }
    }
}
