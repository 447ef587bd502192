/*
 * Keeps the plugin's one setting, the SofTalk executable path, in a UTF-8 XML file under the
 * host's plugins settings folder. The file is named after this assembly with ".config" appended.
 * Load deserializes it with XmlSerializer. When the file is missing or unreadable, Load calls
 * CreateNewSetting, which replaces Data with defaults. SearchSoftalk then fills an empty path by
 * searching the Personal folder, then the Desktop, for SofTalk.exe. Save writes Data back,
 * creating the folder first. Data stays null until Load or CreateNewSetting runs, so one of them
 * must come before SearchSoftalk or any read of Data.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;

namespace Yukarinette.Plugin.Other
{
    /// <summary>
    /// XmlSerializer reads and writes this class whole. SoftalkPath starts as the empty string,
    /// which SearchSoftalk treats as unset.
    /// </summary>
    public class ConfigData
    {
        /// <summary>
        /// SofTalk 実行ファイルのパス
        /// </summary>
        public string SoftalkPath { set; get; } = "";
    }

    public class ConfigManager
    {
        private string _SettingPath;
        /// <summary>
        /// Load and CreateNewSetting replace the whole object, while other code changes only its
        /// fields.
        /// </summary>
        public ConfigData Data { protected set; get; }

        public ConfigManager()
        {
            YukarinetteLogger.Instance.Debug("start.");

            // このアセンブリファイルのパスを取得します。
            string fileName = Path.GetFileName(Assembly.GetExecutingAssembly().Location);
            string folder = Path.Combine(YukarinetteCommon.AppSettingFolder, "plugins");
            // For example, an assembly file SoftalkPlugin.dll gives
            // AppSettingFolder\plugins\SoftalkPlugin.dll.config.
            _SettingPath = Path.Combine(folder, fileName + ".config");

            YukarinetteLogger.Instance.Debug("end.");
        }

        public void Load()
        {
            YukarinetteLogger.Instance.Debug("start. pluginName=SofTalk 読み上げ");

            // A missing file is not an error: defaults are built and searched for, and nothing is
            // written to disk until Save.
            if (!File.Exists(_SettingPath))
            {
                YukarinetteLogger.Instance.Info("setting file not found. SettingPath=" + _SettingPath);

                CreateNewSetting();

                YukarinetteLogger.Instance.Debug("end.");
                return;
            }

            try
            {
                // If the file vanishes after the existence check, opening it throws and ends in
                // the catch below, like any XML parse error.
                using (var st = new FileStream(_SettingPath, FileMode.Open))
                using (var sr = new StreamReader(st, Encoding.UTF8))
                {
                    var xs = new XmlSerializer(typeof(ConfigData));
                    Data = (ConfigData)xs.Deserialize(sr);
                }

                YukarinetteLogger.Instance.Info("setting load ok. SettingPath=" + _SettingPath);
            }
            catch (Exception ex)
            {
                YukarinetteLogger.Instance.Error(ex);

                // Any read or deserialize failure falls back to a new default instance with a
                // searched path and tells the user on the console.
                CreateNewSetting();
                YukarinetteConsoleMessage.Instance.WriteMessage("SofTalk 読み上げ の設定ファイルが読み取れませんでした。初期値で動作します。");
            }

            YukarinetteLogger.Instance.Debug("end.");
        }

        public void Save()
        {
            YukarinetteLogger.Instance.Debug("start. pluginName=SofTalk");

            // Skips writing when no settings were ever loaded or created.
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

                // FileMode.Create truncates an existing file, so the new XML fully replaces the
                // old content.
                using (var st = new FileStream(_SettingPath, FileMode.Create))
                using (var sw = new StreamWriter(st, Encoding.UTF8))
                {
                    var xs = new XmlSerializer(typeof(ConfigData));
                    xs.Serialize(sw, Data);
                }

                YukarinetteLogger.Instance.Info("setting save ok. SettingPath=" + _SettingPath);
            }
            catch (Exception ex)
            {
                // Failures are logged and shown on the console but not rethrown, so a caller such
                // as Closed continues normally.
                YukarinetteLogger.Instance.Error(ex);

                YukarinetteConsoleMessage.Instance.WriteMessage("SofTalk の設定ファイルの保存に失敗しました。");
            }

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// 設定情報を作成します。
        /// </summary>
        public void CreateNewSetting()
        {
            YukarinetteLogger.Instance.Debug("start.");

            // Data is replaced before the search, so SearchSoftalk sees an empty path and always
            // searches.
            Data = new ConfigData();

            SearchSoftalk();

            YukarinetteLogger.Instance.Debug("end.");
        }


        /// <summary>
        /// Softalk の起動時処理
        /// </summary>
        public void SearchSoftalk()
        {
            YukarinetteLogger.Instance.Debug("start.");

            // A path that is already set is kept even if that file no longer exists; only an empty
            // path triggers a search.
            if (!string.IsNullOrEmpty(Data.SoftalkPath))
            {
                YukarinetteLogger.Instance.Info("softalk path is setting ok.");

                YukarinetteLogger.Instance.Debug("end.");
                return;
            }

            // The Personal folder is searched first and the Desktop only when nothing is found
            // there. If both searches fail, SoftalkPath stays empty.
            string softalkPath = GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.Personal), @"SofTalk.exe");
            if (0 < softalkPath.Length)
            {
                YukarinetteLogger.Instance.Info("softalk discovery. path=" + softalkPath);

                this.Data.SoftalkPath = softalkPath;
                return;
            }

            softalkPath = GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), @"SofTalk.exe");
            if (0 < softalkPath.Length)
            {
                YukarinetteLogger.Instance.Info("softalk discovery. path=" + softalkPath);

                this.Data.SoftalkPath = softalkPath;
                return;
            }

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// 指定したパスからファイル名で一番上に見つかったファイルのパスを再帰で取得します。
        /// </summary>
        /// <param name="dir">検索開始パス</param>
        /// <param name="searchPattern">ファイル名</param>
        /// <returns>見つかったファイルのパス</returns>
        public string GetFiles(string dir, string searchPattern)
        {
            YukarinetteLogger.Instance.Debug("start. dir=" + dir + ", searchPattern=" + searchPattern);

            try
            {
                // Depth-first search: a match in the current directory wins over any subdirectory.
                // Subdirectories are tried in the order Directory.GetDirectories returns them,
                // stopping at the first hit.
                var files = Directory.GetFiles(dir, searchPattern);
                if (0 < files.Length)
                {
                    YukarinetteLogger.Instance.Debug("end. return=" + files[0]);
                    return files[0];
                }

                foreach (var d in Directory.GetDirectories(dir))
                {
                    var f = GetFiles(d, searchPattern);
                    if (0 < f.Length)
                    {
                        YukarinetteLogger.Instance.Debug("end. return=" + f);
                        return f;
                    }
                }
            }
            catch (Exception)
            {
            }

            // An exception, such as an inaccessible directory, abandons that directory and its
            // remaining subdirectories. The method then returns the empty string, so the parent
            // call goes on with its next sibling.
            YukarinetteLogger.Instance.Debug("end. return=empty");
            return "";
        }

    }
}
