/*
 * List row for one plugin. The constructor gives every menu and toggle control the same PluginData
 * as its DataContext and fills in the icon, name and version text. For a detected app variant it
 * hides the default execute and visible toggles, shows that variant's copies and restyles the
 * settings button. The settings click opens the plugin's own settings through PluginData.Setting;
 * a YukarinetteException from it is logged and shown on the console instead of escaping.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Yukarinette.Data;

namespace Yukarinette.Panel.Component
{
    /// <summary>
    /// PluginItem.xaml の相互作用ロジック
    /// </summary>
    public partial class PluginListItem : UserControl
    {
        /// <summary>
        /// Kept so the click handler can reach the plugin after the constructor returns.
        /// </summary>
        private PluginData mPlugin;


        public PluginListItem(PluginData plugin)
        {
            YukarinetteLogger.Instance.Debug("start.");

            InitializeComponent();
            mPlugin = plugin;

            // Each control gets the same plugin as DataContext, so bindings declared in XAML on
            // these controls resolve against it.
            PluginExecuteMenu.DataContext = plugin;
            PluginVisibleMenu.DataContext = plugin;
            PluginImage.ImageSource = plugin.Icon;
            PluginName.Text = plugin.Name;
            // For example, a version of 1.2.3 shows as "Version 1.2.3".
            PluginVersion.Text = "Version " + plugin.Version.ToString();
            PluginSetting.DataContext = plugin;
            PluginExecute.DataContext = plugin;
            PluginExecuteZun.DataContext = plugin;
            PluginExecuteTui.DataContext = plugin;
            PluginExecuteGai.DataContext = plugin;
            PluginVisibly.DataContext = plugin;
            PluginVisiblyZun.DataContext = plugin;
            PluginVisiblyTui.DataContext = plugin;
            PluginVisiblyGai.DataContext = plugin;

            // The first matching variant wins. Hidden keeps the default controls' layout space
            // reserved. If no variant matches, the default execute and visible controls stay as
            // declared.
            if (Common.IsGynoid())
            {
                PluginSetting.Style = (Style)Application.Current.FindResource("AppButton_Gai");
                PluginExecute.Visibility = Visibility.Hidden;
                PluginExecuteGai.Visibility = Visibility.Visible;
                PluginVisibly.Visibility = Visibility.Hidden;
                PluginVisiblyGai.Visibility = Visibility.Visible;
            }
            else if (Common.IsTsuina())
            {
                PluginSetting.Style = (Style)Application.Current.FindResource("AppButton_Tui");
                PluginExecute.Visibility = Visibility.Hidden;
                PluginExecuteTui.Visibility = Visibility.Visible;
                PluginVisibly.Visibility = Visibility.Hidden;
                PluginVisiblyTui.Visibility = Visibility.Visible;
            }
            else if (Common.IsZunda())
            {
                PluginSetting.Style = (Style)Application.Current.FindResource("AppButton_Zun");
                PluginExecute.Visibility = Visibility.Hidden;
                PluginExecuteZun.Visibility = Visibility.Visible;
                PluginVisibly.Visibility = Visibility.Hidden;
                PluginVisiblyZun.Visibility = Visibility.Visible;
            }
            YukarinetteLogger.Instance.Debug("end.");
        }


        private void PluginSetting_Click(object sender, RoutedEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");

            try
            {
                // Only YukarinetteException is caught here; any other exception propagates out of
                // the click handler.
                mPlugin.Setting();
            }
            catch (YukarinetteException excep)
            {
                // The error goes to both the log and the on-screen console message.
                YukarinetteLogger.Instance.Error(excep);
                YukarinetteConsoleMessage.Instance.WriteMessage(excep);
            }
            YukarinetteLogger.Instance.Debug("end.");
        }
    }


}
