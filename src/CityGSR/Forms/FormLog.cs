/*
 * Shows a searchable, sortable view of one day's request log, read from a SQLite log database.
 * Refresh arms a one-shot timer, and TimerRefresh runs the query on a thread-pool thread,
 * marshalling every control read and write through Invoke. The query reads the filter controls,
 * refills the three filter combo boxes with the day's distinct values, then collects the matching
 * row IDs in the chosen sort order. Those IDs go into the list view's Tag, and the open connection
 * moves into _connectionForVirtualList; RetrieveVirtualItem and the double-click handler fetch
 * single rows by ID over that connection. Column clicks change the sort and query again, and the
 * bottom labels show the log folder's size and the drive's free space.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace CityGSR
{
    public class FormLog : Form
    {    
        /// <summary>
        /// Used to check IsLogDelivering before a query and to hold the single FormSimulate opened
        /// on double-click; the double-click handler also copes with it being null.
        /// </summary>
        readonly FormMain _formMain;
        /// <summary>
        /// Fires TimerRefresh once per Refresh call on a thread-pool thread, so that callback must
        /// reach controls only through Invoke.
        /// </summary>
        readonly System.Threading.Timer _timerRefresh;
        /// <summary>
        /// Set while a query runs, so a timer tick arriving meanwhile returns at once instead of
        /// starting a second query; it is cleared on success and on error.
        /// </summary>
        volatile bool _isRefreshing;
        /// <summary>
        /// Owned by the current list contents: it is replaced after each successful query and
        /// disposed when the form closes. Row lookups depend on it matching the IDs held in
        /// listViewLog.Tag.
        /// </summary>
        SQLiteConnection _connectionForVirtualList;

        [DllImport("uxtheme.dll", CharSet = CharSet.Auto)]
        public extern static int SetWindowTheme(IntPtr hWnd,
           string subAppName, string subIdList);
        
        /// <summary>
        /// The single-argument Timer constructor leaves the timer stopped, so nothing is queried
        /// until Refresh calls Change.
        /// </summary>
        public FormLog(FormMain formMain)
        {
            _formMain = formMain;
            _timerRefresh = new System.Threading.Timer(TimerRefresh);
            InitializeComponent();

            // Both helpers touch control.Handle or window styles, so they must run after
            // InitializeComponent has created the list view.
            SetDoubleBuffered(listViewLog);
            SetVistaTheme(listViewLog);
        }

        /// <summary>
        /// Gives the control the Explorer visual style through uxtheme; a null sub-ID list applies
        /// the app name alone.
        /// </summary>
        public static void SetVistaTheme(Control control)
        {
            SetWindowTheme(control.Handle, "Explorer", null);
        }

        /// <summary>
        /// DoubleBuffered is a protected property, so it is set by reflection to cut flicker while
        /// the virtual list repaints.
        /// </summary>
        public static void SetDoubleBuffered(Control control)
        {
            typeof(Control).InvokeMember("DoubleBuffered",
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.SetProperty,
            null, control, new object[] { true });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                // The timer is disposed only on the managed dispose path, together with the
                // designer components.
                _timerRefresh.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        private IContainer components = null;
        private ListView listViewLog;
        private ColumnHeader columnTime;
        private ColumnHeader columnData;
        private ColumnHeader columnCode;
        private ColumnHeader columnSession;
        private ColumnHeader columnCost;
        private ColumnHeader columnResponse;
        private DateTimePicker dateTimePicker;
        private Label label1;
        private Label label2;
        private ComboBox comboBoxData;
        private Label label3;
        private ComboBox comboBoxCode;
        private Button iRefresh;
        private Button iClose;
        private ColumnHeader columnResponseLength;
        private ProgressBar progressBar;
        private Label labelLoading;
        private Label label4;
        private ComboBox comboBoxResult;
        private Label label5;
        private LinkLabel iClear;
        private Label labelCost;
        private Label label7;
        private Label labelLeft;

        private void InitializeComponent()
        {
            this.listViewLog = new ListView();
            this.columnTime = new ColumnHeader();
            this.columnData = new ColumnHeader();
            this.columnCode = new ColumnHeader();
            this.columnSession = new ColumnHeader();
            this.columnCost = new ColumnHeader();
            this.columnResponse = new ColumnHeader();
            this.columnResponseLength = new ColumnHeader();
            this.dateTimePicker = new DateTimePicker();
            this.label1 = new Label();
            this.label2 = new Label();
            this.comboBoxData = new ComboBox();
            this.label3 = new Label();
            this.comboBoxCode = new ComboBox();
            this.iRefresh = new Button();
            this.iClose = new Button();
            this.progressBar = new ProgressBar();
            this.labelLoading = new Label();
            this.label4 = new Label();
            this.comboBoxResult = new ComboBox();
            this.label5 = new Label();
            this.iClear = new LinkLabel();
            this.labelCost = new Label();
            this.label7 = new Label();
            this.labelLeft = new Label();
            this.SuspendLayout();
            // 
            // listViewLog
            // 
            this.listViewLog.AllowColumnReorder = true;
            this.listViewLog.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.listViewLog.BorderStyle = BorderStyle.FixedSingle;
            this.listViewLog.Columns.AddRange(new ColumnHeader[] {
                this.columnTime,
                this.columnData,
                this.columnCode,
                this.columnSession,
                this.columnCost,
                this.columnResponse,
                this.columnResponseLength});
            this.listViewLog.FullRowSelect = true;
            this.listViewLog.GridLines = true;
            this.listViewLog.HideSelection = false;
            this.listViewLog.Location = new Point(12, 41);
            this.listViewLog.Name = "listViewLog";
            this.listViewLog.Size = new Size(889, 349);
            this.listViewLog.TabIndex = 9;
            this.listViewLog.UseCompatibleStateImageBehavior = false;
            this.listViewLog.View = View.Details;
            this.listViewLog.ColumnClick += new ColumnClickEventHandler(this.listViewLog_ColumnClick);
            this.listViewLog.RetrieveVirtualItem += new RetrieveVirtualItemEventHandler(this.listViewLog_RetrieveVirtualItem);
            this.listViewLog.DoubleClick += new EventHandler(this.listViewLog_DoubleClick);
            // 
            // columnTime
            // 
            this.columnTime.Text = "请求时间";
            this.columnTime.Width = 130;
            // 
            // columnData
            // 
            this.columnData.Text = "数据名称";
            this.columnData.Width = 97;
            // 
            // columnCode
            // 
            this.columnCode.Text = "请求码";
            this.columnCode.Width = 300;
            // 
            // columnSession
            // 
            this.columnSession.Text = "线程";
            // 
            // columnCost
            // 
            this.columnCost.Text = "耗时 (ms)";
            this.columnCost.Width = 82;
            // 
            // columnResponse
            // 
            this.columnResponse.Text = "返回值";
            // 
            // columnResponseLength
            // 
            this.columnResponseLength.Text = "返回字节";
            this.columnResponseLength.Width = 105;
            // 
            // dateTimePicker
            // 
            this.dateTimePicker.Location = new Point(59, 12);
            this.dateTimePicker.Name = "dateTimePicker";
            this.dateTimePicker.Size = new Size(118, 21);
            this.dateTimePicker.TabIndex = 1;
            this.dateTimePicker.ValueChanged += new EventHandler(this.dateTimePicker_ValueChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 16);
            this.label1.Name = "label1";
            this.label1.Size = new Size(41, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "日期：";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(183, 16);
            this.label2.Name = "label2";
            this.label2.Size = new Size(65, 12);
            this.label2.TabIndex = 2;
            this.label2.Text = "数据名称：";
            // 
            // comboBoxData
            // 
            this.comboBoxData.FormattingEnabled = true;
            this.comboBoxData.Location = new Point(254, 12);
            this.comboBoxData.Name = "comboBoxData";
            this.comboBoxData.Size = new Size(121, 20);
            this.comboBoxData.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(381, 16);
            this.label3.Name = "label3";
            this.label3.Size = new Size(53, 12);
            this.label3.TabIndex = 4;
            this.label3.Text = "请求码：";
            // 
            // comboBoxCode
            // 
            this.comboBoxCode.FormattingEnabled = true;
            this.comboBoxCode.Location = new Point(440, 12);
            this.comboBoxCode.Name = "comboBoxCode";
            this.comboBoxCode.Size = new Size(204, 20);
            this.comboBoxCode.TabIndex = 5;
            // 
            // iRefresh
            // 
            this.iRefresh.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.iRefresh.Location = new Point(811, 10);
            this.iRefresh.Name = "iRefresh";
            this.iRefresh.Size = new Size(90, 23);
            this.iRefresh.TabIndex = 8;
            this.iRefresh.Text = "查询(&R)";
            this.iRefresh.UseVisualStyleBackColor = true;
            this.iRefresh.Click += new EventHandler(this.iRefresh_Click);
            // 
            // iClose
            // 
            this.iClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.iClose.DialogResult = DialogResult.Cancel;
            this.iClose.Location = new Point(811, 412);
            this.iClose.Name = "iClose";
            this.iClose.Size = new Size(90, 23);
            this.iClose.TabIndex = 17;
            this.iClose.Text = "关闭(&C)";
            this.iClose.UseVisualStyleBackColor = true;
            this.iClose.Click += new EventHandler(this.iClose_Click);
            // 
            // progressBar
            // 
            this.progressBar.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.progressBar.Location = new Point(12, 396);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new Size(889, 10);
            this.progressBar.TabIndex = 10;
            // 
            // labelLoading
            // 
            this.labelLoading.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.labelLoading.Location = new Point(317, 412);
            this.labelLoading.Name = "labelLoading";
            this.labelLoading.Size = new Size(279, 23);
            this.labelLoading.TabIndex = 16;
            this.labelLoading.Text = "正在查询...";
            this.labelLoading.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(650, 16);
            this.label4.Name = "label4";
            this.label4.Size = new Size(53, 12);
            this.label4.TabIndex = 6;
            this.label4.Text = "返回值：";
            // 
            // comboBoxResult
            // 
            this.comboBoxResult.FormattingEnabled = true;
            this.comboBoxResult.Location = new Point(709, 12);
            this.comboBoxResult.Name = "comboBoxResult";
            this.comboBoxResult.Size = new Size(70, 20);
            this.comboBoxResult.TabIndex = 7;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new Point(10, 412);
            this.label5.Name = "label5";
            this.label5.Size = new Size(89, 12);
            this.label5.TabIndex = 11;
            this.label5.Text = "占用磁盘空间：";
            // 
            // iClear
            // 
            this.iClear.AutoSize = true;
            this.iClear.Location = new Point(183, 412);
            this.iClear.Name = "iClear";
            this.iClear.Size = new Size(53, 12);
            this.iClear.TabIndex = 15;
            this.iClear.TabStop = true;
            this.iClear.Text = "清理日志";
            this.iClear.LinkClicked += new LinkLabelLinkClickedEventHandler(this.iClear_LinkClicked);
            // 
            // labelCost
            // 
            this.labelCost.AutoSize = true;
            this.labelCost.Font = new Font("宋体", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(134)));
            this.labelCost.ForeColor = Color.DarkRed;
            this.labelCost.Location = new Point(102, 412);
            this.labelCost.Name = "labelCost";
            this.labelCost.Size = new Size(78, 12);
            this.labelCost.TabIndex = 12;
            this.labelCost.Text = "正在估算...";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new Point(10, 426);
            this.label7.Name = "label7";
            this.label7.Size = new Size(89, 12);
            this.label7.TabIndex = 13;
            this.label7.Text = "磁盘剩余空间：";
            // 
            // labelLeft
            // 
            this.labelLeft.AutoSize = true;
            this.labelLeft.Font = new Font("宋体", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(134)));
            this.labelLeft.ForeColor = Color.DarkBlue;
            this.labelLeft.Location = new Point(102, 426);
            this.labelLeft.Name = "labelLeft";
            this.labelLeft.Size = new Size(78, 12);
            this.labelLeft.TabIndex = 14;
            this.labelLeft.Text = "正在估算...";
            // 
            // FormLog
            // 
            this.AcceptButton = this.iRefresh;
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.iClose;
            this.ClientSize = new Size(913, 447);
            this.Controls.Add(this.iClear);
            this.Controls.Add(this.labelLeft);
            this.Controls.Add(this.labelCost);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.labelLoading);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.iClose);
            this.Controls.Add(this.iRefresh);
            this.Controls.Add(this.comboBoxCode);
            this.Controls.Add(this.comboBoxResult);
            this.Controls.Add(this.comboBoxData);
            this.Controls.Add(this.listViewLog);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.dateTimePicker);
            this.MinimumSize = new Size(692, 252);
            this.Name = "FormLog";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "日志查看器";
            this.FormClosed += new FormClosedEventHandler(this.FormLog_FormClosed);
            this.Load += new EventHandler(this.FormLog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// <summary>
        /// Values above 1 GiB show in GB and all others in MB, with the culture's N format of two
        /// decimals. For example, 1610612736 bytes shows as "1.50 GB", and exactly 1073741824 bytes
        /// is not above the limit, so it shows as "1,024.00 MB".
        /// </summary>
        private string FormatSize(long byteSize)
        {
            if (byteSize > 1024 * 1024 * 1024L)
                return string.Format("{0:N} GB", byteSize / (1024.0 * 1024 * 1024));
            return string.Format("{0:N} MB", byteSize / (1024.0 * 1024));
        }

        private void FormLog_Load(object sender, EventArgs e)
        {
            Refresh(0);
        }

        /// <summary>
        /// Change(delay, Infinite) schedules a single run, and calling it again before it fires
        /// moves the run. The disk figures, by contrast, are computed right away on the calling UI
        /// thread.
        /// </summary>
        private void Refresh(int millisecondsDelay)
        {
            _timerRefresh.Change(millisecondsDelay, Timeout.Infinite);

            CalcCost();
            CalcFreeSpace();
        }

        private void TimerRefresh(object state)
        {
            SQLiteConnection connection = null;
            try
            {
                if (_isRefreshing)
                    return;
                
                // While the main form is delivering logs, the query is refused with a message and
                // the flag is never set, so a later Refresh can try again.
                if (_formMain.IsLogDelivering)
                {
                    this.Invoke(new Action(() =>
                    {
                        MessageBox.Show(this, "后台正在进行日志交割，请稍候几分钟再查询。", "日志查询失败");
                        return;
                    }));                    
                    return;
                }
                _isRefreshing = true;

                DateTime selectedDate = DateTime.Now;
                string mapName = null;
                string requestCode = null;
                string resultValue = null;
                // The filter values are copied on the UI thread before any database work, so edits
                // made during the query do not affect this run.
                this.Invoke(new Action(() =>
                {
                    selectedDate = dateTimePicker.Value;
                    mapName = comboBoxData.Text;
                    requestCode = comboBoxCode.Text;
                    resultValue = comboBoxResult.Text;
                }));

                // The range is half-open, from midnight of the selected day up to the next
                // midnight. A value of 14:30 on any day covers 00:00 of that day up to, but not
                // including, 00:00 of the following day.
                DateTime startDate = selectedDate.Date;
                DateTime endDate = (selectedDate + TimeSpan.FromDays(1)).Date;

                // A connection is opened for the selected date; if it is never handed to the list,
                // the finally block disposes it.
                connection = City.Server.LogManager.OpenHistoryConnection(selectedDate);
                
                // 生成SQL WHERE子句
                string where = string.Format("请求时间>={0} AND 请求时间<{1}", startDate.Ticks, endDate.Ticks);

                // 计算记录数
                int count; int i = 0;
                // The count covers the whole day without the combo filters. It sizes the ID list
                // and scales the progress bar, so with filters the bar stops short of full until
                // the final step sets it to 1000.
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    command.CommandText = string.Format("SELECT COUNT(ID) FROM MAIN WHERE {0} ORDER BY MAIN.请求时间 DESC", where);
                    count = Convert.ToInt32(command.ExecuteScalar());
                }

                // Progress is tracked in thousandths to match the bar's 0–1000 range.
                int currentPermill = 0, previousPermill = 0;
                this.Invoke(new Action(() =>
                {
                    progressBar.Minimum = 0;
                    progressBar.Maximum = 1000;
                    progressBar.Value = 0;
                    labelLoading.Text = "正在查询...";
                }));

                // Each combo box is refilled from the whole day's distinct values, not from the
                // filtered rows.
                this.Invoke(new Action(() =>
                {
                    comboBoxData.Items.Clear();
                }));
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    command.CommandText = string.Format("SELECT DISTINCT 请求数据 FROM MAIN WHERE {0} ORDER BY 请求数据", where);
                    using (SQLiteDataReader dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // Invoke blocks until the UI thread runs the lambda, so dr[0] is read
                            // while the reader is still on this row.
                            this.Invoke(new Action(() =>
                            {
                                comboBoxData.Items.Add(dr[0]);
                            }));
                        }
                    }
                }

                this.Invoke(new Action(() =>
                {
                    comboBoxCode.Items.Clear();
                }));
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    command.CommandText = string.Format("SELECT DISTINCT 请求指令 FROM MAIN WHERE {0} ORDER BY 请求指令", where);
                    using (SQLiteDataReader dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            this.Invoke(new Action(() =>
                            {
                                comboBoxCode.Items.Add(dr[0]);
                            }));
                        }
                    }
                }

                this.Invoke(new Action(() =>
                {
                    comboBoxResult.Items.Clear();
                }));
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    command.CommandText = string.Format("SELECT DISTINCT 返回结果 FROM MAIN WHERE {0} ORDER BY 返回结果", where);
                    using (SQLiteDataReader dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            this.Invoke(new Action(() =>
                            {
                                comboBoxResult.Items.Add(dr[0]);
                            }));
                        }
                    }
                }

                // Only non-blank filters become conditions, and a blank box means no filter. The
                // same three conditions decide which parameters are added below, so the two sets
                // must stay in step.
                if (!string.IsNullOrWhiteSpace(mapName))
                    where = where + " AND 请求数据 = @mapName";

                if (!string.IsNullOrWhiteSpace(requestCode))
                    where = where + " AND 请求指令 = @requestCode";

                if (!string.IsNullOrWhiteSpace(resultValue))
                    where = where + " AND 返回结果 = @resultValue";

                // 生成SQL排列子句
                string order = string.Format("{0} {1}", sortField, sortOrder);
                
                // 查询日志ID
                using(SQLiteCommand command = connection.CreateCommand())
                {
                    command.CommandText = string.Format("SELECT ID FROM MAIN WHERE {0} ORDER BY {1}", where, order);
                    if (!string.IsNullOrWhiteSpace(mapName))
                        command.Parameters.AddWithValue("@mapName", mapName);
                    if (!string.IsNullOrWhiteSpace(requestCode))
                        command.Parameters.AddWithValue("@requestCode", requestCode);
                    if (!string.IsNullOrWhiteSpace(resultValue))
                        command.Parameters.AddWithValue("@resultValue", resultValue);
                    List<int> logIds = new List<int>(count);
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Stops reading as soon as the window is gone, since the Invoke calls
                            // below would otherwise target a disposed form.
                            if (this.IsDisposed) break;
                            // For example, with count 2000, the first row gives 0 and the third
                            // gives 1, so the UI is updated at most about a thousand times rather
                            // than once per row.
                            currentPermill = (int)(i++ * 1.0 / count * 1000);
                            if (currentPermill != previousPermill)
                            {
                                previousPermill = currentPermill;
                                this.Invoke(new Action(() =>
                                {
                                    progressBar.Value = currentPermill;
                                    labelLoading.Text = string.Format("{0:P}", currentPermill / 1000.0);
                                }));
                            }

                            logIds.Add(Convert.ToInt32(reader[0]));
                        }
                    }
                    
                    if (this.IsDisposed) return;

                    // Handover: the previous list connection is closed and this one takes its
                    // place. Because the field now equals connection, the finally block leaves it
                    // open for the virtual list.
                    this.Invoke(new Action(() =>
                    {
                        if (_connectionForVirtualList != null)
                        {
                            _connectionForVirtualList.Close();
                            _connectionForVirtualList.Dispose();
                        }
                        _connectionForVirtualList = connection;

                        UpdateVirtualIds(logIds);
                        progressBar.Value = 1000;
                        labelLoading.Text = "共 " + logIds.Count + " 条记录";
                    }));
                }
                _isRefreshing = false;
            }
            catch (Exception ex)
            {
                if(!this.IsDisposed)
                    this.Invoke(new Action(() =>
                    {
                        // The message carries the stack trace as well; the flag is reset
                        // afterwards so later refreshes are not blocked.
                        MessageBox.Show(this, ex.Message + ex.StackTrace, "日志查询失败");
                        return;
                    }));

                _isRefreshing = false;
            }
            finally
            {
                // 未交给列表使用的连接 (查询失败或窗口已关闭) 在此关闭
                if (connection != null && connection != _connectionForVirtualList)
                    connection.Dispose();
            }
        }

        /// <summary>
        /// Switches the list to virtual mode, where row i is displayed by looking up ID logIds[i]
        /// from the Tag. Old selections are cleared because their indices referred to the previous
        /// ID list, and the view scrolls back to the first row.
        /// </summary>
        private void UpdateVirtualIds(List<int> logIds)
        {
            listViewLog.VirtualMode = true;
            listViewLog.VirtualListSize = logIds.Count;
            listViewLog.Tag = logIds;

            listViewLog.SelectedIndices.Clear();
            listViewLog.Invalidate();
            if (logIds.Count > 0)
                listViewLog.EnsureVisible(0);
        }

        /// <summary>
        /// Defaults to newest first, matching the first branch of the column-click switch.
        /// </summary>
        string sortField = "请求时间";
        string sortOrder = "DESC";

        private void iRefresh_Click(object sender, EventArgs e)
        {
            Refresh(0);
        }

        private void iClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Runs one query per row the list asks for, adding the subitems in the column order set in
        /// InitializeComponent. On any error the item shows the message in the time column and gets
        /// six blank subitems, so all seven columns still exist.
        /// </summary>
        private void listViewLog_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
        {
            ListViewItem item = new ListViewItem();
            try
            {
                List<int> logIds = (List<int>)listViewLog.Tag;
                
                // Retrieving the logs from database.
                using (SQLiteCommand command = _connectionForVirtualList.CreateCommand())
                {
                    command.CommandText = @"SELECT MAIN.ID, MAIN.请求时间, MAIN.请求数据, MAIN.请求指令, MAIN.处理线程, MAIN.返回耗时, MAIN.返回结果, MAIN.返回字节 " +
                                          "FROM MAIN WHERE MAIN.ID = " + logIds[e.ItemIndex];
                    using (SQLiteDataReader dr = command.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            // Needed so the colour set on the result subitem below is honoured
                            // rather than the item style.
                            item.UseItemStyleForSubItems = false;
                            item.Tag = dr[0];
                            // The request time is stored as a 64-bit DateTime binary value and is
                            // turned back into a DateTime for display.
                            item.Text = DateTime.FromBinary(dr.GetInt64(1)).ToString();
                            item.SubItems.Add(dr[2].ToString());
                            item.SubItems.Add(dr[3].ToString());
                            item.SubItems.Add(dr[4].ToString());
                            item.SubItems.Add(dr[5].ToString());
                            
                            ListViewItem.ListViewSubItem resultItem = item.SubItems.Add(dr[6].ToString());
                            // Results of 失败 are shown in blue and 异常 in red; any other value keeps
                            // the default colour.
                            switch (resultItem.Text)
                            {
                                case "失败":
                                    resultItem.ForeColor = Color.Blue;
                                    break;

                                case "异常":
                                    resultItem.ForeColor = Color.Red;
                                    break;
                            }
                            item.SubItems.Add(dr[7].ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                item.Tag = 0;
                item.Text = ex.Message;
                item.SubItems.AddRange(new string[] { "", "", "", "", "", "" });
            }
            e.Item = item;
        }

        /// <summary>
        /// "DESC" becomes "ASC", and any other value becomes "DESC".
        /// </summary>
        private string ToggleSortOrder(string sortOrder)
        {
            if (sortOrder == "DESC") return "ASC";
            else return "DESC";
        }

        /// <summary>
        /// The header text up to the first space is mapped to a database column; "耗时 (ms)" splits
        /// to "耗时". Clicking the current sort column flips its direction, while a new column starts
        /// DESC for time, cost and byte count and ASC for the text columns. Clicking 耗时 twice, for
        /// example, sorts by 返回耗时 DESC and then ASC. Each click queries again.
        /// </summary>
        private void listViewLog_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            ColumnHeader column = listViewLog.Columns[e.Column];
            string field = column.Text.Split(' ')[0];
            switch (field)
            {
                case "请求时间":
                    if (sortField == "请求时间")
                        sortOrder = ToggleSortOrder(sortOrder);
                    else
                    {
                        sortField = "请求时间";
                        sortOrder = "DESC";
                    }
                    break;

                case "数据名称":
                    if (sortField == "请求数据")
                        sortOrder = ToggleSortOrder(sortOrder);
                    else
                    {
                        sortField = "请求数据";
                        sortOrder = "ASC";
                    }
                    break;

                case "请求码":
                    if (sortField == "请求指令")
                        sortOrder = ToggleSortOrder(sortOrder);
                    else
                    {
                        sortField = "请求指令";
                        sortOrder = "ASC";
                    }
                    break;

                case "线程":
                    if (sortField == "处理线程")
                        sortOrder = ToggleSortOrder(sortOrder);
                    else
                    {
                        sortField = "处理线程";
                        sortOrder = "ASC";
                    }
                    break;

                case "耗时":
                    if (sortField == "返回耗时")
                        sortOrder = ToggleSortOrder(sortOrder);
                    else
                    {
                        sortField = "返回耗时";
                        sortOrder = "DESC";
                    }
                    break;

                case "返回值":
                    if (sortField == "返回结果")
                        sortOrder = ToggleSortOrder(sortOrder);
                    else
                    {
                        sortField = "返回结果";
                        sortOrder = "ASC";
                    }
                    break;

                case "返回字节":
                    if (sortField == "返回字节")
                        sortOrder = ToggleSortOrder(sortOrder);
                    else
                    {
                        sortField = "返回字节";
                        sortOrder = "DESC";
                    }
                    break;
            }

            Refresh(0);
        }
        
        /// <summary>
        /// Uses the first selected row's ID to fetch its request text and exception information
        /// over the list's connection, then opens a simulator preloaded with that request.
        /// </summary>
        private void listViewLog_DoubleClick(object sender, EventArgs e)
        {
            // 查看历史记录的请求文本
            try
            {
                if (listViewLog.SelectedIndices.Count < 1)
                    return;

                int indexSelected = listViewLog.SelectedIndices[0];
                List<int> logIds = (List<int>)listViewLog.Tag;

                // 与列表相同的 (可能是历史日志的) 数据库连接
                SQLiteConnection connection = _connectionForVirtualList;
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    command.CommandText = @"SELECT MAIN.请求文本, MAIN.异常信息 " +
                                          "FROM MAIN WHERE MAIN.ID = " + logIds[indexSelected];
                    using (SQLiteDataReader dr = command.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            string requestText = dr[0].ToString();
                            string exceptionInfo = dr[1].ToString();

                            FormSimulate formSimulator;
                            // With a main form present, any earlier simulator it holds is disposed
                            // and replaced, so the main form keeps at most one.
                            if (_formMain != null)
                            {
                                if (_formMain.FormSimulate != null)
                                {
                                    _formMain.FormSimulate.Dispose();
                                }
                                _formMain.FormSimulate = new FormSimulate();
                                formSimulator = _formMain.FormSimulate;
                            }
                            else
                            {
                                formSimulator = new FormSimulate();
                            }
                            formSimulator.RequestText = requestText;
                            formSimulator.Show(this);

                            // The stored exception is shown only when it is non-blank, and only
                            // after Show, so it appears as a response in the open window.
                            if (!string.IsNullOrWhiteSpace(exceptionInfo))
                            {
                                formSimulator.WriteResponse(
                                    Color.DeepPink,
                                    "历史异常信息：",
                                    exceptionInfo);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "日志查询失败");
            }
        }

        private void dateTimePicker_ValueChanged(object sender, EventArgs e)
        {
            Refresh(0);
        }

        private void FormLog_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Releases the connection the virtual list was reading from; the field is nulled so a
            // later handover skips closing it twice.
            if (_connectionForVirtualList != null)
            {
                _connectionForVirtualList.Close();
                _connectionForVirtualList.Dispose();
                _connectionForVirtualList = null;
            }
        }

        private void iClear_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            FormLogClear formLogClear = new FormLogClear();
            // The log is queried again only when the clear dialog returns OK.
            if (formLogClear.ShowDialog(this) != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            
            Refresh(0);
        }

        #region 统计日志的大小，显示在状态栏

        /// <summary>
        /// Adds the size of every file under path, recursing into subdirectories and threading the
        /// running total through each call. Files or directories that throw while being read are
        /// skipped, and a missing path yields 0.
        /// </summary>
        private long PlusDirSize(string path, long totalSize)
        {
            if (!Directory.Exists(path)) return 0;

            // 累加路径的文件
            foreach (string filename in Directory.GetFiles(path))
            {
                try
                {
                    FileInfo fileInfo = new FileInfo(filename);
                    totalSize += fileInfo.Length;
                }
                catch { }
            }

            // 累加路径的目录
            foreach (string dirname in Directory.GetDirectories(path))
            {
                try
                {
                    totalSize = PlusDirSize(dirname, totalSize);
                }
                catch { }
            }

            return totalSize;
        }

        private void CalcCost()
        {
            // Walks the whole log folder synchronously on the UI thread, so its cost grows with
            // the number of log files.
            labelCost.Text = FormatSize(PlusDirSize(City.Server.LogManager.LogFolder, 0));
        }

        private void CalcFreeSpace()
        {
            // Takes the leading drive letter of the log folder; for example "D:\Logs" gives group
            // "D". The colon is optional in the pattern.
            Match match = Regex.Match(City.Server.LogManager.LogFolder, @"^([a-z]):*", RegexOptions.IgnoreCase);
            if (match.Groups.Count < 2) { labelLeft.Text = "<未知>"; return; }
            try
            {
                // Any failure to resolve the drive or read its free space leaves the label showing
                // "<未知>".
                DriveInfo driveInfo = new DriveInfo(match.Groups[1].Value);
                labelLeft.Text = FormatSize(driveInfo.TotalFreeSpace);
            }
            catch (Exception)
            {
                labelLeft.Text = "<未知>";
            }
        }
        #endregion

    }
}
