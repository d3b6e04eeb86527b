namespace km_balance_c
{
    partial class Km_BalanceForm_Page1
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.btn_load = new System.Windows.Forms.Button();
            this.btn_all = new System.Windows.Forms.Button();
            this.btn_trans = new System.Windows.Forms.Button();
            this.btn_exp = new System.Windows.Forms.Button();
            this.dgv_item = new System.Windows.Forms.DataGridView();
            this.txt_msg = new System.Windows.Forms.TextBox();
            this.col_auto_flag = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.col_item_no = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col_item_subno = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col_item_name = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col_unit_no = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col_sale_price = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col_spec_price = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col_vip_price = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col_valid_days = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col_weighing = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col_sup_no = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col_item_clsno = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgv_item)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btn_load);
            this.panel1.Controls.Add(this.btn_all);
            this.panel1.Controls.Add(this.btn_trans);
            this.panel1.Controls.Add(this.btn_exp);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(805, 44);
            this.panel1.TabIndex = 0;
            // 
            // btn_load
            // 
            this.btn_load.Location = new System.Drawing.Point(12, 8);
            this.btn_load.Name = "btn_load";
            this.btn_load.Size = new System.Drawing.Size(88, 28);
            this.btn_load.TabIndex = 0;
            this.btn_load.Text = "读取商品";
            this.btn_load.UseVisualStyleBackColor = true;
            this.btn_load.Click += new System.EventHandler(this.btn_load_Click);
            // 
            // btn_all
            // 
            this.btn_all.Location = new System.Drawing.Point(112, 8);
            this.btn_all.Name = "btn_all";
            this.btn_all.Size = new System.Drawing.Size(88, 28);
            this.btn_all.TabIndex = 1;
            this.btn_all.Text = "全选/取消";
            this.btn_all.UseVisualStyleBackColor = true;
            this.btn_all.Click += new System.EventHandler(this.btn_all_Click);
            // 
            // btn_trans
            // 
            this.btn_trans.Location = new System.Drawing.Point(212, 8);
            this.btn_trans.Name = "btn_trans";
            this.btn_trans.Size = new System.Drawing.Size(88, 28);
            this.btn_trans.TabIndex = 2;
            this.btn_trans.Text = "传   秤";
            this.btn_trans.UseVisualStyleBackColor = true;
            this.btn_trans.Click += new System.EventHandler(this.btn_trans_Click);
            // 
            // btn_exp
            // 
            this.btn_exp.Location = new System.Drawing.Point(312, 8);
            this.btn_exp.Name = "btn_exp";
            this.btn_exp.Size = new System.Drawing.Size(88, 28);
            this.btn_exp.TabIndex = 3;
            this.btn_exp.Text = "导出PLU";
            this.btn_exp.UseVisualStyleBackColor = true;
            this.btn_exp.Click += new System.EventHandler(this.btn_exp_Click);
            // 
            // dgv_item
            // 
            this.dgv_item.AllowUserToAddRows = false;
            this.dgv_item.AllowUserToDeleteRows = false;
            this.dgv_item.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dgv_item.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.col_auto_flag,
            this.col_item_no,
            this.col_item_subno,
            this.col_item_name,
            this.col_unit_no,
            this.col_sale_price,
            this.col_spec_price,
            this.col_vip_price,
            this.col_valid_days,
            this.col_weighing,
            this.col_sup_no,
            this.col_item_clsno});
            this.dgv_item.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgv_item.Location = new System.Drawing.Point(0, 44);
            this.dgv_item.Name = "dgv_item";
            this.dgv_item.RowHeadersWidth = 24;
            this.dgv_item.RowTemplate.Height = 23;
            this.dgv_item.Size = new System.Drawing.Size(805, 424);
            this.dgv_item.TabIndex = 1;
            // 
            // col_auto_flag
            // 
            this.col_auto_flag.DataPropertyName = "choose";
            this.col_auto_flag.HeaderText = "选择";
            this.col_auto_flag.Name = "auto_flag";
            this.col_auto_flag.Width = 40;
            // 
            // col_item_no
            // 
            this.col_item_no.DataPropertyName = "item_no";
            this.col_item_no.HeaderText = "货号";
            this.col_item_no.Name = "item_no";
            this.col_item_no.Width = 90;
            this.col_item_no.ReadOnly = true;
            // 
            // col_item_subno
            // 
            this.col_item_subno.DataPropertyName = "item_subno";
            this.col_item_subno.HeaderText = "PLU";
            this.col_item_subno.Name = "item_subno";
            this.col_item_subno.Width = 60;
            this.col_item_subno.ReadOnly = true;
            // 
            // col_item_name
            // 
            this.col_item_name.DataPropertyName = "item_name";
            this.col_item_name.HeaderText = "品名";
            this.col_item_name.Name = "item_name";
            this.col_item_name.Width = 150;
            this.col_item_name.ReadOnly = true;
            // 
            // col_unit_no
            // 
            this.col_unit_no.DataPropertyName = "unit_no";
            this.col_unit_no.HeaderText = "单位";
            this.col_unit_no.Name = "unit_no";
            this.col_unit_no.Width = 50;
            this.col_unit_no.ReadOnly = true;
            // 
            // col_sale_price
            // 
            this.col_sale_price.DataPropertyName = "sale_price";
            this.col_sale_price.HeaderText = "售价";
            this.col_sale_price.Name = "sale_price";
            this.col_sale_price.Width = 70;
            this.col_sale_price.ReadOnly = true;
            // 
            // col_spec_price
            // 
            this.col_spec_price.DataPropertyName = "spec_price";
            this.col_spec_price.HeaderText = "特价";
            this.col_spec_price.Name = "spec_price";
            this.col_spec_price.Width = 70;
            this.col_spec_price.ReadOnly = true;
            // 
            // col_vip_price
            // 
            this.col_vip_price.DataPropertyName = "vip_price";
            this.col_vip_price.HeaderText = "会员价";
            this.col_vip_price.Name = "vip_price";
            this.col_vip_price.Width = 70;
            this.col_vip_price.ReadOnly = true;
            // 
            // col_valid_days
            // 
            this.col_valid_days.DataPropertyName = "valid_days";
            this.col_valid_days.HeaderText = "保质期";
            this.col_valid_days.Name = "valid_days";
            this.col_valid_days.Width = 60;
            this.col_valid_days.ReadOnly = true;
            // 
            // col_weighing
            // 
            this.col_weighing.DataPropertyName = "weighing";
            this.col_weighing.HeaderText = "称重";
            this.col_weighing.Name = "weighing";
            this.col_weighing.Width = 50;
            this.col_weighing.ReadOnly = true;
            // 
            // col_sup_no
            // 
            this.col_sup_no.DataPropertyName = "sup_no";
            this.col_sup_no.HeaderText = "供应商";
            this.col_sup_no.Name = "sup_no";
            this.col_sup_no.Width = 70;
            this.col_sup_no.ReadOnly = true;
            // 
            // col_item_clsno
            // 
            this.col_item_clsno.DataPropertyName = "item_clsno";
            this.col_item_clsno.HeaderText = "类别";
            this.col_item_clsno.Name = "item_clsno";
            this.col_item_clsno.Width = 70;
            this.col_item_clsno.ReadOnly = true;
            // 
            // txt_msg
            // 
            this.txt_msg.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.txt_msg.Location = new System.Drawing.Point(0, 468);
            this.txt_msg.Multiline = true;
            this.txt_msg.Name = "txt_msg";
            this.txt_msg.ReadOnly = true;
            this.txt_msg.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txt_msg.Size = new System.Drawing.Size(805, 120);
            this.txt_msg.TabIndex = 2;
            // 
            // Km_BalanceForm_Page1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(805, 588);
            this.Controls.Add(this.dgv_item);
            this.Controls.Add(this.txt_msg);
            this.Controls.Add(this.panel1);
            this.Name = "Km_BalanceForm_Page1";
            this.Text = "Km_BalanceForm_Page1";
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgv_item)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button btn_load;
        private System.Windows.Forms.Button btn_all;
        private System.Windows.Forms.Button btn_trans;
        private System.Windows.Forms.Button btn_exp;
        public System.Windows.Forms.DataGridView dgv_item;
        private System.Windows.Forms.TextBox txt_msg;
        private System.Windows.Forms.DataGridViewCheckBoxColumn col_auto_flag;
        private System.Windows.Forms.DataGridViewTextBoxColumn col_item_no;
        private System.Windows.Forms.DataGridViewTextBoxColumn col_item_subno;
        private System.Windows.Forms.DataGridViewTextBoxColumn col_item_name;
        private System.Windows.Forms.DataGridViewTextBoxColumn col_unit_no;
        private System.Windows.Forms.DataGridViewTextBoxColumn col_sale_price;
        private System.Windows.Forms.DataGridViewTextBoxColumn col_spec_price;
        private System.Windows.Forms.DataGridViewTextBoxColumn col_vip_price;
        private System.Windows.Forms.DataGridViewTextBoxColumn col_valid_days;
        private System.Windows.Forms.DataGridViewTextBoxColumn col_weighing;
        private System.Windows.Forms.DataGridViewTextBoxColumn col_sup_no;
        private System.Windows.Forms.DataGridViewTextBoxColumn col_item_clsno;
    }
}
