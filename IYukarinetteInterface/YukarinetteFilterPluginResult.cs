/*
 * A new result has Type NORMAL, so it is spoken unless a filter changes Type. Text starts null.
 */
namespace Yukarinette
{
	/// <summary>
	/// フィルタープラグインの結果です。
	/// </summary>
	public class YukarinetteFilterPluginResult
	{
		public enum FilterResultType
		{
			/// <summary>発話しない（字幕に音符を表示）</summary>
			NOTHING,
			/// <summary>動画を流してかき消す</summary>
			MOVIE,
			/// <summary>Text を発話する</summary>
			NORMAL,
		}

		public FilterResultType Type { get; set; } = FilterResultType.NORMAL;

		public string Text { get; set; }
	}
}
