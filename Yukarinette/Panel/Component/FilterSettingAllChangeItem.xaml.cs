/*
 * Edits a filter's word list as grid rows. Each word gets a grip panel with a regex toggle, a word
 * text box, a delete button, an image and a replacement text box, all bound directly to the word
 * object. Create builds each row in code and records its controls, RowDefinition and current row
 * number in WordPanelData, so a row can be moved or removed as one unit. Dragging a grip shows a
 * drop panel over every row, and hovering over another row swaps the two rows at once and moves
 * the word in the user data to match. Deleting a row shifts the rows below it up, and the bulk
 * flag switches between per-word replacement boxes and one shared box.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

using Yukarinette.Data;

namespace Yukarinette.Panel.Component
{
    /// <summary>
    /// FilterSettingAllChangeItem.xaml の相互作用ロジック
    /// </summary>
    public partial class FilterSettingAllChangeItem : UserControl
    {
        /// <summary>
        /// Holds every control of one word row together with its word, its RowDefinition and the
        /// grid row it currently occupies. Swaps and deletes change RowIndex, but the list order in
        /// _Words stays the order of creation.
        /// </summary>
        private class WordPanelData
        {
            /// <summary>drag&drop用</summary>
            public StackPanel DragDropPanel { get; set; }

            /// <summary>drag&drop用</summary>
            public StackPanel DragDropDropPanel { get; set; }

            /// <summary>word文字列</summary>
            public TextBox WordTextBox { get; set; }

            /// <summary>正規表現をチェック</summary>
            public Image WordImage { get; set; }

            /// <summary>削除</summary>
            public Button WordDelButton { get; set; }

            /// <summary>word文字列</summary>
            public TextBox WordChangeTextBox { get; set; }

            /// <summary>word文字列</summary>
            public FilterUserWordData Word { get; set; }

            /// <summary>row</summary>
            public RowDefinition Row { get; set; }

            /// <summary>rowindex</summary>
            public int RowIndex { get; set; }
        }

        /// <summary>ユーザデータ</summary>
        private FilterUserData _UserData;

        /// <summary>WordPanelDataのリスト</summary>
        private List<WordPanelData> _Words;

        /// <summary>DragDropが行われていれば真</summary>
        private Boolean _IsDragDrop;

        /// <summary>drag&drop用</summary>
        private Point? _DragPoint;

        /// <summary>コンストラクタ</summary>
        public FilterSettingAllChangeItem()
        {
            // The remaining setup needs nothing from the user data, which is only supplied later
            // through SetFilterUserData.
            InitializeComponent();

            _DragPoint = null;
            _IsDragDrop = false;
            _Words = new List<WordPanelData>();

            // The theme checks stop at the first match, so only one theme style is applied to the
            // add button.
            if (Common.IsGynoid())
            {
                AddButton.Style = (Style)Application.Current.FindResource("AppButton_Gai");
                return;
            }

            if (Common.IsTsuina())
            {
                AddButton.Style = (Style)Application.Current.FindResource("AppButton_Tui");
                return;
            }

            if (Common.IsZunda())
            {
                AddButton.Style = (Style)Application.Current.FindResource("AppButton_Zun");
            }
        }

        /// <summary>
        /// 削除などに備えてユーザデータを登録する
        /// </summary>
        /// <param name="user"></param>
        public void SetFilterUserData(FilterUserData user)
        {
            // Every row built for a previous user is torn down before the new ones are built, so
            // the same control can be reused for another filter. Only the word rows' own
            // RowDefinitions are removed.
            foreach (WordPanelData data in _Words)
            {
                MainGrid.Children.Remove(data.DragDropPanel);
                MainGrid.Children.Remove(data.DragDropDropPanel);
                MainGrid.Children.Remove(data.WordTextBox);
                MainGrid.Children.Remove(data.WordImage);
                MainGrid.Children.Remove(data.WordDelButton);
                MainGrid.Children.Remove(data.WordChangeTextBox);
                MainGrid.RowDefinitions.Remove(data.Row);
            }

            // Resets to the empty state, with the hint shown and the bulk box hidden. Create
            // undoes both as soon as a row is added.
            _Words.Clear();
            WordsInitText.Visibility = Visibility.Visible;
            BulkWordTextBox.Visibility = Visibility.Hidden;

            // The user data must be set before Create runs, because Create reads its
            // BulkAllWordFlag.
            _UserData = user;
            foreach (FilterUserWordData word in _UserData.Words)
            {
                Create(word);
            }
        }

        /// <summary>
        /// Create
        /// </summary>
        /// <param name="word"></param>
        private void Create(FilterUserWordData word)
        {
            // An Auto height lets each word row size itself to its controls.
            RowDefinition row = new RowDefinition()
            {
                Height = new GridLength(0, GridUnitType.Auto),
            };
            MainGrid.RowDefinitions.Add(row);

            // Word rows start at grid row 1. Swaps only permute indices, and deletes shift the
            // rows below down by one, so the indices stay 1..Count and Count+1 is the next free
            // row. With 2 words present, the new row goes to grid row 3.
            int rowIndex = _Words.Count + 1;

            // The transparent background, unlike no background, makes the whole panel area
            // hit-testable, so mouse events fire over its empty space too.
            StackPanel dragDropPanel = new StackPanel()
            {
                Background = System.Windows.Media.Brushes.Transparent,
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center,
            };
            dragDropPanel.MouseEnter += DragDropPanel_MouseEnter;
            dragDropPanel.MouseLeave += DragDropPanel_MouseLeave;
            dragDropPanel.PreviewMouseLeftButtonDown += DragDropPanel_PreviewMouseLeftButtonDown;
            dragDropPanel.PreviewMouseLeftButtonUp += DragDropPanel_PreviewMouseLeftButtonUp;
            dragDropPanel.MouseMove += DragDropPanel_MouseMove;

            Common.SetGridPos(dragDropPanel, 0, rowIndex);
            MainGrid.Children.Add(dragDropPanel);

            // The grip canvas is the panel's first child, which is how the enter and leave
            // handlers reach it through Children[0].
            DragAndDropCanvas dragAndDropCanvas = new DragAndDropCanvas()
            {
                Visibility = Visibility.Hidden,
            };
            dragDropPanel.Children.Add(dragAndDropCanvas);

            ToggleButton button = new ToggleButton();
            // The toggle's checked state is bound to the word's IsRegex property.
            button.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsRegex") { Source = word });
            dragDropPanel.Children.Add(button);

            TextBox wordTextBox = new TextBox();
            // The PropertyChanged trigger writes every keystroke into the word instead of waiting
            // for the box to lose focus.
            wordTextBox.SetBinding(TextBox.TextProperty, new Binding("Text") { Source = word, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            Common.SetGridPos(wordTextBox, 1, rowIndex);
            MainGrid.Children.Add(wordTextBox);

            Button delButton = new Button();
            Common.SetGridPos(delButton, 2, rowIndex);
            MainGrid.Children.Add(delButton);

            // The drop panel starts hidden. It is added after the word box and the delete button,
            // so it sits above them only while a drag shows it, and ordinary clicks reach those
            // controls otherwise.
            StackPanel dragDropDropPanel = new StackPanel()
            {
                Visibility = Visibility.Hidden,
                Background = System.Windows.Media.Brushes.Transparent,
            };

            // Only DragOver is handled, so rows are swapped while hovering rather than on drop.
            dragDropDropPanel.DragOver += DragDropDropPanel_DragOver;

            Common.SetGridPos(dragDropDropPanel, 0, rowIndex);
            // The drop panel spans columns 0 to 2 (grip, word, delete) but not the image and
            // replacement columns 3 and 4.
            Grid.SetColumnSpan(dragDropDropPanel, 3);
            MainGrid.Children.Add(dragDropDropPanel);

            System.Windows.Controls.Image image = new System.Windows.Controls.Image();
            Common.SetGridPos(image, 3, rowIndex);
            MainGrid.Children.Add(image);

            TextBox allchangeTextBox = new TextBox();
            allchangeTextBox.SetBinding(TextBox.TextProperty, new Binding("AllChangeText") { Source = word, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            Common.SetGridPos(allchangeTextBox, 4, rowIndex);
            MainGrid.Children.Add(allchangeTextBox);

            WordPanelData data = new WordPanelData()
            {
                DragDropPanel = dragDropPanel,
                DragDropDropPanel = dragDropDropPanel,
                WordTextBox = wordTextBox,
                WordImage = image,
                WordDelButton = delButton,
                WordChangeTextBox = allchangeTextBox,
                Row = row,
                Word = word,
                RowIndex = rowIndex,
            };
            _Words.Add(data);

            // The hint text is hidden as soon as any word row exists.
            WordsInitText.Visibility = Visibility.Collapsed;

            // In bulk mode the new row's own replacement box is hidden, and the shared bulk box is
            // shown in its place.
            if (_UserData.BulkAllWordFlag)
            {
                allchangeTextBox.Visibility = Visibility.Hidden;

                BulkWordTextBox.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// GetPanelData
        /// </summary>
        /// <param name="dadPanel"></param>
        /// <returns></returns>
        private WordPanelData GetPanelData(StackPanel dadPanel)
        {
            // Either of a row's two panels matches, so both the dragged grip and the hovered drop
            // panel resolve to their row. Null is returned when neither matches.
            foreach (WordPanelData data in _Words)
            {
                if (data.DragDropPanel == dadPanel
                || data.DragDropDropPanel == dadPanel)
                {
                    return data;
                }
            }

            return null;
        }

        /// <summary>
        /// ChangeRowIndex
        /// </summary>
        /// <param name="source"></param>
        /// <param name="dest"></param>
        private void ChangeRowIndex(StackPanel source, StackPanel dest)
        {
            // Swaps the grid positions of the two rows. Dragging row 1 over row 3 puts the source
            // at 3 and the target at 1.
            WordPanelData sourceData = GetPanelData(source);
            WordPanelData destData = GetPanelData(dest);
            int sIndex = sourceData.RowIndex;
            int dIndex = destData.RowIndex;

            Grid.SetRow(sourceData.DragDropPanel, dIndex);
            Grid.SetRow(sourceData.WordTextBox, dIndex);
            Grid.SetRow(sourceData.WordImage, dIndex);
            Grid.SetRow(sourceData.WordDelButton, dIndex);
            Grid.SetRow(sourceData.DragDropDropPanel, dIndex);
            Grid.SetRow(sourceData.WordChangeTextBox, dIndex);
            sourceData.RowIndex = dIndex;

            Grid.SetRow(destData.DragDropPanel, sIndex);
            Grid.SetRow(destData.WordTextBox, sIndex);
            Grid.SetRow(destData.WordImage, sIndex);
            Grid.SetRow(destData.WordDelButton, sIndex);
            Grid.SetRow(destData.DragDropDropPanel, sIndex);
            Grid.SetRow(destData.WordChangeTextBox, sIndex);
            destData.RowIndex = sIndex;

            // Only the source word is moved in the user data, to position dIndex - 1 because word
            // rows begin at grid row 1. For adjacent rows, which a drag crosses one at a time, a
            // move and a swap give the same order.
            _UserData.MoveFilterUserWordData(sourceData.Word, dIndex - 1);
        }

        /// <summary>
        /// DragDropPanel_MouseEnter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DragDropPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            // Shows the grip lines of the entered row only.
            foreach (WordPanelData data in _Words)
            {
                if (sender == data.DragDropPanel)
                {
                    data.DragDropPanel.Children[0].Visibility = Visibility.Visible;
                    return;
                }
            }
        }

        /// <summary>
        /// DragDropPanel_MouseLeave
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DragDropPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            // While a drag is running, the grip lines of the dragged row stay visible after the
            // pointer leaves it.
            if (_IsDragDrop)
            {
                return;
            }

            foreach (WordPanelData data in _Words)
            {
                if (sender == data.DragDropPanel)
                {
                    data.DragDropPanel.Children[0].Visibility = Visibility.Hidden;
                    return;
                }
            }
        }

        /// <summary>
        /// DragDropDropPanel_DragOver
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DragDropDropPanel_DragOver(object sender, DragEventArgs e)
        {
            // Only a StackPanel payload is accepted, which is the grip panel passed as the data by
            // DragDropPanel_MouseMove. Anything else is refused with no effect.
            e.Handled = true;
            StackPanel data = e.Data.GetData(typeof(StackPanel)) as StackPanel;
            if (null == data)
            {
                e.Effects = DragDropEffects.None;
                return;
            }
            StackPanel dataDrop = sender as StackPanel;
            // Hovering over the dragged row's own drop panel does nothing. This is also what
            // happens right after a swap, which moves that panel under the pointer.
            if (data == dataDrop)
            {
                return;
            }

            ChangeRowIndex(data, dataDrop);
        }

        /// <summary>
        /// DragDropPanel_MouseMove
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DragDropPanel_MouseMove(object sender, MouseEventArgs e)
        {
            // Any move after a press starts the drag, with no distance threshold. Clearing the
            // point first means each press starts at most one drag.
            if (!_DragPoint.HasValue)
            {
                return;
            }

            _DragPoint = null;

            StackPanel stackPanel = sender as StackPanel;

            _IsDragDrop = true;

            // Drop panels cover every row only for the duration of the drag. DoDragDrop blocks
            // until the drop or cancel, after which they are hidden again and the flag is cleared.
            foreach (WordPanelData data in _Words)
            {
                data.DragDropDropPanel.Visibility = Visibility.Visible;
            }

            DragDrop.DoDragDrop(stackPanel, stackPanel, DragDropEffects.Move);

            foreach (WordPanelData data in _Words)
            {
                data.DragDropDropPanel.Visibility = Visibility.Hidden;
            }

            _IsDragDrop = false;
            e.Handled = true;
        }

        /// <summary>
        /// DragDropPanel_PreviewMouseLeftButtonUp
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DragDropPanel_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A release without movement clears the press, so a later plain hover does not start a
            // drag.
            _DragPoint = null;
        }

        /// <summary>
        /// DragDropPanel_PreviewMouseLeftButtonDown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DragDropPanel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only whether a point is stored matters to DragDropPanel_MouseMove; the position
            // itself is not compared.
            _DragPoint = e.GetPosition(sender as StackPanel);
        }

        /// <summary>
        /// 追加ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            // The word is created through the user data first, then its row is added at the bottom
            // of the grid.
            var word = _UserData.CreateFilterWord();
            Create(word);
        }

        /// <summary>
        /// 一括時の表示/非表示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BlukWordFlagComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no rows there is nothing to switch, and the shared box stays hidden.
            if (0 == _Words.Count)
            {
                BulkWordTextBox.Visibility = Visibility.Hidden;
                return;
            }

            // The mode is read from the user data's flag, not from the combo box selection itself.
            if (_UserData.BulkAllWordFlag)
            {
                foreach (WordPanelData word in _Words)
                {
                    word.WordChangeTextBox.Visibility = Visibility.Hidden;
                }

                BulkWordTextBox.Visibility = Visibility.Visible;
            }
            else
            {
                foreach (WordPanelData word in _Words)
                {
                    word.WordChangeTextBox.Visibility = Visibility.Visible;
                }

                BulkWordTextBox.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// DeleteFilterBtn_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteFilterBtn_Click(object sender, RoutedEventArgs e)
        {
            bool isConfirmed = YukarinetteMessageDialog.Instance.Show(
                "DeleteFilterSetWordFlag",
                YukarinetteMessageDialogButtonType.CANCEL,
                "フィルタールール削除確認",
                "選択したフィルタールールを削除してもよろしいですか。"
            );

            if (isConfirmed)
            {
                WordPanelData word = null;
                foreach (WordPanelData data in _Words)
                {
                    // The row is found by matching the clicked button. If nothing matches, word
                    // stays null and Remove returns without changing anything.
                    if (data.WordDelButton.Equals(sender))
                    {
                        word = data;
                        break;
                    }
                }
                Remove(word);
            }
        }

        /// <summary>
        /// Remove
        /// </summary>
        private void Remove(WordPanelData data)
        {
            if (null == data)
            {
                return;
            }

            // The word is deleted from the user data before its controls are removed from the
            // grid.
            _UserData.DeleteFilterWord(data.Word);

            // The row the word occupies now is used, which after drags can differ from its
            // position in _Words.
            int move = Grid.GetRow(data.WordTextBox);

            // 削除した行より下の行を1つ上へ詰める（並べ替え後も行番号で判断する）
            foreach (WordPanelData child in _Words)
            {
                // Deleting row 2 of 4 moves rows 3 and 4 up to 2 and 3. Rows above it, and the
                // deleted row itself, are skipped.
                if (child.RowIndex <= move)
                {
                    continue;
                }
                int i = --child.RowIndex;
                Grid.SetRow(child.DragDropPanel, i);
                Grid.SetRow(child.DragDropDropPanel, i);
                Grid.SetRow(child.WordTextBox, i);
                Grid.SetRow(child.WordImage, i);
                Grid.SetRow(child.WordDelButton, i);
                Grid.SetRow(child.WordChangeTextBox, i);
            }

            MainGrid.Children.Remove(data.DragDropPanel);
            MainGrid.Children.Remove(data.DragDropDropPanel);
            MainGrid.Children.Remove(data.WordTextBox);
            MainGrid.Children.Remove(data.WordImage);
            MainGrid.Children.Remove(data.WordDelButton);
            MainGrid.Children.Remove(data.WordChangeTextBox);
            // Removing this word's own RowDefinition leaves the grid with one fewer Auto row.
            MainGrid.RowDefinitions.Remove(data.Row);

            _Words.Remove(data);

            // When the last word is gone, the control goes back to the empty state, with the hint
            // shown and the bulk box hidden.
            if (0 == _Words.Count)
            {
                WordsInitText.Visibility = Visibility.Visible;
                BulkWordTextBox.Visibility = Visibility.Hidden;
            }
        }
    }
}
