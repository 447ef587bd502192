/*
 * Speech recognition page that swaps MainGrid between a SpeechSettingPanel and a SpeechingPanel
 * according to FlagManager's IsSpeech flag. Both sub-panels are created once and reused. SetPanel
 * runs the current panel's Closing, which can veto the swap, then runs the new panel's Loading.
 * The page also lists one PluginRadioButton per plugin and hands its message text box to the
 * console message singleton.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Yukarinette.Data;
using Yukarinette.Panel.Component;
using Yukarinette.VWindow;

namespace Yukarinette.Panel
{
    /// <summary>
    /// SpeechPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class SpeechPanel : UserControl, IPanelInterface
    {
        #region フィールド

        /// <summary>
        /// Both sub-panels live as long as the page does, so their state survives swaps back and
        /// forth.
        /// </summary>
        SpeechSettingPanel mSettingPanel;
        SpeechingPanel mSpeechPanel;

        #endregion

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
                return "音声認識";
            }
        }
        #endregion

        #region Constractor
        public SpeechPanel(VMainWindow owner)
        {
            YukarinetteLogger.Instance.Debug("start.");

            this.InitializeComponent();

            this.Owner = owner;

            this.mSettingPanel = new SpeechSettingPanel(owner);
            this.mSpeechPanel = new SpeechingPanel(owner);

            // The handler is attached before the first SetPanel, and the settings panel is shown
            // first whatever the flag's current value.
            FlagManager.Instance.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(FlagManager_PropertyChanged);
            YukarinetteConsoleMessage.Instance.Initialize(this.MessageTextBox);
            SetPanel(this.mSettingPanel);
            CreatePluginList();

            YukarinetteLogger.Instance.Debug("end.");
        }

        void FlagManager_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The swap is queued onto the UI thread, so the event can be raised from any thread.
            // The flag is read when the queued action runs, so it reflects the latest value and
            // not the value at notification time.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Changes to any other FlagManager property are ignored.
                if ("IsSpeech" == e.PropertyName)
                {
                    if (FlagManager.Instance.IsSpeech)
                    {
                        SetPanel(this.mSpeechPanel);
                    }
                    else
                    {
                        SetPanel(this.mSettingPanel);
                    }
                }
            }));
        }

        #endregion

        #region IPanelInterface の実装
        public void Loading(object sender)
        {
            YukarinetteLogger.Instance.Debug("start.");

            YukarinetteLogger.Instance.Debug("end.");
        }
        #endregion

        #region IPanelInterface の実装
        public void Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");

            YukarinetteLogger.Instance.Debug("end.");
        }
        #endregion

        #region Other Method
        private void SetPanel(IPanelInterface panel)
        {
            YukarinetteLogger.Instance.Debug("start.");

            // The first child is cast to IPanelInterface, so MainGrid is expected to hold only a
            // panel added here. An empty grid, as on the first call, skips the Closing step.
            if (0 < this.MainGrid.Children.Count)
            {
                var c = (IPanelInterface)this.MainGrid.Children[0];
                var args = new System.ComponentModel.CancelEventArgs();
                c.Closing(this, args);
                // A cancelled Closing keeps the current panel in place and skips the new panel's
                // Loading entirely.
                if (args.Cancel)
                {
                    YukarinetteLogger.Instance.Debug("end.");
                    return;
                }

                this.MainGrid.Children.Clear();
            }

            // Loading receives null as its sender. Passing the panel already shown still runs its
            // Closing and Loading and removes and re-adds it.
            panel.Loading(null);
            this.MainGrid.Children.Add(panel as UserControl);

            YukarinetteLogger.Instance.Debug("end.");
        }

        private void CreatePluginList()
        {
            YukarinetteLogger.Instance.Debug("start.");

            this.PluginList.Children.Clear();

            foreach (PluginData literal in PluginManager.Instance.Plugins)
            {
                // Each radio button is built from its PluginData, and the list is filled once,
                // from the constructor.
                PluginRadioButton item = new PluginRadioButton(literal);
                this.PluginList.Children.Add(item);
                continue;
            }

            YukarinetteLogger.Instance.Debug("end.");
        }
        #endregion
    }
}
