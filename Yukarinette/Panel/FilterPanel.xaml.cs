/*
 * Manages the filter settings screen. FilterList holds one FilterListItem per live filter from
 * ConfigManager, and MainGrid shows one panel at a time: help, the regular filter settings panel
 * or the plugin filter settings panel. Checking a list item goes through FilterMenuItem_Checked
 * and SetPanel, which closes the current panel and loads the matching settings panel with the
 * FilterData. The reorder, import, export and delete handlers change both the on-screen list and
 * ConfigManager, so the two keep the same order and contents. IsShowing is set by Loading and
 * cleared by Closing, and item selection does nothing while it is false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Yukarinette.Data;
using Yukarinette.Panel.Component;
using Yukarinette.VWindow;
using System.Xml;
using System.Xml.Serialization;
using System.Timers;
using Yukarinette.Panel.Component.Help;

namespace Yukarinette.Panel
{
    /// <summary>
    /// FilterPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class FilterPanel : UserControl, IPanelInterface
    {
        /// <summary>
        /// Stored from the constructor argument; nothing else in this class reads it.
        /// </summary>
        private VMainWindow Owner { get; set; }

        // フィルター設定
        private FilterSettingPanel _FilterSettingPanel;
        // フィルター 画像PNG動画プラグイン設定
        private FilterPluginSettingPanel _FilterPluginSettingPanel;
        // フィルター ヘルプ
        private FilterPanelHelp _FilterPanelHelp;

        // 表示状態
        private bool IsShowing;


        public FilterPanel(VMainWindow owner)
        {
            InitializeComponent();

            this.Owner = owner;
            this.IsShowing = false;
            _FilterSettingPanel = new FilterSettingPanel();
            // The settings panel's delete, export and import buttons share the list item handlers,
            // which tell the two apart because sender is a Button rather than a MenuItem.
            _FilterSettingPanel.FilterDeleteBtn.Click += FilterDeleteMenu_Click;
            _FilterSettingPanel.ExportBtn.Click += FilterExportMenu_Click;
            _FilterSettingPanel.InportBtn.Click += FilterInportMenu_Click;
            _FilterPluginSettingPanel = new FilterPluginSettingPanel();
            _FilterPanelHelp = new FilterPanelHelp();
            // The list is filled before the help panel is shown; MainGrid is empty, so no Closing
            // call happens.
            CreateFilterList();
            SetPanel(this._FilterPanelHelp);

            // Picks one of three button styles by the first Common check that passes. If none
            // passes, the style from the markup stays.
            if (Common.IsGynoid())
            {
                this.NewFilterAddButton.Style = (Style)System.Windows.Application.Current.FindResource("AppButton_Gai");
            }
            else if (Common.IsTsuina())
            {
                this.NewFilterAddButton.Style = (Style)System.Windows.Application.Current.FindResource("AppButton_Tui");
            }
            else if (Common.IsZunda())
            {
                this.NewFilterAddButton.Style = (Style)System.Windows.Application.Current.FindResource("AppButton_Zun");
            }
        }

        public string Title
        {
            get { return "フィルター設定"; }
        }

        public void Loading(object sender)
        {
            YukarinetteLogger.Instance.Debug("start.");
            this.IsShowing = true;
            YukarinetteLogger.Instance.Debug("end.");
        }

        public void Closing(object sender, CancelEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");
            this.IsShowing = false;
            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// フィルター一覧の作成
        /// </summary>
        private void CreateFilterList()
        {
            // Builds items in the order of ConfigManager's filter list, which keeps list indexes
            // and config positions aligned for the reorder handlers.
            foreach (var filter in ConfigManager.Instance.Data.Filters)
            {
                // 意図しない値が混入した場合のため生存チェックを行う
                if (filter.IsAlive == false)
                {
                    // Filters with IsAlive false get no list item but stay in the config data.
                    continue;
                }
                CreateFilterItem(filter);
            }
        }

        /// <summary>
        /// フィルター一覧リスト初期化
        /// </summary>
        /// <param name="filter"></param>
        private FilterListItem CreateFilterItem(FilterData filter)
        {
            // The FilterData becomes the item's DataContext, which every handler below reads to
            // find the filter behind a clicked item.
            var menu = new FilterListItem();
            menu.DataContext = filter;
            menu.FilterInportMenuItem.Click += FilterInportMenu_Click;
            menu.FilterExportMenuItem.Click += FilterExportMenu_Click;
            menu.FilterDeleteMenuItem.Click += FilterDeleteMenu_Click;
            menu.FilterUpButton.Click += FilterUpButton_Click;
            menu.FilterDownButton.Click += FilterDownButton_Click;
            menu.Checked += FilterMenuItem_Checked;
            menu.DragOver += FilterListItem_DragOver;
            // Plugin-type filters get SetPluginItem, and FilterMenuItem_Checked opens the plugin
            // settings panel for them instead of the regular one.
            if (filter.Type == FilterData.FilterType.PLUGIN)
            {
                menu.SetPluginItem();
            }
            // New items go to the end, matching a filter appended to the config list.
            FilterList.Children.Add(menu);

            // Returned so NewFilterAddButton_Click can check the new item.
            return menu;
        }

        /// <summary>
        /// フィルタ一覧DragDrop処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FilterListItem_DragOver(object sender, System.Windows.DragEventArgs e)
        {
            // The list is reordered live while dragging: each DragOver moves the dragged item to
            // the position of the item under the pointer.
            e.Handled = true;

            var filterItem = e.Data.GetData(typeof(FilterListItem)) as FilterListItem;

            if (filterItem == null)
            {
                // Data that is not a FilterListItem is refused, and the cursor shows no drop.
                e.Effects = DragDropEffects.None;
                return;
            }
            var overNode = (FilterListItem)sender;

            if (overNode == filterItem)
            {
                // Hovering over the dragged item itself leaves the order unchanged.
                return;
            }

            // The index is taken before removal. With [A,B,C], dragging A over C gives pos 2, and
            // removing then inserting yields [B,C,A]; dragging C over A gives pos 0, which yields
            // [C,A,B].
            var pos = this.FilterList.Children.IndexOf(overNode);
            this.FilterList.Children.Remove(filterItem);
            this.FilterList.Children.Insert(pos, filterItem);

            // Moves the filter to the same index in the config list, so saved order follows the
            // list on screen.
            ConfigManager.Instance.MoveFilter((FilterData)filterItem.DataContext, pos);
        }

        /// <summary>
        /// ラジオボタンチェック処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FilterMenuItem_Checked(object sender, RoutedEventArgs e)
        {
            // Selections made while this panel is not on screen do nothing, so no settings panel
            // is loaded then.
            if (!this.IsShowing) return;

            YukarinetteLogger.Instance.Debug("start.");

            var filter = (FilterData)((FilterListItem)sender).DataContext;
            if (filter.Type == FilterData.FilterType.PLUGIN)
            {
                // The plugin settings panel receives the whole FilterData; its Loading reads the
                // plugin and the plugin's user data from it.
                this.SetPanel(_FilterPluginSettingPanel, filter);
            }
            else
            {
                this.SetPanel(_FilterSettingPanel, filter);
            }

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// 設定パネルを設定する
        /// </summary>
        /// <param name="panel">設定先画面</param>
        private void SetPanel(IPanelInterface panel, object sender = null)
        {
            // Same swap rule as elsewhere: the current panel gets Closing and can cancel,
            // otherwise the grid is cleared and the new panel is loaded, then added.
            YukarinetteLogger.Instance.Debug("start.");
            if (0 < MainGrid.Children.Count)
            {
                IPanelInterface closePanel = (IPanelInterface)this.MainGrid.Children[0];

                // 設定パネルを閉じることを通知する
                var cancelEvent = new CancelEventArgs(false);
                closePanel.Closing(this, cancelEvent);

                // 閉じられないとき、ここで終了
                if (cancelEvent.Cancel)
                {
                    YukarinetteLogger.Instance.Debug("end.");
                    return;
                }

                MainGrid.Children.Clear();
            }

            // 設定パネルを開くことを通知する
            panel.Loading(sender);
            MainGrid.Children.Add((UserControl)panel);
            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// フィルター新規追加
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NewFilterAddButton_Click(object sender, RoutedEventArgs e)
        {
            // ConfigManager creates the filter data, and the new item is appended to the list.
            var filter = ConfigManager.Instance.CreateNewFilter();
            var newItem = this.CreateFilterItem(filter);
            // Checking the item raises Checked, which opens its settings panel while this panel is
            // shown.
            newItem.IsChecked = true;
        }

        /// <summary>
        /// フィルター 位置操作上昇 ボタンが押下された時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FilterUpButton_Click(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is the FilterListItem that contains it, and that item's
            // DataContext is the filter.
            var filterItem = (FilterListItem)((Button)sender).DataContext;
            var filterData = (FilterData)filterItem.DataContext;

            // The list is changed only when ConfigManager reports it moved the filter, which keeps
            // both orders the same.
            if (ConfigManager.Instance.MoveUpFilter(filterData))
            {
                var itemIdx = this.FilterList.Children.IndexOf(filterItem);

                // 先頭ならば、終了
                if (0 == itemIdx) return;

                this.FilterList.Children.Remove(filterItem);
                // Example: an item at index 2 is removed and reinserted at 1, swapping it with the
                // item above.
                this.FilterList.Children.Insert(itemIdx - 1, filterItem);
            }
        }

        /// <summary>
        /// フィルター 位置操作下降 ボタンが押下された時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FilterDownButton_Click(object sender, RoutedEventArgs e)
        {
            var filterItem = (FilterListItem)((Button)sender).DataContext;
            var filterData = (FilterData)filterItem.DataContext;

            if (ConfigManager.Instance.MoveDownFilter(filterData))
            {
                var itemIdx = this.FilterList.Children.IndexOf(filterItem);

                // Stops when the item is already last.
                if (itemIdx == (FilterList.Children.Count - 1)) return;

                this.FilterList.Children.Remove(filterItem);
                // Removal shifts later items down by one, so inserting at itemIdx + 1 puts the
                // item after its old next neighbour.
                this.FilterList.Children.Insert(itemIdx + 1, filterItem);
            }
        }

        /// <summary>
        /// インポートメニュー押下時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FilterInportMenu_Click(object sender, RoutedEventArgs e)
        {
            // The import goes ahead only when the confirmation dialog returns true.
            if (!YukarinetteMessageDialog.Instance.Show("PluginImportFlag", YukarinetteMessageDialogButtonType.CANCEL, "インポート確認", "現在のフィルターがインポートしたフィルターで上書きされます。\n※外部プログラムフィルターの設定は上書きされません\n\n実行してよろしいですか。"))
            {
                return;
            }

            // リストボタンかそうでないかで対応を分ける
            if (sender is MenuItem)
            {
                // From a list item's context menu, the MenuItem's DataContext is the
                // FilterListItem and that item's DataContext is the filter.
                var filterItem = (FilterListItem)((MenuItem)sender).DataContext;
                var data = (FilterData)filterItem.DataContext;

                var dialog = new System.Windows.Forms.OpenFileDialog();
                dialog.FileName = "filter.xml";
                dialog.Filter = "ゆかりねっとフィルター(.xml)|*.xml";
                dialog.Title = "ゆかりねっとフィルターファイルを選択してください";

                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    try
                    {
                        using (FileStream fs = new FileStream(dialog.FileName, FileMode.Open))
                        using (StreamReader sr = new StreamReader(fs, Encoding.UTF8))
                        {
                            // ゆかりねっとが保持すべき値を待避
                            FilterData tmpData = new FilterData();
                            // Keeps a copy of the current values so the three program settings can
                            // be put back after the overwrite.
                            tmpData.Copy(data);
                            // 読み込んだ値の上書き
                            XmlSerializer serializer = new XmlSerializer(typeof(FilterData));
                            // DTD processing is prohibited and no XmlResolver is set, so the file
                            // cannot pull in DTDs or external resources. Copy writes into the
                            // existing FilterData, so the list item and config keep the same
                            // object.
                            data.Copy((FilterData)serializer.Deserialize(XmlReader.Create(sr, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null })));
                            // 影響が出て欲しくない部分の回復
                            data.CurrentDirectory = tmpData.CurrentDirectory;
                            data.ProgramPath = tmpData.ProgramPath;
                            // The program path, arguments and working directory always keep their
                            // local values, whatever the file contains.
                            data.ProgramArgs = tmpData.ProgramArgs;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure in opening, reading or deserializing is shown in an error
                        // dialog, and the steps after the catch still run.
                        YukarinetteMessageDialog.Instance.Show(YukarinetteMessageDialogKindType.ERROR, "フィルター保存失敗", "フィルターの削除に失敗しました。\n\n" + ex.Message);
                    }
                }

                // 選択時であれば、画面をリセットする
                if ((bool)filterItem.IsChecked)
                {
                    this._FilterSettingPanel.PanelRefresh();
                }
                else
                {
                    filterItem.IsChecked = true;
                }
            }
            else if (sender is Button)
            {
                // 選択時なので、表示中のフィルターデータを取得
                FilterData data = (FilterData)this._FilterSettingPanel.DataContext;

                var dialog = new System.Windows.Forms.OpenFileDialog();
                dialog.FileName = "filter.xml";
                dialog.Filter = "ゆかりねっとフィルター(.xml)|*.xml";
                dialog.Title = "ゆかりねっとフィルターファイルを選択してください";

                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    try
                    {
                        using (FileStream fs = new FileStream(dialog.FileName, FileMode.Open))
                        using (StreamReader sr = new StreamReader(fs, Encoding.UTF8))
                        {
                            // ゆかりねっとが保持すべき値を待避
                            FilterData tmpData = new FilterData();
                            tmpData.Copy(data);
                            // 読み込んだ値の上書き
                            XmlSerializer serializer = new XmlSerializer(typeof(FilterData));
                            data.Copy((FilterData)serializer.Deserialize(XmlReader.Create(sr, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null })));
                            // 影響が出て欲しくない部分の回復
                            data.CurrentDirectory = tmpData.CurrentDirectory;
                            data.ProgramPath = tmpData.ProgramPath;
                            data.ProgramArgs = tmpData.ProgramArgs;
                        }
                    }
                    catch (Exception ex)
                    {
                        YukarinetteMessageDialog.Instance.Show(YukarinetteMessageDialogKindType.ERROR, "フィルター保存失敗", "フィルターの削除に失敗しました。\n\n" + ex.Message);
                    }
                }

                // 画面をリセットする
                this._FilterSettingPanel.PanelRefresh();
            }
        }

        /// <summary>
        /// エクスポートメニュー押下時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FilterExportMenu_Click(object sender, RoutedEventArgs e)
        {
            // This notice runs before anything else and its result is not checked, so the export
            // always continues.
            YukarinetteMessageDialog.Instance.Show("FilterExportFlag", "エクスポート確認", "エクスポートでは次の設定は出力されません。\n・外部プログラムフィルターの設定\n・動画を流してかき消すの設定\nこれらはインポート先では初期値となります。\nフィルターファイルを渡す際は注意してください。");

            FilterData filterData;
            // リストボタンかそうでないかで対応を分ける
            if (sender is MenuItem)
            {
                var filterItem = (FilterListItem)((MenuItem)sender).DataContext;
                filterData = (FilterData)filterItem.DataContext;
            }
            else if (sender is Button)
            {
                filterData = (FilterData)this._FilterSettingPanel.DataContext;
            }
            else
            {
                // Any other sender leaves without exporting.
                return;
            }

            var dialog = new System.Windows.Forms.SaveFileDialog();
            dialog.FileName = "filter.xml";
            dialog.Filter = "ゆかりねっとフィルター(.xml)|*.xml";
            dialog.Title = "フィルターの出力先を選択してください";
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    // FileMode.Create replaces an existing file at the chosen path.
                    using (FileStream fs = new FileStream(dialog.FileName, FileMode.Create))
                    using (StreamWriter sw = new StreamWriter(fs, Encoding.UTF8))
                    {
                        FilterData outData = new FilterData();
                        outData.Copy(filterData);
                        outData.ProgramPath = "";
                        outData.ProgramArgs = "";
                        // The program path, arguments and working directory are written as empty
                        // strings.
                        outData.CurrentDirectory = "";
                        // 使用中のルールを書き換えないよう複製する
                        var rulesSerializer = new XmlSerializer(typeof(List<FilterUserData>));
                        var rulesText = new StringWriter();
                        rulesSerializer.Serialize(rulesText, filterData.FilterValueData);
                        // The XML round trip creates new FilterUserData objects, so resetting
                        // movie values below changes only the exported copy and not the rules in
                        // use.
                        outData.FilterValueData = (List<FilterUserData>)rulesSerializer.Deserialize(new StringReader(rulesText.ToString()));
                        // 動画関連の値を削除
                        foreach (FilterUserData userData in outData.FilterValueData)
                        {
                            userData.MoviePath = "";
                            userData.MovieTime = new TimeSpan(0);
                            userData.IsSpecifyMovie = false;
                            userData.MovieStartPos = new TimeSpan(0);
                            // Every rule is written with no movie path, zero times, IsSpecifyMovie
                            // off and TimeType MOVIE.
                            userData.TimeType = FilterUserData.MovieTimeType.MOVIE;
                        }

                        XmlSerializer serializer = new XmlSerializer(typeof(FilterData));
                        serializer.Serialize(sw, outData);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while writing or serializing is shown in an error dialog.
                    YukarinetteMessageDialog.Instance.Show(YukarinetteMessageDialogKindType.ERROR, "フィルター保存失敗", "フィルターの削除に失敗しました。\n\n" + ex.Message);
                }
            }
        }

        /// <summary>
        /// 削除ボタンが押下された時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FilterDeleteMenu_Click(object sender, RoutedEventArgs e)
        {
            // リストボタンかそうでないかで対応を分ける
            if (sender is MenuItem)
            {
                // メッセージ表示
                if (YukarinetteMessageDialog.Instance.Show("DeleteFilterSetFlag", YukarinetteMessageDialogButtonType.CANCEL, "フィルター削除確認", "選択したフィルターを削除してもよろしいですか。"))
                {
                    var filterItem = (FilterListItem)((MenuItem)sender).DataContext;
                    var filterData = (FilterData)filterItem.DataContext;
                    // Read before anything changes, to know whether this filter's settings panel
                    // is on screen.
                    var isChecked = filterItem.IsChecked;

                    // 削除しようとしているフィルターの画面表示中の場合、
                    // 画面表示をヘルプ画面にすり替える
                    if ((bool)isChecked)
                    {
                        // The help panel replaces the filter's settings panel first, so that panel
                        // gets Closing before its data is removed.
                        this.SetPanel(this._FilterPanelHelp);
                    }

                    // リストから削除
                    foreach (FilterListItem item in this.FilterList.Children)
                    {
                        // Equals compares the item's DataContext with the filter being deleted.
                        if (item.DataContext.Equals(filterData))
                        {
                            this.FilterList.Children.Remove(item);
                            // Stops at the first match, so the loop does not keep enumerating a
                            // collection it has just changed.
                            break;
                        }
                    }

                    // 設定情報削除
                    ConfigManager.Instance.Data.Filters.Remove(filterData);
                }
            }
            else if (sender is Button)
            {
                // メッセージ表示
                if (YukarinetteMessageDialog.Instance.Show("DeleteFilterSetFlag", YukarinetteMessageDialogButtonType.CANCEL, "フィルター削除確認", "フィルターを削除してもよろしいですか。"))
                {
                    // The button path deletes the filter currently shown in the settings panel, so
                    // help is always shown afterwards.
                    var filterData = (FilterData)this._FilterSettingPanel.DataContext;

                    // リストから削除
                    foreach (FilterListItem item in this.FilterList.Children)
                    {
                        if (item.DataContext.Equals(filterData))
                        {
                            this.FilterList.Children.Remove(item);
                            break;
                        }
                    }

                    this.SetPanel(this._FilterPanelHelp);

                    // 設定情報削除
                    ConfigManager.Instance.Data.Filters.Remove(filterData);
                }
            }
        }
    }
}
