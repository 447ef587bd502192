/*
 * Edits a list of strings in place, showing each entry as a text box bound by index to the
 * caller's list and paired with a delete button. SetData must be called first: it stores the list
 * and builds one read-only box per entry. The add handler appends an empty string and an editable
 * box. A deletion, after a yes/no dialog, removes the entry from both the list and the panel and
 * rebinds later boxes to their new indexes. While the edit toggle is off, leaving an empty box or
 * pressing Enter in it deletes that box, and switching the toggle off purges every empty entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Yukarinette;

namespace VoiceroidPlugin.Core.Component
{
    public partial class ListStringCreatePanel : WrapPanel
    {
        #region Definitions of internal classes

        /// <summary>
        /// Links one list entry to its widgets. Index must equal the entry's position in mData,
        /// because both the removal and the binding path use it.
        /// </summary>
        private class WrapPanelData
        {
            public Border MainBorder { get; set; }
            public TextBox WordTextBox { get; set; }
            public Button WordDelButton { get; set; }
            public int Index { get; set; }
            public Binding WordTextBinding { get; set; }
        }

        #endregion

        /// <summary>
        /// The caller's own list, stored by reference: bindings and Add/Remove change it directly.
        /// </summary>
        private List<string> mData;
        /// <summary>
        /// Runs parallel to mData: element i describes the widgets for mData[i], in the same order.
        /// </summary>
        private List<WrapPanelData> mWrapDataList;

        #region Constructors

        public ListStringCreatePanel()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Every button, key and toggle handler dereferences mData and mWrapDataList, so this must
        /// run before any of them fires.
        /// </summary>
        public void SetData(List<string> data)
        {
            mData = data;
            mWrapDataList = new List<WrapPanelData>();
            Create();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// 単語リストウィジェット作成
        /// </summary>
        private void Create()
        {
            // Existing entries start read-only and become writable only through the edit toggle.
            for (var i = 0; i < mData.Count; i++)
            {
                Create(i, true);
            }
        }

        /// <summary>
        /// 単語リストウィジェット追加
        /// </summary>
        /// <param name="index">単語インデックス</param>
        /// <param name="isReadOnly">読み専状態</param>
        /// <returns>生成したウィジェット</returns>
        private TextBox Create(int index, bool isReadOnly = false)
        {
            // Builds Border > StackPanel > (TextBox, delete Button) for one entry and records it.
            // It returns the box so the add handler can focus it.
            var vBorder = new Border();

            var vStackPanel = new StackPanel();

            var vTextBox = new TextBox()
            {
                IsReadOnly = isReadOnly,
            };
            // The indexer path selects one element, e.g. index 2 gives "[2]" on mData.
            // PropertyChanged pushes each keystroke into the list rather than waiting for focus
            // loss. A plain List raises no change notifications, so the path must be rebuilt
            // whenever indexes shift.
            var binding = new Binding("[" + index + "]")
            {
                Source = mData,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            };
            vTextBox.SetBinding(TextBox.TextProperty, binding);

            vStackPanel.Children.Add(vTextBox);

            var vButton = new Button()
            {
                Style = (Style)this.Resources["WordDeleteButton"],
            };
            vStackPanel.Children.Add(vButton);

            vBorder.Child = vStackPanel;

            // Inserts before the panel's current last child, so that child stays at the end. The
            // panel needs at least one child already, or Count - 1 is -1 and the insert throws.
            Children.Insert(Children.Count - 1, vBorder);


            var wrapPanelData = new WrapPanelData()
            {
                MainBorder = vBorder,
                WordTextBox = vTextBox,
                WordDelButton = vButton,
                WordTextBinding = binding,
                Index = index,
            };

            mWrapDataList.Add(wrapPanelData);

            return vTextBox;
        }

        /// <summary>
        /// 単語削除
        /// </summary>
        /// <param name="data">削除する単語データ</param>
        private void Remove(WrapPanelData data)
        {
            // A lookup that matched no row passes null, and then nothing happens.
            if (null == data)
                return;

            // Removes by the stored Index, so Index must be accurate at this point.
            mData.RemoveAt(data.Index);
            mWrapDataList.Remove(data);
            Children.Remove(data.MainBorder);

            // Reindexing, e.g. removing index 1 of [A,B,C] leaves C at position 1 still holding
            // Index 2. C's Index becomes 1 and its box is rebound to "[1]"; otherwise it would
            // point past the end of the shortened list.
            for (var i = 0; i < mWrapDataList.Count; i++)
            {
                if (i != mWrapDataList[i].Index)
                {
                    mWrapDataList[i].Index = i;
                    mWrapDataList[i].WordTextBinding = new Binding("[" + i + "]")
                    {
                        Source = mData,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                    };
                    mWrapDataList[i].WordTextBox.SetBinding(TextBox.TextProperty, mWrapDataList[i].WordTextBinding);
                }
            }
        }

        #endregion

        #region Event Methods

        /// <summary>
        /// 追加ボタンイベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発行先</param>
        /// <param name="e">イベントデータ</param>
        private void WordAddButton_Click(object sender, RoutedEventArgs e)
        {
            // Appends first so the new box binds to a valid index. Create then adds it editable,
            // since isReadOnly defaults to false.
            mData.Add("");
            Create(mData.Count - 1).Focus();
        }

        /// <summary>
        /// 削除ボタンイベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発行先</param>
        /// <param name="e">イベントデータ</param>
        private void WordDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // A "no" answer leaves the list and the panel unchanged.
            if (!YukarinetteMessageDialog.Instance.Show("DeletePresetWordFlag", YukarinetteMessageDialogButtonType.YESNO,
                 "プリセット連動単語削除確認",
                 "選択したプリセット連動の単語を削除してもよろしいですか。"))
            {
                return;
            }

            WrapPanelData selectData = null;
            // Finds the row whose delete button raised the event by comparing the sender with each
            // row's button.
            foreach (var data in mWrapDataList)
            {
                if (data.WordDelButton.Equals(sender))
                {
                    selectData = data;
                    break;
                }
            }
            Remove(selectData);
        }

        /// <summary>
        /// テキストボックスフォーカスロストイベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発行先</param>
        /// <param name="e">イベントデータ</param>
        private void WordTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Acts only outside edit mode: an emptied box is removed with its entry, otherwise the
            // box is locked again. IsChecked.Value throws if the toggle is in the null
            // (indeterminate) state.
            if (!EditToggleButton.IsChecked.Value)
            {
                var textBox = (TextBox)sender;
                if (0 == textBox.Text.Length)
                {
                    WrapPanelData selectData = null;
                    foreach (var data in mWrapDataList)
                    {
                        if (data.WordTextBox.Equals(sender))
                        {
                            selectData = data;
                            break;
                        }
                    }
                    Remove(selectData);
                    return;
                }
                textBox.IsReadOnly = true;
            }
        }

        /// <summary>
        /// テキストボックスキー押下イベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発行先</param>
        /// <param name="e">イベントデータ</param>
        private void WordTextBox_KeyDown(object sender, KeyEventArgs e)
        {

            // Enter behaves like leaving the box, but only outside edit mode. It marks the key
            // handled, drops keyboard focus, then removes an empty entry or locks the box.
            if (Key.Return == e.Key)
            {
                if (!EditToggleButton.IsChecked.Value)
                {
                    e.Handled = true;
                    Keyboard.ClearFocus();

                    var textBox = (TextBox)sender;
                    if (0 == textBox.Text.Length)
                    {
                        WrapPanelData selectData = null;
                        foreach (var data in mWrapDataList)
                        {
                            if (data.WordTextBox.Equals(sender))
                            {
                                selectData = data;
                                break;
                            }
                        }
                        Remove(selectData);
                        return;
                    }
                    textBox.IsReadOnly = true;
                }
            }
        }

        /// <summary>
        /// 編集トグルON
        /// </summary>
        /// <param name="sender">イベント発行先</param>
        /// <param name="e">イベントデータ</param>
        private void EditToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            // Edit mode makes every box writable.
            foreach (var data in mWrapDataList)
            {
                data.WordTextBox.IsReadOnly = false;
            }
        }

        /// <summary>
        /// 編集トグルOFF
        /// </summary>
        /// <param name="sender">イベント発行先</param>
        /// <param name="e">イベントデータ</param>
        private void EditToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            // Steps i back after a removal because the next row shifts into position i. For
            // example, with rows [A,"",""], removing row 1 at i=1 resets i to 1 so the second
            // empty row, now at 1, is also checked.
            for (var i = 0; i < mWrapDataList.Count; i++)
            {
                WrapPanelData data = mWrapDataList[i];
                if (0 == data.WordTextBox.Text.Length)
                {
                    Remove(data);
                    --i;
                }
            }

            // After the purge, all remaining boxes are locked.
            foreach (var data in mWrapDataList)
            {
                data.WordTextBox.IsReadOnly = true;
            }
        }

        #endregion
    }
}
