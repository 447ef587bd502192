/*
 * Options page of the main window. It points the option controls at the shared configuration data,
 * lets the user pick the Chrome executable, resets the GostTalk text and clears the dialog flags,
 * each after a confirmation. It also manages three empty unlock marker files in the app setting
 * folder. Loading reflects their presence in three check boxes; checking a box creates its file
 * and clears the other two boxes, and unchecking deletes the file. Button styles are chosen once
 * in the constructor.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Yukarinette.Data;
using Yukarinette.VWindow;

namespace Yukarinette.Panel
{
    /// <summary>
    /// OptionPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class OptionPanel : UserControl, IPanelInterface
    {
        VMainWindow Owner
        {
            get;
            set;
        }

        #region IPanelInterface の実装
        public string Title
        {
            get
            {
                return "オプション";
            }
        }
        #endregion

        #region Constractor
        public OptionPanel(VMainWindow owner)
        {
            YukarinetteLogger.Instance.Debug("start.");

            this.InitializeComponent();

            this.Owner = owner;

            // All seven controls share the single ConfigManager data object as their DataContext,
            // so their bindings resolve against the configuration itself.
            this.ChromePathTextBox.DataContext = ConfigManager.Instance.Data;
            this.ChromeExtensionsCheckBox.DataContext = ConfigManager.Instance.Data;
            this.ChromeCulture.DataContext = ConfigManager.Instance.Data;
            this.EngineCheckBox.DataContext = ConfigManager.Instance.Data;
            this.EngineRecivePort.DataContext = ConfigManager.Instance.Data;
            this.GostTalkTimeTextBox.DataContext = ConfigManager.Instance.Data;
            this.GostTalk.DataContext = ConfigManager.Instance.Data;

            // The checks run in the order Gynoid, Tsuina, Zunda, and the first true one wins; if
            // none is true, the three buttons keep their XAML styles. FindResource throws when the
            // key is missing.
            if (Common.IsGynoid())
            {
                this.ChromePathButton.Style = Application.Current.FindResource("AppButton_Gai") as Style;
                this.DialogInitalizeButton.Style = Application.Current.FindResource("AppButton_Gai") as Style;
                this.GostTalkButton.Style = Application.Current.FindResource("AppButton_Gai") as Style;
            }
            else if (Common.IsTsuina())
            {
                this.ChromePathButton.Style = Application.Current.FindResource("AppButton_Tui") as Style;
                this.DialogInitalizeButton.Style = Application.Current.FindResource("AppButton_Tui") as Style;
                this.GostTalkButton.Style = Application.Current.FindResource("AppButton_Tui") as Style;
            }
            else if (Common.IsZunda())
            {
                this.ChromePathButton.Style = Application.Current.FindResource("AppButton_Zun") as Style;
                this.DialogInitalizeButton.Style = Application.Current.FindResource("AppButton_Zun") as Style;
                this.GostTalkButton.Style = Application.Current.FindResource("AppButton_Zun") as Style;
            }

            YukarinetteLogger.Instance.Debug("end.");
        }
        #endregion

        #region IPanelInterface の実装
        public void Loading(object sender)
        {
            YukarinetteLogger.Instance.Debug("start.");

            // The check boxes show only whether each marker file exists. The files are created
            // empty, and their content is never read.
            this.ZundaFlagCheckBox.IsChecked = File.Exists(Path.Combine(YukarinetteCommon.AppSettingFolder, "zunda.unlock"));
            this.TsuinaFlagCheckBox.IsChecked = File.Exists(Path.Combine(YukarinetteCommon.AppSettingFolder, "tsuina.unlock"));
            this.GynoidFlagCheckBox.IsChecked = File.Exists(Path.Combine(YukarinetteCommon.AppSettingFolder, "gynoid.unlock"));

            YukarinetteLogger.Instance.Debug("end.");
        }
        #endregion

        #region IPanelInterface の実装
        public void Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only logs and never sets e.Cancel, so leaving this page is never refused.
            YukarinetteLogger.Instance.Debug("start.");

            YukarinetteLogger.Instance.Debug("end.");
        }
        #endregion

        #region Event

        private void ChromePathButton_Click(object sender, RoutedEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");

            // Starts in the 32-bit Program Files folder unless the text box already holds a path,
            // in which case that path's folder is used; for example, "D:\apps\chrome.exe" gives
            // "D:\apps".
            string sInitDir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            if(0 < this.ChromePathTextBox.Text.Length)
            {
                try
                {
                    // GetDirectoryName throws on a malformed path, and the catch then keeps the
                    // Program Files default. For a root such as "C:\" it returns null, so the
                    // dialog uses its own starting folder.
                    sInitDir = System.IO.Path.GetDirectoryName(this.ChromePathTextBox.Text);
                }
                catch(Exception)
                {
                    // 何もしない
                }
            }

            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog()
            {
                FileName = "chrome.exe",
                InitialDirectory = sInitDir,
                Filter = "Google Chrome (*.exe)|*.exe",
                Title = "Google Chrome の実行ファイルを指定してください。"
            };

            // ShowDialog returns true only when the user confirms a file, so cancelling leaves the
            // text box unchanged.
            if (dlg.ShowDialog(Application.Current.MainWindow).Value)
            {
                YukarinetteLogger.Instance.Info("chrome path. path=" + dlg.FileName);
                this.ChromePathTextBox.Text = dlg.FileName;
            }

            YukarinetteLogger.Instance.Debug("end.");
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");

            // Only after a Yes answer, the user's edits in the GostTalk box are replaced by the
            // text from ConfigData.CreateGostTalk.
            if (YukarinetteMessageDialog.Instance.Show("GostTalkInitFlag", YukarinetteMessageDialogButtonType.YESNO, "ゴーストトーク初期化確認", "ゴーストトーク語録を初期値に戻します。\n本当によろしいでしょうか？"))
            {
                YukarinetteLogger.Instance.Info("gost talk initialize.");
                this.GostTalk.Text = ConfigData.CreateGostTalk();
            }

            YukarinetteLogger.Instance.Debug("end.");
        }

        private void DialogInitalizeButton_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the GostTalk reset, this confirmation passes no key string to Show.
            if (YukarinetteMessageDialog.Instance.Show(YukarinetteMessageDialogButtonType.YESNO, "ダイアログ初期化確認", "再びダイアログを表示するようにします。\n本当によろしいでしょうか？"))
            {
                // Runs only on Yes and resets every flag held by DialogFlag on the shared
                // configuration.
                ConfigManager.Instance.Data.DialogFlag.ClearAllFlag();
            }
        }

        private void ZundaFlagCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            string path = Path.Combine(YukarinetteCommon.AppSettingFolder, "zunda.unlock");
            try
            {
                // File.Create makes an empty file, or truncates an existing one. Disposing the
                // returned stream at once releases the handle, so the Unchecked handler can delete
                // the file later.
                using (File.Create(path))
                {
                    System.Threading.Thread.Sleep(10);
                }

                // The other two boxes are cleared only after the file exists, so at most one of
                // the three flags stays checked. If creation throws, nothing else changes and this
                // box stays checked without a file.
                this.TsuinaFlagCheckBox.IsChecked = false;
                this.GynoidFlagCheckBox.IsChecked = false;
            }
            catch (Exception)
            {
                // 何もしない
            }
        }

        private void ZundaFlagCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            string path = Path.Combine(YukarinetteCommon.AppSettingFolder, "zunda.unlock");
            try
            {
                // File.Delete does not throw when the file is already gone. Other failures, such
                // as denied access, are swallowed, which leaves the box unchecked while the file
                // remains.
                File.Delete(path);
                System.Threading.Thread.Sleep(10);
            }
            catch (Exception)
            {
                // 何もしない
            }
        }

        private void TsuinaFlagCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            string path = Path.Combine(YukarinetteCommon.AppSettingFolder, "tsuina.unlock");
            try
            {
                using (File.Create(path))
                {
                    System.Threading.Thread.Sleep(10);
                }

                // This is the same exclusion as in the zunda handler; here it clears the zunda and
                // gynoid boxes.
                this.ZundaFlagCheckBox.IsChecked = false;
                this.GynoidFlagCheckBox.IsChecked = false;
            }
            catch (Exception)
            {
                // 何もしない
            }
        }

        private void TsuinaFlagCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            string path = Path.Combine(YukarinetteCommon.AppSettingFolder, "tsuina.unlock");
            try
            {
                // As with the zunda file, a failed delete is swallowed and the box stays
                // unchecked.
                File.Delete(path);
                System.Threading.Thread.Sleep(10);
            }
            catch (Exception)
            {
                // 何もしない
            }
        }

        private void GynoidFlagCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            string path = Path.Combine(YukarinetteCommon.AppSettingFolder, "gynoid.unlock");
            try
            {
                using (File.Create(path))
                {
                    System.Threading.Thread.Sleep(10);
                }

                // This is the same exclusion as in the zunda handler; here it clears the zunda and
                // tsuina boxes.
                this.ZundaFlagCheckBox.IsChecked = false;
                this.TsuinaFlagCheckBox.IsChecked = false;
            }
            catch (Exception)
            {
                // 何もしない
            }
        }

        private void GynoidFlagCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            string path = Path.Combine(YukarinetteCommon.AppSettingFolder, "gynoid.unlock");
            try
            {
                File.Delete(path);
                System.Threading.Thread.Sleep(10);
            }
            catch (Exception)
            {
                // 何もしない
            }
        }
        #endregion
    }
}
