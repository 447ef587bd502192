/*
 * Modal settings dialog for the executable path, opened over the host's main window with the
 * current path in the text box. Only when the OK button sets DialogResult to true is the text
 * copied back into ConfigManager.Data and saved. Closing the dialog without OK leaves the settings
 * untouched.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Win32;

namespace Yukarinette.Plugin.Other
{
	/// <summary>
	/// OptionWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class OptionWindow : Window
	{
		public static void Show(ConfigManager manager)
		{
			YukarinetteLogger.Instance.Debug("start. pluginName=せやなロイド 琴葉茜");
			var dlg = new OptionWindow(manager);
			YukarinetteLogger.Instance.Info("dialog open.");
			if (dlg.ShowDialog().Value)
			{
				YukarinetteLogger.Instance.Info("dialog ok.");
				dlg.Save(manager);
			}
			YukarinetteLogger.Instance.Debug("end.");
		}

		private OptionWindow(ConfigManager manager)
		{
			YukarinetteLogger.Instance.Debug($"start.");
			InitializeComponent();
			this.Owner = Application.Current.MainWindow;
			this.SeyanaroidPathTextBox.Text = manager.Data.SeyanaroidPath;
			YukarinetteLogger.Instance.Debug($"end.");
		}

		private void Save(ConfigManager manager)
		{
			YukarinetteLogger.Instance.Debug("start. pluginName=せやなロイド 琴葉茜");
			// The text is stored without checking that the file exists; SeyanaroidManager.Create
			// checks it when recognition starts.
			manager.Data.SeyanaroidPath = this.SeyanaroidPathTextBox.Text;
			manager.Save();
			YukarinetteLogger.Instance.Debug("end.");
		}

		// せやなロイド琴葉茜参照ボタンクリック
		private void SeyanaroidPathButton_Click(object sender, RoutedEventArgs e)
		{
			YukarinetteLogger.Instance.Debug("start.");
			// The browse dialog starts in Documents unless the text box names an existing file, in
			// which case it starts in that file's folder.
			string initDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			if (this.SeyanaroidPathTextBox.Text.Length > 0 &&
				File.Exists(this.SeyanaroidPathTextBox.Text))
			{
				initDirectory = Path.GetDirectoryName(this.SeyanaroidPathTextBox.Text);
			}
			var dialog = new OpenFileDialog()
			{
				FileName = "せやなロイド琴葉茜.exe",
				InitialDirectory = initDirectory,
				Filter = $"せやなロイド琴葉茜 (*.exe)|*.exe",
				Title = $"せやなロイド 琴葉茜 の実行ファイルを指定してください。"
			};
			YukarinetteLogger.Instance.Info("dialog open.");
			if (dialog.ShowDialog().Value)
			{
				YukarinetteLogger.Instance.Info("dialog ok.");
				// Only the text box changes here; the configuration changes only if the window is
				// then closed with OK.
				this.SeyanaroidPathTextBox.Text = dialog.FileName;
			}
			YukarinetteLogger.Instance.Debug("end.");
		}

		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}
	}
}
