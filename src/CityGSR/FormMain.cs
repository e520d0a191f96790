using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using City.Server;

namespace CityGSR
{
    /// <summary>
    /// 控制台窗口: 在本进程中启动服务器, 显示服务器的跟踪信息。
    /// </summary>
    public partial class FormMain : Form
    {
        private readonly string[] _args;
        private readonly MapService _service = new MapService();
        private IMapServerHost _serverHost;
        private TraceWatcher _watcher;

        /// <summary>
        /// 请求模拟器。
        /// </summary>
        public FormSimulate FormSimulate;

        public FormMain(string[] args)
        {
            _args = args;
            InitializeComponent();
        }

        /// <summary>
        /// 获取是否正在交割日志。
        /// </summary>
        public bool IsLogDelivering
        {
            // This is false until Load has obtained the host after starting the service.
            get { return _serverHost != null && _serverHost.IsLogDelivering; }
        }

        private void FormMain_Load(object sender, EventArgs e)
        {
            TraceRender render = new TraceRender();
            render.TraceHandler += render_TraceHandler;
            render.TestAliveHandler += render_TestAliveHandler;

            // 先登记监视, 以显示启动过程的跟踪信息
            _watcher = TraceWatcherManager.Alloc();
            _watcher.Render = render;
            _watcher.ProcessID = Process.GetCurrentProcess().Id;
            TraceWatcherManager.Add(_watcher);

            // 服务与控制台不能同时运行: 在本进程中启动服务器
            _service.Start(_args);
            _serverHost = MapServerHost.Instance;
        }

        private void render_TestAliveHandler(object state)
        {
        }

        private void render_TraceHandler(TraceItem item)
        {
            // BeginInvoke moves the update onto the UI thread and doesn't make the tracing caller
            // wait for it.
            this.BeginInvoke(new Action(() =>
            {
                ListViewItem lvi = listViewTrace.Items.Add(item.Time.ToString("MM-dd HH:mm:ss"));
                lvi.SubItems.Add(TraceManager.GetLevelName(item.Level));
                lvi.SubItems.Add(TraceManager.GetSessionName(item.SessionId));
                lvi.SubItems.Add(item.Message);
                // Levels not listed keep the default colour.
                switch (item.Level)
                {
                    case TraceType.Fatal:
                    case TraceType.Error:
                        lvi.ForeColor = Color.Red;
                        break;
                    case TraceType.Warn:
                        lvi.ForeColor = Color.DarkOrange;
                        break;
                    case TraceType.Debug:
                        lvi.ForeColor = Color.Gray;
                        break;
                }
                // Scrolls so the newest entry stays in view.
                lvi.EnsureVisible();
            }));
        }

        private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            using (FormConfirmExit formConfirmExit = new FormConfirmExit())
            {
                // OK hides the window and keeps the server running. Abort stops the service and
                // lets the close go on. Any other result keeps the window open.
                switch (formConfirmExit.ShowDialog(this))
                {
                    case DialogResult.OK:
                        // 后台运行
                        e.Cancel = true;
                        this.Hide();
                        break;
                    case DialogResult.Abort:
                        // 停止并退出
                        _service.Stop();
                        break;
                    default:
                        e.Cancel = true;
                        break;
                }
            }
        }

        private void FormMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Unregisters the watcher added in Load, and nulling it makes a second call a no-op.
            if (_watcher != null)
            {
                TraceWatcherManager.Remove(_watcher);
                _watcher = null;
            }
        }

        private void iStatus_Click(object sender, EventArgs e)
        {
            new FormStatus(_serverHost).Show(this);
        }

        private void iLog_Click(object sender, EventArgs e)
        {
            new FormLog(this).Show(this);
        }

        private void iStatistics_Click(object sender, EventArgs e)
        {
            new FormStatistics().Show(this);
        }

        private void iConfig_Click(object sender, EventArgs e)
        {
            // The dialog is modal and disposed on return, so each open starts with a fresh form.
            using (FormConfig formConfig = new FormConfig())
            {
                formConfig.ShowDialog(this);
            }
        }

        private void iSimulate_Click(object sender, EventArgs e)
        {
            // One simulator window is reused. Closing a modeless form disposes it, so a new one is
            // made in that case.
            if (FormSimulate == null || FormSimulate.IsDisposed)
            {
                FormSimulate = new FormSimulate();
            }
            FormSimulate.Show(this);
            FormSimulate.Activate();
        }
    }
}
