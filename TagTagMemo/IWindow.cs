/*
 * Window members that view models need: position, size, title, background, show, hide, activate,
 * close and loaded state.
 */
using System.Windows.Media;

namespace TagTagMemo
{
	/// <summary>
	/// ViewModalから扱うWindowのインターフェース
	/// </summary>
	public interface IWindow
	{
		Brush Background { get; set; }
		double Height { get; set; }
		bool IsLoaded { get; }
		double Left { get; set; }
		string Title { get; set; }
		double Top { get; set; }
		double Width { get; set; }
		bool Activate();
		void Close();
		void Show();
		void Hide();
	}
}
