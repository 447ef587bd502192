namespace Yukarinette {
	using System;
	using Yukarinette.Data;
	using Yukarinette.VWindow;

	/// <summary>
	/// Creditsクラス
	/// </summary>
	public class CreditsWindowController {
		/// <summary>
		/// シングルトンのインスタンスを返します。
		/// </summary>
		public static CreditsWindowController Instance { get; protected set; } = new CreditsWindowController();

		/// <summary>
		/// 字幕ウィンドウ
		/// </summary>
		public CreditsWindow Window { get; protected set; }

		public bool IsFollow { get; set; }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		private CreditsWindowController() { }

		public void Create()
		{
			this.Window = new CreditsWindow();
		}


		/// <summary>
		/// Credits画面が存在する場合は、Creditsを閉じます。
		/// </summary>
		public void CreditsClose()
		{
			// Returns quietly when no window is open, so repeated calls are harmless.
			if(this.Window == null) { return; }

			this.Window.Close();
			// Clearing the reference lets ShowNormal or ShowTransport open a new window
			// afterwards.
			this.Window = null;
		}


		/// <summary>
		/// Credits画面
		/// </summary>
		/// <exception cref="InvalidOperationException">すでに生成済みです。</exception>
		public void ShowNormal()
		{
			// Only one window may exist at a time; call CreditsClose before showing another.
			if(this.Window != null) { throw new InvalidOperationException(); }
			this.Window = new CreditsWindow();
		}

		/// <summary>
		/// 指定のウィンドウハンドルを使ってCredits画面を生成
		/// </summary>
		/// <param name="hWnd">ウィンドウハンドル</param>
		/// <exception cref="InvalidOperationException">すでに生成済みです。</exception>
		public void ShowTransport(IntPtr hWnd)
		{
			if(this.Window != null) { throw new InvalidOperationException(); }
			this.Window = new CreditsWindow(hWnd);
		}

	}
}
