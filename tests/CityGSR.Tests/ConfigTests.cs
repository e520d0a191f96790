using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using City.Server;
using Xunit;

namespace CityGSR.Tests
{
    /// <summary>The configuration: Deploy-Map.xml, FormConfigItem, FormGroup, and FormLogClear's choice of files.</summary>
    [Collection("Program")]
    public class ConfigTests
    {
        readonly ProgramFixture program;
        readonly string configPath = Path.Combine(Path.GetTempPath(), "CityGSR.Tests.config");
        /// <summary>
        /// ServerConfig.Load takes its map list from this file, not from configPath. The tests
        /// below overwrite it before each Load.
        /// </summary>
        readonly string deployPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "conf", "Deploy-Map.xml");

        public ConfigTests(ProgramFixture program)
        {
            this.program = program;
        }

        [Fact]
        public void Frequency_ReadsBackAsWritten()
        {
            foreach (string name in new[] { "Normal", "High", "Low", "SuperHigh" })
            {
                // Each frequency name written into Deploy-Map.xml must load back as the enum
                // member of the same name.
                File.WriteAllText(deployPath, "<Deploy-Map><MapItem><mapName>供水</mapName><mapPath>x</mapPath><cacheUpdateFrequency>" + name +
                    "</cacheUpdateFrequency><dataDsn>MapGISLocal,GS,sa,pwd</dataDsn></MapItem></Deploy-Map>");
                Assert.Equal((CacheUpdateFrequency)Enum.Parse(typeof(CacheUpdateFrequency), name), ServerConfig.Load(configPath).DomainConfigs.Single().CacheUpdateFrequency);
            }
            Assert.Equal(4, new[] { CacheUpdateFrequency.Disable, CacheUpdateFrequency.Daily, CacheUpdateFrequency.Hourly, CacheUpdateFrequency.QuarterHour }.Distinct().Count());

            // 无法读取的 Deploy-Map.xml: 报错, 而不是给出没有地图的配置 (之后保存会覆盖两个文件)
            File.WriteAllText(deployPath, "<Deploy-Map><MapItem>");
            Assert.ThrowsAny<System.Xml.XmlException>(() => ServerConfig.Load(configPath));
            // Leaves a readable Deploy-Map.xml with no maps, so later Loads in other tests do not
            // throw.
            File.WriteAllText(deployPath, "<Deploy-Map></Deploy-Map>");
        }

        [Fact]
        public void Config_KeepsUnsavedPortOverAddAndRefusesInvalidPort()
        {
            program.Ui(() =>
            {
                using (var form = new FormConfig())
                {
                    form.Show();
                    var port = ProgramFixture.Find<TextBox>(form, "textBoxPort");
                    int services = ProgramFixture.Find<ListView>(form, "listViewTiles").Items.Count;

                    // 添加服务后, 未保存的端口仍是用户输入的
                    port.Text = "12345";
                    // The hook is registered before the click because iAdd shows FormConfigItem
                    // and returns only once that dialog is closed. The hook presses the dialog's
                    // OK.
                    ProgramFixture.WhenShown(shown => shown is FormConfigItem, shown => ProgramFixture.Find<Button>(shown, "iOK").PerformClick());
                    ProgramFixture.Find<Button>(form, "iAdd").PerformClick();
                    Assert.Equal(services + 1, ProgramFixture.Find<ListView>(form, "listViewTiles").Items.Count);
                    Assert.Equal("12345", port.Text);

                    // 非数字端口: 提示, 不保存, 窗口不关闭
                    string saved = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CityGSR.config"));
                    port.Text = "abc";
                    string shownText = null;
                    // The warning is recognised by carrying the form's own caption. Closing it
                    // lets iSave's click return.
                    ProgramFixture.WhenShown(shown => shown != form && shown.Text == form.Text, shown => { shownText = shown.Text; shown.Close(); });
                    ProgramFixture.Find<Button>(form, "iSave").PerformClick();
                    Assert.Equal(form.Text, shownText);
                    Assert.Equal(DialogResult.None, form.DialogResult);
                    Assert.Equal(saved, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CityGSR.config")));
                }
            });
        }

        /// <summary>
        /// Shows the form non-modally so its controls can be set, then clicks the given button and
        /// reports the DialogResult it left.
        /// </summary>
        static DialogResult Edit(DomainConfig domainConfig, Action<FormConfigItem> edit, string button)
        {
            using (var form = new FormConfigItem(domainConfig))
            {
                form.Show();
                edit(form);
                ProgramFixture.Find<Button>(form, button).PerformClick();
                return form.DialogResult;
            }
        }

        [Fact]
        public void ConfigItem_AddedAndModifiedServicesSaveAndLoadBack()
        {
            var serverConfig = new ServerConfig();
            var added = new DomainConfig();
            var modified = new DomainConfig { Name = "排水", MapPath = "/maps/ps.xml", DataSource = "MapGISLocal", Database = "PS", UserName = "sa", Password = "pwd" };
            program.Ui(() =>
            {
                Assert.Equal(DialogResult.OK, Edit(added, form =>
                {
                    ProgramFixture.Find<TextBox>(form, "textBoxName").Text = "供水";
                    ProgramFixture.Find<TextBox>(form, "textBoxMapPath").Text = "/maps/gs.xml";
                    ProgramFixture.Find<TextBox>(form, "textBoxDataSource").Text = "ds1,ds2";
                    ProgramFixture.Find<TextBox>(form, "textBoxDatabase").Text = "db1,db2";
                    ProgramFixture.Find<TextBox>(form, "textBoxUserName").Text = "u1,u2";
                    ProgramFixture.Find<TextBox>(form, "textBoxPassword").Text = "p1,p2";
                    ProgramFixture.Find<CheckBox>(form, "checkBoxEnableCache").Checked = true;
                    ProgramFixture.Find<ComboBox>(form, "comboBoxFrequency").SelectedIndex = 2;
                    ProgramFixture.Find<CheckBox>(form, "checkBoxHighQuality").Checked = true;
                }, "iOK"));
                Assert.Equal(DialogResult.OK, Edit(modified, form =>
                {
                    ProgramFixture.Find<TextBox>(form, "textBoxMapPath").Text = "/maps/ps2.xml";
                    ProgramFixture.Find<CheckBox>(form, "checkBoxHuanyuan").Checked = true;
                    ProgramFixture.Find<CheckBox>(form, "checkBoxDisabled").Checked = true;
                }, "iOK"));
                // Cancel must leave the object untouched: Name stays "排水" below, while the two OK
                // edits above are kept.
                Assert.Equal(DialogResult.Cancel, Edit(modified, form => ProgramFixture.Find<TextBox>(form, "textBoxName").Text = "雨水", "iCancel"));
            });
            Assert.Equal("排水", modified.Name);
            Assert.True(modified.Disabled);
            serverConfig.DomainConfigs.Add(added);
            serverConfig.DomainConfigs.Add(modified);
            serverConfig.Save(configPath);

            Assert.Contains("<Disabled>true</Disabled>", File.ReadAllText(configPath));
            var loaded = ServerConfig.Load(configPath).DomainConfigs;
            // Field order is as joined below. SelectedIndex 2 loads back as frequency value 1, and
            // the untouched object keeps 0. Comma lists such as "ds1,ds2" survive as typed.
            Assert.Equal(
                new[] { "供水|/maps/gs.xml|ds1,ds2|db1,db2|u1,u2|p1,p2|True|1|False|True|False", "排水|/maps/ps2.xml|MapGISLocal|PS|sa|pwd|False|0|True|False|True" },
                loaded.Select(c => string.Join("|", c.Name, c.MapPath, c.DataSource, c.Database, c.UserName, c.Password, c.EnableCache, (int)c.CacheUpdateFrequency, c.Huanyuan, c.HighQuality, c.Disabled)));
        }

        [Fact]
        public void Group_WriteConfigAndReadConfigMoveServiceIntoGroupAndBack()
        {
            var serverConfig = new ServerConfig();
            serverConfig.DomainConfigs.Add(new DomainConfig { Name = "供水" });
            serverConfig.DomainConfigs.Add(new DomainConfig { Name = "排水" });
            program.Ui(() =>
            {
                using (var form = new FormGroup(serverConfig))
                {
                    form.Show();
                    var list = ProgramFixture.Find<ListView>(form, "listViewItems");
                    var tree = ProgramFixture.Find<TreeView>(form, "treeViewGroups");
                    Assert.Equal(new[] { "供水", "排水" }, list.Items.Cast<ListViewItem>().Select(item => item.Text));

                    // 拖拽 "排水" 到新分组
                    ListViewItem moved = list.Items[1];
                    // This stands in for a drag: a group node whose child carries the list item's
                    // Tag, with the item removed from the list. WriteConfig then reads the tree.
                    tree.Nodes.Add("东区").Nodes.Add(moved.Text).Tag = moved.Tag;
                    list.Items.Remove(moved);
                    form.WriteConfig();
                    Assert.Equal("东区", serverConfig.Groups);
                    // Services outside any group get an empty Group.
                    Assert.Equal(new[] { "", "东区" }, serverConfig.DomainConfigs.Select(c => c.Group));

                    // ReadConfig rebuilds the tree from serverConfig, so the moved service
                    // reappears under the first group.
                    form.ReadConfig();
                    Assert.Equal("排水", tree.Nodes[0].Nodes[0].Text);

                    // 分组改名: 只差大小写、含逗号或为空的名称不被接受 (分组以逗号连接保存, 读取时不分大小写)
                    tree.Nodes.Add("East");
                    Func<string, string> rename = label =>
                    {
                        // A rejected label leaves the node's old text, so each rejected try below
                        // still returns "西区". The "East" node added above makes "EAST" a case-only
                        // clash.
                        tree.Nodes[0].BeginEdit();
                        tree.Controls.OfType<TextBox>().Single().Text = label;
                        tree.Nodes[0].EndEdit(false);
                        return tree.Nodes[0].Text;
                    };
                    Assert.Equal("西区", rename("西区"));
                    Assert.Equal("西区", rename("EAST"));
                    Assert.Equal("西区", rename("东,西"));
                    Assert.Equal("西区", rename(" "));
                    // Removes "East" so the clear below starts from one group.
                    tree.Nodes.RemoveAt(1);

                    // iClear returns every grouped service to the list and leaves no groups.
                    ProgramFixture.Find<Button>(form, "iClear").PerformClick();
                    form.WriteConfig();
                    Assert.Equal("", serverConfig.Groups);
                    Assert.Equal(new[] { "", "" }, serverConfig.DomainConfigs.Select(c => c.Group));
                    Assert.Equal(2, list.Items.Count);
                }
            });
        }

        [Fact]
        public void LogClear_PicksOnlyFilesOlderThanThisMonth()
        {
            string folder = LogManager.LogFolder;
            string thisMonth = "His_" + DateTime.Now.ToString("yyyyMM") + ".db";
            // This differs from thisMonth only during the first six days of a month. For example,
            // on the 3rd, six days back falls in the previous month.
            string sevenDaysMonth = "His_" + DateTime.Now.AddDays(-6).ToString("yyyyMM") + ".db";
            string today = DateTime.Now.ToString("yyyy-MM-dd") + ".log";
            foreach (string name in new[] { "His_201001.db", thisMonth, sevenDaysMonth, "2010-01-01.log", "notes.log" })
                using (File.Open(Path.Combine(folder, name), FileMode.OpenOrCreate)) { }
            Assert.True(File.Exists(Path.Combine(folder, today)));

            Func<int, string[]> picked = index => program.Ui(() =>
            {
                using (var form = new FormLogClear())
                {
                    ProgramFixture.Find<ComboBox>(form, "comboBoxTime").SelectedIndex = index;
                    // GetClearFiles is private and reached by name, so renaming it breaks this
                    // test.
                    var files = (FileInfo[])typeof(FormLogClear).GetMethod("GetClearFiles", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, null);
                    return files.Select(file => file.Name).ToArray();
                }
            });
            // Index 1 keeps the current month and index 0 keeps seven days, as the asserts below
            // show. Names that are not His_ months or dated logs, like notes.log, are never
            // picked.
            string[] thisMonthPicked = picked(1);
            Assert.Contains("His_201001.db", thisMonthPicked);
            Assert.Contains("2010-01-01.log", thisMonthPicked);
            Assert.DoesNotContain(thisMonth, thisMonthPicked);
            Assert.DoesNotContain(today, thisMonthPicked);
            Assert.DoesNotContain("notes.log", thisMonthPicked);

            // 7 天: 含有保留日期的月份历史库不清理
            string[] sevenDaysPicked = picked(0);
            Assert.Contains("His_201001.db", sevenDaysPicked);
            Assert.DoesNotContain(sevenDaysMonth, sevenDaysPicked);
        }
    }
}
