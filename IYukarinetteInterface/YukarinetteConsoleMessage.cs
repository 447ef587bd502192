using System;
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

		private YukarinetteConsoleMessage() { }

		public void Initialize(TextBox console)
		{
			_Write = text => console.Dispatcher.BeginInvoke(new Action(() =>
			{
				console.AppendText(text + Environment.NewLine);
				console.ScrollToEnd();
			}));
		}

		public void WriteMessage(string message)
		{
			YukarinetteLogger.Instance.Info(message);
			_Write?.Invoke(message);
		}

		public void WriteMessage(Exception exception)
		{
			WriteMessage(exception.Message);
		}
	}
}
