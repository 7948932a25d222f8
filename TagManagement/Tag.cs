using System;

namespace TagManagement
{
    /// <summary>
    /// Plain settings holder for one sticky note; nothing here checks ranges, colour formats or
    /// font names, so callers must validate values before applying them.
    /// </summary>
    public class Tag
    {
        #region プロパティ

        /// <summary>
        /// ID
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 作成日時
        /// </summary>
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// 分類
        /// </summary>
        public int Classification { get; set; }

        /// <summary>
        /// モニタ名
        /// </summary>
        public string MonitorName { get; set; }

        #region 表示位置
        /// <summary>
        /// 表示位置X[px]
        /// </summary>
        public double PositionX { get; set; }
        /// <summary>
        /// 表示位置Y[px]
        /// </summary>
        public double PositionY { get; set; }
        /// <summary>
        /// 表示位置幅[px]
        /// </summary>
        public double PositionWidth { get; set; }
        /// <summary>
        /// 表示位置高さ[px]
        /// </summary>
        public double PositionHeight { get; set; }
        #endregion

        /// <summary>
        /// 背景色(RGB値) 例. "#ffeeddcc"
        /// </summary>
        public string BackColor { get; set; }
        /// <summary>
        /// 枠丸めフラグ
        /// </summary>
        public bool IsRoundCorner { get; set; }
        /// <summary>
        /// 透過度
        /// </summary>
        public double Opacity { get; set; }
        /// <summary>
        /// 最前面表示フラグ
        /// </summary>
        public bool TopMost { get; set; }

        #region 通知用プロパティ
        /// <summary>
        /// 通知時間
        /// </summary>
        public DateTime NotifyTime { get; set; }
        /// <summary>
        /// ポップアップフラグ
        /// </summary>
        public bool NotifyPopup { get; set; }
        /// <summary>
        /// 音声フラグ
        /// </summary>
        public bool NotifySound { get; set; }
        /// <summary>
        /// 音声名
        /// </summary>
        public string NotifySoundName { get; set; }
        #endregion

        #region テキスト用プロパティ
        /// <summary>
        /// テキストフォント
        /// </summary>
        public string TextFont { get; set; }
 
        /// <summary>
        /// テキストフォントサイズ
        /// </summary>
        public double TextFontSize { get; set; }
 
        /// <summary>
        /// テキストフォント装飾
        /// </summary>
        /// <example>WPF FontWeight [MSDN:2015/02/19確認<URL:https://msdn.microsoft.com/ja-jp/library/system.windows.fontweight(v=vs.110).aspx>]</example>
        public string TextFontWeight { get; set; }

        /// <summary>
        /// テキストスタイル
        /// </summary>
        /// <example>WPF FontStyle [MSDN:2015/02/19確認<URL:https://msdn.microsoft.com/ja-jp/library/system.windows.fontstyle(v=vs.110).aspx>]</example>
        public string TextFontStyle { get; set; }

        /// <summary>
        /// 下線表示フラグ
        /// </summary>
        public bool IsTextUnderLine { get; set; }
        
        /// <summary>
        /// 打消し線表示フラグ
        /// </summary>
        public bool IsTextStrikeout { get; set; }
        
        /// <summary>
        /// テキスト色
        /// </summary>
        public string TextColor { get; set; }
        
        /// <summary>
        /// テキスト不透過度[0-100%]
        /// </summary>
        public double TextOpacity { get; set; }

        /// <summary>
        /// テキストデータ
        /// </summary>
        public string TextData { get; set; }
        #endregion

        #endregion
    }
}
