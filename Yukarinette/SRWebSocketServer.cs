/*
 * Runs the WebSocket endpoint that the recognition page, or an external engine, connects to, and
 * turns its messages into speech or error handling. Start opens the server either on the
 * configured engine port, failing if that port is taken, or on 49513 and then random higher ports
 * until one starts. A new session is accepted only while mWaitConnect exists. With an external
 * engine that handle is created in Start; with the built-in engine it is created in SpeechStart,
 * which opens the page and waits up to 15 s for it to connect. Messages from the main session are
 * parsed on a pool task, and SpeechStop and Dispose send "close" to it and clear the handle.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using SuperSocket.SocketBase;
using SuperWebSocket;
using Yukarinette.Data;
using System.Windows.Interop;
using System.Windows.Threading;

namespace Yukarinette
{
    public class SRWebSocketServer : IDisposable
    {
        /// <summary>
        /// Stays 0 until Start succeeds, then holds the port the server actually listens on.
        /// </summary>
        public int Port { get; protected set; }

        /// <summary>認識情報管理処理</summary>
        private SRWebManager mManager;
        /// <summary>WebSocketサーバー</summary>
        private WebSocketServer mServer;
        /// <summary>乱数</summary>
        private Random mPortRnd;
        /// <summary>受信文字列フォーマット判定</summary>
        private Regex mMessageReg;
        /// <summary>接続待ち</summary>
        private ManualResetEvent mWaitConnect;
        /// <summary>メインセッション</summary>
        private WebSocketSession mMainSession;

        /// <summary>コンストラクタ</summary>
        public SRWebSocketServer(SRWebManager manager)
        {
            YukarinetteLogger.Instance.Debug("start.");
            mManager = manager;
            mPortRnd = new Random();
            // Matches one digit, a colon and the rest: "0:hello" yields groups "0" and "hello",
            // while a two-digit code such as "10:x" does not match.
            mMessageReg = new Regex(@"^(\d):(.*)$");
            // mWaitConnect also acts as the gate for new sessions: while it is null, every
            // incoming connection is closed.
            mWaitConnect = null;
            mServer = null;
            mMainSession = null;
            Port = 0;
            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// Websocket サーバー機能開始
        /// </summary>
        public void Start()
        {
            YukarinetteLogger.Instance.Debug("start.");
            if (mServer != null)
            {
                YukarinetteLogger.Instance.Error("web socket server is already started.");
                throw new InvalidOperationException("WebSocketServer is already started.");
            }

            if (ConfigManager.Instance.Data.IsUse3rdPartyEngine)
            {
                int port = ConfigManager.Instance.Data.EnginePort;
                WebSocketServer server = CreateServer(port);
                // A server that did not reach Running is taken to mean the configured port is
                // busy; it is disposed before the exception so that no half-started server is left
                // behind.
                if (ServerState.Running != server.State)
                {
                    server.Dispose();
                    YukarinetteConsoleMessage.Instance.WriteMessage(
                        $"ポート番号 {port} は既に使われています。設定を見直して音声認識を再度起動してください。");
                    YukarinetteLogger.Instance.Error($"port number {port} is already in use.");
                    throw new YukarinetteException($"ポート番号 {port} は既に使われています。");
                }

                mServer = server;
                Port = port;
                // An external engine may connect at any time, so the gate is opened here rather
                // than in SpeechStart.
                mWaitConnect = new ManualResetEvent(false);
                YukarinetteConsoleMessage.Instance.WriteMessage($"ポート番号 {port} で待ち受けを開始します。");
                YukarinetteLogger.Instance.Info("web socket server start. server=ws://localhost:" + port.ToString());
            }
            else
            {
                int port = 49513;
                WebSocketServer server = CreateServer(port);
                // On failure, random ports from 49514 to 65534 are tried (the upper bound of Next
                // is exclusive); ports may repeat, and the loop goes on until some server runs.
                while (ServerState.Running != server.State)
                {
                    server.Dispose();
                    port = mPortRnd.Next(49514, 65535);
                    server = CreateServer(port);
                }
                mServer = server;
                Port = port;
                YukarinetteConsoleMessage.Instance.WriteMessage("標準の音声認識エンジンを使用します。");
                YukarinetteLogger.Instance.Info("web socket server start. server=ws://localhost:" + port.ToString());
            }
            YukarinetteLogger.Instance.Debug("end.");
        }

        private WebSocketServer CreateServer(int port)
        {
            YukarinetteLogger.Instance.Debug("start. port=" + port.ToString());
            WebSocketServer server = new WebSocketServer();
            // Handlers are attached before Start so that no early connection or message is missed;
            // callers judge success by State afterwards.
            server.Setup(port);
            server.NewMessageReceived += Server_NewMessageReceived;
            server.NewSessionConnected += Server_NewSessionConnected;
            server.Start();
            YukarinetteLogger.Instance.Debug("end.");
            return server;
        }

        /// <summary>
        /// リソース開放
        /// </summary>
        public void Dispose()
        {
            YukarinetteLogger.Instance.Debug("start.");
            if (mServer == null)
            {
                YukarinetteLogger.Instance.Debug("end.");
                return;
            }
            try
            {
                // The page is told to close first; its script then closes itself without sending
                // "1:close".
                if (mMainSession != null)
                {
                    mMainSession.Send("close");
                    mMainSession = null;
                }
                if (mWaitConnect != null)
                {
                    mWaitConnect.Reset();
                    mWaitConnect = null;
                }
                mServer.Dispose();
                mServer = null;
            }
            catch (Exception ex) { YukarinetteLogger.Instance.Error(ex); }
            YukarinetteLogger.Instance.Info("dispose ok.");
            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// 認識開始
        /// </summary>
        public void SpeechStart(string uri)
        {
            YukarinetteLogger.Instance.Debug("start.");
            // Only the built-in engine uses this method; with an external engine there is no page
            // to open, so it throws.
            if (ConfigManager.Instance.Data.IsUse3rdPartyEngine)
            {
                YukarinetteLogger.Instance.Error("server is no use.");
                throw new ObjectDisposedException("Server is no use.");
            }

            if (mServer == null)
            {
                YukarinetteLogger.Instance.Error("server is disposed.");
                throw new ObjectDisposedException("Server is disposed.");
            }
            // A fresh, unset handle opens the gate for one new session, and
            // Server_NewSessionConnected sets it.
            mWaitConnect = new ManualResetEvent(false);
            if (!ConfigManager.Instance.Data.IsUse3rdPartyEngine)
            {
                SRWebEngine.Show(uri);
                // Blocks the caller for up to 15 s, the same length as the page's own self-close
                // timer; on timeout it throws and leaves the handle in place.
                if (!mWaitConnect.WaitOne(15000))
                {
                    YukarinetteLogger.Instance.Error("speech recognition engine has been waiting 15 seconds, start-up was not completed.");
                    throw new YukarinetteException("音声認識エンジンから接続されませんでした。");
                }
            }
            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// 認識停止
        /// </summary>
        public void SpeechStop()
        {
            YukarinetteLogger.Instance.Debug("start.");
            // Unlike SpeechStart, this only logs when the server is gone, and still goes on to
            // clear the session and the handle.
            if (mServer == null)
            {
                YukarinetteLogger.Instance.Warn("server is disposed.");
            }
            if (null != mMainSession)
            {
                YukarinetteLogger.Instance.Info("speech recognition engine send. message=close");
                mMainSession.Send("close");
                mMainSession = null;
            }
            if (null != mWaitConnect)
            {
                mWaitConnect.Reset();
                mWaitConnect = null;
            }
            YukarinetteLogger.Instance.Debug("end.");
        }

        private void Server_NewSessionConnected(WebSocketSession session)
        {
            YukarinetteLogger.Instance.Debug("start.");

            if (null == mWaitConnect)
            {
                YukarinetteLogger.Instance.Info("unknown access.");
                session.Close();
                YukarinetteLogger.Instance.Debug("end.");
                return;
            }

            // The latest accepted connection becomes the main session, and only its messages are
            // acted on.
            mWaitConnect.Set();
            mMainSession = session;
            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// メッセージ受信
        /// </summary>
        private void Server_NewMessageReceived(WebSocketSession session, string value)
        {
            YukarinetteLogger.Instance.Debug("start. value=" + value);
            // The work runs on a pool task so that the server's receive callback returns at once;
            // the main-session check happens when the task runs.
            Task.Run(() =>
            {
                YukarinetteLogger.Instance.Info("speech received task start.");
                if (null == mMainSession || !mMainSession.Equals(session))
                {
                    YukarinetteLogger.Instance.Info("unknown access.");
                    session.Close();
                    YukarinetteLogger.Instance.Info("speech received task end.");
                    return;
                }

                Match m = mMessageReg.Match(value);
                if (3 != m.Groups.Count)
                {
                    YukarinetteLogger.Instance.Info("unknown message. value=" + value);
                    YukarinetteLogger.Instance.Info("speech received task end.");
                    return;
                }

                int num = int.Parse(m.Groups[1].Value);
                string message = m.Groups[2].Value;
                YukarinetteLogger.Instance.Info("recive message. num=" + num.ToString() + ", message=" + message);
                // These codes come from the page script: 0 sends the recognized text to the
                // plugins to be spoken, 1 passes an error or a window close to the manager, and 2
                // and 3 only print a retry notice. Any other digit is ignored.
                switch (num)
                {
                    case 0:
                        PluginManager.Instance.Speech(message);
                        break;
                    case 1:
                        mManager.SpeechError(message);
                        break;
                    case 2:
                        YukarinetteConsoleMessage.Instance.WriteMessage(
                            "音声認識エンジンでネットワーク帯域不足のエラーが発生しました。再試行します。");
                        break;
                    case 3:
                        YukarinetteConsoleMessage.Instance.WriteMessage(
                            "音声認識エンジンでサービスエラーが発生しました。再試行します。");
                        break;
                }
                YukarinetteLogger.Instance.Info("speech received task end.");
            });
            YukarinetteLogger.Instance.Debug("end.");
        }
    }
}
