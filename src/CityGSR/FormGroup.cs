/*
 * Edits how services are split into named groups, working on a ServerConfig passed in by the
 * caller. ReadConfig turns the comma-separated Groups string into top-level tree nodes. It files
 * each DomainConfig under the group whose name matches its Group, or into the right-hand list when
 * no name matches. Drag and drop moves services between groups and the list: a text token marks
 * which control the drag came from, and the tree's SelectedNode carries the dragged or target node
 * between events. WriteConfig, run by OK, writes tree and list back into the same DomainConfig
 * objects and the Groups string.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using City.Server;
using CityGSR.Properties;

namespace CityGSR
{
    /// <summary>
    /// Modal dialog whose caller reads DialogResult, which OK and Cancel set; only OK writes the
    /// view edits back, while the clear button changes serverConfig at once.
    /// </summary>
    public class FormGroup : Form
    {
        /// <summary>
        ///     服务集合
        /// </summary>
        private ServerConfig serverConfig;

        private IContainer components;
        private Label label1;
        private TreeView treeViewGroups;
        private Label label2;
        private Label label3;
        private Button iOK;
        private Button iCancel;
        private Button iAdd;
        private Button iRemove;
        private Label label4;
        private Button iClear;
        private ListView listViewItems;

        /// <summary>
        ///     构造函数
        /// </summary>
        public FormGroup(ServerConfig serverConfig)
        {
            // Controls must exist before the helpers below touch them and before ReadConfig fills
            // them.
            this.InitializeComponent();

            // Reading Handle inside SetVistaTheme makes WinForms create the native window if it
            // does not exist yet, so the theme can be applied here in the constructor.
            FormGroup.SetDoubleBuffered(this.treeViewGroups);
            FormGroup.SetVistaTheme(this.treeViewGroups);
            FormGroup.SetDoubleBuffered(this.listViewItems);
            FormGroup.SetVistaTheme(this.listViewItems);

            // The config is kept, not copied; ReadConfig puts its own DomainConfig objects into
            // node and item Tags, so later edits change the caller's objects.
            this.serverConfig = serverConfig;
            this.ReadConfig();
        }

        /// <summary>
        /// Win32 call that sets the visual style used to draw a window; the caller below ignores
        /// its return value.
        /// </summary>
        [DllImport("uxtheme.dll", CharSet = CharSet.Auto)]
        public extern static int SetWindowTheme(IntPtr hWnd,
            string subAppName,
            string subIdList);

        /// <summary>
        /// The "Explorer" theme name gives tree and list views the look of the shell's own views;
        /// null leaves the id list unset.
        /// </summary>
        public static void SetVistaTheme(Control control)
        {
            FormGroup.SetWindowTheme(control.Handle, "Explorer", null);
        }

        /// <summary>
        /// DoubleBuffered is protected on Control, so it is set through reflection on the
        /// non-public instance property.
        /// </summary>
        public static void SetDoubleBuffered(Control control)
        {
            // enable double buffering to prevent flicker
            typeof(Control).InvokeMember("DoubleBuffered", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.SetProperty, null, control, new object[] { true });
        }

        /// <summary>
        ///     读取配置
        /// </summary>
        public void ReadConfig()
        {
            // 清除分组
            this.treeViewGroups.Nodes.Clear();
            this.listViewItems.Items.Clear();

            // 添加分组
            var groups = serverConfig.Groups.Split(',');
            // Splitting "A,,B" yields "A", "" and "B"; blank pieces are skipped, so empty or
            // doubled commas make no nodes. Duplicate names are not filtered and each becomes its
            // own node.
            foreach (var group in groups)
            {
                if (string.IsNullOrWhiteSpace(group))
                {
                    continue;
                }

                treeViewGroups.Nodes.Add(group);
            }

            // 添加服务
            foreach (var item in serverConfig.DomainConfigs)
            {
                // Group names match ignoring case, and the first matching node wins, so a service
                // with Group "a" lands under a node named "A".
                TreeNode group = null;
                foreach (TreeNode node in treeViewGroups.Nodes)
                {
                    if (string.Compare(node.Text, item.Group, true) != 0)
                    {
                        continue;
                    }

                    group = node;
                    break;
                }

                // A service whose Group is empty or names no existing node goes to the ungrouped
                // list instead.
                if (group == null)
                {
                    var listViewItem = this.listViewItems.Items.Add(item.Name);
                    listViewItem.Tag = item;
                    continue;
                }

                var treeViewNode = group.Nodes.Add(item.Name);
                treeViewNode.Tag = item;
            }
            // 展开服务节点
            this.treeViewGroups.ExpandAll();
        }

        /// <summary>
        ///     写入配置
        /// </summary>
        public void WriteConfig()
        {
            // 清除分组
            foreach (ListViewItem node in this.listViewItems.Items)
            {
                // List items hold the same DomainConfig objects placed there by ReadConfig or the
                // drag handlers, so clearing Group here marks the real config ungrouped.
                var config = node.Tag as DomainConfig;
                config.Group = string.Empty;
            }

            // 添加服务
            var groups = string.Empty;
            // Group order in the tree becomes the order in Groups, and each child service takes
            // its group's current label, so renames made in the tree reach the configs here.
            foreach (TreeNode node in treeViewGroups.Nodes)
            {
                groups += node.Text + ",";
                foreach (TreeNode subNode in node.Nodes)
                {
                    var config = subNode.Tag as DomainConfig;
                    config.Group = node.Text;
                }
            }
            // Nodes "A" and "B" build "A,B,", which is trimmed to "A,B"; with no nodes the result
            // is empty.
            serverConfig.Groups = groups.TrimEnd(',');
        }

        /// <summary>
        ///     点击确定按钮
        /// </summary>
        private void iOK_Click(object sender, EventArgs e)
        {
            // 写入配置
            this.WriteConfig();

            // Setting DialogResult closes the modal form; the write runs first so the caller sees
            // the updated config when it gets OK.
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        ///     点击取消按钮
        /// </summary>
        private void iCancel_Click(object sender, EventArgs e)
        {
            // Nothing is written back, so tree and list edits are dropped; a clear done earlier
            // has already changed serverConfig and stays.
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        ///     增加分组
        /// </summary>
        private void iAdd_Click(object sender, EventArgs e)
        {
            // Finds the first unused default name: with "分组1" and "分组2" present, the loop tries 1,
            // then 2, and settles on "分组3". The comparison here is case-sensitive.
            var groupIndex = 1;
            var groupName = "分组" + groupIndex;
            while (true)
            {
                var nameFound = false;
                foreach (TreeNode node in treeViewGroups.Nodes)
                {
                    if (string.Compare(node.Text, groupName) != 0)
                    {
                        continue;
                    }

                    nameFound = true;
                    break;
                }

                if (!nameFound)
                {
                    break;
                }

                groupIndex++;
                groupName = "分组" + groupIndex;
            }

            // The new node is selected and put into label edit at once, so the label-edit handlers
            // check whatever name the user types.
            treeViewGroups.SelectedNode = treeViewGroups.Nodes.Add(groupName);
            treeViewGroups.SelectedNode.BeginEdit();
        }

        /// <summary>
        ///     移除分组
        /// </summary>
        private void iRemove_Click(object sender, EventArgs e)
        {
            if (this.treeViewGroups.SelectedNode == null)
            {
                return;
            }

            // When a service node is selected, the removal applies to the group that holds it.
            if (this.treeViewGroups.SelectedNode.Level > 0)
            {
                this.treeViewGroups.SelectedNode = this.treeViewGroups.SelectedNode.Parent;
            }

            // Confirmation is asked only when the group still holds services; an empty group is
            // removed without a prompt.
            if (this.treeViewGroups.SelectedNode.Nodes.Count > 0)
            {
                if (MessageBox.Show(this, string.Format("删除该分组后，组内服务将移至右侧，是否继续？"), "删除分组", MessageBoxButtons.YesNo) != DialogResult.Yes)
                {
                    return;
                }
            }

            // Services are copied to the ungrouped list before the group node goes, because
            // removing the node takes its children out of the tree.
            foreach (TreeNode node in this.treeViewGroups.SelectedNode.Nodes)
            {
                var config = node.Tag as DomainConfig;
                var listViewItem = this.listViewItems.Items.Add(config.Name);
                listViewItem.Tag = config;
            }

            this.treeViewGroups.SelectedNode.Remove();
        }

        private void treeViewGroups_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            // Only group nodes at level 0 can be renamed; service names come from their configs
            // and stay fixed.
            if (e.Node.Level > 0)
            {
                e.CancelEdit = true;
            }
        }

        private void treeViewGroups_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            if (e.Node.Level > 0)
            {
                e.CancelEdit = true;
                return;
            }

            // 分组名以逗号分隔保存, 不能为空或含有逗号
            if (e.Label != null && (string.IsNullOrWhiteSpace(e.Label) || e.Label.Contains(",")))
            {
                // Label is null when the edit ends without new text, and such an edit passes this
                // check unchanged.
                e.CancelEdit = true;
                return;
            }

            // Rejects a name equal, ignoring case, to any other group, matching the
            // case-insensitive lookup in ReadConfig; the edited node itself is skipped, so
            // re-entering its own name is allowed.
            foreach (TreeNode node in treeViewGroups.Nodes)
            {
                if (node == e.Node)
                {
                    continue;
                }

                if (string.Compare(node.Text, e.Label, true) != 0)
                {
                    continue;
                }

                e.CancelEdit = true;
                break;
            }
        }

        private void treeViewGroups_DragOver(object sender, DragEventArgs e)
        {
            // Starts as no drop, so every early return below shows the no-drop cursor.
            e.Effect = DragDropEffects.None;

            // Check to see if there is text data format
            if (!e.Data.GetDataPresent(DataFormats.Text))
            {
                return;
            }

            // Check mouse position
            var pt = treeViewGroups.PointToClient(new Point(e.X, e.Y));
            var hti = treeViewGroups.HitTest(pt);
            if (hti.Location > TreeViewHitTestLocations.StateImage)
            {
                return;
            }

            // Check if mouse is over an item
            if (hti == null || ((hti.Location & (TreeViewHitTestLocations.Image | TreeViewHitTestLocations.Label | TreeViewHitTestLocations.RightOfLabel)) == 0))
            {
                return;
            }

            // Check if an item is selected
            var selectedNode = hti.Node;
            if (selectedNode == null)
            {
                return;
            }

            // Hovering over a service counts as hovering over its group, so the target here is a
            // level-0 node.
            if (selectedNode.Level > 0)
            {
                selectedNode = hti.Node.Parent;
            }

            // Set selected item
            treeViewGroups.Select();

            // The dragged text names the source. A list drag selects the hovered group so the drop
            // handler can read it as the target. A tree drag leaves SelectedNode on the dragged
            // service, as set in treeViewGroups_ItemDrag. Any other text keeps the effect None.
            switch (e.Data.GetData(DataFormats.Text).ToString())
            {
                case "_domainMovingFromList_":
                    this.treeViewGroups.SelectedNode = selectedNode;
                    e.Effect = DragDropEffects.Move | DragDropEffects.Scroll;
                    break;

                case "_domainMovingFromTree_":
                    e.Effect = DragDropEffects.Move | DragDropEffects.Scroll;
                    break;
            }
        }

        /// <summary>
        /// Repeats the DragOver hit test to find the target group, then applies the move that the
        /// token names.
        /// </summary>
        private void treeViewGroups_DragDrop(object sender, DragEventArgs e)
        {
            // Check to see if there is text data format
            if (!e.Data.GetDataPresent(DataFormats.Text))
            {
                return;
            }

            // Check mouse position
            var pt = treeViewGroups.PointToClient(new Point(e.X, e.Y));
            var hti = treeViewGroups.HitTest(pt);
            if (hti.Location > TreeViewHitTestLocations.StateImage)
            {
                return;
            }

            // Check if mouse is over an item
            if (hti == null || (hti.Location & (TreeViewHitTestLocations.Image | TreeViewHitTestLocations.Label | TreeViewHitTestLocations.RightOfLabel)) == 0)
            {
                return;
            }

            // Check if an item is selected
            var selectedNode = hti.Node;
            if (selectedNode == null)
            {
                return;
            }

            if (selectedNode.Level > 0)
            {
                selectedNode = hti.Node.Parent;
            }

            // Set selected item
            treeViewGroups.Select();

            switch (e.Data.GetData(DataFormats.Text).ToString())
            {
                case "_domainMovingFromList_":
                    // For list drags SelectedNode is the group chosen while hovering in DragOver.
                    if (this.treeViewGroups.SelectedNode == null)
                    {
                        break;
                    }

                    // 将服务移动到分组中
                    var listViewItemList = new System.Collections.Generic.List<ListViewItem>();
                    // Selected items are gathered first and removed after the loop, because
                    // removing them while enumerating SelectedItems would change the collection
                    // being walked.
                    foreach (ListViewItem listViewItem in this.listViewItems.SelectedItems)
                    {
                        listViewItemList.Add(listViewItem);

                        var config = listViewItem.Tag as DomainConfig;
                        var treeViewItem = this.treeViewGroups.SelectedNode.Nodes.Add(config.Name);
                        treeViewItem.Tag = config;
                    }
                    this.treeViewGroups.SelectedNode.Expand();

                    // 将服务从列表中移除
                    foreach (var listViewItem in listViewItemList)
                    {
                        this.listViewItems.Items.Remove(listViewItem);
                    }
                    break;

                case "_domainMovingFromTree_":
                    // Here SelectedNode is the dragged service, and dropping it onto its own group
                    // does nothing.
                    var treeViewParent = this.treeViewGroups.SelectedNode.Parent;
                    if (selectedNode == treeViewParent)
                    {
                        break;
                    }
                    // The service node is rebuilt under the target group with the same
                    // DomainConfig in its Tag, then selected.
                    var config2 = this.treeViewGroups.SelectedNode.Tag as DomainConfig;
                    this.treeViewGroups.SelectedNode.Remove();
                    var newTreeNode = selectedNode.Nodes.Add(config2.Name);
                    newTreeNode.Tag = config2;
                    this.treeViewGroups.SelectedNode = newTreeNode;
                    break;
            }
        }

        /// <summary>
        /// Only service nodes start a drag, and group nodes return. Selecting the node first is
        /// what lets both drop handlers find it through SelectedNode.
        /// </summary>
        private void treeViewGroups_ItemDrag(object sender, ItemDragEventArgs e)
        {
            var node = e.Item as TreeNode;
            if (node.Level == 0)
            {
                return;
            }

            treeViewGroups.SelectedNode = node;
            treeViewGroups.DoDragDrop("_domainMovingFromTree_", DragDropEffects.Move);
        }

        /// <summary>
        /// A drag starts only when at least one item is selected; the items themselves are read
        /// from SelectedItems at drop time, not carried in the drag data.
        /// </summary>
        private void listViewItems_ItemDrag(object sender, ItemDragEventArgs e)
        {
            if (this.listViewItems.SelectedIndices.Count < 1)
            {
                return;
            }

            listViewItems.DoDragDrop("_domainMovingFromList_", DragDropEffects.Move);
        }

        /// <summary>
        /// The list accepts only tree drags of a service node, checked through the tree's
        /// SelectedNode rather than the drag data.
        /// </summary>
        private void listViewItems_DragOver(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.None;

            // Check to see if there is text data format
            if (!e.Data.GetDataPresent(DataFormats.Text))
            {
                return;
            }
            if (e.Data.GetData(DataFormats.Text).ToString() != "_domainMovingFromTree_")
            {
                return;
            }

            // Check if an item is selected
            if (this.treeViewGroups.SelectedNode == null)
            {
                return;
            }

            if (this.treeViewGroups.SelectedNode.Level == 0)
            {
                return;
            }

            e.Effect = DragDropEffects.Move;
        }

        private void listViewItems_DragDrop(object sender, DragEventArgs e)
        {
            // Check to see if there is text data format
            if (!e.Data.GetDataPresent(DataFormats.Text))
            {
                return;
            }

            if (e.Data.GetData(DataFormats.Text).ToString() != "_domainMovingFromTree_")
            {
                return;
            }

            // Check if an item is selected
            if (this.treeViewGroups.SelectedNode == null)
            {
                return;
            }
            if (this.treeViewGroups.SelectedNode.Level == 0)
            {
                return;
            }

            // 将服务移动到列表中
            var config = this.treeViewGroups.SelectedNode.Tag as DomainConfig;
            // The node leaves its group and is re-added as a list item holding the same
            // DomainConfig; selecting only the new item shows where it landed.
            this.treeViewGroups.SelectedNode.Remove();
            var listViewItem = this.listViewItems.Items.Add(config.Name);
            listViewItem.Tag = config;
            this.listViewItems.SelectedIndices.Clear();
            this.listViewItems.SelectedIndices.Add(listViewItem.Index);
        }

        /// <summary>
        ///     清除分组
        /// </summary>
        private void iClear_Click(object sender, EventArgs e)
        {
            // This edits serverConfig directly rather than the views, so it takes effect even if
            // the dialog is cancelled afterwards. ReadConfig then rebuilds both views from the
            // cleared data, leaving the tree empty and every service in the list.
            serverConfig.Groups = string.Empty;
            foreach (var item in serverConfig.DomainConfigs)
            {
                item.Group = string.Empty;
            }
            ReadConfig();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the controls and attaches the handlers. The tree allows label edits and drops,
        /// and the list shows names only, in List view, and also accepts drops.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.treeViewGroups = new TreeView();
            this.label2 = new Label();
            this.label3 = new Label();
            this.iOK = new Button();
            this.iCancel = new Button();
            this.iAdd = new Button();
            this.iRemove = new Button();
            this.label4 = new Label();
            this.iClear = new Button();
            this.listViewItems = new ListView();
            this.SuspendLayout();
            //
            // label1
            //
            this.label1.BackColor = SystemColors.Info;
            this.label1.BorderStyle = BorderStyle.FixedSingle;
            this.label1.Location = new Point(14, 13);
            this.label1.Name = "label1";
            this.label1.Padding = new Padding(3, 4, 3, 4);
            this.label1.Size = new Size(511, 46);
            this.label1.TabIndex = 0;
            this.label1.Text = "服务分组用于多份 GIS 数据集中配置与发布，每组服务都可看作是一个独立的 GIS 服务器，服务线程总数＝配置数×分组数，因此请确保服务器有足够的内存以支撑多组服务同时运行。";
            //
            // treeViewGroups
            //
            this.treeViewGroups.AllowDrop = true;
            this.treeViewGroups.FullRowSelect = true;
            this.treeViewGroups.HideSelection = false;
            this.treeViewGroups.LabelEdit = true;
            this.treeViewGroups.Location = new Point(14, 102);
            this.treeViewGroups.Margin = new Padding(3, 4, 3, 4);
            this.treeViewGroups.Name = "treeViewGroups";
            this.treeViewGroups.ShowRootLines = false;
            this.treeViewGroups.Size = new Size(238, 241);
            this.treeViewGroups.TabIndex = 1;
            this.treeViewGroups.BeforeLabelEdit += new NodeLabelEditEventHandler(this.treeViewGroups_BeforeLabelEdit);
            this.treeViewGroups.AfterLabelEdit += new NodeLabelEditEventHandler(this.treeViewGroups_AfterLabelEdit);
            this.treeViewGroups.ItemDrag += new ItemDragEventHandler(this.treeViewGroups_ItemDrag);
            this.treeViewGroups.DragDrop += new DragEventHandler(this.treeViewGroups_DragDrop);
            this.treeViewGroups.DragOver += new DragEventHandler(this.treeViewGroups_DragOver);
            //
            // label2
            //
            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 81);
            this.label2.Name = "label2";
            this.label2.Size = new Size(68, 17);
            this.label2.TabIndex = 2;
            this.label2.Text = "服务分组：";
            //
            // label3
            //
            this.label3.AutoSize = true;
            this.label3.Location = new Point(258, 193);
            this.label3.Name = "label3";
            this.label3.Size = new Size(68, 51);
            this.label3.TabIndex = 2;
            this.label3.Text = "<-\r\n用鼠标拖拽\r\n->";
            this.label3.TextAlign = ContentAlignment.MiddleCenter;
            //
            // iOK
            //
            this.iOK.Location = new Point(371, 367);
            this.iOK.Margin = new Padding(3, 4, 3, 4);
            this.iOK.Name = "iOK";
            this.iOK.Size = new Size(74, 23);
            this.iOK.TabIndex = 4;
            this.iOK.Text = "确定";
            this.iOK.UseVisualStyleBackColor = true;
            this.iOK.Click += new EventHandler(this.iOK_Click);
            //
            // iCancel
            //
            this.iCancel.Location = new Point(451, 367);
            this.iCancel.Margin = new Padding(3, 4, 3, 4);
            this.iCancel.Name = "iCancel";
            this.iCancel.Size = new Size(74, 23);
            this.iCancel.TabIndex = 4;
            this.iCancel.Text = "取消";
            this.iCancel.UseVisualStyleBackColor = true;
            this.iCancel.Click += new EventHandler(this.iCancel_Click);
            //
            // iAdd
            //
            this.iAdd.Location = new Point(261, 102);
            this.iAdd.Margin = new Padding(3, 4, 3, 4);
            this.iAdd.Name = "iAdd";
            this.iAdd.Size = new Size(26, 26);
            this.iAdd.TabIndex = 5;
            this.iAdd.Text = "+";
            this.iAdd.UseVisualStyleBackColor = true;
            this.iAdd.Click += new EventHandler(this.iAdd_Click);
            //
            // iRemove
            //
            this.iRemove.Location = new Point(261, 136);
            this.iRemove.Margin = new Padding(3, 4, 3, 4);
            this.iRemove.Name = "iRemove";
            this.iRemove.Size = new Size(26, 26);
            this.iRemove.TabIndex = 5;
            this.iRemove.Text = "-";
            this.iRemove.UseVisualStyleBackColor = true;
            this.iRemove.Click += new EventHandler(this.iRemove_Click);
            //
            // label4
            //
            this.label4.AutoSize = true;
            this.label4.Location = new Point(329, 81);
            this.label4.Name = "label4";
            this.label4.Size = new Size(56, 17);
            this.label4.TabIndex = 2;
            this.label4.Text = "未分组：";
            //
            // iClear
            //
            this.iClear.Location = new Point(12, 367);
            this.iClear.Name = "iClear";
            this.iClear.Size = new Size(90, 23);
            this.iClear.TabIndex = 6;
            this.iClear.Text = "清除分组";
            this.iClear.UseVisualStyleBackColor = true;
            this.iClear.Click += new EventHandler(this.iClear_Click);
            //
            // listViewItems
            //
            this.listViewItems.AllowDrop = true;
            this.listViewItems.FullRowSelect = true;
            this.listViewItems.Location = new Point(332, 102);
            this.listViewItems.Name = "listViewItems";
            this.listViewItems.Size = new Size(193, 241);
            this.listViewItems.TabIndex = 7;
            this.listViewItems.UseCompatibleStateImageBehavior = false;
            this.listViewItems.View = View.List;
            this.listViewItems.ItemDrag += new ItemDragEventHandler(this.listViewItems_ItemDrag);
            this.listViewItems.DragDrop += new DragEventHandler(this.listViewItems_DragDrop);
            this.listViewItems.DragOver += new DragEventHandler(this.listViewItems_DragOver);
            //
            // FormGroup
            //
            this.AutoScaleDimensions = new SizeF(7F, 17F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(537, 403);
            this.Controls.Add(this.listViewItems);
            this.Controls.Add(this.iClear);
            this.Controls.Add(this.iRemove);
            this.Controls.Add(this.iAdd);
            this.Controls.Add(this.iCancel);
            this.Controls.Add(this.iOK);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.treeViewGroups);
            this.Controls.Add(this.label1);
            this.DoubleBuffered = true;
            this.Font = new Font("微软雅黑", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Margin = new Padding(3, 4, 3, 4);
            this.Name = "FormGroup";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "服务分组";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
