/*
 * Modal dialog that edits the executable path held by a ConfigManager. Show fills the window from
 * manager.Data. The text box is copied back into Data and saved to disk only when the dialog
 * returns true, which the OK button sets; cancelling leaves Data unchanged. The browse button
 * fills the text box from a file picker without touching Data.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;


namespace Yukarinette.Plugin.Other {
    // @see TamiyasuTalkPluginのオプションウィンドウ.
    public partial class OptionWindow : Window {
        // @see 指定したプラグインマネージャの設定および値でオプションウィンドウを表示する.
        public static void Show(ConfigManager manager) {
            YukarinetteLogger.Instance.Debug("start. pluginName=民安★TALK 連携, tamiyasuTalkName=民安★TALK");

            // ウィンドウの作成.
            OptionWindow w = new OptionWindow(manager);

            // ウィンドウの表示.
            if (w.ShowDialog().Value) {
                YukarinetteLogger.Instance.Info("dialog ok.");
                // Reached only after OKButton_Click sets DialogResult to true; closing the window
                // any other way returns false and skips the save.
                w.Save(manager);
            }
            YukarinetteLogger.Instance.Debug("end.");
        }


        // @see 非表示コンストラクタ.
        private OptionWindow(ConfigManager manager) {
            YukarinetteLogger.Instance.Debug("start.");
            InitializeComponent();
            // Making the host's main window the owner keeps the dialog in front of it.
            Owner = Application.Current.MainWindow;

            // 設定ファイルの内容をオプションウィンドウに反映.
            TamiyasuTalkPathTextBox.Text = manager.Data.TamiyasuTalkPath;
            YukarinetteLogger.Instance.Debug("end.");
        }

        // @see オプション設定値の保存.
        private void Save(ConfigManager manager) {
            YukarinetteLogger.Instance.Debug("start. pluginName=民安★TALK 連携");

            // オプションウィンドウの値を設定ファイルに反映.
            manager.Data.TamiyasuTalkPath = TamiyasuTalkPathTextBox.Text;
            // Writes to disk immediately rather than waiting for the host to close.
            manager.Save();
            YukarinetteLogger.Instance.Debug("end.");
        }

        // @see 民安★TALKパスの選択.
        private void TamiyasuTalkPathButton_Click(object sender, RoutedEventArgs e) {
            YukarinetteLogger.Instance.Debug("start.");

            // ダイアログのディレクトリを調整.
            string initDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            // The picker opens in the folder of the current path when that file exists, otherwise
            // in Program Files (x86).
            if (0 < TamiyasuTalkPathTextBox.Text.Length && File.Exists(TamiyasuTalkPathTextBox.Text)) {
                initDirectory = Path.GetDirectoryName(TamiyasuTalkPathTextBox.Text);
            }

            // ダイアログの作成.
            OpenFileDialog dialog = new OpenFileDialog {
                FileName = "vrx.exe",
                InitialDirectory = initDirectory,
                Filter = "民安★TALK (*.exe)|*.exe",
                Title = "民安★TALK の実行ファイルを指定してください。"
            };

            // ダイアログの表示.
            YukarinetteLogger.Instance.Info("dialog open.");
            if (dialog.ShowDialog().Value) {
                YukarinetteLogger.Instance.Info("dialog ok.");
                // Only the text box changes here; Data is updated when OK is pressed.
                TamiyasuTalkPathTextBox.Text = dialog.FileName;
            }
            YukarinetteLogger.Instance.Debug("end.");
        }

        // @see クリックでOK.
        private void OKButton_Click(object sender, RoutedEventArgs e) {
            // Setting DialogResult closes the modal window and makes ShowDialog return true.
            DialogResult = true;
        }
    }
}
