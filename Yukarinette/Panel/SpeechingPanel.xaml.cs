/*
 * The panel shown while recognition runs. Its DataContext is FlagManager, and it builds one group
 * per plug-in that is visible only while that plug-in is enabled. Loading and Closing start and
 * stop the ghost talk, and a change to IsGostTalk restarts it only while the panel is active.
 * Message updates and restarts are posted to the dispatcher.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Yukarinette.Data;
using Yukarinette.Panel.Component;
using Yukarinette.VWindow;

namespace Yukarinette.Panel
{
    /// <summary>
    /// SpeechingPanel.xaml の相互作用ロジック（音声認識中）
    /// </summary>
    public partial class SpeechingPanel : UserControl, IPanelInterface
    {
        VMainWindow Owner { get; set; }

        /// <summary>ゴーストトーク</summary>
        private GostTalkManager _GostTalkManager;

        /// <summary>音声認識中かどうか</summary>
        private bool _IsLoaded;

        public SpeechingPanel(VMainWindow owner)
        {
            YukarinetteLogger.Instance.Debug("start.");

            InitializeComponent();
            Owner = owner;
            _GostTalkManager = new GostTalkManager(this);

            DataContext = FlagManager.Instance;
            // The handler may run while the panel is inactive; it checks _IsLoaded before starting
            // anything.
            FlagManager.Instance.PropertyChanged += FlagManager_PropertyChanged;

            // プラグインごとの操作（チャット、プリセット、CeVIO）は有効なプラグインだけ表示する
            foreach (PluginData plugin in PluginManager.Instance.Plugins)
            {
                var item = new GroupBox { Header = plugin.Name, Content = new PluginSpeechItem(plugin), DataContext = plugin, Margin = new Thickness(0, 0, 0, 5) };
                // Binds to the plug-in's IsEnabled; false collapses the group and true shows it.
                item.SetBinding(VisibilityProperty, new Binding("IsEnabled") { Converter = new BooleanToVisibilityConverter() });
                PluginSpeechList.Children.Add(item);
            }

            // The edition checks run in this order and the first match wins; with no match the
            // XAML style stays.
            if (Common.IsGynoid())
            {
                MicOffButton.Style = (Style)Application.Current.FindResource("AppButton_Gai");
            }
            else if (Common.IsTsuina())
            {
                MicOffButton.Style = (Style)Application.Current.FindResource("AppButton_Tui");
            }
            else if (Common.IsZunda())
            {
                MicOffButton.Style = (Style)Application.Current.FindResource("AppButton_Zun");
            }

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// 音声認識開始
        /// </summary>
        public void Loading(object sender)
        {
            YukarinetteLogger.Instance.Debug("start.");

            _IsLoaded = true;
            // Clears the message left over from the previous recognition session.
            GostTalkText.Text = "";
            if (FlagManager.Instance.IsGostTalk)
            {
                _GostTalkManager.Start();
            }

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// 音声認識終了
        /// </summary>
        public void Closing(object sender, CancelEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");

            _IsLoaded = false;
            // Stops the ghost talk whatever the flag says.
            _GostTalkManager.Stop();

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// ゴーストトークの語録を表示します。
        /// </summary>
        public void GostTalkMessage(string message)
        {
            // Posted to the dispatcher so the text is set on the UI thread, whichever thread calls
            // this.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                GostTalkText.Text = message;
            }));
        }

        private void FlagManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsGostTalk changes are acted on; every other property is ignored.
            if ("IsGostTalk" != e.PropertyName)
            {
                return;
            }
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Stopping first means a manager that is already running is never started a second
                // time; it only restarts when recognition is active and the flag is on.
                _GostTalkManager.Stop();
                if (_IsLoaded && FlagManager.Instance.IsGostTalk)
                {
                    _GostTalkManager.Start();
                }
            }));
        }
    }
}
