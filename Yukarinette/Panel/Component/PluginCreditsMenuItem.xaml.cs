/*
 * A radio-button menu entry on the credits screen for one plug-in, bound to that plug-in and
 * showing its icon.
 */
using System.Windows.Controls;
using Yukarinette.Data;

namespace Yukarinette.Panel.Component
{
    /// <summary>
    /// クレジット画面のプラグイン1つ分のメニュー
    /// </summary>
    public partial class PluginCreditsMenuItem : RadioButton
    {
        /// <summary>プラグイン</summary>
        public PluginData Plugin { get; private set; }

        public PluginCreditsMenuItem(PluginData plugin)
        {
            InitializeComponent();

            Plugin = plugin;
            DataContext = plugin;
            // The icon is assigned in code rather than through the DataContext binding.
            PluginImage.ImageSource = plugin.Icon;
        }
    }
}
