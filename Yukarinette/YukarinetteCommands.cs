using System.Windows.Input;

namespace Yukarinette
{
    /// <summary>
    /// メインウィンドウのコマンド
    /// </summary>
    public static class YukarinetteCommands
    {
        /// <summary>音声認識開始</summary>
        public static RoutedUICommand MicOnCommand { get; } = new RoutedUICommand("音声認識開始", "MicOn", typeof(YukarinetteCommands));

        /// <summary>音声認識終了</summary>
        public static RoutedUICommand MicOffCommand { get; } = new RoutedUICommand("音声認識終了", "MicOff", typeof(YukarinetteCommands));

        /// <summary>マイクのミュート</summary>
        public static RoutedUICommand MicMuteCommand { get; } = new RoutedUICommand("ミュート", "MicMute", typeof(YukarinetteCommands));

        /// <summary>ガベージコレクタ起動</summary>
        public static RoutedUICommand GCCommand { get; } = new RoutedUICommand("メモリ開放", "GC", typeof(YukarinetteCommands));
    }
}
