/*
 * Maps an OnOffStatus to a bool for a two-state control. The converter parameter names one status
 * by its numeric value, and Convert reports whether the bound value equals that status.
 * ConvertBack writes that status back only when the control becomes true. A null value, an
 * Undefined selection or a bad parameter yields false or Undefined instead of a match.
 */
using System;
using System.Windows.Data;
using TagTagMemo.ViewModel.DataViews;

namespace TagTagMemo.Converters
{
	/// <summary>
	/// OnOffStatus値から Nullable{Boolean} 値への変換と、その逆を行うコンバーターです。
	/// </summary>
	/// <remarks>
	/// 変換パラメーターに特定のOnOffStatus値をセットして、OnOffStatus値との比較をします。
	/// 等しい場合が true となり、セットした OnOffStatus値と異なる場合が false となります。
	/// また、 ConvertBackメソッド（逆変換）時に、false が返ってくるケースは、change プロパティが
	/// 発火しません。
	/// </remarks>
	[ValueConversion(typeof(OnOffStatus), typeof(Nullable<bool>), ParameterType = typeof(string))]
	class OnOffStatusToNullableBooleanConverter : IValueConverter
	{
		#region IValueConverter メンバー

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
				return false;

			// Unboxing requires a boxed OnOffStatus; any other non-null type throws here.
			var onOffStatusSelect = (OnOffStatus)value;
			string converterParam = parameter as string;
			if (converterParam == null)
				return false;

			int p;
			if (!int.TryParse(converterParam, out p))
				return false;

			// Only 0, 1 and 2 are defined, so a parameter of "5" gives false, while "2" selects
			// On.
			if (!typeof(OnOffStatus).IsEnumDefined(p))
				return false;
			var onOffStatus = (OnOffStatus)p;
			if (onOffStatusSelect == OnOffStatus.Undefined)
                return false;

            return onOffStatusSelect == onOffStatus;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var onOffBoolean = value as Nullable<bool>;
			string converterParam = parameter as string;
			if (converterParam == null)
				return OnOffStatus.Undefined;

			int p;
			if (!int.TryParse(converterParam, out p))
				return OnOffStatus.Undefined;

			if (!typeof(OnOffStatus).IsEnumDefined(p))
				return OnOffStatus.Undefined;
			var onOffStatus = (OnOffStatus)p;
			if (!onOffBoolean.HasValue)
				return OnOffStatus.Undefined;

			if ((bool)onOffBoolean)
				return onOffStatus;

			return System.Windows.DependencyProperty.UnsetValue;
		}
		#endregion
	}
}
