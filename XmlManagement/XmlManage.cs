/*
 * Holds one XML document in memory for a settings file. The constructor loads it from a folder,
 * or, if the file or folder is missing, creates the folder and starts from the given markup
 * instead. Callers then change the tree with the add, replace and remove helpers, read children
 * with GetElements, and persist it with XmlWrite, which saves into the same folder kept in Path.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Linq;
using System.IO;

/// <summary>
/// 使用する前にプロジェクトで.System.Xml.Linq.dllの参照設定すること
/// `using System.Xml.Linq;`は必須
/// </summary>

namespace XmlManagement
{
    public class XmlManage
    {
        //Xmlファイルを&XmlDocumentに読み込み
        protected internal XDocument XmlDocument { get; set; }

        //SaveXmlPath
        protected internal string Path { get; set; }

        //GetApplicationDataPath
        protected internal static string GetUserAppDataPath()
        {
            string strPath = Application.UserAppDataPath;
            // Drops the last path segment, so "a\b\c" becomes "a\b".
            string strROMofile = strPath.Substring(0, strPath.LastIndexOf("\\"));
            return strROMofile;
        }

        /// <summary>オーバーロード
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="xmlRootDoc"></param>
        public XmlManage(string fileName, string xmlRootDoc) :this(fileName,xmlRootDoc,GetUserAppDataPath()) { }

        /// <summary>Constructor
        /// 設定ファイルが崩れていたら再構築して更新
        /// </summary>
        /// <param name="filename">ファイル名</param>
        /// <param name="xmlRootDoc">ルートエレメント名</param>
        /// <param name="path">ファイルパス</param>
        public XmlManage(string fileName, string xmlRootDoc, string path)
        {
            // 0 means loaded, 1 a missing file, 2 a missing folder; other load errors, such as
            // malformed XML, are not caught and leave the constructor.
            int Succeed = 0;
            Path = path;

            try {
                XmlDocument = XDocument.Load(Path + "\\" + fileName);
            }
            catch (FileNotFoundException) {
                Succeed = 1;
            }
            catch(DirectoryNotFoundException) {
                Succeed = 2;
            }
           if (Succeed != 0)
            {
                    // Only the folder is created here; the file itself is not written until
                    // XmlWrite is called.
                    if (!System.IO.Directory.Exists(Path))
                    {
                        System.IO.Directory.CreateDirectory(Path);
                    }
                    // xmlRootDoc must be whole, well-formed markup such as "<Settings />", not
                    // just a root name, or Parse throws.
                    XmlDocument = XDocument.Parse(xmlRootDoc);
            }
        }

        /// <summary>Xmlバックアップ
        /// </summary>
        /// <param name="fileName">ファイルネーム</param>
        public void XmlRestore(string fileName) {
            // If Load throws, XmlDocument keeps the document loaded before, so the current data
            // stays usable.
            XmlDocument = XDocument.Load(fileName);
        }

        /// <summary>Xmlを上書きセーブ
        /// </summary>
        /// <param name="fileName">ファイルネーム</param>
        public void XmlWrite(string fileName)
        {
            // Saves under Path, while XmlRestore takes fileName as given, so the two only match
            // when fileName is a full path.
            XmlDocument.Save(Path + "\\" + fileName);
        }
    
        /// <summary>XmlDoc情報をゲット
        /// </summary>
        /// <returns></returns>
        public XDocument GetXmlDoc()
        {
            return XmlDocument;
        }

        /// <summary>Xmlに要素データ追加
        /// </summary>
        /// <param name="element">追加データ</param>
        protected internal void AddElement(XElement element)
        {
            // The new element becomes the last child of the root.
            XmlDocument.Root.Add(element);
        }

        /// <summary>Xmlの置き換え
        /// </summary>
        /// <param name="target">置きかえるタグ</param>
        /// <param name="repElement">置き換えるタグ</param>
        protected internal void ReplaceElement(XElement target, XElement repElement)
        {
            // target must still have a parent in a tree, or ReplaceWith throws.
            target.ReplaceWith(repElement);
        }

        /// <summary>Xmlタグを削除
        /// </summary>
        /// <param name="target">削除するタグ</param>
        protected internal void RemoveElement(XElement target)
        {
            // As with ReplaceElement, target needs a parent, or Remove throws.
            target.Remove();
        }

        /// <summary>子孫列挙
        /// </summary>
        /// <param name="rootElement">根となる要素</param>
        /// <param name="getElement">取得する要素のパス</param>
        /// <returns></returns>
        protected internal List<XElement> GetElements(string rootElement, string getElement)
        {
            var xmlList = new List<XElement>(); //第一引数のXmlElementから第二引数のXmlElementを絞って<XmlElement>のリストにして一つづつListに加えていく
            try
            {
                // Elements(rootElement) on the document matches only the root itself, so a root of
                // <Settings> with <Item> children gives each <Item> for ("Settings", "Item"); any
                // other root name, or deeper nesting, gives an empty list.
                foreach (var getDoc in XmlDocument.Elements(rootElement).Elements(getElement))
                {
                    xmlList.Add(getDoc);
                }
            }catch(InvalidOperationException)
            {
                //rootElementの取得が失敗
            }

            return xmlList;
        }


    }
}
