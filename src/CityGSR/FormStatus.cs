/*
 * Shows a live table of the server host's sessions and lets the user restart selected sessions,
 * one group or all of them. There is one list row per session, placed under a list group for its
 * session group. The constructor builds the rows through LoadSessions. After that, a 250 ms timer
 * calls timerUpdate_Tick, which either rebuilds everything when the host's session count differs
 * from the row count or refreshes values through UpdateSessions, UpdateGroup and UpdateItem. Each
 * row's Tag holds its session and each group's Tag holds its session group; every restart handler
 * reads sessions back from those Tags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using City.Server;

namespace CityGSR
{
    public partial class FormStatus : Form
    {

        /// <summary>
        /// Windows API call that sets a window's visual style class; SetVistaTheme uses it to give
        /// the list the Explorer style.
        /// </summary>
        [DllImport("uxtheme.dll", CharSet = CharSet.Auto)]
        private extern static int SetWindowTheme(IntPtr hWnd, string subAppName, string subIdList);

        /// <summary>
        /// Supplies groups, sessions, the blocking count and the restart operation; it is set once
        /// in the constructor.
        /// </summary>
        private IMapServerHost _serverHost;

        public FormStatus(IMapServerHost serverHost)
        {
            // Must run first, because the helpers below and LoadSessions use listViewSessions.
            InitializeComponent();

            SetDoubleBuffered(listViewSessions);
            SetVistaTheme(listViewSessions);

            // LoadSessions reads _serverHost, so it is assigned before that call.
            _serverHost = serverHost;
            LoadSessions();
        }

        /// <summary>
        /// Assumes the list is empty, so the timer clears groups, rows and CPU state before calling
        /// it again. Rows start with image 0 and eight empty subitems, so that indexes 1 to 8 exist
        /// for UpdateItem, one for each column after ID.
        /// </summary>
        private void LoadSessions()
        {
            foreach (var group in _serverHost.GetGroups())
            {
                var lvg = listViewSessions.Groups.Add(group.ID.ToString(), "");
                lvg.Tag = group;

                foreach (var sess in group.Sessions)
                {
                    var lvi = listViewSessions.Items.Add(sess.ID.ToString(), 0);
                    // Without this, per-cell colors set in UpdateItem for the description and
                    // exception cells would be ignored.
                    lvi.UseItemStyleForSubItems = false;
                    lvi.SubItems.AddRange(new string[] { "", "", "", "", "", "", "", "" });
                    lvi.Group = lvg;
                    lvi.Tag = sess;
                }
            }

            // With a single group, group headers and the group restart button are both hidden.
            listViewSessions.ShowGroups = listViewSessions.Groups.Count > 1;
            iRestartGroup.Visible = listViewSessions.ShowGroups;

            // The CPU label shows 0 until a per-second update writes it, since UpdateSessions only
            // rewrites it on those calls.
            tsCpu.Text = string.Format(tsCpu.Tag as string, 0);

            UpdateSessions();
        }

        /// <summary>
        /// Refreshes group headers, every row and the status labels. everySecond is true on at most
        /// one call per second; with the 250 ms timer that is about every fourth tick. Duration and
        /// CPU values change only on those calls.
        /// </summary>
        private void UpdateSessions()
        {
            var everySecond = false;
            if (DateTime.Now - _secondMark >= TimeSpan.FromSeconds(1))
            {
                _secondMark = DateTime.Now;
                everySecond = true;
            }

            foreach (ListViewGroup lvg in listViewSessions.Groups)
            {
                UpdateGroup(lvg);
            }

            var totalMem = 0L;
            var freeCount = 0;
            var totalCpu = 0.0;
            foreach (ListViewItem lvi in listViewSessions.Items)
            {
                // If reading a session's diagnostics throws, the row keeps its old values and adds
                // nothing to the totals or the free count.
                var sess = lvi.Tag as IMapSession;
                try
                {
                    var diag = sess.Diag;
                    double cpu;
                    // cpu is 0 except on per-second calls for rows that already have a baseline
                    // sample, so totalCpu is only shown when everySecond is true.
                    UpdateItem(lvi, diag, everySecond, out cpu);
                    totalCpu += cpu;

                    totalMem += diag.Workingset;

                    // A session counts as free only when it is running and not busy.
                    if (diag.State == MapSessionState.Running && diag.IsBusy == false)
                    {
                        ++freeCount;
                    }
                }
                catch
                {
                    // 略过
                }
            }

            tsCount.Text = string.Format(tsCount.Tag as string, freeCount, listViewSessions.Items.Count);
            tsBlock.Text = string.Format(tsBlock.Tag as string, _serverHost.BlockingRequestCount);
            // Bytes become whole MB by integer division; for example, 1,610,612,736 bytes gives
            // 1536, shown with group separators by the N0 format.
            tsMem.Text = string.Format(tsMem.Tag as string, totalMem / 1024 / 1024);

            if (everySecond)
            {
                tsCpu.Text = string.Format(tsCpu.Tag as string, Math.Round(totalCpu));
            }
        }

        /// <summary>
        /// Pairs the last sampled CPU time of a session with a stopwatch that measures wall time
        /// since that sample.
        /// </summary>
        private class CpuSpanWatch
        {
            public TimeSpan Span = TimeSpan.Zero;
            public Stopwatch Watch = new Stopwatch();
        }

        /// <summary>
        /// The state sets the status text and icon, and busy overrides the icon with Red. Subitem
        /// indexes follow the column order: 1 status, 2 description, 3 duration, 4 requests, 5
        /// exceptions, 6 PID, 7 CPU, 8 memory.
        /// </summary>
        private void UpdateItem(ListViewItem lvi, MapSessionDiag diag, bool everySecond, out double cpu)
        {
            cpu = 0;
            switch (diag.State)
            {
                case MapSessionState.Starting:
                    lvi.SubItems[1].Text = "启动中";
                    lvi.ImageKey = "Yellow";
                    break;
                case MapSessionState.Stoping:
                    lvi.SubItems[1].Text = "关闭中";
                    lvi.ImageKey = "Yellow";
                    break;
                case MapSessionState.Stoped:
                    lvi.SubItems[1].Text = "已关闭";
                    lvi.ImageKey = "Gray";
                    break;
                case MapSessionState.Running:
                    lvi.SubItems[1].Text = "在运行";
                    lvi.ImageKey = "Green";
                    break;
            }

            if (diag.IsBusy)
            {
                lvi.ImageKey = "Red";
                // Colors persist on subitems that are reused across ticks, so each branch resets
                // the description color it needs.
                lvi.SubItems[2].ForeColor = lvi.ForeColor;
                if (diag.Type == MapSessionType.Cache)
                {
                    lvi.SubItems[2].Text = "[缓存]" + diag.Description;
                }
                else
                {
                    lvi.SubItems[2].Text = diag.Description;
                }
                if (everySecond)
                {
                    // Truncating to whole seconds keeps fractions out of the text; for example,
                    // 75.8 s shows as 00:01:15.
                    lvi.SubItems[3].Text = TimeSpan.FromSeconds((int)diag.BusyTime.TotalSeconds).ToString();
                }
            }
            else
            {
                lvi.SubItems[2].Text = diag.Description;
                lvi.SubItems[2].ForeColor = Color.Gray;

                if (everySecond)
                {
                    lvi.SubItems[3].Text = TimeSpan.FromSeconds((int)diag.FreeTime.TotalSeconds).ToString();
                }
            }

            lvi.SubItems[4].Text = Convert.ToString(diag.RequestTimes);

            lvi.SubItems[5].Text = Convert.ToString(diag.ExceptionTimes);
            // The color is set in both branches so that a cell turns back from red when the count
            // drops to 3 or below.
            if (diag.ExceptionTimes > 3)
            {
                lvi.SubItems[5].ForeColor = Color.Red;
            }
            else
            {
                lvi.SubItems[5].ForeColor = lvi.ForeColor;
            }

            lvi.SubItems[6].Text = Convert.ToString(diag.PID);

            if (everySecond)
            {
                // The first per-second call for a row only records a baseline and starts the
                // watch, so that row shows 00.
                var process_cpu = 0;
                if (_cpuTimeWatch.ContainsKey(lvi) == false)
                {
                    _cpuTimeWatch[lvi] = new CpuSpanWatch();
                }
                var watch = _cpuTimeWatch[lvi];
                if (watch.Watch.IsRunning == false)
                {
                    watch.Span = diag.CpuTime;
                    watch.Watch.Start();
                }
                else
                {
                    watch.Watch.Stop();
                    if (diag.CpuTime > watch.Span)
                    {
                        // For example, 0.5 s of CPU time over 1.0 s elapsed on 4 processors gives
                        // 0.5 / 1.0 × 100 / 4 = 12.5, which Math.Round makes 12. If CPU time did
                        // not grow, cpu stays 0.
                        cpu = ((diag.CpuTime - watch.Span).Ticks * 100.0) / watch.Watch.Elapsed.Ticks / Environment.ProcessorCount;

                        process_cpu = (int)Math.Round(cpu);
                    }

                    // The baseline moves forward even without growth, so a lower CPU total simply
                    // becomes the new starting point.
                    watch.Span = diag.CpuTime;
                    watch.Watch.Restart();
                }

                lvi.SubItems[7].Text = process_cpu.ToString("D02");
            }
            // Working set in bytes, shown as whole KB.
            lvi.SubItems[8].Text = string.Format("{0:N0} KB", (diag.Workingset / 1024));
        }

        /// <summary>
        /// Builds a header from the group name, or a fallback when the name is blank, followed by
        /// its map names. A blocking suffix is added only when the queue length is positive; for
        /// example, name A with maps x and y and a queue of 2 gives "A (x, y)" plus the suffix with
        /// 2.
        /// </summary>
        private void UpdateGroup(ListViewGroup lvg)
        {
            var group = lvg.Tag as IMapSessionGroup;
            var name = group.Name;
            if (string.IsNullOrWhiteSpace(name))
            {
                name = "未分组";
            }

            var header = string.Format("{0} ({1})", name, string.Join(", ", group.MapNames));

            var qlength = group.QueueLength;
            if (qlength > 0)
            {
                header += string.Format(" (阻塞: {0})", qlength);
            }

            lvg.Header = header;
        }

        static void SetVistaTheme(Control control)
        {
            SetWindowTheme(control.Handle, "Explorer", null);
        }

        /// <summary>
        /// DoubleBuffered is protected on Control, so it is set through reflection with NonPublic
        /// binding to cut flicker from the frequent redraws.
        /// </summary>
        static void SetDoubleBuffered(Control control)
        {
            typeof(Control).InvokeMember("DoubleBuffered", System.Reflection.BindingFlags.SetProperty
                | System.Reflection.BindingFlags.Instance
                | System.Reflection.BindingFlags.NonPublic, null, control, new object[] { true });
        }

        /// <summary>
        /// Time of the last per-second update, used by UpdateSessions to throttle duration and CPU
        /// values.
        /// </summary>
        DateTime _secondMark = DateTime.Now;
        /// <summary>
        /// CPU sampling state for each row object; it is cleared whenever the rows are rebuilt,
        /// because new rows replace the old ones.
        /// </summary>
        Dictionary<ListViewItem, CpuSpanWatch> _cpuTimeWatch = new Dictionary<ListViewItem, CpuSpanWatch>();

        /// <summary>
        /// Any exception is swallowed so that the form keeps refreshing on later ticks. Only the
        /// session count decides whether to rebuild.
        /// </summary>
        private void timerUpdate_Tick(object sender, EventArgs e)
        {
            try
            {
                if (_serverHost.GetAllSessions().Length != listViewSessions.Items.Count)
                {
                    listViewSessions.Groups.Clear();
                    listViewSessions.Items.Clear();
                    _cpuTimeWatch.Clear();
                    LoadSessions();
                }
                else
                {
                    UpdateSessions();
                }
            }
            catch { }

            return;
        }

        /// <summary>
        /// Disables the three buttons and runs the host restart on a thread-pool thread through the
        /// delegate's BeginInvoke, passing both numeric arguments as they are. The completion
        /// callback runs on that worker thread, so it returns early if the form is gone. Otherwise
        /// it marshals to the UI thread with Invoke to re-enable the buttons and report any error
        /// the worker captured.
        /// </summary>
        private void RestartSessions(IMapSession[] sessions)
        {
            iRestartSession.Enabled = false;
            iRestartGroup.Enabled = false;
            iRestartAll.Enabled = false;

            Exception error = null;
            Action action = () =>
            {
                try
                {
                    _serverHost.RestartSessions(sessions, 5000, 20000);
                }
                catch (Exception ex)
                {
                    error = ex;
                }

                return;
            };

            action.BeginInvoke((ar) =>
            {
                if (IsDisposed)
                {
                    return;
                }

                this.Invoke(new Action(() =>
                {
                    iRestartSession.Enabled = true;
                    iRestartGroup.Enabled = true;
                    iRestartAll.Enabled = true;

                    if (error != null)
                    {
                        MessageBox.Show(this, error.Message, "重启失败", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }));

                return;
            }, null);
        }

        /// <summary>
        /// Asks for confirmation with the count of selected rows, then restarts the sessions stored
        /// in those rows' Tags.
        /// </summary>
        private void iRestartSession_Click(object sender, EventArgs e)
        {
            if (listViewSessions.SelectedItems.Count < 1)
            {
                return;
            }

            if (MessageBox.Show(this,
                string.Format("是否重启选定的 {0} 个线程？", listViewSessions.SelectedItems.Count),
                "确认重启", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }

            var sessions = (from lvi in listViewSessions.SelectedItems.Cast<ListViewItem>()
                            select lvi.Tag as IMapSession).ToArray();

            RestartSessions(sessions);
        }

        /// <summary>
        /// Same flow as the button, started from the list's right-click menu.
        /// </summary>
        private void iMenuRestartSession_Click(object sender, EventArgs e)
        {
            if (listViewSessions.SelectedItems.Count < 1)
            {
                return;
            }

            if (MessageBox.Show(this,
                string.Format("是否重启选定的 {0} 个线程么？", listViewSessions.SelectedItems.Count),
                "确认重启", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }

            var sessions = (from lvi in listViewSessions.SelectedItems.Cast<ListViewItem>()
                            select lvi.Tag as IMapSession).ToArray();


            RestartSessions(sessions);
        }

        /// <summary>
        /// Rebuilds the menu on every click, so it lists the current groups with their current
        /// headers. Each item's Tag holds its ListViewGroup, and the group's rows are read when the
        /// item is clicked. No confirmation is asked here.
        /// </summary>
        private void iRestartGroup_Click(object sender, EventArgs e)
        {
            contextMenuRestartGroup.Items.Clear();

            foreach (ListViewGroup group in listViewSessions.Groups)
            {
                var item = contextMenuRestartGroup.Items.Add(group.Header, null, (sender0, e0) =>
                {
                    if (!(sender0 is ToolStripItem))
                    {
                        return;
                    }

                    var item0 = sender0 as ToolStripItem;
                    if (!(item0.Tag is ListViewGroup))
                    {
                        return;
                    }

                    var group0 = item0.Tag as ListViewGroup;
                    var sessions = (from lvi in group0.Items.Cast<ListViewItem>()
                                    select lvi.Tag as IMapSession).ToArray();

                    RestartSessions(sessions);

                    return;
                });

                item.Tag = group;
            }

            // Opens the menu just below the button's lower-left corner.
            contextMenuRestartGroup.Show(iRestartGroup, new Point(iRestartGroup.ClientRectangle.Left, iRestartGroup.ClientRectangle.Bottom), ToolStripDropDownDirection.BelowRight);
        }

        /// <summary>
        /// Does nothing when there are no rows; otherwise it asks for confirmation and restarts
        /// every listed session.
        /// </summary>
        private void iRestartAll_Click(object sender, EventArgs e)
        {
            if (listViewSessions.Items.Count < 1)
            {
                return;
            }

            if (MessageBox.Show(this,
                string.Format("是否重启所有的 {0} 个线程？", listViewSessions.Items.Count),
                "确认重启", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }

            var sessions = (from lvi in listViewSessions.Items.Cast<ListViewItem>()
                            select lvi.Tag as IMapSession).ToArray();


            RestartSessions(sessions);
        }
    }
}
