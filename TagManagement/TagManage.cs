/*
 * Stores sticky-note (付箋) data as 付箋 elements under a versioned 付箋データ root in the XML document the
 * base class exposes, and converts each element to and from a Tag. CreateTag and CreateElement
 * form the strict mapping used by whole-tag reads and writes, while the per-field setters edit
 * attributes in place. Every method that changes data updates the in-memory tree and then calls
 * XmlWrite with the fixed file name. Most methods take a static lock shared by all instances.
 * CheckFormat rebuilds the document leniently from damaged or version 1.0 data and queues pending
 * notify times, which TimerSetup then hands to TimerSetCall; ResetTimer does the same from the
 * current document after cancelling through CancelAllTimer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Text.RegularExpressions;

namespace TagManagement
{
	/// <summary>
	/// 付箋のXMLファイルマネージャ
	/// </summary>
	public class TagManage : XmlManagement.XmlManage, IGroupUsed	{

		/// <summary>XMLファイル名</summary>
		const string fileName="TagTagMemo.xml";

		/// <summary>XMLファイルのデータバージョン</summary>
		const string dataVersion="3.0";

		/// <summary>XMLファイル初期ドキュメント</summary>
		static readonly string rootDocument = new XDocument(
													new XDeclaration("1.0", "utf-8", "yes"),
													new XElement("付箋データ", new XAttribute("version",dataVersion))
												).ToString();
		/// <summary>排他制御用クラス</summary>
		private static readonly object syncObject = new object();

		/// <summary>ID用テンポラリ</summary>
		static int serialNumber = 0;
        /// <summary>
        /// Exposes the GetId counter so other code in the assembly can read or reseed it; the next
        /// GetId call returns this value plus one, or 0 once it has reached 2000000000.
        /// </summary>
        internal static int SerialNumber
        {
            get { return TagManage.serialNumber; }
            set { TagManage.serialNumber = value; }
        }


		/// <summary>「付箋データ」ファイル名</summary>
		public string TagFileName { get { return fileName; } }

		/// <summary>「付箋データ」ファイルパス</summary>
		public string TagFilePath { get { return this.Path; } }

		/// <summary>使用しない</summary>
		public TagManage() : this(GetUserAppDataPath())	{ }

		/// <summary>付箋の制御
		/// <para>通知時間の発生を上位レイヤーへ通知するのに使用</para>
		/// </summary>
		public Action<string, DateTime> TimerSetCall { private get; set; }

		/// <summary>付箋の制御
		/// <para>通知時間発生中すべてのキャンセルを上位レイヤーへ通知するのに使用</para>
		/// </summary>
		public Action CancelAllTimer { private get; set; }

		/// <summary>付箋XMLファイルマネージャ</summary>
		public TagManage(string path) : base(fileName, rootDocument, path)
		{
			// The notify delegate starts unset, and CheckFormat only queues restored timers while
			// it is assigned, so callers set TimerSetCall before CheckFormat if those timers
			// should reach TimerSetup.
			this.TimerSetCall = null;
		}

		/// <summary>付箋XMLファイル拡張情報バージョンチェック
		/// <para>XMLについては異常時は例外を返却する</para>
		/// </summary>
		public int CheckVersion()
		{
			// Returns 0 when the file version equals dataVersion, -1 when it is older (e.g. a 1.0
			// file against 3.0) and 1 when it is newer.
			int result = 0;
			float version;
			// The version attribute is read as text and parsed as a float in the invariant culture,
			// so "3.0" compares as 3; a missing or non-numeric attribute throws
			// InvalidOperationException rather than returning a result.
			if (float.TryParse((string)this.XmlDocument.Elements("付箋データ").Attributes("version").FirstOrDefault(), NumberStyles.Float, CultureInfo.InvariantCulture, out version) == false)
			{
				throw new InvalidOperationException();
			}

			// Comparing parsed floats means "3" and "3.00" both count as equal to "3.0".
			if (version != float.Parse(dataVersion, CultureInfo.InvariantCulture))
			{
				if (version < float.Parse(dataVersion, CultureInfo.InvariantCulture))
				{
					result = -1;
				}
				else
				{
					result = 1;
				}
			}
			return result;
		}

		/// <summary>付箋データID（日付文字列＋10桁の連番）1ミリ秒単位連番</summary>
		public static string GetId()
		{
			// The counter is bumped before use and wraps to 0 after 2000000000, so it always fits
			// ten digits; e.g. 41 becomes 42 and is written as 0000000042.
			serialNumber = ( serialNumber < 2000000000 ) ? serialNumber + 1 : 0 ;
			// The id is the 18-character local timestamp down to ten-thousandths of a second
			// followed by the 10-digit counter, 28 characters in all, so two calls within the same
			// tick still differ by their counter.
			return System.DateTime.Now.ToString("yyyyMMddHHmmssffff") + serialNumber.ToString("D10");
		}

		/// <summary>XMLドキュメントから付箋情報を作成する</summary>
		public Tag CreateTag(XElement element)
		{
			// 基本情報の取得
			string id = "";
            System.DateTime createDate = DateTime.MinValue;
            int classification = 0;

			// 表示情報の初期化
			string monitorName = string.Empty;
            double positionX = 0;
            double positionY = 0;
            double positionWidth = 100;
            double positionHeight = 20;
			string backColor = "Yellow";
			bool isRoundCorner = false;
            double opacity = 1;
			bool topMost = false;

			// 通知情報の初期化
			System.DateTime notifyTime = System.DateTime.MinValue;
			bool notifyPopup = false;
			bool notifySound = false;
			string notifySoundName = "";

			// 記述の初期化
			string textFont = "MS UI Gothic";
			double textFontSize = 9;
			string textFontWeight = "Normal";
			string textFontStyle = "Normal";
			bool isTextUnderLine = false;
			bool isTextStrikeout = false;
			string textColor = "Black";
            double textOpacity = 1;
			string textData = "";
            
			//基本情報の取得
			id = (string)element.Attribute("ID");
            // The explicit casts on XAttribute throw when an int, double, bool or DateTime
            // attribute is missing, while string casts yield null, so this strict reader expects
            // elements in the shape that CreateElement or CheckFormat writes.
            createDate = (DateTime)element.Attribute("作成日時");
            classification = (int)element.Attribute("所属");

			//表示情報の取得
			monitorName = (string)element.Element("表示情報").Attribute("モニター名");
            // A missing 表示情報 element makes Element return null and these chained reads throw
            // NullReferenceException; the same holds for タイマー and 記述 below.
            positionX = (double)element.Element("表示情報").Attribute("X");
            positionY = (double)element.Element("表示情報").Attribute("Y");
            positionWidth = (double)element.Element("表示情報").Attribute("Width");
            positionHeight = (double)element.Element("表示情報").Attribute("Height");
			backColor = (string)element.Element("表示情報").Attribute("背景色");
			isRoundCorner = (bool)element.Element("表示情報").Attribute("角を丸める");
            opacity = (double)element.Element("表示情報").Attribute("透明度");
			topMost = (bool)element.Element("表示情報").Attribute("常時表示");

			//通知情報の取得
			notifyTime = (DateTime)element.Element("タイマー");
			// The notify time is the text content of タイマー, while the flags are attributes on that
			// same element, matching the shape CreateElement writes.
			notifyPopup = (bool)element.Element("タイマー").Attribute("Popup");
			notifySound = (bool)element.Element("タイマー").Attribute("Sound");
			notifySoundName = (string)element.Element("タイマー").Attribute("SoundName");
			
			//記述情報の取得
			textFont = (string)element.Element("記述").Attribute("フォント");
            textFontSize = (double)element.Element("記述").Attribute("フォントサイズ");
			textFontWeight = (string)element.Element("記述").Attribute("フォントウェイト");
			textFontStyle = (string)element.Element("記述").Attribute("フォントスタイル");
			isTextUnderLine = (bool)element.Element("記述").Attribute("下線表示");
			isTextStrikeout = (bool)element.Element("記述").Attribute("消し線表示");
            textColor = (string)element.Element("記述").Attribute("表示色");
            textOpacity = (double)element.Element("記述").Attribute("文字色透明度");
			textData = (string)element.Element("記述");
			// Line breaks are stored as bare \n because CreateElement strips the \r and XML
			// parsing normalizes line ends, so they are widened back here; e.g. stored "a\nb"
			// becomes "a\r\nb".
			textData = textData.Replace("\n","\r\n");

			//付箋
			return new Tag() {
				Id = id
				,CreateDate = createDate
				,Classification = classification
				,MonitorName = monitorName
				,PositionX = positionX
				,PositionY = positionY
				,PositionWidth = positionWidth
				,PositionHeight = positionHeight
				,BackColor = backColor
				,IsRoundCorner = isRoundCorner
				,Opacity = opacity
				,TopMost = topMost
				,NotifyTime = notifyTime
				,NotifyPopup = notifyPopup
				,NotifySound = notifySound
				,NotifySoundName = notifySoundName
				,TextFont = textFont
				,TextFontSize = textFontSize
				,TextFontWeight = textFontWeight
				,TextFontStyle = textFontStyle
				,IsTextUnderLine = isTextUnderLine
				,IsTextStrikeout = isTextStrikeout
				,TextColor = textColor
				,TextOpacity = textOpacity
				,TextData = textData
			};
		}
		
		/// <summary>付箋情報からXMLドキュメントを作成する</summary>
		public XElement CreateElement(Tag tag)
		{
			// LINQ to XML formats the numeric, bool and DateTime values through XmlConvert, so
			// they are culture-independent (0.5, not 0,5) and readable by CreateTag's casts.
			// XAttribute rejects null values, so every string property of the Tag must be
			// non-null, and a null TextData makes the Replace call throw.
			return new XElement("付箋"
					,new XAttribute("ID", tag.Id)
					,new XAttribute("作成日時", tag.CreateDate)
					,new XAttribute("所属", tag.Classification)
					,new XElement("表示情報"
						,new XAttribute("モニター名", tag.MonitorName)
						,new XAttribute("X", tag.PositionX)
						,new XAttribute("Y", tag.PositionY)
						,new XAttribute("Width", tag.PositionWidth)
						,new XAttribute("Height", tag.PositionHeight)
						,new XAttribute("背景色", tag.BackColor)
						,new XAttribute("角を丸める", tag.IsRoundCorner)
						,new XAttribute("透明度", tag.Opacity)
						,new XAttribute("常時表示", tag.TopMost)
					)
					,new XElement("タイマー"
						,new XAttribute("Popup", tag.NotifyPopup)
						,new XAttribute("Sound", tag.NotifySound)
						,new XAttribute("SoundName", tag.NotifySoundName)
						, tag.NotifyTime
					)
					,new XElement("記述"
						,new XAttribute("フォント", tag.TextFont)
						,new XAttribute("フォントサイズ", tag.TextFontSize)
						,new XAttribute("フォントウェイト", tag.TextFontWeight)
						,new XAttribute("フォントスタイル", tag.TextFontStyle)
						,new XAttribute("下線表示", tag.IsTextUnderLine)
						,new XAttribute("消し線表示", tag.IsTextStrikeout)
						,new XAttribute("表示色", tag.TextColor)
						,new XAttribute("文字色透明度", tag.TextOpacity)
						, tag.TextData.Replace("\r\n","\n")
					)
				);
		}

		/// <summary>全付箋情報を取得する</summary>
		public List<Tag> GetDatas()
		{
			List<Tag> datas = new List<Tag>();
			lock (syncObject)
			{
				// The whole conversion runs under the lock, so no writer changes the tree
				// mid-read; one malformed tag makes CreateTag throw and no list is returned.
				this.GetElements("付箋データ", "付箋").ForEach(x => datas.Add(CreateTag(x)));
			}
			return datas;
		}

		/// <summary>指定の付箋情報を取得する
		/// <para>指定は付箋IDで行う</para>
		/// </summary>
		public Tag GetData(string tagId)
		{
			lock (syncObject)
			{
				// First throws InvalidOperationException when no tag has the id; with duplicate
				// ids the earliest in document order is returned.
				return CreateTag(
					this.GetElements("付箋データ", "付箋")
								.Where(x => (string)x.Attribute("ID") == tagId)
								.First()
						);
			}
		}

		/// <summary>指定した所属の付箋情報を取得する
		/// <para>指定は所属IDで行う</para>
		/// </summary>
		public List<Tag> GetBelongDatas(int groupId)
		{
			List<Tag> datas = new List<Tag>();
			// The Where query is deferred, so the filter actually runs during the foreach inside
			// the lock; the int cast throws if a tag lacks 所属.
			IEnumerable<XElement> tags =
					this.GetElements("付箋データ", "付箋")
								.Where(x => (int)x.Attribute("所属") == groupId);
			lock (syncObject)
			{
				foreach (XElement t in tags)
				{
					datas.Add(CreateTag(t));
				}
			}
			return datas;
		}

		/// <summary>付箋追加
		/// <para>新規の付箋を追加する</para>
		/// </summary>
		public void AddData(Tag tag)
		{
			lock (syncObject)
			{
				// No check for an existing ID is made here; a duplicate id makes ReplaceData,
				// DeleteData and the per-field setters throw for that id, since they require
				// exactly one match, until CheckFormat renumbers it.
				this.AddElement(CreateElement(tag));
				this.XmlWrite(fileName);
			}
		}

		/// <summary>付箋置換
		/// <para>内容が変更された付箋で指定のIDの付箋を置き換える</para>
		/// </summary>
		public void ReplaceData(Tag tag)
		{
			// The replacement element is built before the lock; the deferred id query is evaluated
			// by Count and First inside it, and zero or several matches throw
			// InvalidOperationException before anything changes.
			XElement tagElement = CreateElement(tag);

			IEnumerable<XElement> tags = 
					this.GetElements("付箋データ", "付箋")
								.Where(x => (string)x.Attribute("ID") == tag.Id);
			lock (syncObject)
			{
				if (tags.Count() != 1)
				{
					throw new InvalidOperationException();
				}
				this.ReplaceElement(tags.First(), tagElement);
				this.XmlWrite(fileName);
			}
		}

		/// <summary>付箋削除
		/// <para>指定のIDの付箋を削除する</para>
		/// </summary>
		public void DeleteData(string id)
		{
			IEnumerable<XElement> tag = 
					this.GetElements("付箋データ", "付箋")
								.Where(x => (string)x.Attribute("ID") == id);
			lock (syncObject)
			{
				// As in ReplaceData, exactly one match is required, so an unknown id throws
				// instead of being ignored.
				if (tag.Count() != 1)
				{
					throw new InvalidOperationException();
				}
				this.RemoveElement(tag.FirstOrDefault());
				this.XmlWrite(fileName);
			}
		}

		/// <summary>付箋存在確認
		/// <para>指定のIDの付箋が存在するか確認する</para>
		/// </summary>
		public bool IsId(string id)
		{
			IEnumerable<XElement> tag =
					this.GetElements("付箋データ", "付箋")
								.Where(x => (string)x.Attribute("ID") == id);
			lock (syncObject)
			{
				// Unlike the update methods, any number of matches above zero, duplicates
				// included, counts as present.
				return tag.Count() != 0;
			}
		}

		/// <summary>付箋サイズ変更
		/// <para>指定のIDの付箋のサイズ情報だけを変更する</para>
		/// </summary>
		public void TagSizeChange(string tagId, double width, double height)
		{
			IEnumerable<XElement> tag =
					this.GetElements("付箋データ", "付箋")
								.Where(x => (string)x.Attribute("ID") == tagId);
			lock (syncObject)
			{
				if (tag.Count() != 1)
				{
					throw new InvalidOperationException();
				}
				// Only Width and Height are rewritten; XmlConvert gives the invariant form that
				// CheckFormat and CreateTag parse, e.g. 120.5 stays "120.5" on a comma-decimal
				// locale. A tag without these attributes throws NullReferenceException here.
				tag.First().Element("表示情報").Attribute("Width").Value = XmlConvert.ToString(width);
				tag.First().Element("表示情報").Attribute("Height").Value = XmlConvert.ToString(height);

				this.XmlWrite(fileName);
			}
		}

		/// <summary>付箋位置変更
		/// <para>指定のIDの付箋の位置情報だけを変更する</para>
		/// </summary>
		public void TagPositionChange(string tagId, double positionX, double positionY, string monitorName)
		{
			IEnumerable<XElement> tag =
					this.GetElements("付箋データ", "付箋")
								.Where(x => (string)x.Attribute("ID") == tagId);
			lock (syncObject)
			{
				if (tag.Count() != 1)
				{
					throw new InvalidOperationException();
				}
				// The monitor name is written as given; the Value setter rejects null, so
				// monitorName must not be null.
				tag.First().Element("表示情報").Attribute("モニター名").Value = monitorName;
				tag.First().Element("表示情報").Attribute("X").Value = XmlConvert.ToString(positionX);
				tag.First().Element("表示情報").Attribute("Y").Value = XmlConvert.ToString(positionY);

				this.XmlWrite(fileName);
			}
		}

		/// <summary>付箋の透明度変更
		/// <para>指定のIDの付箋の透明度情報だけを変更する</para>
		/// </summary>
		public void SetTagOpacity(string tagId, double opacity)
		{
			IEnumerable<XElement> tag =
					this.GetElements("付箋データ", "付箋")
								.Where(x => (string)x.Attribute("ID") == tagId);
			lock (syncObject)
			{
				if (tag.Count() != 1)
				{
					throw new InvalidOperationException();
				}
				// No range check is made here; values outside 0 to 1 are kept until CheckFormat
				// resets them to 1.
				tag.First().Element("表示情報").Attribute("透明度").Value = XmlConvert.ToString(opacity);

				this.XmlWrite(fileName);
			}
		}
		
		/// <summary>付箋の記述文字透明度変更
		/// <para>指定のIDの付箋の記述文字の透明度情報だけを変更する</para>
		/// </summary>
		public void SetTagTextOpacity(string tagId, double opacity)
		{
			IEnumerable<XElement> tag =
					this.GetElements("付箋データ", "付箋")
								.Where(x => (string)x.Attribute("ID") == tagId);
			lock (syncObject)
			{
				if (tag.Count() != 1)
				{
					throw new InvalidOperationException();
				}
				// Text opacity lives on 記述, not 表示情報, and is range-checked only by CheckFormat,
				// and there only when the data version is not 1.0.
				tag.First().Element("記述").Attribute("文字色透明度").Value = XmlConvert.ToString(opacity);

				this.XmlWrite(fileName);
			}
		}
		
		/// <summary>付箋の角丸変更
		/// <para>指定のIDの付箋の角丸情報だけを変更する</para>
		/// </summary>
		public void SetTagRectRadius(string tagId, bool rectRadius)
		{
			IEnumerable<XElement> tag =
					this.GetElements("付箋データ", "付箋")
								.Where(x => (string)x.Attribute("ID") == tagId);
			lock (syncObject)
			{
				if (tag.Count() != 1)
				{
					throw new InvalidOperationException();
				}
				// bool.ToString writes "True" or "False" rather than the lowercase XmlConvert
				// form; bool.TryParse in CheckFormat ignores case, so the value survives
				// normalization.
				tag.First().Element("表示情報").Attribute("角を丸める").Value = rectRadius.ToString();

				this.XmlWrite(fileName);
			}
		}

		/// <summary>付箋情報XML正規化
		/// <para>所属が無効だった時、指定した所属へ補正する</para>
		/// <para>他の付箋と重なっているIDを作り変える</para>
		/// <para>取得不正な情報（表示位置等）を正しく取得できるようにする</para>
		/// </summary>
		public void CheckFormat(IGroupCheckInterface.IGroupCheck instance)
		{
			// Accepted tags are copied one by one into a fresh document built from rootDocument,
			// which carries the current dataVersion and replaces the old document at the end.
			XDocument newDoc = XDocument.Parse(rootDocument);
			// Names already accepted are cached so each distinct font or color string is checked
			// by FontFamilyHelper or ColorConverter only once per call; back and text colors share
			// one cache.
			List<string> validFontName = new List<string>();
			List<string> validColorString = new List<string>();
			FontFamilyHelper fontHelper = new FontFamilyHelper();

			lock (syncObject)
			{
				// This local hides the class constant: below, dataVersion is the file's own
				// version attribute, and a root without it makes the later .Value read throw
				// NullReferenceException.
				XAttribute dataVersion = this.GetXmlDoc().Element("付箋データ").Attribute("version");

				this.GetElements("付箋データ", "付箋")
					.ForEach(x =>
					{
						// Tags with no 記述 element are dropped from the rebuilt document; an empty
						// 記述 reads as "" and is kept.
						if ((string)x.Element("記述") != null)
						{
							string tempId = (string)x.Attribute("ID");
							// A missing id, or one already copied into newDoc, gets a fresh GetId
							// value, so the first of several duplicate ids keeps its value and
							// later ones are renumbered.
							string id = tempId == null || newDoc.Root.Elements().Where(n => (string)n.Attribute("ID") == tempId).Count() != 0 ? GetId() : tempId;
							DateTime createDate;
							// Unparsable creation times, read in the current culture, become the
							// current time.
							if (DateTime.TryParse((string)x.Attribute("作成日時"), out createDate) == false)
							{
								createDate = DateTime.Now;
							}

							int groupId;
							// A failed parse leaves groupId at 0 and negatives are raised to 0, so
							// both "abc" and "-3" end as 0.
							int.TryParse((string)x.Attribute("所属"), out groupId);
							if (groupId < 0)
							{
								groupId = 0;
							}
							instance.CheckGroupId(groupId);
							
							string monitorName = string.Empty;

                            // Defaults for tags without 表示情報; they match the fallbacks used in the
                            // parses below.
                            double positionX = 0;
                            double positionY = 0;
                            double positionWidth = 100;
                            double positionHeight = 20;
								
							string backColor = "Yellow";
							bool isRoundCorner = false;
                            double opacity = 1;
							bool topMost = false;
							
							if (x.Element("表示情報") != null)
							{
								monitorName = (string)x.Element("表示情報").Attribute("モニター名") ?? string.Empty;

                                // A failed TryParse sets its out value to 0, so bad X or Y
                                // coordinates end at 0, while Width and Height fall back to 100
                                // and 20.
                                double.TryParse((string)x.Element("表示情報").Attribute("X"), NumberStyles.Float, CultureInfo.InvariantCulture, out positionX);
                                double.TryParse((string)x.Element("表示情報").Attribute("Y"), NumberStyles.Float, CultureInfo.InvariantCulture, out positionY);
                                if (double.TryParse((string)x.Element("表示情報").Attribute("Width"), NumberStyles.Float, CultureInfo.InvariantCulture, out positionWidth) == false)
                                {
                                    positionWidth = 100;
                                }
                                if (double.TryParse((string)x.Element("表示情報").Attribute("Height"), NumberStyles.Float, CultureInfo.InvariantCulture, out positionHeight) == false)
                                {
                                    positionHeight = 20;
                                }
								
								// A missing color, or one WPF's ColorConverter rejects, becomes
								// Yellow; names such as "Red" and hex forms such as "#FF00FF00"
								// pass.
								backColor = (string)x.Element("表示情報").Attribute("背景色") ?? "Yellow";
								if (validColorString.Contains(backColor) == false)
								{
									ColorConverter colorTemp = new ColorConverter();
									if (colorTemp.IsValid(backColor) == true)
									{
										validColorString.Add(backColor);
									}
									else
									{
										backColor = "Yellow";
									}
								}
								
								bool.TryParse((string)x.Element("表示情報").Attribute("角を丸める"), out isRoundCorner);
								if (double.TryParse((string)x.Element("表示情報").Attribute("透明度"), NumberStyles.Float, CultureInfo.InvariantCulture, out opacity) == false)
								{
										opacity = 1;
								}
								// Opacity outside 0 to 1, e.g. 1.5 or -0.2, is reset to fully
								// opaque 1 rather than moved to the nearer bound.
								if (opacity < 0 || opacity > 1)
								{
									opacity = 1;
								}
								bool.TryParse((string)x.Element("表示情報").Attribute("常時表示"), out topMost);
							}
							
							DateTime notifyTime = DateTime.MinValue;
							bool notifyPopup = false;
							bool notifySound = false;
							string notifySoundName = "";
							if (x.Element("タイマー") != null)
							{
								// The timer text is parsed in the current culture, and anything
								// unparsable means no timer (MinValue).
								if (DateTime.TryParse((string)x.Element("タイマー"), out notifyTime) == false)
								{
									notifyTime = DateTime.MinValue;
								}
								bool.TryParse((string)x.Element("タイマー").Attribute("Popup"), out notifyPopup);
								bool.TryParse((string)x.Element("タイマー").Attribute("Sound"), out notifySound);
								notifySoundName = (string)x.Element("タイマー").Attribute("SoundName") ?? string.Empty;
							}

							string textFont = "MS UI Gothic";
							double textFontSize = 9;
							string textFontWeight = "Normal";
							string textFontStyle = "Normal";
							bool isTextUnderLine = false;
							bool isTextStrikeout = false;
							string textColor = "Black";
							double textOpacity = 1;
							// For version 1.0 data the フォント attribute is read as a comma-separated
							// list; e.g. "MS UI Gothic, 12pt, style=Bold, Italic" yields font MS
							// UI Gothic, size 12, weight Bold and style Italic. Text opacity stays
							// 1 on this path.
							if (dataVersion.Value == "1.0")
							{
								List<string> tempList = csvToList((string)x.Element("記述").Attribute("フォント"));
								for (int n = 0; n < tempList.Count; n++)
								{
									if (n == 0)
									{
										textFont = tempList[n] ?? "MS UI Gothic";
										if (validFontName.Contains(textFont) == false)
										{
											if (fontHelper.IsFontName(textFont))
											{
												validFontName.Add(textFont);
											}
											else
											{
												textFont = "MS UI Gothic";
											}
										}
									}
									else if (n == 1)
									{
										// The size drops its pt suffix and parses in the current
										// culture; failure gives 9.
										if (double.TryParse((tempList[n] ?? "").Replace("pt", ""), out textFontSize) ==
											false)
										{
											textFontSize = 9;
										}
									}
									else
									{
										string temp = tempList[n];
										if (n == 2)
										{
											// Only the third item carries the style= prefix; that
											// item and every later one must match a word exactly,
											// and unknown words are ignored.
											temp = temp.Replace("style=", "");
										}
										switch (temp)
										{
											case "Bold":
												textFontWeight = temp;
												break;
											case "Italic":
												textFontStyle = temp;
												break;
											case "Underline":
												isTextUnderLine = true;
												break;
											case "Strikeout":
												isTextStrikeout = true;
												break;
										}
									}
								}
							}else{
								// Other versions keep each font setting in its own attribute;
								// unknown font names, as judged by FontFamilyHelper, fall back to
								// MS UI Gothic.
								textFont = (string)x.Element("記述").Attribute("フォント") ?? "MS UI Gothic";
								if (validFontName.Contains(textFont) == false)
								{
										if (fontHelper.IsFontName(textFont))
										{
											validFontName.Add(textFont);
										}
										else
										{
											textFont = "MS UI Gothic";
										}
								}
								if (double.TryParse((string)x.Element("記述").Attribute("フォントサイズ") ?? "9", NumberStyles.Float, CultureInfo.InvariantCulture, out textFontSize) == false)
								{
									textFontSize = 9;
								}
								textFontWeight = (string)x.Element("記述").Attribute("フォントウェイト");
								// Weight and style are limited to the listed WPF names; anything
								// else, including a missing attribute read as null, becomes
								// Normal.
								if (textFontWeight != "Normal" && textFontWeight != "Bold")
								{
									textFontWeight = "Normal";
								}
								textFontStyle = (string)x.Element("記述").Attribute("フォントスタイル");
								if (textFontStyle != "Normal" && textFontStyle != "Italic" && textFontStyle != "Oblique")
								{
									textFontStyle = "Normal";
								}
								bool.TryParse((string)x.Element("記述").Attribute("下線表示"), out isTextUnderLine);
								bool.TryParse((string)x.Element("記述").Attribute("消し線表示"), out isTextStrikeout);

								if (double.TryParse((string)x.Element("記述").Attribute("文字色透明度"), NumberStyles.Float, CultureInfo.InvariantCulture, out textOpacity) == false)
								{
									textOpacity = 1;
								}
								if (textOpacity < 0 || textOpacity > 1)
								{
									textOpacity = 1;
								}
							}
							// Text color is checked on both version paths; a name ColorConverter
							// rejects becomes Black.
							textColor = (string)x.Element("記述").Attribute("表示色");
							if (validColorString.Contains(textColor) == false)
							{
								ColorConverter colorTemp = new ColorConverter();
								if (colorTemp.IsValid(textColor) == true)
								{
									validColorString.Add(textColor);
								}
								else
								{
									textColor = "Black";
								}
							}

							// The rebuilt tag has exactly the shape CreateTag expects, with every
							// attribute present; the 記述 text loses its \r characters, e.g.
							// "a\r\nb" is stored as "a\nb".
							XElement tag = new XElement("付箋"
												 , new XAttribute("ID", id)
												 , new XAttribute("作成日時", createDate)
												 , new XAttribute("所属", groupId)
												 , new XElement("表示情報"
													 , new XAttribute("モニター名",  monitorName)
													 , new XAttribute("X", positionX)
													 , new XAttribute("Y", positionY)
													 , new XAttribute("Width", positionWidth)
													 , new XAttribute("Height", positionHeight)
													 , new XAttribute("背景色", backColor)
													 , new XAttribute("角を丸める", isRoundCorner)
													 , new XAttribute("透明度", opacity)
													 , new XAttribute("常時表示", topMost)
													 )
												 , new XElement("タイマー"
													 , new XAttribute("Popup", notifyPopup)
													 , new XAttribute("Sound", notifySound)
													 , new XAttribute("SoundName", notifySoundName)
													 
													 , notifyTime
													 )
												 , new XElement("記述"
													 , new XAttribute("フォント", textFont)
													 , new XAttribute("フォントサイズ", textFontSize)
													 , new XAttribute("フォントウェイト", textFontWeight)
													 , new XAttribute("フォントスタイル", textFontStyle)
													 , new XAttribute("下線表示", isTextUnderLine)
													 , new XAttribute("消し線表示", isTextStrikeout)
													 , new XAttribute("表示色", textColor)
													 , new XAttribute("文字色透明度", textOpacity)
													 , ((string)x.Element("記述")).Replace("\r","")
													 )
											);

							newDoc.Root.Add(tag);
							// Timers are queued only while TimerSetCall is assigned; TimerSetup
							// must be called afterwards to deliver them.
							if (notifyTime != DateTime.MinValue && this.TimerSetCall != null)
							{
								TimerList.Add(new KeyValuePair<string, DateTime>(id, notifyTime));
							}
						}
					});
				// The new document replaces the old one only after all tags are processed, so an
				// exception thrown mid-loop leaves the old document in place.
				this.XmlDocument = newDoc;
				this.XmlWrite(fileName);
			}
		}
		
		/// <summary>再起動タイマーリスト
		/// <para>タイマー情報を保持</para>
		/// <para>再起動タイマーを制御する上位レイヤークラスに通知する</para>
		/// </summary>
		private List<KeyValuePair<string, DateTime>> TimerList = new List<KeyValuePair<string, DateTime>>();
		
		/// <summary>再起動タイマーセットアップ
		/// <para>タイマーがセットされている付箋があれば上位レイヤークラスに通知する</para>
		/// </summary>
		public void TimerSetup()
		{
			// Each queued id and time is passed to TimerSetCall once and the queue is then
			// emptied, so a second call delivers nothing; a non-empty queue with TimerSetCall
			// unset throws NullReferenceException.
			foreach (KeyValuePair<string, DateTime> tag in TimerList)
			{
				this.TimerSetCall(tag.Key, tag.Value);
			}

			TimerList.Clear();
		}
		
		/// <summary>再起動タイマーのリセット
		/// <para>再読み込みの延長上</para>
		/// <para>制御中の通知時間発生中すべてのキャンセルを上位レイヤーへ通知する</para>
		/// </summary>
		public void ResetTimer()
		{
			lock (syncObject)
			{
				// CancelAllTimer is invoked unconditionally, so it must be set; afterwards every
				// tag with a non-MinValue timer in the current document is queued and delivered,
				// whether or not TimerSetCall was set when CheckFormat ran.
				this.CancelAllTimer();
				this.TimerList = this.getNotifyTimeFromXmlDoc();

				this.TimerSetup();
			}
		}

		/// <summary>所属存在確認</summary>
		public bool IsGroupId(int groupId)
		{
			lock (syncObject)
			{
				// Any tag in the group counts as use; the int cast throws if a tag lacks 所属.
				return this.GetElements("付箋データ", "付箋")
							.Where(x => (int)x.Attribute("所属") == groupId)
							.Count() != 0;
			}
		}

		/// <summary>再起動タイマーの取得
		/// <para>タイマーの時間を再起動しなければならないタグを検索する</para>
		/// </summary>
		internal List<KeyValuePair<string, DateTime>> getNotifyTimeFromXmlDoc()
		{
			// The unset marker is compared as text, namely the serialization of DateTime.MinValue
			// inside an XElement, which CreateElement, CheckFormat and VoidNotifyTime write for no
			// timer. A tag missing タイマー throws NullReferenceException, and this method takes no
			// lock itself; ResetTimer calls it while holding syncObject.
			XElement lowValue = new XElement("タイマー", DateTime.MinValue);
			List<KeyValuePair<string, DateTime>> tagNotifies = new List<KeyValuePair<string, DateTime>>();
			foreach (var data in
					this.GetElements("付箋データ", "付箋")
								.Where(p => p.Element("タイマー").Value != lowValue.Value)
								.Select(s => new {id = (string)s.Attribute("ID"), dateTime = DateTime.Parse(s.Element("タイマー").Value)})
					)
			{
				tagNotifies.Add(new KeyValuePair<string, DateTime>(data.id, data.dateTime));
			}

			return tagNotifies;
		}

		/// <summary>CSV->List変換コード</summary>
		internal static List<string> csvToList(string csv)
		{
			// The added comma lets the last field match, since the pattern requires a comma after
			// every field. A null input becomes "," and yields one empty string.
			string ss = csv + ",";
			// Each match is optional spaces, then either a quoted field with doubled inner quotes
			// or a run of non-commas, then spaces and the comma; e.g. a, "b,""c""" yields a and
			// b,"c".
			Regex re = new Regex(@"\s*(""(?:[^""]|"""")*""|[^,]*)\s*,");
			List<string> result = new List<string>();
			for(Match m = re.Match(ss); m.Success; m = m.NextMatch())
			{
				//m.Groups[1].Value は分割したパターンに後方参照で(1)を指定して得られたもの
				string s = m.Groups[1].Value;
				// Trim is needed because the greedy non-comma branch also takes trailing spaces
				// before the closing whitespace pattern can.
				s = s.Trim();
				if(s.StartsWith("\"") && s.EndsWith("\""))
				{
					//前後の引用符を除く
					s = s.Substring(1, s.Length - 2);
					//二重の引用符を一重にする
					s = s.Replace("\"\"", "\"");
				}
				result.Add(s);
			}
			return result;
		}
		
		/// <summary>通知時間の無効化</summary>
		public void VoidNotifyTime(string tagId)
		{
			IEnumerable<XElement> tag = 
					this.GetElements("付箋データ", "付箋")
								.Where(x => (string)x.Attribute("ID") == tagId);
			lock (syncObject)
			{
				if (tag.Count() != 1)
				{
					throw new InvalidOperationException();
				}
				// The timer text is set to the same MinValue serialization that
				// getNotifyTimeFromXmlDoc treats as unset; setting Value replaces only the text
				// content, so Popup, Sound and SoundName are kept.
				XElement nullNotifyTime = new XElement("タイマー", DateTime.MinValue);
				tag.First().Element("タイマー").Value = (string)nullNotifyTime;
				this.XmlWrite(fileName);
			}

		}
		
		/// <summary>通知時間がポップアップで表示するか調べる</summary>
		public bool IsNotifyTimePopup(string tagId)
		{
			lock (syncObject)
			{
				bool result = false;
				// An unknown id or a tag without タイマー gives false; the query is run again for the
				// read, and a missing Popup attribute makes the bool cast throw.
				if (this.GetElements("付箋データ", "付箋").Where(x => (string)x.Attribute("ID") == tagId).Elements("タイマー").Count() != 0)
				{
					result = (bool)this.GetElements("付箋データ", "付箋")
										.Where(x => (string)x.Attribute("ID") == tagId)
										.Elements("タイマー")
										.First()
										.Attribute("Popup");
				}
				return result;
			}
		}
		
		/// <summary>通知時間と共に再生する音源ファイルのパスを取得する</summary>
		public string GetNotifySoundFile(string tagId)
		{
			string result = "";
			
			lock (syncObject)
			{
				if (this.GetElements("付箋データ", "付箋").Where(x => (string)x.Attribute("ID") == tagId).Elements("タイマー").Count() != 0)
				{
					XElement timerInfo = 
						this.GetElements("付箋データ", "付箋")
										.Where(x => (string)x.Attribute("ID") == tagId)
										.Elements("タイマー")
										.First()
										;
					// The file name is returned only when Sound is true; otherwise, and for an
					// unknown id, the result is the empty string, while a missing SoundName yields
					// null.
					if ((bool)timerInfo.Attribute("Sound") == true)
					{
						result = (string)timerInfo.Attribute("SoundName");
					}
				}
			}

			return result;
		}

	}
}
