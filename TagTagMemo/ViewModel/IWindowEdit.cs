/*
 * Window abstraction for the edit screen that also exposes its WindowEditViewModel.
 */
using TagTagMemo.ViewModel;

namespace TagTagMemo.ViewModel
{
	/// <summary>
	/// WindowEditインターフェース
	/// </summary>
	public interface IWindowEdit : IWindow
	{
		WindowEditViewModel ViewModel { get; }
	}
}
