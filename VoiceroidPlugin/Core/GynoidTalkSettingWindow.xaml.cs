/*
 * Modal settings dialog for the GynoidTalk plugin. It edits a working copy of the manager's
 * Voiceroid2Data and writes it back only when OK passes validation. The preset object is built on
 * that same copy, so calls to DefaultPresetStringList check the values currently being edited.
 * Those calls are made only for their YukarinetteException, which signals a bad executable path, a
 * missing Voice folder or invalid default preset JSON.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Microsoft.Win32;
using Yukarinette;

namespace VoiceroidPlugin.Core
{
    /// <summary>
    /// GynoidTalkSettingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class GynoidTalkSettingWindow : Window
    {
        /// <summary>
        /// ShowDialog returns true only when OKButton_Click sets DialogResult. Any other close
        /// discards the edits.
        /// </summary>
        static public void Show(Voiceroid2Manager manager)
        {
            YukarinetteLogger.Instance.Debug("start.");
            var dlg = new GynoidTalkSettingWindow(manager);
            YukarinetteLogger.Instance.Info("dialog open.");
            if (dlg.ShowDialog().Value) {
                YukarinetteLogger.Instance.Info("dialog ok.");
                dlg.Save(manager);
            }
            YukarinetteLogger.Instance.Debug("end.");
        }

        private Voiceroid2Data _Data;
        private BaseVoicePreset _Preset;
        /// <summary>
        /// The manager's data is copied so that cancelling leaves it untouched. DataContext points
        /// the XAML bindings at the copy.
        /// </summary>
        private GynoidTalkSettingWindow(Voiceroid2Manager manager)
        {
            YukarinetteLogger.Instance.Debug("start.");
            this.InitializeComponent();
            this.Owner = Application.Current.MainWindow;

            _Data = new Voiceroid2Data();
            _Data.Copy(manager.Data);
            // The preset keeps a reference to _Data, not a snapshot, so later edits are visible to
            // it.
            _Preset = new GynoidTalkVoicePreset(_Data);
            this.DataContext = _Data;

            this.PresetLinkPanel.SetData(_Data, _Preset, true);
            YukarinetteLogger.Instance.Debug("end.");
        }

        private void Save(Voiceroid2Manager manager)
        {
            YukarinetteLogger.Instance.Debug("start. pluginName=GynoidTalk");

            // Copy runs first so the comparison below sees the edited JSON.
            manager.Data.Copy(_Data);
            // JSON identical to the built-in table is stored as empty. GynoidTalkVoicePreset then
            // falls back to the built-in table whenever the stored value is empty.
            if (manager.Data.DefaultPresetJson == _Preset.DefaultPresetJson()) {
                manager.Data.DefaultPresetJson = string.Empty;
            }
            manager.Save();
            
            YukarinetteLogger.Instance.Debug("end.");
        }

        private void Voiceroid2PathButton_Click(object sender, RoutedEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");
            // The file dialog starts in Program Files (x86), or in the folder of the current path
            // when that file exists.
            var dirPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            if (0 < this.Voiceroid2PathTextBox.Text.Length && File.Exists(this.Voiceroid2PathTextBox.Text)) {
                dirPath = Path.GetDirectoryName(this.Voiceroid2PathTextBox.Text);
            }
            OpenFileDialog dlg = new OpenFileDialog()
            {
                FileName = "GynoidTalkEditor.exe",
                InitialDirectory = dirPath,
                Filter = "ガイノイドTalk (*.exe)|*.exe",
                Title = "ガイノイドTalk の実行ファイルを指定してください。",
            };
            YukarinetteLogger.Instance.Info("dialog open.");
            if (dlg.ShowDialog().Value) {
                YukarinetteLogger.Instance.Info("dialog ok.");
                this.Voiceroid2PathTextBox.Text = dlg.FileName;
            }
            YukarinetteLogger.Instance.Debug("end.");
        }

        private void Voiceroid2PresetPathButton_Click(object sender, RoutedEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");
            // The file dialog starts in the user's documents folder, or in the folder of the
            // current preset file when it exists.
            var dirPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if (0 < this.Voiceroid2PresetPathTextBox.Text.Length && File.Exists(this.Voiceroid2PresetPathTextBox.Text)) {
                dirPath = Path.GetDirectoryName(this.Voiceroid2PresetPathTextBox.Text);
            }
            OpenFileDialog dlg = new OpenFileDialog()
            {
                FileName = "user.vpc",
                InitialDirectory = dirPath,
                Filter = "ボイスプリセット (*.vpc)|*.vpc",
                Title = "ガイノイドTalk のボイスプリセットファイルを指定してください。",
            };
            YukarinetteLogger.Instance.Info("dialog open.");
            if (dlg.ShowDialog().Value) {
                YukarinetteLogger.Instance.Info("dialog ok.");
                this.Voiceroid2PresetPathTextBox.Text = dlg.FileName;
                try {
                    // This revalidates the executable path, the Voice folder and the default
                    // preset JSON; the returned names are not used.
                    _Preset.DefaultPresetStringList();
                    this.PresetLinkPanel.ReCreate();
                } catch (YukarinetteException) {
                    // This shows a fixed hint about JSON layout instead of the exception's own
                    // message.
                    YukarinetteMessageDialog.Instance.Show(YukarinetteMessageDialogKindType.ERROR, "標準プリセット認識情報エラー", "書式が間違っています。中括弧の位置などを見直してください。");
                }
            }
            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// 標準プリセットの情報を編集する。
        /// </summary>
        /// <param name="sender">送信オブジェクト。</param>
        /// <param name="e">イベント情報。</param>
        private void EditDefaultPresetButton_Click(object sender, RoutedEventArgs e)
        {
            // The editor is filled with the built-in table only when it is blank, so stored custom
            // JSON is kept.
            this.DefaultPresetStackPanel.Visibility = Visibility.Visible;
            if (this.DefaultPresetJsonTextBox.Text.Trim().Length == 0) {
                this.DefaultPresetJsonTextBox.Text = _Preset.DefaultPresetJson();
            }
            ((Button)sender).Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Replaces any custom JSON with the built-in table and rebuilds the link panel.
        /// </summary>
        private void InitDefaultPresetButton_Click(object sender, RoutedEventArgs e)
        {
            // JSON書き換え
            this.DefaultPresetJsonTextBox.Text = _Preset.DefaultPresetJson();
            this.PresetLinkPanel.ReCreate();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            try {
                _Preset.DefaultPresetStringList();
                // DialogResult is set only when validation passes; on an exception the dialog
                // stays open with the edits intact.
                this.DialogResult = true;
            } catch (YukarinetteException ex) {
                YukarinetteMessageDialog.Instance.Show(YukarinetteMessageDialogKindType.ERROR, "標準プリセット認識情報エラー", ex.Message);
            }
        }

        /// <summary>
        /// The JSON is validated as soon as focus leaves the editor, so errors show up before OK is
        /// pressed.
        /// </summary>
        private void DefaultPresetJsonTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            try {
                _Preset.DefaultPresetStringList();
                this.PresetLinkPanel.ReCreate();
            } catch (YukarinetteException ex) {
                YukarinetteMessageDialog.Instance.Show(YukarinetteMessageDialogKindType.ERROR, "標準プリセット認識情報エラー", ex.Message);
            }
        }
    }
}
