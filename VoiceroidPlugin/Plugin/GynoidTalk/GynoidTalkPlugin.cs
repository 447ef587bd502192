/*
 * Connects GynoidTalk to the Yukarinette plugin interface by pairing a Voiceroid2Manager, which
 * holds the data, with a Voiceroid2Controller, which is given the editor path and the recognized
 * text. Loaded must run first. It builds both objects, calls Load with the default editor and
 * preset locations, and takes the icon from the editor path stored in the data. Setting and
 * SpeechRecognitionStart both call SearchVoiceroid with the same candidate arrays before the
 * manager's data is used. SpeechRecognitionStop passes AutoExit to the controller's Dispose, and
 * Closed writes the manager's data back.
 */
using System;
using System.IO;
using Yukarinette;
using VoiceroidPlugin.Core;

namespace Yukarinette.Plugin.GynoidTalk
{
    /// <summary>
    /// ガイノイドTalkプラグイン
    /// </summary>
    public class GynoidTalkPlugin : IYukarinetteInterface
    {
        /// <summary>
        /// Both fields stay null until Loaded runs. Every other override and GetConfigData
        /// dereferences them, so the host must call Loaded before anything else.
        /// </summary>
        private Voiceroid2Manager _Manager = null;
        private Voiceroid2Controller _Controller = null;

        /// <summary>
        /// Candidate editor locations, built once per instance under the 32-bit Program Files
        /// folder. The one-element array is passed unchanged to both Load and SearchVoiceroid.
        /// </summary>
        private string[] GynoidTalkPath = new string[]{
            Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"Gynoid\GynoidTalk\GynoidTalkEditor.exe"),
        };

        /// <summary>
        /// Candidate user voice preset file under the current user's Documents folder. It is always
        /// passed together with GynoidTalkPath.
        /// </summary>
        private string[] GynoidTalkVoicePresetPath = new string[]{
            Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), @"ガイノイドTalk\ボイスプリセット\user.vpc"),
        };

        public override string Name { get { return "ガイノイドTalk"; } }
        /// <summary>
        /// Lets IYukarinetteInterfaceExtension.GetVoiceroid2Data reach this plugin's data without
        /// knowing the plugin type. It reads _Manager, so it throws a NullReferenceException before
        /// Loaded.
        /// </summary>
        public Voiceroid2Data GetConfigData { get { return this._Manager.Data; } }

        /// <summary>
        /// プラグイン　ロード
        /// </summary>
        public override void Loaded()
        {
            YukarinetteLogger.Instance.Debug("start.");

            this._Manager = new Voiceroid2Manager(this.Name, "GynoidTalk.dll.config");
            // The preset type argument is what sets this plugin apart from the VOICEROID2 plugin,
            // which passes Voiceroid2VoicePreset to the same shared manager.
            this._Manager.Load(this.GynoidTalkPath, this.GynoidTalkVoicePresetPath, typeof(GynoidTalkVoicePreset));

            // The controller needs only the name at this point. The editor path is given to it
            // later, in SpeechRecognitionStart.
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

            // This is the only place in the plugin where the manager's data is saved.
            this._Manager.Save();

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// プラグイン　設定表示
        /// </summary>
        public override void Setting()
        {
            YukarinetteLogger.Instance.Debug("start.");

            // Runs the same search as SpeechRecognitionStart before the manager is handed to the
            // settings window.
            this._Manager.SearchVoiceroid(GynoidTalkPath, GynoidTalkVoicePresetPath);
            GynoidTalkSettingWindow.Show(this._Manager);

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// プラグイン　音声認識開始
        /// </summary>
        public override void SpeechRecognitionStart()
        {
            YukarinetteLogger.Instance.Debug("start.");

            // The search has to come before Create, because Create reads Data.Voiceroid2Path.
            this._Manager.SearchVoiceroid(GynoidTalkPath, GynoidTalkVoicePresetPath);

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
        /// プラグイン　音声認識結果
        /// </summary>
        public override void Speech(string text)
        {
            YukarinetteLogger.Instance.Debug("start.");

            // Each recognized text goes to the controller unchanged. Nothing in this method checks
            // whether recognition was started.
            this._Controller.Speech(text);

            YukarinetteLogger.Instance.Debug("end.");
        }
    }
}
