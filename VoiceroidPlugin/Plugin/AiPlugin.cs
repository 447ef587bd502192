/*
 * Connects the Yukarinette plugin lifecycle to VOICEROID+ 月読アイEX. Loaded has to run first: it
 * creates the manager from AiPlugin.dll.config, loads it with the candidate install paths, creates
 * the controller and sets the icon. Setting and SpeechRecognitionStart search the paths again
 * before use, Speech hands text to the controller, SpeechRecognitionStop disposes it and Closed
 * saves the settings.
 */
using System;

using System.IO;
using VoiceroidPlugin.Core;


namespace Yukarinette.Plugin
{
	/// <summary>
	/// 　ゆかりねっとからプラグインとして動作させる場合に必ず必要。
	/// 　クラス名はDLLファイル名と一致
	/// 　できる事
	/// 　・VOICEROID+月読アイEXを実行ファイルから起動して自動喋りさせる
	/// 　・表示名の変更
	/// </summary>
	public class AiPlugin : IYukarinetteInterface
	{
		/// <summary>
		/// 　自動検索の際にチェックされるPath
		/// 　上から順にチェックされる
		/// 　ここに入っているファイルをプラグインの設定でFixしているかどうかのチェックをし、
		/// 　変更ない項目をリストから除去する。
		/// 　そのため格納してるPathは外に出さない方が好ましい。
		/// </summary>
		string[] VoiceroidPath = new string[]
		{
			Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
				@"AHS\VOICEROID+\AiEX\VOICEROID.exe")
		};

		/// <summary>
		/// パースしたデータ格納先
		/// </summary>
		VoiceroidManager _Manager = null;

		/// <summary>
		/// 再生を制御するクラス。
		/// </summary>
		VoiceroidController _Controller = null;

		/// <summary>
		/// 　プラグイン名、キャラの名前で登録されているので、アンインストールなどのために残しておいた方がいい
		/// </summary>
		public override String Name
		{
			get
			{
				return "VOICEROID+ 月読アイEX";
			}
		}

		public override String GUID
		{
			get
			{
				return "28f80bde-c224-4016-abcf-df1c296373c4";
			}
		}

		public override void Loaded()
		{
			YukarinetteLogger.Instance.Debug("start.");

			// The config file name follows this DLL's name, so this plugin keeps settings apart
			// from the other character plugins.
			_Manager = new VoiceroidManager(this.Name, "AiPlugin.dll.config");
			_Manager.Load(this.VoiceroidPath);
			_Controller = new VoiceroidController(this.Name);
			// Comes after Load, since the icon is taken from the path stored in
			// Data.VoiceroidPath.
			this.IconIMage = YukarinetteCommon.GetIconImage(_Manager.Data.VoiceroidPath);
			YukarinetteLogger.Instance.Debug("end.");
		}

		/// <summary>
		/// データに記録して保存する。
		/// </summary>
		public override void Closed()
		{
			YukarinetteLogger.Instance.Debug("start.");

			_Manager.Save();

			YukarinetteLogger.Instance.Debug("end.");
		}

		public override void Setting()
		{
			YukarinetteLogger.Instance.Debug("start.");

			// Searched again so the settings window opens with the current install path.
			_Manager.SearchVoiceroid(this.VoiceroidPath);
			VoiceroidSettingWindow.Show(_Manager, this.Name);

			YukarinetteLogger.Instance.Debug("end.");
		}

		/// <summary>
		/// 音声認識開始時
		/// </summary>
		public override void SpeechRecognitionStart()
		{
			YukarinetteLogger.Instance.Debug("start.");

			//どの機能でも利用できる状態で入れているので、開始時に検索しなおす。
			_Manager.SearchVoiceroid(this.VoiceroidPath);
			// Runs after the search, so the controller is created for the path just resolved.
			_Controller.Create(_Manager.Data.VoiceroidPath);

			YukarinetteLogger.Instance.Debug("end.");
		}

		/// <summary>
		/// 音声認識停止時
		/// </summary>
		public override void SpeechRecognitionStop()
		{
			YukarinetteLogger.Instance.Debug("start.");

			// The saved AutoExit setting is passed on when the controller is disposed.
			_Controller.Dispose(_Manager.Data.AutoExit);

			YukarinetteLogger.Instance.Debug("end.");
		}

		/// <summary>
		/// テキストを喋らせる
		/// </summary>
		/// <param name="text">テキスト</param>
		public override void Speech(String text)
		{
			YukarinetteLogger.Instance.Debug("start.");

			// Each text is passed through unchanged.
			_Controller.Speech(text);

			YukarinetteLogger.Instance.Debug("end.");
		}

	}
}
