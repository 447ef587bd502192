/*
 * Hosts the editor row for one FilterUserData, which it reads from its DataContext. It swaps one
 * of five filter sub-panels into FilterListGroupBox depending on which filter-type radio button is
 * checked. It also lets the row be dragged by its border. A left press on the border stores a
 * start point. A later mouse move of more than 3 units vertically starts a blocking DoDragDrop
 * that carries this control. Releasing the button first cancels the pending drag. _IsDragDrop is
 * set around that drag so that MouseLeave does not hide the drag canvas mid-drag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Yukarinette.Data;

namespace Yukarinette.Panel.Component
{
    /// <summary>
    /// FilterSettingItem.xaml の相互作用ロジック
    /// </summary>
    public partial class FilterSettingItem : UserControl
    {
        /// <summary>
        /// 削除フィルター設定Panel
        /// </summary>
        private FilterSettingDeleteItem _DeleteItem;
        /// <summary>
        /// 変換フィルター設定Panel
        /// </summary>
        private FilterSettingChangeItem _ChangeItem;
        /// <summary>
        /// コマンド変換フィルター設定Panel
        /// </summary>
        private FilterSettingAllChangeItem _AllChangeItem;
        /// <summary>
        /// コマンド削除フィルター設定Panel
        /// </summary>
        private FilterSettingAllDeleteItem _AllDeleteItem;
        /// <summary>
        /// 動画再生フィルター設定Panel
        /// </summary>
        private FilterSettingMovieItem _MovieItem;
        /// <summary>
        /// ドラッグ＆ドロップイベントを開始しているか
        /// </summary>
        private bool _IsDragDrop;
        /// <summary>
        /// ドラッグ＆ドロップ時の移動量取得用
        /// </summary>
        private Point? _DragPoint;

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public FilterSettingItem()
        {
            // Must run before anything else in the constructor, because the named XAML elements
            // used below are null until it has loaded them.
            InitializeComponent();

            this._DragPoint = null;
            this._IsDragDrop = false;

            // Points these buttons' DataContext at this control instead of the inherited
            // FilterUserData, so bindings or handlers reading their DataContext get the
            // FilterSettingItem itself.
            this.DeleteBtn.DataContext = this;
            this.FilterUserTopMostButton.DataContext = this;
            this.FilterUserUpButton.DataContext = this;
            this.FilterUserDownButton.DataContext = this;
            this.FilterUserDownMostButton.DataContext = this;

            // Each sub-panel is created once per row and kept for the control's lifetime.
            // Switching filter type re-fills and re-shows an existing instance rather than
            // building a new one.
            this._DeleteItem = new FilterSettingDeleteItem();
            this._ChangeItem = new FilterSettingChangeItem();
            this._AllChangeItem = new FilterSettingAllChangeItem();
            this._AllDeleteItem = new FilterSettingAllDeleteItem();
            this._MovieItem = new FilterSettingMovieItem();

            // At most one branch applies, and the order of the checks decides which one if more
            // than one is true. When none is true, the default EnabledToggleButton keeps its XAML
            // visibility.
            if (Common.IsGynoid())
            {
                this.EnabledToggleButton.Visibility = Visibility.Hidden;

                this.EnabledToggleButtonGai.Visibility = Visibility.Visible;
            }
            else if (Common.IsTsuina())
            {
                this.EnabledToggleButton.Visibility = Visibility.Hidden;

                this.EnabledToggleButtonTui.Visibility = Visibility.Visible;
            }
            else if (Common.IsZunda())
            {
                this.EnabledToggleButton.Visibility = Visibility.Hidden;

                this.EnabledToggleButtonZun.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Boderをドラッグしたら、ドラッグ状態を開始する
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト.</param>
        /// <param name="e">イベント引数.</param>
        private void DragAndDropBorder_MouseMove(object sender, MouseEventArgs e)
        {
            // With no recorded press, the move is ignored. This covers hovering without the button
            // down, a press released early, and moves after a drag has already started.
            if (!this._DragPoint.HasValue)
            {
                return;
            }

            // 移動量
            double deltaY = Math.Abs(this._DragPoint.Value.Y - e.GetPosition(this.DragAndDropBorder).Y);

            // ドラッグ開始量に達したならば、ドラッグ状態開始
            if (3 < deltaY)
            {
                // The point is cleared before the drag begins so that mouse moves arriving after
                // DoDragDrop returns cannot start a second drag. The user must press again.
                this._DragPoint = null;

                // DoDragDrop blocks until the drop or cancel, so the flag is true exactly for the
                // drag's duration. The control itself is passed as the data, so a drop target
                // receives the whole FilterSettingItem.
                this._IsDragDrop = true;
                DragDrop.DoDragDrop(this, this, DragDropEffects.Move);
                this._IsDragDrop = false;
            }
        }

        /// <summary>
        /// ドラッグ開始時の座標を保存
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト.</param>
        /// <param name="e">イベント引数.</param>
        private void DragAndDropBorder_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // ドラッグ開始時の座標を保存
            this._DragPoint = e.GetPosition(DragAndDropBorder);
        }

        /// <summary>
        /// ドラッグ完了時の座標を初期化
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト.</param>
        /// <param name="e">イベント引数.</param>
        private void DragAndDropBorder_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing before the 3-unit threshold is crossed discards the start point, so no
            // drag begins.
            this._DragPoint = null;
        }

        /// <summary>
        /// フィルタ動作選択時
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト.</param>
        /// <param name="e">イベント引数.</param>
        private void FilterTypeRadioButton_Ckecked(object sender, RoutedEventArgs e)
        {
            // DataContext must be a FilterUserData: any other type makes the cast throw, and null
            // throws when ExecType is read. This handler only re-fills the sub-panel that matches
            // ExecType and leaves the group box content unchanged. Any other ExecType value does
            // nothing.
            FilterUserData data = (FilterUserData)this.DataContext;
            if (data.ExecType == FilterUserData.FilterExecType.DELETE)
            {
                this._DeleteItem.SetFilterUserData(data);
            }
            else if (data.ExecType == FilterUserData.FilterExecType.CHANGE)
            {
                this._ChangeItem.SetFilterUserData(data);
            }
            else if (data.ExecType == FilterUserData.FilterExecType.ALLCHANGE)
            {
                this._AllChangeItem.SetFilterUserData(data);
            }
            else if (data.ExecType == FilterUserData.FilterExecType.ALLDELETE)
            {
                this._AllDeleteItem.SetFilterUserData(data);
            }
            else if (data.ExecType == FilterUserData.FilterExecType.MOVIE)
            {
                this._MovieItem.SetFilterUserData(data);
            }
        }

        /// <summary>
        /// 削除フィルタ動作選択時
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト.</param>
        /// <param name="e">イベント引数.</param>
        private void FilterDeleteRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // The panel is filled with the current data before it is placed in the group box, so
            // it never shows data left over from an earlier fill.
            this._DeleteItem.SetFilterUserData((FilterUserData)this.DataContext);
            this.FilterListGroupBox.Content = this._DeleteItem;
        }

        /// <summary>
        /// 変換フィルタ動作選択時
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト.</param>
        /// <param name="e">イベント引数.</param>
        private void FilterChangeRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            this._ChangeItem.SetFilterUserData((FilterUserData)this.DataContext);
            this.FilterListGroupBox.Content = this._ChangeItem;
        }

        /// <summary>
        /// 切替フィルタ動作選択時
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト.</param>
        /// <param name="e">イベント引数.</param>
        private void FilterAllChangeRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            this._AllChangeItem.SetFilterUserData((FilterUserData)this.DataContext);
            this.FilterListGroupBox.Content = this._AllChangeItem;
        }

        /// <summary>
        /// コマンド削除フィルタ動作選択時
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト.</param>
        /// <param name="e">イベント引数.</param>
        private void FilterAllDeleteRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            this._AllDeleteItem.SetFilterUserData((FilterUserData)this.DataContext);
            this.FilterListGroupBox.Content = this._AllDeleteItem;
        }

        /// <summary>
        /// Movie variant of the same pattern: re-fills the kept movie panel from DataContext and
        /// then shows it in the group box.
        /// </summary>
        private void FilterMovieRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            this._MovieItem.SetFilterUserData((FilterUserData)this.DataContext);
            this.FilterListGroupBox.Content = this._MovieItem;
        }

        /// <summary>
        /// 移動用のキャンバスを表示する
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト.</param>
        /// <param name="e">イベント引数.</param>
        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            // The drag canvas appears only while the pointer is over the row.
            this.DragAndDropCanvas.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 移動用のキャンバスを非表示する
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト.</param>
        /// <param name="e">イベント引数.</param>
        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            // During a drag the pointer normally leaves the row while DoDragDrop is still running.
            // Skipping the hide keeps the canvas shown until the drag ends.
            if (this._IsDragDrop)
            {
                return;
            }

            this.DragAndDropCanvas.Visibility = Visibility.Hidden;
        }
    }
}
