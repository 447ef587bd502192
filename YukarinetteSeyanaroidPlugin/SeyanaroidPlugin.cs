/*
 * Connects the host's plugin interface to the two managers. Settings are loaded when the plugin
 * loads, which also sets the icon from the executable path, and saved when it closes. Starting
 * recognition attaches to or launches the program, stopping recognition releases it, and each
 * recognized text goes to Speech. Setting and recognition start both call SearchSeyanaroid first,
 * so an empty path is searched for again before use.
 */
using System.Diagnostics;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;

namespace Yukarinette.Plugin.Other
{
	public class SeyanaroidPlugin : IYukarinetteInterface
	{
		public override string Name => "せやなロイド 琴葉茜";

		public override PluginCreditsMode CreditsMode => PluginCreditsMode.AFTER;

		// 設定ファイル管理者
		private ConfigManager _Manager = new ConfigManager();

		private SeyanaroidManager _SeyanaroidManager = new SeyanaroidManager();

		public override void Loaded()
		{
			YukarinetteLogger.Instance.Debug("start.");
			_Manager.Load();
			base.IconIMage = YukarinetteCommon.GetIconImage(_Manager.Data.SeyanaroidPath);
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
			_Manager.SearchSeyanaroid();
			OptionWindow.Show(_Manager);
			YukarinetteLogger.Instance.Debug("end.");
		}

		#region Other
		public override void SpeechRecognitionStart()
		{
			YukarinetteLogger.Instance.Debug("start.");
			_Manager.SearchSeyanaroid();
			// Create throws YukarinetteException when the path is still empty or the file is
			// missing.
			_SeyanaroidManager.Create(_Manager.Data.SeyanaroidPath);
			YukarinetteLogger.Instance.Debug("end.");
		}

		public override void SpeechRecognitionStop()
		{
			YukarinetteLogger.Instance.Debug("start.");
			_SeyanaroidManager.Dispose();
			YukarinetteLogger.Instance.Debug("end.");
		}

		public override void AfterSpeech(string text)
		{
			YukarinetteLogger.Instance.Debug("start.");
			_SeyanaroidManager.Speech(text);
			YukarinetteLogger.Instance.Debug("end.");
		}

		#endregion
	}
}
