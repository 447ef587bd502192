/*
 * Help panel for the credits screen, used through IPanelInterface. The constructor chooses the
 * main image from the app variant that Common reports, picking at random among three images for
 * one variant. Title returns an empty string, and Loading and Closing do nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.ComponentModel;

namespace Yukarinette.Panel.Component.Help
{
    /// <summary>
    /// CreditsPanelHelp.xaml の相互作用ロジック
    /// </summary>
    public partial class CreditsPanelHelp : UserControl, IPanelInterface
    {
        public CreditsPanelHelp()
        {
            InitializeComponent();

            // The variant checks run in order and the first match wins; if none match, MainImage
            // keeps the source set in XAML.
            if (Common.IsGynoid())
            {
                Random r = new Random();
                // Next(3) returns 0, 1 or 2, so exactly one of the three image branches below
                // runs.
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
            }
            else if (Common.IsTsuina())
            {
                MainImage.Source = new BitmapImage(new Uri("pack://application:,,,/Resource/pyukari_tui.png", UriKind.RelativeOrAbsolute));
            }
            else if (Common.IsZunda())
            {
                MainImage.Source = new BitmapImage(new Uri("pack://application:,,,/Resource/pyukari_zun.png", UriKind.RelativeOrAbsolute));
            }
        }


        /// <summary>
        /// タイトル
        /// </summary>
        public string Title
        {
            get
            {
                // The empty title applies whatever the variant is.
                return "";
            }
        }

        public void Loading(object sender)
        {

        }

        public void Closing(object sender, CancelEventArgs e)
        {

        }
    }
}
