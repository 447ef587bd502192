/*
 * Lets the user edit VOICEROID2 settings through a modal dialog that works on a copy of the
 * manager's data. The constructor copies manager.Data into _Data and sets that copy as the
 * DataContext. It also builds a Voiceroid2VoicePreset over the same copy and hands both to
 * PresetLinkPanel. The OK button and leaving the default-preset JSON box both run the preset
 * check. OK closes the dialog only if that check passes. Show then copies _Data back into
 * manager.Data and saves, so cancelling leaves manager.Data unchanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Yukarinette;

namespace VoiceroidPlugin.Core
{
	/// <summary>
	/// Voiceroid2SettingWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class Voiceroid2SettingWindow : Window
	{
		#region プライベートフィールド

		/// <summary>
		/// This is the working copy; manager.Data is written only when Save copies it back.
		/// </summary>
		private Voiceroid2Data _Data;
		/// <summary>
		/// Preset helper built over _Data. Its DefaultPresetJson supplies the built-in default
		/// JSON. Its DefaultPresetStringList result is discarded below: a YukarinetteException from
		/// it keeps the dialog open and shows a warning.
		/// </summary>
		private BaseVoicePreset _Preset;

		#endregion
		#region パブリックメソッド

		/// <summary>
		/// 表示します。
		/// </summary>
		/// <param name="manager">管理情報</param>
		public static void Show(Voiceroid2Manager manager)
		{
			YukarinetteLogger.Instance.Debug("start.");

			var window = new Voiceroid2SettingWindow(manager);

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
		private Voiceroid2SettingWindow(Voiceroid2Manager manager)
		{
			YukarinetteLogger.Instance.Debug("start.");

			InitializeComponent();

			this.Owner = Application.Current.MainWindow;

			_Data = new Voiceroid2Data();
			// Copying into a fresh instance keeps edits away from manager.Data until Save.
			_Data.Copy(manager.Data);

			_Preset = new Voiceroid2VoicePreset(_Data);
			this.DataContext = _Data;

			// The panel receives the copy and the helper; it is refreshed again on OK and after
			// the JSON box loses focus.
			PresetLinkPanel.SetData(_Data, _Preset, true);

			YukarinetteLogger.Instance.Debug("end.");
		}

		/// <summary>
		/// 入力されたデータを保存します。
		/// </summary>
		/// <param name="manager">管理情報</param>
		private void Save(Voiceroid2Manager manager)
		{
			YukarinetteLogger.Instance.Debug("start. pluginName=VOICEROID2");

			manager.Data.Copy(_Data);

			// 標準プリセットが初期値と同じであれば、空の文字列を入れておく
			// 今後初期値が追加されてもそちらを利用するため
			if (manager.Data.DefaultPresetJson == _Preset.DefaultPresetJson())
			{
				// The comparison is an exact string match, so default JSON that differs only in
				// whitespace is stored as written.
				manager.Data.DefaultPresetJson = string.Empty;
			}

			// Saving happens after the blanking, so the file holds the empty string rather than
			// the default JSON.
			manager.Save();

			YukarinetteLogger.Instance.Debug("end.");
		}

		#endregion

		/// <summary>
		/// VOICEROID 2 のパス選択ボタンを押したときの処理です。
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Voiceroid2PathButton_Click(object sender, RoutedEventArgs e)
		{
			YukarinetteLogger.Instance.Debug("start.");

			// The start folder defaults to the 32-bit Program Files folder and switches to the
			// folder of the current path only when that path names an existing file.
			string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);

			if (0 < Voiceroid2PathTextBox.Text.Length &&
				System.IO.File.Exists(Voiceroid2PathTextBox.Text))
			{
				folderPath = System.IO.Path.GetDirectoryName(Voiceroid2PathTextBox.Text);
			}

			Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
			dialog.FileName = "VoiceroidEditor.exe";
			dialog.InitialDirectory = folderPath;
			dialog.Filter = "VOICEROID2 (*.exe)|*.exe";
			dialog.Title = "VOICEROID2 の実行ファイルを指定してください。";

			YukarinetteLogger.Instance.Info("dialog open.");

			if (dialog.ShowDialog().Value)
			{
				YukarinetteLogger.Instance.Info("dialog ok.");

				Voiceroid2PathTextBox.Text = dialog.FileName;
			}

			YukarinetteLogger.Instance.Debug("end.");
		}

		/// <summary>
		/// VOICEROID 2 のプリセットパス選択ボタンを押したときの処理です。
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Voiceroid2PresetPathButton_Click(object sender, RoutedEventArgs e)
		{
			YukarinetteLogger.Instance.Debug("start.");

			// Preset files start in the user's Documents folder. As with the executable, an
			// existing current path overrides that.
			string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

			if (0 < Voiceroid2PresetPathTextBox.Text.Length &&
				System.IO.File.Exists(Voiceroid2PresetPathTextBox.Text))
			{
				folderPath = System.IO.Path.GetDirectoryName(Voiceroid2PresetPathTextBox.Text);
			}

			Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
			dialog.FileName = "user.vpc";
			dialog.InitialDirectory = folderPath;
			dialog.Filter = "ボイスプリセット (*.vpc)|*.vpc";
			dialog.Title = "VOICEROID2 のボイスプリセットファイルを指定してください。";

			YukarinetteLogger.Instance.Info("dialog open.");

			if (dialog.ShowDialog().Value)
			{
				YukarinetteLogger.Instance.Info("dialog ok.");

				Voiceroid2PresetPathTextBox.Text = dialog.FileName;
			}

			YukarinetteLogger.Instance.Debug("end.");
		}

		private void EditDefaultPresetButton_Click(object sender, RoutedEventArgs e)
		{
			// Reveals the JSON editor. It fills the box with the default JSON only when the box is
			// empty or whitespace, so custom JSON that is already there is not overwritten.
			DefaultPresetStackPanel.Visibility = Visibility.Visible;

			if (DefaultPresetJsonTextBox.Text.Trim().Length == 0)
			{
				DefaultPresetJsonTextBox.Text = _Preset.DefaultPresetJson();
			}

			((Button)sender).Visibility = Visibility.Collapsed;
		}

		private void InitDefaultPresetButton_Click(object sender, RoutedEventArgs e)
		{
			// Resetting overwrites whatever the box holds, unlike the edit button, which fills the
			// box only when it is empty.
			DefaultPresetJsonTextBox.Text = _Preset.DefaultPresetJson();
		}

		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// If this check throws, DialogResult is never set, so the dialog stays open with a
				// warning and Show saves nothing.
				_Preset.DefaultPresetStringList();

				PresetLinkPanel.SetData(_Data, _Preset, true);

				this.DialogResult = true;
			}
			catch (YukarinetteException ex)
			{
				YukarinetteMessageDialog.Instance.Show(YukarinetteMessageDialogKindType.WARNING,
					"標準プリセット認識情報エラー",
					ex.Message);
			}
		}

		private void DefaultPresetJsonTextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			try
			{
				// The same check runs on leaving the box, giving an early warning. Unlike OK, a
				// failure here only shows the message.
				_Preset.DefaultPresetStringList();
				PresetLinkPanel.SetData(_Data, _Preset, true);
			}
			catch (YukarinetteException ex)
			{
				YukarinetteMessageDialog.Instance.Show(YukarinetteMessageDialogKindType.WARNING,
					"標準プリセット認識情報エラー",
					ex.Message);
			}
		}
	}
}
