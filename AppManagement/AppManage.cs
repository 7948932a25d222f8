/*
 * Keeps the application's settings and its list of tag groups in one XML file, ApData.xml, held in
 * memory by the XmlManage base and written back through XmlWrite after each change. A group is a
 * グループ element under グループ定義, with an integer ID attribute and its name as text. Add, Update and
 * CheckFormat keep IDs and names unique. CheckFormat rebuilds the document from the default
 * template and carries over only valid values, while the getters cast attributes unchecked. Before
 * a group is removed, an IGroupUsed is asked whether any tag still uses it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Reflection;

using XmlManagement;
using TagManagement;
using IGroupCheckInterface;

namespace AppManagement
{
    public class AppManage : XmlManage,IAppManage,IGroupCheck
    {
        #region インターフェースメンバ
        public string AppFileName
        {
            get { return fileName; }
        }

        public string AppFilePath
        {
            get { return base.Path; }
        }

        public AppManage()
            : this(XmlManage.GetUserAppDataPath())
        { }

        public AppManage(string path)
            : base(fileName, rootDocument, path)
        { }

        /// <summary>
        /// Returns -1 when the file version is older than dataVersion, 1 when it is newer and 0
        /// when they are equal. Throws InvalidOperationException when the version attribute is
        /// missing or will not parse as a float. Both versions are read in the invariant culture.
        /// </summary>
        public int CheckVersion()
        {
            int result = 0;
            float fileVersion;

            if (!float.TryParse((string)XmlDocument.Elements("付箋設定データ").Attributes("version").FirstOrDefault(), NumberStyles.Float, CultureInfo.InvariantCulture, out fileVersion))
            {
                //バージョン情報が取得できないエラー
                throw new InvalidOperationException();
            }

            // dataVersion is the constant "2.0", so a file marked "1.0" returns -1 and one marked
            // "2.5" returns 1; the float comparison is exact.
            float iniVersion = float.Parse(dataVersion, CultureInfo.InvariantCulture);

            if (fileVersion != iniVersion)
            {
                if (fileVersion < iniVersion)
                {
                    //ファイルのバージョンの方が小さい
                    result = -1;
                }
                else
                {
                    //ファイルのバージョンの方が大きい
                    result = 1;
                }
            }

            return result;
        }

        public List<KeyValuePair<int, string>> GetDatas()
        {
            List<KeyValuePair<int, string>> result = new List<KeyValuePair<int, string>>();
            // Pairs come back in document order; the ID cast throws when a group has no ID
            // attribute or a non-integer one.
            foreach (var xe in GetElements("付箋設定データ", "グループ定義").Elements("グループ"))
            {
                int key = (int)xe.Attribute("ID");
                string value = (string)xe;
                result.Add(new KeyValuePair<int, string>(key, value));
            }
            return result;
        }

        public KeyValuePair<int, string> GetPair(int groupId)
        {
            // Matches on every child of グループ定義, not only グループ elements; First below throws
            // InvalidOperationException when no ID matches.
            var xml = from x in XmlDocument.Root.Element("グループ定義").Elements()
                      where (int)x.Attribute("ID") == groupId
                      select x;
            return new KeyValuePair<int, string>((int)xml.First().Attribute("ID"), (string)xml.First());
        }

        public void Update(KeyValuePair<int, string> repPair)
        {
            // Any group already holding the new name causes a rejection, including the group being
            // renamed, so renaming to the current name throws ArgumentException.
            if (XmlDocument.Root.Element("グループ定義").Elements().Where(x => (string)x == repPair.Value).Count() != 0)
            {
                throw new ArgumentException();
            }

            var xml = from x in XmlDocument.Root.Element("グループ定義").Elements()
                      where (int)x.Attribute("ID") == repPair.Key
                      select x;

            // Exactly one element must carry the ID; zero or several throw before anything is
            // changed.
            if (xml.Count() != 1)
            {
                throw new InvalidOperationException();
            }
            xml.First().Value = repPair.Value;
            XmlWrite(fileName);
        }

        /// <summary>
        /// Returns the smallest unused ID from 0 up to the current maximum, else maximum + 1. With
        /// IDs 0, 1 and 3 the loop finds 2; with 0, 1 and 2 it returns 3. Max throws when there are
        /// no groups, and negative IDs are never handed out.
        /// </summary>
        internal int getNotUsedMinNumber()
        {
            var maxId = XmlDocument.Root.Element("グループ定義").Elements("グループ").Select(x => (int)x.Attribute("ID")).Max();
            var result = maxId + 1;
            for (int i = 0; i < maxId; i++)
            {
                if (XmlDocument.Root.Element("グループ定義").Elements().Where(x => (int)x.Attribute("ID") == i).Count() == 0)
                {
                    result = i;
                    break;
                }
            }
            return result;
        }

        public int Add(string groupName)
        {
            // Names must be unique; the ID is chosen afterwards, so a rejected name leaves the
            // document unchanged.
            if (XmlDocument.Root.Element("グループ定義").Elements().Where(x => (string)x == groupName).Count() != 0)
            {
                throw new ArgumentException();
            }

            int id = getNotUsedMinNumber();

            XElement xe = new XElement("グループ", new XAttribute("ID", id), groupName);
            XmlDocument.Root.Element("グループ定義").Add(xe);
            XmlWrite(fileName);

            return id;
        }

        /// <summary>
        /// Unlike the public Add, this neither checks nor chooses the ID, so the caller must know
        /// grpNumber is free; a clashing name is renamed rather than rejected.
        /// </summary>
        private int Add(string groupName, int grpNumber)
        {
            groupName = checkGroupName(groupName, grpNumber);

            XElement xe = new XElement("グループ", new XAttribute("ID", grpNumber), groupName);
            XmlDocument.Root.Element("グループ定義").Add(xe);
            XmlWrite(fileName);

            return grpNumber;
        }

        /// <summary>
        /// Appends "_" and the number until the name is free: a taken "未設定" with number 5 becomes
        /// "未設定_5", and if that is taken too, "未設定_5_5".
        /// </summary>
        private string checkGroupName(string groupName, int grpNumber)
        {
            if (XmlDocument.Root.Element("グループ定義").Elements().Where(x => (string)x == groupName).Count() != 0)
            {
                groupName += "_" + grpNumber.ToString();
                groupName = checkGroupName(groupName, grpNumber);
            }

            return groupName;
        }

        public void RemoveGroupId(int groupId, IGroupUsed tagManage)
        {
            // A group still used by a tag is refused with ApplicationException before the document
            // is touched.
            if (tagManage.IsGroupId(groupId))
            {
                throw new System.ApplicationException();
            }
            var xml = XmlDocument.Root.Element("グループ定義").Elements().Where(x => (int)x.Attribute("ID") == groupId);

            if (xml.Count() != 1)
            {
                throw new InvalidOperationException();
            }

            base.RemoveElement(xml.First());

            XmlWrite(fileName);
        }

        public int Count()
        {
            return XmlDocument.Root.Element("グループ定義").Elements("グループ").Count();
        }

        public int FirstItemKey()
        {
            // Returns the first group in document order; First throws when the list is empty.
            return (int)XmlDocument.Root.Element("グループ定義").Elements("グループ").First().Attribute("ID");
        }

        public void CheckGroupId(int groupId)
        {
            // Creates a placeholder group with exactly the requested ID when none exists, so a
            // tag's group ID always resolves.
            if (XmlDocument.Root.Element("グループ定義").Elements().Where(x => (int)x.Attribute("ID") == groupId).Count() == 0)
            {
                // The private Add already writes the file, so this path writes it twice.
                Add("未設定", groupId);
                XmlWrite(fileName);
            }
        }

        public int GetSelectedGroupId()
        {
            // The stored ID is returned as is, without checking that such a group exists.
            return (int)XmlDocument.Root.Element("グループ定義").Attribute("表示グループ");
        }

        public void SetSelectedGroupId(int groupId)
        {
            // No check is made that groupId names an existing group; CheckFormat falls back to the
            // first group when it does not.
            XmlDocument.Root.Element("グループ定義").Attribute("表示グループ").Value = groupId.ToString();
            XmlWrite(fileName);
        }
        #endregion

        private const string fileName = "ApData.xml";
        /// <summary>
        /// Default document used both for a new file and as the base CheckFormat rebuilds from:
        /// version, both display settings, interval 10 and one group with ID 0 and an empty name.
        /// dataVersion is a const, so using it here does not depend on field order.
        /// </summary>
        private static readonly string rootDocument = new XDocument
            (
             new XDeclaration("1.0", "utf-8", "yes"),
             new XElement("付箋設定データ",
                new XAttribute("version", dataVersion),
                new XElement("AP設定",
                    new XAttribute("変更日時表示", "1"),
                    new XAttribute("マウスオーバー", "0")
                ),
                new XElement("グループ定義",
                    new XAttribute("表示グループ", "0"),
                    new XAttribute("表示間隔", "10"),
                    new XElement("グループ", new XAttribute("ID", "0"),"")
                )
             )
           ).ToString();
        private const string dataVersion = "2.0";

        /// <summary>
        /// ファイルのフォーマットをバージョンアップに対応させてチェックする
        /// </summary>
        /// <param name="isRestore">外部ファイルから復元する際にtrue</param>
        public void CheckFormat(bool isRestore = false)
        {
            // With no file yet, the in-memory document is simply saved; a restore always goes
            // through the rebuild.
            if (!isRestore && !File.Exists(Path + "\\" + fileName))
            {
                XmlWrite(fileName);
                return;
            }

            XDocument doc = XDocument.Parse(rootDocument);
            int tempSelectedGroup;
            float tempInterval;
            List<KeyValuePair<int, string>> tempGroupDictionary;

            //新AP設定のフォーマット変更
            if(GetElements("付箋設定データ", "AP設定").Count != 0)
            { 
                // The template's AP設定 is dropped only when the loaded file has one to carry over;
                // otherwise the template defaults 1 and 0 stay.
                doc.Root.Element("AP設定").Remove();

                var xml = GetElements("付箋設定データ", "AP設定").First();
                int tempModifyDateDisplayMode;
                // A missing, non-integer or undefined value falls back to On; the mouse-over value
                // below falls back to Opacity the same way.
                if (int.TryParse((string)xml.Attribute("変更日時表示"), out tempModifyDateDisplayMode))
                {
                    if (!Enum.IsDefined(typeof(DisplayMode), tempModifyDateDisplayMode))
                    {
                        tempModifyDateDisplayMode = (int)DisplayMode.On;
                    }
                }
                else
                {
                    tempModifyDateDisplayMode = (int)DisplayMode.On;
                }

                int tempMouseOverMode;
                if (int.TryParse((string)xml.Attribute("マウスオーバー"), out tempMouseOverMode))
                {
                    if (!Enum.IsDefined(typeof(MouseOverMode), tempMouseOverMode))
                    {
                        tempMouseOverMode = (int)MouseOverMode.Opacity;
                    }
                }
                else
                {
                    tempMouseOverMode = (int)MouseOverMode.Opacity;
                }

                XElement xe = new XElement("AP設定"
                                        , new XAttribute("変更日時表示", tempModifyDateDisplayMode)
                                        , new XAttribute("マウスオーバー", tempMouseOverMode));

                doc.Root.Add(xe);

            }

            //新グループ定義のフォーマット変更
            doc.Root.Element("グループ定義").Remove();
            // First throws when the loaded file has no グループ定義.
            var xml2 = GetElements("付箋設定データ", "グループ定義").First();

            // A missing or unparsable selected group becomes 0 here and is checked against the
            // kept groups below.
            int.TryParse((string)xml2.Attribute("表示グループ"), out tempSelectedGroup);
            float.TryParse((string)xml2.Attribute("表示間隔"), NumberStyles.Float, CultureInfo.InvariantCulture, out tempInterval);
            // A failed parse also leaves 0, so both a missing and a zero interval become 10.
            if (tempInterval == 0)
            {
                tempInterval = 10;
            }

            tempGroupDictionary = new List<KeyValuePair<int, string>>();

            foreach (var xe in xml2.Elements("グループ"))
            {
                int tempGroup;
                int.TryParse((string)xe.Attribute("ID"), out tempGroup);
                string tempGroupName = (string)xe;

                // Negative IDs are dropped, and the first group wins on a repeated ID or name:
                // groups (0,""), (1,"A"), (1,"B") and (2,"A") keep only (0,"") and (1,"A"). An
                // unparsable ID counts as 0.
                if (tempGroup >= 0 &&
                    tempGroupDictionary.Where(n => n.Key == tempGroup).Count() == 0 &&
                    tempGroupDictionary.Where(n => n.Value == tempGroupName).Count() == 0)
                {
                    tempGroupDictionary.Add(new KeyValuePair<int, string>(tempGroup, tempGroupName));
                }
            }

            if (tempGroupDictionary.Where(n => n.Key == tempSelectedGroup).Count() == 0)
            {
                // With no groups kept, indexing [0] throws ArgumentOutOfRangeException.
                tempSelectedGroup = tempGroupDictionary[0].Key;
            }

            var xe2 = new XElement("グループ定義"
                                    , new XAttribute("表示グループ", tempSelectedGroup)
                                    , new XAttribute("表示間隔", tempInterval));
            foreach (var pair in tempGroupDictionary)
            {
                var xe3 = new XElement("グループ"
                                    , new XAttribute("ID", pair.Key)
                                    , pair.Value);
                xe2.Add(xe3);
            }

            doc.Root.Add(xe2);

            // The rebuilt document, carrying the template's version attribute, replaces the loaded
            // one before it is saved.
            XmlDocument = doc;
            XmlWrite(fileName);
        }

        public float GetIntervalTime()
        {
            // The float cast of the attribute parses in XML form, matching the culture-independent
            // write in SetIntervalTime.
            return (float)GetElements("付箋設定データ", "グループ定義").Attributes("表示間隔").First();
        }

        public void SetIntervalTime(float intervalTime)
        {
            // 読み出し（XML の変換）と同じく、カルチャに依らない形式で書く
            GetElements("付箋設定データ", "グループ定義").First().Attribute("表示間隔").Value = XmlConvert.ToString(intervalTime);
            XmlWrite(fileName);
        }


        public DisplayMode GetModifyDateDisplayMode()
        {
            // The stored integer is cast without a range check; only CheckFormat replaces
            // undefined values.
            return (DisplayMode)(int)GetElements("付箋設定データ", "AP設定").Attributes("変更日時表示").First();
        }

        public void SetModifyDateDisplayMode(DisplayMode mode)
        {
            // Only Off (0) and On (1) are accepted, so a value such as (DisplayMode)2 throws
            // before anything is written.
            if ((int)mode < (int)DisplayMode.Off || (int)mode > (int)DisplayMode.On)
            {
                throw new ArgumentException("変更日時表示に不正な値をセットしようとしました。");
            }
            GetElements("付箋設定データ", "AP設定").First().Attribute("変更日時表示").Value = ((int)mode).ToString();
            XmlWrite(fileName);
        }

        public MouseOverMode GetMouseOverMode()
        {
            return (MouseOverMode)(int)GetElements("付箋設定データ", "AP設定").Attributes("マウスオーバー").First();
        }

        public void SetMouseOverMode(MouseOverMode mode)
        {
            // Accepts only Opacity (0) through ComplementaryColor (1), which is the range
            // CheckFormat also enforces.
            if ((int)mode < (int)MouseOverMode.Opacity || (int)mode > (int)MouseOverMode.ComplementaryColor)
            {
                throw new ArgumentException("マウスオーバーに不正な値をセットしようとしました。");
            }
            GetElements("付箋設定データ", "AP設定").First().Attribute("マウスオーバー").Value = ((int)mode).ToString();
            XmlWrite(fileName);
        }
    }
}
