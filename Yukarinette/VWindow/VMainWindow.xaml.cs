/*
 * Code-behind for the main window. The constructor starts the singleton managers and input
 * controllers and restores the saved position. Window_Loaded builds the panels and checks the
 * speech menu, and Window_Closed stores window state and shuts the managers down. SetPanel keeps
 * at most one panel in MainPanel and lets the current panel veto a switch. FlagManager.IsSpeech is
 * the shared speech state: the commands set it, Window_Closing asks for confirmation while it is
 * true, and its change events update the on-air, off-air and mute labels on the UI thread.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Yukarinette.Controller;
using Yukarinette.Data;
using Yukarinette.Panel;
using Yukarinette.VWindow;

namespace Yukarinette.VWindow
{
    /// <summary>
    /// VMainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class VMainWindow : Window
    {
        /// <summary>
        /// パネルリスト
        /// </summary>
        SpeechPanel mSpeechPanel = null;
        CreditsPanel mCreditsPanel = null;
        FilterPanel mFilterPanel = null;
        KeySoundPanel mKeySoundPanel = null;
        PluginPanel mPluginPanel = null;
        OptionPanel mOptionPanel = null;
        HelpPanel mHelpPanel = null;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public VMainWindow()
        {
            YukarinetteLogger.Instance.Debug("start.");

            InitializeComponent();
            this.Title = Common.AppTitle;

            // Empties the panel area so that the first SetPanel call finds no old child to close.
            MainPanel.Children.Clear();

            // The mute button binds to the FlagManager singleton. The handler attached on the next
            // line keeps the status labels in step with its IsSpeech and IsMicMute properties.
            MicMuteButton.DataContext = FlagManager.Instance;
            FlagManager.Instance.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(FlagManager_PropertyChanged);

            // 各マネージャーを初期化する
            ConfigManager.Instance.Load();
            // These start after ConfigManager.Instance.Load above. SRWebManager receives this
            // window as its argument.
            SRWebManager.Instance.Create(this);
            PluginManager.Instance.LoadPlugin();
            CreditsWindowController.Instance.Create();
            NMeCabManager.Instance.Create();

            // 各コントローラー初期化
            KeyboardController.Instance.Load();
            JoystickController.Instance.Load();
            MouseController.Instance.Load();

            // Each connection icon binds to its controller singleton, so the icon reflects that
            // object's properties.
            KeyboardConnectImage.DataContext = KeyboardController.Instance;
            ControllerConnectImage.DataContext = JoystickController.Instance;
            MouseConnectImage.DataContext = MouseController.Instance;

            // 座標を復帰
            if (System.Windows.Rect.Empty != ConfigManager.Instance.Data.VWindowSize)
            {
                // Rect.Empty means no rectangle was saved. When one exists, position and size are
                // restored here, while WindowState is applied later in Window_Loaded under the
                // same test.
                this.Left = ConfigManager.Instance.Data.VWindowSize.X;
                this.Top = ConfigManager.Instance.Data.VWindowSize.Y;
                this.Width = ConfigManager.Instance.Data.VWindowSize.Width;
                this.Height = ConfigManager.Instance.Data.VWindowSize.Height;
            }

            this.AppStatusBarText.Text = System.Environment.Is64BitProcess ? "64bit" : "32bit";

            this.TitleGrid.Background = Common.SystemColor;

            // Variant checks run in order and the first match wins. If none matches, the title
            // icon and help label keep whatever the XAML set.
            if (Common.IsGynoid())
            {
                TitleIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Resource/TitleIcon_gai.png"));

                HelpRadioButton.Content = "梅花ねっとについて";
            }
            else if (Common.IsTsuina())
            {
                TitleIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Resource/TitleIcon_tui.png"));

                HelpRadioButton.Content = "ついなちゃんねっとについて";
            }
            else if (Common.IsZunda())
            {
                TitleIcon.Source = new BitmapImage(new Uri("pack://application:,,,/Resource/TitleIcon_zun.png"));

                HelpRadioButton.Content = "ずんだねっとについて";
            }

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// パネルを切り替える
        /// </summary>
        /// <param name="panel"></param>
        void SetPanel(IPanelInterface panel, object sender = null)
        {
            YukarinetteLogger.Instance.Debug("start.");

            // Only index 0 is read, because the area is cleared in the constructor and before each
            // Add, so it never holds more than one child.
            if (0 < MainPanel.Children.Count)
            {
                // This cast assumes every child ever added is an IPanelInterface, which holds as
                // long as children are added only through SetPanel.
                var element = (IPanelInterface)MainPanel.Children[0];

                // The outgoing panel's Closing can set Cancel to true. In that case the switch is
                // abandoned: the current panel stays and the new one is neither loaded nor added.
                System.ComponentModel.CancelEventArgs cancel = new System.ComponentModel.CancelEventArgs(false);
                element.Closing(this, cancel);
                if (cancel.Cancel)
                {
                    YukarinetteLogger.Instance.Debug("end.");
                    return;
                }

                MainPanel.Children.Clear();
            }

            // Loading runs before the panel is added, so the sender (for example the PluginData
            // from ShowDirectCreditsPanel) reaches the panel first. The cast assumes the panel is
            // also a UIElement.
            panel.Loading(sender);
            MainPanel.Children.Add((UIElement)panel);

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// イベント表示を制御する
        /// </summary>
        void SetEventText()
        {
            // All three labels are hidden, then exactly one is shown. Speaking and muted shows
            // MicMuteText, speaking and unmuted shows OnAirText, and not speaking shows OffAirText
            // whatever the mute state is.
            OnAirText.Visibility = System.Windows.Visibility.Hidden;
            OffAirText.Visibility = System.Windows.Visibility.Hidden;
            MicMuteText.Visibility = System.Windows.Visibility.Hidden;

            if (FlagManager.Instance.IsSpeech)
            {
                if (FlagManager.Instance.IsMicMute)
                {
                    MicMuteText.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    OnAirText.Visibility = System.Windows.Visibility.Visible;
                }
            }
            else
            {
                OffAirText.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// クレジット情報を指定して表示
        /// </summary>
        public void ShowDirectCreditsPanel(PluginData plugin)
        {
            // Checking the menu keeps the selection in step with the shown panel. The plugin is
            // passed as sender so CreditsPanel.Loading receives it.
            CreditsMenu.IsChecked = true;
            SetPanel(mCreditsPanel, plugin);
        }

        /// <summary>
        /// フラグ管理クラスのプロパティを監視するイベント
        /// </summary>
        void FlagManager_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The labels are updated through the window's dispatcher because WPF elements can only
            // be changed on their own thread. BeginInvoke queues the work without waiting, and
            // property names other than the two below are ignored.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                YukarinetteLogger.Instance.Debug("start.");
                switch (e.PropertyName)
                {
                    case "IsSpeech":
                        SetEventText();
                        break;
                    case "IsMicMute":
                        SetEventText();
                        break;
                }
                YukarinetteLogger.Instance.Debug("end.");
            }));
        }

        /// <summary>
        /// イベント：ロードされた
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");

            // 画面状態を復帰
            if (System.Windows.Rect.Empty != ConfigManager.Instance.Data.VWindowSize)
            {
                // The saved WindowState is applied only when a saved rectangle exists, matching
                // the position restore in the constructor.
                this.WindowState = ConfigManager.Instance.Data.VWindowState;
            }

            // 各パネルをイニシャライズ
            this.mSpeechPanel = new SpeechPanel(this);
            this.mCreditsPanel = new CreditsPanel(this);
            this.mFilterPanel = new FilterPanel(this);
            this.mKeySoundPanel = new KeySoundPanel(this);
            this.mPluginPanel = new PluginPanel(this);
            this.mOptionPanel = new OptionPanel(this);
            this.mHelpPanel = new HelpPanel(this);

            SpeechMenu.IsChecked = true;

            // Writes the title and version to the console once the window has loaded.
            YukarinetteConsoleMessage.Instance.WriteMessage(Common.AppTitle + " " + Common.AppVersion);

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// ウィンドウが閉じられる時のイベント
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");

            // 音声認識中かを問い合わせる
            if (FlagManager.Instance.IsSpeech)
            {
                // This is the default title. The variant checks below override it in the same
                // order as the constructor.
                string titleText = "ゆかりねっと終了確認";

                if (Common.IsGynoid())
                {
                    titleText = "梅花ねっと終了確認";
                }
                else if (Common.IsTsuina())
                {
                    titleText = "ついなちゃんねっと終了確認";
                }
                else if (Common.IsZunda())
                {
                    titleText = "ずんだねっと終了確認";
                }

                // A false result cancels the close and leaves IsSpeech true, so recognition keeps
                // running.
                if (!YukarinetteMessageDialog.Instance.Show("WindowClosingFlag"
                    , YukarinetteMessageDialogButtonType.CANCEL
                    , titleText
                    , "音声認識中ですが終了してもよろしいでしょうか？"))
                {
                    YukarinetteLogger.Instance.Info("window closing cancel.");
                    e.Cancel = true;
                    YukarinetteLogger.Instance.Debug("end.");
                    return;
                }

                // A confirmed close clears IsSpeech, the same flag that MicOffCommand clears.
                FlagManager.Instance.IsSpeech = false;
            }

            YukarinetteLogger.Instance.Info("window closing.");
            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// ウィンドウが閉じられたイベント
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");

            // 座標を記憶
            ConfigManager.Instance.Data.VWindowSize = new System.Windows.Rect(this.Left, this.Top, this.Width, this.Height);
            // The position, size and state stored here are what the constructor and Window_Loaded
            // restore on the next start.
            ConfigManager.Instance.Data.VWindowState = this.WindowState;

            // 各コントローラー解放
            KeyboardController.Instance.Save();
            // Each controller is saved before the managers are released below.
            JoystickController.Instance.Save();
            MouseController.Instance.Save();

            // 各マネージャーを解放する
            SRWebManager.Instance.Dispose();
            CreditsWindowController.Instance.CreditsClose();
            PluginManager.Instance.Closed();
            // ConfigManager is saved after VWindowSize and VWindowState are set above, so the
            // window values are included in what it writes.
            ConfigManager.Instance.Save();
            NMeCabManager.Instance.Dispose();

            YukarinetteLogger.Instance.Info("window closed.");
            YukarinetteLogger.Instance.Debug("end.");
        }

        #region コマンド

        /// <summary>
        /// 音声認識開始可能か問い合わせるイベント
        /// </summary>
        private void MicOnCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Starts as false and becomes true only while speech is off, so a start is never
            // offered twice.
            e.CanExecute = false;
            if (FlagManager.Instance.IsSpeech)
                return;

            e.CanExecute = true;
        }

        /// <summary>
        /// 音声認識開始イベント
        /// </summary>
        private void MicOnCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");

            Common.ShowCreditsConfirmDialog();

            // The credits dialog is shown before IsSpeech turns on.
            FlagManager.Instance.IsSpeech = true;

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// 音声認識終了可能か問い合わせるイベント
        /// </summary>
        private void MicOffCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            // The mirror of MicOnCommand_CanExecute: stopping is allowed only while speech is on.
            if (!FlagManager.Instance.IsSpeech)
                return;

            e.CanExecute = true;
        }

        /// <summary>
        /// 音声認識終了イベント
        /// </summary>
        private void MicOffCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");

            FlagManager.Instance.IsSpeech = false;
            // Locks the PressButtons collection itself while clearing it, so any other code
            // locking the same object waits. Clearing drops any buttons still held when speech
            // stopped.
            lock (KeyController.Instance.PressButtons)
            {
                KeyController.Instance.PressButtons.Clear();     // ボタンの長押し対応
            }

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// マイクのミュート可能か問い合わせるイベント
        /// </summary>
        private void MicMuteCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // マイクオン状態でボタン操作がされたか
            e.CanExecute = false;
            // Muting is allowed only while speech is on.
            if (!FlagManager.Instance.IsSpeech)
                return;

            e.CanExecute = true;
        }

        /// <summary>
        /// コマンド実行イベント　終了
        /// </summary>
        private void CloseCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");

            // Close raises Window_Closing, so the speech-in-progress confirmation also applies to
            // this command.
            this.Close();

            YukarinetteLogger.Instance.Debug("end.");

        }

        /// <summary>
        /// コマンド実行イベント　ガベージコレクタ起動
        /// </summary>
        private void GCCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Common.GC();
        }

        #endregion

        #region パネル切替イベント

        /// <summary>
        /// パネル切替　ボイステキストパネル
        /// </summary>
        private void SpeechMenu_Selected(object sender, RoutedEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");

            // Each menu handler passes its own panel field. These fields are set in Window_Loaded,
            // and any call before that passes null.
            SetPanel(mSpeechPanel);

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// パネル切替　クレジットパネル
        /// </summary>
        private void CreditsMenu_Selected(object sender, RoutedEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");

            SetPanel(mCreditsPanel);

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// パネル切替　フィルターパネル
        /// </summary>
        private void FilterMenu_Selected(object sender, RoutedEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");

            SetPanel(mFilterPanel);

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// パネル切替　キーサウンドパネル
        /// </summary>
        private void KeySoundMenu_Selected(object sender, RoutedEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");

            SetPanel(mKeySoundPanel);

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// パネル切替　プラグインパネル
        /// </summary>
        private void PluginMenu_Selected(object sender, RoutedEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");

            SetPanel(mPluginPanel);

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// パネル切替　オプションパネル
        /// </summary>
        private void OptionMenu_Selected(object sender, RoutedEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");

            SetPanel(mOptionPanel);

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// パネル切替　ヘルプパネル
        /// </summary>
        private void VersionMenu_Click(object sender, RoutedEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");

            // Wired as a Click handler rather than Selected, but it switches panels through
            // SetPanel in the same way as the others.
            SetPanel(mHelpPanel);

            YukarinetteLogger.Instance.Debug("end.");

        }

        #endregion

    }
}
