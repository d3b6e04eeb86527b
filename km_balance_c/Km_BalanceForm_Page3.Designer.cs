namespace km_balance_c
{
    partial class Km_BalanceForm_Page3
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
            this.dgv_set = new System.Windows.Forms.DataGridView();
            this.col_strName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col_strDisplay = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btn_save = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dgv_set)).BeginInit();
            this.SuspendLayout();
            // 
            // dgv_set
            // 
            this.dgv_set.AllowUserToAddRows = false;
            this.dgv_set.AllowUserToDeleteRows = false;
            this.dgv_set.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dgv_set.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.col_strName,
            this.col_strDisplay});
            this.dgv_set.Location = new System.Drawing.Point(39, 23);
            this.dgv_set.Name = "dgv_set";
            this.dgv_set.RowHeadersWidth = 24;
            this.dgv_set.RowTemplate.Height = 23;
            this.dgv_set.Size = new System.Drawing.Size(500, 300);
            this.dgv_set.TabIndex = 0;
            // 
            // col_strName
            // 
            this.col_strName.DataPropertyName = "strName";
            this.col_strName.HeaderText = "选项";
            this.col_strName.Name = "strName";
            this.col_strName.ReadOnly = true;
            this.col_strName.Width = 240;
            // 
            // col_strDisplay
            // 
            this.col_strDisplay.DataPropertyName = "strDisplay";
            this.col_strDisplay.HeaderText = "值";
            this.col_strDisplay.Name = "strDisplay";
            this.col_strDisplay.Width = 200;
            // 
            // btn_save
            // 
            this.btn_save.Location = new System.Drawing.Point(39, 340);
            this.btn_save.Name = "btn_save";
            this.btn_save.Size = new System.Drawing.Size(88, 30);
            this.btn_save.TabIndex = 1;
            this.btn_save.Text = "保   存";
            this.btn_save.UseVisualStyleBackColor = true;
            this.btn_save.Click += new System.EventHandler(this.btn_save_Click);
            // 
            // Km_BalanceForm_Page3
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(805, 588);
            this.Controls.Add(this.dgv_set);
            this.Controls.Add(this.btn_save);
            this.Name = "Km_BalanceForm_Page3";
            this.Text = "Km_BalanceForm_Page3";
            ((System.ComponentModel.ISupportInitialize)(this.dgv_set)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.DataGridView dgv_set;
        private System.Windows.Forms.DataGridViewTextBoxColumn col_strName;
        private System.Windows.Forms.DataGridViewTextBoxColumn col_strDisplay;
        private System.Windows.Forms.Button btn_save;
    }
}
