/*
 * A dialog where the user picks one product key from a fixed list. The caller reads KeyStr after
 * the dialog returns OK.
 */
using System;
using System.Windows.Forms;

namespace km_balance_c
{
    /// <summary>
    /// 首次启动选择传秤产品
    /// </summary>
    public partial class Km_SelectSystem : Form
    {
        /// <summary>
        /// 选择的产品键
        /// </summary>
        public string KeyStr = "";

        public Km_SelectSystem()
        {
            InitializeComponent();
            // Items are stored and returned exactly as these strings, in this order.
            lst_product.Items.AddRange(new object[] { "STD", "MNP", "PRO", "ADV", "ADV9", "ADV10", "YD01", "ZY", "ZY9", "CX9", "PFW",
                "ES", "ES10", "ES11", "CZ11", "TOU", "FZV8", "HB", "PROV3", "qfbl", "qfcs", "kmrt", "YYV5", "YYV8",
                "CY_YS", "CY_MSGC", "CY_MCBZ", "CY_MCPJ", "CY_KSF", "BLD", "WX", "YY", "XWZX", "BALANCETOOLDIR:XLS", "BALANCETOOLDIR:HMY" });
        }

        private void btn_ok_Click(object sender, EventArgs e)
        {
            // With nothing selected a message appears and the dialog stays open, because
            // DialogResult is left unchanged.
            if (lst_product.SelectedItem == null)
            {
                MessageBox.Show("请选择需要传秤的产品！", "提示");
                return;
            }
            KeyStr = lst_product.SelectedItem.ToString();
            // KeyStr is set first because assigning DialogResult closes the modal dialog;
            // double-clicking the list also runs this handler.
            this.DialogResult = DialogResult.OK;
        }

        private void btn_cancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }
    }
}
