/*
 * Holds the one application-wide settings object: Load reads it from setting.config in the app
 * settings folder as UTF-8 XML, and Save writes it back. When the file is missing or cannot be
 * read, Load falls back to CreateNewSetting, which builds defaults and then tries to fill in a
 * Chrome path from standard install folders. Save first copies PluginManager's plugin list into
 * the data, so that list is persisted with everything else. The filter methods edit the ordered
 * Filters list inside Data, and FilterExec runs that list in order. Data is null until Load or
 * CreateNewSetting has run, so one of them must come before the Chrome or filter methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Yukarinette.Data {
	/// <summary>
	/// 本体の設定情報管理クラス
	/// </summary>
	public class ConfigManager {
		#region シングルトン
		public static ConfigManager Instance {
			get;
			protected set;
		} // ConfigManager Instance { get; protected set; }

		/// <summary>
		/// The static constructor runs before the class is first used, so Instance is already set
		/// when other code reads it.
		/// </summary>
		static ConfigManager() {
			ConfigManager.Instance = new ConfigManager();
		} // static ConfigManager()
		#endregion

		#region プロパティ
		public ConfigData Data {
			get;
			protected set;
		}

		private String SettingPath {
			get;
			set;
		}
		#endregion

		/// <summary>
		/// コンストラクタ
		/// </summary>
		private ConfigManager() {
			YukarinetteLogger.Instance.Debug("start.");

			// Only Save checks Data for null; SearchChrome and the filter methods dereference it
			// directly.
			this.Data = null;
			this.SettingPath = Path.Combine(YukarinetteCommon.AppSettingFolder, "setting.config");

			YukarinetteLogger.Instance.Debug("end.");
		} // ConfigManager()

		#region 読み込み・保存
		/// <summary>
		/// 設定の読み込み
		/// </summary>
		public void Load() {
			YukarinetteLogger.Instance.Debug("start.");

			// A missing file only builds defaults in memory; nothing is written until Save is
			// called.
			if (File.Exists(this.SettingPath) == false) {
				YukarinetteLogger.Instance.Info("setting file not found. SettingPath=" + this.SettingPath);
				this.CreateNewSetting();

				YukarinetteLogger.Instance.Debug("end.");
				return;
			}//if

			try {
				using (FileStream fs = new FileStream(this.SettingPath, FileMode.Open)) {
					using (StreamReader sr = new StreamReader(fs, Encoding.UTF8)) {
						XmlSerializer serializer = new XmlSerializer(typeof(ConfigData));

						// XmlからC#に変換
						this.Data = (ConfigData)serializer.Deserialize(sr);
					}//using

				}//using

				YukarinetteLogger.Instance.Info("setting load ok. SettingPath=" + this.SettingPath);
			} catch (Exception e) {
				YukarinetteLogger.Instance.Error(e);
				this.CreateNewSetting();
				YukarinetteConsoleMessage.Instance.WriteMessage("本体設定ファイルの読み込みでエラーが発生しました。初期設定で動作させます。");

			}//try

			YukarinetteLogger.Instance.Debug("end.");
		} // void Load()

		/// <summary>
		/// 設定の保存
		/// </summary>
		public void Save() {
			YukarinetteLogger.Instance.Debug("start.");

			if (this.Data == null) {
				YukarinetteLogger.Instance.Info("save data is null.");

				YukarinetteLogger.Instance.Debug("end.");
				return;
			}//if

			try {
				// Creating the folder first lets the very first save succeed on a machine where
				// the settings folder does not exist yet.
				if (Directory.Exists(Path.GetDirectoryName(this.SettingPath)) == false) {
					Directory.CreateDirectory(Path.GetDirectoryName(this.SettingPath));
				}//if

				// プラグイン情報の書き込み
				this.Data.Plugins = PluginManager.Instance.Plugins;

				// FileMode.Create truncates an existing file before the new XML is written.
				using (FileStream fs = new FileStream(this.SettingPath, FileMode.Create)) {
					using (StreamWriter sr = new StreamWriter(fs, Encoding.UTF8)) {
						XmlSerializer serializer = new XmlSerializer(typeof(ConfigData));

						// C#からXmlに変換
						serializer.Serialize(sr, this.Data);
					}//using
				}//using

				YukarinetteLogger.Instance.Info("setting save ok. SettingPath=" + this.SettingPath);
			} catch (Exception e) {
				YukarinetteLogger.Instance.Error(e);
				YukarinetteConsoleMessage.Instance.WriteMessage("本体設定ファイルの保存に失敗しました。");

			}//try

			YukarinetteLogger.Instance.Debug("end.");
		} // void Save()
		#endregion

		#region 設定情報初期化
		/// <summary>
		/// 設定情報を初期化
		/// </summary>
		public void CreateNewSetting() {
			YukarinetteLogger.Instance.Debug("start.");

			this.Data = new ConfigData();

			this.SearchChrome();

			YukarinetteLogger.Instance.Debug("end.");
		} // CreateNewSetting()
		#endregion

		#region Chrome検索・設定
		/// <summary>
		/// Google Chromeの検索・既定のインストール先から見つける
		/// </summary>
		public void SearchChrome() {
			YukarinetteLogger.Instance.Debug("start.");

			// すでにパスがあるかどうかをチェック
			if (String.IsNullOrEmpty(this.Data.ChromePath) == false) {
				YukarinetteLogger.Instance.Info("google chrome path is setting ok.");

				YukarinetteLogger.Instance.Debug("end.");
				return;
			}//if

			List<String> searchPath = new List<String>();
			searchPath.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Google\Chrome\Application\chrome.exe"));
			searchPath.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"Google\Chrome\Application\chrome.exe"));
			searchPath.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"Google\Chrome\Application\chrome.exe"));

			// The first existing candidate wins: per-user install, then Program Files, then
			// Program Files (x86). If none exists, ChromePath keeps its current empty value.
			foreach (String tryPath in searchPath) {
				if (File.Exists(tryPath) == true) {
					YukarinetteLogger.Instance.Info("google chrome discovery. path=" + tryPath);
					this.Data.ChromePath = tryPath;
					break;
				}//if
			}//foreach

			YukarinetteLogger.Instance.Debug("end.");
		} // void SearchChrome()
		#endregion

		#region フィルター操作
		public FilterData CreateNewFilter() {
			FilterData filter = new FilterData();

			// The number is the current count plus one, so with 2 filters the new one is named
			// "(3)"; after deletions names can repeat.
			filter.Name = "新規フィルター (" + (this.Data.Filters.Count + 1) + ")";
			filter.Type = FilterData.FilterType.USER;
			this.Data.Filters.Add(filter);

			return filter;
		}

		public FilterData AddFilterPlugin(IYukarinetteFilterInterface instance) {
			// 既に同じプラグインが登録されているフィルターがないか探す
			foreach (FilterData tmp in this.Data.Filters) {
				// Matching on the plugin's Identifier reattaches the live plugin instance to a
				// filter loaded from XML instead of adding a duplicate entry.
				if (tmp.Type == FilterData.FilterType.PLUGIN && tmp.FilterPluginGUID == instance.Identifier) {
					// あったらそれを返す
					tmp.FilterPlugin = instance;
					return tmp;
				}//if
			}//foreach

			// なかったので新規で作成
			FilterData filter = new FilterData(instance);		
			this.Data.Filters.Add(filter);

			return filter;
		}

		public void DeleteFilter(FilterData filter) {
			this.Data.Filters.Remove(filter);
		}

		public bool MoveUpFilter(FilterData filter) {
			Int32 index = this.Data.Filters.IndexOf(filter);
			// The first item cannot move up, so false is returned and the list is left unchanged.
			if (index == 0) {
				return false;
			}//if

			this.Data.Filters.Remove(filter);
			// After Remove, the items before the filter keep their indexes, so index - 1 is
			// exactly the slot above it.
			this.Data.Filters.Insert(index - 1, filter);

			return true;
		}

		public bool MoveDownFilter(FilterData filter) {
			Int32 index = this.Data.Filters.IndexOf(filter);
			if (index == this.Data.Filters.Count - 1) {
				return false;
			}//if

			this.Data.Filters.Remove(filter);
			this.Data.Filters.Insert(index + 1, filter);

			return true;
		}

		/// <summary>
		/// index is a position in the list after the filter has been removed from it.
		/// </summary>
		public void MoveFilter(FilterData filter, Int32 index) {
			this.Data.Filters.Remove(filter);
			this.Data.Filters.Insert(index, filter);
		}

		/// <summary>
		/// 登録されたフィルターを全て実行する
		/// </summary>
		/// <param name="text">変換対象テキスト</param>
		/// <returns>変換したテキスト</returns>
		public FilterResult FilterExec(String text) {
			FilterResult result = new FilterResult(text);

			foreach (FilterData filter in this.Data.Filters) {
				filter.Exec(result);

				// A MOVIE or NOTHING result ends the chain; later filters do not run.
				if (result.Type == FilterResult.FilterResultType.MOVIE || result.Type == FilterResult.FilterResultType.NOTHING) {
					return result;
				}//if

				// テキストが0文字
				if (result.FilterText.Length == 0) {
					return result;
				}//if
			}// foreach


			return result;
		} // FilterResult FilterExec(String text)
		#endregion

	} // class ConfigManager
} // namespace Yukarinette.Data
