/*
 * Shows a filter as a radio-button list entry with a grip area that either selects the entry on a
 * plain click or starts a move drag-and-drop once the pointer travels more than 3 pixels
 * vertically. The drag carries the entry itself as its data. A press records a start point and
 * captures the mouse. Whichever comes first of the threshold move and the release clears that
 * point, so one press gives either a drag or a selection, not both. While a drag runs, leaving the
 * entry does not hide the grip canvas.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Yukarinette.Panel.Component
{
    /// <summary>
    /// FilterListItem.xaml の相互作用ロジック
    /// </summary>
    public partial class FilterListItem : RadioButton
    {
        /// <summary>DragDrop開始位置</summary>
        private Point? _DragPoint;

        /// <summary>DragDropが行われていれば真</summary>
        private Boolean _IsDragDrop;

        /// <summary>コンストラクタ</summary>
        public FilterListItem()
        {
            InitializeComponent();

            _DragPoint = null;
            _IsDragDrop = false;
            // The menu items and arrow buttons get this entry as their DataContext rather than one
            // inherited from the surrounding tree.
            FilterDeleteMenuItem.DataContext = this;
            FilterExportMenuItem.DataContext = this;
            FilterInportMenuItem.DataContext = this;
            FilterUpButton.DataContext = this;
            FilterDownButton.DataContext = this;

            // The theme checks run in order and stop at the first match, so at most one
            // alternative execute control replaces the default one.
            if (Common.IsGynoid())
            {
                PluginExecute.Visibility = Visibility.Hidden;
                PluginExecuteGai.Visibility = Visibility.Visible;
                return;
            }

            if (Common.IsTsuina())
            {
                PluginExecute.Visibility = Visibility.Hidden;
                PluginExecuteTui.Visibility = Visibility.Visible;
                return;
            }

            if (Common.IsZunda())
            {
                PluginExecute.Visibility = Visibility.Hidden;
                PluginExecuteZun.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// プラグインに関する項目をメニューから非表示にする
        /// </summary>
        public void SetPluginItem()
        {
            // These items are Collapsed rather than Hidden, so the removed menu entries and
            // separators take no space in the menu.
            FilterSeparator1.Visibility = Visibility.Collapsed;
            FilterExportMenuItem.Visibility = Visibility.Collapsed;
            FilterInportMenuItem.Visibility = Visibility.Collapsed;
            FilterSeparator2.Visibility = Visibility.Collapsed;
            FilterDeleteMenuItem.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// DragAndDropPanel_PreviewMouseLeftButtonDown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DragAndDropPanel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The start point is taken relative to the grip panel, so the move test compares
            // positions in the same coordinates. Capturing keeps move and release events arriving
            // after the pointer leaves the panel. Marking the press handled stops it from reaching
            // the radio button, so the entry is not checked yet.
            _DragPoint = e.GetPosition(DragAndDropPanel);
            DragAndDropPanel.CaptureMouse();
            e.Handled = true;
        }

        /// <summary>
        /// DragAndDropPanel_PreviewMouseLeftButtonUp
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DragAndDropPanel_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A release with no pending press does nothing. This is the case after a drag has
            // already started and cleared the point, so a drag does not also select the entry.
            if (!_DragPoint.HasValue)
            {
                return;
            }

            _DragPoint = null;
            DragAndDropPanel.ReleaseMouseCapture();
            IsChecked = true;
        }

        /// <summary>
        /// DragAndDropPanel_MouseMove
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DragAndDropPanel_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_DragPoint.HasValue)
            {
                return;
            }

            // Only vertical distance counts. A press at y=10 starts a drag once the pointer goes
            // below 7 or above 13; horizontal movement alone never does.
            if (3 < Math.Abs(_DragPoint.Value.Y - e.GetPosition(DragAndDropPanel).Y))
            {
                // Capture is released before DoDragDrop, which blocks until the drop or cancel.
                // The flag stays set for that whole time.
                _DragPoint = null;
                DragAndDropPanel.ReleaseMouseCapture();
                _IsDragDrop = true;
                DragDrop.DoDragDrop(this, this, DragDropEffects.Move);
                _IsDragDrop = false;
            }
        }

        /// <summary>
        /// RadioButton_MouseEnter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadioButton_MouseEnter(object sender, MouseEventArgs e)
        {
            DragAndDropCanvas.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// RadioButton_MouseLeave
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RadioButton_MouseLeave(object sender, MouseEventArgs e)
        {
            // During a drag the pointer leaves the entry, and this early return keeps the grip
            // lines visible until the drag is over.
            if (_IsDragDrop)
            {
                return;
            }

            DragAndDropCanvas.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// PluginExecute_Checked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PluginExecute_Checked(object sender, RoutedEventArgs e)
        {
            // Handling Checked here stops the event from bubbling on to ancestor elements.
            e.Handled = true;
        }
    }
}
