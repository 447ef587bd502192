/*
 * Singleton that prefixes each message with the calling member's name. Every method does nothing
 * while no ILog is set.
 */
using System.Runtime.CompilerServices;
using log4net;

namespace Yukarinette
{
	/// <summary>
	/// ゆかりねっと本体が渡す log4net のロガーにログを出力します。ロガーが渡されるまでは何も出力しません。
	/// </summary>
	public class YukarinetteLogger
	{
		public static YukarinetteLogger Instance { get; } = new YukarinetteLogger();

		private ILog _Logger;

		private YukarinetteLogger() { }

		public void SetLogger(ILog logger)
		{
			// Passing null turns logging off again.
			_Logger = logger;
		}

		/// <summary>
		/// C# fills caller with the calling member's name, so Debug("ok") called from Speech logs
		/// "Speech ok".
		/// </summary>
		public void Debug(object message, [CallerMemberName] string caller = "")
		{
			_Logger?.Debug(caller + " " + message);
		}

		public void Info(object message, [CallerMemberName] string caller = "")
		{
			_Logger?.Info(caller + " " + message);
		}

		public void Warn(object message, [CallerMemberName] string caller = "")
		{
			_Logger?.Warn(caller + " " + message);
		}

		public void Error(object message, [CallerMemberName] string caller = "")
		{
			_Logger?.Error(caller + " " + message);
		}

		public void Fatal(object message, [CallerMemberName] string caller = "")
		{
			_Logger?.Fatal(caller + " " + message);
		}
	}
}
