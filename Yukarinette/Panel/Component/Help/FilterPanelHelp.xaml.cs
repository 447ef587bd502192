/*
 * Help panel for the filter screen, used through IPanelInterface. The constructor sets the main
 * image and the texts of the plugin-filter and advanced-filter blocks for the app variant that
 * Common reports. One variant gets a random pick among three images. Title returns an empty
 * string, and Loading and Closing do nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.ComponentModel;

namespace Yukarinette.Panel.Component.Help
{
    /// <summary>
    /// FilterPanelHelp.xaml の相互作用ロジック
    /// </summary>
    public partial class FilterPanelHelp : UserControl, IPanelInterface
    {
        public FilterPanelHelp()
        {
            InitializeComponent();

            // Checks run in order and the first match wins; if none match, the image and both text
            // blocks keep their XAML content.
            if (Common.IsGynoid())
            {
                Random r = new Random();
                // Next(3) yields 0, 1 or 2, so exactly one of the three image branches below runs.
                int n = r.Next(3);

                if (n == 0)
                {
                    MainImage.Source = new BitmapImage(new Uri("pack://application:,,,/Resource/pyukari_flower.png", UriKind.RelativeOrAbsolute));
                }
                if (n == 1)
                {
                    MainImage.Source = new BitmapImage(new Uri("pack://application:,,,/Resource/pyukari_hime.png", UriKind.RelativeOrAbsolute));
                }
                if (n == 2)
                {
                    MainImage.Source = new BitmapImage(new Uri("pack://application:,,,/Resource/pyukari_mikoto.png", UriKind.RelativeOrAbsolute));
                }

                // Both texts are set inside each branch, so a variant branch always replaces the
                // two descriptions together.
                PluginFilterTextBlock.Text = "梅花ねっとのプラグイン機能を用いたフィルターとなります。";
                AdvancedFilterTextBlock.Text = "上級者向けのフィルターとなります。詳しくは梅花ねっと配布元でダウンロードできる";
            }
            else if (Common.IsTsuina())
            {
                MainImage.Source = new BitmapImage(new Uri("pack://application:,,,/Resource/pyukari_tui.png", UriKind.RelativeOrAbsolute));

                PluginFilterTextBlock.Text = "ついなちゃんねっとのプラグイン機能を用いたフィルターとなります。";
                AdvancedFilterTextBlock.Text = "上級者向けのフィルターとなります。詳しくはついなちゃんねっと配布元でダウンロードできる";

            }
            else if (Common.IsZunda())
            {
                MainImage.Source = new BitmapImage(new Uri("pack://application:,,,/Resource/pyukari_zun.png", UriKind.RelativeOrAbsolute));

                PluginFilterTextBlock.Text = "ずんだねっとのプラグイン機能を用いたフィルターとなります。";
                AdvancedFilterTextBlock.Text = "上級者向けのフィルターとなります。詳しくはずんだねっと配布元でダウンロードできる";

            }
        }

        /// <summary>
        /// タイトル
        /// </summary>
        public string Title
        {
            get
            {
                // The empty title is returned for every variant.
                return "";
            }
        }

        /// <summary>
        /// Loading has nothing to prepare.
        /// </summary>
        public void Loading(object sender)
        {

        }

        public void Closing(object sender, CancelEventArgs e)
        {

        }
    }
}
