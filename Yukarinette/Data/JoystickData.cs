/*
 * Describes one gamepad button or POV input by number and display name.
 */
namespace Yukarinette.Data {
    /// <summary>
    /// ゲームパッドのボタン保持データ
    /// </summary>
    public class JoystickData : ButtonBaseData {
        public int ButtonNo { get; protected set; }
        public bool IsPOV { get; protected set; }
        public JoystickData(int buttonNo, bool isPov, string name) {
            this.ButtonNo = buttonNo;
            this.IsPOV = isPov;
            this.Name = name;
            // FindName encodes the kind and the number: button 3 gives JoystickBTN3, and POV 0
            // gives JoystickPOV0.
            this.FindName = string.Format("Joystick{0}{1}", this.IsPOV ? "POV" : "BTN", this.ButtonNo);
        }
    }
}
