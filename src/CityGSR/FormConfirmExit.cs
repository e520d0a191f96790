/*
 * Asks, when the monitor is being closed, whether to keep running in the background or to stop,
 * and can remember the answer in the value CloseMonitorPurpose under the current user's CityGSR
 * registry key. As soon as the window handle exists, a stored Exit or RunAsServer answer closes
 * the dialog at once with DialogResult Abort or OK, so the caller gets a result without the user
 * choosing. Otherwise the radio buttons set the OK button text and the remember box. The OK click
 * stores the choice when asked, then closes with the same Abort or OK mapping.
 */
using System;
using System.Data;
using System.Windows.Forms;

using Microsoft.Win32;

namespace CityGSR
{
    /// <summary>
    /// 确认关闭监视器对话框。
    /// </summary>
    public partial class FormConfirmExit : Form
    {
        /// <summary>
        /// 关闭监视器目的。
        /// </summary>
        public enum CloseMonitorPurpose : int
        {
            /// <summary>
            /// 未知。
            /// </summary>
            Unknown = 0,

            /// <summary>
            /// 后台运行。
            /// </summary>
            RunAsServer = 1,

            /// <summary>
            /// 退出。
            /// </summary>
            Exit = 2,
        }

        /// <summary>
        /// 实例化一个FormConfirmExit类的对象。
        /// </summary>
        public FormConfirmExit()
        {
            InitializeComponent();
            // Subscribed after InitializeComponent so that a stored choice can close the dialog as
            // soon as its handle exists, before the user acts.
            this.HandleCreated += FormConfirmExit_HandleCreated;
        }

        /// <summary>
        /// 当窗体句柄创建时引发 HandleCreated 事件。
        /// </summary>
        /// <param name="sender">触发 HandleCreated 方法的对象。</param>
        /// <param name="e">包含事件数据的 <see cref="EventArgs">EventArgs</see>。</param>
        private void FormConfirmExit_HandleCreated(object sender, EventArgs e)
        {
            // 读取注册表确定用户的选择
            try
            {
                // Stays Unknown when the key or value is missing or does not parse, which leaves
                // the dialog open for the user.
                CloseMonitorPurpose purpose = CloseMonitorPurpose.Unknown;

                RegistryKey regCity = Registry.CurrentUser.OpenSubKey("Software\\MapGIS\\FrameWork70\\CityGSR");
                if (regCity != null)
                {
                    using (regCity)
                    {
                        // A missing value converts to an empty string, which fails to parse and
                        // leaves Unknown; parsing ignores case and reads back the enum name
                        // written by iOK_Click.
                        Enum.TryParse<CloseMonitorPurpose>(Convert.ToString(regCity.GetValue("CloseMonitorPurpose")), true, out purpose);
                    }
                }

                // Unknown, and any other parsed value, matches no case, so the dialog stays up; a
                // registry exception is swallowed below with the same effect.
                switch (purpose)
                {
                    case CloseMonitorPurpose.Exit:
                        this.DialogResult = DialogResult.Abort;
                        this.Close();
                        break;

                    case CloseMonitorPurpose.RunAsServer:
                        this.DialogResult = DialogResult.OK;
                        this.Close();
                        break;
                }
            }
            catch
            {
            }
        }

        private void FormConfirmExit_Load(object sender, EventArgs e)
        {
        }

        private void radioBkgrd_CheckedChanged(object sender, EventArgs e)
        {
            if (radioBkgrd.Checked)
            {
                this.iOK.Text = "后台运行";
                // Only re-enables the remember box; it does not tick it again after radioStop
                // cleared it.
                this.checkRemember.Enabled = true;
            }
        }

        private void radioStop_CheckedChanged(object sender, EventArgs e)
        {
            if (radioStop.Checked)
            {
                this.iOK.Text = "停止并退出";
                // Clearing and disabling the remember box means a stop choice is never written to
                // the registry from this form, so only RunAsServer can be remembered here.
                this.checkRemember.Checked = false;
                this.checkRemember.Enabled = false;
            }
        }

        private void iOK_Click(object sender, EventArgs e)
        {
            // 记忆选择
            if (this.checkRemember.Checked)
            {
                try
                {
                    // Unknown remains only if neither radio button is checked.
                    CloseMonitorPurpose purpose = CloseMonitorPurpose.Unknown;
                    if (radioStop.Checked)
                    {
                        purpose = CloseMonitorPurpose.Exit;
                    }
                    else if (radioBkgrd.Checked)
                    {
                        purpose = CloseMonitorPurpose.RunAsServer;
                    }

                    // 写注册表记住用户的操作选择。下次不在提问
                    RegistryKey regCity = Registry.CurrentUser.OpenSubKey("Software\\MapGIS\\FrameWork70\\CityGSR", true);
                    // Opened writable; CreateSubKey makes the key when it does not exist yet.
                    if (regCity == null)
                    {
                        regCity = Registry.CurrentUser.CreateSubKey("Software\\MapGIS\\FrameWork70\\CityGSR");
                    }
                    using (regCity)
                    {
                        // Stored as the enum name, for example "RunAsServer", which is what
                        // FormConfirmExit_HandleCreated parses.
                        regCity.SetValue("CloseMonitorPurpose", purpose.ToString());
                    }
                }
                catch
                {
                }
            }

            // Same mapping as the stored-choice path: stop gives Abort, background gives OK; a
            // failed registry write above does not prevent this.
            if (radioStop.Checked)
            {
                this.DialogResult = DialogResult.Abort;
            }
            else if (radioBkgrd.Checked)
            {
                this.DialogResult = DialogResult.OK;
            }
            this.Close();
        }
    }
}
