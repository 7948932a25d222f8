/*
 * xUnit tests for AppManage's settings file in a per-test temporary folder. Tests usually create a
 * fresh AppManage over the same folder for each call, so every assertion also proves the previous
 * call wrote to disk. They cover group id allocation, duplicate-name and in-use rejection, display
 * settings, enum range checks, version comparison, and upgrading and repairing version 1.0 files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using AppManagement;
using TagManagement;
using Xunit;

namespace TagTagMemo.Tests
{
    /// <summary>設定ファイル（グループ・表示設定・形式の更新）</summary>
    public class AppManageTests : IDisposable
    {
        private readonly TempDir dir = new TempDir();

        public void Dispose() { dir.Dispose(); }

        private static KeyValuePair<int, string> P(int id, string name) { return new KeyValuePair<int, string>(id, name); }

        /// <summary>
        /// Each call reads the file anew, so App().X() followed by App().Y() shows that X was
        /// saved.
        /// </summary>
        private AppManage App() { return new AppManage(dir.Path); }

        private AppManage OldFile(string body)
        {
            // Writes a version 1.0 root around the given raw XML, for the upgrade tests.
            File.WriteAllText(dir.File("ApData.xml"), "<付箋設定データ version=\"1.0\">" + body + "</付箋設定データ>");
            return App();
        }

        [Fact]
        public void Groups_AddRenameRemove_AreReadBackByNewInstance()
        {
            // 操作ごとに読み直して、それぞれが保存していることも確かめる
            App().CheckFormat();
            Assert.Equal(1, App().Add("仕事"));
            Assert.Equal(2, App().Add("趣味"));
            App().Update(P(1, "業務"));
            App().RemoveGroupId(2, new TagManage(dir.Path));

            // Group 0 with an empty name exists from the start; groups 1 and 2 were added, 1 was
            // renamed and 2 removed.
            Assert.Equal(new[] { P(0, ""), P(1, "業務") }, App().GetDatas());
        }

        [Fact]
        public void Add_GivesSmallestFreeIdThenNextAfterMax()
        {
            var app = App();
            app.Add("a");
            app.Add("b");
            app.Add("c");
            app.RemoveGroupId(1, new TagManage(dir.Path));
            // "a", "b" and "c" got 1, 2 and 3. Removing 1 frees it, so "d" takes 1, and "e" takes
            // 4, the next id after the maximum of 3.
            Assert.Equal(1, app.Add("d"));
            Assert.Equal(4, app.Add("e"));
        }

        [Fact]
        public void RemoveGroupId_GroupUsedByNote_ThrowsAndKeepsGroup()
        {
            var app = App();
            app.Add("仕事");
            var tags = new TagManage(dir.Path);
            tags.AddData(Notes.Make("n1", group: 1));

            Assert.Throws<ApplicationException>(() => app.RemoveGroupId(1, tags));
            // A count of 2 is the default group 0 plus group 1, which was kept.
            Assert.Equal(2, App().Count());
        }

        [Fact]
        public void AddOrRename_NameAlreadyUsed_ThrowsArgumentException()
        {
            var app = App();
            app.Add("仕事");
            app.Add("趣味");
            Assert.Throws<ArgumentException>(() => app.Add("趣味"));
            Assert.Throws<ArgumentException>(() => app.Update(P(1, "趣味")));
            // The failed add and rename leave the saved list as it was.
            Assert.Equal(new[] { P(0, ""), P(1, "仕事"), P(2, "趣味") }, App().GetDatas());
        }

        [Fact]
        public void DisplaySettings_AreReadBackByNewInstance()
        {
            App().SetIntervalTime(2.5f);
            App().SetModifyDateDisplayMode(DisplayMode.Off);
            App().SetMouseOverMode(MouseOverMode.ComplementaryColor);

            var again = App();
            Assert.Equal(2.5f, again.GetIntervalTime());
            Assert.Equal(DisplayMode.Off, again.GetModifyDateDisplayMode());
            Assert.Equal(MouseOverMode.ComplementaryColor, again.GetMouseOverMode());
        }

        [Fact]
        public void IntervalTime_UnderCommaDecimalCulture_SurvivesRestart()
        {
            // The value must read back as 2.5 under CommaCulture after saving, after CheckVersion
            // and after CheckFormat.
            CommaCulture.Run(() =>
            {
                App().CheckFormat();
                App().SetIntervalTime(2.5f);
                Assert.Equal(2.5f, App().GetIntervalTime());

                // 起動時と同じ順に確認と整合性チェックを通す
                var again = App();
                Assert.Equal(0, again.CheckVersion());
                again.CheckFormat();
                Assert.Equal(2.5f, App().GetIntervalTime());
            });
        }

        [Fact]
        public void SetMode_OutsideEnum_ThrowsArgumentException()
        {
            var app = App();
            // The values -1 and 2 are outside both two-value enums; each call throws and leaves
            // the defaults On and Opacity in place.
            Assert.Throws<ArgumentException>(() => app.SetModifyDateDisplayMode((DisplayMode)(-1)));
            Assert.Throws<ArgumentException>(() => app.SetModifyDateDisplayMode((DisplayMode)2));
            Assert.Throws<ArgumentException>(() => app.SetMouseOverMode((MouseOverMode)(-1)));
            Assert.Throws<ArgumentException>(() => app.SetMouseOverMode((MouseOverMode)2));
            Assert.Equal(DisplayMode.On, app.GetModifyDateDisplayMode());
            Assert.Equal(MouseOverMode.Opacity, app.GetMouseOverMode());
        }

        [Theory]
        [InlineData("1.0", -1)]
        [InlineData("2.0", 0)]
        [InlineData("2.1", 1)]
        public void CheckVersion_ComparesFileVersionWithDataVersion(string version, int expected)
        {
            // The root holds only a version. Versions older than 2.0 give -1, 2.0 gives 0 and
            // newer ones give 1.
            File.WriteAllText(dir.File("ApData.xml"), "<付箋設定データ version=\"" + version + "\" />");
            Assert.Equal(expected, App().CheckVersion());
        }

        [Fact]
        public void Upgrade_OlderFile_KeepsValidSettings()
        {
            var app = OldFile("<AP設定 変更日時表示=\"0\" マウスオーバー=\"1\" />"
                + "<グループ定義 表示グループ=\"2\" 表示間隔=\"3.5\"><グループ ID=\"0\">A</グループ><グループ ID=\"2\">B</グループ></グループ定義>");
            // Upgrading keeps every valid value and marks the file as current, so the new
            // instance's CheckVersion gives 0.
            app.CheckFormat(true);

            var again = App();
            Assert.Equal(0, again.CheckVersion());
            Assert.Equal(new[] { P(0, "A"), P(2, "B") }, again.GetDatas());
            Assert.Equal(2, again.GetSelectedGroupId());
            Assert.Equal(3.5f, again.GetIntervalTime());
            Assert.Equal(DisplayMode.Off, again.GetModifyDateDisplayMode());
            Assert.Equal(MouseOverMode.ComplementaryColor, again.GetMouseOverMode());
        }

        [Fact]
        public void Upgrade_BrokenOlderFile_IsRepaired()
        {
            // The broken input has a shown group (5) that does not exist, an interval of 0, a
            // repeated id 0, a repeated name "A" under id 1, and a negative id. The repair keeps
            // the first id 0 ("A") and id 3, and shows group 0. It resets the interval to 10 and
            // adds the missing AP設定 element with values 1 and 0.
            var app = OldFile("<グループ定義 表示グループ=\"5\" 表示間隔=\"0\"><グループ ID=\"0\">A</グループ><グループ ID=\"0\">B</グループ>"
                + "<グループ ID=\"1\">A</グループ><グループ ID=\"-1\">C</グループ><グループ ID=\"3\">D</グループ></グループ定義>");
            app.CheckFormat(true);

            Assert.Equal("<付箋設定データ version=\"2.0\"><AP設定 変更日時表示=\"1\" マウスオーバー=\"0\" />"
                + "<グループ定義 表示グループ=\"0\" 表示間隔=\"10\"><グループ ID=\"0\">A</グループ><グループ ID=\"3\">D</グループ></グループ定義></付箋設定データ>",
                XDocument.Load(dir.File("ApData.xml")).Root.ToString(SaveOptions.DisableFormatting));
        }
    }
}
