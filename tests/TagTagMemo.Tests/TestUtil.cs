/*
 * Helpers shared by the tests: a throwaway data folder per test, a runner that applies a
 * comma-decimal culture for the length of a delegate, and a factory and dumper for Tag objects
 * used in every round-trip comparison.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using TagManagement;

namespace TagTagMemo.Tests
{
    /// <summary>テストごとの一時フォルダ（Linux では path + "\\" + 名前 がフォルダの横のファイルになるので一緒に消す）</summary>
    internal sealed class TempDir : IDisposable
    {
        /// <summary>
        /// A GUID makes the folder unique for each instance, so tests running in parallel never
        /// share files.
        /// </summary>
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ttm-" + Guid.NewGuid().ToString("N"));

        public TempDir() { Directory.CreateDirectory(Path); }

        /// <summary>XmlManage と同じ規則のファイル名</summary>
        public string File(string name) { return Path + "\\" + name; }

        public void Dispose()
        {
            // File.Delete does not throw for a missing file, so both names are removed
            // unconditionally.
            System.IO.File.Delete(File("ApData.xml"));
            System.IO.File.Delete(File("TagTagMemo.xml"));
            if (Directory.Exists(Path)) Directory.Delete(Path, true);
        }
    }

    /// <summary>小数点がコンマで、桁区切りがピリオドでないカルチャ（fr-FR と同じ区切り）で動かす</summary>
    internal static class CommaCulture
    {
        public static void Run(Action action)
        {
            var saved = CultureInfo.CurrentCulture;
            // Cloning InvariantCulture gives a writable culture that differs only in the two
            // separators set below.
            var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            comma.NumberFormat.NumberGroupSeparator = "\u00A0";
            CultureInfo.CurrentCulture = comma;
            // The finally block restores the culture even when an assertion throws, so later code
            // on this thread is unaffected.
            try { action(); } finally { CultureInfo.CurrentCulture = saved; }
        }
    }

    internal static class Notes
    {
        /// <summary>文字列項目がすべて null でない付箋</summary>
        public static Tag Make(string id, int group = 0, DateTime? time = null, string text = "memo")
        {
            // Every value is fixed, so two calls with the same arguments produce equal Dump
            // strings; tests rely on this for notes that should be untouched.
            return new Tag
            {
                Id = id, CreateDate = new DateTime(2024, 1, 2, 3, 4, 5), Classification = group,
                MonitorName = "DISPLAY1", PositionX = 10, PositionY = 20, PositionWidth = 200, PositionHeight = 100,
                BackColor = "#FFFFEE88", Opacity = 1, NotifyTime = time ?? DateTime.MinValue, NotifySoundName = "",
                TextFont = "Meiryo", TextFontSize = 9, TextFontWeight = "Normal", TextFontStyle = "Normal",
                TextColor = "Black", TextOpacity = 1, TextData = text,
            };
        }

        /// <summary>全プロパティの比較用文字列</summary>
        public static string Dump(Tag t)
        {
            // Both sides of each comparison use the same reflection call, so the "name=value"
            // parts line up property by property.
            return string.Join("|", typeof(Tag).GetProperties().Select(p => p.Name + "=" + p.GetValue(t)));
        }
    }
}
