/*
 * Modal dialog that edits the SofTalk path held by a ConfigManager. Show builds the window owned
 * by the host's main window and fills the text box from manager.Data. Only when the dialog returns
 * true does it copy the text back and save the file. The browse button opens a file picker and
 * writes the chosen file into the text box without saving anything.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;

namespace Yukarinette.Plugin.Other
{
    /// <summary>
    /// SofTalk クラスのオプション設定ウィンドウを表します。
    /// </summary>
    public partial class OptionWindow : Window
    {
        /// <summary>
        /// オプション設定ウィンドウを表示します。
        /// </summary>
        /// <param name="manager">設定マネージャ</param>
        public static void Show(ConfigManager manager)
        {
            YukarinetteLogger.Instance.Debug("start. pluginName=SofTalk 読み上げ, softalkName=SofTalk");

            var optionWindow = new OptionWindow(manager);
            // Cancelling or closing the window gives false, so edits in the text box are discarded
            // and nothing is written.
            if (optionWindow.ShowDialog().Value)
            {
                YukarinetteLogger.Instance.Info("dialog ok.");

                optionWindow.Save(manager);
            }

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// OptionWindowクラスの新しいインスタンスを初期化します。
        /// </summary>
        private OptionWindow(ConfigManager manager)
        {
            YukarinetteLogger.Instance.Debug("start.");

            InitializeComponent();

            this.Owner = Application.Current.MainWindow;

            // manager.Data must be non-null here; the plugin creates it in Loaded through Load.
            this.SoftalkPathTextBox.Text = manager.Data.SoftalkPath;

            YukarinetteLogger.Instance.Debug("end.");
        }

        private void Save(ConfigManager manager)
        {
            YukarinetteLogger.Instance.Debug("start. pluginName=SofTalk 読み上げ");

            // The text is stored unchecked; an empty or wrong path is only rejected later, when
            // SoftalkManager.Create validates it.
            manager.Data.SoftalkPath = SoftalkPathTextBox.Text;

            manager.Save();

            YukarinetteLogger.Instance.Debug("end.");
        }

        private void SoftalkPathButton_Click(object sender, RoutedEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");

            string initialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            // The picker starts in the current file's folder when that file exists, otherwise in
            // Program Files (x86). For example, C:\Tools\SofTalk\SofTalk.exe opens the picker in
            // C:\Tools\SofTalk.
            if (0 < SoftalkPathTextBox.Text.Length && File.Exists(SoftalkPathTextBox.Text))
            {
                initialDirectory = Path.GetDirectoryName(SoftalkPathTextBox.Text);
            }

            // OpenFileDialogクラスのインスタンスを作成
            var ofd = new OpenFileDialog()
            {
                FileName = "SofTalk.exe",
                InitialDirectory = initialDirectory,
                Filter = @"SofTalk (*.exe)|*.exe",
                Title = @"SofTalk の実行ファイルを指定してください。"
            };

            YukarinetteLogger.Instance.Info("dialog open.");

            if (ofd.ShowDialog().Value)
            {
                YukarinetteLogger.Instance.Info("dialog ok.");

                // SofTalkのパスを表示
                SoftalkPathTextBox.Text = ofd.FileName;
            }

            YukarinetteLogger.Instance.Debug("end.");
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal window and makes ShowDialog return true, which
            // triggers Save in Show.
            DialogResult = true;
        }
    }
}
