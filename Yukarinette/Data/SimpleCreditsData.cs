using System;

namespace Yukarinette.Data {
	/// <summary>
	/// Bindable settings for the simple credits window and its text. Every setter notifies by
	/// property name, so renaming a property requires changing its string as well.
	/// </summary>
	public class SimpleCreditsData : YukarinetteBaseData {
		/// <summary>
		/// Selects what the simple credits show. The default is SYSTEM.
		/// </summary>
		public enum SimpleCreditsType {
			/// <summary>
			/// 本体システム
			/// </summary>
			SYSTEM,
			/// <summary>
			/// クレジット情報
			/// </summary>
			CREDITS,
		}//SimpleCreditsType

		#region プロパティ
		/// <summary>
		/// タイプ
		/// </summary>
		public SimpleCreditsType Type {
			get {
				return this._Type;
			} // get

			set {
				this._Type = value;
				NotifyPropertyChanged("Type");
			} // set
		} // SimpleCreditsType Type
		private SimpleCreditsType _Type;

		/// <summary>
		/// 背景色
		/// </summary>
		public String BackgroundColor {
			get {
				return this._BackgroundColor;
			} // get

			set {
				this._BackgroundColor = value;
				NotifyPropertyChanged("BackgroundColor");
			} // set
		} // String BackgroundColor
		private String _BackgroundColor;

		/// <summary>
		/// 幅
		/// </summary>
		public UInt32 WindowWidth {
			get {
				return this._WindowWidth;
			} // get

			set {
				this._WindowWidth = value;
				NotifyPropertyChanged("WindowWidth");
			} // set
		} // UInt32 WindowWidth
		private UInt32 _WindowWidth;

		/// <summary>
		/// 高さ
		/// </summary>
		public UInt32 WindowHeight {
			get {
				return this._WindowHeight;
			} // get

			set {
				this._WindowHeight = value;
				NotifyPropertyChanged("WindowHeight");
			} // set
		} // UInt32 WindowHeight
		private UInt32 _WindowHeight;

		/// <summary>
		/// テキストの文字色
		/// </summary>
		public String TextColor {
			get {
				return this._TextColor;
			} // get

			set {
				this._TextColor = value;
				NotifyPropertyChanged("TextColor");
			} // set
		} // String TextColor
		private String _TextColor;

		/// <summary>
		/// テキストの文字サイズ
		/// </summary>
		public Int32 TextSize {
			get {
				return this._TextSize;
			} // get

			set {
				this._TextSize = value;
				NotifyPropertyChanged("TextSize");
			} // set
		} // Int32 TextSize
		private Int32 _TextSize;

		/// <summary>
		/// テキストの縁の文字色
		/// </summary>
		public String TextStrokeColor {
			get {
				return this._TextStrokeColor;
			} // get

			set {
				this._TextStrokeColor = value;
				NotifyPropertyChanged("TextStrokeColor");
			} // set
		} // String TextStrokeColor
		private String _TextStrokeColor;

		/// <summary>
		/// テキストの縁の文字サイズ
		/// </summary>
		public Int32 TextStrokeSize {
			get {
				return this._TextStrokeSize;
			} // get

			set {
				this._TextStrokeSize = value;
				NotifyPropertyChanged("TextStrokeSize");
			} // set
		} // Int32 TextStrokeSize
		private Int32 _TextStrokeSize;

		/// <summary>
		/// テキストのフォント名
		/// </summary>
		public String TextFont {
			get {
				return this._TextFont;
			} // get

			set {
				this._TextFont = value;
				NotifyPropertyChanged("TextFont");
			} // set
		} // String TextFont
		private String _TextFont;

		/// <summary>
		/// テキストのボールドの使用
		/// </summary>
		public Boolean TextBold {
			get {
				return this._TextBold;
			} // get

			set {
				this._TextBold = value;
				NotifyPropertyChanged("TextBold");
			} // set
		} // Boolean TextBold
		private Boolean _TextBold;

		/// <summary>
		/// テキストのイタリックの使用
		/// </summary>
		public Boolean TextItalic {
			get {
				return this._TextItalic;
			} // get

			set {
				this._TextItalic = value;
				NotifyPropertyChanged("TextItalic");
			} // set
		} // Boolean TextItalic
		private Boolean _TextItalic;

		/// <summary>
		/// テキストの位置(垂直)
		/// </summary>
		public System.Windows.VerticalAlignment VerticalPosition {
			get {
				return this._VerticalPosition;
			} // get

			set {
				this._VerticalPosition = value;
				NotifyPropertyChanged("VerticalPosition");
			} // set
		} // System.Windows.VerticalAlignment VerticalPosition
		private System.Windows.VerticalAlignment _VerticalPosition;

		/// <summary>
		/// テキストの位置(水平)
		/// </summary>
		public System.Windows.TextAlignment HorizontalPosition {
			// Uses TextAlignment here, while DetailCreditsCharacterData uses HorizontalAlignment.
			// The two enums differ, so values cannot be copied between the classes without
			// mapping.
			get {
				return this._HorizontalPosition;
			} // get

			set {
				this._HorizontalPosition = value;
				NotifyPropertyChanged("HorizontalPosition");
			} // set
		} // System.Windows.TextAlignment HorizontalPosition
		private System.Windows.TextAlignment _HorizontalPosition;
		#endregion

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public SimpleCreditsData() {
			// Defaults match the detailed credits window at 640x360 on #00FF00. Text is smaller at
			// 24 instead of 40, with the same white fill, black 5-pixel stroke, bold, and
			// bottom-center placement.
			this.Type = SimpleCreditsType.SYSTEM;
			this.BackgroundColor = "#00FF00";
			this.WindowWidth = 640;
			this.WindowHeight = 360;
			this.TextColor = "#FFFFFF";
			this.TextSize = 24;
			this.TextStrokeColor = "#000000";
			this.TextStrokeSize = 5;
			var fonts = Common.GetJapaneseFonts();
			// The first entry of the Japanese font list is used. Falls back to an empty string
			// when no font is returned.
			this.TextFont = fonts.Length > 0 ? fonts[0] : "";
			this.TextBold = true;
			this.TextItalic = false;
			this.VerticalPosition = System.Windows.VerticalAlignment.Bottom;
			this.HorizontalPosition = System.Windows.TextAlignment.Center;
		} // SimpleCreditsData()
	}//class SimpleCreditsData
}
