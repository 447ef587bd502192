/*
 * Lets the user edit the CeVIO Creative Studio executable path held by a CeVIOManager through a
 * modal dialog. Show builds the window, and the constructor copies the current path into the text
 * box. The browse button may replace that text through a file dialog. Only when OK sets
 * DialogResult to true does Show write the text back into manager.Data and call manager.Save. If
 * the dialog is closed any other way, manager.Data is left as it was.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Yukarinette;

namespace VoiceroidPlugin.Core
{
	/// <summary>
	/// CeVIOSettingWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class CeVIOSettingWindow : Window
	{
		#region パブリックメソッド

		/// <summary>
		/// 表示します。
		/// </summary>
		/// <param name="manager">管理情報</param>
		public static void Show(CeVIOManager manager)
		{
			YukarinetteLogger.Instance.Debug("start. name=CeVIO");

			var window = new CeVIOSettingWindow(manager);
			window.Title = "設定 - CeVIO";

			YukarinetteLogger.Instance.Info("dialog open.");

			// ShowDialog blocks until the window closes and returns true only when OKButton_Click
			// has set DialogResult, so Save runs only after OK.
			if (window.ShowDialog().Value)
			{
				YukarinetteLogger.Instance.Info("dialog ok.");

				window.Save(manager);
			}

			YukarinetteLogger.Instance.Debug("end.");
		}

		#endregion

		#region プライベートメソッド

		/// <summary>
		/// インスタンスを初期化します。
		/// </summary>
		/// <param name="manager">管理情報</param>
		private CeVIOSettingWindow(CeVIOManager manager)
		{
			YukarinetteLogger.Instance.Debug("start.");
			
			InitializeComponent();

			// Making the main window the owner keeps this modal dialog above it.
			this.Owner = Application.Current.MainWindow;

			// Only the text box holds edits; manager.Data changes only later in Save.
			CeVIOPathTextBox.Text = manager.Data.CeVIOPath;

			YukarinetteLogger.Instance.Debug("end.");
		}

		/// <summary>
		/// 入力されたデータを保存します。
		/// </summary>
		/// <param name="manager">管理情報</param>
		private void Save(CeVIOManager manager)
		{
			YukarinetteLogger.Instance.Debug("start.");
			
			manager.Data.CeVIOPath = CeVIOPathTextBox.Text;

			manager.Save();

			YukarinetteLogger.Instance.Debug("end.");
		}

		#endregion

		/// <summary>
		/// CeVIO のパス選択ボタンを押したときの処理です。
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CeVIOPathButton_Click(object sender, RoutedEventArgs e)
		{
			YukarinetteLogger.Instance.Debug("start.");

			// The start folder defaults to the 32-bit Program Files folder. It switches to the
			// folder of the current path only when the text is non-empty and names an existing
			// file, so a stale path falls back to the default.
			string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);

			if (0 < CeVIOPathTextBox.Text.Length &&
				System.IO.File.Exists(CeVIOPathTextBox.Text))
			{
				folderPath = System.IO.Path.GetDirectoryName(CeVIOPathTextBox.Text);
			}

			Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
			dialog.FileName = "CeVIO Creative Studio.exe";
			dialog.InitialDirectory = folderPath;
			dialog.Filter = "CeVIO Creative Studio (*.exe)|*.exe";
			dialog.Title = "CeVIO Creative Studio の実行ファイルを指定してください。";

			YukarinetteLogger.Instance.Info("dialog open.");

			if (dialog.ShowDialog().Value)
			{
				YukarinetteLogger.Instance.Info("dialog ok.");

				// Only a confirmed choice replaces the text; cancelling keeps the previous path.
				CeVIOPathTextBox.Text = dialog.FileName;
			}

			YukarinetteLogger.Instance.Debug("end.");
		}

		/// <summary>
		/// OK ボタンを押したときの処理です。
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult closes the modal window and makes ShowDialog in Show return
			// true.
			this.DialogResult = true;
		}
	}
}
