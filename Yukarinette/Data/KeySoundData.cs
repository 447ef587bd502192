/*
 * Stores a hotkey voice entry as plain strings (word, main button name and modifier button names),
 * all empty by default.
 */
namespace Yukarinette.Data {
    /// <summary>
	/// ホットキーに音声登録する際の設定データを保持する.
	/// </summary>
	public class KeySoundData {
		public string Word { get; set; } = "";
		public string MainButton { get; set; } = "";
		public string[] ModButtons { get; set; } = new string[0];
	}
}
