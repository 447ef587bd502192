/*
 * Serves one HTML page to a browser window that does speech recognition, over a TCP listener that
 * accepts only loopback connections on a port the OS picks. The constructor picks a background
 * image once and keeps it as Base64 for embedding in the page. Start binds the socket and runs an
 * accept loop on a pool task that hands each connection to Responce. Responce reads one request,
 * answers with either a 404 or the page, and closes the connection. The page's script connects
 * back over WebSocket on the port given to Start and reports results there as "code:text". Dispose
 * closes the socket and clears the field, which ends the loop.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Drawing;
using System.Drawing.Imaging;
using Yukarinette.Data;
using Yukarinette.Properties;

namespace Yukarinette
{
    /// <summary>
    /// An instance holds at most one listening socket; Start is allowed only while none is held,
    /// and Dispose returns the instance to that state.
    /// </summary>
    public class SRWebServer : IDisposable
    {
        /// <summary>サーバーURI</summary>
        public string RequestUri
        {
            get { return mSocket.LocalEndPoint.ToString(); }
        }

        /// <summary>認識情報管理処理</summary>
        private SRWebManager mManager;
        /// <summary>メインソケット</summary>
        private Socket mSocket;
        /// <summary>リクエストバッファ</summary>
        private byte[] mRequestBuffer;
        /// <summary>背景画像Base64格納</summary>
        private string mBgBase64;

        /// <summary>コンストラクタ</summary>
        public SRWebServer(SRWebManager manager)
        {
            YukarinetteLogger.Instance.Debug("start.");
            mSocket = null;
            mManager = manager;
            mRequestBuffer = new byte[1024 * 4];
            // ImageConverter turns a resource image into a byte array, which is then
            // Base64-encoded; the default bg image is encoded first and is replaced only if one of
            // the branches below matches.
            var converter = new ImageConverter();
            mBgBase64 = Convert.ToBase64String(
                (byte[])converter.ConvertTo(Resources.bg, typeof(byte[])));
            if (Common.IsGynoid())
            {
                Random rnd = new Random();
                // Next(3) returns 0, 1 or 2, so each of the three images has an equal chance,
                // chosen once per server instance.
                int rndNo = rnd.Next(3);
                if (rndNo == 0)
                {
                    mBgBase64 = Convert.ToBase64String(
                        (byte[])converter.ConvertTo(Resources.bg_flower, typeof(byte[])));
                }
                if (rndNo == 1)
                {
                    mBgBase64 = Convert.ToBase64String(
                        (byte[])converter.ConvertTo(Resources.bg_hime, typeof(byte[])));
                }
                if (rndNo == 2)
                {
                    mBgBase64 = Convert.ToBase64String(
                        (byte[])converter.ConvertTo(Resources.bg_mikoto, typeof(byte[])));
                }
            }
            else if (Common.IsTsuina())
            {
                mBgBase64 = Convert.ToBase64String(
                    (byte[])converter.ConvertTo(Resources.bg_tui, typeof(byte[])));
            }
            else if (Common.IsZunda())
            {
                mBgBase64 = Convert.ToBase64String(
                    (byte[])converter.ConvertTo(Resources.bg_zun, typeof(byte[])));
            }
            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// web サーバー機能開始
        /// </summary>
        public void Start(int port)
        {
            YukarinetteLogger.Instance.Debug("start.");
            // A second Start without an intervening Dispose throws, so the running socket is never
            // silently replaced.
            if (mSocket != null)
            {
                YukarinetteLogger.Instance.Error("web server is already started.");
                throw new InvalidOperationException("WebServer is already started.");
            }

            mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            mSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
            // Port 0 lets the OS pick a free port and Loopback accepts local connections only;
            // RequestUri reports which port was chosen.
            mSocket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            // A backlog of 1 fits the loop below, which serves one connection at a time.
            mSocket.Listen(1);

            YukarinetteLogger.Instance.Info("web server start. server=" + RequestUri);
            Task.Run(() =>
            {
                YukarinetteLogger.Instance.Info("web server task start.");
                // The loop runs until Dispose sets mSocket to null; Dispose also closes the
                // socket, so a blocked Accept throws, the catch logs it at debug level, and the
                // loop condition then fails.
                while (mSocket != null)
                {
                    try
                    {
                        // port is the WebSocket server's port, which goes into the page script; it
                        // is not this listener's port.
                        Responce(mSocket.Accept(), port);
                    }
                    catch (Exception ex)
                    {
                        YukarinetteLogger.Instance.Debug(ex);
                    }
                }
                YukarinetteLogger.Instance.Info("web server task end.");
            });
            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// リソース開放
        /// </summary>
        public void Dispose()
        {
            YukarinetteLogger.Instance.Debug("start.");
            if (mSocket == null)
            {
                YukarinetteLogger.Instance.Debug("end.");
                return;
            }
            try { mSocket.Dispose(); }
            catch (Exception ex) { YukarinetteLogger.Instance.Warn(ex); }
            finally { mSocket = null; }
            YukarinetteLogger.Instance.Info("dispose ok.");
            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// サーバーレスポンス処理
        /// </summary>
        private void Responce(Socket client, int port)
        {
            // Each connection gets exactly one Receive and one reply; the finally block closes the
            // client on every path, including the early returns, and any exception goes on to the
            // accept loop, which logs it.
            YukarinetteLogger.Instance.Debug("start.");
            try
            {
                // クライアントからのメッセージを受信する
                int size = client.Receive(mRequestBuffer);
                // Zero bytes means the peer closed without sending anything, so nothing is sent
                // back.
                if (size == 0)
                {
                    YukarinetteLogger.Instance.Info("unknown access. client=" + client.ToString());
                    YukarinetteLogger.Instance.Debug("end.");
                    return;
                }
                string requestString = Encoding.ASCII.GetString(mRequestBuffer, 0, size);
                // The first chunk is decoded as ASCII and searched anywhere for "GET / HTTP/1.1";
                // any other path, method or version gets a 404 with an empty body.
                if (-1 == requestString.IndexOf("GET / HTTP/1.1"))
                {
                    // クライアントに返すメッセージを作成する
                    var notFoundBuilder = new StringBuilder();
                    notFoundBuilder.Append("HTTP/1.1 404 Not Found\n");
                    notFoundBuilder.Append("Server: SRWebServer\n");
                    notFoundBuilder.Append("Date: " + DateTime.UtcNow.ToString() + "\n");
                    notFoundBuilder.Append("Content-type: text/html\n");
                    notFoundBuilder.Append("Content-length: 0\n");
                    notFoundBuilder.Append("\n");

                    // クライアントにメッセージを送信する
                    var notFoundHeader = Encoding.UTF8.GetBytes(notFoundBuilder.ToString());
                    client.Send(notFoundHeader);
                    YukarinetteLogger.Instance.Info("responce 404. client=" + client.ToString());
                    YukarinetteLogger.Instance.Debug("end.");
                    return;
                }

                // foramer body
                var bodyBuilder = new StringBuilder();
                // The page layout comes from config: SYSTEM builds the fixed status window,
                // CREDITS builds a caption overlay styled from the same settings, and any other
                // value throws, which the accept loop logs.
                var sc = ConfigManager.Instance.Data.SimpleCredites;
                if (SimpleCreditsData.SimpleCreditsType.SYSTEM == sc.Type)
                {
                    bodyBuilder.Append("<!doctype html>");
                    bodyBuilder.Append("<html lang='ja'>");
                    bodyBuilder.Append("<head>");
                    bodyBuilder.Append("<meta charset='utf-8'>");
                    bodyBuilder.Append("<title>" + Common.AppTitle + "</title>");
                    bodyBuilder.Append("<script>");
                    bodyBuilder.Append(@"
// variable
var _msg = null;
var _sts = null;
var _ws = null;
var _ws_flg = false;
var _ws_cls = false;
// event
function onLoad() {
  _msg = document.getElementById('id_msg');
  _sts = document.getElementById('id_sts');
  resizeTo(360, 420);
  _ws = new WebSocket('ws://localhost:" + port.ToString() + @"');
  _ws.onopen = ()=>{
    _ws_flg = true;
    var rr = new Recog();
    _sts.innerHTML = '許可待ち';
    rr.start();
    _msg.innerHTML = '" +
    (Common.IsTsuina() ? "読み上げアプリが起動したら喋るんやで。" : "読み上げアプリが起動したら喋ってください。") +
    @"';
  };
  _ws.onmessage = (e)=>{
    if ('close' == e.data) {
      _ws_cls = true;
      window.close();
    }
  };
  setTimeout(()=>{
    if (_ws_flg) return;
    window.close();
  }, 15000);
}
function onUnload() {
  if (!_ws_cls) _ws.send('1:close');
  _ws.close();
}
// class
var Recog = function() {
  var sr = new webkitSpeechRecognition();
  sr.lang = '" + ConfigManager.Instance.Data.Cultures + @"';
  sr.onstart = ()=>{ _sts.innerHTML = '音声待機' }
  sr.onspeechstart = (e)=>{ _sts.innerHTML = '認識中' }
  sr.onresult = (e)=>{
    sr.stop();
    var ret = e.results[0][0].transcript;
    _ws.send('0:' + ret);
    _msg.innerHTML = ret;
  }
  sr.onerror = (e)=>{
    sr.stop();
    switch (e.error) {
    case 'no-speech':
      _msg.innerHTML = '';
      break;
    case 'network':
      _ws.send('2:network');
      break;
    case 'aborted':
      _ws.send('3:aborted');
      break;
    default:
      _msg.innerHTML = 'エラーです。';
      _ws.send('1:' + e.error);
      window.close();
      break;
    }
  }
  sr.onend = ()=>{ sr.start() }
  this.start = ()=>{ sr.start() }
}
");
                    bodyBuilder.Append("</script>");
                    bodyBuilder.Append("<style>");
                    bodyBuilder.Append("*{margin:0;padding:0}");
                    // The background chosen in the constructor is embedded as a data URL, so the
                    // browser needs no second request, which this server would answer with a 404.
                    bodyBuilder.Append("BODY{background:url('data:image/png;base64," + mBgBase64 + "') no-repeat;margin:220px 0 0 40px}");
                    bodyBuilder.Append("DIV{display:table-cell;height:120px;width:240px;vertical-align:middle;text-align:center}");
                    bodyBuilder.Append("P{font-family:'Meiryo UI';font-size:24px;display:inline-block;text-align:left}");
                    bodyBuilder.Append("</style>");
                    bodyBuilder.Append("</head>");
                    // Key presses and the context menu are suppressed in the page; onload and
                    // onunload drive the WebSocket lifecycle in the script above.
                    bodyBuilder.Append("<body onload='onLoad()' onunload='onUnload()' onkeydown='return false' oncontextmenu='return false'>");
                    bodyBuilder.Append("<div style='position:absolute;top:0;left:0;width:100%;height:100%;'></div>");
                    bodyBuilder.Append("<div><p id='id_msg'>準備中です。</p></div>");
                    bodyBuilder.Append("<div style='display:block;position:absolute;bottom:0px;left:0px;background:#fff;height:auto;width:50%'>認識状況：<span id='id_sts'>起動中</span></div>");
                    // Shows the configured recognition language, the same value the script assigns
                    // to sr.lang.
                    bodyBuilder.Append("<div style='display:block;position:absolute;bottom:0px;left:50%;background:#fff;height:auto;width:50%'>認識言語：" + ConfigManager.Instance.Data.Cultures + "</div>");
                    bodyBuilder.Append("</body>");
                    bodyBuilder.Append("</html>");
                }
                else if (SimpleCreditsData.SimpleCreditsType.CREDITS == sc.Type)
                {
                    bodyBuilder.Append("<!doctype html>");
                    bodyBuilder.Append("<html lang='ja'>");
                    bodyBuilder.Append("<head>");
                    bodyBuilder.Append("<meta charset='utf-8'>");
                    bodyBuilder.Append("<title>" + Common.AppTitle + "</title>");
                    bodyBuilder.Append("<script>");
                    // Uses the same message protocol as the SYSTEM script, with two differences.
                    // First, after 1 s the window is resized again, enlarged by the gap between
                    // the configured size and the measured inner size. For example, with
                    // WindowWidth 800 and an innerWidth of 784, the second call asks for 816,
                    // leaving an 800-pixel client area. Second, every message is written to both
                    // the stroked span and the overlay span.
                    bodyBuilder.Append(@"
// variable
var _msg = null;
var _msg2 = null;
var _ws = null;
var _ws_flg = false;
var _ws_cls = false;
// event
function onLoad() {
  resizeTo(" + sc.WindowWidth.ToString() + "," + sc.WindowHeight.ToString() + @");
  setTimeout(()=>{
    var n=" + sc.WindowWidth.ToString() + @"-window.innerWidth;
    var e=" + sc.WindowHeight.ToString() + @" - window.innerHeight;
    resizeTo(" + sc.WindowWidth.ToString() + @"+n," + sc.WindowHeight.ToString() + @"+e);
  }, 1000);
  _msg = document.getElementById('id_msg');
  _msg2 = document.getElementById('id_msg_overlay');
  _ws = new WebSocket('ws://localhost:" + port.ToString() + @"');
  _ws.onopen = ()=>{
    _ws_flg = true;
    var rr = new Recog();
    rr.start();
    _msg.innerHTML = _msg2.innerHTML = '読み上げアプリが起動したら喋ってください。';
  };
  _ws.onmessage = (e)=>{
    if ('close' == e.data) {
      _ws_cls = true;
      window.close();
    }
  };
  setTimeout(()=>{
    if (_ws_flg) return;
    window.close();
  }, 15*1000);
}
function onUnload() {
  if (!_ws_cls) _ws.send('1:close');
  _ws.close();
}
// class
var Recog = function() {
  var sr = new webkitSpeechRecognition();
  sr.lang = '" + ConfigManager.Instance.Data.Cultures + @"';
  sr.onresult = (e)=>{
    sr.stop();
    var ret = e.results[0][0].transcript;
    _ws.send('0:' + ret);
    _msg.innerHTML = _msg2.innerHTML = ret;
  }
  sr.onerror = (e)=>{
    sr.stop();
    switch (e.error) {
    case 'no-speech':
      _msg.innerHTML = _msg2.innerHTML = '';
      break;
    case 'network':
      _ws.send('2:network');
      break;
    case 'aborted':
      _ws.send('3:aborted');
      break;
    default:
      _msg.innerHTML = _msg2.innerHTML = 'エラーです。';
      _ws.send('1:' + e.error);
      window.close();
      break;
    }
  }
  sr.onend = ()=>{ sr.start() }
  this.start = ()=>{ sr.start() }
}
");
                    bodyBuilder.Append("</script>");
                    bodyBuilder.Append("<style>");
                    bodyBuilder.Append("*{margin:0;padding:0;}");
                    bodyBuilder.Append("HTML{width:100%;height:100%;display:table;}");
                    bodyBuilder.Append("BODY{width:100%;height:100%;display:table-cell;");
                    // Alignment values from config are written into the body's table-cell styling
                    // under their enum names.
                    bodyBuilder.Append("text-align:" + sc.HorizontalPosition.ToString() + ";");
                    bodyBuilder.Append("vertical-align:" + sc.VerticalPosition.ToString() + ";");
                    bodyBuilder.Append("position:relative;");
                    bodyBuilder.Append("background-color:" + sc.BackgroundColor + ";}");
                    
                    var textBold = (sc.TextBold ? "bold" : "normal");
                    var textItalic = (sc.TextItalic ? "italic" : "normal");
                    // Captions sit 15px above the bottom edge unless the vertical position is Top,
                    // in which case they sit 15px below the top edge.
                    var direction = "bottom:15px;";
                    if (System.Windows.VerticalAlignment.Top == sc.VerticalPosition)
                    {
                        direction = "top:15px;";
                    }
                    // Both caption divs share this rule: font, size, colour, weight and style from
                    // config, plus a text stroke TextStrokeSize pixels wide in TextStrokeColor.
                    bodyBuilder.Append("DIV{position:absolute;" + direction + "width:100%;font-family:'" + sc.TextFont + "';font-size:" + sc.TextSize.ToString() + "px;color:" + sc.TextColor + ";font-weight:" + textBold + ";font-style:" + textItalic + ";-webkit-text-stroke:" + sc.TextStrokeSize.ToString() + "px " + sc.TextStrokeColor + ";}");

                    bodyBuilder.Append("</style>");
                    bodyBuilder.Append("</head>");
                    bodyBuilder.Append("<body onload='onLoad()' onunload='onUnload()' onkeydown='return false' oncontextmenu='return false'>");
                    bodyBuilder.Append("<DIV><span id='id_msg' style='margin:15px;'>準備中です。</span></div>");
                    // This stroke-free copy lies at the same absolute position on top of the
                    // stroked one, so the plain fill covers the stroked glyphs and the stroke
                    // shows only around them.
                    bodyBuilder.Append("<DIV style='-webkit-text-stroke-width:0px;'><span id='id_msg_overlay' style='margin:15px;'>準備中です。</span></div>");
                    bodyBuilder.Append("</body>");
                    bodyBuilder.Append("</html>");
                }
                else
                {
                    throw new InvalidOperationException();
                }
                // The body is encoded before the header is built so that Content-length counts
                // UTF-8 bytes rather than characters; the Japanese text makes these two counts
                // differ.
                var byteResponseBody = Encoding.UTF8.GetBytes(bodyBuilder.ToString());

                // クライアントに返すメッセージを作成する
                var resBuilder = new StringBuilder();
                resBuilder.Append("HTTP/1.1 200 OK\n");
                resBuilder.Append("Server: SRWebServer\n");
                resBuilder.Append("Date: " + DateTime.UtcNow.ToString() + "\n");
                resBuilder.Append("Content-type: text/html\n");
                resBuilder.Append("Content-length: " + byteResponseBody.Length.ToString() + "\n");
                resBuilder.Append("\n");

                // クライアントにメッセージを送信する
                var byteResponseHeader = Encoding.UTF8.GetBytes(resBuilder.ToString());
                // Header and body go out in two sends on the same connection, and the finally
                // block closes it afterwards.
                client.Send(byteResponseHeader);
                client.Send(byteResponseBody);
                YukarinetteLogger.Instance.Info("responce 200. client=" + client.ToString());
            }
            finally { client.Close(); }

            YukarinetteLogger.Instance.Debug("end.");
        }
    }
}
