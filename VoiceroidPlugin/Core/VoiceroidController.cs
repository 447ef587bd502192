/*
 * Drives an external speech program through UI Automation and Win32 SendMessage. Create attaches
 * to a running process with the same executable path, or starts one. It then locates the text
 * field, the speak button and a readiness element, and starts a background loop that rediscovers
 * these whenever they stop responding. Speech puts text into the field and presses speak, using
 * one of two message sequences depending on the window layout found. The caller's thread and the
 * monitoring task share the handles, _Type and _WaitComp; Dispose stops the loop and can kill the
 * process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using Yukarinette;


namespace VoiceroidPlugin.Core
{
    public class VoiceroidController
    {
        #region Definitions of internal classes

        /// <summary>
        /// Set only when this class started the program itself. A process found already running is
        /// never stored here, so Dispose(true) kills only a self-started one.
        /// </summary>
        private Process _Process;
        private VoiceroidType _Type;
        /// <summary>
        /// Its IsEnabled is read to tell whether speaking is possible; null means the controls are
        /// not found yet or were cleared.
        /// </summary>
        private AutomationElement _WaitComp;

        /// <summary>
        /// Loop flag for the monitoring task; Dispose sets it false before waiting for the task.
        /// </summary>
        private bool _Monitoring;
        private Task _MonitoringTask;

        private string _Name;

        /// <summary>
        /// UNKNOWN after ClearMember. The other two values are set by GetComponent according to the
        /// layout found, and they choose the message sequence in SpeechControl.
        /// </summary>
        private enum VoiceroidType
        {
            UNKNOWN = 0,

            PLUS_NONE = 1,
            PLUS_EX = 2,
        };
        #endregion

        #region Dll Imports
        /// <summary>
        /// The string overload passes text; the IntPtr overload passes numeric or zero arguments.
        /// With CharSet.Auto, strings are marshalled as Unicode on current Windows.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, string lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
        #endregion

        #region Private Fields

        // VOICEROID edit window hWnd
        private IntPtr _EdithWnd = IntPtr.Zero;

        // speak button hWnd
        private IntPtr _SpeakhWnd = IntPtr.Zero;
        #endregion

        #region Constructors

        public VoiceroidController(string name)
        {
            YukarinetteLogger.Instance.Debug("start.");
            _Name = name;
            YukarinetteLogger.Instance.Debug("end.");
        }
        #endregion

        #region Public Methods

        public void Dispose(bool isExit)
        {
            YukarinetteLogger.Instance.Debug("start.");

            // Stops and waits for the loop first, so the task cannot refill the fields after
            // ClearMember. The wait lasts at least the loop's current 250 ms sleep.
            if (null != _MonitoringTask)
            {
                _Monitoring = false;
                _MonitoringTask.Wait();
                _MonitoringTask = null;
            }

            if (null != _Process)
            {
                // A Kill failure is only logged; the Process object is disposed either way.
                try
                {
                    if (isExit)
                        _Process.Kill();
                }
                catch (Exception e)
                {
                    YukarinetteLogger.Instance.Error(e);
                }
                _Process.Dispose();
                _Process = null;
            }
            ClearMember();

            YukarinetteLogger.Instance.Info("dispose ok.");

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// Resets the found controls and type, so IsCanSpeech returns false until GetComponent
        /// succeeds again. It leaves _Process and the loop untouched.
        /// </summary>
        private void ClearMember()
        {
            YukarinetteLogger.Instance.Debug("start.");

            _Type = VoiceroidType.UNKNOWN;
            _EdithWnd = IntPtr.Zero;
            _SpeakhWnd = IntPtr.Zero;
            _WaitComp = null;

            YukarinetteLogger.Instance.Debug("end.");
        }

        public void Create(string exePath)
        {
            YukarinetteLogger.Instance.Debug("start. path=" + exePath + ", name=" + _Name);

            // A missing or empty path and a nonexistent file are each reported as
            // YukarinetteException, before any process work starts.
            if (string.IsNullOrEmpty(exePath))
            {
                YukarinetteLogger.Instance.Error(_Name + " exe path is not setting.");
                throw new YukarinetteException(_Name + " の設定が行われていません。プラグイン設定を確認してください。");
            }

            if (!File.Exists(exePath))
            {
                YukarinetteLogger.Instance.Error(_Name + " exe path is noting.");
                throw new YukarinetteException(_Name + " の実行ファイルが見つかりません。プラグイン設定を確認してください。");
            }

            // Any failure while attaching, starting, finding controls or starting the monitor is
            // logged and rethrown as YukarinetteException with the inner message appended.
            try
            {

                // Tries a running instance first, waiting up to 15 s for its main window. A new
                // process is started only when no running process matches.
                var form = getVoiceroidApp(exePath, true);
                if (null == form)
                {
                    YukarinetteLogger.Instance.Info(_Name + " process not found.");
                    form = startVoiceroidApp(exePath);
                }

                GetComponent(form);

                YukarinetteLogger.Instance.Info(_Name + " manager create.");

                // Monitoring starts even when GetComponent found too few buttons and left
                // _WaitComp null; the loop then keeps retrying discovery.
                MonitoringVoiceroid(exePath);
            }
            catch (Exception e)
            {
                YukarinetteLogger.Instance.Error(e);
                throw new YukarinetteException(_Name + " の認識に失敗しました。" + e.Message);
            }

            YukarinetteLogger.Instance.Debug("end.");
        }


        private void GetComponent(AutomationElement form)
        {
            YukarinetteLogger.Instance.Debug("start.");

            try
            {
                // There are two layouts. If a descendant with AutomationId "txtMain" exists, the
                // text-pattern element inside it is the edit field, "btnPlay" is the speak button
                // and "btnSaveWave" is the readiness element (PLUS_EX). Otherwise the main window
                // itself receives the edit commands, and the fifth element of class "Button"
                // (index 4) serves as both speak button and readiness element (PLUS_NONE).
                var txtMain = form.FindFirst(TreeScope.Descendants, new PropertyCondition(AutomationElement.AutomationIdProperty, "txtMain"));
                if (null == txtMain)
                {
                    _EdithWnd = new IntPtr(form.Current.NativeWindowHandle);
                    var buttons = form.FindAll(TreeScope.Descendants, new PropertyCondition(AutomationElement.ClassNameProperty, "Button"));
                    // With fewer than five buttons it returns quietly: _EdithWnd is already set
                    // but _WaitComp stays null, so speaking stays disabled.
                    if (5 > buttons.Count)
                        return;

                    _SpeakhWnd = new IntPtr(buttons[4].Current.NativeWindowHandle);
                    _WaitComp = buttons[4];

                    _Type = VoiceroidType.PLUS_NONE;
                }
                else
                {
                    _EdithWnd = new IntPtr(txtMain.FindFirst(TreeScope.Descendants, new PropertyCondition(AutomationElement.IsTextPatternAvailableProperty, true)).Current.NativeWindowHandle);
                    _SpeakhWnd = new IntPtr(form.FindFirst(TreeScope.Descendants, new PropertyCondition(AutomationElement.AutomationIdProperty, "btnPlay")).Current.NativeWindowHandle);
                    _WaitComp = form.FindFirst(TreeScope.Descendants, new PropertyCondition(AutomationElement.AutomationIdProperty, "btnSaveWave"));
                    _Type = VoiceroidType.PLUS_EX;
                }
            }
            catch (Exception e)
            {
                // Clears the fields so no half-set state remains, e.g. after a FindFirst in the
                // PLUS_EX branch returned null and .Current threw, then rethrows.
                YukarinetteLogger.Instance.Error(e);
                ClearMember();
                throw e;
            }

            YukarinetteLogger.Instance.Debug("end.");
        }


        private AutomationElement getVoiceroidApp(string exePath, bool isWait = true)
        {
            YukarinetteLogger.Instance.Debug("start. path=" + exePath);

            // Matches first by the process name derived from the file name, then by full module
            // path ignoring case, so a copy at another path is skipped. The first match wins.
            foreach (var process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exePath)))
            {
                if (!string.Equals(exePath, process.MainModule.FileName, StringComparison.OrdinalIgnoreCase))
                    continue;

                YukarinetteLogger.Instance.Info(_Name + " process discovery.");

                // When isWait is true, it polls every 250 ms and throws TimeoutException once
                // 15000 ms pass without a main window. When false, it returns null at once so the
                // monitor can retry on its next pass.
                if (isWait)
                {
                    // ウィンドウハンドルが作られるまでここで待つ
                    var sw = Stopwatch.StartNew();
                    while (IntPtr.Zero == process.MainWindowHandle)
                    {
                        Thread.Sleep(250);
                        if (15000 <= sw.ElapsedMilliseconds)
                        {
                            YukarinetteLogger.Instance.Error(_Name + " process wait error.");
                            throw new TimeoutException(_Name + " process has been waiting 15 seconds, start-up was not completed.");
                        }
                    }
                }
                else
                {
                    if (IntPtr.Zero == process.MainWindowHandle)
                    {
                        YukarinetteLogger.Instance.Debug("end. return=null");
                        return null;
                    }
                }

                YukarinetteLogger.Instance.Info(_Name + " window recognition.");

                var form = AutomationElement.FromHandle(process.MainWindowHandle);

                // GetCurrentPattern throws if the window does not support WindowPattern.
                var window = (WindowPattern)form.GetCurrentPattern(WindowPattern.Pattern);

                // 最小化されていれば通常表示に戻す
                window.SetWindowVisualState(WindowVisualState.Normal);

                YukarinetteLogger.Instance.Debug("end. return=vform");
                return form;
            }

            YukarinetteLogger.Instance.Debug("end. return=null");
            return null;
        }


        private AutomationElement startVoiceroidApp(string exePath)
        {
            YukarinetteLogger.Instance.Debug("start. path=" + exePath);

            // Starts the executable directly, without the shell, using its own folder as the
            // working directory. The Process is kept so Dispose can kill it.
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = exePath;
            startInfo.WorkingDirectory = Path.GetDirectoryName(exePath);
            startInfo.CreateNoWindow = true;
            startInfo.UseShellExecute = false;

            _Process = Process.Start(startInfo);
            YukarinetteLogger.Instance.Info(_Name + " execute.");

            // ウィンドウハンドルが作られるまでここで待つ
            var sw = Stopwatch.StartNew();
            // Uses the same 250 ms / 15 s polling as the attach path. Unlike that path, it does
            // not restore the window's visual state.
            while (IntPtr.Zero == _Process.MainWindowHandle)
            {
                Thread.Sleep(250);
                if (15000 <= sw.ElapsedMilliseconds)
                {
                    YukarinetteLogger.Instance.Error(_Name + " process wait error.");
                    throw new TimeoutException(_Name + " process has been waiting 15 seconds, start-up was not completed.");
                }
            }

            YukarinetteLogger.Instance.Info(_Name + " window recognition.");

            var form = AutomationElement.FromHandle(_Process.MainWindowHandle);

            YukarinetteLogger.Instance.Debug("end. return=vform");
            return form;
        }


        private void MonitoringVoiceroid(string exePath)
        {
            YukarinetteLogger.Instance.Debug("start. path=" + exePath);

            // The body runs on a thread-pool task. Every 250 ms it does nothing while the
            // readiness element responds; otherwise it looks for the window without waiting and
            // rediscovers controls. For example, once the program closes, IsCanSpeech throws and
            // clears the fields. The next pass sees _WaitComp null and keeps calling
            // getVoiceroidApp until a window appears.
            _Monitoring = true;
            _MonitoringTask = Task.Run(() =>
            {
                YukarinetteLogger.Instance.Info(_Name + " process monitoring start.");
                while (_Monitoring)
                {
                    try
                    {
                        Thread.Sleep(250);

                        // 操作可能でなければフォームを探し直す
                        if (IsCanSpeech())
                            continue;

                        var form = getVoiceroidApp(exePath, false);
                        if (null == form)
                            continue;

                        GetComponent(form);

                        YukarinetteLogger.Instance.Info(_Name + " window recognition.");
                    }
                    catch (Exception e)
                    {
                        // Errors never end the loop; they are logged, and a self-started _Process
                        // is released.
                        YukarinetteLogger.Instance.Error(e);
                        if (null != _Process)
                        {
                            _Process.Dispose();
                            _Process = null;
                        }
                    }
                }

                YukarinetteLogger.Instance.Info(_Name + " process monitoring stop.");
            });

            YukarinetteLogger.Instance.Debug("end.");
        }


        /// <summary>
        /// Skips silently when no controls are known. Errors are logged, not rethrown, so the
        /// caller never sees a failure, and a self-started _Process is released.
        /// </summary>
        public void Speech(string text)
        {
            YukarinetteLogger.Instance.Debug("start. text=" + text);
            try
            {
                if (!IsCanSpeech())
                {
                    YukarinetteLogger.Instance.Info("speech skip.");
                    return;
                }

                YukarinetteLogger.Instance.Info("speech start. text=" + text);

                SpeechControl(text);

                YukarinetteLogger.Instance.Info("speech end.");
            }
            catch (Exception e)
            {
                YukarinetteLogger.Instance.Error(e);
                YukarinetteLogger.Instance.Info(_Name + " process is missing.");
                if (null != _Process)
                {
                    _Process.Dispose();
                    _Process = null;
                }
            }
            YukarinetteLogger.Instance.Debug("end.");
        }


        private void SpeechControl(string text)
        {
            YukarinetteLogger.Instance.Debug("start. text=" + text);

            try
            {
                // Reading IsEnabled up front throws if the element is gone, before any message is
                // sent.
                var isEnable = _WaitComp.Current.IsEnabled;

                var ret = IntPtr.Zero;
                // PLUS_EX writes the text directly and waits for completion. PLUS_NONE goes
                // through the clipboard with two command messages to the window and returns right
                // after pressing the button. UNKNOWN sends nothing.
                if (VoiceroidType.PLUS_EX == _Type)
                {
                    // テキストエディットの内容を指定
                    ret = SendMessage(_EdithWnd, 0x000C, IntPtr.Zero, text);
                    YukarinetteLogger.Instance.Info(string.Format("Edit sendmessage ret={0}", ret));

                    // 再生ボタンを押す
                    ret = SendMessage(_SpeakhWnd, 0x00F5, IntPtr.Zero, IntPtr.Zero);

                    YukarinetteLogger.Instance.Info(string.Format("Button sendmessage ret={0}", ret));
                    // Waits 250 ms, then polls every 100 ms until the readiness element is enabled
                    // again. Speech therefore blocks with no time limit until that happens.
                    Thread.Sleep(250);

                    while (!_WaitComp.Current.IsEnabled)
                    {
                        Thread.Sleep(100);
                    }

                }
                else if (VoiceroidType.PLUS_NONE == _Type)
                {
                    // テキストエディットを選択
                    ret = SendMessage(_EdithWnd, 0x0111, new IntPtr(0x2E), IntPtr.Zero);
                    YukarinetteLogger.Instance.Info(string.Format("Edit sendmessage ret={0}", ret));

                    // クリップボードを指定
                    Exception clipError = null;
                    // The clipboard needs an STA thread, so the text is set on a dedicated STA
                    // thread that this thread joins. Any exception from it is carried out through
                    // clipError and rethrown here, before the paste is sent.
                    var clip = new Thread(() =>
                    {
                        try
                        {
                            Clipboard.SetText(text);
                        }
                        catch (Exception e)
                        {
                            clipError = e;
                        }
                    });
                    clip.SetApartmentState(ApartmentState.STA);
                    clip.Start();
                    clip.Join();
                    if (null != clipError)
                        throw clipError;

                    // テキストエディットにペースト
                    ret = SendMessage(_EdithWnd, 0x0111, new IntPtr(0x38), IntPtr.Zero);
                    YukarinetteLogger.Instance.Info(string.Format("Edit sendmessage ret={0}", ret));

                    // 再生ボタンを押す
                    ret = SendMessage(_SpeakhWnd, 0x00F5, IntPtr.Zero, IntPtr.Zero);
                    YukarinetteLogger.Instance.Info(string.Format("Button sendmessage ret={0}", ret));

                }
            }
            catch (Exception e)
            {
                // Clears the found controls, so IsCanSpeech reports false until the monitor
                // rediscovers them, then rethrows to Speech.
                YukarinetteLogger.Instance.Error(e);
                YukarinetteLogger.Instance.Info(_Name + " process is missing.");
                ClearMember();
                throw e;

            }
            YukarinetteLogger.Instance.Debug("end.");
        }

        private bool IsCanSpeech()
        {
            YukarinetteLogger.Instance.Debug("start.");

            // まだ取得できていない状態チェック
            if (null == _WaitComp)
            {
                YukarinetteLogger.Instance.Debug("end. return=false");
                return false;
            }

            // This is only a probe: returning true means the element still answers, not that it is
            // enabled. If the read throws, the fields are cleared and the exception propagates;
            // the monitor loop and Speech each catch it.
            try
            {
                var isEnable = _WaitComp.Current.IsEnabled;
            }
            catch (Exception e)
            {
                YukarinetteLogger.Instance.Error(e);
                YukarinetteLogger.Instance.Info(_Name + " process is missing.");
                ClearMember();
                throw e;
            }

            YukarinetteLogger.Instance.Debug("end. return=true");
            return true;
        }
        #endregion
    }
}
