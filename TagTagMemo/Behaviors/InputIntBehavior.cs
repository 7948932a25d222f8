/*
 * Attached to a TextBox, this behavior selects all of the box's text when it gains focus. When
 * focus leaves, it left-pads an integer entry with zeros up to DisplayDigits digits and keeps any
 * leading sign. OnAttached subscribes both handlers and OnDetaching removes them. Empty text, or
 * text that does not parse as an int, is left unchanged.
 */
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace TagTagMemo.Behaviors
{
    /// <summary>
    /// テキストボックスで入力した時間に対して、[GotFocus]時のテキスト全選択、
    /// [LostFocus]時の２桁数値表示を行う
    /// </summary>
    class InputIntBehavior : Behavior<TextBox>
    {
        /// <summary>
        /// The default is 1. Any text that parses as an int keeps at least one character after its
        /// sign, so nothing is padded until a larger value is set.
        /// </summary>
        public static readonly DependencyProperty DisplayDigitsProperty
         = DependencyProperty.Register("DisplayDigits", typeof(int), typeof(InputIntBehavior),
            new FrameworkPropertyMetadata(1));

        public int DisplayDigits
        {
            set { SetValue(DisplayDigitsProperty, value); }
            get { return (int)GetValue(DisplayDigitsProperty); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            this.AssociatedObject.GotFocus += OnGotFocus;
            this.AssociatedObject.LostFocus += OnLostFocus;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            // Removes exactly the handlers that OnAttached added, so after detaching the TextBox
            // no longer calls into this behavior.
            this.AssociatedObject.GotFocus -= OnGotFocus;
            this.AssociatedObject.LostFocus -= OnLostFocus;
        }

        /// <summary>
        /// テキストボックスのGotFocusイベント
        /// カーソルが入ったTextBoxのテキストを全て選択する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnGotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox == null)
            { return; }
            // 表示文字がある場合
            if (!string.IsNullOrEmpty(textBox.Text))
            { textBox.Select(0, textBox.Text.Length); }
        }

        /// <summary>
        /// テキストボックスのLostFocusイベント
        /// テキストが数値の時は、カーソルが外れたテキストボックスに含まれるテキストが
        /// ２桁以上でない場合、先頭に0を付加して２桁表示にする
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnLostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox == null)
            { return; }
            // 表示文字がない場合無視
            if (string.IsNullOrEmpty(textBox.Text))
            { return; }
            // 数値でない時は無視
            int value;
            // Values outside the int range, such as 99999999999, fail here and stay exactly as
            // typed.
            if (!int.TryParse(textBox.Text, out value))
            { return; }

            // TextBoxに表示されている桁数（符号は数えない）がDisplayDigit未満の場合
            int length = textBox.Text.TrimStart('-', '+').Length;
            // Example with DisplayDigits 3: "-7" trims to "7" with length 1, so dg is 2 and the
            // result is "-007". "1234" has length 4 and is not touched.
            if (length < DisplayDigits)
            {
                // 何桁が足りないか
                int dg = DisplayDigits - length;

                // 足りない数値 + 表示数値
                string addYouso = textBox.Text;
                StringBuilder sb = new StringBuilder();
                // 表示の先頭文字が符号だった場合
                if(textBox.Text.ElementAt(0) == '-' || textBox.Text.ElementAt(0) == '+')
                {
                    // 符号を取っておく
                    sb.Append(textBox.Text.ElementAt(0));
                    // 後続の表記に符号を不要にしておく
                    if (addYouso.Length > 1)
                    { addYouso = addYouso.Substring(1); }
                    else
                    { addYouso = string.Empty; }
                }
                for (int i = 0; i < dg; i++)
                {
                    // 指定した桁数に足りない桁が0になる
                    sb.Append('0');
                }
                
                // 指定した桁に足りない桁数と、元の文字列が合わさる
                sb.Append(addYouso);
                // Leading zeros the user typed count toward the length, so "05" with DisplayDigits
                // 2 is written back unchanged.
                textBox.Text = sb.ToString();
            }
        }
    }
}
