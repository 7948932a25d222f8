/*
 * Dialog for entering a notification date and time. A date picker and three text boxes mirror
 * DateTimeValue, and OK combines them back after checking each range. DialogResult becomes true
 * only when every field is valid.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TagTagMemo
{
    /// <summary>WindowDateTimeInput.xaml の相互作用ロジック（通知日時の入力）</summary>
    public partial class WindowDateTimeInput : Window
    {
        DateTime dateTimeValue;

        public WindowDateTimeInput()
        {
            InitializeComponent();
            // 未設定の時は現在日時から入力を始める
            DateTimeValue = DateTime.Now;
        }

        /// <summary>入力した日時。設定すると入力欄に反映する</summary>
        public DateTime DateTimeValue
        {
            get { return dateTimeValue; }
            set
            {
                dateTimeValue = value;
                // The setter writes straight to the controls, so it only works after
                // InitializeComponent. Below-second parts of the value are not shown.
                dpkDate.SelectedDate = value.Date;
                tbxHour.Text = value.Hour.ToString("00");
                tbxMinute.Text = value.Minute.ToString("00");
                tbxSecond.Text = value.Second.ToString("00");
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (dpkDate.SelectedDate == null)
            {
                showInputError("通知日を選択してください。");
                return;
            }
            int hour, minute, second;
            // The short-circuit || stops at the first bad field, which gets the message and the
            // focus; later fields are not checked.
            if (!tryGetNumber(tbxHour, 23, "時", out hour)
                || !tryGetNumber(tbxMinute, 59, "分", out minute)
                || !tryGetNumber(tbxSecond, 59, "秒", out second))
            {
                return;
            }
            // For example, the picked day with hour 9, minute 5 and second 30 becomes that day at
            // 09:05:30. The setter then rewrites the boxes zero-padded, so "9" shows as "09".
            DateTimeValue = dpkDate.SelectedDate.Value.Date + new TimeSpan(hour, minute, second);
            DialogResult = true;
        }

        /// <summary>0～max の整数であれば取り出す。違えばメッセージを出して false</summary>
        private bool tryGetNumber(TextBox textBox, int max, string name, out int value)
        {
            // For the hour box (max 23), "24", "-1" and "x" fail and "0" through "23" pass.
            if (!int.TryParse(textBox.Text, out value) || value < 0 || value > max)
            {
                showInputError(string.Format("{0}は 0～{1} の数字で入力してください。", name, max));
                textBox.Focus();
                return false;
            }
            return true;
        }

        private void showInputError(string message)
        {
            MessageBox.Show(message, "TagTagMemo - 通知日時の入力エラー", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }
    }
}
