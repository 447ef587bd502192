/*
 * Loads and saves Voiceroid2Data as UTF-8 XML in the host's plugins folder under a caller-given
 * file name. The caller-given name labels log lines and user messages. Load either reads the file
 * or builds new settings and searches candidate paths. When the stored version differs from the
 * running assembly, Load replaces the default preset JSON with the table from the supplied preset
 * type. Data is null until Load or CreateNewSetting runs, and Save skips while it is null.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using Yukarinette;

namespace VoiceroidPlugin.Core
{
    /// <summary>
    /// ボイスロイド2系の制御を行います。
    /// </summary>
    public class Voiceroid2Manager
    {
        /// <summary>不揮発メモリの設定ファイルへのパス。</summary>
        private string _SettingPath;

        /// <summary>制御名。</summary>
        private string _Name;

        /// <summary>ボイスロイドの設定情報。</summary>
        public Voiceroid2Data Data { get; protected set; }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="name">このオブジェクトの名前。</param>
        /// <param name="filename">設定ファイルに付ける名前。</param>
        public Voiceroid2Manager(string name, string filename)
        {
            YukarinetteLogger.Instance.Debug("start.");
            string path = Path.Combine(YukarinetteCommon.AppSettingFolder, "plugins");
            _SettingPath = Path.Combine(path, filename);
            _Name = name;
            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>設定情報を不揮発メモリーから取得する。</summary>
        /// <param name="voiceroid2Path">探索するボイスロイド２の場所。</param>
        /// <param name="voiceroid2VoicePresetPath">探索するボイスプリセットの場所。</param>
        /// <param name="voicePreset">使用するプリセットのクラス型。</param>
        public void Load(string[] voiceroid2Path, string[] voiceroid2VoicePresetPath, Type voicePreset)
        {
            YukarinetteLogger.Instance.Debug("start. settingPath=" + _SettingPath + ", name=" + _Name);

            // 設定ファイルが無ければ。
            if (!File.Exists(_SettingPath)) {
                YukarinetteLogger.Instance.Info("setting file not found. settingPath=" + _SettingPath);
                // New settings also search the candidate lists for the executable and preset file.
                CreateNewSetting(voiceroid2Path, voiceroid2VoicePresetPath);
                YukarinetteLogger.Instance.Debug("end.");
                return;
            }

            // Xmlファイルの読み込み
            try {
                using (FileStream stream = new FileStream(_SettingPath, FileMode.Open)) {
                    using (StreamReader reader = new StreamReader(stream, System.Text.Encoding.UTF8)) {
                        XmlSerializer serializer = new XmlSerializer(typeof(Voiceroid2Data));
                        this.Data = (Voiceroid2Data)serializer.Deserialize(reader);
                    }
                }
                // バージョンの違いにより設定を初期化
                if (this.Data.Version != Assembly.GetExecutingAssembly().GetName().Version.ToString()) {
                    // If the type does not fit, the exception falls into the catch below and all
                    // settings are reset to new ones.
                    BaseVoicePreset preset = (BaseVoicePreset)Activator.CreateInstance(voicePreset, this.Data);
                    this.Data.DefaultPresetJson = preset.DefaultPresetJson();
                }

                // The current version is stamped only in memory; the file is updated on the next
                // Save.
                this.Data.Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

                YukarinetteLogger.Instance.Info("setting load ok. settingPath=" + _SettingPath);
            } catch (Exception ex) {
                YukarinetteLogger.Instance.Error(ex);
                // A loaded file with empty paths is not searched here; the search runs only
                // through CreateNewSetting in this class.
                CreateNewSetting(voiceroid2Path, voiceroid2VoicePresetPath);
                YukarinetteConsoleMessage.Instance.WriteMessage(_Name + " の設定ファイルが読み取れませんでした。初期値で動作します。");
            }
            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>設定情報を不揮発メモリーに保存する。</summary>
        public void Save()
        {
            YukarinetteLogger.Instance.Debug("start. name=" + _Name);

            // 設定が更新されていないので、保存しない。
            if (this.Data == null) {
                YukarinetteLogger.Instance.Info("save data is null.");
                YukarinetteLogger.Instance.Debug("end.");
                return;
            }

            try {
                // ディレクトリの確認
                if (!Directory.Exists(Path.GetDirectoryName(_SettingPath))) {
                    Directory.CreateDirectory(Path.GetDirectoryName(_SettingPath));
                }

                // Xmlファイルの保存
                using (FileStream stream = new FileStream(_SettingPath, FileMode.Create)) {
                    using (StreamWriter writer = new StreamWriter(stream, System.Text.Encoding.UTF8)) {
                        XmlSerializer serializer = new XmlSerializer(typeof(Voiceroid2Data));
                        serializer.Serialize(writer, this.Data);
                    }
                }
                YukarinetteLogger.Instance.Info("setting save ok. settingPath=" + _SettingPath);
            } catch (Exception ex) {
                // Save errors are logged and shown on the console, not rethrown.
                YukarinetteLogger.Instance.Error(ex);
                YukarinetteConsoleMessage.Instance.WriteMessage(_Name + " の設定ファイルの保存に失敗しました。");
            }
            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>新規の設定データを作成する。</summary>
        /// <param name="voiceroid2Path">探索するボイスロイド２の場所。</param>
        /// <param name="voiceroid2VoicePresetPath">探索するボイスプリセットの場所。</param>
        public void CreateNewSetting(string[] voiceroid2Path, string[] voiceroid2VoicePresetPath)
        {
            YukarinetteLogger.Instance.Debug("start.");
            // Replaces any existing Data, so earlier unsaved changes are lost.
            this.Data = new Voiceroid2Data();
            this.SearchVoiceroid(voiceroid2Path, voiceroid2VoicePresetPath);
            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>ボイスロイド2の探索を行う。</summary>
        /// <param name="voiceroid2Path">探索するボイスロイド２の場所。</param>
        /// <param name="voiceroid2VoicePresetPath">探索するボイスプリセットの場所。</param>
        public void SearchVoiceroid(string[] voiceroid2Path, string[] voiceroid2VoicePresetPath)
        {
            YukarinetteLogger.Instance.Debug("start.");

            // 未探索の場合だけボイスロイドを探索する
            if (string.IsNullOrEmpty(this.Data.Voiceroid2Path)) {
                foreach (string path in voiceroid2Path) {
                    if (File.Exists(path)) {
                        YukarinetteLogger.Instance.Info(_Name + " discovery. path=" + path);
                        this.Data.Voiceroid2Path = path;
                        break;
                    }
                }
            }
            else {
                YukarinetteLogger.Instance.Info(_Name + " path setting ok.");
            }

            // 未探索の場合だけボイスプリセットを探索する
            if (string.IsNullOrEmpty(this.Data.Voiceroid2PresetPath)) {
                foreach (string path in voiceroid2VoicePresetPath) {
                    if (File.Exists(path)) {
                        YukarinetteLogger.Instance.Info(_Name + " voice preset discovery. path=" + path);
                        this.Data.Voiceroid2PresetPath = path;
                        break;
                    }
                }
            }
            else {
                YukarinetteLogger.Instance.Info(_Name + " voice preset path setting ok.");
            }

            YukarinetteLogger.Instance.Debug("end.");
        }
    }
}
