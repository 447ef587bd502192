/*
 * Presents a user's filter words as editable rows, each with a drag handle, a toggle bound to the
 * word's IsRegex, a text box bound to its Text and a delete button, and supports reordering,
 * adding and deleting them. SetFilterUserData has to run first: it keeps the FilterUserData
 * through which every add, delete and move passes, and it calls Create once per word. Each row's
 * controls and word are bundled in a WordPanelData entry of _Words, which handlers search by
 * reference to find the row behind an event's sender. Dragging a handle shows a transparent drop
 * panel over every row. Each DragOver on another row moves the dragged row there immediately, in
 * the panel and in the user data.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Input;
using Yukarinette.Data;

namespace Yukarinette.Panel.Component
{
    public partial class FilterSettingDeleteItem : UserControl
    {
        /// <summary>
        /// Null until SetFilterUserData stores it, so AddButton_Click depends on that call having
        /// been made.
        /// </summary>
        FilterUserData _UserData;
        /// <summary>
        /// Holds one entry per row in creation order. Reordering moves only the grids in
        /// WordsStackPanel, not these entries, and lookups compare references rather than
        /// positions.
        /// </summary>
        List<WordPanelData> _Words;
        /// <summary>
        /// True only while DragDrop.DoDragDrop runs, so MouseLeave leaves the handle visible while
        /// the pointer is away during a drag.
        /// </summary>
        Boolean _IsDragDrop;
        /// <summary>
        /// Set by a left button press over a handle and cleared on release or when a drag starts;
        /// only its presence is checked, not the distance moved.
        /// </summary>
        Point? _DragPoint;

        public FilterSettingDeleteItem()
        {
            this.InitializeComponent();

            _DragPoint = null;
            _IsDragDrop = false;
            _Words = new List<WordPanelData>();
            
            // Only the first matching check sets a style; with no match, AddButton keeps the style
            // from its markup.
            if (Common.IsGynoid())
            {
                this.AddButton.Style = Application.Current.FindResource("AppButton_Gai") as Style;
            }
            else if (Common.IsTsuina())
            {
                this.AddButton.Style = Application.Current.FindResource("AppButton_Tui") as Style;
            }
            else if (Common.IsZunda())
            {
                this.AddButton.Style = Application.Current.FindResource("AppButton_Zun") as Style;
            }
        }

        /// <summary>
        /// ユーザーごとのフィルターを登録
        /// </summary>
        public void SetFilterUserData(FilterUserData user)
        {
            // Rows, entries and the empty-list text are reset before loading, so a second call
            // replaces the list rather than appending; a user with no words leaves the empty-list
            // text showing.
            this.WordsStackPanel.Children.Clear();
            this._Words.Clear();
            this.WordsInitText.Visibility = Visibility.Visible;

            _UserData = user;
            foreach (FilterUserWordData word in _UserData.Words)
            {
                this.Create(word);
            }
        }

        private void Create(FilterUserWordData word)
        {
            // The columns hold the handle and toggle sized to content, the text box filling the
            // remaining width, and the delete button sized to content.
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            grid.Margin = new Thickness(0, 1, 0, 1);

            // A transparent background instead of none makes the whole panel area, not only its
            // children, receive mouse events.
            var dadPanel = new StackPanel();
            dadPanel.Background = Brushes.Transparent;
            dadPanel.Orientation = Orientation.Horizontal;
            dadPanel.VerticalAlignment = VerticalAlignment.Center;
            dadPanel.MouseEnter += this.DragDropPanel_MouseEnter;
            dadPanel.MouseLeave += this.DragDropPanel_MouseLeave;
            dadPanel.PreviewMouseLeftButtonDown += this.DragDropPanel_PreviewMouseLeftButtonDown;
            dadPanel.PreviewMouseLeftButtonUp += this.DragDropPanel_PreviewMouseLeftButtonUp;
            dadPanel.MouseMove += this.DragDropPanel_MouseMove;

            Grid.SetColumn(dadPanel, 0);
            grid.Children.Add(dadPanel);

            // Added first so the mouse handlers reach it as Children[0]; it stays hidden until the
            // pointer enters.
            var dragDropCanvas = new DragAndDropCanvas();
            dragDropCanvas.Visibility = Visibility.Hidden;
            dadPanel.Children.Add(dragDropCanvas);

            var radioButton = new ToggleButton();
            radioButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding() { Source = word, Path = new PropertyPath("IsRegex") });
            dadPanel.Children.Add(radioButton);

            var textBox = new TextBox();
            // PropertyChanged writes every keystroke into the word's Text immediately, not when
            // focus leaves the box.
            Binding binding = new Binding() { Source = word, Path = new PropertyPath("Text"), UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
            textBox.SetBinding(TextBox.TextProperty, binding);

            textBox.Height = 24;
            textBox.VerticalContentAlignment = VerticalAlignment.Center;
            Grid.SetColumn(textBox, 1);
            grid.Children.Add(textBox);

            var delBtn = new Button();
            Grid.SetColumn(delBtn, 2);
            grid.Children.Add(delBtn);

            // Added last and spanning all three columns, so when visible it covers the whole row
            // and gets DragOver there; outside a drag it is hidden and leaves the text box and
            // buttons usable.
            var dropPanel = new StackPanel();
            dropPanel.Visibility = Visibility.Hidden;
            dropPanel.Background = Brushes.Transparent;
            dropPanel.DragOver += this.DragDropDropPanel_DragOver;
            Grid.SetColumn(dropPanel, 0);
            Grid.SetColumnSpan(dropPanel, 3);
            grid.Children.Add(dropPanel);

            this.WordsStackPanel.Children.Add(grid);

            // Recording the controls together with the word lets handlers that receive only a
            // control as sender find the word.
            var wd = new WordPanelData();
            wd.DragDropPanel = dadPanel;
            wd.DragDropDropPanel = dropPanel;
            wd.MainGrid = grid;
            wd.WordTextBox = textBox;
            wd.WordDelButton = delBtn;
            wd.Word = word;
            _Words.Add(wd);

            // Each created row hides the empty-list text; Remove shows it again when no rows
            // remain.
            this.WordsInitText.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows the handle canvas of the row whose panel the pointer entered.
        /// </summary>
        private void DragDropPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            foreach (var wd in _Words)
            {
                if (sender == wd.DragDropPanel)
                {
                    wd.DragDropPanel.Children[0].Visibility = Visibility.Visible;
                    break;
                }
            }
        }

        /// <summary>
        /// Skipped while dragging so the dragged row's handle remains shown.
        /// </summary>
        private void DragDropPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_IsDragDrop)
            {
                return;
            }

            foreach (var wd in _Words)
            {
                if (sender == wd.DragDropPanel)
                {
                    wd.DragDropPanel.Children[0].Visibility = Visibility.Hidden;
                    break;
                }
            }
        }

        /// <summary>
        /// Accepts either a row's handle panel or its drop panel, since drags start from handle
        /// panels and land on drop panels; null when no row owns the panel.
        /// </summary>
        private WordPanelData GetPanelData(StackPanel dadPanel)
        {
            foreach (var wd in _Words)
            {
                if (wd.DragDropPanel == dadPanel || wd.DragDropDropPanel == dadPanel)
                {
                    return wd;
                }
            }

            return null;
        }

        /// <summary>
        /// Drag data without a StackPanel gets DragDropEffects.None so no drop is offered;
        /// otherwise Effects is left unchanged.
        /// </summary>
        private void DragDropDropPanel_DragOver(object sender, DragEventArgs e)
        {
            e.Handled = true;

            var sourcePanel = e.Data.GetData(typeof(StackPanel)) as StackPanel;
            if (sourcePanel == null)
            {
                e.Effects = DragDropEffects.None;
                return;
            }

            // DragOver repeats as the pointer moves, so the row moves the moment it crosses
            // another row instead of on drop.
            var destinationPanel = sender as StackPanel;
            if (sourcePanel == destinationPanel)
            {
                return;
            }

            // 位置変更
            ChangeRowIndex(sourcePanel, destinationPanel);
        }

        /// <summary>
        /// The destination index is taken before the source grid is removed. With rows A, B, C at
        /// 0, 1, 2, dragging A over C gives 2, removal leaves B, C, and inserting at 2 yields B, C,
        /// A; dragging C over A gives 0 and yields C, A, B. A row moved down ends after the target
        /// and one moved up ends before it.
        /// </summary>
        private void ChangeRowIndex(StackPanel source, StackPanel dest)
        {
            var sourcePanelData = this.GetPanelData(source);
            var destPanelData = this.GetPanelData(dest);

            // 移動先のアイテムのインデックスを取得
            var destIndex = this.WordsStackPanel.Children.IndexOf(destPanelData.MainGrid);

            // パネルの移動（挿入箇所を上へ移動した場合は、移動先のアイテムのインデックスを取得した上で行を削除して、再び挿入）
            this.WordsStackPanel.Children.Remove(sourcePanelData.MainGrid);
            this.WordsStackPanel.Children.Insert(destIndex, sourcePanelData.MainGrid);

            // The user data gets the same index the grid was inserted at.
            _UserData.MoveFilterUserWordData(sourcePanelData.Word, destIndex);
        }

        /// <summary>
        /// Begins a drag on the first move after a press on a handle; clearing the point first
        /// limits each press to one drag.
        /// </summary>
        private void DragDropPanel_MouseMove(object sender, MouseEventArgs e)
        {
            if (_DragPoint == null)
            {
                return;
            }

            _DragPoint = null;

            var source = sender as StackPanel;

            // ドラッグドロップ処理中はドロップ可能パネルを表示し続ける
            _IsDragDrop = true;
            // All drop panels are shown so any row can take the drop.
            foreach (var wd in _Words)
            {
                wd.DragDropDropPanel.Visibility = Visibility.Visible;
            }

            // ドラッグ＆ドロップを開始する
            DragDrop.DoDragDrop(source, source, DragDropEffects.Move);

            // ドロップ可能パネルを非表示に戻す
            foreach (var wd in _Words)
            {
                // DoDragDrop returns only once the drag is dropped or cancelled, so the drop
                // panels are hidden and the flag reset only then.
                wd.DragDropDropPanel.Visibility = Visibility.Hidden;
            }
            _IsDragDrop = false;

            e.Handled = true;
        }

        /// <summary>
        /// A release without movement clears the press, so a later move with the button up starts
        /// no drag.
        /// </summary>
        private void DragDropPanel_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _DragPoint = null;
        }

        /// <summary>
        /// Stores the press; MouseMove reads its presence as the cue to begin dragging.
        /// </summary>
        private void DragDropPanel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var panel = sender as StackPanel;
            _DragPoint = e.GetPosition(panel);
        }

        /// <summary>
        /// Deletes the word from the user data first, then removes the row's grid and its entry; a
        /// null row does nothing.
        /// </summary>
        private void Remove(WordPanelData data)
        {
            if (data == null)
            {
                return;
            }

            _UserData.DeleteFilterWord(data.Word);

            //メモリから消す
            this.WordsStackPanel.Children.Remove(data.MainGrid);
            this._Words.Remove(data);

            // With the last row removed, the empty-list text returns.
            if (this.WordsStackPanel.Children.Count == 0)
            {
                this.WordsInitText.Visibility = Visibility.Visible;
            }
        }

        //削除
        private void DeleteFilterBtn_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is deleted unless the yes/no dialog returns true.
            var messageResult = YukarinetteMessageDialog.Instance.Show("DeleteFilterSetWordFlag", YukarinetteMessageDialogButtonType.YESNO, "フィルタールール削除確認", "選択したフィルタールールを削除してもよろしいですか。");

            if (!messageResult)
            {
                return;
            }

            // The row is found by matching each row's delete button against the sender; without a
            // match deleteItem stays null and Remove returns immediately.
            WordPanelData deleteItem = null;
            foreach (var items in _Words)
            {
                if (items.WordDelButton.Equals(sender))
                {
                    deleteItem = items;
                    break;
                }
            }

            Remove(deleteItem);
        }

        //追加
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            // The word is created through the user data, then its row is appended at the bottom.
            FilterUserWordData word = this._UserData.CreateFilterWord();
            this.Create(word);
        }

        /// <summary>
        /// Bundles one row's controls with the word they edit; the toggle and handle canvas are
        /// reached through DragDropPanel's children instead.
        /// </summary>
        private class WordPanelData
        {
            public StackPanel DragDropPanel { get; set; }
            public StackPanel DragDropDropPanel { get; set; }
            public Grid MainGrid { get; set; }
            public TextBox WordTextBox { get; set; }
            public Button WordDelButton { get; set; }
            public FilterUserWordData Word { get; set; }
        }
    }
}
