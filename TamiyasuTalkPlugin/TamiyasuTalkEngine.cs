/*
 * Starts and drives an external speech program as a child process. Create launches the configured
 * executable once, unless a process with the same name and full path is already running. Speech
 * runs the same executable again with the recognized text as its arguments and waits for that run
 * to finish. Dispose kills only the process that Create itself started, so an instance that was
 * found already running is reused and is not killed.
 */
using System;
using System.IO;
using System.Diagnostics;


namespace Yukarinette.Plugin.Other {
    // @see TamiyasuTalkPluginにおける、民安★TALK操作エンジン.
    public class TamiyasuTalkEngine : IDisposable {
        // 民安★TALKプロセス.
        private Process _TamiyasuTalk;


        public TamiyasuTalkEngine() {
            YukarinetteLogger.Instance.Debug("start.");
            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// Kill throws if the process has already exited; the error is logged, and the handle is
        /// still released and cleared, so a second call does nothing.
        /// </summary>
        public void Dispose() {
            YukarinetteLogger.Instance.Debug("start.");
            if (_TamiyasuTalk != null) {
                try {
                    _TamiyasuTalk.Kill();
                } catch (Exception e) {
                    YukarinetteLogger.Instance.Error(e);
                }
                _TamiyasuTalk.Dispose();
                _TamiyasuTalk = null;
            }
            YukarinetteLogger.Instance.Debug("end.");
        }

        // @see 民安★TALKプロセスの作成.
        public void Create(string tamiyasuPath) {
            YukarinetteLogger.Instance.Debug("start. exe=" + tamiyasuPath);

            // 既にプロセスが起動しているか確認.
            foreach (Process p in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(tamiyasuPath))) {
                if (string.Equals(tamiyasuPath, p.MainModule.FileName, StringComparison.OrdinalIgnoreCase)) {
                    YukarinetteLogger.Instance.Info("tamiyasu talk process executed.");
                    YukarinetteLogger.Instance.Debug("end.");
                    return;
                }
            }

            // 民安★TALKの実行ファイルパスが設定されていなかった場合は例外.
            if (string.IsNullOrEmpty(tamiyasuPath)) {
                YukarinetteLogger.Instance.Error("tamiyasu talk exe path is not setting.");
                throw new YukarinetteException("民安★TALK の設定が行われていません。オプションを確認してください。");
            }
            // 民安★TALKの実行ファイルが存在しない場合は例外.
            if (!File.Exists(tamiyasuPath)) {
                YukarinetteLogger.Instance.Error("tamiyasu talk exe path is noting.");
                throw new YukarinetteException("民安★TALK の実行ファイルが見つかりません。オプションを確認してください。");
            }

            // プロセスの設定.
            ProcessStartInfo info = new ProcessStartInfo {
                FileName = tamiyasuPath,
                CreateNoWindow = true,
                UseShellExecute = false
            };

            // プロセスの起動.
            YukarinetteLogger.Instance.Info("tamiyasu talk process start.");
            // Only a process started here is stored, and only that one is killed by Dispose.
            _TamiyasuTalk = Process.Start(info);
            YukarinetteLogger.Instance.Info("tamiyasu talk process ok.");
            YukarinetteLogger.Instance.Debug("end.");
        }

        // @see 発話.
        public void Speech(string tamiyasuPath, string text) {
            YukarinetteLogger.Instance.Debug("start. exe=" + tamiyasuPath + ", text=" + text);

            // 既にプロセスが起動しているか確認.
            foreach (Process p in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(tamiyasuPath))) {
                if (string.Equals(tamiyasuPath, p.MainModule.FileName, StringComparison.OrdinalIgnoreCase)) {
                    // プロセスの設定.
                    ProcessStartInfo info = new ProcessStartInfo();
                    info.FileName = tamiyasuPath;
                    // The recognized text is passed without quoting as the whole argument string.
                    info.Arguments = text;
                    info.CreateNoWindow = true;
                    info.UseShellExecute = false;

                    // プロセスの起動.
                    YukarinetteLogger.Instance.Info("speech start. text=" + text);
                    using (Process speech = Process.Start(info)) {
                        // Waits up to 15000 ms for this run to exit; on a timeout, the using block
                        // releases the handle but leaves that run going.
                        if (!speech.WaitForExit(15000)) {
                            YukarinetteLogger.Instance.Error("tamiyasu talk speech wait error.");
                            throw new TimeoutException("Tamiyasu Talk process has been waiting 15 seconds, start-up was not completed.");
                        }
                    }
                    YukarinetteLogger.Instance.Info("speech end.");
                    YukarinetteLogger.Instance.Debug("end.");
                    return;
                }
            }
            // No matching instance is running, so the text is not spoken.
            YukarinetteLogger.Instance.Info("tamiyasu talk process is missing.");

            // 一応民安★TALKを破棄.
            if (_TamiyasuTalk != null) {
                // Releases the stored handle without Kill, because the process is no longer found
                // at this path.
                _TamiyasuTalk.Dispose();
                _TamiyasuTalk = null;
            }
            YukarinetteLogger.Instance.Debug("end.");
        }
    }
}
