/*
 * One row of the key-voice settings: it binds a ModButtonData and shows its modifier keys on a
 * button, and that button opens a dialog to edit them for the target key.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Yukarinette.Data;
using Yukarinette.Dialog;

namespace Yukarinette.Panel.Component
{
    /// <summary>
    /// キー発声1つ分（発声する言葉と修飾キー）
    /// </summary>
    public partial class KeySoundItem : UserControl
    {
        /// <summary>対象キー</summary>
        private ButtonBaseData _Target;

        public KeySoundItem(ButtonBaseData target, ModButtonData mod)
        {
            InitializeComponent();

            _Target = target;
            DataContext = mod;
            // The delete button gets this item, not the ModButtonData, as its DataContext.
            DeleteButton.DataContext = this;
            ShowModButtons();
        }

        /// <summary>
        /// 修飾キーを表示します。
        /// </summary>
        private void ShowModButtons()
        {
            var mod = (ModButtonData)DataContext;
            // An empty list shows "修飾キーなし"; otherwise the names are wrapped and joined, so Ctrl
            // and Shift give "[Ctrl][Shift]".
            ModButton.Content = 0 == mod.ModButtons.Length ? "修飾キーなし" : string.Concat(mod.ModButtons.Select(b => "[" + b.Name + "]"));
        }

        /// <summary>
        /// 修飾キーを選びます。
        /// </summary>
        private void ModButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new KeyModSoundDialog(_Target, (ModButtonData)DataContext);
            dialog.Owner = Window.GetWindow(this);
            dialog.ShowDialog();
            // The label is rebuilt after the modal dialog closes, because the dialog may have
            // changed the modifier keys.
            ShowModButtons();
        }
    }
}
