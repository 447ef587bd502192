/*
 * Drives a SofTalk window through UI Automation and Win32 messages. Create checks the configured
 * path, then attaches to a running process with that exact executable path or starts one. It waits
 * up to 15 s for the main window, and GetComponent caches the text box handle, the play checkbox
 * element and that checkbox's handle. Speech writes the text into the text box, sends a message to
 * the play control, then polls until that control is enabled again. A background task started by
 * MonitoringSoftalk checks the cached element from another thread, clearing it when SofTalk
 * disappears and reattaching when it reappears. Dispose stops that task and kills only a process
 * this class started.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Automation;

namespace Yukarinette.Plugin.Other
{
    /// <summary>
    /// SofTalkのプロセス操作を行うクラスです
    /// </summary>
    public class SoftalkManager
    {
        /// <summary>
        /// Softalkのプロセスです
        /// </summary>
        private Process _SoftalkProcess = null;

        /// <summary>
        /// Softalkの再生ボタンの要素です。
        /// Softalkの読み上げ終了を見守ります。
        /// </summary>
        private AutomationElement _WaitElement = null;

        /// <summary>
        /// Softalkの起動監視を継続するかどうかです。
        /// </summary>
        private bool _Monitoring = false;

        /// <summary>
        /// Softalkの起動状態を監視するタスクです。
        /// </summary>
        private Task _MonitoringTask = null;

        /// <summary>
        /// The string overload marshals lParam as a text pointer. Speech uses it for both of its
        /// messages, and a null string goes as a null pointer.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        private extern static IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, string lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        private extern static IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);


        /// <summary>
        /// SofTalk の入力テキストのウィンドウハンドルです。
        /// </summary>
        private IntPtr _EdithWnd = IntPtr.Zero;


        /// <summary>
        /// SofTalk の再生ボタンのウィンドウハンドルです。
        /// </summary>
        private IntPtr _SpeakhWnd = IntPtr.Zero;


        /// <summary>
        /// SofTalk I/F の初期化処理を行います
        /// </summary>
        public SoftalkManager()
        {
            YukarinetteLogger.Instance.Debug("start.");

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// Softalk exe が起動しているかどうか調べます
        /// </summary>
        /// <param name="softalkPath">SofTalk exe のパス</param>
        /// <param name="iswait">SofTalk.exe起動待ち</param>
        /// <returns>起動している Softalk exe のエレメント情報。起動していない場合は null</returns>
        public AutomationElement getSoftalkApp(string softalkPath, bool iswait = true)
        {
            YukarinetteLogger.Instance.Debug("start. softalkPath=" + softalkPath);

            // Processes are matched by name first, then by full module path ignoring case, so a
            // SofTalk run from another folder is ignored. For example, C:\A\SofTalk.exe looks up
            // processes named SofTalk.
            foreach (Process p in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(softalkPath)))
            {
                if (string.Equals(softalkPath, p.MainModule.FileName, StringComparison.OrdinalIgnoreCase))
                {
                    YukarinetteLogger.Instance.Info("softalk process discovery.");

                    // メインウィンドウのハンドルが作成されるまで待機する
                    if (iswait)
                    {
                        // While waiting, the loop polls every 100 ms and throws TimeoutException
                        // once 15000 ms have elapsed.
                        Stopwatch sw = new Stopwatch();
                        sw.Start();
                        while (IntPtr.Zero == p.MainWindowHandle)
                        {
                            // UIコントロールをアクティブ状態にするため、待機する
                            Thread.Sleep(100);

                            if (15000 <= sw.ElapsedMilliseconds)
                            {
                                YukarinetteLogger.Instance.Error("softalk process wait error.");

                                throw new TimeoutException("Softalk process has been waiting 15 seconds, start-up was not completed.");
                            }
                        }
                    }
                    else
                    {
                        // Without waiting, a process whose window is not up yet counts as not
                        // found, so the monitor simply retries on its next pass.
                        if (p.MainWindowHandle == IntPtr.Zero)
                        {
                            YukarinetteLogger.Instance.Debug("end. return=null");
                            return null;
                        }
                    }

                    YukarinetteLogger.Instance.Info("softalk window recognition.");

                    // UIクラスのツリーを取得する
                    var form = AutomationElement.FromHandle(p.MainWindowHandle);
                    // Restores the window to its normal state, for example from minimized, before
                    // its controls are used. GetCurrentPattern throws if the window lacks the
                    // window pattern, and Create wraps that exception.
                    WindowPattern windowPattern = (WindowPattern)form.GetCurrentPattern(WindowPattern.Pattern);

                    windowPattern.SetWindowVisualState(WindowVisualState.Normal);

                    YukarinetteLogger.Instance.Debug("end. return=" + p.ProcessName);

                    // Returns at the first matching process, so when several match, only the first
                    // is used.
                    return form;
                }
            }

            YukarinetteLogger.Instance.Debug("end. return=null");

            return null;
        }

        /// <summary>
        /// 指定された Softalk exe を起動し UI クラスのエレメント情報を返します
        /// </summary>
        /// <param name="softalkPath">SofTalk exe のパス</param>
        /// <returns>Softalk exe のエレメント情報</returns>
        public AutomationElement startSoftalkApp(string softalkPath)
        {
            YukarinetteLogger.Instance.Debug("start. softalkPath=" + softalkPath);

            ProcessStartInfo processStartInfo = new ProcessStartInfo()
            {
                FileName = softalkPath,
                WorkingDirectory = Path.GetDirectoryName(softalkPath),
                CreateNoWindow = true,
                UseShellExecute = false
            };

            // Keeping the process here marks it as owned: Dispose kills only this one, never a
            // SofTalk that was already running.
            _SoftalkProcess = Process.Start(processStartInfo);

            YukarinetteLogger.Instance.Info("softalk execute.");

            // メインウィンドウのハンドルが作成されるまで待機する
            Stopwatch sw = new Stopwatch();
            sw.Start();
            // Same 100 ms polling with a 15 s limit as getSoftalkApp, applied to the newly started
            // process.
            while (IntPtr.Zero == _SoftalkProcess.MainWindowHandle)
            {
                // UIコントロールをアクティブ状態にするため、待機する
                Thread.Sleep(100);

                if (15000 <= sw.ElapsedMilliseconds)
                {
                    YukarinetteLogger.Instance.Error("softalk process wait error.");

                    throw new TimeoutException("Softalk process has been waiting 15 seconds, start-up was not completed.");
                }
            }

            YukarinetteLogger.Instance.Info("softalk window recognition.");

            // UIクラスのツリーを取得する
            var form = AutomationElement.FromHandle(_SoftalkProcess.MainWindowHandle);

            YukarinetteLogger.Instance.Debug("end. return=" + _SoftalkProcess.MainWindowHandle.ToString());

            return form;
        }

        /// <summary>
        /// Softalk exeの起動監視処理です
        /// </summary>
        /// <param name="softalkPath">Softalk exe のパス</param>
        public void MonitoringSoftalk(string softalkPath)
        {
            YukarinetteLogger.Instance.Debug("start. softalkPath=" + softalkPath);

            // _Monitoring is the loop's only stop signal; Dispose clears it and then waits for the
            // task to end.
            _Monitoring = true;
            _MonitoringTask = Task.Run(() =>
            {
                YukarinetteLogger.Instance.Info("softalk process monitoring start.");

                while (_Monitoring)
                {
                    try
                    {
                        // 100ms 待機し再度プロセス情報を確認
                        Thread.Sleep(100);

                        // SoftalkのFormWindow要素が取れない場合は再度要素を取得する
                        if (null != _WaitElement)
                        {
                            // While attached, each pass reads IsEnabled only to test that the
                            // element still exists. A failure means SofTalk is gone, so the cached
                            // element and any owned Process object are dropped and the next pass
                            // looks for a new window.
                            try
                            {
                                // ステータスのチェックを行う為のダミー処理
                                var enabled = _WaitElement.Current.IsEnabled;
                                continue;
                            }
                            catch (Exception e)
                            {
                                YukarinetteLogger.Instance.Error(e);
                                YukarinetteLogger.Instance.Info("softalk process is missing.");

                                _WaitElement = null;
                                if (_SoftalkProcess != null)
                                {
                                    // Only the Process object is released here; the process is not
                                    // killed.
                                    _SoftalkProcess.Dispose();
                                    _SoftalkProcess = null;
                                }

                                continue;
                            }
                        }

                        // Detached: SofTalk is looked up without blocking, and null means no
                        // matching process or window yet.
                        var form = getSoftalkApp(softalkPath, false);
                        if (null == form)
                        {
                            continue;
                        }

                        // Reattaching refreshes both window handles and _WaitElement, so Speech
                        // works again without restarting recognition.
                        GetComponent(form);

                        YukarinetteLogger.Instance.Info("softalk window recognition.");
                    }
                    catch (Exception e)
                    {
                        YukarinetteLogger.Instance.Error(e);

                        // Any other failure, for example controls not found yet, clears the
                        // element so the next pass retries attaching.
                        _WaitElement = null;
                    }
                }

                YukarinetteLogger.Instance.Info("softalk process monitoring stop.");
            });

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// Softalk I/F の作成
        /// </summary>
        /// <param name="softalkPath">SofTalk の実行パス。</param>
        public void Create(string softalkPath)
        {
            YukarinetteLogger.Instance.Debug("start. softalkPath=" + softalkPath + ", softalkName=Softalk");

            // Both path checks run before anything is started. Each throws a YukarinetteException
            // carrying the message shown to the user.
            if (string.IsNullOrEmpty(softalkPath))
            {
                YukarinetteLogger.Instance.Error("Softalk exe path is not setting.");

                throw new YukarinetteException("Softalk の設定が行われていません。プラグイン設定を確認してください。");
            }

            if (!File.Exists(softalkPath))
            {
                YukarinetteLogger.Instance.Error("Softalk exe path is noting.");

                throw new YukarinetteException("Softalk の実行ファイルが見つかりません。プラグイン設定を確認してください。");
            }

            try
            {
                // Softalk が起動しているか
                var form = getSoftalkApp(softalkPath);
                // Attaching to a running SofTalk is tried first, waiting up to 15 s for its
                // window. Only when none runs from the configured path is a new one started.
                if (null == form)
                {
                    YukarinetteLogger.Instance.Info("softalk process not found.");

                    // Softalk exe の起動
                    form = startSoftalkApp(softalkPath);
                }

                GetComponent(form);

                YukarinetteLogger.Instance.Info("Softalk manager create.");
            }
            catch (Exception ex)
            {
                YukarinetteLogger.Instance.Error(ex);

                // Every failure, including the 15 s timeouts and missing controls, is rethrown
                // with the original message appended.
                throw new YukarinetteException($"Softalk の認識に失敗しました。{ex.Message}");
            }
            finally
            {
                // The monitor starts whether attaching succeeded or not, so a SofTalk opened later
                // can still be attached. The path checks above throw before this try and start no
                // monitor.
                MonitoringSoftalk(softalkPath);
            }

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// Softalk exe を制御する為に必要な Window 内の Component を取得する
        /// </summary>
        /// <param name="form">UI クラスのエレメント情報ツリー</param>
        private void GetComponent(AutomationElement form)
        {
            // Controls are found by automation id anywhere below the window. If either id is
            // missing, FindFirst returns null and the following .Current throws, which both
            // callers catch.
            YukarinetteLogger.Instance.Debug("start.");

            // Softalk の入力テキストコンポーネント
            this._EdithWnd = new IntPtr(form.FindFirst(TreeScope.Descendants,
                new PropertyCondition(AutomationElement.AutomationIdProperty, "txt内容")).Current.NativeWindowHandle);

            // Softalk の " 再 生 " コンポーネント
            this._WaitElement = form.FindFirst(TreeScope.Descendants,
                new PropertyCondition(AutomationElement.AutomationIdProperty, "chk再生"));

            // The same element serves two roles: its native handle receives the play message, and
            // its IsEnabled state signals both the end of playback and whether SofTalk is still
            // alive.
            this._SpeakhWnd = new IntPtr(_WaitElement.Current.NativeWindowHandle);

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// 終了処理
        /// </summary>
        public void Dispose()
        {
            YukarinetteLogger.Instance.Debug("start.");

            // 監視プロセスの終了
            if (_MonitoringTask != null)
            {
                // Clearing the flag before Wait lets the loop exit after its current pass, at most
                // about one 100 ms sleep later. Wait blocks the caller until then.
                _Monitoring = false;
                _MonitoringTask.Wait();
                _MonitoringTask = null;
            }

            // Softalkプロセスの終了
            if (_SoftalkProcess != null)
            {
                try
                {
                    // Kill failures, for example when the process already exited, are logged and
                    // ignored so the cleanup continues.
                    _SoftalkProcess.Kill();
                }
                catch (Exception ex)
                {
                    YukarinetteLogger.Instance.Error(ex);
                }

                _SoftalkProcess.Dispose();
                _SoftalkProcess = null;
            }

            // Handles and the element are reset so Speech skips until Create runs again.
            _EdithWnd = IntPtr.Zero;
            _SpeakhWnd = IntPtr.Zero;
            _WaitElement = null;

            YukarinetteLogger.Instance.Info("dispose ok.");

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// SofTalk への読み上げ命令を実行します
        /// </summary>
        /// <param name="text">読み上げ文字列</param>
        public void Speech(string text)
        {
            YukarinetteLogger.Instance.Debug("start. text=" + text);

            // Before Create succeeds, after Dispose, or while SofTalk is missing, the text is
            // dropped without error.
            if (null == _WaitElement)
            {
                YukarinetteLogger.Instance.Info("speech skip.");
                return;
            }

            try
            {
                // ステータスのチェックを行う為のダミー処理
                var enabled = _WaitElement.Current.IsEnabled;

                // The text is first written into the SofTalk text box, then the play control gets
                // its message. SendMessage returns only after SofTalk's window has handled each
                // message.
                YukarinetteLogger.Instance.Info("speech start. text=" + text);

                // Softalkの入力に対する読み上げを行う
                IntPtr hresult = SendMessage(_EdithWnd, 0x000c, IntPtr.Zero, text);
                YukarinetteLogger.Instance.Info("Edit sendmessage ret=" + hresult.ToString());

                hresult = SendMessage(_SpeakhWnd, 0x00F5, IntPtr.Zero, null);
                YukarinetteLogger.Instance.Info("Button sendmessage ret=" + hresult.ToString());

                // Softalkの読み上げが完了するまで待つ
                while (!_WaitElement.Current.IsEnabled)
                {
                    // Polls every 100 ms with no time limit. The loop ends when the play control
                    // becomes enabled again, or throws if the element disappears.
                    Thread.Sleep(100);
                }

                YukarinetteLogger.Instance.Info("speech end.");
            }
            catch (ElementNotAvailableException ex)
            {
                // Only a vanished element is handled here, in the same way as in the monitor;
                // other exceptions reach the caller.
                YukarinetteLogger.Instance.Error(ex);
                YukarinetteLogger.Instance.Info("softalk process is missing.");

                _WaitElement = null;
                if (_SoftalkProcess != null)
                {
                    _SoftalkProcess.Dispose();
                    _SoftalkProcess = null;
                }
            }
        }
    }
}
