namespace CityGSR
{
    partial class FormLogClear
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理任何正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.comboBoxTime = new System.Windows.Forms.ComboBox();
            this.iOK = new System.Windows.Forms.Button();
            this.labelCost = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.labelReduce = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.labelLeft = new System.Windows.Forms.Label();
            this.iCancel = new System.Windows.Forms.Button();
            this.labelClearDate = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(22, 21);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(137, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "日志文件占用磁盘空间：";
            // 
            // comboBoxTime
            // 
            this.comboBoxTime.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxTime.Items.AddRange(new object[] {
            "7 天",
            "本月",
            "3 个月",
            "6 个月",
            "今年",
            "3 年"});
            this.comboBoxTime.Location = new System.Drawing.Point(57, 47);
            this.comboBoxTime.Name = "comboBoxTime";
            this.comboBoxTime.Size = new System.Drawing.Size(133, 20);
            this.comboBoxTime.TabIndex = 5;
            this.comboBoxTime.SelectedIndexChanged += new System.EventHandler(this.comboBoxTime_SelectedIndexChanged);
            // 
            // iOK
            // 
            this.iOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.iOK.Location = new System.Drawing.Point(301, 87);
            this.iOK.Name = "iOK";
            this.iOK.Size = new System.Drawing.Size(75, 23);
            this.iOK.TabIndex = 8;
            this.iOK.Text = "清理";
            this.iOK.UseVisualStyleBackColor = true;
            this.iOK.Click += new System.EventHandler(this.iOK_Click);
            // 
            // labelCost
            // 
            this.labelCost.AutoSize = true;
            this.labelCost.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.labelCost.ForeColor = System.Drawing.Color.DarkRed;
            this.labelCost.Location = new System.Drawing.Point(165, 21);
            this.labelCost.Name = "labelCost";
            this.labelCost.Size = new System.Drawing.Size(47, 12);
            this.labelCost.TabIndex = 1;
            this.labelCost.Text = "{0} MB";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(22, 50);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(29, 12);
            this.label3.TabIndex = 4;
            this.label3.Text = "清理";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(196, 50);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(173, 12);
            this.label4.TabIndex = 6;
            this.label4.Text = "之前的日志，可腾出磁盘空间：";
            // 
            // labelReduce
            // 
            this.labelReduce.AutoSize = true;
            this.labelReduce.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.labelReduce.ForeColor = System.Drawing.Color.DarkGreen;
            this.labelReduce.Location = new System.Drawing.Point(375, 50);
            this.labelReduce.Name = "labelReduce";
            this.labelReduce.Size = new System.Drawing.Size(47, 12);
            this.labelReduce.TabIndex = 7;
            this.labelReduce.Text = "{0} MB";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(256, 21);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(113, 12);
            this.label6.TabIndex = 2;
            this.label6.Text = "磁盘剩余可用空间：";
            // 
            // labelLeft
            // 
            this.labelLeft.AutoSize = true;
            this.labelLeft.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.labelLeft.ForeColor = System.Drawing.Color.DarkBlue;
            this.labelLeft.Location = new System.Drawing.Point(375, 21);
            this.labelLeft.Name = "labelLeft";
            this.labelLeft.Size = new System.Drawing.Size(47, 12);
            this.labelLeft.TabIndex = 3;
            this.labelLeft.Text = "{0} MB";
            // 
            // iCancel
            // 
            this.iCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.iCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.iCancel.Location = new System.Drawing.Point(382, 87);
            this.iCancel.Name = "iCancel";
            this.iCancel.Size = new System.Drawing.Size(75, 23);
            this.iCancel.TabIndex = 9;
            this.iCancel.Text = "取消";
            this.iCancel.UseVisualStyleBackColor = true;
            // 
            // labelClearDate
            // 
            this.labelClearDate.AutoSize = true;
            this.labelClearDate.ForeColor = System.Drawing.Color.DarkGreen;
            this.labelClearDate.Location = new System.Drawing.Point(55, 70);
            this.labelClearDate.Name = "labelClearDate";
            this.labelClearDate.Size = new System.Drawing.Size(65, 12);
            this.labelClearDate.TabIndex = 10;
            this.labelClearDate.Text = "(实际日期)";
            // 
            // FormLogClear
            // 
            this.AcceptButton = this.iOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.iCancel;
            this.ClientSize = new System.Drawing.Size(469, 122);
            this.Controls.Add(this.labelClearDate);
            this.Controls.Add(this.labelReduce);
            this.Controls.Add(this.labelLeft);
            this.Controls.Add(this.labelCost);
            this.Controls.Add(this.iCancel);
            this.Controls.Add(this.iOK);
            this.Controls.Add(this.comboBoxTime);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormLogClear";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "清理日志";
            this.Load += new System.EventHandler(this.FormLogClear_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox comboBoxTime;
        private System.Windows.Forms.Button iOK;
        private System.Windows.Forms.Label labelCost;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label labelReduce;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label labelLeft;
        private System.Windows.Forms.Button iCancel;
        private System.Windows.Forms.Label labelClearDate;
    }
}
