/*
 * Checkbox-style selector for one plugin. The constructor sets the plugin as the DataContext of
 * the control itself and of its execute, visible and settings menus, and fills in the icon and
 * name. The settings menu calls PluginData.Setting, and a YukarinetteException from it is logged
 * and shown on the console.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Yukarinette.Data;

namespace Yukarinette.Panel.Component
{
    /// <summary>
    /// PluginRadioButton.xaml の相互作用ロジック
    /// </summary>
    public partial class PluginRadioButton : CheckBox
    {
        private PluginData mPlugin;

        public PluginRadioButton(PluginData plugin)
        {
            YukarinetteLogger.Instance.Debug("start.");

            InitializeComponent();

            mPlugin = plugin;
            PluginExecuteMenu.DataContext = plugin;
            PluginVisibleMenu.DataContext = plugin;
            PluginSettingMenu.DataContext = plugin;
            // Sets the plugin on the checkbox itself, so bindings declared on the control resolve
            // against it as well as its menus.
            this.DataContext = plugin;
            PluginImage.ImageSource = plugin.Icon;
            PluginName.Text = plugin.Name;

            YukarinetteLogger.Instance.Debug("end.");
        }

        private void PluginSetting_Click(object sender, RoutedEventArgs e)
        {
            YukarinetteLogger.Instance.Debug("start.");

            try
            {
                // Only YukarinetteException is caught; other exceptions leave the handler.
                mPlugin.Setting();
            }
            catch (YukarinetteException excep)
            {
                YukarinetteLogger.Instance.Error(excep);
                YukarinetteConsoleMessage.Instance.WriteMessage(excep);
            }
            YukarinetteLogger.Instance.Debug("end.");
        }
    }
}
