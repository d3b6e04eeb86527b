namespace km_balance_c
{
    partial class Km_BalanceForm_Page2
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
            this.components = new System.ComponentModel.Container();
            this.label1 = new System.Windows.Forms.Label();
            this.cmb_type = new System.Windows.Forms.ComboBox();
            this.lbl_memo = new System.Windows.Forms.Label();
            this.dgv_ip = new System.Windows.Forms.DataGridView();
            this.btn_saveip = new System.Windows.Forms.Button();
            this.btn_addip = new System.Windows.Forms.Button();
            this.dgv_parm = new System.Windows.Forms.DataGridView();
            this.btn_saveparm = new System.Windows.Forms.Button();
            this.gb_auto = new System.Windows.Forms.GroupBox();
            this.chk_auto = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txt_interval = new System.Windows.Forms.TextBox();
            this.btn_saveauto = new System.Windows.Forms.Button();
            this.timerAuto = new System.Windows.Forms.Timer(this.components);
            this.col_IsChoose = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.col_BalanceName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col_IPAddress = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col_Port = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col_Memo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col_SupNo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col_ClassNo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col_DeptNo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col_pkey = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col_pmemo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col_pvalue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.dgv_ip)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgv_parm)).BeginInit();
            this.gb_auto.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(53, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "秤类型：";
            // 
            // cmb_type
            // 
            this.cmb_type.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmb_type.Location = new System.Drawing.Point(71, 11);
            this.cmb_type.Name = "cmb_type";
            this.cmb_type.Size = new System.Drawing.Size(300, 20);
            this.cmb_type.TabIndex = 1;
            this.cmb_type.SelectedIndexChanged += new System.EventHandler(this.cmb_type_SelectedIndexChanged);
            // 
            // lbl_memo
            // 
            this.lbl_memo.Location = new System.Drawing.Point(12, 40);
            this.lbl_memo.Name = "lbl_memo";
            this.lbl_memo.Size = new System.Drawing.Size(780, 40);
            this.lbl_memo.TabIndex = 2;
            // 
            // dgv_ip
            // 
            this.dgv_ip.AllowUserToAddRows = false;
            this.dgv_ip.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dgv_ip.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.col_IsChoose,
            this.col_BalanceName,
            this.col_IPAddress,
            this.col_Port,
            this.col_Memo,
            this.col_SupNo,
            this.col_ClassNo,
            this.col_DeptNo});
            this.dgv_ip.Location = new System.Drawing.Point(12, 84);
            this.dgv_ip.Name = "dgv_ip";
            this.dgv_ip.RowHeadersWidth = 24;
            this.dgv_ip.RowTemplate.Height = 23;
            this.dgv_ip.Size = new System.Drawing.Size(560, 200);
            this.dgv_ip.TabIndex = 3;
            // 
            // col_IsChoose
            // 
            this.col_IsChoose.DataPropertyName = "IsChoose";
            this.col_IsChoose.HeaderText = "传秤";
            this.col_IsChoose.Name = "IsChoose";
            this.col_IsChoose.Width = 40;
            // 
            // col_BalanceName
            // 
            this.col_BalanceName.DataPropertyName = "BalanceName";
            this.col_BalanceName.HeaderText = "秤号";
            this.col_BalanceName.Name = "BalanceName";
            this.col_BalanceName.Width = 50;
            // 
            // col_IPAddress
            // 
            this.col_IPAddress.DataPropertyName = "IPAddress";
            this.col_IPAddress.HeaderText = "IP地址";
            this.col_IPAddress.Name = "IPAddress";
            this.col_IPAddress.Width = 110;
            // 
            // col_Port
            // 
            this.col_Port.DataPropertyName = "Port";
            this.col_Port.HeaderText = "端口";
            this.col_Port.Name = "Port";
            this.col_Port.Width = 50;
            // 
            // col_Memo
            // 
            this.col_Memo.DataPropertyName = "Memo";
            this.col_Memo.HeaderText = "备注";
            this.col_Memo.Name = "Memo";
            this.col_Memo.Width = 90;
            // 
            // col_SupNo
            // 
            this.col_SupNo.DataPropertyName = "SupNo";
            this.col_SupNo.HeaderText = "供应商";
            this.col_SupNo.Name = "SupNo";
            this.col_SupNo.Width = 70;
            // 
            // col_ClassNo
            // 
            this.col_ClassNo.DataPropertyName = "ClassNo";
            this.col_ClassNo.HeaderText = "类别";
            this.col_ClassNo.Name = "ClassNo";
            this.col_ClassNo.Width = 60;
            // 
            // col_DeptNo
            // 
            this.col_DeptNo.DataPropertyName = "DeptNo";
            this.col_DeptNo.HeaderText = "部门";
            this.col_DeptNo.Name = "DeptNo";
            this.col_DeptNo.Width = 50;
            // 
            // btn_saveip
            // 
            this.btn_saveip.Location = new System.Drawing.Point(12, 290);
            this.btn_saveip.Name = "btn_saveip";
            this.btn_saveip.Size = new System.Drawing.Size(100, 28);
            this.btn_saveip.TabIndex = 4;
            this.btn_saveip.Text = "保存秤设置";
            this.btn_saveip.UseVisualStyleBackColor = true;
            this.btn_saveip.Click += new System.EventHandler(this.btn_saveip_Click);
            // 
            // btn_addip
            // 
            this.btn_addip.Location = new System.Drawing.Point(124, 290);
            this.btn_addip.Name = "btn_addip";
            this.btn_addip.Size = new System.Drawing.Size(100, 28);
            this.btn_addip.TabIndex = 8;
            this.btn_addip.Text = "新增秤";
            this.btn_addip.UseVisualStyleBackColor = true;
            this.btn_addip.Click += new System.EventHandler(this.btn_addip_Click);
            // 
            // dgv_parm
            // 
            this.dgv_parm.AllowUserToAddRows = false;
            this.dgv_parm.AllowUserToDeleteRows = false;
            this.dgv_parm.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dgv_parm.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.col_pkey,
            this.col_pmemo,
            this.col_pvalue});
            this.dgv_parm.Location = new System.Drawing.Point(12, 326);
            this.dgv_parm.Name = "dgv_parm";
            this.dgv_parm.RowHeadersWidth = 24;
            this.dgv_parm.RowTemplate.Height = 23;
            this.dgv_parm.Size = new System.Drawing.Size(560, 220);
            this.dgv_parm.TabIndex = 5;
            // 
            // col_pkey
            // 
            this.col_pkey.DataPropertyName = "key";
            this.col_pkey.HeaderText = "参数";
            this.col_pkey.Name = "key";
            this.col_pkey.Width = 130;
            this.col_pkey.ReadOnly = true;
            // 
            // col_pmemo
            // 
            this.col_pmemo.DataPropertyName = "memo";
            this.col_pmemo.HeaderText = "说明";
            this.col_pmemo.Name = "memo";
            this.col_pmemo.Width = 230;
            this.col_pmemo.ReadOnly = true;
            // 
            // col_pvalue
            // 
            this.col_pvalue.DataPropertyName = "value";
            this.col_pvalue.HeaderText = "值";
            this.col_pvalue.Name = "value";
            this.col_pvalue.Width = 120;
            // 
            // btn_saveparm
            // 
            this.btn_saveparm.Location = new System.Drawing.Point(12, 552);
            this.btn_saveparm.Name = "btn_saveparm";
            this.btn_saveparm.Size = new System.Drawing.Size(100, 28);
            this.btn_saveparm.TabIndex = 6;
            this.btn_saveparm.Text = "保存参数";
            this.btn_saveparm.UseVisualStyleBackColor = true;
            this.btn_saveparm.Click += new System.EventHandler(this.btn_saveparm_Click);
            // 
            // gb_auto
            // 
            this.gb_auto.Controls.Add(this.chk_auto);
            this.gb_auto.Controls.Add(this.label2);
            this.gb_auto.Controls.Add(this.txt_interval);
            this.gb_auto.Controls.Add(this.btn_saveauto);
            this.gb_auto.Location = new System.Drawing.Point(590, 84);
            this.gb_auto.Name = "gb_auto";
            this.gb_auto.Size = new System.Drawing.Size(200, 130);
            this.gb_auto.TabIndex = 7;
            this.gb_auto.TabStop = false;
            this.gb_auto.Text = "定时自动传秤";
            this.gb_auto.Visible = false;
            // 
            // chk_auto
            // 
            this.chk_auto.AutoSize = true;
            this.chk_auto.Location = new System.Drawing.Point(15, 24);
            this.chk_auto.Name = "chk_auto";
            this.chk_auto.Size = new System.Drawing.Size(72, 16);
            this.chk_auto.TabIndex = 0;
            this.chk_auto.Text = "自动传秤";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(13, 56);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(77, 12);
            this.label2.TabIndex = 1;
            this.label2.Text = "间隔(分钟)：";
            // 
            // txt_interval
            // 
            this.txt_interval.Location = new System.Drawing.Point(96, 52);
            this.txt_interval.Name = "txt_interval";
            this.txt_interval.Size = new System.Drawing.Size(80, 21);
            this.txt_interval.TabIndex = 2;
            // 
            // btn_saveauto
            // 
            this.btn_saveauto.Location = new System.Drawing.Point(15, 86);
            this.btn_saveauto.Name = "btn_saveauto";
            this.btn_saveauto.Size = new System.Drawing.Size(88, 28);
            this.btn_saveauto.TabIndex = 3;
            this.btn_saveauto.Text = "保   存";
            this.btn_saveauto.UseVisualStyleBackColor = true;
            this.btn_saveauto.Click += new System.EventHandler(this.btn_saveauto_Click);
            // 
            // timerAuto
            // 
            this.timerAuto.Tick += new System.EventHandler(this.timerAuto_Tick);
            // 
            // Km_BalanceForm_Page2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(805, 588);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cmb_type);
            this.Controls.Add(this.lbl_memo);
            this.Controls.Add(this.dgv_ip);
            this.Controls.Add(this.btn_saveip);
            this.Controls.Add(this.btn_addip);
            this.Controls.Add(this.dgv_parm);
            this.Controls.Add(this.btn_saveparm);
            this.Controls.Add(this.gb_auto);
            this.Name = "Km_BalanceForm_Page2";
            this.Text = "Km_BalanceForm_Page2";
            ((System.ComponentModel.ISupportInitialize)(this.dgv_ip)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgv_parm)).EndInit();
            this.gb_auto.ResumeLayout(false);
            this.gb_auto.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cmb_type;
        private System.Windows.Forms.Label lbl_memo;
        private System.Windows.Forms.DataGridView dgv_ip;
        private System.Windows.Forms.Button btn_saveip;
        private System.Windows.Forms.Button btn_addip;
        private System.Windows.Forms.DataGridView dgv_parm;
        private System.Windows.Forms.Button btn_saveparm;
        private System.Windows.Forms.GroupBox gb_auto;
        private System.Windows.Forms.CheckBox chk_auto;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txt_interval;
        private System.Windows.Forms.Button btn_saveauto;
        private System.Windows.Forms.Timer timerAuto;
        private System.Windows.Forms.DataGridViewCheckBoxColumn col_IsChoose;
        private System.Windows.Forms.DataGridViewTextBoxColumn col_BalanceName;
        private System.Windows.Forms.DataGridViewTextBoxColumn col_IPAddress;
        private System.Windows.Forms.DataGridViewTextBoxColumn col_Port;
        private System.Windows.Forms.DataGridViewTextBoxColumn col_Memo;
        private System.Windows.Forms.DataGridViewTextBoxColumn col_SupNo;
        private System.Windows.Forms.DataGridViewTextBoxColumn col_ClassNo;
        private System.Windows.Forms.DataGridViewTextBoxColumn col_DeptNo;
        private System.Windows.Forms.DataGridViewTextBoxColumn col_pkey;
        private System.Windows.Forms.DataGridViewTextBoxColumn col_pmemo;
        private System.Windows.Forms.DataGridViewTextBoxColumn col_pvalue;
    }
}
