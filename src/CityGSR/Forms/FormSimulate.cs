using System;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using City.Server;

namespace CityGSR
{
    /// <summary>
    /// 请求模拟器: 把请求文本发送到本服务器的 TCP 端口, 显示响应。
    /// </summary>
    public class FormSimulate : Form
    {
        public FormSimulate()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 请求文本。
        /// </summary>
        public string RequestText
        {
            get { return textBoxRequest.Text; }
            set { textBoxRequest.Text = value; }
        }

        /// <summary>
        /// 追加一段响应: 标题用指定的颜色。
        /// </summary>
        public void WriteResponse(Color color, string title, string text)
        {
            // The caret moves to the end so the colour applies only to the appended title.
            richTextBoxResponse.SelectionStart = richTextBoxResponse.TextLength;
            richTextBoxResponse.SelectionColor = color;
            richTextBoxResponse.AppendText(title + Environment.NewLine);
            richTextBoxResponse.SelectionColor = richTextBoxResponse.ForeColor;
            richTextBoxResponse.AppendText(text + Environment.NewLine + Environment.NewLine);
            richTextBoxResponse.ScrollToCaret();
        }

        private static string Send(int port, string requestText)
        {
            using (TcpClient client = new TcpClient("localhost", port))
            {
                NetworkStream stream = client.GetStream();

                // 请求: 4 字节长度 (主机字节序), 然后是请求文本
                byte[] requestBytes = Encoding.Default.GetBytes(requestText);
                // The request length is written in host byte order, unlike the response length. It
                // counts encoded bytes, not characters.
                stream.Write(BitConverter.GetBytes(requestBytes.Length), 0, 4);
                stream.Write(requestBytes, 0, requestBytes.Length);

                // 响应: 4 字节长度 (网络字节序), 然后是响应数据
                byte[] lengthBytes = Receive(stream, 4);
                // The response length arrives in network byte order, so it is converted here. For
                // example, bytes 00 00 01 00 give 256.
                int length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(lengthBytes, 0));
                return Encoding.Default.GetString(Receive(stream, length));
            }
        }

        private static byte[] Receive(NetworkStream stream, int length)
        {
            byte[] buffer = new byte[length];
            int offset = 0;
            while (offset < length)
            {
                // Read may return fewer bytes than asked. A return of 0 means the peer closed
                // early, which faults the task.
                int count = stream.Read(buffer, offset, length - offset);
                if (count == 0)
                {
                    throw new SocketException((int)SocketError.ConnectionAborted);
                }
                offset += count;
            }
            return buffer;
        }

        private void iSend_Click(object sender, EventArgs e)
        {
            // The text and port are read on the UI thread because the background task must not
            // touch controls.
            string requestText = RequestText;
            int port = ServerConfig.Load(null).Port;
            // This stays disabled until the continuation re-enables it, so sends never overlap.
            iSend.Enabled = false;

            // BeginInvoke brings the result back to the UI thread whether the task succeeded or
            // faulted.
            Task.Factory.StartNew(() => Send(port, requestText)).ContinueWith(task => this.BeginInvoke(new Action(() =>
            {
                if (task.IsFaulted)
                {
                    // InnerException unwraps the AggregateException.
                    WriteResponse(Color.Red, "发送失败：", task.Exception.InnerException.Message);
                }
                else
                {
                    WriteResponse(Color.Blue, "服务器响应：", task.Result);
                }
                iSend.Enabled = true;
            })));
        }

        private void iClear_Click(object sender, EventArgs e)
        {
            richTextBoxResponse.Clear();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        private IContainer components = null;
        private Label label1;
        private TextBox textBoxRequest;
        private Label label2;
        private RichTextBox richTextBoxResponse;
        private Button iSend;
        private Button iClear;

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.textBoxRequest = new TextBox();
            this.label2 = new Label();
            this.richTextBoxResponse = new RichTextBox();
            this.iSend = new Button();
            this.iClear = new Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new Size(65, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "请求文本：";
            // 
            // textBoxRequest
            // 
            this.textBoxRequest.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.textBoxRequest.Location = new Point(12, 26);
            this.textBoxRequest.Multiline = true;
            this.textBoxRequest.Name = "textBoxRequest";
            this.textBoxRequest.ScrollBars = ScrollBars.Vertical;
            this.textBoxRequest.Size = new Size(600, 150);
            this.textBoxRequest.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 189);
            this.label2.Name = "label2";
            this.label2.Size = new Size(65, 12);
            this.label2.TabIndex = 2;
            this.label2.Text = "服务器响应：";
            // 
            // richTextBoxResponse
            // 
            this.richTextBoxResponse.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.richTextBoxResponse.Location = new Point(12, 206);
            this.richTextBoxResponse.Name = "richTextBoxResponse";
            this.richTextBoxResponse.ReadOnly = true;
            this.richTextBoxResponse.Size = new Size(600, 200);
            this.richTextBoxResponse.TabIndex = 3;
            this.richTextBoxResponse.Text = "";
            // 
            // iSend
            // 
            this.iSend.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.iSend.Location = new Point(441, 416);
            this.iSend.Name = "iSend";
            this.iSend.Size = new Size(90, 23);
            this.iSend.TabIndex = 4;
            this.iSend.Text = "发送(&S)";
            this.iSend.UseVisualStyleBackColor = true;
            this.iSend.Click += new EventHandler(this.iSend_Click);
            // 
            // iClear
            // 
            this.iClear.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.iClear.Location = new Point(537, 416);
            this.iClear.Name = "iClear";
            this.iClear.Size = new Size(75, 23);
            this.iClear.TabIndex = 5;
            this.iClear.Text = "清空(&C)";
            this.iClear.UseVisualStyleBackColor = true;
            this.iClear.Click += new EventHandler(this.iClear_Click);
            // 
            // FormSimulate
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(624, 451);
            this.Controls.Add(this.iClear);
            this.Controls.Add(this.iSend);
            this.Controls.Add(this.richTextBoxResponse);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textBoxRequest);
            this.Controls.Add(this.label1);
            this.MinimumSize = new Size(400, 300);
            this.Name = "FormSimulate";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "请求模拟器";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
