/*
 * Logs every message and sends it to a TextBox once Initialize supplies one. Messages written
 * earlier are kept in _Pending and replayed in order when the TextBox arrives.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Yukarinette
{
	/// <summary>
	/// 音声認識画面のコンソール（TextBox）に利用者向けのメッセージを書き込みます。どのスレッドからでも呼び出せます。
	/// </summary>
	public class YukarinetteConsoleMessage
	{
		public static YukarinetteConsoleMessage Instance { get; } = new YukarinetteConsoleMessage();

		/// <summary>
		/// 書き込み先（WPF の型を持たないフィールドにしてあるのは、WPF の無い環境でも読み込めるようにするためです）
		/// </summary>
		private Action<string> _Write;

		/// <summary>
		/// コンソールができるまでに書き込まれたメッセージ
		/// </summary>
		private readonly List<string> _Pending = new List<string>();

		private YukarinetteConsoleMessage() { }

		public void Initialize(TextBox console)
		{
			// BeginInvoke queues the append on the TextBox's UI thread and returns without
			// waiting, so any thread may call the writer.
			Action<string> write = text => console.Dispatcher.BeginInvoke(new Action(() =>
			{
				console.AppendText(text + Environment.NewLine);
				console.ScrollToEnd();
			}));
			// Flushing and setting _Write under the same lock as the check in WriteMessage means
			// no message can be added to _Pending after the flush.
			lock (_Pending)
			{
				_Pending.ForEach(write);
				_Pending.Clear();
				_Write = write;
			}
		}

		public void WriteMessage(string message)
		{
			YukarinetteLogger.Instance.Info(message);
			lock (_Pending)
			{
				if (_Write == null)
				{
					_Pending.Add(message);
					return;
				}
			}
			// The call is outside the lock, which is safe because it only queues work on the
			// dispatcher.
			_Write(message);
		}

		public void WriteMessage(Exception exception)
		{
			WriteMessage(exception.Message);
		}
	}
}
