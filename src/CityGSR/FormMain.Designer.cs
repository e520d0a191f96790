namespace CityGSR
{
    partial class FormMain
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
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.iStatus = new System.Windows.Forms.ToolStripMenuItem();
            this.iLog = new System.Windows.Forms.ToolStripMenuItem();
            this.iStatistics = new System.Windows.Forms.ToolStripMenuItem();
            this.iConfig = new System.Windows.Forms.ToolStripMenuItem();
            this.iSimulate = new System.Windows.Forms.ToolStripMenuItem();
            this.listViewTrace = new System.Windows.Forms.ListView();
            this.columnTime = new System.Windows.Forms.ColumnHeader();
            this.columnLevel = new System.Windows.Forms.ColumnHeader();
            this.columnSession = new System.Windows.Forms.ColumnHeader();
            this.columnMessage = new System.Windows.Forms.ColumnHeader();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.iStatus,
            this.iLog,
            this.iStatistics,
            this.iConfig,
            this.iSimulate});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(784, 24);
            this.menuStrip1.TabIndex = 0;
            // 
            // iStatus
            // 
            this.iStatus.Name = "iStatus";
            this.iStatus.Size = new System.Drawing.Size(84, 20);
            this.iStatus.Text = "运行状态(&S)";
            this.iStatus.Click += new System.EventHandler(this.iStatus_Click);
            // 
            // iLog
            // 
            this.iLog.Name = "iLog";
            this.iLog.Size = new System.Drawing.Size(84, 20);
            this.iLog.Text = "请求日志(&L)";
            this.iLog.Click += new System.EventHandler(this.iLog_Click);
            // 
            // iStatistics
            // 
            this.iStatistics.Name = "iStatistics";
            this.iStatistics.Size = new System.Drawing.Size(84, 20);
            this.iStatistics.Text = "统计分析(&T)";
            this.iStatistics.Click += new System.EventHandler(this.iStatistics_Click);
            // 
            // iConfig
            // 
            this.iConfig.Name = "iConfig";
            this.iConfig.Size = new System.Drawing.Size(84, 20);
            this.iConfig.Text = "服务配置(&C)";
            this.iConfig.Click += new System.EventHandler(this.iConfig_Click);
            // 
            // iSimulate
            // 
            this.iSimulate.Name = "iSimulate";
            this.iSimulate.Size = new System.Drawing.Size(96, 20);
            this.iSimulate.Text = "请求模拟器(&M)";
            this.iSimulate.Click += new System.EventHandler(this.iSimulate_Click);
            // 
            // listViewTrace
            // 
            this.listViewTrace.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnTime,
            this.columnLevel,
            this.columnSession,
            this.columnMessage});
            this.listViewTrace.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewTrace.FullRowSelect = true;
            this.listViewTrace.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listViewTrace.Location = new System.Drawing.Point(0, 24);
            this.listViewTrace.Name = "listViewTrace";
            this.listViewTrace.Size = new System.Drawing.Size(784, 437);
            this.listViewTrace.TabIndex = 1;
            this.listViewTrace.UseCompatibleStateImageBehavior = false;
            this.listViewTrace.View = System.Windows.Forms.View.Details;
            // 
            // columnTime
            // 
            this.columnTime.Text = "时间";
            this.columnTime.Width = 110;
            // 
            // columnLevel
            // 
            this.columnLevel.Text = "级别";
            this.columnLevel.Width = 50;
            // 
            // columnSession
            // 
            this.columnSession.Text = "线程";
            this.columnSession.Width = 50;
            // 
            // columnMessage
            // 
            this.columnMessage.Text = "信息";
            this.columnMessage.Width = 550;
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 461);
            this.Controls.Add(this.listViewTrace);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "FormMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "MapGIS 市政 GIS 服务器";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMain_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormMain_FormClosed);
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem iStatus;
        private System.Windows.Forms.ToolStripMenuItem iLog;
        private System.Windows.Forms.ToolStripMenuItem iStatistics;
        private System.Windows.Forms.ToolStripMenuItem iConfig;
        private System.Windows.Forms.ToolStripMenuItem iSimulate;
        private System.Windows.Forms.ListView listViewTrace;
        private System.Windows.Forms.ColumnHeader columnTime;
        private System.Windows.Forms.ColumnHeader columnLevel;
        private System.Windows.Forms.ColumnHeader columnSession;
        private System.Windows.Forms.ColumnHeader columnMessage;
    }
}
