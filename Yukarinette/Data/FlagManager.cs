using System;
using System.Xml.Serialization;

namespace Yukarinette.Data {
	/// <summary>
	/// フラグ
	/// </summary>
	public class FlagManager : YukarinetteBaseData {
		#region プロパティ
		/// <summary>
		/// 喋っているかどうか
		/// </summary>
		public bool IsSpeech {
			get {
				return this._IsSpeech;
			} // get

			set {
				this._IsSpeech = value;
				// These names are plain strings and must match the property names. PluginData
				// listens for "IsSpeech" on this instance and starts or stops recognition when it
				// changes.
				this.NotifyPropertyChanged("IsSpeech");
			} // set
		} // Boolean IsSpeech
		private bool _IsSpeech;

		/// <summary>
		/// ゴーストの音声操作かどうか
		/// </summary>
		public bool IsGostTalk {
			get {
				return this._IsGostTalk;
			} // get

			set {
				this._IsGostTalk = value;
				this.NotifyPropertyChanged("IsGostTalk");
			} // set
		} // Boolean IsGostTalk
		private bool _IsGostTalk;

		/// <summary>
		/// マイクのミュートかどうか
		/// </summary>
		public bool IsMicMute {
			get {
				return this._IsMicMute;
			} // get

			set {
				this._IsMicMute = value;
				this.NotifyPropertyChanged("IsMicMute");
			} // set
		} // Boolean IsMicMute
		private bool _IsMicMute;

		/// <summary>
		/// クレジットを表示中かどうか
		/// </summary>
		public bool IsShowingCredits {
			get {
				return this._IsShowingCredits;
			} // get

			set {
				this._IsShowingCredits = value;
				this.NotifyPropertyChanged("IsShowingCredits");
			} // set
		} // Boolean IsShowingCredits
		private bool _IsShowingCredits;

		/// <summary>
		/// 読み上げにクレジットを追従させるかどうか
		/// </summary>
		public bool IsFollowCredits {
			get {
				return this._IsFollowCredits;
			} // get

			set {
				this._IsFollowCredits = value;
				this.NotifyPropertyChanged("IsFollowCredits");
			} // set
		} // Boolean IsFollowCredits
		private bool _IsFollowCredits;

		/// <summary>
		/// キー操作での発話中かどうか
		/// </summary>
		public bool IsKeySpeech {
			get {
				return this._IsKeySpeech;
			} // get

			set {
				this._IsKeySpeech = value;
				this.NotifyPropertyChanged("IsKeySpeech");
			} // set
		} // Boolean IsKeySpeech
		private bool _IsKeySpeech;

		/// <summary>
		/// 字幕ウィンドウが親ウィンドウの非アクティブを監視しているかどうか
		/// </summary>
		public bool IsCreditsActive {
			get {
				return this._IsCreditsActive;
			} // get

			set {
				this._IsCreditsActive = value;
				this.NotifyPropertyChanged("IsCreditsActive");
			} // set
		} // Boolean IsCreditsActive
		private bool _IsCreditsActive;
		#endregion

		#region シングルトン
		/// <summary>
		/// Single shared instance created with the type; the constructor is private.
		/// </summary>
		public static FlagManager Instance { get; protected set; } = new FlagManager();
		#endregion

		/// <summary>
		/// コンストラクタ
		/// </summary>
		private FlagManager() {
			// Setters raise notifications here too, but no handler can be attached while the
			// instance is still being built. IsCreditsActive is not assigned and stays false.
			YukarinetteLogger.Instance.Debug("start.");

			this.IsSpeech = false;
			this.IsGostTalk = false;
			this.IsMicMute = false;
			this.IsShowingCredits = false;
			this.IsFollowCredits = false;
			this.IsKeySpeech = false;

			YukarinetteLogger.Instance.Debug("end.");
		}//FlagManager
	}//class FlagManager
}
