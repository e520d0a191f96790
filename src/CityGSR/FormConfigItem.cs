using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using City.Server;

namespace CityGSR
{
    /// <summary>
    ///     添加或修改地图服务
    /// </summary>
    public class FormConfigItem : Form
    {
        /// <summary>
        ///     缓存刷新频率, 与下拉框的选项一一对应
        /// </summary>
        private static readonly CacheUpdateFrequency[] frequencies =
        {
            CacheUpdateFrequency.Disable, CacheUpdateFrequency.Daily, CacheUpdateFrequency.Hourly, CacheUpdateFrequency.QuarterHour
        };

        /// <summary>
        ///     编辑的服务配置
        /// </summary>
        private DomainConfig domainConfig;

        private IContainer components;
        private Label labelName;
        private TextBox textBoxName;
        private Label labelMapPath;
        private TextBox textBoxMapPath;
        private Label labelDataSource;
        private TextBox textBoxDataSource;
        private Label labelDatabase;
        private TextBox textBoxDatabase;
        private Label labelUserName;
        private TextBox textBoxUserName;
        private Label labelPassword;
        private TextBox textBoxPassword;
        private CheckBox checkBoxEnableCache;
        private CheckBox checkBoxHuanyuan;
        private CheckBox checkBoxHighQuality;
        private CheckBox checkBoxDisabled;
        private Label labelFrequency;
        private ComboBox comboBoxFrequency;
        private Label labelHint;
        private Button iOK;
        private Button iCancel;

        /// <summary>
        ///     构造函数
        /// </summary>
        public FormConfigItem(DomainConfig domainConfig)
        {
            // The controls exist only after InitializeComponent, so it must run before the fields
            // are filled.
            this.InitializeComponent();

            this.domainConfig = domainConfig;
            this.textBoxName.Text = domainConfig.Name;
            this.textBoxMapPath.Text = domainConfig.MapPath;
            this.textBoxDataSource.Text = domainConfig.DataSource;
            this.textBoxDatabase.Text = domainConfig.Database;
            this.textBoxUserName.Text = domainConfig.UserName;
            this.textBoxPassword.Text = domainConfig.Password;
            this.checkBoxEnableCache.Checked = domainConfig.EnableCache;
            // A frequency missing from the array gives -1, which is mapped to 0 (Disable) so the
            // list always has a selection; pressing OK then writes Disable back.
            this.comboBoxFrequency.SelectedIndex = Math.Max(0, Array.IndexOf(frequencies, domainConfig.CacheUpdateFrequency));
            this.checkBoxHuanyuan.Checked = domainConfig.Huanyuan;
            this.checkBoxHighQuality.Checked = domainConfig.HighQuality;
            this.checkBoxDisabled.Checked = domainConfig.Disabled;
        }

        /// <summary>
        ///     点击确定按钮: 写入服务配置
        /// </summary>
        private void iOK_Click(object sender, EventArgs e)
        {
            // The passed config is edited in place and only here, so cancelling leaves it as it
            // was.
            this.domainConfig.Name = this.textBoxName.Text.Trim();
            this.domainConfig.MapPath = this.textBoxMapPath.Text.Trim();
            this.domainConfig.DataSource = this.textBoxDataSource.Text.Trim();
            this.domainConfig.Database = this.textBoxDatabase.Text.Trim();
            this.domainConfig.UserName = this.textBoxUserName.Text.Trim();
            // The password is kept as typed, without trimming, unlike the other fields.
            this.domainConfig.Password = this.textBoxPassword.Text;
            this.domainConfig.EnableCache = this.checkBoxEnableCache.Checked;
            // The selected index maps straight into frequencies, so the combo items and the array
            // must stay in the same order and length. DropDownList and the constructor keep the
            // index at 0 or above.
            this.domainConfig.CacheUpdateFrequency = frequencies[this.comboBoxFrequency.SelectedIndex];
            this.domainConfig.Huanyuan = this.checkBoxHuanyuan.Checked;
            this.domainConfig.HighQuality = this.checkBoxHighQuality.Checked;
            this.domainConfig.Disabled = this.checkBoxDisabled.Checked;

            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        ///     点击取消按钮
        /// </summary>
        private void iCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.labelName = new Label();
            this.textBoxName = new TextBox();
            this.labelMapPath = new Label();
            this.textBoxMapPath = new TextBox();
            this.labelDataSource = new Label();
            this.textBoxDataSource = new TextBox();
            this.labelDatabase = new Label();
            this.textBoxDatabase = new TextBox();
            this.labelUserName = new Label();
            this.textBoxUserName = new TextBox();
            this.labelPassword = new Label();
            this.textBoxPassword = new TextBox();
            this.checkBoxEnableCache = new CheckBox();
            this.checkBoxHuanyuan = new CheckBox();
            this.checkBoxHighQuality = new CheckBox();
            this.checkBoxDisabled = new CheckBox();
            this.labelFrequency = new Label();
            this.comboBoxFrequency = new ComboBox();
            this.labelHint = new Label();
            this.iOK = new Button();
            this.iCancel = new Button();
            this.SuspendLayout();
            // 
            // labelName
            // 
            this.labelName.AutoSize = true;
            this.labelName.Location = new Point(12, 15);
            this.labelName.Name = "labelName";
            this.labelName.Size = new Size(83, 17);
            this.labelName.TabIndex = 0;
            this.labelName.Text = "名称(&N)：";
            // 
            // textBoxName
            // 
            this.textBoxName.Location = new Point(110, 12);
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Size = new Size(330, 23);
            this.textBoxName.TabIndex = 1;
            // 
            // labelMapPath
            // 
            this.labelMapPath.AutoSize = true;
            this.labelMapPath.Location = new Point(12, 45);
            this.labelMapPath.Name = "labelMapPath";
            this.labelMapPath.Size = new Size(83, 17);
            this.labelMapPath.TabIndex = 2;
            this.labelMapPath.Text = "文档路径(&P)：";
            // 
            // textBoxMapPath
            // 
            this.textBoxMapPath.Location = new Point(110, 42);
            this.textBoxMapPath.Name = "textBoxMapPath";
            this.textBoxMapPath.Size = new Size(330, 23);
            this.textBoxMapPath.TabIndex = 3;
            // 
            // labelDataSource
            // 
            this.labelDataSource.AutoSize = true;
            this.labelDataSource.Location = new Point(12, 75);
            this.labelDataSource.Name = "labelDataSource";
            this.labelDataSource.Size = new Size(83, 17);
            this.labelDataSource.TabIndex = 4;
            this.labelDataSource.Text = "数据源(&S)：";
            // 
            // textBoxDataSource
            // 
            this.textBoxDataSource.Location = new Point(110, 72);
            this.textBoxDataSource.Name = "textBoxDataSource";
            this.textBoxDataSource.Size = new Size(330, 23);
            this.textBoxDataSource.TabIndex = 5;
            // 
            // labelDatabase
            // 
            this.labelDatabase.AutoSize = true;
            this.labelDatabase.Location = new Point(12, 105);
            this.labelDatabase.Name = "labelDatabase";
            this.labelDatabase.Size = new Size(83, 17);
            this.labelDatabase.TabIndex = 6;
            this.labelDatabase.Text = "数据库(&D)：";
            // 
            // textBoxDatabase
            // 
            this.textBoxDatabase.Location = new Point(110, 102);
            this.textBoxDatabase.Name = "textBoxDatabase";
            this.textBoxDatabase.Size = new Size(330, 23);
            this.textBoxDatabase.TabIndex = 7;
            // 
            // labelUserName
            // 
            this.labelUserName.AutoSize = true;
            this.labelUserName.Location = new Point(12, 135);
            this.labelUserName.Name = "labelUserName";
            this.labelUserName.Size = new Size(83, 17);
            this.labelUserName.TabIndex = 8;
            this.labelUserName.Text = "用户名(&U)：";
            // 
            // textBoxUserName
            // 
            this.textBoxUserName.Location = new Point(110, 132);
            this.textBoxUserName.Name = "textBoxUserName";
            this.textBoxUserName.Size = new Size(330, 23);
            this.textBoxUserName.TabIndex = 9;
            // 
            // labelPassword
            // 
            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new Point(12, 165);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new Size(83, 17);
            this.labelPassword.TabIndex = 10;
            this.labelPassword.Text = "密码(&W)：";
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.Location = new Point(110, 162);
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.PasswordChar = '*';
            this.textBoxPassword.Size = new Size(330, 23);
            this.textBoxPassword.TabIndex = 11;
            // 
            // checkBoxEnableCache
            // 
            this.checkBoxEnableCache.AutoSize = true;
            this.checkBoxEnableCache.Location = new Point(12, 222);
            this.checkBoxEnableCache.Name = "checkBoxEnableCache";
            this.checkBoxEnableCache.Size = new Size(90, 21);
            this.checkBoxEnableCache.TabIndex = 12;
            this.checkBoxEnableCache.Text = "启用缓存(&E)";
            this.checkBoxEnableCache.UseVisualStyleBackColor = true;
            // 
            // checkBoxHuanyuan
            // 
            this.checkBoxHuanyuan.AutoSize = true;
            this.checkBoxHuanyuan.Location = new Point(110, 222);
            this.checkBoxHuanyuan.Name = "checkBoxHuanyuan";
            this.checkBoxHuanyuan.Size = new Size(90, 21);
            this.checkBoxHuanyuan.TabIndex = 13;
            this.checkBoxHuanyuan.Text = "还原显示(&H)";
            this.checkBoxHuanyuan.UseVisualStyleBackColor = true;
            // 
            // checkBoxHighQuality
            // 
            this.checkBoxHighQuality.AutoSize = true;
            this.checkBoxHighQuality.Location = new Point(208, 222);
            this.checkBoxHighQuality.Name = "checkBoxHighQuality";
            this.checkBoxHighQuality.Size = new Size(90, 21);
            this.checkBoxHighQuality.TabIndex = 14;
            this.checkBoxHighQuality.Text = "高质量(&Q)";
            this.checkBoxHighQuality.UseVisualStyleBackColor = true;
            // 
            // checkBoxDisabled
            // 
            this.checkBoxDisabled.AutoSize = true;
            this.checkBoxDisabled.Location = new Point(306, 222);
            this.checkBoxDisabled.Name = "checkBoxDisabled";
            this.checkBoxDisabled.Size = new Size(90, 21);
            this.checkBoxDisabled.TabIndex = 15;
            this.checkBoxDisabled.Text = "禁用该服务(&B)";
            this.checkBoxDisabled.UseVisualStyleBackColor = true;
            // 
            // labelFrequency
            // 
            this.labelFrequency.AutoSize = true;
            this.labelFrequency.Location = new Point(12, 257);
            this.labelFrequency.Name = "labelFrequency";
            this.labelFrequency.Size = new Size(83, 17);
            this.labelFrequency.TabIndex = 16;
            this.labelFrequency.Text = "缓存刷新(&F)：";
            // 
            // comboBoxFrequency
            // 
            this.comboBoxFrequency.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxFrequency.Items.AddRange(new object[] {
            "不刷新",
            "每天 12:30 和 18:30",
            "每小时",
            "每 15 分钟"});
            this.comboBoxFrequency.Location = new Point(110, 254);
            this.comboBoxFrequency.Name = "comboBoxFrequency";
            this.comboBoxFrequency.Size = new Size(180, 25);
            this.comboBoxFrequency.TabIndex = 17;
            // 
            // labelHint
            // 
            this.labelHint.AutoSize = true;
            this.labelHint.ForeColor = SystemColors.GrayText;
            this.labelHint.Location = new Point(12, 192);
            this.labelHint.Name = "labelHint";
            this.labelHint.Size = new Size(300, 17);
            this.labelHint.TabIndex = 18;
            this.labelHint.Text = "（多个数据源用逗号分隔，数据库、用户名、密码与之一一对应）";
            // 
            // iOK
            // 
            this.iOK.Location = new Point(284, 295);
            this.iOK.Name = "iOK";
            this.iOK.Size = new Size(75, 23);
            this.iOK.TabIndex = 19;
            this.iOK.Text = "确定";
            this.iOK.UseVisualStyleBackColor = true;
            this.iOK.Click += new EventHandler(this.iOK_Click);
            // 
            // iCancel
            // 
            this.iCancel.DialogResult = DialogResult.Cancel;
            this.iCancel.Location = new Point(365, 295);
            this.iCancel.Name = "iCancel";
            this.iCancel.Size = new Size(75, 23);
            this.iCancel.TabIndex = 20;
            this.iCancel.Text = "取消";
            this.iCancel.UseVisualStyleBackColor = true;
            this.iCancel.Click += new EventHandler(this.iCancel_Click);
            // 
            // FormConfigItem
            // 
            this.AcceptButton = this.iOK;
            this.AutoScaleDimensions = new SizeF(7F, 17F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.iCancel;
            this.ClientSize = new Size(454, 331);
            this.Controls.Add(this.labelName);
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this.labelMapPath);
            this.Controls.Add(this.textBoxMapPath);
            this.Controls.Add(this.labelDataSource);
            this.Controls.Add(this.textBoxDataSource);
            this.Controls.Add(this.labelDatabase);
            this.Controls.Add(this.textBoxDatabase);
            this.Controls.Add(this.labelUserName);
            this.Controls.Add(this.textBoxUserName);
            this.Controls.Add(this.labelPassword);
            this.Controls.Add(this.textBoxPassword);
            this.Controls.Add(this.checkBoxEnableCache);
            this.Controls.Add(this.checkBoxHuanyuan);
            this.Controls.Add(this.checkBoxHighQuality);
            this.Controls.Add(this.checkBoxDisabled);
            this.Controls.Add(this.labelFrequency);
            this.Controls.Add(this.comboBoxFrequency);
            this.Controls.Add(this.labelHint);
            this.Controls.Add(this.iOK);
            this.Controls.Add(this.iCancel);
            this.Font = new Font("微软雅黑", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormConfigItem";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "地图服务";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
