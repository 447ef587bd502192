/*
 * Hosts the credits screen. A list of plugin menu items, built from PluginManager, sits beside
 * MainGrid, which holds one child panel at a time: help, simple credits or a plugin's detail
 * credits. Every swap goes through SetPanel, which asks the current child to close, lets that
 * child cancel, and then loads and shows the next one. mSelectedMenu holds the checked plugin menu
 * item while a plugin's detail page is shown and is null otherwise. Loading, Closing and
 * ShowBackCreditsDetailPanel use it to redisplay that plugin's detail page.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Yukarinette.Data;
using Yukarinette.VWindow;
using Yukarinette.Panel.Component;
using Yukarinette.Panel.Component.Help;

namespace Yukarinette.Panel
{
    /// <summary>
    /// CreditsPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class CreditsPanel : UserControl, IPanelInterface
    {
         /// <summary>
         /// Kept here and also handed to the simple and detail child panels in the constructor.
         /// </summary>
         private VMainWindow Owner { get; set; }

        // 感謝の声 シンプル版
        private CreditsSimplePanel mCreditsSimplePanel;
        // 感謝の声 詳細 キャラクター版
        private CreditsDetailPanel mCreditsDetailPanel;
        // ヘルプ
        private CreditsPanelHelp _HelpPanel;

        // 現在選択中のメニュー
        private PluginCreditsMenuItem mSelectedMenu;

        public CreditsPanel(VMainWindow owner)
        {
            YukarinetteLogger.Instance.Debug("start.");
            InitializeComponent();

            Owner = owner;
            this.mCreditsSimplePanel = new CreditsSimplePanel(owner);
            // The detail panel is given this instance as well as the owner.
            this.mCreditsDetailPanel = new CreditsDetailPanel(owner, this);
            this._HelpPanel = new CreditsPanelHelp();
            this.mSelectedMenu = null;

            // The menu is built before the first SetPanel call, so Loading can find the plugin
            // items.
            CreatePluginList();

            // MainGrid is still empty here, so SetPanel skips the Closing step and only loads and
            // shows the help panel.
            SetPanel(this._HelpPanel);
            YukarinetteLogger.Instance.Debug("end.");
        }
        public void Loading(object sender)
        {
            YukarinetteLogger.Instance.Debug("start.");

            // For a PluginData, checking its menu item raises Checked, and PluginMenuItem_Checked
            // then shows the detail page and sets mSelectedMenu. If no item matches, nothing
            // changes.
            if (sender is PluginData)
            {
                // プラグインの感謝の声
                PluginData plugin = (PluginData)sender;

                // Every child is added by CreatePluginList as a PluginCreditsMenuItem, which the
                // casts below rely on; == compares object references.
                foreach (var menuItem in this.PluginList.Children)
                {
                    if (((PluginCreditsMenuItem)menuItem).DataContext == plugin)
                    {
                        ((PluginCreditsMenuItem)menuItem).IsChecked = true;
                        return;
                    }
                }
            }
            else if (null != mSelectedMenu)
            {
                // その他の設定から、戻ってきたとき
                // ※ 表示しているのがプラグイン詳細メニュー時
                SetPanel(this.mCreditsDetailPanel, mSelectedMenu.Plugin.DetailCreditsCharacter);
            }

            YukarinetteLogger.Instance.Debug("end.");
        }

        public void Closing(object sender, CancelEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");

            // NOTE: 他のメニューに移動する際、その他の設定のパネル変更に伴うため、
            // 本来ボタン状態はNGのものだが、無理やりにでも変更する
            if (null != mSelectedMenu)
            {
                // Reloads the selected plugin's detail page on the way out. e.Cancel is never set,
                // so this panel never blocks being closed.
                SetPanel(this.mCreditsDetailPanel, mSelectedMenu.Plugin.DetailCreditsCharacter);
            }

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// 左ペインの表示パネルを変更する
        /// </summary>
        /// <param name="panel">変更先のパネル</param>
        private void SetPanel(IPanelInterface panel)
        {
            // Passes null as the Loading argument, so the target panel opens without plugin data.
            SetPanel(panel, null);
        }

        /// <summary>
        /// 左ペインの表示パネルを変更する
        /// </summary>
        /// <param name="panel">変更先のパネル</param>
        private void SetPanel(IPanelInterface panel, Object sender)
        {
            YukarinetteLogger.Instance.Debug("start.");
            // The grid holds at most one panel, because each successful swap clears it before
            // adding the next, so index 0 is the panel on screen.
            if (0 < MainGrid.Children.Count)
            {
                IPanelInterface closePanel = (IPanelInterface)this.MainGrid.Children[0];

                // 左ペインの表示パネルを閉じることを通知する
                var cancelEvent = new CancelEventArgs(false);
                // The outgoing panel can set Cancel on this event to refuse the swap.
                closePanel.Closing(this, cancelEvent);

                // 閉じられないとき、ここで終了
                if (cancelEvent.Cancel)
                {
                    YukarinetteLogger.Instance.Debug("end.");
                    // The new panel is neither loaded nor added, and the current one stays on
                    // screen.
                    return;
                }

                MainGrid.Children.Clear();
            }

            // 左ペインの表示パネルを開くことを通知する
            panel.Loading(sender);
            MainGrid.Children.Add((UserControl)panel);
            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// プラグインメニューを作成する。
        /// </summary>
        private void CreatePluginList()
        {
            YukarinetteLogger.Instance.Debug("start.");

            // Clearing first keeps a rebuild from adding duplicate items.
            this.PluginList.Children.Clear();
            foreach (var plugin in PluginManager.Instance.Plugins)
            {
                // Lets Plugin_PropertyChanged go back to help when the plugin on screen is hidden.
                plugin.PropertyChanged += Plugin_PropertyChanged;
                var menu = new PluginCreditsMenuItem(plugin);
                // A shared GroupName makes the items one radio group, so checking one unchecks the
                // previous one.
                menu.GroupName = "PluginMenu";
                menu.Checked += PluginMenuItem_Checked;
                this.PluginList.Children.Add(menu);
            }

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// シンプル感謝の声へ遷移する
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">関連するイベントデータ</param>
        private void SimpleCreditsRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");
            SetPanel(this.mCreditsSimplePanel);
            // No plugin page is shown now, so the selection is cleared.
            this.mSelectedMenu = null;
            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// プラグイン選択メニューへ遷移する
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">関連するイベントデータ</param>
        private void DetailCreditsRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");
            SetPanel(this.mCreditsDetailPanel, null);
            this.mSelectedMenu = null;
            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// プラグイン設定へ遷移する
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">関連するイベントデータ</param>
        private void PluginMenuItem_Checked(object sender, RoutedEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");

            var menuItem = ((PluginCreditsMenuItem)sender);
            SetPanel(this.mCreditsDetailPanel, menuItem.Plugin.DetailCreditsCharacter);
            this.mSelectedMenu = menuItem;

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// 感謝の声（詳細）画面へ遷移する
        /// </summary>
        public void ShowBackCreditsDetailPanel()
        {
            // プラグイン設定選択時以外に呼ばれてはいけない
            if (null == this.mSelectedMenu)
            {
                // Throws InvalidOperationException when no plugin menu item is selected, since
                // there is no plugin whose page could be shown.
                throw new InvalidOperationException();
            }

            SetPanel(this.mCreditsDetailPanel, mSelectedMenu.Plugin.DetailCreditsCharacter);
        }

        /// <summary>
        /// プラグイン情報更新時の処理
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">関連するイベントデータ</param>
        void Plugin_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only when IsVisibly changed, a plugin item is selected, the event comes from
            // that item's plugin, and the plugin is now hidden.
            if ("IsVisibly" == e.PropertyName
                && null != mSelectedMenu
                && sender.Equals(mSelectedMenu.Plugin)
                && !mSelectedMenu.Plugin.IsVisibly)
            {
                // 表示しているプラグインの表示設定をOFFにしたとき
                // ヘルプ画面に戻る
                this.Dispatcher.Invoke(new Action(delegate
                {
                    SetPanel(this._HelpPanel);

                    // Unchecking raises no Checked event, so the selection has to be cleared here
                    // by hand.
                    this.mSelectedMenu.IsChecked = false;
                    this.mSelectedMenu = null;
                }));
            }
        }
    }
}
