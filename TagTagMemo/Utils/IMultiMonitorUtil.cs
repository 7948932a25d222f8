using System.Windows;

namespace TagTagMemo.Utils
{
    /// <summary>
    /// 複数モニタ環境での付箋の位置計算（WindowTagViewModel が使用）
    /// </summary>
    public interface IMultiMonitorUtil
    {
        /// <summary>いずれかのモニタの作業領域に全体が収まっていれば true</summary>
        bool IsInRange(Rect rect);

        /// <summary>指定モニタの作業領域。該当が無ければプライマリモニタの作業領域</summary>
        Rect GetWorkingArea(string name);

        /// <summary>指定モニタの作業領域からの相対位置</summary>
        Point GetRelativePoint(Rect window, string monitorName);

        /// <summary>相対位置を画面上の位置に戻す。該当モニタが無ければプライマリモニタ基準</summary>
        Point GetDisplayPosition(Rect rect, string monitorName);

        /// <summary>中心点があるモニタ名。無ければ string.Empty</summary>
        string GetMonitorNameCenterPosition(Rect rect);

        /// <summary>全体が作業領域に収まるモニタ名。無ければ string.Empty</summary>
        string GetInRangeMonitorName(Rect rect);

        /// <summary>プライマリモニタ名</summary>
        string GetPrimaryMonitorName();
    }
}
