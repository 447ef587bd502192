using System;

namespace Yukarinette.Data {
	/// <summary>
	/// Bindable text and character settings for the detailed credits. Each setter raises a change
	/// notification with the property name as a string, so a rename must update that string too.
	/// </summary>
	public class DetailCreditsCharacterData : YukarinetteBaseData {
		/// <summary>
		/// クレジットごとのタイプ
		/// </summary>
		public enum CreditsTimingType {
			/// <summary>
			/// 全体
			/// </summary>
			ALL,
			/// <summary>
			/// カットごと
			/// </summary>
			CUT,
		}//CreditsTimingType

		/// <summary>
		/// キャラクターの配置
		/// </summary>
		public enum CharacterPositionType {
			/// <summary>
			/// 左上
			/// </summary>
			LT,
			/// <summary>
			/// 左下
			/// </summary>
			LB,
			/// <summary>
			/// 右上
			/// </summary>
			RT,
			/// <summary>
			/// 右下
			/// </summary>
			RB,
		}//CharacterPositionType

		/// <summary>
		/// キャラクターの表示タイミング
		/// </summary>
		public enum CharacterTimingType {
			/// <summary>
			/// 常に
			/// </summary>
			ALWAYS,
			/// <summary>
			/// 同期で
			/// </summary>
			SYNCHRO,

		}//CharacterTimingType


		#region プロパティ
		/// <summary>
		/// テキストの表示を使用するかどうか
		/// </summary>
		public Boolean TextUse {
			get {
				return this._TextUse;
			} // get

			set {
				this._TextUse = value;
				NotifyPropertyChanged("TextUse");
			} // set
		} // Boolean TextUse
		private Boolean _TextUse;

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
		public System.Windows.HorizontalAlignment HorizontalPosition {
			get {
				return this._HorizontalPosition;
			} // get

			set {
				this._HorizontalPosition = value;
				NotifyPropertyChanged("HorizontalPosition");
			} // set
		} // System.Windows.HorizontalAlignment HorizontalPosition
		private System.Windows.HorizontalAlignment _HorizontalPosition;

		/// <summary>
		/// テキストのマージン(左)
		/// </summary>
		public Int32 LeftMargin {
			get {
				return this._LeftMargin;
			} // get

			set {
				this._LeftMargin = value;
				NotifyPropertyChanged("LeftMargin");
				// TextMargin is computed from the four margins and has no setter of its own. Each
				// margin setter must also notify TextMargin, or bindings to it keep the old
				// Thickness.
				NotifyPropertyChanged("TextMargin");
			} // set
		} // Int32 LeftMargin
		private Int32 _LeftMargin;

		/// <summary>
		/// テキストのマージン(上)
		/// </summary>
		public Int32 TopMargin {
			get {
				return this._TopMargin;
			} // get

			set {
				this._TopMargin = value;
				NotifyPropertyChanged("TopMargin");
				NotifyPropertyChanged("TextMargin");
			} // set
		} // Int32 TopMargin
		private Int32 _TopMargin;

		/// <summary>
		/// テキストのマージン(右)
		/// </summary>
		public Int32 RightMargin {
			get {
				return this._RightMargin;
			} // get

			set {
				this._RightMargin = value;
				NotifyPropertyChanged("RightMargin");
				NotifyPropertyChanged("TextMargin");
			} // set
		} // Int32 RightMargin
		private Int32 _RightMargin;

		/// <summary>
		/// テキストのマージン(下)
		/// </summary>
		public Int32 BottomMargin {
			get {
				return this._BottomMargin;
			} // get

			set {
				this._BottomMargin = value;
				NotifyPropertyChanged("BottomMargin");
				NotifyPropertyChanged("TextMargin");
			} // set
		} // Int32 BottomMargin
		private Int32 _BottomMargin;

		/// <summary>
		/// テキストマージンへの変換
		/// </summary>
		public System.Windows.Thickness TextMargin {
			get {
				// Thickness takes left, top, right, bottom in that order. The defaults give
				// 10,10,10,10.
				return new System.Windows.Thickness(this._LeftMargin, this._TopMargin, this._RightMargin, this._BottomMargin);
			} // get
		} // System.Windows.Thickness TextMargin

		/// <summary>
		/// テキストの表示タイミング
		/// </summary>
		public CreditsTimingType TextTimingType {
			get {
				return this._TextTimingType;
			} // get

			set {
				this._TextTimingType = value;
				NotifyPropertyChanged("TextTimingType");
			} // set
		} // CreditsTimingType TextTimingType
		private CreditsTimingType _TextTimingType;

		/// <summary>
		/// テキストの表示時間(milliseconds)
		/// </summary>
		public UInt32 TextTime {
			// Milliseconds. Unsigned, so never negative. Use GetTextTimeSpan where a TimeSpan is
			// needed.
			get {
				return this._TextTime;
			} // get

			set {
				this._TextTime = value;
				NotifyPropertyChanged("TextTime");
			} // set
		} // UInt32 TextTime
		private UInt32 _TextTime;
		#endregion

		#region キャラクタープロパティ
		/// <summary>
		/// キャラクターのプロファイルID
		/// </summary>
		public UInt64 CharacterID {
			get {
				return this._CharacterID;
			} // get

			set {
				this._CharacterID = value;
				NotifyPropertyChanged("CharacterID");
			} // set
		}
		private UInt64 _CharacterID;

		/// <summary>
		/// 処理する画像を反転するかどうか
		/// </summary>
		public Boolean Reverse {
			get {
				return this._Reverse;
			} // get

			set {
				this._Reverse = value;
				NotifyPropertyChanged("Reverse");
			} // set
		}
		private Boolean _Reverse;

		/// <summary>
		/// 画像の高さ
		/// </summary>
		public Int32 Height {
			get {
				return this._Height;
			} // get

			set {
				this._Height = value;
				NotifyPropertyChanged("Height");
			} // set
		}
		private Int32 _Height;

		/// <summary>
		/// 配置
		/// </summary>
		public CharacterPositionType Position {
			get {
				return this._Position;
			} // get

			set {
				this._Position = value;
				NotifyPropertyChanged("Position");
			} // set
		}
		private CharacterPositionType _Position;

		/// <summary>
		/// 左側の調整値
		/// </summary>
		public Int32 LeftAdjustment {
			get {
				return this._LeftAdjustment;
			} // get

			set {
				this._LeftAdjustment = value;
				NotifyPropertyChanged("LeftAdjustment");
			} // set
		}
		private Int32 _LeftAdjustment;

		/// <summary>
		/// 上側の調整値
		/// </summary>
		public Int32 TopAdjustment {
			get {
				return this._TopAdjustment;
			} // get

			set {
				this._TopAdjustment = value;
				NotifyPropertyChanged("TopAdjustment");
			} // set
		}
		private Int32 _TopAdjustment;

		/// <summary>
		/// 右側の調整値
		/// </summary>
		public Int32 RightAdjustment {
			get {
				return this._RightAdjustment;
			} // get

			set {
				this._RightAdjustment = value;
				NotifyPropertyChanged("RightAdjustment");
			} // set
		}
		private Int32 _RightAdjustment;

		/// <summary>
		/// 下側の調整値
		/// </summary>
		public Int32 BottomAdjustment {
			get {
				return this._BottomAdjustment;
			} // get

			set {
				this._BottomAdjustment = value;
				NotifyPropertyChanged("BottomAdjustment");
			} // set
		}
		private Int32 _BottomAdjustment;

		/// <summary>
		/// 表示タイミング
		/// </summary>
		public CharacterTimingType TimingType {
			get {
				return this._TimingType;
			} // get

			set {
				this._TimingType = value;
				NotifyPropertyChanged("TimingType");
			} // set
		}
		private CharacterTimingType _TimingType;

		/// <summary>
		/// 自動で表情を制御するかどうか
		/// </summary>
		public Boolean AutoExpression {
			get {
				return this._AutoExpression;
			} // get

			set {
				this._AutoExpression = value;
				NotifyPropertyChanged("AutoExpression");
			} // set
		}
		private Boolean _AutoExpression;

		/// <summary>
		/// リップシンクの設定
		/// </summary>
		public CharacterAnimationData LipSyncAnimation { get; set; }
		#endregion

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public DetailCreditsCharacterData() {
			// Defaults go through the setters, so notifications fire during construction. Text is
			// off, white with a black 5-pixel stroke, bold, bottom-center, shown for 5 seconds.
			// The character is 360 high at the bottom-right corner with no adjustment.
			this.TextUse = false;
			this.TextColor = "#FFFFFF";
			this.TextSize = 40;
			this.TextStrokeColor = "#000000";
			this.TextStrokeSize = 5;
			var fonts = Common.GetJapaneseFonts();
			// The first entry of the Japanese font list is used. Falls back to an empty string
			// when the list is empty.
			this.TextFont = fonts.Length > 0 ? fonts[0] : "";
			this.TextBold = true;
			this.TextItalic = false;
			this.VerticalPosition = System.Windows.VerticalAlignment.Bottom;
			this.HorizontalPosition = System.Windows.HorizontalAlignment.Center;
			this.LeftMargin = 10;
			this.TopMargin = 10;
			this.RightMargin = 10;
			this.BottomMargin = 10;
			this.TextTimingType = CreditsTimingType.ALL;
			// 5 * 1000 = 5000 ms, which is 5 seconds.
			this.TextTime = 5 * 1000;

			this.CharacterID = 0;
			this.Reverse = false;
			this.Height = 360;
			this.Position = CharacterPositionType.RB;
			this.LeftAdjustment = 0;
			this.TopAdjustment = 0;
			this.RightAdjustment = 0;
			this.BottomAdjustment = 0;
			this.TimingType = CharacterTimingType.ALWAYS;
			this.AutoExpression = false;
			// Every new instance gets its own animation object, so instances never share lip-sync
			// settings.
			this.LipSyncAnimation = new CharacterAnimationData(true);
		} // DetailCreditsCharacterData()

		/// <summary>
		/// テキストの時間をTimeSpan型で取得する
		/// </summary>
		public System.TimeSpan GetTextTimeSpan() {
			// Milliseconds times 10,000 ticks per millisecond. The default 5000 ms gives
			// 50,000,000 ticks, which is 5 seconds. The UInt32 is widened to Int64 before
			// multiplying, so even UInt32.MaxValue does not overflow.
			return new System.TimeSpan(this.TextTime * System.TimeSpan.TicksPerMillisecond);
		}
	}
}
