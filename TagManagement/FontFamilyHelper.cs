/*
 * Builds a list of the installed system font families once, pairing each family's Source name with
 * its name for the current culture. IsFontName and GetFontFamily match a requested name against
 * either form and build a FontFamily from the Source name. GetFontName goes the other way,
 * preferring the current-culture name and falling back to Source.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Markup;
using System.Windows.Media;

namespace TagManagement
{
	/// <summary>
	/// フォント情報
	/// </summary>
	public class FontFamilyHelper
	{
		#region フィールド
		/// <summary>
		/// フォント名
		/// </summary>
		private List<FontName> _fontNames;
		#endregion

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public FontFamilyHelper()
		{
			_fontNames = this.getFontNames();
		}

		#region フォント情報取得(FontFamily)
		/// <summary>
		/// フォント名判定
		/// </summary>
		/// <param name="fontName">フォント名</param>
		/// <returns>フォント名が存在する場合true</returns>
		public bool IsFontName(string fontName)
		{
			// The match is an exact string comparison against either name. LocalName can be null,
			// so a null fontName matches any family that has no current-culture name.
			return (from p in _fontNames.Where((p)=> p.English == fontName || p.LocalName == fontName) select p).Count() > 0;
		}

		/// <summary>
		/// フォント情報取得
		/// </summary>
		/// <param name="fontName">フォント名</param>
		/// <returns>フォント情報</returns>
		public FontFamily GetFontFamily(string fontName)
		{
			if (!this.IsFontName(fontName))
			{
				return null;
			}

			// Find returns the first match, so if two families share a name, the one listed first
			// in SystemFontFamilies wins.
			return new FontFamily(_fontNames.Find((m) => m.English == fontName || m.LocalName == fontName).English);
		}

		/// <summary>
		/// フォント名
		/// </summary>
		/// <param name="fontFamily">フォント情報</param>
		/// <returns>フォント名</returns>
		public static string GetFontName(FontFamily fontFamily)
		{
			var localFontName = getLocalFontName(fontFamily);
			// Falls back to Source when the family has no name for the current culture.
			return localFontName ?? fontFamily.Source;
		}

		/// <summary>
		/// フォント名(ローカル化対応)
		/// </summary>
		/// <param name="fontFamily">フォント情報</param>
		/// <returns>フォント名</returns>
		private static string getLocalFontName(FontFamily fontFamily)
		{
			// Only a key equal to the current culture's tag counts. No fallback to a parent or
			// neutral language is tried.
			var localCultualInfo = CultureInfo.CurrentCulture.Name;
			var collection =
				(from p in fontFamily.FamilyNames
				 where p.Key == XmlLanguage.GetLanguage(localCultualInfo)
				 select p);
			if (collection.Count() == 0)
			{
				return null;
			}
			return collection.First().Value;
		}
		#endregion

		#region フォント情報の取得
		/// <summary>
		/// フォント情報の取得
		/// </summary>
		/// <returns>フォント情報</returns>
		private List<FontName> getFontNames()
		{
			var fontNames = new List<FontName>();

			foreach (FontFamily fontFamily in Fonts.SystemFontFamilies)
			{
				var fontName = new FontName();
				fontName.English = fontFamily.Source;
				// Stays null when getLocalFontName finds no matching key.
				fontName.LocalName = getLocalFontName(fontFamily);
				fontNames.Add(fontName);
			}

			return fontNames;
		}
		#endregion

		#region クラス定義

		/// <summary>
		/// フォント名
		/// </summary>
		private class FontName
		{
			#region ローカル化された名前
			/// <summary>
			/// ローカル化された名前
			/// </summary>
			public string LocalName { get; set; }
			#endregion

			#region 英語化された名前
			/// <summary>
			/// 英語化された名前
			/// </summary>
			public string English { get; set; }
			#endregion
		}
		#endregion
	}
}
