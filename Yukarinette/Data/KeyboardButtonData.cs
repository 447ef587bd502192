/*
 * Wraps a SharpDX DirectInput key with a display Name and a FindName that is always the key's enum
 * name.
 */
namespace Yukarinette.Data {
    /// <summary>
    /// キーボードのキー保持データ
    /// </summary>
    public class KeyboardButtonData : ButtonBaseData {
        public SharpDX.DirectInput.Key Key { get; protected set; }

        /// <summary>
        /// Without an explicit name, the enum name serves as both Name and FindName.
        /// </summary>
        public KeyboardButtonData(SharpDX.DirectInput.Key key) : this(key, key.ToString()) {

        }
        public KeyboardButtonData(SharpDX.DirectInput.Key key, string name) {
            this.Key = key;
            this.Name = name;
            this.FindName = key.ToString();
        }
    }
}
