/*
 * View model for one sticky-note window. The tag constructor loads a stored Tag into inherited
 * display properties through dataSet and registers the window in WindowTagManage under the tag id.
 * Commands open one edit window, create a note, show the order window, delete the note, or restore
 * the window state. Size and position are written back to App.TagManageInstance, with positions
 * clamped to the work area of the monitor picked by getMonitorName. WindowEditInstance marks an
 * open editor until ReceiveEdit clears it and, on success, reloads the data.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using MakCraft.ViewModels;

using TagManagement;
using TagTagMemo.Utils;

namespace TagTagMemo.ViewModel
{
	/// <summary>
	/// 付箋WindowのViewModel
	/// </summary>
	public class WindowTagViewModel : TagTagMemoViewModel
	{
		/// <summary>
		/// This is the key for every data-store, timer and registry call. Only dataSet assigns it,
		/// so the one-argument constructor leaves it null.
		/// </summary>
		private string tagId;

		/// <summary>
		/// ResetTopMost returns to this value from dataSet, not to whatever TopMost held before
		/// ProvisionalReleaseTopMost.
		/// </summary>
		private bool topMostBackup;

		/// <summary>
		/// Non-null from creation in tagEditCommandExecute until ReceiveEdit; IsEditting is just
		/// this null test.
		/// </summary>
		internal WindowEdit WindowEditInstance;

		/// <summary>
		/// Set once a deletion is confirmed and never cleared, which stops RecordingSize from
		/// saving a size for a deleted tag.
		/// </summary>
		private bool isDeleted;

		#region プロパティ

		private Brush complementaryColorBrush;

		private bool sizeChangeGripChecked;

		private ResizeMode resizeMode;

		private string createDate;

		private bool isTimerSet;

		private Visibility timerImageVisibility;

		private double modifiedDateDisplayOpacity;

		private IMultiMonitorUtil MultiMonitorUtil
		{
			get { return (ownerWindow as IWindowTag).MultiMonitorUtil; }
		}

		/// <summary>
		/// Requires a SolidColorBrush; any other Brush leaves the as-cast null, and reading Color
		/// then throws. MouseOverBrush is raised because it returns either this brush or the new
		/// complement.
		/// </summary>
		public override Brush BackgroundColorBrush
		{
			get => base.BackgroundColorBrush;
			set
			{
				base.BackgroundColorBrush = value;
				Color color = (value as SolidColorBrush).Color;  // 背景色と補色関係の色
				Color complementaryColor = (ownerWindow as IWindowTag).GetComplementaryColor(color);
				ComplementaryColorBrush = new SolidColorBrush(complementaryColor);
				RaiseMouseOverBrushChanged();  // マウスオーバー色も変更
			}
		}

		public Brush ComplementaryColorBrush
		{
			get { return complementaryColorBrush; }
			set
			{
				complementaryColorBrush = value;
				this.RaisePropertyChanged(() => ComplementaryColorBrush);
			}
		}

		/// <summary>
		/// Computed on each read and never stored, so bindings see a mode change only after
		/// RaiseMouseOverBrushChanged.
		/// </summary>
		public Brush MouseOverBrush
		{
			get
			{
				// In Opacity mode the hover colour is the background itself; in any other
				// mode it is the complementary colour.
				if ((ownerWindow as IWindowTag).AppManage.GetMouseOverMode() == AppManagement.MouseOverMode.Opacity)
				{ return BackgroundColorBrush; }
				return ComplementaryColorBrush;
			}
		}

		internal bool IsEditting
		{
			get { return WindowEditInstance != null; }
		}

		/// <summary>
		/// Turning this off locks the size and calls RecordingSize, so a resize is saved when the
		/// grip is switched off.
		/// </summary>
		public bool SizeChangeGripChecked
		{
			get { return sizeChangeGripChecked; }
			set
			{
				sizeChangeGripChecked = value;
				if (value)
				{ ResizeMode = ResizeMode.CanResizeWithGrip; }
				else
				{
					ResizeMode = ResizeMode.NoResize;
					// サイズの記録
					RecordingSize();
				}
			}
		}

		public ResizeMode ResizeMode
		{
			get { return resizeMode; }
			set
			{
				resizeMode = value;
				this.RaisePropertyChanged(() => ResizeMode);
			}
		}

		public string CreateDate
		{
			get { return createDate; }
			set
			{
				createDate = value;
				this.RaisePropertyChanged(() => CreateDate);
			}
		}

		public double ModifiedDateDisplayOpacity
		{
			get { return modifiedDateDisplayOpacity; }
			set
			{
				modifiedDateDisplayOpacity = value;
				this.RaisePropertyChanged(() => ModifiedDateDisplayOpacity);
			}
		}

		public bool IsTimerSet
		{
			get { return isTimerSet; }
			set
			{ 
                isTimerSet = value; 
			    if(value)
				{ TimerImageVisibility = Visibility.Visible; }
			    else
				{ TimerImageVisibility = Visibility.Collapsed; }
			}
		}

		public Visibility TimerImageVisibility
		{
			get { return timerImageVisibility; }
			set
			{
				timerImageVisibility = value;
				this.RaisePropertyChanged(() => TimerImageVisibility);
			}
		}

		/// <summary>
		/// Empty when NotifyTime is DateTime.MinValue, otherwise formatted as yyyy/MM/dd HH:mm:ss.
		/// </summary>
		public string AlarmDate { get; private set; }

		#endregion プロパティ

		public WindowTagViewModel(IWindowTag window)
		{
			ownerWindow = window;
		}

		/// <summary>
		/// dataSet must run first because it assigns tagId, the registry key. It sets position
		/// before size, applies Height and Width to both the view model and the window, and sets
		/// MemoText last.
		/// </summary>
		public WindowTagViewModel(IWindowTag window, Tag tag) : this(window)
        {
			// 付箋Windowのデータをセットする
			dataSet(tag);

			// 辞書へWindow情報をセット
			WindowTagManage.Add(tagId, window);
		}

		/// <summary>
		/// マウスオーバー色を更新する
		/// </summary>
		public void RaiseMouseOverBrushChanged()
		{ this.RaisePropertyChanged(() => MouseOverBrush); }

		private void tagEditCommandExecute()
		{
			// チェック（一部の操作中は付箋の編集を禁止する）
			if (!App.CanEditTag)
			{
				MessageBox.Show("実行中の他の操作(データのリストアなど)で、付箋編集が禁止されています。他の操作を終えてから再度付箋編集を行ってください。",
					"TagTagMemo - 付箋編集は禁止中",
					MessageBoxButton.OK,
					MessageBoxImage.Asterisk);
			}
			else if (IsEditting)
			{
				MessageBox.Show("この付箋は編集中なので、別の編集画面を出せません。",
					"TagTagMemo - 編集中の付箋",
					MessageBoxButton.OK,
					MessageBoxImage.Asterisk);
			}
			else
			{
				// Assigned before Show so that IsEditting is already true while the editor opens.
				// A second invocation then reaches the "already editing" message.
				WindowEditInstance = new WindowEdit(tagId, ownerWindow as IWindowTag);
				WindowEditInstance.Show();
				WindowEditInstance.ViewModel.IsShowed = true;
			}
		}

		private ICommand tagEditCommand;
		/// <summary>
		/// Created on first read and cached, so every binding gets the same command instance.
		/// </summary>
		public ICommand TagEditCommand =>
			tagEditCommand ?? (tagEditCommand = new RelayCommand(() => tagEditCommandExecute()));

		private void newTagCommandExecute()
		{
			App.BaseWindow.CreateNewTag();
		}

		private ICommand newTagCommand;
		public ICommand NewTagCommand =>
			newTagCommand ?? (newTagCommand = new RelayCommand(() => newTagCommandExecute()));

		/// <summary>
		/// Activates the existing order window if App.WindowOrder holds one; this view model never
		/// assigns that field.
		/// </summary>
		private void showWindowOrderCommandExecute()
		{
			if (App.WindowOrder != null)
			{ App.WindowOrder.Activate(); }
			else
			{
				var window = new WindowOrder();
				window.Show();
			}
		}

		private ICommand showWindowOrderCommand;
		public ICommand ShowWindowOrderCommand =>
			showWindowOrderCommand ?? (showWindowOrderCommand = new RelayCommand(() => showWindowOrderCommandExecute()));

		private void itemDeleteCommandExecute()
		{ DeleteTag(); }

		private ICommand itemDeleteCommand;
		public ICommand ItemDeleteCommand =>
			itemDeleteCommand ?? (itemDeleteCommand = new RelayCommand(() => itemDeleteCommandExecute()));

		/// <summary>
		/// WindowStateをNormalにする
		/// </summary>
		private void windowNormalExecute()
		{ WindowState = WindowState.Normal; }

		/// <summary>
		/// Enabled only while the window is minimized or maximized.
		/// </summary>
		private bool windowNormalCanExecute(object param)
		{ return WindowState != WindowState.Normal; }

		private ICommand windowNormalCommand;
		public ICommand WindowNormalCommand => 
			windowNormalCommand ?? 
			(windowNormalCommand = new RelayCommand(() => windowNormalExecute(), param => windowNormalCanExecute(param)));
		
		/// <summary>
		/// The prompt shows only the memo's first line: for "Buy milk\r\nat noon", limit is 8 and
		/// "Buy milk" appears. On Yes, the timer is cancelled, the data deleted and the window
		/// closed, and the method returns true; on No, nothing changes and it returns false.
		/// </summary>
		internal bool DeleteTag()
		{
			// データ削除の確認
			int limit = MemoText.IndexOf(Environment.NewLine) >= 0 ? MemoText.IndexOf(Environment.NewLine) : MemoText.Length;
			if (MessageBox.Show(string.Format("この付箋を削除してよろしいですか？\r\n{0}", MemoText.Substring(0, limit)),
				"TagTagMemo - 付箋削除の確認", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
			{
				// Set before the data is deleted and before Close, so any later RecordingSize call
				// skips this tag.
				isDeleted = true;
				// 削除前にタイマーが動いている場合は止める
				if (TimerManage.IsTimer(tagId))
				{ TimerManage.CancelTimer(tagId); }

				// データ削除
				App.TagManageInstance.DeleteData(tagId);
				ownerWindow.Close();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Leaves topMostBackup untouched, so ResetTopMost restores the value that dataSet saved.
		/// </summary>
		internal void ProvisionalReleaseTopMost()
		{ TopMost = false; }

		internal void ResetTopMost()
		{ TopMost = topMostBackup; }

		/// <summary>
		/// 透過度を設定する
		/// </summary>
		/// <param name="opacity"></param>
		internal void SetOpacity(double opacity)
		{
			// One value drives both background and text opacity and is saved to both stored
			// fields. ModifiedDateDisplayOpacity keeps its old value until ShowModifiedDate runs
			// again.
			SelectBackgroundOpacity = opacity;
			SelectForegroundOpacity = opacity;

			// データにセット
			App.TagManageInstance.SetTagOpacity(tagId, opacity);
			App.TagManageInstance.SetTagTextOpacity(tagId, opacity);
		}

		/// <summary>
		/// 付箋Windowが移動のみで、ウィンドウサイズが変更されていないときの表示位置の調整
		/// </summary>
		internal void SetDisplayablePosition()
		{
			// Acts only when IsInRange rejects the rectangle, then pulls the window fully into the
			// work area. Example: with a work area of 0..1920 and a width of 300, a left of 1800
			// becomes 1620. The right check runs after the left one, so a window 2000 wide ends at
			// left -80.
			bool changed = false;
			var rect = new Rect(base.WindowLeft, base.WindowTop, base.WindowWidth, base.WindowHeight);
			if (!MultiMonitorUtil.IsInRange(rect))
			{
				// 移動可能な範囲を求める
				string name = getMonitorName(rect);
				Rect workArea = MultiMonitorUtil.GetWorkingArea(name);

				if (WindowLeft < workArea.Left)
				{
					WindowLeft = workArea.Left;
					changed = true;
				}
				if (WindowLeft > (workArea.Right - WindowWidth))
				{
					WindowLeft = workArea.Right - WindowWidth;
					changed = true;
				}
				if (WindowTop < workArea.Top)
				{
					WindowTop = workArea.Top;
					changed = true;
				}
				if (WindowTop > (workArea.Bottom - WindowHeight))
				{
					WindowTop = workArea.Bottom - WindowHeight;
					changed = true;
				}

				if (changed)
				{
					// 位置とモニター名を記録（RecordingPosition と同じくモニターの作業領域からの相対座標）
					Point point = MultiMonitorUtil.GetRelativePoint(new Rect(WindowLeft, WindowTop, WindowWidth, WindowHeight), name);
					App.TagManageInstance.TagPositionChange(tagId, point.X, point.Y, name);
				}
			}
		}

		/// <summary>
		/// サイズを変更したときに記録を付箋データに反映する
		/// </summary>
		internal void RecordingSize()
		{
			// サイズ変更確認
			if (!isDeleted && isWindowSizeChanged)
			{
				// データへ保存
				App.TagManageInstance.TagSizeChange(tagId, WindowWidth, WindowHeight);
				// Clearing the flag means repeated calls save each size change only once.
				base.isWindowSizeChanged = false;
			}
		}

		/// <summary>
		/// 位置を変更したときに記録を付箋データに反映する
		/// </summary>
		internal void RecordingPosition()
		{ if (isWindowPositionChanged)
			{
				// モニター名を記憶する
				string monitorName = checkMovingRange();

				// Windowの配置領域
				var window = new Rect(WindowLeft, WindowTop, WindowWidth, WindowHeight);

				// モニターの配置領域からの相対的な付箋の座標を取得する
				Point point = MultiMonitorUtil.GetRelativePoint(window, monitorName);

				// データを保存する
				App.TagManageInstance.TagPositionChange(tagId, point.X, point.Y, monitorName);

				// リセットする
				isWindowPositionChanged = false;
			}
		}

		/// <summary>
		/// Undoes the WindowTagManage.Add made by the tag constructor, using the same tagId.
		/// </summary>
		internal void RemoveRecord()
		{ WindowTagManage.Remove(tagId); }

		/// <summary>
		/// 移動可能な範囲内か調査する
		/// </summary>
		/// <returns></returns>
		private string checkMovingRange()
		{
			// 付箋の配置領域
			var window = new Rect(WindowLeft, WindowTop, WindowWidth, WindowHeight);

			// 付箋の配置領域に最も近いモニター名
			string name = getMonitorName(window);
			// A looser clamp than in SetDisplayablePosition, and it moves WindowLeft and WindowTop
			// in place. The window may extend 100 past the left edge and 10 above the top, but
			// must stay at least 15 inside the right and bottom edges. Example: with the work
			// area's left at 0, a WindowLeft of -150 becomes -100.
			Rect workArea = MultiMonitorUtil.GetWorkingArea(name);

			if (WindowLeft < (workArea.Left - 100)) { WindowLeft = workArea.Left - 100; } // ５の位置支持がある
			if (WindowLeft > (workArea.Right - 15)) { WindowLeft = workArea.Right - 15; } // 付箋のサイズで変わる
			if (WindowTop < (workArea.Top - 10)) { WindowTop = workArea.Top - 10; }       // タイトルバーの関係から
			if (WindowTop > (workArea.Bottom - 15)) { WindowTop = workArea.Bottom - 15; }

			// 実現値
			return name;
		}

		/// <summary>
		/// ラウンド角の変更に合わせDBのデータを変更する
		/// </summary>
		protected override void RectRadiusChanged()
		{
			// 変更内容をデータへセットする
			App.TagManageInstance.SetTagRectRadius(tagId, IsRectRadius);
		}

		/// <summary>
		/// True reloads the whole stored tag, including position and size. Either way the edit slot
		/// is freed so TagEditCommand can open a new editor.
		/// </summary>
		internal void ReceiveEdit(bool result)
		{
			if (result)
			{
				// 最新情報を取ってくる
				dataSet(App.TagManageInstance.GetData(tagId));
			}
			WindowEditInstance = null;
		}

		public void HideModifiedDate()
		{ ModifiedDateDisplayOpacity = 0;  }

		public void ShowModifiedDate()
		{ ModifiedDateDisplayOpacity = SelectForegroundOpacity; }

		/// <summary>
		/// 付箋のタグ情報をWindowのデータにセットする
		/// </summary>
		/// <param name="tag"></param>
		private void dataSet(Tag tag)
		{
			// id
			tagId = tag.Id;

			// topMostの保存
			topMostBackup = tag.TopMost;

			// 表示位置
			setPosition(tag);

			// 文字透過度
			SelectForegroundOpacity = tag.TextOpacity;

			// 変更時刻の表示
			if ((ownerWindow as IWindowTag).AppManage.GetModifyDateDisplayMode() == AppManagement.DisplayMode.On)
			{ ShowModifiedDate(); }
			else
			{ HideModifiedDate(); }

			// 背景色
			BackgroundColorString = tag.BackColor;

			// 背景透過度
			SelectBackgroundOpacity = tag.Opacity;

			// フォント
			SelectFontName = tag.TextFont;

			// 取り消し線
			SelectStrikethrough = tag.IsTextStrikeout;

			// アンダーライン
			SelectUnderLine = tag.IsTextUnderLine;

			// 文字の大きさ
			SelectFontSize = tag.TextFontSize;

			// 太字
			IsSelectBold = tag.TextFontWeight != "Normal";

			// 斜体
			IsSelectItalic = tag.TextFontStyle != "Normal";

			// 文字色
			ForegroundColorString = tag.TextColor;

			// 高さ
			WindowHeight = tag.PositionHeight;
			// 初期化時の拡大継続がありView上でもHeightを設定する
			ownerWindow.Height = tag.PositionHeight;

			// 幅
			WindowWidth = tag.PositionWidth;
			// 初期化時の拡大継続がありView上でもWidthを設定する
			ownerWindow.Width = tag.PositionWidth;

			// 作成日
			CreateDate = string.Format("{0:yyyy/MM/dd HH:mm:ss}", tag.CreateDate);

			// タイマー通知時間
			AlarmDate = tag.NotifyTime == DateTime.MinValue ? "" : string.Format("{0:yyyy/MM/dd HH:mm:ss}", tag.NotifyTime);

			// Topmost
			TopMost = tag.TopMost;

			// タイマーのセット
			IsTimerSet = (tag.NotifyTime != DateTime.MinValue);

			// 角の丸みの有無
			IsRectRadius = tag.IsRoundCorner;

			// 内容最後に入れる
			MemoText = tag.TextData;
		}

		/// <summary>
		/// 付箋の表示位置取得メソッド
		/// </summary>
		/// <param name="tag"></param>
		private void setPosition(Tag tag)
		{
			// 付箋位置
			var rect = new Rect(tag.PositionX, tag.PositionY, tag.PositionWidth, tag.PositionHeight);
			// PositionX and PositionY hold what was saved through GetRelativePoint with a monitor
			// name. Together with MonitorName, they give the screen point used as WindowLeft and
			// WindowTop.
			Point point = MultiMonitorUtil.GetDisplayPosition(rect, tag.MonitorName);

			// 実際に付箋が表示される場所
			WindowLeft = point.X;
			WindowTop = point.Y;
		}

		/// <summary>
		/// 付箋Winodowの配置される面積が一番大きいディスプレイ名を取得する。
		/// 現在表示されているディスプレイ(ウィンドウの存在しないディスプレイ)と同名があるかをチェックし、
		/// 同一名が無ければプライマリーディスプレイ名を取得する
		/// </summary>
		/// <param name="rect"></param>
		/// <returns></returns>
		private string getMonitorName(Rect rect)
		{
			// Windowの配置領域
			string name = MultiMonitorUtil.GetMonitorNameCenterPosition(rect);
			// Falls back in order: the monitor under the rectangle's centre, then a monitor
			// containing the rectangle, then the primary monitor. An empty string from the first
			// two lookups means no match.
			if (name == string.Empty)
			{
				// 中心点が接するディスプレイが無いので範囲内のディスプレイ name にする
				name = MultiMonitorUtil.GetInRangeMonitorName(rect);
				if (name == string.Empty)
				{ 
					// 指定範囲内に全域が入っているディスプレイが無いのでプライマリーディスプレイ name にする
					name = MultiMonitorUtil.GetPrimaryMonitorName(); 
				}
			}

			// 実現値
			return name;
		}

		~WindowTagViewModel()
		{
		}
    }
}
