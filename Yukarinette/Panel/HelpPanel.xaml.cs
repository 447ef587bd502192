using System;
using System.ComponentModel;
using System.Diagnostics;

using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Controls;

using Yukarinette.VWindow;

namespace Yukarinette.Panel
{
	/// <summary>
	/// HelpPanel.xaml の相互作用ロジック
	/// </summary>
	public partial class HelpPanel : UserControl, IPanelInterface
	{
		// parent window
		VMainWindow Owner { get; set; }

		// Constructor
		public HelpPanel(VMainWindow owner)
		{
			YukarinetteLogger.Instance.Debug("start.");

			this.InitializeComponent();

			this.Owner = owner;
			this.TitleTextBlock.Text = Common.AppTitle;
			this.VersioｎTextBlock.Text = "バージョン " + Common.AppVersion;
			this.CopylightTextBlock.Text = Common.AppCopylight;
			// The notice is an HTML string from the application resources, rendered directly
			// without loading any file or URL.
			this.OssWebBrowser.NavigateToString(Yukarinette.Properties.Resources.OSS);

			// Each edition branch swaps in its own logo and replaces the default special-thanks
			// panel with its edition-specific one; with no match the defaults from XAML stay.
			if (Common.IsGynoid())
			{
				this.LogoImage.Source = new BitmapImage(new Uri("pack://application:,,,/Resource/logo_gai.png"));
				this.SpecialThanksPanel.Visibility = System.Windows.Visibility.Collapsed;
				this.SpecialThanksGaiPanel.Visibility = System.Windows.Visibility.Visible;
			}
			else if (Common.IsTsuina())
			{
				this.LogoImage.Source = new BitmapImage(new Uri("pack://application:,,,/Resource/logo_tui.png"));
				this.SpecialThanksPanel.Visibility = System.Windows.Visibility.Collapsed;
				this.SpecialThanksTuiPanel.Visibility = System.Windows.Visibility.Visible;
			}
			else if (Common.IsZunda())
			{
				this.LogoImage.Source = new BitmapImage(new Uri("pack://application:,,,/Resource/logo_zun.png"));
				this.SpecialThanksPanel.Visibility = System.Windows.Visibility.Collapsed;
				this.SpecialThanksZndPanel.Visibility = System.Windows.Visibility.Visible;
			}

			YukarinetteLogger.Instance.Debug("end.");
		}

		#region 

		public void Loading(object sender)
		{
			YukarinetteLogger.Instance.Debug("start.");
			YukarinetteLogger.Instance.Debug("end.");
		}

		public void Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			YukarinetteLogger.Instance.Debug("start.");
			YukarinetteLogger.Instance.Debug("end.");
		}

		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			YukarinetteLogger.Instance.Debug("start.");
			try
			{
				// Starting the URI hands it to the default handler, usually the browser; the using
				// block only disposes the returned Process handle, and any failure is logged
				// instead of crashing the panel.
				using (Process.Start(e.Uri.AbsoluteUri)) { }
			}
			catch (System.Exception ex)
			{
				YukarinetteLogger.Instance.Error(ex);
			}
			YukarinetteLogger.Instance.Debug("end.");
		}

		#endregion
	}
}
