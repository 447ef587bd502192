/*
 * Edit panel for a plugin-type filter. Loading takes the FilterData, binds its
 * FilterPluginUserData, shows the plugin's name and version, and places the plugin's own settings
 * control in MainGrid. A movie preview plays the file named in the path text box, and MediaOpened
 * seeks to the user data's start position. This relies on Loading having run first to set
 * _UserData.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Yukarinette.Data;
using Yukarinette.VWindow;

namespace Yukarinette.Panel
{
    /// <summary>
    /// FilterPluginSettingPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class FilterPluginSettingPanel : UserControl, IPanelInterface
    {
        /// <summary>
        /// ユーザー設定データ
        /// </summary>
        FilterUserData _UserData;

        public FilterPluginSettingPanel()
        {
            InitializeComponent();
        }

        public void Loading(object sender)
        {
            YukarinetteLogger.Instance.Debug("start.");
            // The Loading argument must be a FilterData, or this cast throws.
            var filter = (FilterData)sender;
            this.DataContext = (_UserData = filter.FilterPluginUserData);

            FilterPluginName.Text = filter.FilterPlugin.Name;
            FilterPluginVersion.Text = filter.FilterPlugin.Version.ToString();

            // グリッドリセット
            this.MainGrid.Children.Clear();
            // プラグイン独自の設定項目を設定
            UserControl userUI = filter.FilterPlugin.GetSettingUserControl();

            // A plugin that returns null adds no control, and MainGrid stays empty.
            if (null != userUI) this.MainGrid.Children.Add(userUI);

            // Picks one of three button styles by the first Common check that passes; if none
            // passes, the markup style stays.
            if (Common.IsGynoid())
            {
                this.MoviePathButton.Style = (Style)System.Windows.Application.Current.FindResource("AppButton_Gai");
                this.MovieStartButton.Style = (Style)System.Windows.Application.Current.FindResource("AppButton_Gai");
            }
            else if (Common.IsTsuina())
            {
                this.MoviePathButton.Style = (Style)System.Windows.Application.Current.FindResource("AppButton_Tui");
                this.MovieStartButton.Style = (Style)System.Windows.Application.Current.FindResource("AppButton_Tui");
            }
            else if (Common.IsZunda())
            {
                this.MoviePathButton.Style = (Style)System.Windows.Application.Current.FindResource("AppButton_Zun");
                this.MovieStartButton.Style = (Style)System.Windows.Application.Current.FindResource("AppButton_Zun");
            }

            YukarinetteLogger.Instance.Debug("end.");
        }

        public void Closing(object sender, CancelEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");
            // Never sets Cancel, so this panel never blocks a swap.
            YukarinetteLogger.Instance.Debug("end.");
        }

        private void MovieStartButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless the text names an existing file.
            if (File.Exists(this.MoviePathTextBox.Text))
            {
                this.MovieElement.Stop();
                // The previous media is stopped and closed before the source changes.
                this.MovieElement.Close();
                // GetFullPath turns a relative path into an absolute one, which the Uri
                // constructor needs here.
                this.MovieElement.Source = new Uri(Path.GetFullPath(this.MoviePathTextBox.Text));
                this.MovieElement.Play();
            }
        }

        private void MoviePathButton_Click(object sender, RoutedEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");

            var initPath = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);

            // 入力値あるならそのパスを初期パスに変更
            if (0 < MoviePathTextBox.Text.Length)
            {
                // Path.GetDirectoryName of a bare name such as "movie.mp4" is an empty string,
                // which leaves the dialog's start folder up to the dialog.
                initPath = Path.GetDirectoryName(MoviePathTextBox.Text);
            }

            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                InitialDirectory = initPath,
                Filter = @"動画ファイル (*.*)|*.*",      //@はエスケープシーケンスを無効にする
                Title = @"動画ファイルを指定してください。"
            };

            // ShowDialog returns a nullable bool, so only an explicit true counts as a choice.
            if (dialog.ShowDialog(Application.Current.MainWindow) == true)
            {
                this.MoviePathTextBox.Text = dialog.FileName;
            }

            YukarinetteLogger.Instance.Debug("end.");
        }

        private void MovieElement_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void MovieElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            // Runs when the media opens, because seeking before the media has opened would have no
            // effect.
            this.MovieElement.Position = this._UserData.MovieStartPos;
        }
    }
}
