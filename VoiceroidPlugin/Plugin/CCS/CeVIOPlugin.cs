/*
 * Connects the host program to CeVIO Creative Studio through its remote service. Loaded builds a
 * CeVIOManager that keeps the settings and the found program path, and Closed saves them. Starting
 * recognition starts the CeVIO host, stopping closes it, and each Speech call reads the current
 * settings into a new Talker and waits until it has spoken.
 */
using System;
using System.IO;
using CeVIO.Talk.RemoteService;
using VoiceroidPlugin.Core;

namespace Yukarinette.Plugin.CCS
{
	/// <summary>
	/// CeVIO Creative Studio プラグイン
	/// </summary>
	public class CeVIOPlugin : IYukarinetteInterface
	{
		/// <summary>
		/// Created in Loaded, so GetConfigData and every other member that uses it is only valid
		/// after Loaded has run.
		/// </summary>
		private CeVIOManager _Manager = null;

		/// <summary>
		/// Candidate install paths, the 64-bit Program Files one listed first, handed to
		/// SearchCeVIO.
		/// </summary>
		private string[] CeVIOPath = new string[]{
			Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"CeVIO\CeVIO Creative Studio (64bit)\CeVIO Creative Studio.exe"),
			Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"CeVIO\CeVIO Creative Studio\CeVIO Creative Studio.exe"),
		};

		public override string Name { get { return "CeVIO"; } }
		public CeVIOData GetConfigData { get { return this._Manager.Data; } }

		public override void Loaded()
		{
			YukarinetteLogger.Instance.Debug("start.");

			this._Manager = new CeVIOManager();
			this._Manager.Load(this.Name);
			// The icon below is read from Data.CeVIOPath, so the search has to run before it.
			this._Manager.SearchCeVIO(this.CeVIOPath);

			// アイコン画像を取得
			this.IconIMage = YukarinetteCommon.GetIconImage(this._Manager.Data.CeVIOPath);

			YukarinetteLogger.Instance.Debug("end.");
		}

		public override void Closed()
		{
			YukarinetteLogger.Instance.Debug("start.");

			this._Manager.Save();

			YukarinetteLogger.Instance.Debug("end.");
		}

		public override void Setting()
		{
			YukarinetteLogger.Instance.Debug("start.");

			// Searches again before opening the window, so the window sees the install path as it
			// is now rather than as it was at Loaded.
			this._Manager.SearchCeVIO(this.CeVIOPath);
			CeVIOSettingWindow.Show(this._Manager);

			YukarinetteLogger.Instance.Debug("end.");
		}

		public override void SpeechRecognitionStart()
		{
			YukarinetteLogger.Instance.Debug("start.");

			// 製品起動
			var result = ServiceControl.StartHost(false);
			// Any result other than Succeeded is logged and turned into a YukarinetteException
			// whose message carries the plug-in name and the result.
			if (result != HostStartResult.Succeeded)
			{
				YukarinetteLogger.Instance.Error($"CeVIO host start error. result={result}");
				throw new YukarinetteException($"{this.Name} の起動に失敗しました。({result})");
			}

			YukarinetteLogger.Instance.Debug("end.");
		}

		public override void SpeechRecognitionStop()
		{
			YukarinetteLogger.Instance.Debug("start.");

			// 製品終了
			ServiceControl.CloseHost(HostCloseMode.Default);

			YukarinetteLogger.Instance.Debug("end.");
		}

		public override void Speech(string text)
		{
			YukarinetteLogger.Instance.Debug("start.");

			var data = this._Manager.Data;
			// A new Talker is built on every call, so changes made in the setting window apply
			// from the next utterance.
			var talker = new Talker(data.Cast);
			talker.Volume = data.Volume;
			talker.Speed = data.Speed;
			talker.Tone = data.Tone;
			talker.Alpha = data.Alpha;
			talker.ToneScale = data.ToneScale;
			foreach (var component in talker.Components)
			{
				// A null value leaves that component at the value the Talker came with.
				var value = data.GetCeVIOComponentData(component.Id, true);
				if (value != null)
				{
					component.Value = value.Value;
				}
			}
			// Waiting on the returned state makes Speech return only once the speaking has
			// finished.
			talker.Speak(text).Wait();

			YukarinetteLogger.Instance.Debug("end.");
		}
	}
}
