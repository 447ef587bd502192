/*
 * Singleton that starts and stops speech-recognition servers when FlagManager's IsSpeech flag
 * changes. Starting always brings up the WebSocket server. Unless a third-party engine is
 * configured, it also starts the web server on that socket's port and sends the page URI through
 * the socket. Stopping tears both servers down. Engine errors reported through SpeechError are
 * shown to the user and also stop the servers.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Yukarinette.Data;
using Yukarinette.VWindow;

namespace Yukarinette
{
	/// <summary>
	/// 音声認識の実行管理を行うマネージャです。
	/// </summary>
	public class SRWebManager : IDisposable
	{
		/// <summary>
		/// シングルトンのインスタンスを返します。
		/// </summary>
		public static SRWebManager Instance { get; protected set; }

		/// <summary>
		/// メインウィンドウのハンドルです。
		/// </summary>
		private VMainWindow mMainWindow;

		/// <summary>
		/// 音声認識との通信を行うWEBソケットサーバです。
		/// </summary>
		private SRWebSocketServer mWebSocketServer;

		/// <summary>
		/// 音声認識を行うWEBサーバです。
		/// </summary>
		private SRWebServer mWebServer;

		/// <summary>
		/// 静的のコンストラクタ
		/// </summary>
		static SRWebManager()
		{
			Instance = new SRWebManager();
		}

		/// <summary>
		/// 音声認識の実行管理を行うマネージャのインスタンスを初期化します。
		/// </summary>
		private SRWebManager()
		{
			YukarinetteLogger.Instance.Debug($"start.");

			mWebServer = null;
			mWebSocketServer = null;
			// The constructor also subscribes to FlagManager, so the singleton reacts to IsSpeech
			// changes from the first time the class is used.
			mMainWindow = null;

			// 音声認識機能の有効無効イベントを登録する
			FlagManager.Instance.PropertyChanged += FlagManager_PropertyChanged;

			YukarinetteLogger.Instance.Debug($"end.");
		}

		/// <summary>
		/// マネージャの実行環境を作成
		/// </summary>
		/// <param name="window">メインウィンドウ。</param>
		public void Create(VMainWindow window)
		{
			mMainWindow = window;
		}

		/// <summary>
		/// マネージャのインスタンスを破棄します。
		/// </summary>
		public void Dispose()
		{
			ServerStop();
		}

		/// <summary>
		/// サーバを起動します。
		/// </summary>
		private void ServerStart()
		{
			YukarinetteLogger.Instance.Debug($"start.");

			// WEBソケットサーバを起動
			if (mWebSocketServer == null) {
				// The socket server is created only when none exists and must start first, because
				// the web server needs its Port.
				mWebSocketServer = new SRWebSocketServer(this);
				mWebSocketServer.Start();
			}

			// With a third-party engine only the socket server runs; no web server is started and
			// SpeechStart is not sent.
			if (!ConfigManager.Instance.Data.IsUse3rdPartyEngine) {
				// WEBサーバ起動
				if (mWebServer == null) {
					mWebServer = new SRWebServer(this);
					mWebServer.Start(mWebSocketServer.Port);
				}

				// 音声認識開始を通知
				mWebSocketServer.SpeechStart(mWebServer.RequestUri);
			}
			YukarinetteConsoleMessage.Instance.WriteMessage("音声認識を開始しました。");

			YukarinetteLogger.Instance.Debug($"end.");
		}

		/// <summary>
		/// サーバを終了します。
		/// </summary>
		private void ServerStop()
		{
			YukarinetteLogger.Instance.Debug($"start.");

			// WEBソケットサーバも終了
			if (mWebSocketServer != null) {
				// SpeechStop is sent before Dispose, while the socket server still exists.
				mWebSocketServer.SpeechStop();
				mWebSocketServer.Dispose();
				mWebSocketServer = null;
				YukarinetteLogger.Instance.Info($"WebSocketServer dispose ok.");
			}

			// WEBサーバも終了
			if (mWebServer != null) {
				mWebServer.Dispose();
				mWebServer = null;
				YukarinetteLogger.Instance.Info($"WebServer dispose ok.");
			}

			// This message is written even when neither server was running.
			YukarinetteConsoleMessage.Instance.WriteMessage("音声認識を終了しました。");

			YukarinetteLogger.Instance.Debug($"end.");
		}

		/// <summary>
		/// サーバを再起動します。
		/// </summary>
		public void ServerRefresh()
		{
			YukarinetteLogger.Instance.Debug($"start.");

			// Stopping first means both servers are rebuilt with the current settings, for example
			// after IsUse3rdPartyEngine has changed.
			ServerStop();
			ServerStart();

			YukarinetteLogger.Instance.Debug($"end.");
		}

		/// <summary>
		/// 音声認識エンジンのエラーメッセージ表示処理
		/// </summary>
		/// <param name="message">エラーメッセージ</param>
		public void SpeechError(string message)
		{
			YukarinetteLogger.Instance.Debug($"start. message=" + message);
			YukarinetteLogger.Instance.Info($"engine error. message=" + message);

			// Known engine error codes are replaced with user-facing text. Any other message is
			// shown unchanged.
			switch (message) {
				case "close":
					message = "音声認識エンジンが終了しました。";
					break;
				case "aborted":
					message = "音声認識エンジンでエラーが発生しました(aborted)。\nマイクが接続されていないか、Google Chrome のマイクの設定が存在しません。";
					break;
				case "audio-capture":
					message = "音声認識エンジンでエラーが発生しました(audio-capture)。\nマイクが接続されていないか、Google Chrome のマイクの設定が存在しません。";
					break;
				case "network":
					message = "音声認識エンジンでエラーが発生しました(network)。\n音声認識はネットワーク環境が必須です。ネットワーク環境を確認してください。";
					break;
				case "service-not-allowed":
					message = "音声認識エンジンでエラーが発生しました(service-not-allowed)。";
					break;
				case "not-allowed":
					message = "音声認識エンジンでエラーが発生しました(not-allowed)。\nマイクが接続されていないか、Google Chrome のマイクの設定が存在しないか、マイクの使用許可がキャンセルされました。";
					break;
				case "bad-grammar":
					message = "音声認識エンジンでエラーが発生しました(bad-grammar)。";
					break;
				case "language-not-supported":
					message = "音声認識エンジンでエラーが発生しました(language-not-supported)。";
					break;
			}

			YukarinetteConsoleMessage.Instance.WriteMessage(message);
			// Every reported error stops both servers.
			ServerStop();

			YukarinetteLogger.Instance.Info($"speech error.");

			YukarinetteLogger.Instance.Debug($"end.");
		}

		/// <summary>
		/// 音声認識の有効無効フラグを検知した時の処理です。
		/// </summary>
		/// <param name="sender">イベントの送信元オブジェクト。</param>
		/// <param name="e">イベントのデータ。</param>
		private void FlagManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The work runs on a thread-pool task so the handler returns at once. Only IsSpeech
			// changes act, and the flag is read when the task runs, not when the event was raised.
			Task.Run(() =>
			{
				if ("IsSpeech" == e.PropertyName) {
					if (FlagManager.Instance.IsSpeech) {
						try {
							ServerStart();
						} catch (YukarinetteException ex) {
							// A start failure goes through SpeechError, which also stops any
							// server that had already started.
							SpeechError(ex.Message);
						}
					} else {
						ServerStop();
					}
				}
			});
		}

	}
}
