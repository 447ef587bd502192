/*
 * Connects VOICEROID2 to the Yukarinette plugin interface using the same shared manager and
 * controller pair as the GynoidTalk plugin. Only the name, the config file name, the candidate
 * paths and the preset type differ. Loaded creates the manager, loads it with the default editor
 * and preset locations, creates the controller and sets the icon from the stored editor path.
 * SearchVoiceroid runs again before the settings window opens and before the editor is started.
 * Stopping recognition passes AutoExit to Dispose, and closing the plugin saves the data.
 */
using System;
using System.IO;
using Yukarinette;
using VoiceroidPlugin.Core;

namespace Yukarinette.Plugin.Voiceroid2
{
    /// <summary>
    /// VOICEROID2プラグイン
    /// </summary>
    public class Voiceroid2Plugin : IYukarinetteInterface
    {
        /// <summary>
        /// Both stay null until Loaded. Every later call, including GetConfigData, depends on
        /// Loaded having run first.
        /// </summary>
        private Voiceroid2Manager _Manager = null;
        private Voiceroid2Controller _Controller = null;

        /// <summary>
        /// One candidate editor path under the 32-bit Program Files folder, evaluated when the
        /// plugin object is constructed.
        /// </summary>
        private string[] Voiceroid2Path = new string[]{
            Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"AHS\VOICEROID2\VoiceroidEditor.exe"),
        };

        /// <summary>
        /// Candidate user.vpc preset file in the current user's Documents folder. It is passed in
        /// every search together with Voiceroid2Path.
        /// </summary>
        private string[] Voiceroid2VoicePresetPath = new string[]{
            Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), @"VOICEROID2\ボイスプリセット\user.vpc"),
        };

        public override string Name { get { return "VOICEROID2"; } }
        /// <summary>
        /// Used by GetVoiceroid2Data in IYukarinetteInterfaceExtension. It throws a
        /// NullReferenceException if it is read before Loaded.
        /// </summary>
        public Voiceroid2Data GetConfigData { get { return this._Manager.Data; } }

        /// <summary>
        /// プラグイン　ロード
        /// </summary>
        public override void Loaded()
        {
            YukarinetteLogger.Instance.Debug("start.");

            this._Manager = new Voiceroid2Manager(this.Name, "Voiceroid2Plugin.dll.config");
            // Voiceroid2VoicePreset tells the shared manager which preset class this product uses.
            // GynoidTalk passes its own type here.
            this._Manager.Load(this.Voiceroid2Path, this.Voiceroid2VoicePresetPath, typeof(Voiceroid2VoicePreset));

            // Created after Load, with only the plugin name. The editor path is supplied later, to
            // Create.
            this._Controller = new Voiceroid2Controller(this.Name);

            // アイコン画像を取得
            this.IconIMage = YukarinetteCommon.GetIconImage(this._Manager.Data.Voiceroid2Path);

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// プラグイン　クローズ
        /// </summary>
        public override void Closed()
        {
            YukarinetteLogger.Instance.Debug("start.");

            // This is the only point where the manager's data is written back.
            this._Manager.Save();

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// プラグイン　設定表示
        /// </summary>
        public override void Setting()
        {
            YukarinetteLogger.Instance.Debug("start.");

            // Runs the same search as recognition start, so the settings window receives a manager
            // on which SearchVoiceroid has just run.
            this._Manager.SearchVoiceroid(Voiceroid2Path, Voiceroid2VoicePresetPath);
            Voiceroid2SettingWindow.Show(this._Manager);

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// プラグイン　音声認識開始
        /// </summary>
        public override void SpeechRecognitionStart()
        {
            YukarinetteLogger.Instance.Debug("start.");

            // This must run before Create, which reads Data.Voiceroid2Path right after it.
            this._Manager.SearchVoiceroid(Voiceroid2Path, Voiceroid2VoicePresetPath);

            // 製品起動
            this._Controller.Create(this._Manager.Data.Voiceroid2Path);

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// プラグイン　音声認識終了
        /// </summary>
        public override void SpeechRecognitionStop()
        {
            YukarinetteLogger.Instance.Debug("start.");

            // 製品終了
            this._Controller.Dispose(this._Manager.Data.AutoExit);

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// Called for each recognition result. The text is forwarded as is, with no check here that
        /// recognition is running.
        /// </summary>
        public override void Speech(string text)
        {
            YukarinetteLogger.Instance.Debug("start.");

            this._Controller.Speech(text);

            YukarinetteLogger.Instance.Debug("end.");
        }
    }
}
