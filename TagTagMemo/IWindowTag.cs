/*
 * Adds the tag window's services to IWindow: its view model, monitor utility, flashing,
 * complementary colours and app settings.
 */
using System.Windows.Media;
using TagTagMemo.Utils;

namespace TagTagMemo
{
	/// <summary>
	/// WindowEditが扱うWindowTagインターフェース
	/// </summary>
	public interface IWindowTag : IWindow
	{
		ViewModel.WindowTagViewModel ViewModel { get; }
		IMultiMonitorUtil MultiMonitorUtil { get; }
		void Flash();
		Color GetComplementaryColor(Color color);
		Color GetComplementaryColor(string colorText);
		AppManagement.IAppManage AppManage { get; }
	}
}
