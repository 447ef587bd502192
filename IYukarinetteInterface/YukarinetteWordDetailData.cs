/*
 * Holds one analysed word. The values are set only by the constructor and cannot change afterward.
 */
namespace Yukarinette
{
	/// <summary>
	/// 形態素解析した単語の詳細です。
	/// </summary>
	public class YukarinetteWordDetailData
	{
		public string Surface { get; private set; }

		/// <summary>読みの文字数</summary>
		public int Length { get; private set; }

		/// <summary>品詞ID</summary>
		public ushort PosId { get; private set; }

		/// <summary>読み（ひらがな）</summary>
		public string Reading { get; private set; }

		/// <summary>
		/// Values are stored as given; length is not checked against reading.Length.
		/// </summary>
		public YukarinetteWordDetailData(string surface, int length, ushort posId, string reading)
		{
			Surface = surface;
			Length = length;
			PosId = posId;
			Reading = reading;
		}
	}
}
