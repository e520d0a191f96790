namespace CityGSR
{
    partial class FormStatus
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormStatus));
            this.listViewSessions = new System.Windows.Forms.ListView();
            this.columnID = new System.Windows.Forms.ColumnHeader();
            this.columnStatus = new System.Windows.Forms.ColumnHeader();
            this.columnDesc = new System.Windows.Forms.ColumnHeader();
            this.columnTime = new System.Windows.Forms.ColumnHeader();
            this.columnRequest = new System.Windows.Forms.ColumnHeader();
            this.columnException = new System.Windows.Forms.ColumnHeader();
            this.columnPid = new System.Windows.Forms.ColumnHeader();
            this.columnCpu = new System.Windows.Forms.ColumnHeader();
            this.columnMem = new System.Windows.Forms.ColumnHeader();
            this.contextMenuRButton = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.iMenuRestartSession = new System.Windows.Forms.ToolStripMenuItem();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.tsCount = new System.Windows.Forms.ToolStripStatusLabel();
            this.tsBlock = new System.Windows.Forms.ToolStripStatusLabel();
            this.tsMem = new System.Windows.Forms.ToolStripStatusLabel();
            this.iRestartSession = new System.Windows.Forms.Button();
            this.iRestartGroup = new System.Windows.Forms.Button();
            this.iRestartAll = new System.Windows.Forms.Button();
            this.timerFastUpdate = new System.Windows.Forms.Timer(this.components);
            this.contextMenuRestartGroup = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsCpu = new System.Windows.Forms.ToolStripStatusLabel();
            this.contextMenuRButton.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // listViewSessions
            // 
            this.listViewSessions.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listViewSessions.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnID,
            this.columnStatus,
            this.columnDesc,
            this.columnTime,
            this.columnRequest,
            this.columnException,
            this.columnPid,
            this.columnCpu,
            this.columnMem});
            this.listViewSessions.ContextMenuStrip = this.contextMenuRButton;
            this.listViewSessions.FullRowSelect = true;
            this.listViewSessions.Location = new System.Drawing.Point(12, 12);
            this.listViewSessions.Name = "listViewSessions";
            this.listViewSessions.Size = new System.Drawing.Size(693, 347);
            this.listViewSessions.SmallImageList = this.imageList1;
            this.listViewSessions.TabIndex = 0;
            this.listViewSessions.UseCompatibleStateImageBehavior = false;
            this.listViewSessions.View = System.Windows.Forms.View.Details;
            // 
            // columnID
            // 
            this.columnID.Text = "ID";
            this.columnID.Width = 40;
            // 
            // columnStatus
            // 
            this.columnStatus.Text = "状态";
            this.columnStatus.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // columnDesc
            // 
            this.columnDesc.Text = "描述";
            this.columnDesc.Width = 250;
            // 
            // columnTime
            // 
            this.columnTime.Text = "持续时间";
            this.columnTime.Width = 80;
            // 
            // columnRequest
            // 
            this.columnRequest.Text = "处理";
            this.columnRequest.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnRequest.Width = 40;
            // 
            // columnException
            // 
            this.columnException.Text = "异常";
            this.columnException.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnException.Width = 40;
            // 
            // columnPid
            // 
            this.columnPid.Text = "PID";
            this.columnPid.Width = 50;
            // 
            // columnCpu
            // 
            this.columnCpu.Text = "CPU";
            this.columnCpu.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnCpu.Width = 30;
            // 
            // columnMem
            // 
            this.columnMem.Text = "内存";
            this.columnMem.Width = 80;
            // 
            // contextMenuRButton
            // 
            this.contextMenuRButton.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.iMenuRestartSession});
            this.contextMenuRButton.Name = "contextMenuStrip1";
            this.contextMenuRButton.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.contextMenuRButton.ShowImageMargin = false;
            this.contextMenuRButton.Size = new System.Drawing.Size(98, 26);
            // 
            // iMenuRestartSession
            // 
            this.iMenuRestartSession.Name = "iMenuRestartSession";
            this.iMenuRestartSession.Size = new System.Drawing.Size(97, 22);
            this.iMenuRestartSession.Text = "重启线程";
            this.iMenuRestartSession.Click += new System.EventHandler(this.iMenuRestartSession_Click);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "Gray");
            this.imageList1.Images.SetKeyName(1, "Green");
            this.imageList1.Images.SetKeyName(2, "Red");
            this.imageList1.Images.SetKeyName(3, "Yellow");
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsCount,
            this.tsBlock,
            this.tsCpu,
            this.tsMem});
            this.statusStrip1.Location = new System.Drawing.Point(0, 399);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(717, 22);
            this.statusStrip1.TabIndex = 4;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // tsCount
            // 
            this.tsCount.AutoSize = false;
            this.tsCount.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.tsCount.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenOuter;
            this.tsCount.Name = "tsCount";
            this.tsCount.Size = new System.Drawing.Size(90, 17);
            this.tsCount.Tag = "空闲：{0} / {1}";
            this.tsCount.Text = "空闲：{空闲} / {总数}";
            this.tsCount.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tsBlock
            // 
            this.tsBlock.AutoSize = false;
            this.tsBlock.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.tsBlock.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenOuter;
            this.tsBlock.Name = "tsBlock";
            this.tsBlock.Size = new System.Drawing.Size(80, 17);
            this.tsBlock.Tag = "阻塞：{0}";
            this.tsBlock.Text = "阻塞：{数量}";
            this.tsBlock.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tsMem
            // 
            this.tsMem.AutoSize = false;
            this.tsMem.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.tsMem.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenOuter;
            this.tsMem.Name = "tsMem";
            this.tsMem.Size = new System.Drawing.Size(100, 17);
            this.tsMem.Tag = "内存：{0:N0} MB";
            this.tsMem.Text = "内存：{尺寸}";
            this.tsMem.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // iRestartSession
            // 
            this.iRestartSession.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.iRestartSession.Location = new System.Drawing.Point(12, 365);
            this.iRestartSession.Name = "iRestartSession";
            this.iRestartSession.Size = new System.Drawing.Size(80, 23);
            this.iRestartSession.TabIndex = 1;
            this.iRestartSession.Text = "重启线程";
            this.iRestartSession.UseVisualStyleBackColor = true;
            this.iRestartSession.Click += new System.EventHandler(this.iRestartSession_Click);
            // 
            // iRestartGroup
            // 
            this.iRestartGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.iRestartGroup.Location = new System.Drawing.Point(98, 365);
            this.iRestartGroup.Name = "iRestartGroup";
            this.iRestartGroup.Size = new System.Drawing.Size(75, 23);
            this.iRestartGroup.TabIndex = 2;
            this.iRestartGroup.Text = "重启组";
            this.iRestartGroup.UseVisualStyleBackColor = true;
            this.iRestartGroup.Click += new System.EventHandler(this.iRestartGroup_Click);
            // 
            // iRestartAll
            // 
            this.iRestartAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.iRestartAll.Location = new System.Drawing.Point(615, 365);
            this.iRestartAll.Name = "iRestartAll";
            this.iRestartAll.Size = new System.Drawing.Size(90, 23);
            this.iRestartAll.TabIndex = 3;
            this.iRestartAll.Text = "全部重启 ";
            this.iRestartAll.UseVisualStyleBackColor = true;
            this.iRestartAll.Click += new System.EventHandler(this.iRestartAll_Click);
            // 
            // timerFastUpdate
            // 
            this.timerFastUpdate.Enabled = true;
            this.timerFastUpdate.Interval = 250;
            this.timerFastUpdate.Tick += new System.EventHandler(this.timerUpdate_Tick);
            // 
            // contextMenuRestartGroup
            // 
            this.contextMenuRestartGroup.Name = "contextMenuRestartGroup";
            this.contextMenuRestartGroup.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.contextMenuRestartGroup.ShowImageMargin = false;
            this.contextMenuRestartGroup.Size = new System.Drawing.Size(36, 4);
            // 
            // tsCpu
            // 
            this.tsCpu.AutoSize = false;
            this.tsCpu.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.tsCpu.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenOuter;
            this.tsCpu.Name = "tsCpu";
            this.tsCpu.Size = new System.Drawing.Size(80, 17);
            this.tsCpu.Tag = "CPU: {0}%";
            this.tsCpu.Text = "CPU: {百分比}";
            this.tsCpu.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // FormStatus
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(717, 421);
            this.Controls.Add(this.iRestartAll);
            this.Controls.Add(this.iRestartGroup);
            this.Controls.Add(this.iRestartSession);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.listViewSessions);
            this.DoubleBuffered = true;
            this.Name = "FormStatus";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "运行状态";
            this.contextMenuRButton.ResumeLayout(false);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.ListView listViewSessions;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel tsCount;
        private System.Windows.Forms.ToolStripStatusLabel tsBlock;
        private System.Windows.Forms.Button iRestartSession;
        private System.Windows.Forms.Button iRestartGroup;
        private System.Windows.Forms.Button iRestartAll;
        private System.Windows.Forms.ColumnHeader columnID;
        private System.Windows.Forms.ColumnHeader columnStatus;
        private System.Windows.Forms.ColumnHeader columnMem;
        private System.Windows.Forms.ColumnHeader columnTime;
        private System.Windows.Forms.ColumnHeader columnException;
        private System.Windows.Forms.ToolStripStatusLabel tsMem;
        private System.Windows.Forms.ColumnHeader columnDesc;
        private System.Windows.Forms.ColumnHeader columnRequest;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.Timer timerFastUpdate;
        private System.Windows.Forms.ColumnHeader columnPid;
        private System.Windows.Forms.ContextMenuStrip contextMenuRButton;
        private System.Windows.Forms.ToolStripMenuItem iMenuRestartSession;
        private System.Windows.Forms.ContextMenuStrip contextMenuRestartGroup;
        private System.Windows.Forms.ColumnHeader columnCpu;
        private System.Windows.Forms.ToolStripStatusLabel tsCpu;
    }
}
