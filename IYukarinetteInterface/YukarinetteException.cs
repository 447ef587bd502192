/*
 * Error whose Message is meant for the user; both constructors pass their arguments straight to
 * Exception.
 */
using System;

namespace Yukarinette
{
	/// <summary>
	/// ゆかりねっとやプラグインが利用者に伝えるエラーです。Message は画面に表示されます。
	/// </summary>
	public class YukarinetteException : Exception
	{
		public YukarinetteException(string message) : base(message) { }

		public YukarinetteException(string message, Exception innerException) : base(message, innerException) { }
	}
}
