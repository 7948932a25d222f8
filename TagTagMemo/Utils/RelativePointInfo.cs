/*
 * Immutable pairing of a point with a monitor name, both fixed at construction.
 */
using System.Windows;

namespace TagTagMemo.Utils
{
    public class RelativePointInfo
    {
		public Point Point { get; }
		public string MonitorName { get; }

		public RelativePointInfo(Point point, string monitorName)
		{
			Point = point;
			MonitorName = monitorName;
		}
	}
}
