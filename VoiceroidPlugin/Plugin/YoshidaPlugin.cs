/*
 * Connects the host's speech events to an external voice program whose executable is looked up
 * from one fixed path. Loaded must come first, since it creates the settings manager, using this
 * plugin's own config file name, and the controller. Setting and SpeechRecognitionStart both
 * search the candidate paths again before using the result. Speech forwards text to the controller
 * unchanged, and Closed persists the manager's settings.
 */
using System;
using System.IO;
using VoiceroidPlugin.Core;

namespace Yukarinette.Plugin
{
	public class YoshidaPlugin : IYukarinetteInterface
	{
		/// <summary>
		/// プラグインの名前
		/// </summary>
		public override string Name
		{
			get { return "VOICEROID+ 鷹の爪 吉田くんEX"; }
		}

		/// <summary>
		/// プラグインを識別するためのGUID
		/// </summary>
		public override string GUID
		{
			get { return "86da9a3a-5234-4c4c-9bb4-90a624694b03"; }
		}

		private VoiceroidManager _Manager;
		private VoiceroidController _Controller;

		public override void Loaded()
		{
			YukarinetteLogger.Instance.Debug("start.");

			_Manager = new VoiceroidManager(Name, "YoshidaPlugin.dll.config");
			_Manager.Load(VoiceroidPath);

			_Controller = new VoiceroidController(Name);
			// The icon comes from the path the manager holds right after Load, so it reflects the
			// file that Load settled on.
			IconIMage = YukarinetteCommon.GetIconImage(_Manager.Data.VoiceroidPath);

			YukarinetteLogger.Instance.Debug("end.");
		}

		public override void Closed()
		{
			YukarinetteLogger.Instance.Debug("start.");

			_Manager.Save();

			YukarinetteLogger.Instance.Debug("end.");
		}

		public override void Setting()
		{
			YukarinetteLogger.Instance.Debug("start.");

			_Manager.SearchVoiceroid(VoiceroidPath);
			VoiceroidSettingWindow.Show(_Manager, Name);

			YukarinetteLogger.Instance.Debug("end.");
		}

		string[] VoiceroidPath = new string[]
		{
			Path.Combine
			(
				Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
				@"AHS\VOICEROID+\YoshidakunEX\VOICEROID.exe"
			)
		};

		public override void SpeechRecognitionStart()
		{
			YukarinetteLogger.Instance.Debug("start.");

			// Searching again right before Create hands the controller the path the manager holds
			// at this moment, not the one from loading.
			_Manager.SearchVoiceroid(VoiceroidPath);
			_Controller.Create(_Manager.Data.VoiceroidPath);

			YukarinetteLogger.Instance.Debug("end.");
		}
		public override void SpeechRecognitionStop()
		{
			YukarinetteLogger.Instance.Debug("start.");

			// AutoExit is read from the manager's data, so the settings window decides how the
			// controller is released.
			_Controller.Dispose(_Manager.Data.AutoExit);

			YukarinetteLogger.Instance.Debug("end.");
		}

		public override void Speech(string text)
		{
			YukarinetteLogger.Instance.Debug("start.");

			_Controller.Speech(text);

			YukarinetteLogger.Instance.Debug("end.");
		}
	}
}
