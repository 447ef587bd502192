/*
 * Plugin settings page. It lists one PluginListItem per plugin known to PluginManager and offers
 * bulk switches that, after a Yes in a confirmation dialog, set the execute or visible flag on
 * every PluginData. The list is built only in the constructor, so the items reflect the plugin
 * collection as it stood then. The bulk switches change the PluginData objects in place and do not
 * rebuild the list. A stop button clears FlagManager's IsSpeech flag, which SpeechPanel watches.
 */
using System.Windows;
using System.Windows.Controls;
using Yukarinette.Data;
using Yukarinette.Panel.Component;
using Yukarinette.VWindow;

namespace Yukarinette.Panel
{
    /// <summary>
    /// PluginPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class PluginPanel : UserControl, IPanelInterface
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
                return "プラグイン設定";
            }
        }
        #endregion

        #region Constractor
        public PluginPanel(VMainWindow owner)
        {
            YukarinetteLogger.Instance.Debug("start.");

            this.InitializeComponent();

            this.Owner = owner;

            CreatePluginList();

            YukarinetteLogger.Instance.Debug("end.");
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
        /// <summary>
        /// Leaves e.Cancel untouched, so a host that checks it is never stopped from closing this
        /// page.
        /// </summary>
        public void Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");

            YukarinetteLogger.Instance.Debug("end.");
        }
        #endregion

        #region Other Method

        private void CreatePluginList()
        {
            YukarinetteLogger.Instance.Debug("start.");

            // Clearing first keeps a repeated call from adding duplicate items.
            this.PluginList.Children.Clear();

            foreach (PluginData literal in PluginManager.Instance.Plugins)
            {
                // Each item receives the PluginData object itself, so the items and the bulk
                // handlers below work on the same objects.
                PluginListItem item = new PluginListItem(literal);
                this.PluginList.Children.Add(item);
                continue;
            }

            YukarinetteLogger.Instance.Debug("end.");
        }

        #endregion

        #region Event
        private void AllExecuteOn_Click(object sender, RoutedEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");

            // Each bulk handler passes its own key string to Show. The flags change only when Show
            // returns true.
            if (YukarinetteMessageDialog.Instance.Show("AllExecuteOnFlag", YukarinetteMessageDialogButtonType.YESNO, "全て有効確認", "すべてのプラグインを有効にします。\n本当によろしいでしょうか？"))
            {
                YukarinetteLogger.Instance.Info("all plugin execute.");
                foreach (PluginData literal in PluginManager.Instance.Plugins)
                {
                    // Sets the flag on every plugin, including ones already enabled; with no
                    // plugins, the loop does nothing.
                    literal.IsExecute = true;
                    continue;
                }
            }

            YukarinetteLogger.Instance.Debug("end.");
        }

        private void AllExecuteOff_Click(object sender, RoutedEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");

            if (YukarinetteMessageDialog.Instance.Show("AllExecuteOffFlag", YukarinetteMessageDialogButtonType.YESNO, "全て無効確認", "すべてのプラグインを無効にします。\n本当によろしいでしょうか？"))
            {
                YukarinetteLogger.Instance.Info("all plugin not execute.");
                foreach (PluginData literal in PluginManager.Instance.Plugins)
                {
                    literal.IsExecute = false;
                    continue;
                }
            }

            YukarinetteLogger.Instance.Debug("end.");
        }

        private void AllVisiblyOn_Click(object sender, RoutedEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");

            if (YukarinetteMessageDialog.Instance.Show("AllVisiblyOnFlag", YukarinetteMessageDialogButtonType.YESNO, "全て表示確認", "すべてのプラグインをアプリ上で表示します。\n本当によろしいでしょうか？"))
            {
                YukarinetteLogger.Instance.Info("all plugin visible.");
                foreach (PluginData literal in PluginManager.Instance.Plugins)
                {
                    // Visibility and execution are separate flags; the two visibility handlers
                    // touch only IsVisibly.
                    literal.IsVisibly = true;
                    continue;
                }
            }

            YukarinetteLogger.Instance.Debug("end.");
        }

        private void AllVisiblyOff_Click(object sender, RoutedEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");

            if (YukarinetteMessageDialog.Instance.Show("AllVisiblyOffFlag", YukarinetteMessageDialogButtonType.YESNO, "全て非表示確認", "すべてのプラグインをアプリ上で非表示にします。\n本当によろしいでしょうか？"))
            {
                YukarinetteLogger.Instance.Info("all plugin invisible.");
                foreach (PluginData literal in PluginManager.Instance.Plugins)
                {
                    literal.IsVisibly = false;
                    continue;
                }
            }

            YukarinetteLogger.Instance.Debug("end.");
        }
        #endregion

        private void SpeechStop_Click(object sender, RoutedEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");

            YukarinetteLogger.Instance.Info("speech stop.");
            // Asks no confirmation and only clears the flag. SpeechPanel listens for IsSpeech
            // changes and shows its settings panel when the flag reads false.
            FlagManager.Instance.IsSpeech = false;

            YukarinetteLogger.Instance.Debug("end.");
        }
    }
}
