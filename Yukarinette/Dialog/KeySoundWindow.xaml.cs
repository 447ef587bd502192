/*
 * Dialog for editing the speech entries (ModButtonData) of one button. It shows a copy of the
 * button's label, builds a KeySoundItem for each existing entry, and lets the user add or delete
 * entries. Each change goes straight to the ButtonBaseData held in the button's DataContext, so
 * there is nothing to save when closing. The Add and Close buttons get a themed style when one of
 * the Common theme checks matches.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Yukarinette.Panel.Component;
using Yukarinette.Data;

namespace Yukarinette.Dialog {
    /// <summary>
    /// KeySoundWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class KeySoundWindow: Window {
        /// <summary>
        /// 対象ボタンのデータ
        /// </summary>
        private ButtonBaseData _data;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="btn"></param>
        public KeySoundWindow(Button btn) {
            InitializeComponent();
            Owner = Application.Current?.MainWindow;
            // The label is copied rather than reused, since a WPF element can have only one
            // logical parent. A TextBlock label is rebuilt from new Run and LineBreak inlines
            // holding the same text.
            if(btn.Content is string) {
                TargetButton.Content = btn.Content;
            } else if(btn.Content is TextBlock) {
                var txt = (TextBlock)btn.Content;

                var inlines = new Inline[txt.Inlines.Count];
                for(int i = 0; i < inlines.Length; i++) {
                    // Any inline that is not a Run becomes a LineBreak. For example, Run,
                    // LineBreak, Run gives two lines of text.
                    if(txt.Inlines.ElementAt(i) is Run) {
                        var run = (Run)txt.Inlines.ElementAt(i);
                        inlines[i] = new Run(run.Text);
                    } else {
                        inlines[i] = new LineBreak();
                    }
                }

                var newTxt = new TextBlock();
                newTxt.Inlines.AddRange(inlines);

                TargetButton.Content = newTxt;
            }
            // The button's DataContext must be a ButtonBaseData, or this cast throws.
            _data = (ButtonBaseData)btn.DataContext;

            // One item per existing entry, in list order, so the panel mirrors ModButtons.
            foreach(var mod in _data.ModButtons) {
                CreateKeySoundItem(mod);
            }
            if(Common.IsGynoid()) {
                AddKeySoundItem.Style = (Style)Application.Current.FindResource("AppButton_Gai");
                CloseButton.Style = (Style)Application.Current.FindResource("AppButton_Gai");
            }else if(Common.IsTsuina()) {
                AddKeySoundItem.Style = (Style)Application.Current.FindResource("AppButton_Tui");
                CloseButton.Style = (Style)Application.Current.FindResource("AppButton_Tui");
            } else if (Common.IsZunda()) {
                AddKeySoundItem.Style = (Style)Application.Current.FindResource("AppButton_Zun");
                CloseButton.Style = (Style)Application.Current.FindResource("AppButton_Zun");
            }
        }

        /// <summary>
        /// 上エリアにキーアイテムを追加する
        /// </summary>
        /// <param name="mod"></param>
        private void CreateKeySoundItem(ModButtonData mod) {
            // Each item's delete button is wired to this window's handler, which removes the entry
            // from both the data and the panel.
            var item = new KeySoundItem(_data, mod);
            item.DeleteButton.Click += DeleteButton_Click;
            KeySoundItemPanel.Children.Add(item);
        }

        /// <summary>
        /// 削除ボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteButton_Click(object sender, RoutedEventArgs e) {
            if(YukarinetteMessageDialog.Instance.Show(
                "KeyModSoundDeleteFlag",
                YukarinetteMessageDialogButtonType.CANCEL,
                "キー発声削除確認",
                "指定したキー発声を削除します。\n本当によろしいでしょうか")) {

                // Expects the delete button's DataContext to be its KeySoundItem, and the item's
                // DataContext to be the ModButtonData it edits. If the user has suppressed this
                // confirmation through its flag, the dialog returns true and the entry is deleted
                // without asking.
                var item = (KeySoundItem)((Button)sender).DataContext;
                var mod = (ModButtonData)item.DataContext;
                _data.RemoveModButton(mod);
                KeySoundItemPanel.Children.Remove(item);
            }
        }

        /// <summary>
        /// ウインドウクローズイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
        }

        /// <summary>
        /// 一つ上エリアにキーアイテムを追加する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddKeySoundItem_Click(object sender, RoutedEventArgs e) {
            // The new entry is added to the data before its item is added to the panel, so the
            // panel order matches ModButtons.
            var mod = _data.AddModButton();
            CreateKeySoundItem(mod);
        }

        /// <summary>
        /// 閉じるボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseButton_Click(object sender, RoutedEventArgs e) {
            // Setting DialogResult closes the window when it was opened with ShowDialog.
            DialogResult = true;
        }
    }
}
