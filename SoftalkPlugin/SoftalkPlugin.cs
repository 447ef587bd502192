/*
 * Connects the host's plugin lifecycle to the two managers. Loaded reads the settings and takes
 * the icon from the SofTalk path, and Closed saves them. Setting shows the option dialog,
 * recognition start attaches to or launches SofTalk, recognition stop tears that down, and each
 * spoken line is forwarded to SofTalk. Loaded must run first, because SearchSoftalk and the dialog
 * read Data, which Load creates.
 */
namespace Yukarinette.Plugin.Other
{
    /// <summary>
    /// SofTalk クラスに プラグインであることを示す IYukarinetteInterface クラスを継承します。
    /// </summary>
    public class SoftalkPlugin : IYukarinetteInterface
    {
        /// <summary>
        /// SofTalk クラスに Name プロパティを上書きします。
        /// </summary>
        public override string Name
        {
            get
            {
                return @"SofTalk 読み上げ";
            }
        }

        /// <summary>
        /// プラグイン設定マネージャ
        /// </summary>
        private ConfigManager _Manager = new ConfigManager();

        /// <summary>
        /// SofTalkのマネージャ
        /// </summary>
        private SoftalkManager _SoftalkManager = new SoftalkManager();

        /// <summary>
        /// プラグインのアクティブ化
        /// </summary>
        public override void Loaded()
        {
            YukarinetteLogger.Instance.Debug("start.");

            _Manager.Load();

            // The path is empty here when no setting existed and no SofTalk.exe was found.
            IconIMage = YukarinetteCommon.GetIconImage(_Manager.Data.SoftalkPath);

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// プラグインの非アクティブ化
        /// </summary>
        public override void Closed()
        {
            YukarinetteLogger.Instance.Debug("start.");

            _Manager.Save();

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// 設定ダイアログを開く
        /// </summary>
        public override void Setting()
        {
            YukarinetteLogger.Instance.Debug("start.");

            // Fills an empty path by searching before the dialog opens, so the user sees any
            // executable that was found.
            _Manager.SearchSoftalk();

            OptionWindow.Show(_Manager);

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// 音声認識の開始通知
        /// </summary>
        public override void SpeechRecognitionStart()
        {
            YukarinetteLogger.Instance.Debug("start.");

            _Manager.SearchSoftalk();
            // Searching again refills a path that was cleared in the dialog. Create throws
            // YukarinetteException when the path is still empty or the file is missing.
            _SoftalkManager.Create(_Manager.Data.SoftalkPath);

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// 音声認識の停止通知
        /// </summary>
        public override void SpeechRecognitionStop()
        {
            YukarinetteLogger.Instance.Debug("start.");

            // Stops the monitor and kills SofTalk only if this plugin started it.
            _SoftalkManager.Dispose();

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// セリフ出力通知
        /// </summary>
        /// <param name="text">セリフ</param>
        public override void Speech(string text)
        {
            YukarinetteLogger.Instance.Debug("start.");

            // Blocks until SofTalk's play control is enabled again after reading the text.
            _SoftalkManager.Speech(text);

            YukarinetteLogger.Instance.Debug("end.");
        }
    }
}
