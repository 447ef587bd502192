/*
 * Defines the base class for speech-synthesis plug-ins. Only Name must be overridden, and every
 * hook does nothing by default. Identifier falls back from GUID to Name, and Icon reads the same
 * field that IconIMage sets.
 */
using System;
using System.Windows.Media;

namespace Yukarinette
{
	/// <summary>
	/// 音声合成プラグインの基底クラスです。ゆかりねっとは plugins フォルダのこのクラスの派生クラスを読み込みます。
	/// </summary>
	public abstract class IYukarinetteInterface
	{
		/// <summary>
		/// 字幕を表示する発話のタイミングです。
		/// </summary>
		public enum PluginCreditsMode
		{
			NONE,
			BEFORE,
			TRUE,
			AFTER,
		}

		/// <summary>
		/// アイコン画像（WPF の型を持たないフィールドにしてあるのは、WPF の無い環境でも読み込めるようにするためです）
		/// </summary>
		private object _Icon;

		public abstract string Name { get; }

		/// <summary>
		/// With the default null, Identifier is Name; overriding with a fixed value keeps
		/// Identifier unchanged if Name is later renamed.
		/// </summary>
		public virtual string GUID { get { return null; } }

		/// <summary>
		/// 設定の保存に使う識別子です。GUID が無ければプラグイン名を使います。
		/// </summary>
		public string Identifier { get { return string.IsNullOrEmpty(GUID) ? Name : GUID; } }

		public ImageSource IconIMage
		{
			// The field is written only by the setter below, so this cast always succeeds and
			// returns null until an icon is set.
			get { return (ImageSource)_Icon; }
			set { _Icon = value; }
		}

		public ImageSource Icon { get { return IconIMage; } }

		/// <summary>
		/// GetType() gives the derived plug-in's type, so this is the version of the plug-in's own
		/// assembly.
		/// </summary>
		public virtual Version Version { get { return GetType().Assembly.GetName().Version; } }

		public virtual PluginCreditsMode CreditsMode { get { return PluginCreditsMode.TRUE; } }

		public virtual void Loaded() { }

		public virtual void Closed() { }

		public virtual void Setting() { }

		public virtual void SpeechRecognitionStart() { }

		public virtual void SpeechRecognitionStop() { }

		public virtual void BeforeSpeech(string text) { }

		public virtual void Speech(string text) { }

		public virtual void AfterSpeech(string text) { }
	}
}
