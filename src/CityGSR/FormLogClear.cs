using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace CityGSR
{
    public partial class FormLogClear : Form
    {
        public FormLogClear()
        {
            InitializeComponent();
        }

        private void FormLogClear_Load(object sender, EventArgs e)
        {
            CalcCost();
            CalcFreeSpace();
            // Cost and free space are filled first; moving the index from -1 to 0 raises
            // SelectedIndexChanged, which fills in the reclaimable size.
            comboBoxTime.SelectedIndex = 0;
        }

        /// <summary>
        /// Only more than 1 GiB switches to GB, so exactly 1073741824 bytes shows as "1,024.00 MB",
        /// while 1610612736 bytes shows "1.50 GB". N gives two decimals with the culture's group
        /// separator.
        /// </summary>
        private string FormatSize(long byteSize)
        {
            if (byteSize > 1073741824)  //1024x1024x1024
                return string.Format("{0:N} GB", byteSize / 1073741824.0);

            return string.Format("{0:N} MB", byteSize / 1048576.0);    //1024x1024
        }

        /// <summary>
        /// Adds the size of every file under path, recursively, to totalSize and returns the new
        /// total. A file whose length can't be read is skipped. A subfolder whose listing throws is
        /// skipped whole through the caller's catch. Listing the top folder itself is not guarded.
        /// </summary>
        private long PlusDirSize(string path, long totalSize)
        {
            if (!Directory.Exists(path))
                return 0;

            FileInfo fi;
            foreach (string file in Directory.GetFiles(path))
            {
                try
                {
                    fi = new FileInfo(file);
                    totalSize += fi.Length;
                }
                catch
                {
                    continue;
                }
            }

            foreach (string folder in Directory.GetDirectories(path))
            {
                try
                {
                    totalSize = PlusDirSize(folder, totalSize);
                }
                catch
                {
                    continue;
                }
            }
            return totalSize;
        }

        private void CalcCost()
        {
            labelCost.Text = FormatSize(PlusDirSize(City.Server.LogManager.LogFolder, 0));
        }

        private void CalcFreeSpace()
        {
            // Only a leading drive letter is used, and any failure to read that drive shows <未知>.
            Match m = Regex.Match(City.Server.LogManager.LogFolder, @"^([a-z]):*", RegexOptions.IgnoreCase);
            if (m.Groups.Count < 2)
            {
                labelLeft.Text = "<未知>";
                return;
            }

            try
            {
                DriveInfo di = new DriveInfo(m.Groups[1].Value);
                labelLeft.Text = FormatSize(di.TotalFreeSpace);
            }
            catch
            {
                labelLeft.Text = "<未知>";
            }
        }

        private FileInfo[] GetHisDbFiles()
        {
            DirectoryInfo di = new DirectoryInfo(City.Server.LogManager.LogFolder);
            List<FileInfo> fileList = new List<FileInfo>();

            Match m;
            foreach(FileInfo fi in di.GetFiles("*.db"))
            {
                // Only His_ followed by six digits is kept, which the year and month parse in
                // GetClearFiles relies on.
                m = Regex.Match(fi.Name, @"^His_\d{6}\.db");
                if (m.Success)
                    fileList.Add(fi);
            }

            return fileList.ToArray();
        }

        private FileInfo[] GetTraceLogFiles()
        {
            DirectoryInfo di = new DirectoryInfo(City.Server.LogManager.LogFolder);
            List<FileInfo> fileList = new List<FileInfo>();

            Match m;
            foreach (FileInfo fi in di.GetFiles("*.log"))
            {
                // Only names that start with yyyy-MM-dd are kept, which the day parse in
                // GetClearFiles relies on.
                m = Regex.Match(fi.Name, @"^\d{4}-\d{2}-\d{2}\.log");
                if (m.Success)
                    fileList.Add(fi);
            }

            return fileList.ToArray();
        }

        private FileInfo[] GetClearFiles()
        {
            FileInfo[] dbFiles = GetHisDbFiles();
            FileInfo[] traceFiles = GetTraceLogFiles();

            //计算清理日期
            DateTime clearDate = DateTime.Now;
            // clearDate is the first day kept. On the 20th, option 0 gives the 14th, so today and
            // six days back stay. Option 2 gives the 1st of the month two months back, so the
            // current month and the two before it stay.
            switch (comboBoxTime.SelectedIndex)
            {
                case 0:     //7 天
                    clearDate = clearDate.Date - TimeSpan.FromDays(6);
                    break;
                case 1:     //本月
                    clearDate = new DateTime(clearDate.Year, clearDate.Month, 1);
                    break;
                case 2:     //3 个月
                    clearDate = new DateTime(clearDate.Year, clearDate.Month, 1);
                    clearDate = clearDate.AddMonths(-2);
                    break;
                case 3:     //6 个月
                    clearDate = new DateTime(clearDate.Year, clearDate.Month, 1);
                    clearDate = clearDate.AddMonths(-5);
                    break;
                case 4:     //今年
                    clearDate = new DateTime(clearDate.Year, 1, 1);
                    break;
                case 5:     //3 年
                    clearDate = new DateTime(clearDate.Year - 2, 1, 1);
                    break;
            }

            // The label shows the last day removed, which is the day before clearDate.
            labelClearDate.Text = clearDate.AddDays(-1).ToString("yyyy-MM-dd") + "(含) 之前";

            var q = dbFiles.Where(fi => {
                Match m = Regex.Match(fi.Name, @"(\d{4})(\d{2})");
                DateTime dt = new DateTime(Convert.ToInt32(m.Groups[1].Value), Convert.ToInt32(m.Groups[2].Value), 1);
                // A month file goes only when its whole month ends on or before clearDate. With
                // clearDate on the 14th, the previous month's file goes and the current month's
                // stays.
                return dt.AddMonths(1) <= clearDate;
            })
            .Union(
                traceFiles.Where(fi => {
                    Match m = Regex.Match(fi.Name, @"(\d{4})-(\d{2})-(\d{2})");
                    DateTime dt = new DateTime(Convert.ToInt32(m.Groups[1].Value), Convert.ToInt32(m.Groups[2].Value), Convert.ToInt32(m.Groups[3].Value));
                    // Day logs strictly before clearDate go.
                    return dt < clearDate;
                })
            );
            return q.ToArray();
        }

        private void CalcReduceSize()
        {
            FileInfo[] fileList = GetClearFiles();
            long totalSize = fileList.Sum(fi => fi.Length);
            labelReduce.Text = FormatSize(totalSize);
        }

        private void comboBoxTime_SelectedIndexChanged(object sender, EventArgs e)
        {
            CalcReduceSize();
        }

        private void iOK_Click(object sender, EventArgs e)
        {
            FileInfo[] fileList = GetClearFiles();
            if (fileList.Length < 1)
            {
                MessageBox.Show(this, "没有需要清理的文件。", "提示");
                return;
            }

            foreach (FileInfo fi in fileList)
            {
                try
                {
                    // A file that can't be deleted is left in place, and the labels recomputed
                    // below show what actually remains.
                    fi.Delete();
                }
                catch
                {
                    continue;
                }
            }

            CalcCost();
            CalcFreeSpace();
            CalcReduceSize();

            MessageBox.Show(this, "清理完毕。", "提示");
            // This closes the form when it was shown as a dialog.
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }
    }
}
