/*
 * Maps screen rectangles to monitors. A monitor is identified by Screen.DeviceName, and its
 * WorkingArea, the area left for windows, serves as the bounds. Positions are stored relative to a
 * monitor's working area. GetRelativePoint and GetDisplayPosition undo each other for the same
 * name, and both fall back to the primary screen for an unknown name.
 */
using System.Linq;
using System.Windows;
using System.Windows.Forms;

namespace TagTagMemo.Utils
{
    /// <summary>
    /// 複数モニタユーティリティ（Screen の DeviceName をモニタ名、WorkingArea を作業領域とする）
    /// </summary>
    public class MultiMonitorUtil : IMultiMonitorUtil
    {
        public bool IsInRange(Rect rect)
        {
            return GetInRangeMonitorName(rect) != string.Empty;
        }

        public Rect GetWorkingArea(string name)
        {
            Screen screen = Screen.AllScreens.FirstOrDefault(s => s.DeviceName == name) ?? Screen.PrimaryScreen;
            return toRect(screen.WorkingArea);
        }

        public Point GetRelativePoint(Rect window, string monitorName)
        {
            Rect workArea = GetWorkingArea(monitorName);
            // Example: a working area starting at (1920,0) and a window at (2000,50) give (80,50).
            // GetDisplayPosition with the same name returns (2000,50).
            return new Point(window.Left - workArea.Left, window.Top - workArea.Top);
        }

        public Point GetDisplayPosition(Rect rect, string monitorName)
        {
            Rect workArea = GetWorkingArea(monitorName);
            return new Point(rect.Left + workArea.Left, rect.Top + workArea.Top);
        }

        public string GetMonitorNameCenterPosition(Rect rect)
        {
            var center = new Point(rect.Left + rect.Width / 2, rect.Top + rect.Height / 2);
            // Takes the first screen in AllScreens order whose working area contains the centre
            // point.
            return findMonitorName(s => toRect(s.WorkingArea).Contains(center));
        }

        public string GetInRangeMonitorName(Rect rect)
        {
            // Rect.Contains(Rect) needs the whole rectangle inside one working area. A window
            // straddling two monitors matches none, so the result is string.Empty and IsInRange is
            // false.
            return findMonitorName(s => toRect(s.WorkingArea).Contains(rect));
        }

        public string GetPrimaryMonitorName()
        {
            return Screen.PrimaryScreen.DeviceName;
        }

        /// <summary>条件に合う最初のモニタ名。無ければ string.Empty</summary>
        private string findMonitorName(System.Func<Screen, bool> predicate)
        {
            Screen screen = Screen.AllScreens.FirstOrDefault(predicate);
            return screen == null ? string.Empty : screen.DeviceName;
        }

        private static Rect toRect(System.Drawing.Rectangle area)
        {
            return new Rect(area.X, area.Y, area.Width, area.Height);
        }
    }
}
