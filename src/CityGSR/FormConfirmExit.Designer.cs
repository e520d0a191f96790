namespace CityGSR
{
    partial class FormConfirmExit
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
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

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.radioBkgrd = new System.Windows.Forms.RadioButton();
            this.radioStop = new System.Windows.Forms.RadioButton();
            this.checkRemember = new System.Windows.Forms.CheckBox();
            this.iOK = new System.Windows.Forms.Button();
            this.iCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(77, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "请选择操作：";
            // 
            // radioBkgrd
            // 
            this.radioBkgrd.AutoSize = true;
            this.radioBkgrd.Checked = true;
            this.radioBkgrd.Location = new System.Drawing.Point(95, 14);
            this.radioBkgrd.Name = "radioBkgrd";
            this.radioBkgrd.Size = new System.Drawing.Size(197, 16);
            this.radioBkgrd.TabIndex = 1;
            this.radioBkgrd.TabStop = true;
            this.radioBkgrd.Text = "后台运行，并跟随计算机启动(&B)";
            this.radioBkgrd.UseVisualStyleBackColor = true;
            this.radioBkgrd.CheckedChanged += new System.EventHandler(this.radioBkgrd_CheckedChanged);
            // 
            // radioStop
            // 
            this.radioStop.AutoSize = true;
            this.radioStop.Location = new System.Drawing.Point(95, 36);
            this.radioStop.Name = "radioStop";
            this.radioStop.Size = new System.Drawing.Size(131, 16);
            this.radioStop.TabIndex = 2;
            this.radioStop.Text = "停止 GIS 服务器(&S)";
            this.radioStop.UseVisualStyleBackColor = true;
            this.radioStop.CheckedChanged += new System.EventHandler(this.radioStop_CheckedChanged);
            // 
            // checkRemember
            // 
            this.checkRemember.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.checkRemember.AutoSize = true;
            this.checkRemember.Location = new System.Drawing.Point(12, 76);
            this.checkRemember.Name = "checkRemember";
            this.checkRemember.Size = new System.Drawing.Size(90, 16);
            this.checkRemember.TabIndex = 3;
            this.checkRemember.Text = "记住选择(&R)";
            this.checkRemember.UseVisualStyleBackColor = true;
            // 
            // iOK
            // 
            this.iOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.iOK.Location = new System.Drawing.Point(160, 72);
            this.iOK.Name = "iOK";
            this.iOK.Size = new System.Drawing.Size(100, 23);
            this.iOK.TabIndex = 4;
            this.iOK.Text = "后台运行";
            this.iOK.UseVisualStyleBackColor = true;
            this.iOK.Click += new System.EventHandler(this.iOK_Click);
            // 
            // iCancel
            // 
            this.iCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.iCancel.Location = new System.Drawing.Point(266, 72);
            this.iCancel.Name = "iCancel";
            this.iCancel.Size = new System.Drawing.Size(75, 23);
            this.iCancel.TabIndex = 5;
            this.iCancel.Text = "取消";
            this.iCancel.UseVisualStyleBackColor = true;
            // 
            // FormConfirmExit
            // 
            this.AcceptButton = this.iOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.iCancel;
            this.ClientSize = new System.Drawing.Size(353, 107);
            this.ControlBox = false;
            this.Controls.Add(this.iCancel);
            this.Controls.Add(this.iOK);
            this.Controls.Add(this.checkRemember);
            this.Controls.Add(this.radioStop);
            this.Controls.Add(this.radioBkgrd);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "FormConfirmExit";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "确认关闭";
            this.Load += new System.EventHandler(this.FormConfirmExit_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.RadioButton radioBkgrd;
        private System.Windows.Forms.RadioButton radioStop;
        private System.Windows.Forms.CheckBox checkRemember;
        private System.Windows.Forms.Button iOK;
        private System.Windows.Forms.Button iCancel;
    }
}
