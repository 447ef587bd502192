/*
 * Per-plugin speech panel. The constructor binds the detailed-credits settings and the plugin,
 * then chooses extra panels by plugin kind. VOICEROID2 and GynoidTalk plugins get a preset link
 * panel built from their Voiceroid2Data, rebuilt when that data reports a "Copy" change. CeVIO
 * plugins get a settings panel that is refreshed each time the plugin reports it is speaking. Chat
 * text runs through ConfigManager's filter and is then spoken by the plugin on a worker thread.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Yukarinette.Data;
using Yukarinette.Manager;
using VoiceroidPlugin.Core;


namespace Yukarinette.Panel.Component
{
    public partial class PluginSpeechItem : UserControl
    {
        /// <summary>
        /// Kept so event handlers can reach the plugin after construction.
        /// </summary>
        private PluginData _Plugin;

        public PluginSpeechItem(PluginData plugin)
        {
            YukarinetteLogger.Instance.Debug("start.");

            InitializeComponent();

            _Plugin = plugin;

            //クレジットの設定
            DetailCreditsStackPanel.DataContext = ConfigManager.Instance.Data.DetailCredits;
            // The credits stack panel is bound to the global config, but its use checkbox is bound
            // to this plugin's own credits character.
            DetailCreditsUseCheckBox.DataContext = plugin.DetailCreditsCharacter;
            DetailCreditsSettingButton.DataContext = plugin;

            //プラグイン設定
            this.DataContext = plugin;

            //ボイメロ
            if (plugin.IsVoiceroid2)
            {
                // The three kinds are exclusive here: a plugin matching IsVoiceroid2 never reaches
                // the GynoidTalk or CeVIO branch.
                Voiceroid2Data voiceroid2Data = plugin.Voiceroid2Data;
                Voiceroid2VoicePreset preset = new Voiceroid2VoicePreset(voiceroid2Data);
                PresetLinkPanel.SetData(voiceroid2Data, preset, false);

                PresetLinkPanel.Visibility = Visibility.Visible;

                // Subscribes to the voice data, not the plugin; the handler rebuilds the preset
                // from _Plugin.Voiceroid2Data.
                voiceroid2Data.PropertyChanged += Voiceroid2Data_PropertyChanged;
            }
            else if (plugin.IsGynoidTalk)
            {
                //gynoidTalkの声質プリセット
                Voiceroid2Data voiceroid2Data = plugin.Voiceroid2Data;
                // GynoidTalk reuses the same Voiceroid2Data type but wraps it in a
                // GynoidTalk-specific preset.
                GynoidTalkVoicePreset preset = new GynoidTalkVoicePreset(voiceroid2Data);
                PresetLinkPanel.SetData(voiceroid2Data, preset, false);

                PresetLinkPanel.Visibility = Visibility.Visible;

                voiceroid2Data.PropertyChanged += Voiceroid2Data_PropertyChanged;
            } else if (plugin.IsCeVIO)
            {
                CeVIOSettingPanel.Visibility = Visibility.Visible;
                // CeVIO listens on the plugin itself, because the trigger is the plugin's
                // IsSpeeching property.
                _Plugin.PropertyChanged += Plugin_PropertyChanged;
            }

            // Plugins without a credits mode get no chat input; Hidden keeps the controls' space
            // in the layout.
            if (plugin.CreditsMode == IYukarinetteInterface.PluginCreditsMode.NONE)
            {
                ChatButton.Visibility = Visibility.Hidden;
                ChatTextBox.Visibility = Visibility.Hidden;
            }

            // The first matching variant restyles both buttons; with none, they keep their XAML
            // style.
            if (Common.IsGynoid())
            {
                ChatButton.Style = (Style)Application.Current.FindResource("AppButton_Gai");
                DetailCreditsSettingButton.Style = (Style)Application.Current.FindResource("AppButton_Gai");
            }
            else if (Common.IsTsuina())
            {
                ChatButton.Style = (Style)Application.Current.FindResource("AppButton_Tui");
                DetailCreditsSettingButton.Style = (Style)Application.Current.FindResource("AppButton_Tui");
            }
            else if (Common.IsZunda())
            {
                ChatButton.Style = (Style)Application.Current.FindResource("AppButton_Zun");
                DetailCreditsSettingButton.Style = (Style)Application.Current.FindResource("AppButton_Zun");
            }

            YukarinetteLogger.Instance.Debug("end.");
        }

        private void CreateExpressionButtons()
        {

        }
        private void Character_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// Only a "CharacterID" change leads to a rebuild; all other property names are ignored.
        /// </summary>
        private void DetailCreditsCharacter_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "CharacterID":
                    CreateExpressionButtons();
                    break;
            }
        }

        private void ExpressionButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            bool flg = FlagManager.Instance.IsShowingCredits;

        }

        /// <summary>
        /// As async void, callers cannot await this, so they clear the text box right after it
        /// returns, while the speech may still be running.
        /// </summary>
        private async void SendChatText(string text)
        {
            // Callers trim first, so whitespace-only input, for example "   ", becomes "" and is
            // dropped without filtering or speaking.
            if (text.Length == 0)
            {
                return;
            }

            // Filtering runs on the calling UI thread; only ChatSpeech is moved to a pool thread.
            FilterResult ret = ConfigManager.Instance.FilterExec(text);

            await Task.Run(() =>
            {
                this._Plugin.ChatSpeech(ret);
            });
        }

        private void ChatTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter sends; other keys are left to the text box.
            if (e.Key == Key.Enter)
            {
                SendChatText(ChatTextBox.Text.Trim());
                // The box is cleared even when the trimmed text was empty and nothing was sent.
                ChatTextBox.Text = "";
            }
        }

        private void ChatButton_Click(object sender, RoutedEventArgs e)
        {
            SendChatText(ChatTextBox.Text.Trim());
            ChatTextBox.Text = "";
        }

        /// <summary>
        /// このプラグインの詳細字幕の設定を開く
        /// </summary>
        private void DetailCreditsSettingButton_Click(object sender, RoutedEventArgs e)
        {
            ((Yukarinette.VWindow.VMainWindow)Application.Current.MainWindow).ShowDirectCreditsPanel(_Plugin);
        }

        /// <summary>
        /// プリセットの更新イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Voiceroid2Data_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            //テンプレートコピーでのプリセットの更新
            if (e.PropertyName == "Copy")
            {
                // A "Copy" change builds a fresh preset from the plugin's current data and hands
                // it to the link panel with the same arguments as the constructor.
                if (this._Plugin.IsVoiceroid2)
                {
                    Voiceroid2Data voiceroid2Data = this._Plugin.Voiceroid2Data;
                    Voiceroid2VoicePreset preset = new Voiceroid2VoicePreset(voiceroid2Data);
                    PresetLinkPanel.SetData(voiceroid2Data, preset, false);
                }
                else if (this._Plugin.IsGynoidTalk)
                {
                    Voiceroid2Data voiceroid2Data = this._Plugin.Voiceroid2Data;
                    GynoidTalkVoicePreset preset = new GynoidTalkVoicePreset(voiceroid2Data);
                    PresetLinkPanel.SetData(voiceroid2Data, preset, false);
                }

                // ReCreate runs after SetData, so the link panel rebuilds from the data just set.
                PresetLinkPanel.ReCreate();
            }
        }

        /// <summary>
        /// CeVIOパネルの更新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Plugin_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSpeeching")
            {
                // The panel refreshes only when IsSpeeching becomes true; a change to false does
                // nothing.
                if (_Plugin.IsSpeeching)
                {
                    // Invoke moves the update onto this control's UI thread, since the event may
                    // come from another thread, and the raising thread waits until it finishes.
                    this.Dispatcher.Invoke(() =>
                    {
                        CeVIOSettingPanel.SetData(_Plugin.CeVIOData, false);
                    });
                }
            }
        }

    }
}
