/*
 * Loads and saves CeVIOData as UTF-8 XML in the host's plugins settings folder under a fixed file
 * name. Data is null until Load or CreateNewSetting runs. SearchCeVIO reads Data without a null
 * check, so it must come after one of those calls. Save does nothing while Data is null. A missing
 * or unreadable file falls back to default settings, and only the unreadable case tells the user.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml.Serialization;
using VoiceroidPlugin.Core.Data;
using Yukarinette;

namespace VoiceroidPlugin.Core
{
    /// <summary>
    /// CeVIOの制御を行います。
    /// </summary>
    public class CeVIOManager
    {
        /// <summary>CeVIOの設定情報。</summary>
        public CeVIOData Data { get; protected set; }

        /// <summary>CeVIOの設定記憶場所。</summary>
        private string SettingPath { get; set; }

        /// <summary>
        /// Only builds the settings path; no file is touched and Data stays null.
        /// </summary>
        public CeVIOManager()
        {
            YukarinetteLogger.Instance.Debug("start.");

            this.Data = null;

            // パスの設定
            string dir = Path.Combine(YukarinetteCommon.AppSettingFolder, "plugins");
            this.SettingPath = Path.Combine(dir, "CeVIOPlugin.dll.config");

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// 設定情報を不揮発メモリーから取得する。
        /// </summary>
        /// <param name="pluginName">プラグイン名</param>
        public void Load(string pluginName)
        {
            YukarinetteLogger.Instance.Debug("start. pluginName=" + pluginName);

            // 設定ファイルが無ければ。
            if (!File.Exists(this.SettingPath)) {
                YukarinetteLogger.Instance.Info("setting file not found. SettingPath=" + this.SettingPath);
                this.CreateNewSetting();
                YukarinetteLogger.Instance.Debug("end.");
                return;
            }

            // Xmlファイルの読み込み
            try {
                // Any failure here, whether I/O or malformed XML, is handled by the catch below.
                using (FileStream stream = new FileStream(this.SettingPath, FileMode.Open)) {
                    using (StreamReader reader = new StreamReader(stream, Encoding.UTF8)) {
                        XmlSerializer serializer = new XmlSerializer(typeof(CeVIOData));
                        this.Data = (CeVIOData)serializer.Deserialize(reader);
                    }
                }
                YukarinetteLogger.Instance.Info("setting load ok. SettingPath=" + this.SettingPath);
            } catch (Exception ex) {
                YukarinetteLogger.Instance.Error(ex);
                // The unreadable file is left on disk until the next Save overwrites it with these
                // defaults.
                this.CreateNewSetting();
                YukarinetteConsoleMessage.Instance.WriteMessage(pluginName + " の設定ファイルが読み取れませんでした。初期値で動作します。");
            }
            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// 設定情報を不揮発メモリーに保存する。
        /// </summary>
        public void Save()
        {
            YukarinetteLogger.Instance.Debug("start. pluginName=CeVIO");

            // 設定が更新されていないので、保存しない。
            if (this.Data == null) {
                YukarinetteLogger.Instance.Info("save data is null.");
                YukarinetteLogger.Instance.Debug("end.");
                return;
            }

            try {
                // ディレクトリの確認
                if (!Directory.Exists(Path.GetDirectoryName(this.SettingPath))) {
                    Directory.CreateDirectory(Path.GetDirectoryName(this.SettingPath));
                }

                // Xmlファイルの保存
                using (FileStream stream = new FileStream(this.SettingPath, FileMode.Create)) {
                    using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8)) {
                        XmlSerializer serializer = new XmlSerializer(typeof(CeVIOData));
                        serializer.Serialize(writer, this.Data);
                    }
                }
                YukarinetteLogger.Instance.Info("setting save ok. SettingPath=" + this.SettingPath);
            } catch (Exception ex) {
                YukarinetteLogger.Instance.Error(ex);
                YukarinetteConsoleMessage.Instance.WriteMessage("CeVIO の設定ファイルの保存に失敗しました。");
            }
            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// 新規の設定データを作成する。
        /// </summary>
        public void CreateNewSetting()
        {
            YukarinetteLogger.Instance.Debug("start.");
            this.Data = new CeVIOData();
            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// Searches only while CeVIOPath is empty, taking the first candidate that exists in array
        /// order. For example, with candidates a.exe and b.exe where only b.exe exists, the result
        /// is b.exe. If none exist, the path stays empty. A path already set is not checked again.
        /// </summary>
        public void SearchCeVIO(string[] cevioPath)
        {
            YukarinetteLogger.Instance.Debug("start.");

            // 未探索の場合だけCeVIO探索する
            if (string.IsNullOrEmpty(this.Data.CeVIOPath)) {
                foreach (string path in cevioPath) {
                    if (File.Exists(path)) {
                        YukarinetteLogger.Instance.Info("CeVIO discovery. path=" + path);
                        this.Data.CeVIOPath = path;
                        break;
                    }
                }
            }
            else {
                YukarinetteLogger.Instance.Info("CeVIO path setting ok.");
            }
            YukarinetteLogger.Instance.Debug("end.");
        }
    }
}
