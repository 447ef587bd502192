/*
 * Drives an external speech program through its window. It finds or starts the program's process,
 * then uses UI Automation to locate an edit box and a button by automation ID, and later sends
 * them Win32 messages. Create must run before Speech does anything. It stores both native handles
 * and the button element, then starts a background task that polls every 100 ms. While the button
 * element is known, the task only checks that it is still reachable; while it is null, the task
 * looks for a running instance without waiting and reads the controls again. Dispose stops that
 * task, kills the process only if this class launched it, and clears the handles.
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
	public class SeyanaroidManager
	{
		/// <summary>
		/// Set only by startSeyanaroidApp, so Dispose never kills an instance that was already
		/// running before Create.
		/// </summary>
		private Process _SeyanaroidProcess = null;
		/// <summary>
		/// The button element; null makes Speech skip and makes the monitor search again. It is
		/// written both by the caller's thread and by the monitor task.
		/// </summary>
		private AutomationElement _WaitElement;
		/// <summary>
		/// Cleared by Dispose, after which the loop exits at its next check, at most one 100 ms
		/// sleep or search later.
		/// </summary>
		private bool _Monitoring = false;
		private Task _MonitoringTask = null;

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, string lParam);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// Native window handles of the edit box and the button, found by GetComponent and used as
		/// SendMessage targets in Speech.
		/// </summary>
		private IntPtr _EdithWnd = IntPtr.Zero;
		private IntPtr _SpeakhWnd = IntPtr.Zero;

		public SeyanaroidManager()
		{
			YukarinetteLogger.Instance.Debug("start.");
			YukarinetteLogger.Instance.Debug("end.");
		}

		/// <summary>
		/// Returns the main window element of a running process whose executable path matches
		/// seyanaroidPath ignoring case, or null if there is none. Processes are first narrowed by
		/// file name without extension. With iswait, it polls the window handle every 100 ms and
		/// throws TimeoutException after 15000 ms. Without iswait, a process that has no window yet
		/// yields null. A found window is also set to its normal visual state.
		/// </summary>
		public AutomationElement getSeyanaroidApp(string seyanaroidPath, bool iswait = true)
		{
			YukarinetteLogger.Instance.Debug($"start. seyanaroidPath={seyanaroidPath}");
			foreach (Process p in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(seyanaroidPath)))
			{
				if (string.Equals(seyanaroidPath, p.MainModule.FileName, StringComparison.OrdinalIgnoreCase))
				{
					YukarinetteLogger.Instance.Info("seyanaroid process discovery.");
					if (iswait)
					{
						// プロセスのハンドルが生成されるまで待機
						var sw = new Stopwatch();
						sw.Start();
						while (IntPtr.Zero == p.MainWindowHandle)
						{
							Thread.Sleep(100);
							if (15000 <= sw.ElapsedMilliseconds)
							{
								YukarinetteLogger.Instance.Error("seyanaroid process wait error.");
								throw new TimeoutException("Seyanaroid process has been waiting 15 seconds, start-up was not completed.");
							}
						}
					}
					else
					{
						if (IntPtr.Zero == p.MainWindowHandle)
						{
							YukarinetteLogger.Instance.Debug($"end. return=null");
							return null;
						}
					}

					YukarinetteLogger.Instance.Info("seyanaroid window recognition.");
					// メインウィンドウの AutomationElement を取得する
					var element = AutomationElement.FromHandle(p.MainWindowHandle);
					((WindowPattern)element.GetCurrentPattern(WindowPattern.Pattern)).SetWindowVisualState(WindowVisualState.Normal);
					YukarinetteLogger.Instance.Debug($"end. return={p.ProcessName}");
					return element;
				}
			}
			YukarinetteLogger.Instance.Debug($"end. return=null");
			return null;
		}

		/// <summary>
		/// Launches the program with its own folder as working directory and waits up to 15 seconds
		/// for its main window. Unlike getSeyanaroidApp, it does not change the window's visual
		/// state.
		/// </summary>
		public AutomationElement startSeyanaroidApp(string seyanaroidPath)
		{
			YukarinetteLogger.Instance.Debug($"start. seyanaroidPath={seyanaroidPath}");

			ProcessStartInfo processStartInfo = new ProcessStartInfo
			{
				FileName = seyanaroidPath,
				WorkingDirectory = Path.GetDirectoryName(seyanaroidPath),
				CreateNoWindow = true,
				UseShellExecute = false
			};

			// プロセスを開始する
			_SeyanaroidProcess = Process.Start(processStartInfo);
			YukarinetteLogger.Instance.Info("seyanaroid execute.");

			// プロセスのハンドルが生成されるまで待機
			var sw = new Stopwatch();
			sw.Start();
			while (IntPtr.Zero == _SeyanaroidProcess.MainWindowHandle)
			{
				Thread.Sleep(100);
				if (15000 <= sw.ElapsedMilliseconds)
				{
					YukarinetteLogger.Instance.Error("seyanaroid process wait error.");
					throw new TimeoutException("Seyanaroid process has been waiting 15 seconds, start-up was not completed.");
				}
			}

			YukarinetteLogger.Instance.Info("seyanaroid window recognition.");
			// メインウィンドウの AutomationElement を取得する
			var seyanaroidApp = AutomationElement.FromHandle(_SeyanaroidProcess.MainWindowHandle);
			YukarinetteLogger.Instance.Debug($"end. return={_SeyanaroidProcess.ProcessName}");
			return seyanaroidApp;
		}

		public void MonitoringSeyanaroid(string seyanaroidPath)
		{
			YukarinetteLogger.Instance.Debug($"start. seyanaroidPath={seyanaroidPath}");
			_Monitoring = true;

			// The loop body catches every exception, so the task ends only when _Monitoring
			// becomes false.
			_MonitoringTask = Task.Run(() =>
			{
				YukarinetteLogger.Instance.Info("seyanaroid process monitoring start.");
				while (_Monitoring)
				{
					try
					{
						Thread.Sleep(100);
						// Reading IsEnabled fails once the window is gone; the element and any
						// held process are then dropped, and the next pass searches again.
						if (null != _WaitElement)
						{
							try
							{
								var isEnabled = _WaitElement.Current.IsEnabled;
							}
							catch (Exception ex)
							{
								YukarinetteLogger.Instance.Error(ex);
								YukarinetteLogger.Instance.Info("seyanaroid process is missing.");
								_WaitElement = null;
								if (_SeyanaroidProcess != null)
								{
									_SeyanaroidProcess.Dispose();
									_SeyanaroidProcess = null;
								}
							}
							continue;
						}

						// プロセス一覧を取得
						var existingApp = getSeyanaroidApp(seyanaroidPath, false);
						if (null == existingApp)
						{
							continue;
						}
						GetComponent(existingApp);
						YukarinetteLogger.Instance.Info("seyanaroid window recognition.");
					}
					catch (Exception ex)
					{
						// A failure while reading the controls, such as a control not being found,
						// clears the element so the next pass retries.
						YukarinetteLogger.Instance.Error(ex);
						_WaitElement = null;
					}
				}
				YukarinetteLogger.Instance.Info("seyanaroid process monitoring stop.");
			});
			YukarinetteLogger.Instance.Debug("end.");
		}

		/// <summary>
		/// Rejects an empty path or a missing file with YukarinetteException before doing anything
		/// else. It then attaches to a running instance, waiting for its window, or starts one,
		/// reads the controls and starts monitoring. Any later failure is rethrown as
		/// YukarinetteException with the original message appended.
		/// </summary>
		public void Create(string seyanaroidPath)
		{
			YukarinetteLogger.Instance.Debug($"start. seyanaroidPath={seyanaroidPath}, seyanaroidName=せやなロイド 琴葉茜");
			if (string.IsNullOrEmpty(seyanaroidPath))
			{
				YukarinetteLogger.Instance.Error("せやなロイド 琴葉茜 exe path is not setting.");
				throw new YukarinetteException("せやなロイド 琴葉茜 の設定が行われていません。プラグイン設定を確認してください。");
			}
			if (!File.Exists(seyanaroidPath))
			{
				YukarinetteLogger.Instance.Error("せやなロイド 琴葉茜 exe path is noting.");
				throw new YukarinetteException("せやなロイド 琴葉茜 の実行ファイルが見つかりません。プラグイン設定を確認してください。");
			}

			try
			{
				var existingApp = getSeyanaroidApp(seyanaroidPath);
				if (null == existingApp)
				{
					YukarinetteLogger.Instance.Info($"seyanaroid process not found.");
					existingApp = startSeyanaroidApp(seyanaroidPath);
				}

				GetComponent(existingApp);
				YukarinetteLogger.Instance.Info("せやなロイド 琴葉茜 manager create.");
				MonitoringSeyanaroid(seyanaroidPath);
			}
			catch (Exception ex)
			{
				YukarinetteLogger.Instance.Error(ex);
				throw new YukarinetteException("せやなロイド 琴葉茜 の認識に失敗しました。" + ex.Message);
			}
			YukarinetteLogger.Instance.Debug("end.");
		}

		/// <summary>
		/// FindFirst searches all descendants of the window and returns null when no control
		/// matches. The handle read that follows then throws, and Create or the monitor loop
		/// catches it.
		/// </summary>
		private void GetComponent(AutomationElement form)
		{
			YukarinetteLogger.Instance.Debug("start.");
			// TextBox
			var textBox = form.FindFirst(TreeScope.Descendants, new PropertyCondition(AutomationElement.AutomationIdProperty, "16384"));
			_EdithWnd = new IntPtr(textBox.Current.NativeWindowHandle);

			// Button
			_WaitElement = form.FindFirst(TreeScope.Descendants, new PropertyCondition(AutomationElement.AutomationIdProperty, "16385"));
			_SpeakhWnd = new IntPtr(_WaitElement.Current.NativeWindowHandle);
			YukarinetteLogger.Instance.Debug("end.");
		}

		/// <summary>
		/// The monitor is stopped and awaited first, so the task no longer touches the fields while
		/// they are cleared. A failed Kill, for example on a process that has already exited, is
		/// only logged.
		/// </summary>
		public void Dispose()
		{
			YukarinetteLogger.Instance.Debug("start.");
			if (_MonitoringTask != null)
			{
				_Monitoring = false;
				_MonitoringTask.Wait();
				_MonitoringTask = null;
			}

			if (_SeyanaroidProcess != null)
			{
				try
				{
					_SeyanaroidProcess.Kill();
				}
				catch (Exception ex)
				{
					YukarinetteLogger.Instance.Error(ex);
				}
				_SeyanaroidProcess.Dispose();
				_SeyanaroidProcess = null;
			}

			_EdithWnd = IntPtr.Zero;
			_SpeakhWnd = IntPtr.Zero;
			_WaitElement = null;

			YukarinetteLogger.Instance.Info("dispose ok.");
			YukarinetteLogger.Instance.Debug("end.");
		}

		/// <summary>
		/// Does nothing until a button element is known. Reading IsEnabled first means a vanished
		/// window throws ElementNotAvailableException before any message is sent. That exception
		/// drops the element and the process; other exceptions reach the caller.
		/// </summary>
		public void Speech(string text)
		{
			YukarinetteLogger.Instance.Debug($"start. text={text}");
			if (null == _WaitElement)
			{
				YukarinetteLogger.Instance.Info("speech skip.");
				return;
			}

			try
			{
				// プロセスの生存確認
				var isEnabled = _WaitElement.Current.IsEnabled;

				YukarinetteLogger.Instance.Info($"speech start. text={text}");
				// 入力欄にテキストを送信
				var rec = SendMessage(_EdithWnd, 0x000C, IntPtr.Zero, text);
				YukarinetteLogger.Instance.Info($"Edit sendmessage ret=" + rec.ToString());

				// 再生ボタン押下
				rec = SendMessage(_SpeakhWnd, 0x00F5, IntPtr.Zero, IntPtr.Zero);
				YukarinetteLogger.Instance.Info($"Button sendmessage ret=" + rec.ToString());

				Thread.Sleep(100);
				YukarinetteLogger.Instance.Info($"speech end.");
			}
			catch (ElementNotAvailableException ex)
			{
				YukarinetteLogger.Instance.Error(ex);
				YukarinetteLogger.Instance.Info("seyanaroid process is missing.");
				_WaitElement = null;
				if (_SeyanaroidProcess != null)
				{
					_SeyanaroidProcess.Dispose();
					_SeyanaroidProcess = null;
				}
			}

			YukarinetteLogger.Instance.Debug("end.");
		}
	}
}
