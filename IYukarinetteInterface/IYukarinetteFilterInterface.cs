using System;
using System.Windows.Controls;

namespace Yukarinette
{
	/// <summary>
	/// フィルタープラグインの基底クラスです。ゆかりねっとは plugins フォルダのこのクラスの派生クラスを読み込みます。
	/// </summary>
	public abstract class IYukarinetteFilterInterface
	{
		public abstract string Name { get; }

		public virtual string GUID { get { return null; } }

		/// <summary>
		/// 設定の保存に使う識別子です。GUID が無ければプラグイン名を使います。
		/// </summary>
		public string Identifier { get { return string.IsNullOrEmpty(GUID) ? Name : GUID; } }

		public virtual Version Version { get { return GetType().Assembly.GetName().Version; } }

		public virtual void Loaded() { }

		public virtual void Closed() { }

		/// <summary>
		/// 認識した文章をフィルタリングします。
		/// </summary>
		/// <param name="text">文章</param>
		/// <param name="words">文章の形態素解析結果</param>
		public abstract YukarinetteFilterPluginResult Filtering(string text, YukarinetteWordDetailData[] words);

		/// <summary>
		/// フィルター設定画面に表示するプラグイン独自の設定項目です。無ければ null です。
		/// </summary>
		public virtual UserControl GetSettingUserControl() { return null; }
	}
}
