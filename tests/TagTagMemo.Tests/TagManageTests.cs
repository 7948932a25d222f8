/*
 * Tests for TagManage, the note store kept in a temporary folder. Most tests write through one
 * instance and read back through a fresh one from Reopen, so they check what was saved and not a
 * cached copy. Notes.Dump compares every public property, so an add, replace, delete or partial
 * update that changes any other field fails the comparison. The tests also cover group lookups,
 * exceptions for unknown or duplicated ids, id generation, reminder flags, the ResetTimer
 * callbacks and the splitting of comma-separated font strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TagManagement;
using Xunit;

namespace TagTagMemo.Tests
{
    /// <summary>付箋データファイル（付箋の保存・部分更新・通知情報・旧フォント文字列）</summary>
    public class TagManageTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test and disposes it afterwards, so every test
        /// gets its own empty folder.
        /// </summary>
        private readonly TempDir dir = new TempDir();
        /// <summary>
        /// Fixed reminder times make the equality and ToString("s") checks repeatable; T2 is later
        /// than T1.
        /// </summary>
        private static readonly DateTime T1 = new DateTime(2030, 5, 6, 7, 8, 9);
        private static readonly DateTime T2 = new DateTime(2030, 5, 7, 8, 9, 10);

        public void Dispose() { dir.Dispose(); }

        /// <summary>
        /// A new store on the same folder; reading through it shows what earlier instances saved.
        /// </summary>
        private TagManage Reopen() { return new TagManage(dir.Path); }

        [Fact]
        public void Notes_AddReplaceDelete_AreReadBackByNewInstance()
        {
            var store = Reopen();
            // The CRLF in the memo checks that line breaks survive alongside the other edits.
            var a = Notes.Make("a", text: "買い物\r\nメモ");
            store.AddData(a);
            store.AddData(Notes.Make("b"));
            // The note is changed in memory after AddData and then replaced through a separate
            // instance, so ReplaceData must store all of the new values.
            a.TextData = "済み";
            a.BackColor = "Pink";
            a.NotifyTime = T1;
            Reopen().ReplaceData(a);
            Reopen().DeleteData("b");

            var again = Reopen();
            Assert.Equal(Notes.Dump(a), Notes.Dump(again.GetData("a")));
            Assert.False(again.IsId("b"));
            Assert.True(again.IsId("a"));
        }

        [Fact]
        public void Memo_WithCrLf_ComesBackTheSame()
        {
            var store = Reopen();
            // The memo ends with two CRLFs, so any trimming of trailing line breaks would fail
            // here.
            store.AddData(Notes.Make("a", text: "一行目\r\n二行目\r\n\r\n"));
            Assert.Equal("一行目\r\n二行目\r\n\r\n", store.GetData("a").TextData);
            Assert.Equal("一行目\r\n二行目\r\n\r\n", Reopen().GetData("a").TextData);
        }

        [Fact]
        public void PartialUpdates_ChangeOnlyTheirFields()
        {
            var store = Reopen();
            var a = Notes.Make("a");
            store.AddData(a);
            store.AddData(Notes.Make("b"));
            // Each partial update runs on its own instance, so each one must load the earlier
            // changes and write them back; a lost update shows in the final comparison.
            Reopen().TagSizeChange("a", 321.5, 123.25);
            Reopen().TagPositionChange("a", -40, 55.5, "DISPLAY2");
            Reopen().SetTagOpacity("a", 0.4);
            Reopen().SetTagTextOpacity("a", 0.6);
            Reopen().SetTagRectRadius("a", true);

            // The expected note is the original object with the same changes applied by hand.
            a.PositionWidth = 321.5; a.PositionHeight = 123.25;
            a.PositionX = -40; a.PositionY = 55.5; a.MonitorName = "DISPLAY2";
            a.Opacity = 0.4; a.TextOpacity = 0.6; a.IsRoundCorner = true;
            var again = Reopen();
            Assert.Equal(Notes.Dump(a), Notes.Dump(again.GetData("a")));
            // Note b was never touched, so it must still equal a freshly made note.
            Assert.Equal(Notes.Dump(Notes.Make("b")), Notes.Dump(again.GetData("b")));
        }

        [Fact]
        public void PartialUpdates_UnderCommaDecimalCulture_AreReadBack()
        {
            // The same round trip runs under a culture whose decimal separator is a comma, so
            // values such as 321.5 and -40.5 must come back unchanged regardless of the current
            // culture.
            CommaCulture.Run(() =>
            {
                var a = Notes.Make("a");
                Reopen().AddData(a);
                Reopen().TagSizeChange("a", 321.5, 123.25);
                Reopen().TagPositionChange("a", -40.5, 55.5, "DISPLAY2");
                Reopen().SetTagOpacity("a", 0.4);
                Reopen().SetTagTextOpacity("a", 0.6);

                a.PositionWidth = 321.5; a.PositionHeight = 123.25;
                a.PositionX = -40.5; a.PositionY = 55.5; a.MonitorName = "DISPLAY2";
                a.Opacity = 0.4; a.TextOpacity = 0.6;
                Assert.Equal(Notes.Dump(a), Notes.Dump(Reopen().GetData("a")));
                // The file written under this culture must still make CheckVersion return 0.
                Assert.Equal(0, Reopen().CheckVersion());
            });
        }

        [Fact]
        public void GetBelongDatas_ReturnsOnlyThatGroup()
        {
            var store = Reopen();
            store.AddData(Notes.Make("a", group: 1));
            store.AddData(Notes.Make("b", group: 2));
            store.AddData(Notes.Make("c", group: 1));
            // A new instance returns group 1 as a then c, which leaves out b.
            Assert.Equal(new[] { "a", "c" }, Reopen().GetBelongDatas(1).Select(t => t.Id));
            // An unused group gives an empty sequence rather than null or an exception.
            Assert.Empty(store.GetBelongDatas(3));
            Assert.True(store.IsGroupId(2));
            Assert.False(store.IsGroupId(3));
        }

        [Fact]
        public void UnknownOrRepeatedId_ThrowsInvalidOperationException()
        {
            var store = Reopen();
            store.AddData(Notes.Make("a"));
            store.AddData(Notes.Make("d"));
            // Adding "d" twice leaves a duplicated id in the store.
            store.AddData(Notes.Make("d"));
            var actions = new Action<string>[]
            {
                id => store.GetData(id), id => store.ReplaceData(Notes.Make(id)), id => store.DeleteData(id),
                id => store.TagSizeChange(id, 1, 1), id => store.TagPositionChange(id, 1, 1, ""),
                id => store.SetTagOpacity(id, 1), id => store.SetTagTextOpacity(id, 1),
                id => store.SetTagRectRadius(id, true), id => store.VoidNotifyTime(id),
            };
            // Every operation must throw InvalidOperationException for an id that isn't stored.
            foreach (var act in actions)
            {
                Assert.Throws<InvalidOperationException>(() => act("x"));
            }
            // For the duplicated id, every operation except GetData (skipped by Skip(1)) must also
            // throw.
            foreach (var act in actions.Skip(1))
            {
                Assert.Throws<InvalidOperationException>(() => act("d"));
            }
            // After all the failed calls, note a is unchanged when reloaded.
            Assert.Equal(Notes.Dump(Notes.Make("a")), Notes.Dump(Reopen().GetData("a")));
        }

        [Fact]
        public void GetId_GivesDistinct28CharacterIds()
        {
            // 2000 ids are generated back to back, and each must be exactly 28 digits with no
            // repeats, so rapid calls must not collide.
            var ids = Enumerable.Range(0, 2000).Select(_ => TagManage.GetId()).ToList();
            Assert.All(ids, id => Assert.Matches("^[0-9]{28}$", id));
            Assert.Equal(ids.Count, ids.Distinct().Count());
        }

        [Fact]
        public void FiredReminder_IsVoidedAndReportsPopupAndSound()
        {
            var store = Reopen();
            var a = Notes.Make("a", time: T1);
            a.NotifySound = true; a.NotifySoundName = "bell.wav";
            var b = Notes.Make("b", time: T2);
            b.NotifyPopup = true; b.NotifySoundName = "quiet.wav";
            store.AddData(a);
            store.AddData(b);

            // Only a's reminder is voided, so b keeps its time.
            store.VoidNotifyTime("a");
            var again = Reopen();
            // A voided reminder is stored as DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, again.GetData("a").NotifyTime);
            Assert.False(again.IsNotifyTimePopup("a"));
            // a's sound file comes back because NotifySound is true. b has a sound name but
            // NotifySound is false, so it gives "". The unknown id x gives false and "" instead of
            // throwing.
            Assert.Equal("bell.wav", again.GetNotifySoundFile("a"));
            Assert.True(again.IsNotifyTimePopup("b"));
            Assert.Equal("", again.GetNotifySoundFile("b"));
            Assert.False(again.IsNotifyTimePopup("x"));
            Assert.Equal("", again.GetNotifySoundFile("x"));
        }

        [Fact]
        public void ResetTimer_CancelsAllThenReportsEachNoteWithTime()
        {
            var store = Reopen();
            store.AddData(Notes.Make("a", time: T1));
            store.AddData(Notes.Make("b"));
            store.AddData(Notes.Make("c", time: T2));
            store.AddData(Notes.Make("d", time: T1));
            // d has a time but it is voided, so ResetTimer must not report it.
            store.VoidNotifyTime("d");
            var calls = new List<string>();
            var again = Reopen();
            // Both callbacks append to one list, so the assertion checks call order as well as
            // content.
            again.CancelAllTimer = () => calls.Add("cancel");
            again.TimerSetCall = (id, time) => calls.Add(id + "@" + time.ToString("s"));

            again.ResetTimer();
            // Expected: one cancel, then a at T1 and c at T2. b has no time and d was voided, so
            // neither appears.
            Assert.Equal(new[] { "cancel", "a@" + T1.ToString("s"), "c@" + T2.ToString("s") }, calls);
        }

        /// <summary>
        /// The cases are: fields split on commas with surrounding spaces trimmed; a quoted field
        /// that keeps its commas and turns doubled quotes into single quotes; and an empty field
        /// between two commas, which gives "".
        /// </summary>
        [Theory]
        [InlineData("Arial, 12pt, style=Bold, Italic", "Arial", "12pt", "style=Bold", "Italic")]
        [InlineData("\"MS \"\"UI\"\", Gothic\" ,  9pt  ", "MS \"UI\", Gothic", "9pt")]
        [InlineData("a,,b", "a", "", "b")]
        public void CsvToList_SplitsVersion1FontStrings(string csv, params string[] expected)
        {
            Assert.Equal(expected, TagManage.csvToList(csv));
        }
    }
}
