/*
 * Loads and saves the plugin's settings as a UTF-8 XML file under the host's plugins settings
 * folder. The file is named after the plugin assembly. Load falls back to CreateNewSetting when
 * the file is missing or cannot be read, so Data is set once Load returns. Save writes Data back
 * and does nothing while Data is null. CreateNewSetting and SearchSeyanaroid fill an empty
 * executable path by searching the Documents folder recursively, then the Desktop, and keep the
 * first match.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Yukarinette.Plugin.Other
{
	public class ConfigManager
	{
		public ConfigData Data { get; protected set; }

		/// <summary>
		/// Fixed by the constructor: for an assembly file X.dll this is &lt;app settings
		/// folder&gt;\plugins\X.dll.config.
		/// </summary>
		private string _SettingPath = null;

		public ConfigManager()
		{
			YukarinetteLogger.Instance.Debug("start.");
			var fileName = Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location);
			var settingFolder = Path.Combine(YukarinetteCommon.AppSettingFolder, "plugins");
			_SettingPath = Path.Combine(settingFolder, fileName + ".config");
			YukarinetteLogger.Instance.Debug("end.");
		}

		public void Load()
		{
			YukarinetteLogger.Instance.Debug("start. pluginName=せやなロイド 琴葉茜");
			if (!File.Exists(_SettingPath))
			{
				YukarinetteLogger.Instance.Info($"setting file not found. SettingPath={_SettingPath}");
				CreateNewSetting();
				YukarinetteLogger.Instance.Debug("end.");
				return;
			}

			try
			{
				using (var stream = new FileStream(_SettingPath, FileMode.Open))
				{
					using (var reader = new StreamReader(stream, Encoding.UTF8))
					{
						var serializer = new XmlSerializer(typeof(ConfigData));
						// An open or deserialization failure lands in the catch below, which
						// replaces Data with fresh defaults and a new search.
						this.Data = (ConfigData)serializer.Deserialize(reader);
					}
				}
				YukarinetteLogger.Instance.Info($"setting load ok. SettingPath={_SettingPath}");
			}
			catch (Exception ex)
			{
				YukarinetteLogger.Instance.Error(ex);
				CreateNewSetting();
				YukarinetteConsoleMessage.Instance.WriteMessage("せやなロイド 琴葉茜 の設定ファイルが読み取れませんでした。初期値で動作します。");
			}
			YukarinetteLogger.Instance.Debug("end.");
		}

		public void Save()
		{
			YukarinetteLogger.Instance.Debug("start. pluginName=せやなロイド 琴葉茜");
			if (this.Data == null)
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

				// FileMode.Create truncates an existing file, so the whole file is replaced by the
				// current Data.
				using (var stream = new FileStream(_SettingPath, FileMode.Create))
				{
					using (var writer = new StreamWriter(stream, Encoding.UTF8))
					{
						var serializer = new XmlSerializer(typeof(ConfigData));
						serializer.Serialize(writer, this.Data);
					}
				}
				YukarinetteLogger.Instance.Info($"setting save ok. SettingPath={_SettingPath}");
			}
			catch (Exception ex)
			{
				YukarinetteLogger.Instance.Error(ex);
				YukarinetteConsoleMessage.Instance.WriteMessage("せやなロイド 琴葉茜 の設定ファイルの保存に失敗しました。");
			}
			YukarinetteLogger.Instance.Debug("end.");
		}

		public void CreateNewSetting()
		{
			YukarinetteLogger.Instance.Debug("start.");
			this.Data = new ConfigData();

			SearchSeyanaroid();

			YukarinetteLogger.Instance.Info("create new setting data.");
			YukarinetteLogger.Instance.Debug("end.");
		}

		public void SearchSeyanaroid()
		{
			YukarinetteLogger.Instance.Debug("start.");
			// A path that is already set is kept even if the file no longer exists; only an empty
			// path starts a search.
			if (!string.IsNullOrEmpty(this.Data.SeyanaroidPath))
			{
				YukarinetteLogger.Instance.Info("seyanaroid path is setting ok.");
				YukarinetteLogger.Instance.Debug("end.");
				return;
			}

			// Documents is searched before the Desktop, and a hit there means the Desktop is not
			// searched.
			var files = GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "せやなロイド琴葉茜.exe");
			if (0 < files.Length)
			{
				YukarinetteLogger.Instance.Info($"seyanaroid discovery. path={files}");
				this.Data.SeyanaroidPath = files;
				return;
			}

			files = GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "せやなロイド琴葉茜.exe");
			if (0 < files.Length)
			{
				YukarinetteLogger.Instance.Info($"seyanaroid discovery. path={files}");
				this.Data.SeyanaroidPath = files;
				return;
			}

			YukarinetteLogger.Instance.Debug("end.");
		}

		/// <summary>
		/// Depth-first search that returns the first match in dir itself. Otherwise it returns the
		/// first match found by recursing into subdirectories in the order GetDirectories gives
		/// them. If neither finds anything it returns an empty string, never null.
		/// </summary>
		public string GetFiles(string dir, string searchPattern)
		{
			YukarinetteLogger.Instance.Debug($"start. dir={dir}, searchPattern={searchPattern}");
			try
			{
				var files = Directory.GetFiles(dir, searchPattern);
				if (0 != files.Length)
				{
					YukarinetteLogger.Instance.Debug($"end. return={files[0]}");
					return files[0];
				}

				var dirs = Directory.GetDirectories(dir);
				foreach (var d in dirs)
				{
					var path = GetFiles(d, searchPattern);
					if (0 < path.Length)
					{
						YukarinetteLogger.Instance.Debug($"end. return={path}");
						return path;
					}
				}
			}
			catch (Exception)
			{
			}

			// An exception, such as an unreadable folder, gives an empty result for that subtree,
			// so the parent loop moves on to the next sibling.
			YukarinetteLogger.Instance.Debug("end. return=empty");
			return "";
		}
	}
}
