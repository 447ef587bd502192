/*
 * Enums give a dialog's kind and its buttons. A singleton passes every Show call to the delegate
 * that the host installs with SetDialog. The overloads only fill in defaults: with no button type
 * the kind is INFO or as given, and OK is used; when a button type is given without a kind,
 * QUESTION is used.
 */
using System;

namespace Yukarinette
{
	public enum YukarinetteMessageDialogKindType
	{
		INFO,
		QUESTION,
		WARNING,
		ERROR,
	}

	public enum YukarinetteMessageDialogButtonType
	{
		/// <summary>OK ボタン</summary>
		OK,
		/// <summary>OK とキャンセルボタン</summary>
		CANCEL,
		/// <summary>はい と いいえ ボタン</summary>
		YESNO,
	}

	/// <summary>
	/// ゆかりねっと本体のメッセージダイアログを表示します。
	/// 名前（name）付きのダイアログは、利用者が「今後表示しない」を選べます。
	/// </summary>
	public class YukarinetteMessageDialog
	{
		public static YukarinetteMessageDialog Instance { get; } = new YukarinetteMessageDialog();

		/// <summary>
		/// ダイアログを表示する処理（種類、名前、ボタン、タイトル、メッセージ → OK/はい なら true）
		/// </summary>
		private Func<YukarinetteMessageDialogKindType, string, YukarinetteMessageDialogButtonType, string, string, bool> _Dialog;

		private YukarinetteMessageDialog() { }

		public void SetDialog(Func<YukarinetteMessageDialogKindType, string, YukarinetteMessageDialogButtonType, string, string, bool> dialog)
		{
			_Dialog = dialog;
		}

		public bool Show(YukarinetteMessageDialogKindType kind, string name, YukarinetteMessageDialogButtonType type, string title, string message)
		{
			if (_Dialog == null)
			{
				YukarinetteLogger.Instance.Warn("dialog is not set. title=" + title + ", message=" + message);
				// When no host dialog is set, the call returns false, which callers cannot tell
				// apart from a No or Cancel answer.
				return false;
			}
			// The name is passed through unchanged, and the host decides how it is used.
			return _Dialog(kind, name, type, title, message);
		}

		public bool Show(YukarinetteMessageDialogKindType kind, string title, string message)
		{
			// Because no name is given, this dialog gets no "don't show again" choice.
			return Show(kind, null, YukarinetteMessageDialogButtonType.OK, title, message);
		}

		public bool Show(YukarinetteMessageDialogKindType kind, string name, string title, string message)
		{
			return Show(kind, name, YukarinetteMessageDialogButtonType.OK, title, message);
		}

		/// <summary>
		/// Example: Show("n", "t", "m") calls Show(INFO, "n", OK, "t", "m").
		/// </summary>
		public bool Show(string name, string title, string message)
		{
			return Show(YukarinetteMessageDialogKindType.INFO, name, YukarinetteMessageDialogButtonType.OK, title, message);
		}

		/// <summary>
		/// Example: Show(YESNO, "t", "m") calls Show(QUESTION, null, YESNO, "t", "m") and returns
		/// true only for Yes.
		/// </summary>
		public bool Show(YukarinetteMessageDialogButtonType type, string title, string message)
		{
			return Show(YukarinetteMessageDialogKindType.QUESTION, null, type, title, message);
		}

		public bool Show(string name, YukarinetteMessageDialogButtonType type, string title, string message)
		{
			return Show(YukarinetteMessageDialogKindType.QUESTION, name, type, title, message);
		}
	}
}
