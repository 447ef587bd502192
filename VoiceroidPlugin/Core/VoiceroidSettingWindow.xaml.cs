/*
 * Lets the user edit the executable path and auto-exit flag held by a VoiceroidManager through one
 * dialog labelled with a caller-supplied name, so several VOICEROID variants can share it. The
 * constructor copies both values into the controls, and Show then applies the name to the title,
 * group box and label. Only after OK does Save write both values back and call manager.Save.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Yukarinette;

namespace VoiceroidPlugin.Core
{
	/// <summary>
	/// VoiceroidSettingWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class VoiceroidSettingWindow : Window
	{
		#region パブリックメソッド

		/// <summary>
		/// 表示します。
		/// </summary>
		/// <param name="manager">管理情報</param>
		/// <param name="name">処理名</param>
		public static void Show(VoiceroidManager manager, string name)
		{
			YukarinetteLogger.Instance.Debug("start. name=" + name);

			var window = new VoiceroidSettingWindow(manager);
			window.Title = "設定 - " + name;
			window.VoiceroidGroupBox.Header = name;
			// Prefixes the name onto the text from the window's markup; for example, name "X" and
			// text "path" give "X path". Each call builds a new window, so the prefix is never
			// doubled.
			window.VoiceroidTextBlock.Text = name + " " + window.VoiceroidTextBlock.Text;

			YukarinetteLogger.Instance.Info("dialog open.");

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
		private VoiceroidSettingWindow(VoiceroidManager manager)
		{
			YukarinetteLogger.Instance.Debug("start.");
			
			InitializeComponent();

			this.Owner = Application.Current.MainWindow;

			VoiceroidPathTextBox.Text = manager.Data.VoiceroidPath;

			// IsChecked is a nullable bool, and the stored bool is assigned to it directly.
			VoiceroidAutoExit.IsChecked = manager.Data.AutoExit;

			YukarinetteLogger.Instance.Debug("end.");
		}

		/// <summary>
		/// 入力されたデータを保存します。
		/// </summary>
		/// <param name="manager">管理情報</param>
		private void Save(VoiceroidManager manager)
		{
			YukarinetteLogger.Instance.Debug("start.");
			
			manager.Data.VoiceroidPath = VoiceroidPathTextBox.Text;

			// The checkbox must hold true or false; a null (indeterminate) state would make Value
			// throw InvalidOperationException.
			manager.Data.AutoExit = VoiceroidAutoExit.IsChecked.Value;

			manager.Save();

			YukarinetteLogger.Instance.Debug("end.");
		}

		#endregion

		/// <summary>
		/// VOICEROID のパス選択ボタンを押したときの処理です。
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void VoiceroidPathButton_Click(object sender, RoutedEventArgs e)
		{
			YukarinetteLogger.Instance.Debug("start.");

			// The start folder defaults to the 32-bit Program Files folder and switches to the
			// folder of the current path only when that path names an existing file.
			string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);

			if (0 < VoiceroidPathTextBox.Text.Length &&
				System.IO.File.Exists(VoiceroidPathTextBox.Text))
			{
				folderPath = System.IO.Path.GetDirectoryName(VoiceroidPathTextBox.Text);
			}

			Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
			dialog.FileName = "VOICEROID.exe";
			dialog.InitialDirectory = folderPath;
			dialog.Filter = "VOICEROID (*.exe)|*.exe";
			dialog.Title = "VOICEROID の実行ファイルを指定してください。";

			YukarinetteLogger.Instance.Info("dialog open.");

			if (dialog.ShowDialog().Value)
			{
				YukarinetteLogger.Instance.Info("dialog ok.");

				// Only a confirmed choice replaces the text.
				VoiceroidPathTextBox.Text = dialog.FileName;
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
			// Closes the dialog so that ShowDialog in Show returns true and the values are saved.
			this.DialogResult = true;
		}
	}
}
