using System;

namespace Yukarinette.Plugin
{
	/// <summary>
	/// 　ゆかりねっとからプラグインとして動作させる場合に必ず必要。
	/// 　クラス名はDLLファイル名と一致
	/// 　できる事
	/// 　・字幕のみ利用形式に変更する
	/// 　・表示名の変更
	/// </summary>
	public class NonePlugin : IYukarinetteInterface
	{
		/// <summary>
		/// 　プラグイン名、キャラの名前で登録されているので、アンインストールなどのために残しておいた方がいい
		/// </summary>
		public override String Name
		{
			get
			{
				return "字幕のみ利用";
			}
		}

		/// <summary>
		/// Only Name and GUID are overridden, so this class starts no VOICEROID process itself.
		/// </summary>
		public override String GUID
		{
			get
			{
				return "2CEB6A8C-B59F-4DC1-8D4C-79088882D9B7";
			}
		}
	}
}
