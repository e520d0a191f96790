/*
 * Shows statistics read from the SQLite request log in a three-tab window: a stacked-bar chart of
 * daily request counts per handling thread, a grid of average timings per request code, and two
 * grids listing failure counts per code and the failed requests of the selected code. On load,
 * enumData fills the filter combo box with a no-filter entry plus each distinct 请求数据 value of the
 * recent days. Picking an entry reruns pressureFromWeek, performanceFromDate and
 * exceptionFromDate, and each of them adds an equality filter on 请求数据 when a value is chosen.
 * Request times are compared as DateTime tick counts, with midnight after today as the exclusive
 * end bound. Control reads and message boxes go through Invoke, which runs them on the form's
 * thread and waits for them to finish.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace CityGSR
{
	public class FormStatistics : Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPagePressure;
		private System.Windows.Forms.TabPage tabPagePeformance;
		private System.Windows.Forms.TabPage tabPageException;
		private System.Windows.Forms.ComboBox comboBoxData;
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// The five series configured in InitializeComponent are cleared by pressureFromWeek and
		/// replaced with one series per thread column.
		/// </summary>
		private System.Windows.Forms.DataVisualization.Charting.Chart chartPressure;
		private System.Windows.Forms.DataGridView dataGridPerformance;
		private System.Data.DataSet dataSetPerformance;
		/// <summary>
		/// performanceFromDate fills rows by column position, so the order of these seven columns
		/// must match its SELECT list.
		/// </summary>
		private System.Data.DataTable dataTablePerformance;
		private System.Data.DataColumn columnPerformanceRequestCode;
		private System.Data.DataColumn columnPerformanceRequestTimes;
		private System.Data.DataColumn columnPerformanceResponseCost;
		private System.Data.DataColumn columnPerformanceReceiveCost;
		private System.Data.DataColumn columnPerformanceSendCost;
		private System.Data.DataColumn columnPerformanceWaitCost;
		private System.Data.DataColumn columnPerformanceProcessCost;
		private System.Windows.Forms.DataGridViewTextBoxColumn 请求码DataGridViewTextBoxColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn 请求次数DataGridViewTextBoxColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn 耗时msDataGridViewTextBoxColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn 接收msDataGridViewTextBoxColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn 回传msDataGridViewTextBoxColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn 等待msDataGridViewTextBoxColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn 处理msDataGridViewTextBoxColumn;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.DataGridView dataGridViewExceptionRequestCodes;
		private System.Data.DataSet dataSetExceptions;
		/// <summary>
		/// Added first to dataSetExceptions, so exceptionFromDate reaches it as Tables[0].
		/// </summary>
		private System.Data.DataTable dataTableExceptionRequests;
		private System.Data.DataColumn dataColumnExceptionRequestCode;
		private System.Data.DataColumn dataColumnExceptionRequestCount;
		/// <summary>
		/// Added second to dataSetExceptions, so exceptionRecordsFromDate reaches it as Tables[1].
		/// </summary>
		private System.Data.DataTable dataTableExceptionRecords;
		private System.Windows.Forms.DataGridView dataGridViewExceptionRecords;
		private System.Data.DataColumn dataColumnExceptionExceptionCount;
		private System.Windows.Forms.DataGridViewTextBoxColumn 请求码DataGridViewTextBoxColumn1;
		private System.Windows.Forms.DataGridViewTextBoxColumn 请求次数DataGridViewTextBoxColumn1;
		private System.Windows.Forms.DataGridViewTextBoxColumn 异常次数DataGridViewTextBoxColumn;
		private System.Data.DataColumn dataColumnExceptionRequestTime;
		private System.Data.DataColumn dataColumnExceptionResult;
		private System.Data.DataColumn dataColumnExceptionMessage;
		private System.Windows.Forms.DataGridViewTextBoxColumn 请求时间DataGridViewTextBoxColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn 返回值DataGridViewTextBoxColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn 信息DataGridViewTextBoxColumn;

		/// <summary>
		/// Disposes the container's components only on an explicit Dispose, not from a finalizer,
		/// then lets Form release the rest.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the control tree and the typed tables. The grids have AutoGenerateColumns off, so
		/// each grid column binds through a DataPropertyName equal to a Chinese DataTable column
		/// name; renaming either side leaves that grid column empty. The exception grids get their
		/// DataSource only after EndInit.
		/// </summary>
		private void InitializeComponent()
		{
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            System.Windows.Forms.DataVisualization.Charting.Legend legend1 = new System.Windows.Forms.DataVisualization.Charting.Legend();
            System.Windows.Forms.DataVisualization.Charting.Series series1 = new System.Windows.Forms.DataVisualization.Charting.Series();
            System.Windows.Forms.DataVisualization.Charting.Series series2 = new System.Windows.Forms.DataVisualization.Charting.Series();
            System.Windows.Forms.DataVisualization.Charting.Series series3 = new System.Windows.Forms.DataVisualization.Charting.Series();
            System.Windows.Forms.DataVisualization.Charting.Series series4 = new System.Windows.Forms.DataVisualization.Charting.Series();
            System.Windows.Forms.DataVisualization.Charting.Series series5 = new System.Windows.Forms.DataVisualization.Charting.Series();
            System.Windows.Forms.DataVisualization.Charting.Title title1 = new System.Windows.Forms.DataVisualization.Charting.Title();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPagePressure = new System.Windows.Forms.TabPage();
            this.chartPressure = new System.Windows.Forms.DataVisualization.Charting.Chart();
            this.tabPagePeformance = new System.Windows.Forms.TabPage();
            this.dataGridPerformance = new System.Windows.Forms.DataGridView();
            this.请求码DataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.请求次数DataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.耗时msDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.接收msDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.回传msDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.等待msDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.处理msDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataSetPerformance = new System.Data.DataSet();
            this.dataTablePerformance = new System.Data.DataTable();
            this.columnPerformanceRequestCode = new System.Data.DataColumn();
            this.columnPerformanceRequestTimes = new System.Data.DataColumn();
            this.columnPerformanceResponseCost = new System.Data.DataColumn();
            this.columnPerformanceReceiveCost = new System.Data.DataColumn();
            this.columnPerformanceSendCost = new System.Data.DataColumn();
            this.columnPerformanceWaitCost = new System.Data.DataColumn();
            this.columnPerformanceProcessCost = new System.Data.DataColumn();
            this.tabPageException = new System.Windows.Forms.TabPage();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.dataGridViewExceptionRequestCodes = new System.Windows.Forms.DataGridView();
            this.请求码DataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.请求次数DataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.异常次数DataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataSetExceptions = new System.Data.DataSet();
            this.dataTableExceptionRequests = new System.Data.DataTable();
            this.dataColumnExceptionRequestCode = new System.Data.DataColumn();
            this.dataColumnExceptionRequestCount = new System.Data.DataColumn();
            this.dataColumnExceptionExceptionCount = new System.Data.DataColumn();
            this.dataTableExceptionRecords = new System.Data.DataTable();
            this.dataColumnExceptionRequestTime = new System.Data.DataColumn();
            this.dataColumnExceptionResult = new System.Data.DataColumn();
            this.dataColumnExceptionMessage = new System.Data.DataColumn();
            this.dataGridViewExceptionRecords = new System.Windows.Forms.DataGridView();
            this.请求时间DataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.返回值DataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.信息DataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.comboBoxData = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tabControl1.SuspendLayout();
            this.tabPagePressure.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chartPressure)).BeginInit();
            this.tabPagePeformance.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridPerformance)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataSetPerformance)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataTablePerformance)).BeginInit();
            this.tabPageException.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewExceptionRequestCodes)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataSetExceptions)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataTableExceptionRequests)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataTableExceptionRecords)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewExceptionRecords)).BeginInit();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPagePressure);
            this.tabControl1.Controls.Add(this.tabPagePeformance);
            this.tabControl1.Controls.Add(this.tabPageException);
            this.tabControl1.Location = new System.Drawing.Point(12, 19);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(862, 417);
            this.tabControl1.TabIndex = 0;
            // 
            // tabPagePressure
            // 
            this.tabPagePressure.Controls.Add(this.chartPressure);
            this.tabPagePressure.Location = new System.Drawing.Point(4, 21);
            this.tabPagePressure.Name = "tabPagePressure";
            this.tabPagePressure.Padding = new System.Windows.Forms.Padding(3);
            this.tabPagePressure.Size = new System.Drawing.Size(854, 392);
            this.tabPagePressure.TabIndex = 0;
            this.tabPagePressure.Text = "压力";
            this.tabPagePressure.UseVisualStyleBackColor = true;
            // 
            // chartPressure
            // 
            this.chartPressure.BackColor = System.Drawing.Color.Transparent;
            this.chartPressure.BorderlineColor = System.Drawing.Color.Empty;
            this.chartPressure.BorderSkin.BackColor = System.Drawing.Color.Empty;
            this.chartPressure.BorderSkin.BorderColor = System.Drawing.Color.Empty;
            chartArea1.AxisY.LabelStyle.Format = "{0} 次";
            chartArea1.Name = "request";
            this.chartPressure.ChartAreas.Add(chartArea1);
            this.chartPressure.Dock = System.Windows.Forms.DockStyle.Fill;
            legend1.Name = "Legend1";
            this.chartPressure.Legends.Add(legend1);
            this.chartPressure.Location = new System.Drawing.Point(3, 3);
            this.chartPressure.Name = "chartPressure";
            series1.ChartArea = "request";
            series1.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.StackedBar;
            series1.Legend = "Legend1";
            series1.Name = "Series1";
            series1.YValuesPerPoint = 2;
            series2.ChartArea = "request";
            series2.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.StackedBar;
            series2.Legend = "Legend1";
            series2.Name = "Series2";
            series3.ChartArea = "request";
            series3.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.StackedBar;
            series3.Legend = "Legend1";
            series3.Name = "Series3";
            series4.ChartArea = "request";
            series4.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.StackedBar;
            series4.Legend = "Legend1";
            series4.Name = "Series4";
            series5.ChartArea = "request";
            series5.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.StackedBar;
            series5.Legend = "Legend1";
            series5.Name = "Series5";
            this.chartPressure.Series.Add(series1);
            this.chartPressure.Series.Add(series2);
            this.chartPressure.Series.Add(series3);
            this.chartPressure.Series.Add(series4);
            this.chartPressure.Series.Add(series5);
            this.chartPressure.Size = new System.Drawing.Size(848, 386);
            this.chartPressure.TabIndex = 0;
            this.chartPressure.Text = "压力";
            title1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F);
            title1.Name = "RequestCount";
            title1.Text = "服务器处理请求次数";
            this.chartPressure.Titles.Add(title1);
            // 
            // tabPagePeformance
            // 
            this.tabPagePeformance.Controls.Add(this.dataGridPerformance);
            this.tabPagePeformance.Location = new System.Drawing.Point(4, 21);
            this.tabPagePeformance.Name = "tabPagePeformance";
            this.tabPagePeformance.Padding = new System.Windows.Forms.Padding(3);
            this.tabPagePeformance.Size = new System.Drawing.Size(854, 392);
            this.tabPagePeformance.TabIndex = 1;
            this.tabPagePeformance.Text = "性能";
            this.tabPagePeformance.UseVisualStyleBackColor = true;
            // 
            // dataGridPerformance
            // 
            this.dataGridPerformance.AllowUserToAddRows = false;
            this.dataGridPerformance.AllowUserToDeleteRows = false;
            this.dataGridPerformance.AllowUserToOrderColumns = true;
            this.dataGridPerformance.AllowUserToResizeRows = false;
            this.dataGridPerformance.AutoGenerateColumns = false;
            this.dataGridPerformance.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridPerformance.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dataGridPerformance.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridPerformance.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.请求码DataGridViewTextBoxColumn,
            this.请求次数DataGridViewTextBoxColumn,
            this.耗时msDataGridViewTextBoxColumn,
            this.接收msDataGridViewTextBoxColumn,
            this.回传msDataGridViewTextBoxColumn,
            this.等待msDataGridViewTextBoxColumn,
            this.处理msDataGridViewTextBoxColumn});
            this.dataGridPerformance.DataMember = "Performance";
            this.dataGridPerformance.DataSource = this.dataSetPerformance;
            this.dataGridPerformance.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridPerformance.Location = new System.Drawing.Point(3, 3);
            this.dataGridPerformance.MultiSelect = false;
            this.dataGridPerformance.Name = "dataGridPerformance";
            this.dataGridPerformance.ReadOnly = true;
            this.dataGridPerformance.RowHeadersVisible = false;
            this.dataGridPerformance.RowTemplate.Height = 18;
            this.dataGridPerformance.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridPerformance.Size = new System.Drawing.Size(848, 386);
            this.dataGridPerformance.TabIndex = 0;
            // 
            // 请求码DataGridViewTextBoxColumn
            // 
            this.请求码DataGridViewTextBoxColumn.DataPropertyName = "请求码";
            this.请求码DataGridViewTextBoxColumn.FillWeight = 300F;
            this.请求码DataGridViewTextBoxColumn.HeaderText = "请求码";
            this.请求码DataGridViewTextBoxColumn.Name = "请求码DataGridViewTextBoxColumn";
            this.请求码DataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // 请求次数DataGridViewTextBoxColumn
            // 
            this.请求次数DataGridViewTextBoxColumn.DataPropertyName = "请求次数";
            this.请求次数DataGridViewTextBoxColumn.HeaderText = "请求次数";
            this.请求次数DataGridViewTextBoxColumn.Name = "请求次数DataGridViewTextBoxColumn";
            this.请求次数DataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // 耗时msDataGridViewTextBoxColumn
            // 
            this.耗时msDataGridViewTextBoxColumn.DataPropertyName = "耗时(ms)";
            this.耗时msDataGridViewTextBoxColumn.HeaderText = "耗时(ms)";
            this.耗时msDataGridViewTextBoxColumn.Name = "耗时msDataGridViewTextBoxColumn";
            this.耗时msDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // 接收msDataGridViewTextBoxColumn
            // 
            this.接收msDataGridViewTextBoxColumn.DataPropertyName = "接收(ms)";
            this.接收msDataGridViewTextBoxColumn.HeaderText = "接收(ms)";
            this.接收msDataGridViewTextBoxColumn.Name = "接收msDataGridViewTextBoxColumn";
            this.接收msDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // 回传msDataGridViewTextBoxColumn
            // 
            this.回传msDataGridViewTextBoxColumn.DataPropertyName = "回传(ms)";
            this.回传msDataGridViewTextBoxColumn.HeaderText = "回传(ms)";
            this.回传msDataGridViewTextBoxColumn.Name = "回传msDataGridViewTextBoxColumn";
            this.回传msDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // 等待msDataGridViewTextBoxColumn
            // 
            this.等待msDataGridViewTextBoxColumn.DataPropertyName = "等待(ms)";
            this.等待msDataGridViewTextBoxColumn.HeaderText = "等待(ms)";
            this.等待msDataGridViewTextBoxColumn.Name = "等待msDataGridViewTextBoxColumn";
            this.等待msDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // 处理msDataGridViewTextBoxColumn
            // 
            this.处理msDataGridViewTextBoxColumn.DataPropertyName = "处理(ms)";
            this.处理msDataGridViewTextBoxColumn.HeaderText = "处理(ms)";
            this.处理msDataGridViewTextBoxColumn.Name = "处理msDataGridViewTextBoxColumn";
            this.处理msDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // dataSetPerformance
            // 
            this.dataSetPerformance.DataSetName = "Performance";
            this.dataSetPerformance.Tables.AddRange(new System.Data.DataTable[] {
            this.dataTablePerformance});
            // 
            // dataTablePerformance
            // 
            this.dataTablePerformance.Columns.AddRange(new System.Data.DataColumn[] {
            this.columnPerformanceRequestCode,
            this.columnPerformanceRequestTimes,
            this.columnPerformanceResponseCost,
            this.columnPerformanceReceiveCost,
            this.columnPerformanceSendCost,
            this.columnPerformanceWaitCost,
            this.columnPerformanceProcessCost});
            this.dataTablePerformance.TableName = "Performance";
            // 
            // columnPerformanceRequestCode
            // 
            this.columnPerformanceRequestCode.ColumnName = "请求码";
            // 
            // columnPerformanceRequestTimes
            // 
            this.columnPerformanceRequestTimes.ColumnName = "请求次数";
            this.columnPerformanceRequestTimes.DataType = typeof(int);
            // 
            // columnPerformanceResponseCost
            // 
            this.columnPerformanceResponseCost.ColumnName = "耗时(ms)";
            this.columnPerformanceResponseCost.DataType = typeof(decimal);
            // 
            // columnPerformanceReceiveCost
            // 
            this.columnPerformanceReceiveCost.ColumnName = "接收(ms)";
            this.columnPerformanceReceiveCost.DataType = typeof(decimal);
            // 
            // columnPerformanceSendCost
            // 
            this.columnPerformanceSendCost.ColumnName = "回传(ms)";
            this.columnPerformanceSendCost.DataType = typeof(decimal);
            // 
            // columnPerformanceWaitCost
            // 
            this.columnPerformanceWaitCost.ColumnName = "等待(ms)";
            this.columnPerformanceWaitCost.DataType = typeof(decimal);
            // 
            // columnPerformanceProcessCost
            // 
            this.columnPerformanceProcessCost.ColumnName = "处理(ms)";
            this.columnPerformanceProcessCost.DataType = typeof(decimal);
            // 
            // tabPageException
            // 
            this.tabPageException.Controls.Add(this.splitContainer1);
            this.tabPageException.Location = new System.Drawing.Point(4, 21);
            this.tabPageException.Name = "tabPageException";
            this.tabPageException.Size = new System.Drawing.Size(854, 392);
            this.tabPageException.TabIndex = 2;
            this.tabPageException.Text = "错误";
            this.tabPageException.UseVisualStyleBackColor = true;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.dataGridViewExceptionRequestCodes);
            this.splitContainer1.Panel1.Padding = new System.Windows.Forms.Padding(3);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.dataGridViewExceptionRecords);
            this.splitContainer1.Panel2.Padding = new System.Windows.Forms.Padding(3);
            this.splitContainer1.Size = new System.Drawing.Size(854, 392);
            this.splitContainer1.SplitterDistance = 408;
            this.splitContainer1.TabIndex = 0;
            // 
            // dataGridViewExceptionRequestCodes
            // 
            this.dataGridViewExceptionRequestCodes.AllowUserToAddRows = false;
            this.dataGridViewExceptionRequestCodes.AllowUserToDeleteRows = false;
            this.dataGridViewExceptionRequestCodes.AllowUserToResizeRows = false;
            this.dataGridViewExceptionRequestCodes.AutoGenerateColumns = false;
            this.dataGridViewExceptionRequestCodes.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridViewExceptionRequestCodes.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dataGridViewExceptionRequestCodes.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewExceptionRequestCodes.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.请求码DataGridViewTextBoxColumn1,
            this.请求次数DataGridViewTextBoxColumn1,
            this.异常次数DataGridViewTextBoxColumn});
            this.dataGridViewExceptionRequestCodes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridViewExceptionRequestCodes.Location = new System.Drawing.Point(3, 3);
            this.dataGridViewExceptionRequestCodes.MultiSelect = false;
            this.dataGridViewExceptionRequestCodes.Name = "dataGridViewExceptionRequestCodes";
            this.dataGridViewExceptionRequestCodes.ReadOnly = true;
            this.dataGridViewExceptionRequestCodes.RowHeadersVisible = false;
            this.dataGridViewExceptionRequestCodes.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToDisplayedHeaders;
            this.dataGridViewExceptionRequestCodes.RowTemplate.Height = 18;
            this.dataGridViewExceptionRequestCodes.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridViewExceptionRequestCodes.Size = new System.Drawing.Size(402, 386);
            this.dataGridViewExceptionRequestCodes.TabIndex = 1;
            this.dataGridViewExceptionRequestCodes.SelectionChanged += new System.EventHandler(this.dataGridViewExceptionRequestCodes_SelectionChanged);
            // 
            // 请求码DataGridViewTextBoxColumn1
            // 
            this.请求码DataGridViewTextBoxColumn1.DataPropertyName = "请求码";
            this.请求码DataGridViewTextBoxColumn1.FillWeight = 250F;
            this.请求码DataGridViewTextBoxColumn1.HeaderText = "请求码";
            this.请求码DataGridViewTextBoxColumn1.Name = "请求码DataGridViewTextBoxColumn1";
            this.请求码DataGridViewTextBoxColumn1.ReadOnly = true;
            // 
            // 请求次数DataGridViewTextBoxColumn1
            // 
            this.请求次数DataGridViewTextBoxColumn1.DataPropertyName = "请求次数";
            this.请求次数DataGridViewTextBoxColumn1.HeaderText = "请求次数";
            this.请求次数DataGridViewTextBoxColumn1.Name = "请求次数DataGridViewTextBoxColumn1";
            this.请求次数DataGridViewTextBoxColumn1.ReadOnly = true;
            // 
            // 异常次数DataGridViewTextBoxColumn
            // 
            this.异常次数DataGridViewTextBoxColumn.DataPropertyName = "异常次数";
            this.异常次数DataGridViewTextBoxColumn.HeaderText = "异常次数";
            this.异常次数DataGridViewTextBoxColumn.Name = "异常次数DataGridViewTextBoxColumn";
            this.异常次数DataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // dataSetExceptions
            // 
            this.dataSetExceptions.DataSetName = "Exceptions";
            this.dataSetExceptions.Tables.AddRange(new System.Data.DataTable[] {
            this.dataTableExceptionRequests,
            this.dataTableExceptionRecords});
            // 
            // dataTableExceptionRequests
            // 
            this.dataTableExceptionRequests.Columns.AddRange(new System.Data.DataColumn[] {
            this.dataColumnExceptionRequestCode,
            this.dataColumnExceptionRequestCount,
            this.dataColumnExceptionExceptionCount});
            this.dataTableExceptionRequests.TableName = "ExceptionRequests";
            // 
            // dataColumnExceptionRequestCode
            // 
            this.dataColumnExceptionRequestCode.ColumnName = "请求码";
            // 
            // dataColumnExceptionRequestCount
            // 
            this.dataColumnExceptionRequestCount.ColumnName = "请求次数";
            this.dataColumnExceptionRequestCount.DataType = typeof(decimal);
            // 
            // dataColumnExceptionExceptionCount
            // 
            this.dataColumnExceptionExceptionCount.ColumnName = "异常次数";
            this.dataColumnExceptionExceptionCount.DataType = typeof(decimal);
            // 
            // dataTableExceptionRecords
            // 
            this.dataTableExceptionRecords.Columns.AddRange(new System.Data.DataColumn[] {
            this.dataColumnExceptionRequestTime,
            this.dataColumnExceptionResult,
            this.dataColumnExceptionMessage});
            this.dataTableExceptionRecords.TableName = "ExceptionRecords";
            // 
            // dataColumnExceptionRequestTime
            // 
            this.dataColumnExceptionRequestTime.ColumnName = "请求时间";
            this.dataColumnExceptionRequestTime.DataType = typeof(System.DateTime);
            // 
            // dataColumnExceptionResult
            // 
            this.dataColumnExceptionResult.ColumnName = "返回值";
            // 
            // dataColumnExceptionMessage
            // 
            this.dataColumnExceptionMessage.ColumnName = "信息";
            // 
            // dataGridViewExceptionRecords
            // 
            this.dataGridViewExceptionRecords.AllowUserToAddRows = false;
            this.dataGridViewExceptionRecords.AllowUserToDeleteRows = false;
            this.dataGridViewExceptionRecords.AllowUserToResizeRows = false;
            this.dataGridViewExceptionRecords.AutoGenerateColumns = false;
            this.dataGridViewExceptionRecords.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridViewExceptionRecords.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dataGridViewExceptionRecords.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewExceptionRecords.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.请求时间DataGridViewTextBoxColumn,
            this.返回值DataGridViewTextBoxColumn,
            this.信息DataGridViewTextBoxColumn});
            this.dataGridViewExceptionRecords.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridViewExceptionRecords.Location = new System.Drawing.Point(3, 3);
            this.dataGridViewExceptionRecords.Name = "dataGridViewExceptionRecords";
            this.dataGridViewExceptionRecords.ReadOnly = true;
            this.dataGridViewExceptionRecords.RowHeadersVisible = false;
            this.dataGridViewExceptionRecords.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToDisplayedHeaders;
            this.dataGridViewExceptionRecords.RowTemplate.Height = 18;
            this.dataGridViewExceptionRecords.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridViewExceptionRecords.Size = new System.Drawing.Size(436, 386);
            this.dataGridViewExceptionRecords.TabIndex = 0;
            // 
            // 请求时间DataGridViewTextBoxColumn
            // 
            this.请求时间DataGridViewTextBoxColumn.DataPropertyName = "请求时间";
            this.请求时间DataGridViewTextBoxColumn.FillWeight = 70F;
            this.请求时间DataGridViewTextBoxColumn.HeaderText = "请求时间";
            this.请求时间DataGridViewTextBoxColumn.Name = "请求时间DataGridViewTextBoxColumn";
            this.请求时间DataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // 返回值DataGridViewTextBoxColumn
            // 
            this.返回值DataGridViewTextBoxColumn.DataPropertyName = "返回值";
            this.返回值DataGridViewTextBoxColumn.FillWeight = 50F;
            this.返回值DataGridViewTextBoxColumn.HeaderText = "返回值";
            this.返回值DataGridViewTextBoxColumn.Name = "返回值DataGridViewTextBoxColumn";
            this.返回值DataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // 信息DataGridViewTextBoxColumn
            // 
            this.信息DataGridViewTextBoxColumn.DataPropertyName = "信息";
            this.信息DataGridViewTextBoxColumn.HeaderText = "信息";
            this.信息DataGridViewTextBoxColumn.Name = "信息DataGridViewTextBoxColumn";
            this.信息DataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // comboBoxData
            // 
            this.comboBoxData.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxData.FormattingEnabled = true;
            this.comboBoxData.Location = new System.Drawing.Point(753, 12);
            this.comboBoxData.Name = "comboBoxData";
            this.comboBoxData.Size = new System.Drawing.Size(121, 20);
            this.comboBoxData.TabIndex = 1;
            this.comboBoxData.SelectedIndexChanged += new System.EventHandler(this.comboBoxData_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(670, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(77, 12);
            this.label1.TabIndex = 2;
            this.label1.Text = "按数据过滤：";
            // 
            // FormStatistics
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(886, 448);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.comboBoxData);
            this.Controls.Add(this.tabControl1);
            this.Name = "FormStatistics";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "日志分析";
            this.Load += new System.EventHandler(this.FormStatistics_Load);
            this.tabControl1.ResumeLayout(false);
            this.tabPagePressure.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chartPressure)).EndInit();
            this.tabPagePeformance.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridPerformance)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataSetPerformance)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataTablePerformance)).EndInit();
            this.tabPageException.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewExceptionRequestCodes)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataSetExceptions)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataTableExceptionRequests)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataTableExceptionRecords)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewExceptionRecords)).EndInit();
            this.dataGridViewExceptionRequestCodes.DataMember = "ExceptionRequests";
            this.dataGridViewExceptionRequestCodes.DataSource = this.dataSetExceptions;
            this.dataGridViewExceptionRecords.DataMember = "ExceptionRecords";
            this.dataGridViewExceptionRecords.DataSource = this.dataSetExceptions;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

		public FormStatistics()
		{
			this.InitializeComponent();
		}

        #region Form


        private void FormStatistics_Load(object sender, EventArgs e)
        {
            // enumData truncates this to midnight: with now at the 10th 15:00 the range runs from
            // the 3rd 00:00 to the 11th 00:00, eight calendar days.
            this.enumData(DateTime.Now - TimeSpan.FromDays(7));
        }
        private void enumData(DateTime date)
        {
            SQLiteConnection conn = City.Server.LogManager.OpenDbConnection();
            DateTime fromDate = date.Date;
            DateTime tomorrow = DateTime.Now.Date + TimeSpan.FromDays(1);

            // The combo starts empty, so setting SelectedIndex to 0 raises SelectedIndexChanged
            // and all three statistics run now, before the data values below are added.
            this.Invoke(new Action(() =>
            {
                comboBoxData.Items.Add("<不过滤>");
                comboBoxData.SelectedIndex = 0;
            }));

            try
            {
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    // Tick values are formatted into the SQL text; the bounds match because 请求时间
                    // is stored as ticks.
                    cmd.CommandText = string.Format("SELECT DISTINCT 请求数据 FROM MAIN WHERE 请求时间>={0} AND 请求时间<{1} ORDER BY 请求数据", fromDate.Ticks, tomorrow.Ticks);

                    Action add_data_action = null;

                    using (SQLiteDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // One delegate is reused for every row. Invoke blocks until it runs,
                            // so dr[0] is read while the reader still sits on the current row.
                            if (add_data_action == null)
                                add_data_action = new Action(() => { comboBoxData.Items.Add(dr[0]); });
                            this.Invoke(add_data_action);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any query failure ends the enumeration with a message box; items already added
                // stay in the list.
                this.Invoke(new Action(() => { MessageBox.Show(this, "枚举数据时发生异常：" + ex.Message, "异常"); }));
            }
        }
        /// <summary>
        /// Every selection change requeries all three tabs with the current filter.
        /// </summary>
        private void comboBoxData_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.pressureFromWeek();
            this.performanceFromDate(DateTime.Now - TimeSpan.FromDays(7));
            this.exceptionFromDate(DateTime.Now - TimeSpan.FromDays(7));
        }


        /// <summary>
        /// True for every entry except the no-filter sentinel text added by enumData.
        /// </summary>
        private bool HasDataFilter
        {
            get
            {
                bool hasDataFilter = false;
                this.Invoke(new Action(() => { hasDataFilter = (comboBoxData.Text != "<不过滤>"); }));
                return hasDataFilter;
            }
        }
        private string DataFilter
        {
            get
            {
                string dataFilter = null;
                this.Invoke(new Action(() => { dataFilter = comboBoxData.Text; }));
                return dataFilter;
            }
        }


        #endregion

        #region 压力

        /// <summary>
        /// Two passes: the first finds which threads handled requests in the week and makes one int
        /// column per thread, the second counts each day's requests per thread into a row per day.
        /// The chart then shows one stacked series per thread.
        /// </summary>
        private void pressureFromWeek()
        {
            /* 取某一周的用户请求数据。*/

            DateTime tomorrow = DateTime.Now.Date + TimeSpan.FromDays(1);
            // With today the 10th, tomorrow is the 11th 00:00 and weekAgo the 4th 00:00, exactly
            // seven days, one day fewer than the range the other statistics use.
            DateTime weekAgo = tomorrow - TimeSpan.FromDays(7);
            SQLiteConnection conn = City.Server.LogManager.OpenDbConnection();
            DataTable tableResult;
            DataColumn columnDate;

            #region 枚举数据

            {
                tableResult = new System.Data.DataTable();
                // Column 0 holds the date; the series loop below starts at column 1 to skip it.
                columnDate = tableResult.Columns.Add("Date", typeof(DateTime));

                bool noThread = true;
                // 枚举有哪些线程有过处理。
                try
                {
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        string datafilter = "";
                        // HasDataFilter and DataFilter each read the combo through Invoke, so a
                        // command uses the selection current when it is built.
                        if (HasDataFilter)
                        {
                            datafilter = "AND 请求数据 = @dataFilter";
                            cmd.Parameters.AddWithValue("@dataFilter", DataFilter);
                        }
                        cmd.CommandText = string.Format("SELECT MAIN.处理线程 FROM MAIN WHERE 请求时间>={0} AND 请求时间<{1} {2} GROUP BY 处理线程 ORDER BY 处理线程 ASC", weekAgo.Ticks, tomorrow.Ticks, datafilter);

                        using (SQLiteDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // This name is also the lookup key in the second pass, so both
                                // format strings must stay identical.
                                tableResult.Columns.Add(string.Format("线程 {0}", dr[0]), typeof(int));
                                noThread = false;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.Invoke(new Action(() => { MessageBox.Show(this, "统计日志线程数量时发生异常：" + ex.Message, "异常"); }));
                    return;
                }

                // With no requests in the week the chart is emptied and only the title explains
                // why.
                if (noThread)
                {
                    this.Invoke(new Action(() =>
                    {
                        chartPressure.Titles[0].Text = string.Format("自 {0} 到目前没有收到请求", weekAgo.ToShortDateString());
                        chartPressure.Series.Clear();
                        chartPressure.DataSource = tableResult;
                    }));
                    return;
                }

                // 枚举一周的日期。
                for (int n = 7; n > 0; n--)
                {
                    // n from 7 down to 1 gives rows 0..6 holding the 4th..10th when today is the
                    // 10th.
                    DataRow rowDate = tableResult.NewRow();
                    rowDate[columnDate] = tomorrow - TimeSpan.FromDays(n);
                    tableResult.Rows.Add(rowDate);
                }
            }

            #endregion

            #region 枚举数据

            for (int n = 7; n > 0; n--)
            {
                DateTime day = tomorrow - TimeSpan.FromDays(n);
                DateTime dayEnd = day + TimeSpan.FromDays(1);
                try
                {
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        string datafilter = "";
                        if (HasDataFilter)
                        {
                            datafilter = "AND 请求数据 = @dataFilter";
                            cmd.Parameters.AddWithValue("@dataFilter", DataFilter);
                        }
                        cmd.CommandText = string.Format("SELECT MAIN.处理线程, COUNT(MAIN.ID) FROM MAIN WHERE 请求时间>={0} AND 请求时间<{1} {2} GROUP BY 处理线程 ORDER BY 处理线程", day.Ticks, dayEnd.Ticks, datafilter);

                        using (SQLiteDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                int thread = Convert.ToInt32(dr[0]);
                                // A thread seen only now, and absent from the first pass, has no
                                // column and is skipped.
                                int columnIndex = tableResult.Columns.IndexOf(string.Format("线程 {0}", dr[0]));
                                if (columnIndex < 0) continue;

                                // Row 7 - n pairs with the date rows above: n = 7 writes row 0, n
                                // = 1 writes row 6 (today). Cells of a thread idle that day stay
                                // DBNull.
                                tableResult.Rows[7 - n].SetField(columnIndex, dr[1]);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.Invoke(new Action(() => { MessageBox.Show(this, "统计日志请求数量时发生异常：" + ex.Message, "异常"); }));
                    return;
                }
            }

            #endregion

            #region 添加图表

            this.Invoke(new Action(() =>
                {
                    // The title names the filter value when one is set.
                    if (HasDataFilter)
                        chartPressure.Titles[0].Text = string.Format("统计从 {0} 到目前针对 {1} 的请求", weekAgo.ToShortDateString(), DataFilter);
                    else
                        chartPressure.Titles[0].Text = string.Format("统计从 {0} 到目前所收到的请求", weekAgo.ToShortDateString());
                    chartPressure.Series.Clear();
                    chartPressure.DataSource = tableResult;
                    // Each thread column becomes its own StackedBar series, so the bars for one
                    // date stack the per-thread counts.
                    for (int n = 1; n < tableResult.Columns.Count; n++)
                    {
                        Series s = chartPressure.Series.Add(tableResult.Columns[n].ColumnName);
                        s.XValueMember = "Date";
                        s.YValueMembers = tableResult.Columns[n].ColumnName;
                        s.IsValueShownAsLabel = true;
                        s.ChartType = SeriesChartType.StackedBar;
                    }
                }));

            #endregion
        }

        #endregion

        #region 性能

        /// <summary>
        /// Fills the performance table with, per request code, the request count and the average of
        /// each timing column since date's midnight, rounded to three decimals.
        /// </summary>
        private void performanceFromDate(DateTime date)
        {
            SQLiteConnection conn = City.Server.LogManager.OpenDbConnection();
            DataTable tablePerformance = this.dataSetPerformance.Tables[0];
            DateTime fromDate = date.Date;
            DateTime tomorrow = DateTime.Now.Date + TimeSpan.FromDays(1);
            try
            {
                // Cleared first so a requery replaces the rows instead of appending to them.
                tablePerformance.Clear();
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    string datafilter = "";
                    if (this.HasDataFilter)
                    {
                        datafilter = "AND 请求数据 = @dataFilter";
                        cmd.Parameters.AddWithValue("@dataFilter", DataFilter);
                    }

                    cmd.CommandText = string.Format("SELECT 请求指令, COUNT(ID), AVG(返回耗时), AVG(接收耗时), AVG(回传耗时), AVG(等待耗时), AVG(处理耗时) FROM MAIN WHERE 请求时间>={0} AND 请求时间<{1} {2} GROUP BY 请求指令 ORDER BY 请求指令", fromDate.Ticks, tomorrow.Ticks, datafilter);
                    using (SQLiteDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            DataRow newRow = tablePerformance.NewRow();
                            newRow[0] = dr[0];
                            newRow[1] = dr[1];
                            // Math.Round on decimal rounds halves to even: 12.34567 becomes
                            // 12.346, 0.0005 becomes 0.000.
                            newRow[2] = Math.Round(Convert.ToDecimal(dr[2]), 3);
                            newRow[3] = Math.Round(Convert.ToDecimal(dr[3]), 3);
                            newRow[4] = Math.Round(Convert.ToDecimal(dr[4]), 3);
                            newRow[5] = Math.Round(Convert.ToDecimal(dr[5]), 3);
                            newRow[6] = Math.Round(Convert.ToDecimal(dr[6]), 3);
                            tablePerformance.Rows.Add(newRow);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.Invoke(new Action(() =>
                {
                    MessageBox.Show(this, "统计性能时发生异常：" + ex.Message, "异常");
                }));
            }
        }
        #endregion

        #region 异常

        /// <summary>
        /// Fills Tables[0] with, per request code, the total request count and how many of those
        /// returned '异常' or '失败'.
        /// </summary>
        private void exceptionFromDate(DateTime date)
        {
            SQLiteConnection conn = City.Server.LogManager.OpenDbConnection();
            DataTable tableExceptions = this.dataSetExceptions.Tables[0];
            DateTime fromDate = date.Date;
            DateTime tomorrow = DateTime.Now.Date + TimeSpan.FromDays(1);
            try
            {
                tableExceptions.Clear();
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    string datafilter = "";
                    if (HasDataFilter)
                    {
                        datafilter = "AND 请求数据 = @dataFilter";
                        cmd.Parameters.AddWithValue("@dataFilter", DataFilter);
                    }
                    // The CASE expression adds 1 for each failed or exceptional row, so the third
                    // column is a count. A code with 10 requests and 2 failures gives 10 and 2.
                    cmd.CommandText = string.Format("SELECT 请求指令, COUNT(ID), SUM(CASE WHEN 返回结果 = '异常' OR 返回结果 = '失败' THEN 1 ELSE 0 END) FROM MAIN WHERE 请求时间>={0} AND 请求时间<{1} {2} GROUP BY 请求指令 ORDER BY 请求指令", fromDate.Ticks, tomorrow.Ticks, datafilter);

                    using (SQLiteDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            DataRow newRow = tableExceptions.NewRow();
                            newRow[0] = Convert.ToString(dr[0]);
                            newRow[1] = Convert.ToDecimal(dr[1]);
                            newRow[2] = Convert.ToDecimal(dr[2]);
                            tableExceptions.Rows.Add(newRow);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.Invoke(new Action(() =>
                {
                    MessageBox.Show(this, "统计异常时发生异常：" + ex.Message, "异常");
                }));
            }
        }
        /// <summary>
        /// Fills Tables[1] with the failed or exceptional requests of one code since date's
        /// midnight, newest first, under the same data filter as the other tabs.
        /// </summary>
        private void exceptionRecordsFromDate(string requestCode, DateTime date)
        {
            SQLiteConnection conn = City.Server.LogManager.OpenDbConnection();
            DataTable tableExceptions = this.dataSetExceptions.Tables[1];
            DateTime fromDate = date.Date;
            DateTime tomorrow = DateTime.Now.Date + TimeSpan.FromDays(1);
            try
            {
                tableExceptions.Clear();
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    string datafilter = "";
                    if (HasDataFilter)
                    {
                        datafilter = "AND 请求数据 = @dataFilter";
                        cmd.Parameters.AddWithValue("@dataFilter", DataFilter);
                    }

                    cmd.CommandText = string.Format("SELECT 请求时间, 返回结果, 异常信息 FROM MAIN WHERE (返回结果 = '失败' OR 返回结果 = '异常') AND 请求指令 = @requestCode AND 请求时间>={0} AND 请求时间<{1} {2} ORDER BY 请求时间 DESC", fromDate.Ticks, tomorrow.Ticks, datafilter);
                    // The request code is bound as a parameter, like the data filter.
                    cmd.Parameters.AddWithValue("@requestCode", requestCode);

                    using (SQLiteDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            DataRow newRow = tableExceptions.NewRow();
                            // The stored tick count is turned back into a DateTime for display.
                            newRow[0] = new DateTime(dr.GetInt64(0));
                            newRow[1] = dr[1];
                            newRow[2] = dr[2];
                            tableExceptions.Rows.Add(newRow);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.Invoke(new Action(() =>
                {
                    MessageBox.Show(this, "查询异常记录时发生异常：" + ex.Message, "异常");
                }));
            }
        }

        /// <summary>
        /// Loads the failure records of whichever request code row is selected in the left grid.
        /// </summary>
        private void dataGridViewExceptionRequestCodes_SelectionChanged(object sender, EventArgs e)
        {
            // Selection can become empty, for example when the table is cleared; nothing is loaded
            // then.
            if (this.dataGridViewExceptionRequestCodes.SelectedRows.Count < 1) return;

            DataGridViewRow row = this.dataGridViewExceptionRequestCodes.SelectedRows[0];
            DataRowView data = (DataRowView)row.DataBoundItem;
            if (data == null) return;

            // Reads the code from the bound row rather than the grid cell, so user column
            // reordering has no effect.
            string request = Convert.ToString(data["请求码"]);
            this.exceptionRecordsFromDate(request, DateTime.Now - TimeSpan.FromDays(7));
        }

        #endregion
    }
}
