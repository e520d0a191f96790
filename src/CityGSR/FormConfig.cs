/*
 * Edits the server configuration in a dialog. The constructor loads a ServerConfig, or falls back
 * to a new one after a message, fills the port and thread-count boxes, and lists the domain
 * entries through ReloadConfig. The add, modify, delete and group buttons change serverConfig in
 * memory through child dialogs and then call ReloadConfig to rebuild the list. Only the save
 * button writes anything: SaveConfig parses the two text boxes, stores the config, and the form
 * closes with OK.
 */
namespace CityGSR
{
    using City.Server;
    using CityGSR.Properties;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    public class FormConfig : Form
    {
        /// <summary>
        /// Shared working copy that every button handler mutates; it is written out only by
        /// SaveConfig.
        /// </summary>
        private ServerConfig serverConfig;
        /// <summary>
        /// Captured after InitializeComponent, so it holds the designer size.
        /// </summary>
        private Size sizeSmall;
        /// <summary>
        /// Taller target height used when groups are shown; for example, a height of 300 gives 450.
        /// </summary>
        private Size sizeLarge;
        private IContainer components;
        private ListView listViewTiles;
        private Button iAdd;
        private Button iModify;
        private Button iDelete;
        private Button iCancel;
        private Button iSave;
        private ColumnHeader columnName;
        private ColumnHeader columnPath;
        private Panel panel1;
        private ImageList imageListLarge;
        private Label label1;
        private Label labelConcurrent;
        private TextBox textBoxConcurrent;
        private Label labelPort;
        private TextBox textBoxPort;
        private Button iGroupConfig;

        public FormConfig()
        {
            InitializeComponent();

            sizeSmall = this.Size;
            sizeLarge = new Size(sizeSmall.Width, (int)(sizeSmall.Height * 1.5));

            // DoubleBuffered is protected on Control, so SetDoubleBuffered sets it on the list
            // view through reflection.
            SetDoubleBuffered(this.listViewTiles);
            SetVistaTheme(this.listViewTiles);

            try
            {
                this.serverConfig = ServerConfig.Load(null);
            }
            catch (Exception ex)
            {
                // The form still opens with default settings, so the user can correct and save
                // them.
                MessageBox.Show(string.Format(Resources.ConfigFileError, ex.Message));
                this.serverConfig = new ServerConfig();
            }

            this.textBoxPort.Text = Convert.ToString(this.serverConfig.Port);
            // A value of zero or less leaves the box blank, and SaveConfig turns a blank box back
            // into 0.
            if (serverConfig.Concurrent > 0)
            {
                this.textBoxConcurrent.Text = Convert.ToString(this.serverConfig.Concurrent);
            }

            ReloadConfig();            
        }

        [DllImport("uxtheme.dll", CharSet = CharSet.Auto)]
        public static extern int SetWindowTheme(IntPtr hWnd, string subAppName, string subIdList);
        public static void SetVistaTheme(Control control)
        {
            // The "Explorer" sub-app name gives the control the Explorer visual style; reading
            // Handle creates the window handle if it does not exist yet.
            SetWindowTheme(control.Handle, "Explorer", null);
        }
        public static void SetDoubleBuffered(Control control)
        {
            typeof(Control).InvokeMember("DoubleBuffered", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.SetProperty, null, control, new object[] { true });
        }

        /// <summary>
        /// Rebuilds the list from serverConfig. Items are added in DomainConfigs order, so an
        /// item's index equals its index in DomainConfigs, and the modify and delete handlers rely
        /// on that.
        /// </summary>
        private void ReloadConfig()
        {
            // Clearing Groups also removes the two groups added in InitializeComponent.
            this.listViewTiles.Items.Clear();
            this.listViewTiles.Groups.Clear();

            if (!string.IsNullOrWhiteSpace(serverConfig.Groups))
            {
                // Names are split on commas without trimming, so "a, b" gives a group keyed " b".
                string[] groups = serverConfig.Groups.Split(',');
                foreach (string group in groups)
                {
                    this.listViewTiles.Groups.Add(group, group);
                }
            }

            // Grouping is turned on only if at least one entry has a non-blank Group.
            this.listViewTiles.ShowGroups = false;
            foreach (DomainConfig domainConfig in serverConfig.DomainConfigs)
            {
                if (!string.IsNullOrWhiteSpace(domainConfig.Group))
                {
                    this.listViewTiles.ShowGroups = true;
                    break;
                }
            }

            foreach (DomainConfig domainConfig in serverConfig.DomainConfigs)
            {
                // Image index 0 is the first image in imageListLarge.
                ListViewItem viewItem = new ListViewItem(domainConfig.Name, 0);
                viewItem.SubItems.Add(domainConfig.MapPath);

                if(domainConfig.Disabled)
                {
                    viewItem.ForeColor = Color.FromKnownColor(KnownColor.GrayText);
                    viewItem.Font = new Font(this.Font, FontStyle.Strikeout);
                }
                
                if(!string.IsNullOrWhiteSpace(domainConfig.Group))
                {
                    // The key indexer returns null when no group exists, so groups named by
                    // entries but missing from the Groups list are created here.
                    if(this.listViewTiles.Groups[domainConfig.Group] == null)
                    {
                        this.listViewTiles.Groups.Add(domainConfig.Group, domainConfig.Group);
                    }
                    viewItem.Group = this.listViewTiles.Groups[domainConfig.Group];
                }
                else
                {
                    // Entries without a group are gathered under this fixed fallback key.
                    if (this.listViewTiles.Groups["未分组"] == null)
                    {
                        this.listViewTiles.Groups.Add("未分组", "未分组");
                    }
                    viewItem.Group = this.listViewTiles.Groups["未分组"];
                }
                this.listViewTiles.Items.Add(viewItem);
            }

            // The window only grows here and is never shrunk back. With a height of 300 and a
            // target of 450, it moves up 75 pixels and becomes 450 tall, so its centre stays in
            // place.
            if (this.listViewTiles.ShowGroups)
            {
                Size currSize = this.Size;
                if (currSize.Height < sizeLarge.Height)
                {
                    this.Location = new Point(this.Location.X, this.Location.Y - (sizeLarge.Height - this.Size.Height) / 2);
                    this.Size = new Size(this.Size.Width, sizeLarge.Height);
                }
            }
        }

        /// <summary>
        /// Convert.ToInt32 throws FormatException for a blank or non-numeric port, and
        /// OverflowException for a value beyond int. Port is assigned before Concurrent is parsed,
        /// so a bad thread count leaves the new Port already set in memory.
        /// </summary>
        private void SaveConfig()
        {
            this.serverConfig.Port = Convert.ToInt32(this.textBoxPort.Text);
            if(!string.IsNullOrEmpty(this.textBoxConcurrent.Text))
            {
                this.serverConfig.Concurrent = Convert.ToInt32(this.textBoxConcurrent.Text);
            }
            else
            {
                this.serverConfig.Concurrent = 0;
            }

            this.serverConfig.Save(null);
        }

        private void iAdd_Click(object sender, EventArgs e)
        {
            DomainConfig tileConfig = new DomainConfig();
            // The dialog edits the new object; it joins DomainConfigs only if the dialog returns
            // OK.
            using (FormConfigItem form = new FormConfigItem(tileConfig))
            {
                if (form.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                this.serverConfig.DomainConfigs.Add(tileConfig);
                ReloadConfig();
            }
        }

        private void iSave_Click(object sender, EventArgs e)
        {
            try
            {
                // Only parse errors are caught here; any exception from Save itself propagates.
                SaveConfig();
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                MessageBox.Show(this, ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Setting DialogResult closes the modal form.
            this.DialogResult = DialogResult.OK;
        }

        private void iCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        private void iModify_Click(object sender, EventArgs e)
        {
            if (this.listViewTiles.SelectedIndices.Count < 1)
            {
                return;
            }
            // The selected index is used directly as the DomainConfigs index, and the dialog edits
            // that entry in place.
            using (FormConfigItem form = new FormConfigItem(this.serverConfig.DomainConfigs[this.listViewTiles.SelectedIndices[0]]))
            {
                if (form.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                ReloadConfig();
            }
        }

        private void listViewTiles_DoubleClick(object sender, EventArgs e)
        {
            // A double-click runs the same path as the modify button.
            iModify_Click(sender, e);
        }

        private void iDelete_Click(object sender, EventArgs e)
        {
            if (this.listViewTiles.SelectedIndices.Count < 1)
            {
                return;
            }
            if (MessageBox.Show(this, string.Format(Resources.ConfirmDeleteConfig, serverConfig.DomainConfigs[this.listViewTiles.SelectedIndices[0]].Name), 
                Resources.Question, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
            {
                // Removes by the same list index, then rebuilds the view so the indexes line up
                // again.
                this.serverConfig.DomainConfigs.RemoveAt(this.listViewTiles.SelectedIndices[0]);
                ReloadConfig();
            }
        }

        private void iGroupConfig_Click(object sender, EventArgs e)
        {
            // FormGroup receives the whole config and may change its groups, so the list is
            // rebuilt after OK.
            using (FormGroup formGroup = new FormGroup(this.serverConfig))
            {
                if(formGroup.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                ReloadConfig();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            ListViewGroup groupEnabled = new ListViewGroup("已启用", HorizontalAlignment.Left);
            ListViewGroup groupDisabled = new ListViewGroup("已禁用", HorizontalAlignment.Left);
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormConfig));
            this.listViewTiles = new ListView();
            this.columnName = new ColumnHeader();
            this.columnPath = new ColumnHeader();
            this.imageListLarge = new ImageList(this.components);
            this.iAdd = new Button();
            this.iModify = new Button();
            this.iDelete = new Button();
            this.iCancel = new Button();
            this.iSave = new Button();
            this.panel1 = new Panel();
            this.label1 = new Label();
            this.labelConcurrent = new Label();
            this.textBoxConcurrent = new TextBox();
            this.labelPort = new Label();
            this.textBoxPort = new TextBox();
            this.iGroupConfig = new Button();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // listViewTiles
            // 
            this.listViewTiles.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.listViewTiles.Columns.AddRange(new ColumnHeader[] { this.columnName, this.columnPath });
            this.listViewTiles.FullRowSelect = true;
            groupEnabled.Header = "已启用";
            groupEnabled.Name = "Enabled";
            groupDisabled.Header = "已禁用";
            groupDisabled.Name = "Disabled";
            this.listViewTiles.Groups.AddRange(new ListViewGroup[] { groupEnabled, groupDisabled });
            this.listViewTiles.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.listViewTiles.LargeImageList = this.imageListLarge;
            this.listViewTiles.Location = new Point(12, 12);
            this.listViewTiles.MultiSelect = false;
            this.listViewTiles.Name = "listViewTiles";
            this.listViewTiles.Size = new Size(552, 180);
            this.listViewTiles.TabIndex = 0;
            this.listViewTiles.UseCompatibleStateImageBehavior = false;
            this.listViewTiles.View = View.Details;
            this.listViewTiles.DoubleClick += new EventHandler(this.listViewTiles_DoubleClick);
            // 
            // columnName
            // 
            this.columnName.Text = "名称";
            this.columnName.Width = 137;
            // 
            // columnPath
            // 
            this.columnPath.Text = "文档路径";
            this.columnPath.Width = 378;
            // 
            // imageListLarge
            // 
            this.imageListLarge.ImageStream = (ImageListStreamer)resources.GetObject("imageListLarge.ImageStream");
            this.imageListLarge.TransparentColor = Color.Transparent;
            this.imageListLarge.Images.SetKeyName(0, "Doc.png");
            // 
            // iAdd
            // 
            this.iAdd.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.iAdd.Location = new Point(570, 12);
            this.iAdd.Name = "iAdd";
            this.iAdd.Size = new Size(75, 23);
            this.iAdd.TabIndex = 1;
            this.iAdd.Text = "添加(&A)...";
            this.iAdd.UseVisualStyleBackColor = true;
            this.iAdd.Click += new EventHandler(this.iAdd_Click);
            // 
            // iModify
            // 
            this.iModify.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.iModify.Location = new Point(570, 41);
            this.iModify.Name = "iModify";
            this.iModify.Size = new Size(75, 23);
            this.iModify.TabIndex = 2;
            this.iModify.Text = "修改(&M)...";
            this.iModify.UseVisualStyleBackColor = true;
            this.iModify.Click += new EventHandler(this.iModify_Click);
            // 
            // iDelete
            // 
            this.iDelete.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.iDelete.Location = new Point(570, 169);
            this.iDelete.Name = "iDelete";
            this.iDelete.Size = new Size(75, 23);
            this.iDelete.TabIndex = 3;
            this.iDelete.Text = "删除(&D)";
            this.iDelete.UseVisualStyleBackColor = true;
            this.iDelete.Click += new EventHandler(this.iDelete_Click);
            // 
            // iCancel
            // 
            this.iCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.iCancel.DialogResult = DialogResult.Cancel;
            this.iCancel.Location = new Point(570, 6);
            this.iCancel.Name = "iCancel";
            this.iCancel.Size = new Size(75, 23);
            this.iCancel.TabIndex = 1;
            this.iCancel.Text = "取消(&C)";
            this.iCancel.UseVisualStyleBackColor = true;
            this.iCancel.Click += new EventHandler(this.iCancel_Click);
            // 
            // iSave
            // 
            this.iSave.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.iSave.Location = new Point(489, 6);
            this.iSave.Name = "iSave";
            this.iSave.Size = new Size(75, 23);
            this.iSave.TabIndex = 0;
            this.iSave.Text = "保存(&S)";
            this.iSave.UseVisualStyleBackColor = true;
            this.iSave.Click += new EventHandler(this.iSave_Click);
            // 
            // panel1
            // 
            this.panel1.BackColor = SystemColors.Control;
            this.panel1.Controls.Add(this.iCancel);
            this.panel1.Controls.Add(this.iSave);
            this.panel1.Dock = DockStyle.Bottom;
            this.panel1.Location = new Point(0, 241);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(657, 41);
            this.panel1.TabIndex = 8;
            // 
            // label1
            // 
            this.label1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.label1.AutoSize = true;
            this.label1.ForeColor = SystemColors.GrayText;
            this.label1.Location = new Point(379, 208);
            this.label1.Name = "label1";
            this.label1.Size = new Size(128, 17);
            this.label1.TabIndex = 15;
            this.label1.Text = "（不填表示自动控制）";
            // 
            // labelConcurrent
            // 
            this.labelConcurrent.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.labelConcurrent.AutoSize = true;
            this.labelConcurrent.Location = new Point(205, 208);
            this.labelConcurrent.Name = "labelConcurrent";
            this.labelConcurrent.Size = new Size(83, 17);
            this.labelConcurrent.TabIndex = 16;
            this.labelConcurrent.Text = "线程数量(&T)：";
            // 
            // textBoxConcurrent
            // 
            this.textBoxConcurrent.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.textBoxConcurrent.Location = new Point(294, 205);
            this.textBoxConcurrent.Name = "textBoxConcurrent";
            this.textBoxConcurrent.Size = new Size(79, 23);
            this.textBoxConcurrent.TabIndex = 17;
            // 
            // labelPort
            // 
            this.labelPort.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.labelPort.AutoSize = true;
            this.labelPort.Location = new Point(12, 208);
            this.labelPort.Name = "labelPort";
            this.labelPort.Size = new Size(83, 17);
            this.labelPort.TabIndex = 13;
            this.labelPort.Text = "服务端口(&P)：";
            // 
            // textBoxPort
            // 
            this.textBoxPort.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.textBoxPort.Location = new Point(101, 205);
            this.textBoxPort.Name = "textBoxPort";
            this.textBoxPort.Size = new Size(79, 23);
            this.textBoxPort.TabIndex = 14;
            // 
            // iGroupConfig
            // 
            this.iGroupConfig.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.iGroupConfig.Location = new Point(570, 70);
            this.iGroupConfig.Name = "iGroupConfig";
            this.iGroupConfig.Size = new Size(75, 23);
            this.iGroupConfig.TabIndex = 2;
            this.iGroupConfig.Text = "分组(&I)...";
            this.iGroupConfig.UseVisualStyleBackColor = true;
            this.iGroupConfig.Click += new EventHandler(this.iGroupConfig_Click);
            // 
            // FormConfig
            // 
            this.AcceptButton = this.iSave;
            this.AutoScaleDimensions = new SizeF(7F, 17F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Window;
            this.CancelButton = this.iCancel;
            this.ClientSize = new Size(657, 282);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.labelConcurrent);
            this.Controls.Add(this.textBoxConcurrent);
            this.Controls.Add(this.labelPort);
            this.Controls.Add(this.textBoxPort);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.iDelete);
            this.Controls.Add(this.iGroupConfig);
            this.Controls.Add(this.iModify);
            this.Controls.Add(this.iAdd);
            this.Controls.Add(this.listViewTiles);
            this.DoubleBuffered = true;
            this.Font = new Font("微软雅黑", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.Margin = new Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new Size(576, 309);
            this.Name = "FormConfig";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Show;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "服务配置";
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
