/*
 * Loads and saves one VOICEROID product's settings as UTF-8 XML in the plugins subfolder of the
 * application settings folder. The constructor only fixes the file path and display name. Data
 * stays null until Load or CreateNewSetting sets it, so Load must run before the settings window
 * reads Data. A missing or unreadable file falls back to new VoiceroidData whose executable path
 * is taken from the first candidate that exists. Save writes all of Data, creating the folder if
 * needed. Errors are logged and reported on the console rather than thrown.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Yukarinette;

namespace VoiceroidPlugin.Core
{
	/// <summary>
	/// VOICEROID 上の管理情報を保持するクラスです。
	/// </summary>
	public class VoiceroidManager
	{
		#region フィールド

		/// <summary>
		/// Fixed at construction: for a given filename the path is AppSettingFolder, then plugins,
		/// then that filename.
		/// </summary>
		private string _SettingPath;
		private string _Name;

		#endregion

		#region プロパティ

		/// <summary>
		/// 保存する情報を取得します。
		/// </summary>
		public VoiceroidData Data { get; protected set; }

		#endregion

		#region コンストラクタ

		/// <summary>
		/// インスタンスを初期化します。
		/// </summary>
		/// <param name="name">処理名</param>
		/// <param name="filename">ファイル名</param>
		public VoiceroidManager(string name, string filename)
		{
			YukarinetteLogger.Instance.Debug("start.");

			string settingFolderPath = Path.Combine(YukarinetteCommon.AppSettingFolder, "plugins");
				
			_SettingPath = Path.Combine(settingFolderPath, filename);
			_Name = name;

			YukarinetteLogger.Instance.Debug("end.");
		}

		#endregion

		#region メソッド

		/// <summary>
		/// 保存された情報を読み込みます。
		/// </summary>
		/// <param name="exePaths">VOICEROID12 の実行ファイルパスの探索リスト</param>
		public void Load(string[] exePaths)
		{
			YukarinetteLogger.Instance.Debug("start. settingPath=" + _SettingPath + ", name=" + _Name);

			// A missing file is not treated as an error: defaults are created with only an info
			// log and no console message.
			if (!File.Exists(_SettingPath))
			{
				YukarinetteLogger.Instance.Info("setting file not found. settingPath=" + _SettingPath);

				CreateNewSetting(exePaths);
					
				YukarinetteLogger.Instance.Debug("end.");

				return;
			}

			try
			{
				// Failures in opening the file or in deserialization both go to the catch below.
				using (var fs = new FileStream(_SettingPath, FileMode.Open))
				using (var reader = new StreamReader(fs, Encoding.UTF8))
				{
					XmlSerializer xs = new XmlSerializer(typeof(VoiceroidData));
					this.Data = (VoiceroidData)xs.Deserialize(reader);
				}

				YukarinetteLogger.Instance.Info("setting load ok. settingPath=" + _SettingPath);
			}
			catch (Exception e)
			{
				YukarinetteLogger.Instance.Error(e);
				// After a failed read, Data is replaced with fresh defaults. The unreadable file
				// stays on disk until the next Save overwrites it.
				CreateNewSetting(exePaths);

				YukarinetteConsoleMessage.Instance.WriteMessage(_Name + " の設定ファイルが読み取れませんでした。初期値で動作します。");
			}

			YukarinetteLogger.Instance.Debug("end.");
		}

		/// <summary>
		/// 保存された情報を保存します。
		/// </summary>
		/// <returns></returns>
		public void Save()
		{
			YukarinetteLogger.Instance.Debug("start. name=" + _Name);

			// With nothing loaded there is nothing to write, so the file is left untouched.
			if (Data == null)
			{
				YukarinetteLogger.Instance.Info("save data is null.");
					
				YukarinetteLogger.Instance.Debug("end.");

				return;
			}

			try
			{
				if (!Directory.Exists(Path.GetDirectoryName(_SettingPath)))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(_SettingPath));
				}

				// FileMode.Create truncates an existing file, so each save replaces its whole
				// content.
				using (var fs = new FileStream(_SettingPath, FileMode.Create))
				using (var sw = new StreamWriter(fs, Encoding.UTF8))
				{
					XmlSerializer xs = new XmlSerializer(typeof(VoiceroidData));
					xs.Serialize(sw, this.Data);
				}

				YukarinetteLogger.Instance.Info("setting save ok. settingPath=" + _SettingPath);
			}
			catch (Exception e)
			{
				// Save failures do not propagate, so callers such as the settings windows carry on
				// after reporting.
				YukarinetteLogger.Instance.Error(e);

				YukarinetteConsoleMessage.Instance.WriteMessage(_Name + " の設定ファイルの保存に失敗しました。");
			}

			YukarinetteLogger.Instance.Debug("end.");
		}

		/// <summary>
		/// 初期値を作成します。
		/// </summary>
		/// <param name="exePaths">VOICEROID12 の実行ファイルパスの探索リスト</param>
		public void CreateNewSetting(string[] exePaths)
		{
			YukarinetteLogger.Instance.Debug("start.");

			// Discards the current Data entirely before searching.
			this.Data = new VoiceroidData();

			SearchVoiceroid(exePaths);
				
			YukarinetteLogger.Instance.Debug("end.");
		}

		/// <summary>
		/// VOICEROID 12 を探します。
		/// </summary>
		/// <param name="exePaths">VOICEROID12 の実行ファイルパスの探索リスト</param>
		public void SearchVoiceroid(string[] exePaths)
		{
			YukarinetteLogger.Instance.Debug("start.");
				
			// A path that is already set is kept, even if the file no longer exists.
			if (string.IsNullOrEmpty(Data.VoiceroidPath))
			{
				// Candidates are tried in order and the first existing file wins. For example,
				// with {"A", "B"} where only B exists, the result is B. If none exists, the path
				// stays as it was.
				foreach (var path in exePaths)
				{
					if (File.Exists(path))
					{
						YukarinetteLogger.Instance.Info(_Name + " discovery. path=" + path);

						Data.VoiceroidPath = path;

						break;
					}
				}
			}
			else
			{
				YukarinetteLogger.Instance.Info(_Name + " path setting ok.");
			}

			YukarinetteLogger.Instance.Debug("end.");
		}

		#endregion
	}
}
