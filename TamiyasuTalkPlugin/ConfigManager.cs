/*
 * Holds the plugin's one setting, an executable path, and persists it as UTF-8 XML in a file under
 * the host's settings folder, in its plugins subfolder. Load reads that file into Data. When the
 * file is missing or unreadable, Load falls back to CreateNewSetting, which builds an empty
 * ConfigData and fills the path by searching the user's Documents folder, then the Desktop,
 * recursively for vrx.exe. Save writes Data back and creates the folder first if needed. Data is
 * null until Load or CreateNewSetting runs, so SearchTamiyasuTalk depends on one of them having
 * been called first.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using System.Text;


namespace Yukarinette.Plugin.Other {
    // @see TamiyasuTalkPluginのセッティング情報.
    public class ConfigData {
        /// <summary>
        /// The empty string, not null, is the "not found" value that SearchTamiyasuTalk tests with
        /// IsNullOrEmpty; a file without this element also keeps this default.
        /// </summary>
        public string TamiyasuTalkPath { get; set; } = "";
    }

    // @see TamiyasuTalkPluginの設定管理.
    public class ConfigManager {
        /// <summary>
        /// Full path of the settings file, fixed once in the constructor.
        /// </summary>
        private string _SettingPath;

        /// <summary>
        /// OptionWindow writes into this object directly, and Save persists whatever it holds.
        /// </summary>
        public ConfigData Data { get; protected set; }


        public ConfigManager() {
            YukarinetteLogger.Instance.Debug("start.");
            // Example: for an assembly at ...\TamiyasuTalkPlugin.dll the settings file becomes
            // <settings folder>\plugins\TamiyasuTalkPlugin.dll.config.
            string appName = Path.GetFileName(Assembly.GetExecutingAssembly().Location);
            string path = Path.Combine(YukarinetteCommon.AppSettingFolder, "plugins");
            _SettingPath = Path.Combine(path, appName + ".config");
            YukarinetteLogger.Instance.Debug("end.");
        }

        // @see 設定ファイルの読込.
        public void Load() {
            YukarinetteLogger.Instance.Debug("start. pluginName=民安★TALK 連携");

            // 設定ファイルが存在しない場合は新規作成.
            if (!File.Exists(_SettingPath)) {
                YukarinetteLogger.Instance.Info("setting file not found. SettingPath=" + _SettingPath);
                // A missing file is not an error; defaults plus any search result become Data, but
                // nothing is written to disk until Save runs.
                CreateNewSetting();
                YukarinetteLogger.Instance.Debug("end.");
                return;
            }

            try {
                // 設定ファイルの読込.
                using (FileStream f = new FileStream(_SettingPath, FileMode.Open))
                using (StreamReader r = new StreamReader(f, Encoding.UTF8)) {
                    XmlSerializer x = new XmlSerializer(typeof(ConfigData));
                    // A malformed file throws here and is handled by the catch below.
                    Data = (ConfigData)x.Deserialize(r);
                }
                YukarinetteLogger.Instance.Info("setting load ok. SettingPath=" + _SettingPath);
            } catch (Exception e) {
                YukarinetteLogger.Instance.Error(e);
                // Any read failure discards the file's contents and rebuilds the defaults; the bad
                // file stays on disk until Save overwrites it.
                CreateNewSetting();
                YukarinetteConsoleMessage.Instance.WriteMessage("民安★TALK 連携 の設定ファイルが読み取れませんでした。初期値で動作します。");
            }
            YukarinetteLogger.Instance.Debug("end.");
        }

        // @see 設定ファイルの保存.
        public void Save() {
            YukarinetteLogger.Instance.Debug("start. pluginName=民安★TALK 連携");

            // With nothing loaded or created there is nothing to write, so the existing file is
            // left alone.
            if (Data == null) {
                YukarinetteLogger.Instance.Info("save data is null.");
                YukarinetteLogger.Instance.Debug("end.");
                return;
            }

            try {
                //ディレクトリの作成.
                if (!Directory.Exists(Path.GetDirectoryName(_SettingPath))) {
                    // On first run the plugins folder may not exist, and the FileStream below
                    // cannot create missing folders; FileMode.Create then truncates any existing
                    // file.
                    Directory.CreateDirectory(Path.GetDirectoryName(_SettingPath));
                }

                // 設定ファイルの保存.
                using (FileStream f = new FileStream(_SettingPath, FileMode.Create))
                using (StreamWriter w = new StreamWriter(f, Encoding.UTF8)) {
                    var x = new XmlSerializer(typeof(ConfigData));
                    x.Serialize(w, Data);
                }
                YukarinetteLogger.Instance.Info("setting save ok. SettingPath=" + _SettingPath);
            } catch (Exception e) {
                YukarinetteLogger.Instance.Error(e);
                // Failures are reported to the console but not rethrown, so the caller carries on.
                YukarinetteConsoleMessage.Instance.WriteMessage("民安★TALK 連携 の設定ファイルの保存に失敗しました。");
            }
            YukarinetteLogger.Instance.Debug("end.");
        }

        // @see 設定情報の作成.
        public void CreateNewSetting() {
            YukarinetteLogger.Instance.Debug("start.");
            // This replaces whatever Data held, including a path chosen earlier by the user.
            Data = new ConfigData();
            SearchTamiyasuTalk();
            YukarinetteLogger.Instance.Debug("end.");
        }

        // @see 民安★TALKの探索.
        public void SearchTamiyasuTalk() {
            YukarinetteLogger.Instance.Debug("start.");

            // 検出済みならば探索終了.
            if (!string.IsNullOrEmpty(Data.TamiyasuTalkPath)) {
                YukarinetteLogger.Instance.Info("tamiyasu talk path is setting ok.");
                YukarinetteLogger.Instance.Debug("end.");
                return;
            }

            // ドキュメントから探索.
            string path = GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "vrx.exe");
            // GetFiles returns "" when nothing matches, so the length tells found from not found.
            if (0 < path.Length) {
                YukarinetteLogger.Instance.Info("tamiyasu talk discovery. path=" + path);
                Data.TamiyasuTalkPath = path;
                return;
            }

            // デスクトップから探索.
            path = GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "vrx.exe");
            if (0 < path.Length) {
                YukarinetteLogger.Instance.Info("tamiyasu talk discovery. path=" + path);
                Data.TamiyasuTalkPath = path;
                return;
            }
            YukarinetteLogger.Instance.Debug("end.");
        }

        // @see 民安★TALKの実行ファイル検索.
        public string GetFiles(string dir, string searchPattern) {
            // 引数dirの直下にあるファイルを調べる.
            YukarinetteLogger.Instance.Debug("start. dir=" + dir + ", searchPattern=" + searchPattern);
            try {
                // Files directly in dir are checked before any subfolder, and the first match
                // wins. For example, Documents\vrx.exe is chosen over Documents\A\vrx.exe; between
                // sibling folders, the order from GetDirectories decides.
                string[] files = Directory.GetFiles(dir, searchPattern);
                if (files.Length != 0) {
                    YukarinetteLogger.Instance.Debug("end. return=" + files[0]);
                    return files[0];
                }

                //サブフォルダを取得して再帰を使用する。
                foreach (string path in Directory.GetDirectories(dir)) {
                    string file = GetFiles(path, searchPattern);
                    if (0 < file.Length) {
                        YukarinetteLogger.Instance.Debug("end. return=" + file);
                        return file;
                    }
                }
            } catch (Exception) {
            }
            // An exception, such as a folder that cannot be read, drops the rest of this folder's
            // subtree and counts as no match; the calling level then moves on to its next sibling.
            YukarinetteLogger.Instance.Debug("end. return=empty");
            return "";
        }
    }
}
