/*
 * Ties the host's lifecycle to ConfigManager and TamiyasuTalkEngine. Settings are loaded when the
 * host starts and saved when it closes. When recognition starts, the executable is searched for
 * and started; each recognition result is spoken through it; and it is killed when recognition
 * stops. Both helpers are created with the plugin and live as long as it does.
 */
namespace Yukarinette.Plugin.Other {
    // @see 民安★TALK接続用プラグイン.
    public class TamiyasuTalkPlugin : IYukarinetteInterface {
        // @see 設定管理.
        private ConfigManager _ConfigManager = new ConfigManager();

        // @see 民安★TALK操作エンジン.
        private TamiyasuTalkEngine _Engine = new TamiyasuTalkEngine();


        // @see プラグイン名の取得.
        public override string Name {
            get { return "民安★TALK 連携"; }
        }


        // @see 本体起動時に呼び出される.
        public override void Loaded() {
            YukarinetteLogger.Instance.Debug("start.");
            _ConfigManager.Load();
            YukarinetteLogger.Instance.Debug("end.");
        }

        // @see 本体終了時に呼び出される.
        public override void Closed() {
            YukarinetteLogger.Instance.Debug("start.");
            _ConfigManager.Save();
            YukarinetteLogger.Instance.Debug("end.");
        }

        // @see 設定メニュー選択時に呼び出される.
        public override void Setting() {
            YukarinetteLogger.Instance.Debug("start.");
            // Searching first fills an empty path, so the dialog opens showing a found executable;
            // an existing path is left as it is.
            _ConfigManager.SearchTamiyasuTalk();
            OptionWindow.Show(_ConfigManager);
            YukarinetteLogger.Instance.Debug("end.");
        }


        // @see 音声認識開始時に呼び出されるイベント.
        public override void SpeechRecognitionStart() {
            YukarinetteLogger.Instance.Debug("start.");
            _ConfigManager.SearchTamiyasuTalk();
            // If the path is still empty after the search, Create throws.
            _Engine.Create(_ConfigManager.Data.TamiyasuTalkPath);
            YukarinetteLogger.Instance.Debug("end.");
        }

        // @see 音声認識停止時に呼び出されるイベント.
        public override void SpeechRecognitionStop() {
            YukarinetteLogger.Instance.Debug("start.");
            // The engine object is reused; the next start calls Create again and stores a new
            // process.
            _Engine.Dispose();
            YukarinetteLogger.Instance.Debug("end.");
        }


        // @see 音声認識の結果を取得時に呼び出されるイベント.
        public override void Speech(string text) {
            YukarinetteLogger.Instance.Debug("start.");
            // The path is read on every call, so a change saved in the option window applies to
            // the next result; this call can block for up to 15 seconds.
            _Engine.Speech(_ConfigManager.Data.TamiyasuTalkPath, text);
            YukarinetteLogger.Instance.Debug("end.");
        }
    }
}
