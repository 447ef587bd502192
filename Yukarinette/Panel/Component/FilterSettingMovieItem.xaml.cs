/*
 * Edits a movie-type filter. Each FilterUserWordData of the current FilterUserData gets a row with
 * a regex toggle, a two-way bound text box and a delete button. Rows can be reordered by dragging
 * their handle and are kept in step with the data through MoveFilterUserWordData.
 * SetFilterUserData must run first, because adding, removing, reordering and MediaOpened all use
 * _UserData. _Words records one WordPanelData per row so that handlers can map a sender back to
 * its row. The file-picker and start buttons load the chosen file into MovieElement, and
 * MediaOpened then seeks to MovieStartPos.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Win32;
using Yukarinette.Data;

namespace Yukarinette.Panel.Component
{
    /// <summary>
    /// FilterSettingMovieItem.xaml の相互作用ロジック
    /// </summary>
    public partial class FilterSettingMovieItem : UserControl
    {
        /// <summary>
        /// FilterUserData
        /// </summary>
        private FilterUserData _UserData;
        /// <summary>
        /// 単語パネルリスト
        /// </summary>
        private List<WordPanelData> _Words;
        /// <summary>
        /// ドラッグ＆ドロップ中かどうか
        /// </summary>
        private bool _IsDragDrop;
        /// <summary>
        /// ドラッグ＆ドロップ開始地点
        /// </summary>
        private Point? _DragPoint;

        /// <summary>
        /// Applies one of three button styles chosen by the Common checks.
        /// Application.Current.FindResource throws if the named style key is not found in the
        /// application resources.
        /// </summary>
        public FilterSettingMovieItem()
        {
            InitializeComponent();

            this._DragPoint = null;
            this._IsDragDrop = false;
            this._Words = new List<WordPanelData>();

            if (Common.IsGynoid())
            {
                this.AddButton.Style = (Style)Application.Current.FindResource("AppButton_Gai");
                this.MoviePathButton.Style = (Style)Application.Current.FindResource("AppButton_Gai");
                this.MovieStartButton.Style = (Style)Application.Current.FindResource("AppButton_Gai");
            }
            else if (Common.IsTsuina())
            {
                this.AddButton.Style = (Style)Application.Current.FindResource("AppButton_Tui");
                this.MoviePathButton.Style = (Style)Application.Current.FindResource("AppButton_Tui");
                this.MovieStartButton.Style = (Style)Application.Current.FindResource("AppButton_Tui");
            }
            else if (Common.IsZunda())
            {
                this.AddButton.Style = (Style)Application.Current.FindResource("AppButton_Zun");
                this.MoviePathButton.Style = (Style)Application.Current.FindResource("AppButton_Zun");
                this.MovieStartButton.Style = (Style)Application.Current.FindResource("AppButton_Zun");
            }
        }

        /// <summary>
        /// FilterUserDataを設定する
        /// </summary>
        /// <param name="user">FilterUserData</param>
        public void SetFilterUserData(FilterUserData user)
        {
            // Clears both the visual rows and _Words together, because the two must stay in step.
            // The placeholder text is shown first, and Create hides it again on the first row, so
            // it stays visible only when the data has zero words.
            this.WordsStackPanel.Children.Clear();
            this._Words.Clear();
            this.WordsInitText.Visibility = Visibility.Visible;

            this._UserData = user;
            // Rows are created in the order of Words, so the visual order starts out matching the
            // data order.
            foreach (FilterUserWordData word in this._UserData.Words)
            {
                this.Create(word);
            }
        }

        /// <summary>
        /// 単語パネルを作成する
        /// </summary>
        /// <param name="word">FilterUserWordData</param>
        private void Create(FilterUserWordData word)
        {
            // Gridを作成(縦に何個も積まれる)
            Grid grid = new Grid();
            // Three columns: auto width for the handle and regex toggle, star width so the text
            // box takes the remaining space, and auto width for the delete button.
            grid.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = GridLength.Auto
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = GridLength.Auto
            });
            grid.Margin = new Thickness(0, 1, 0, 1);

            // 左端のDragDropHandleを作成
            StackPanel dragDropPanel = new StackPanel()
            {
                Background = Brushes.Transparent,
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center
            };
            dragDropPanel.MouseEnter += this.DragDropPanel_MouseEnter;
            dragDropPanel.MouseLeave += this.DragDropPanel_MouseLeave;
            dragDropPanel.PreviewMouseLeftButtonDown += this.DragDropPanel_PreviewMouseLeftButtonDown;
            dragDropPanel.PreviewMouseLeftButtonUp += this.DragDropPanel_PreviewMouseLeftButtonUp;
            dragDropPanel.MouseMove += this.DragDropPanel_MouseMove;

            Grid.SetColumn(dragDropPanel, 0);
            grid.Children.Add(dragDropPanel);

            // DragDropCanvasを作成
            DragAndDropCanvas dragDropCanvas = new DragAndDropCanvas()
            {
                Visibility = Visibility.Hidden
            };
            // The canvas must be the handle's first child, because the MouseEnter and MouseLeave
            // handlers reach it through Children[0].
            dragDropPanel.Children.Add(dragDropCanvas);

            // 正規表現の有効化チェックボックスを作成
            ToggleButton isEnabledRegexCheckBox = new ToggleButton();
            isEnabledRegexCheckBox.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsRegex")
            {
                Source = word
            });
            dragDropPanel.Children.Add(isEnabledRegexCheckBox);

            // 単語テキストボックスを作成
            TextBox wordTextBox = new TextBox();
            // PropertyChanged writes every keystroke straight back to the word's Text, instead of
            // waiting for the text box to lose focus.
            Binding wordTextBoxBinding = new Binding("Text")
            {
                Source = word,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            wordTextBox.SetBinding(TextBox.TextProperty, wordTextBoxBinding);
            wordTextBox.Height = 24;
            wordTextBox.VerticalContentAlignment = VerticalAlignment.Center;
            Grid.SetColumn(wordTextBox, 1);
            grid.Children.Add(wordTextBox);

            // 削除ボタンを作成
            Button delButton = new Button();
            Grid.SetColumn(delButton, 2);
            grid.Children.Add(delButton);

            // ドラッグ＆ドロップイベント受け部分を作成
            StackPanel dragDropDropPanel = new StackPanel()
            {
                Visibility = Visibility.Hidden,
                Background = Brushes.Transparent
            };
            dragDropDropPanel.DragOver += this.DragDropDropPanel_DragOver;
            Grid.SetColumn(dragDropDropPanel, 0);
            Grid.SetColumnSpan(dragDropDropPanel, 3);
            grid.Children.Add(dragDropDropPanel);

            // パネルを追加
            this.WordsStackPanel.Children.Add(grid);
            WordPanelData data = new WordPanelData()
            {
                DragDropPanel = dragDropPanel,
                DragDropDropPanel = dragDropDropPanel,
                MainGrid = grid,
                WordTextBox = wordTextBox,
                WordDelButton = delButton,
                Word = word
            };
            // _Words keeps creation order; later drags reorder only WordsStackPanel and the data,
            // not this list.
            this._Words.Add(data);
            this.WordsInitText.Visibility = Visibility.Collapsed;
        }

        #region イベント処理

        /// <summary>
        /// 要素にマウスカーソルがエンターしたら、D＆Dキャンバスを表示する
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト.</param>
        /// <param name="e">イベント引数.</param>
        private void DragDropPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            // Finds the row whose handle raised the event and shows only that row's canvas.
            foreach (WordPanelData data in this._Words)
            {
                if (sender == data.DragDropPanel)
                {
                    data.DragDropPanel.Children[0].Visibility = Visibility.Visible;
                    return;
                }
            }
        }

        /// <summary>
        /// 要素からマウスカーソルが離脱したら、D＆Dキャンバスを非表示する
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト.</param>
        /// <param name="e">イベント引数.</param>
        private void DragDropPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            // While DoDragDrop runs, the pointer leaves the handle, and the canvas is kept visible
            // until the drag ends.
            if (this._IsDragDrop)
            {
                return;
            }

            foreach (WordPanelData data in this._Words)
            {
                if (sender == data.DragDropPanel)
                {
                    data.DragDropPanel.Children[0].Visibility = Visibility.Hidden;
                    return;
                }
            }
        }

        /// <summary>
        /// dadPanelをつかんでいる単語パネルを取得する
        /// </summary>
        /// <param name="dadPanel">dadPanel</param>
        /// <returns>単語パネル</returns>
        private WordPanelData GetPanelData(StackPanel dadPanel)
        {
            // Matches either the handle or the drop overlay of a row. Returns null if the panel
            // belongs to no row in this control.
            foreach (WordPanelData data in this._Words)
            {
                if (data.DragDropPanel == dadPanel || data.DragDropDropPanel == dadPanel)
                {
                    return data;
                }
            }
            return null;
        }

        /// <summary>
        /// ドラック＆ドロップの受け要素にドラック移動があったら、
        /// ソースの行にdestの行を挿入する
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト.</param>
        /// <param name="e">イベント引数.</param>
        private void DragDropDropPanel_DragOver(object sender, DragEventArgs e)
        {
            // Marked handled so that this row's response is the one used for the drag.
            e.Handled = true;

            // The dragged handle StackPanel is the drag data set in DragDropPanel_MouseMove. Data
            // of any other type refuses the drop.
            StackPanel data = e.Data.GetData(typeof(StackPanel)) as StackPanel;
            if (data == null)
            {
                e.Effects = DragDropEffects.None;
                return;
            }
            StackPanel nowPanel = (StackPanel)sender;

            if (data == nowPanel)
            {
                return;
            }

            // Reordering happens live on each DragOver while the pointer moves over rows, not on
            // drop.
            this.ChangeRowIndex(data, nowPanel);
        }

        /// <summary>
        /// ソースの行とDestの行を挿入し直す
        /// </summary>
        /// <param name="source">挿入するSoruceのDragDropPanel</param>
        /// <param name="dest">挿入されるDestのDragDropPanel</param>
        private void ChangeRowIndex(StackPanel source, StackPanel dest)
        {
            WordPanelData pSource = this.GetPanelData(source);
            WordPanelData pDest = this.GetPanelData(dest);

            // The target index is read before the source is removed. With rows [A,B,C], dragging A
            // over C gives index 2; removing A leaves [B,C], and inserting at 2 gives [B,C,A].
            // Dragging C over A gives index 0 and [C,A,B]. When source and dest are the same row,
            // the row goes back to its own index. Both panels must belong to rows here, otherwise
            // GetPanelData returns null and these lines throw.
            int insertIndex = this.WordsStackPanel.Children.IndexOf(pDest.MainGrid);
            this.WordsStackPanel.Children.Remove(pSource.MainGrid);
            this.WordsStackPanel.Children.Insert(insertIndex, pSource.MainGrid);

            // Passes the word and the same target index to the filter data, so its word order can
            // follow the new visual order.
            this._UserData.MoveFilterUserWordData(pSource.Word, insertIndex);
        }

        /// <summary>
        /// ドラック＆ドロップの先端要素にドラック移動があったら、データ、見た目を変更する
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト.</param>
        /// <param name="e">イベント引数.</param>
        private void DragDropPanel_MouseMove(object sender, MouseEventArgs e)
        {
            // Any move after a press on the handle starts the drag; there is no distance threshold
            // here.
            if (null == this._DragPoint)
            {
                return;
            }

            // The point is cleared before the drag so that moves arriving after DoDragDrop returns
            // do not start another drag.
            this._DragPoint = null;

            StackPanel panel = (StackPanel)sender;
            this._IsDragDrop = true;

            // All drop overlays are shown only for the duration of the blocking DoDragDrop and
            // hidden again once it returns. The handle panel is both the drag source and the drag
            // data.
            foreach (WordPanelData data in this._Words)
            {
                data.DragDropDropPanel.Visibility = Visibility.Visible;
            }
            DragDrop.DoDragDrop(panel, panel, DragDropEffects.Move);
            foreach (WordPanelData data in this._Words)
            {
                data.DragDropDropPanel.Visibility = Visibility.Hidden;
            }
            this._IsDragDrop = false;

            e.Handled = true;
        }

        /// <summary>
        /// ドラッグ完了時の座標を初期化
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト.</param>
        /// <param name="e">イベント引数.</param>
        private void DragDropPanel_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this._DragPoint = null;
        }

        /// <summary>
        /// ドラッグ開始時の座標を保存
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト.</param>
        /// <param name="e">イベント引数.</param>
        private void DragDropPanel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // ドラッグ開始時の座標を保存
            this._DragPoint = e.GetPosition((StackPanel)sender);
        }

        /// <summary>
        /// 単語パネルを削除する
        /// </summary>
        /// <param name="data">削除するパネル</param>
        private void Remove(WordPanelData data)
        {
            // A null row, as when no delete button matched the sender, is ignored.
            if (data == null)
            {
                return;
            }

            // The word is removed from the data first, then its grid from the panel, then its
            // entry from _Words, so all three stay consistent. The placeholder reappears once no
            // rows remain.
            this._UserData.DeleteFilterWord(data.Word);

            this.WordsStackPanel.Children.Remove(data.MainGrid);
            this._Words.Remove(data);
            if (this.WordsStackPanel.Children.Count == 0)
            {
                this.WordsInitText.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// ボタンが押されたら、単語パネルを削除する
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト.</param>
        /// <param name="e">イベント引数.</param>
        private void DeleteFilterBtn_Click(object sender, RoutedEventArgs e)
        {
            // A false result from the confirmation dialog leaves everything unchanged.
            if (false == YukarinetteMessageDialog.Instance.Show("DeleteFilterSetWordFlag", YukarinetteMessageDialogButtonType.YESNO, "フィルタールール削除確認", "選択したフィルタールールを削除してもよろしいですか。"))
            {
                return;
            }

            WordPanelData delPanelData = null;
            // Finds the row that owns the clicked delete button. If none owns it, delPanelData
            // stays null and Remove does nothing.
            foreach (WordPanelData data in this._Words)
            {
                if (data.WordDelButton.Equals(sender))
                {
                    delPanelData = data;
                    break;
                }
            }
            this.Remove(delPanelData);
        }

        /// <summary>
        /// 単語を追加ボタンが押されたら、単語追加パネルを追加する
        /// </summary>
        /// <param name="sender">イベント発生オブジェクト.</param>
        /// <param name="e">イベント引数.</param>
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            // The new word comes from the filter data, so the data and the new row are created
            // together. SetFilterUserData must have run first, otherwise _UserData is null and
            // this throws.
            FilterUserWordData word = this._UserData.CreateFilterWord();
            this.Create(word);
        }

        #endregion

        /// <summary>
        /// 単語パネルに含まれるデータのホルダー
        /// </summary>
        private class WordPanelData
        {
            /// <summary>
            /// ドラック＆ドロ用パネル
            /// </summary>
            public StackPanel DragDropPanel { get; set; }
            /// <summary>
            /// ドロップ可能エリアのパネル
            /// </summary>
            public StackPanel DragDropDropPanel { get; set; }
            /// <summary>
            /// メイングリッド
            /// </summary>
            public Grid MainGrid { get; set; }
            /// <summary>
            /// 単語テキストボックス
            /// </summary>
            public TextBox WordTextBox { get; set; }
            /// <summary>
            /// 単語削除ボタン
            /// </summary>
            public Button WordDelButton { get; set; }
            /// <summary>
            /// FilterUserWordData
            /// </summary>
            public FilterUserWordData Word { get; set; }
        }

        /// <summary>
        /// Opens a file picker owned by the main window and writes the chosen path into
        /// MoviePathTextBox. It starts in the user's Videos folder, or in the folder of the path
        /// already typed. For example, a current text of C:\videos\a.mp4 starts the dialog in
        /// C:\videos.
        /// </summary>
        private void MoviePathButton_Click(object sender, RoutedEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");

            // 初期フォルダを取得
            string defDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
            if (0 < this.MoviePathTextBox.Text.Length)
            {
                defDirectory = System.IO.Path.GetDirectoryName(MoviePathTextBox.Text);
            }

            // パスを入力してください
            Microsoft.Win32.OpenFileDialog dialog = new OpenFileDialog()
            {
                InitialDirectory = defDirectory,
                Filter = "動画ファイル (*.*)|*.*",
                Title = "動画ファイルを指定してください。"
            };

            // ShowDialog returns a nullable bool; only true (a file was chosen) changes the text
            // box, and a cancel leaves it as it was.
            if (dialog.ShowDialog(Application.Current.MainWindow).Value)
            {
                this.MoviePathTextBox.Text = dialog.FileName;
            }

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// Plays the file named in the text box only if it exists. The current media is stopped and
        /// closed before the source changes.
        /// </summary>
        private void MovieStartButton_Click(object sender, RoutedEventArgs e)
        {
            if (false == System.IO.File.Exists(this.MoviePathTextBox.Text))
            {
                return;
            }

            this.MovieElement.Stop();
            this.MovieElement.Close();
            // GetFullPath turns a relative path into an absolute one based on the current working
            // directory, because the Uri string constructor needs an absolute URI here.
            this.MovieElement.Source = new Uri(System.IO.Path.GetFullPath(this.MoviePathTextBox.Text));
            this.MovieElement.Play();
        }

        private void MovieElement_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Runs once the newly loaded media has opened, so each start from MovieStartButton seeks
        /// to the filter's MovieStartPos. _UserData must already be set.
        /// </summary>
        private void MovieElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            this.MovieElement.Position = this._UserData.MovieStartPos;
        }
    }
}
