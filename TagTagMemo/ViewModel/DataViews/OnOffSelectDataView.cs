/*
 * Notifying holder of one OnOffStatus; every assignment raises the change, even when the value is
 * the same.
 */
using System.Linq.Expressions;
using MakCraft.ViewModels;

namespace TagTagMemo.ViewModel.DataViews
{
	/// <summary>
	/// OFF・ON選択データビュー
	/// </summary>
	class OnOffSelectDataView : NotifyObject
	{
		#region 利用するデータ

		private OnOffStatus _onOffValue;
		public OnOffStatus OnOffValue
		{
			get { return _onOffValue; }
			set
			{
				_onOffValue = value;
				this.RaisePropertyChanged(() => OnOffValue);
			}
		}

		#endregion 利用するデータ

	}

    public enum OnOffStatus
    {
        /// <summary>
        /// Value 0 is the default of any unset field, and the converter treats it as no selection.
        /// </summary>
        Undefined,
        Off,
        On
    }
}
