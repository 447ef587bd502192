/*
 * Drives a separate desktop speech application through UI Automation and MSAA handles. Create
 * either attaches to a running instance of the given executable or starts one, waits up to 15
 * seconds for its main window, caches four controls found by a fixed child-index path, and then
 * starts a background monitoring task. Speech writes text into the cached text box, presses the
 * speak control and blocks until the wait control is enabled again. The monitor and Speech share
 * the cached control fields: when a control access throws, the fields are cleared and the monitor
 * reloads them from a fresh window lookup. Dispose stops the monitor first and only then releases
 * or kills the process this instance started.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Automation;
using Yukarinette;

namespace VoiceroidPlugin.Core
{
    /// <summary>
    /// VOICEROID2操作インターフェースクラス
    /// </summary>
    public class Voiceroid2Controller
    {
        /// <summary>VOICEROID2プロセス</summary>
        protected Process _Voiceroid2Process = null;
        /// <summary>Voiceroid2テキスト入力欄</summary>
        private MSAA _TextBox = null;
        /// <summary>Voiceroid2再生ボタン</summary>
        private MSAA _SpeakBtn = null;
        /// <summary>Voiceroid2停止ボタン</summary>
        private MSAA _StopBtn = null;
        /// <summary>Voiceroid2操作可否コンポーネント</summary>
        private MSAA _WaitComp = null;
        /// <summary>監視タスク活性化フラグ</summary>
        private bool _Monitoring = false;
        /// <summary>監視タスク</summary>
        private Task _MonitoringTask = null;
        /// <summary>応答惰性ソフト名称</summary>
        private string _Name = null;

        /// <summary>
        /// Only stores the name, which is later matched against the start of the main window title;
        /// nothing is looked up until Create is called.
        /// </summary>
        public Voiceroid2Controller(string name)
        {
            YukarinetteLogger.Instance.Debug("start.");
            _Name = name;
            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// Stops the monitor by clearing the shared flag and waiting for the task, which ends after
        /// its current 250 ms sleep and iteration; this has to happen before the fields are
        /// cleared, or the monitor could refill them afterwards.
        /// </summary>
        public virtual void Dispose(bool autoExit)
        {
            YukarinetteLogger.Instance.Debug("start.");

            if (_MonitoringTask != null)
            {
                _Monitoring = false;
                _MonitoringTask.Wait();
                _MonitoringTask = null;
            }

            // The process object is only set when this instance launched the executable, so
            // autoExit never kills an instance that was already running when Create attached to
            // it; a failed Kill is logged and the handle is still released.
            if (_Voiceroid2Process != null)
            {
                try
                {
                    if (autoExit) { _Voiceroid2Process.Kill(); }
                }
                catch (Exception error)
                {
                    YukarinetteLogger.Instance.Error(error);
                }

                _Voiceroid2Process.Dispose();
                _Voiceroid2Process = null;
            }

            // With the controls cleared, IsCanSpeech returns false, so a later Speech call is
            // skipped instead of touching stale handles.
            ClearMember();

            YukarinetteLogger.Instance.Info("dispose ok.");
            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// Drops every cached control handle; the monitoring loop reads the resulting null wait
        /// control as the signal to look for the window again.
        /// </summary>
        private void ClearMember()
        {
            YukarinetteLogger.Instance.Debug("start.");

            _WaitComp = null;
            _TextBox = null;
            _StopBtn = null;
            _SpeakBtn = null;

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// プロセスを生成
        /// </summary>
        /// <param name="exePath">Voiceroid2 実行ファイルパス</param>
        public void Create(string exePath)
        {
            YukarinetteLogger.Instance.Debug($"start. path={exePath}, name={_Name}");

            // These two checks throw before the try block, so their messages reach the caller as
            // they are; every later failure, including the 15-second timeout, is rewrapped with
            // the original message appended.
            if (string.IsNullOrEmpty(exePath))
            {
                YukarinetteLogger.Instance.Error($"{_Name} exe path is not setting.");
                throw new YukarinetteException($"{_Name} の設定が行われていません。プラグイン設定を確認してください。");
            }
            if (!File.Exists(exePath))
            {
                YukarinetteLogger.Instance.Error($"{_Name} exe path is noting.");
                throw new YukarinetteException($"{_Name} の実行ファイルが見つかりません。プラグイン設定を確認してください。");
            }

            try
            {
                // Null means no process runs from this exact path, so a new one is started; if a
                // process exists but its window does not appear within 15 seconds, the
                // TimeoutException is thrown instead of a second copy being launched.
                AutomationElement form = GetVoiceroid2App(exePath);
                if (null == form)
                {
                    YukarinetteLogger.Instance.Info($"{_Name} process not found.");
                    form = startVoiceroid2App(exePath);
                }
                // If the control path cannot be resolved, GetComponent throws here and Create
                // fails before any monitor is started.
                GetComponent(form);

                YukarinetteLogger.Instance.Info($"{_Name} manager create.");

                MonitoringVoiceroid2(exePath);
            }
            catch (Exception error)
            {
                YukarinetteLogger.Instance.Error(error);
                throw new YukarinetteException($"{_Name} の認識に失敗しました。{error.Message}");
            }

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// VOICEROID2プロセスを取得
        /// </summary>
        /// <param name="exePath">VOICEROID2実行ファイルパス</param>
        /// <param name="isWait">ログイン待機するフラグ</param>
        /// <returns>VOICEROID2プロセス</returns>
        private AutomationElement GetVoiceroid2App(string exePath, bool isWait= true)
        {
            YukarinetteLogger.Instance.Debug($"start. path={exePath}");

            // No matching process returns null without waiting, which is how Create decides to
            // launch the executable and how the monitor skips a pass; this process check is not
            // wrapped, so an exception while reading a process module propagates to the caller.
            if (!IsExistVoiceroid2Process(exePath))
            {
                YukarinetteLogger.Instance.Debug("end. return=null");
                return null;
            }

            if (isWait)
            {
                AutomationElement vr2Form = null;

                Stopwatch sw = new Stopwatch();
                sw.Start();
                // Polls every 250 ms and checks the elapsed time after each sleep, so about 60
                // lookups happen before the 15000 ms limit throws; a window that exists but has
                // the wrong title also keeps the loop going.
                while (null == (vr2Form = GetVoiceroid2Form(exePath)))
                {
                    Thread.Sleep(250);
                    if (15000 <= sw.ElapsedMilliseconds)
                    {
                        sw.Stop();
                        YukarinetteLogger.Instance.Error(_Name + " process wait error.");
                        throw new TimeoutException(_Name + " process has been waiting 15 seconds, start-up was not completed.");
                    }
                }
                sw.Stop();

                YukarinetteLogger.Instance.Info($"{_Name} window recognition.");
                YukarinetteLogger.Instance.Debug($"end. return={vr2Form.Current.ProcessId}");

                return vr2Form;
            }
            else
            {
                // The monitor uses this single-lookup branch so a background pass never blocks for
                // 15 seconds.
                AutomationElement vr2Form = GetVoiceroid2Form(exePath);
                if (null == vr2Form)
                {
                    YukarinetteLogger.Instance.Debug("end. return=null");
                    return null;
                }

                YukarinetteLogger.Instance.Info($"{_Name} window recognition.");
                YukarinetteLogger.Instance.Debug($"end. return={vr2Form.Current.ProcessId}");

                return vr2Form;
            }
        }

        /// <summary>
        /// VOICEROID2プロセスを起動
        /// </summary>
        /// <param name="exePath">VOICEROID2実行ファイルパス</param>
        private AutomationElement startVoiceroid2App(string exePath)
        {
            YukarinetteLogger.Instance.Debug($"start. path={exePath}");

            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = exePath;
            // The working directory is the executable's own folder, and UseShellExecute is false
            // so that CreateNoWindow is honoured by Process.Start.
            startInfo.WorkingDirectory = Path.GetDirectoryName(exePath);
            startInfo.CreateNoWindow = true;
            startInfo.UseShellExecute = false;
            // Keeping the Process object is what lets Dispose kill this instance later.
            _Voiceroid2Process = Process.Start(startInfo);
            YukarinetteLogger.Instance.Info($"{_Name} execute.");

            AutomationElement vr2Form = null;

            Stopwatch sw = new Stopwatch();
            sw.Start();
            // Same 250 ms polling and 15-second limit as GetVoiceroid2App; on timeout the started
            // process is left running while the exception propagates.
            while (null == (vr2Form = GetVoiceroid2Form(exePath)))
            {
                Thread.Sleep(250);
                if (15000 <= sw.ElapsedMilliseconds)
                {
                    sw.Stop();
                    YukarinetteLogger.Instance.Error(_Name + " process wait error.");
                    throw new TimeoutException(_Name + " process has been waiting 15 seconds, start-up was not completed.");
                }
            }
            sw.Stop();

            YukarinetteLogger.Instance.Info($"{_Name} window recognition.");
            YukarinetteLogger.Instance.Debug($"end. return={vr2Form.Current.ProcessId}");

            return vr2Form;
        }

        /// <summary>
        /// VOICEROID2起動状態監視タスクを追加
        /// </summary>
        private void MonitoringVoiceroid2(string exePath)
        {
            YukarinetteLogger.Instance.Debug($"start. path={exePath}");

            // The flag is set before the task starts so the loop's first check sees true; Dispose
            // clears it to end the loop.
            _Monitoring = true;
            _MonitoringTask = Task.Run(() =>
            {
                YukarinetteLogger.Instance.Info($"{_Name} process monitoring start.");
                while (_Monitoring)
                {
                    try
                    {
                        Thread.Sleep(250);

                        // True while the cached wait control is still readable, so the loop only
                        // does work after the controls were cleared or never loaded.
                        if (IsCanSpeech()) { continue; }

                        // Single lookup; null means the application is not running or its window
                        // is not ready, and the next pass 250 ms later tries again.
                        AutomationElement form = GetVoiceroid2App(exePath, false);
                        if (null == form) { continue; }

                        GetComponent(form);
                        YukarinetteLogger.Instance.Info($"{_Name} window recognition.");
                    }
                    catch (Exception error)
                    {
                        // Any failure, including IsCanSpeech throwing for a vanished window, only
                        // releases the launched process handle, after which Dispose can no longer
                        // kill that process; the loop keeps running, so a restarted application is
                        // picked up on a later pass.
                        YukarinetteLogger.Instance.Error(error);
                        if (_Voiceroid2Process != null)
                        {
                            _Voiceroid2Process.Dispose();
                            _Voiceroid2Process = null;
                        }
                    }
                }

                YukarinetteLogger.Instance.Info($"{_Name} process monitoring stop.");
            });

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// Voiceroid2で再生
        /// </summary>
        /// <param name="text">再生する文字列</param>
        public void Speech(string text)
        {
            YukarinetteLogger.Instance.Debug($"start. text={text}");

            try
            {
                // False means no controls are cached, for example while the monitor has not yet
                // reattached; the text is dropped, not queued.
                if (!IsCanSpeech())
                {
                    YukarinetteLogger.Instance.Info($"speech skip.");
                    return;
                }

                YukarinetteLogger.Instance.Info($"speech start. text={text}");

                SpeechControl(text);

                YukarinetteLogger.Instance.Info($"speech end.");
            }
            catch (Exception error)
            {
                // Errors are logged and swallowed so the caller keeps running; when the failure
                // came from a control access, the controls were already cleared by the method that
                // threw, leaving reattachment to the monitor.
                YukarinetteLogger.Instance.Error(error);
                YukarinetteLogger.Instance.Info($"{_Name} process is missing.");

                if (_Voiceroid2Process != null)
                {
                    _Voiceroid2Process.Dispose();
                    _Voiceroid2Process = null;
                }
            }

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// VOICEROID2プロセスが生存するかの論理値を取得
        /// </summary>
        /// <param name="exePath">VOICEROID2実行ファイルパス</param>
        /// <returns>true=生存／false=プロセスなし</returns>
        private bool IsExistVoiceroid2Process(string exePath)
        {
            // Candidates are found by process name, which is the file name without its extension,
            // then confirmed by comparing the full module path case-insensitively, so a same-named
            // program in another folder does not count.
            foreach (Process proc in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exePath)))
            {
                if (string.Equals(exePath, proc.MainModule.FileName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// プロセスからVOICEROID2フォームを抽出
        /// </summary>
        /// <param name="exePath">VOICEROID2実行ファイルパス</param>
        /// <returns>AutomationElement:フォーム／null:未検出</returns>
        private AutomationElement GetVoiceroid2Form(string exePath)
        {
            try
            {
                foreach (Process proc in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exePath)))
                {
                    if (string.Equals(exePath, proc.MainModule.FileName, StringComparison.OrdinalIgnoreCase))
                    {
                        // Only the first process whose path matches is examined; a zero main
                        // window handle means its window is not created yet, and null is returned
                        // without checking further processes.
                        if (IntPtr.Zero == proc.MainWindowHandle)
                        {
                            return null;
                        }
                    
                        AutomationElement form = AutomationElement.FromHandle(proc.MainWindowHandle);

                        // The window title must start with the configured name, compared in upper
                        // case: the name "Abc" matches the title "ABC Editor" (index 0) but not
                        // "Editor - abc" (index 9).
                        if (0 != form.Current.Name.ToUpper().IndexOf(_Name.ToUpper()))
                        {
                            return null;
                        }

                        return form;
                    }
                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// プロセスからVOICEROID2コンポーネントを抽出
        /// </summary>
        /// <param name="form">VOICEROID2フォーム（null指定可・何もしない）</param>
        private void GetComponent(AutomationElement form)
        {
            // Null is accepted so a lookup result can be passed straight through.
            if (null == form) { return; }

            YukarinetteLogger.Instance.Debug("start.");

            try
            {
                // The controls are reached by a fixed index path in the window's accessibility
                // tree, and the first four children of the final node are taken in order; a
                // missing index throws, whatever was already assigned is cleared and the exception
                // is rethrown.
                MSAA comp = MSAA.Create(form.Current.NativeWindowHandle).
                    Children[3].
                    Children[3];

                _TextBox = comp.Children[0];
                _SpeakBtn = comp.Children[1];
                _StopBtn = comp.Children[2];
                _WaitComp = comp.Children[3];
            }
            catch (Exception error)
            {
                YukarinetteLogger.Instance.Error(error);
                ClearMember();
                throw error;
            }

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// Voiceroid2操作
        /// </summary>
        /// <param name="text">再生する文字列</param>
        private void SpeechControl(string text)
        {
            YukarinetteLogger.Instance.Debug($"start. text={text}");

            try
            {
                // Reading IsEnabled first probes the wait control, so a vanished window throws
                // before any text is written; the value itself is not used.
                bool valWaitComp = _WaitComp.IsEnabled;

                _TextBox.SetFocus();
                _TextBox.Value = text;
                YukarinetteLogger.Instance.Info($"Edit SetValue OK.");

                _SpeakBtn.SetFocus();
                _SpeakBtn.DefaultAction();
                YukarinetteLogger.Instance.Info($"Speak Button Invoke OK.");

                // The pause gives the application time to disable the wait control after the
                // press; without it the loop below could see the control still enabled and return
                // at once.
                Thread.Sleep(250);

                // Polls every 100 ms for as long as the control stays disabled, so Speech returns
                // only once the application accepts input again.
                while (!_WaitComp.IsEnabled)
                {
                    Thread.Sleep(100);
                }
            }
            catch (Exception error)
            {
                // Clearing the controls makes IsCanSpeech return false, so the monitor goes
                // looking for the window again.
                YukarinetteLogger.Instance.Error(error);
                YukarinetteLogger.Instance.Info($"{_Name} process is missing.");
                ClearMember();
                throw error;
            }

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// VOICEROID2操作可否コンポーネントがテキスト入力可能状態かの論理値を取得
        /// </summary>
        /// <returns>true=操作可能／false=操作不能</returns>
        private bool IsCanSpeech()
        {
            YukarinetteLogger.Instance.Debug("start.");

            // Null means the controls were never loaded or were cleared after a failure.
            if (_WaitComp == null)
            {
                YukarinetteLogger.Instance.Debug("end. return=false");
                return false;
            }

            try
            {
                // Only checks that the control can still be read; the enabled value is discarded,
                // so true is returned even while it is disabled, and Speech then waits inside
                // SpeechControl.
                bool valWaitComp = _WaitComp.IsEnabled;
            }
            catch (Exception error)
            {
                YukarinetteLogger.Instance.Error(error);
                YukarinetteLogger.Instance.Info("voiceroid process is missing.");
                ClearMember();
                // Speech catches this and skips the text; the monitor catches it and releases the
                // launched process handle.
                throw error;
            }

            YukarinetteLogger.Instance.Debug("end. return=true");

            return true;
        }
    }
}
