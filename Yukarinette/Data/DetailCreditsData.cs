using System;

namespace Yukarinette.Data {
	/// <summary>
	/// Window settings for the detailed credits. Setters notify by property name, so renames must
	/// update the string.
	/// </summary>
	public class DetailCreditsData : YukarinetteBaseData {
		#region プロパティ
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
		#endregion

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public DetailCreditsData() {
			// Defaults to a 640x360 window with a pure green (#00FF00) background, the same as
			// SimpleCreditsData.
			this.BackgroundColor = "#00FF00";
			this.WindowWidth = 640;
			this.WindowHeight = 360;
		} // DetailCreditsData()
	}//class DetailCreditsData
}
