// Stand-in for System.Windows.Forms.DataVisualization's Chart, which Mono does not implement
// (ChartAreas.Add throws NotImplementedException). It holds only the members that FormStatistics uses
// and draws its DataSource (a DataTable) as one plain stacked bar per row, a segment for each series
// from the row's X and Y members, with the title and, where IsValueShownAsLabel, the values as labels.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public enum SeriesChartType { StackedBar }

    public class Chart : Control, ISupportInitialize
    {
        static readonly Color[] Palette = { Color.SteelBlue, Color.Orange, Color.SeaGreen, Color.IndianRed, Color.MediumPurple, Color.Goldenrod, Color.Teal, Color.Gray };
        object _dataSource;

        public Chart()
        {
            ChartAreas = new Collection<ChartArea>();
            Legends = new Collection<Legend>();
            Series = new SeriesCollection();
            Titles = new Collection<Title>();
            BorderSkin = new BorderSkin();
            DoubleBuffered = true;
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        }

        public Collection<ChartArea> ChartAreas { get; private set; }
        public Collection<Legend> Legends { get; private set; }
        public SeriesCollection Series { get; private set; }
        public Collection<Title> Titles { get; private set; }
        public BorderSkin BorderSkin { get; private set; }
        public Color BorderlineColor { get; set; }

        public object DataSource
        {
            get { return _dataSource; }
            set { _dataSource = value; Invalidate(); }
        }

        public void BeginInit() { }
        public void EndInit() { }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            float top = 4;
            foreach (Title title in Titles)
            {
                g.DrawString(title.Text, title.Font ?? Font, Brushes.Black, 4, top);
                top += (title.Font ?? Font).GetHeight(g) + 8;
            }

            var table = _dataSource as DataTable;
            if (table == null || table.Rows.Count == 0 || Series.Count == 0)
                return;

            double max = 1;
            foreach (DataRow row in table.Rows)
                max = Math.Max(max, RowTotal(row));

            float labelWidth = 90;
            float barHeight = Math.Max(4, (Height - top - 8) / table.Rows.Count - 6);
            float scale = (float)((Width - labelWidth - 16) / max);
            float y = top;
            foreach (DataRow row in table.Rows)
            {
                object x = row[Series[0].XValueMember];
                g.DrawString(x is DateTime ? ((DateTime)x).ToShortDateString() : Convert.ToString(x), Font, Brushes.Black, 4, y);
                float left = labelWidth;
                for (int i = 0; i < Series.Count; i++)
                {
                    double value = Value(row, Series[i]);
                    float width = (float)(value * scale);
                    using (var brush = new SolidBrush(Palette[i % Palette.Length]))
                        g.FillRectangle(brush, left, y, width, barHeight);
                    if (Series[i].IsValueShownAsLabel && value > 0)
                        g.DrawString(value.ToString(), Font, Brushes.White, left + 2, y);
                    left += width;
                }
                y += barHeight + 6;
            }
        }

        static double Value(DataRow row, Series series)
        {
            object value = row[series.YValueMembers];
            return value == DBNull.Value ? 0 : Convert.ToDouble(value);
        }

        double RowTotal(DataRow row)
        {
            double total = 0;
            foreach (Series series in Series)
                total += Value(row, series);
            return total;
        }
    }

    public class SeriesCollection : Collection<Series>
    {
        public Series Add(string name)
        {
            var series = new Series { Name = name };
            Add(series);
            return series;
        }
    }

    public class Series
    {
        public string Name { get; set; }
        public string ChartArea { get; set; }
        public string Legend { get; set; }
        public SeriesChartType ChartType { get; set; }
        public int YValuesPerPoint { get; set; }
        public string XValueMember { get; set; }
        public string YValueMembers { get; set; }
        public bool IsValueShownAsLabel { get; set; }
    }

    public class ChartArea
    {
        public ChartArea() { AxisY = new Axis(); }
        public string Name { get; set; }
        public Axis AxisY { get; private set; }
    }

    public class Axis
    {
        public Axis() { LabelStyle = new LabelStyle(); }
        public LabelStyle LabelStyle { get; private set; }
    }

    public class LabelStyle
    {
        public string Format { get; set; }
    }

    public class Legend
    {
        public string Name { get; set; }
    }

    public class Title
    {
        public string Name { get; set; }
        public string Text { get; set; }
        public Font Font { get; set; }
    }

    public class BorderSkin
    {
        public Color BackColor { get; set; }
        public Color BorderColor { get; set; }
    }
}
