/*
 * Describes a mouse button by number and display name; FindName is Mouse plus the number, e.g.
 * Mouse2.
 */
namespace Yukarinette.Data {
    /// <summary>
    /// マウスボタン保持データ
    /// </summary>
    public class MouseData : ButtonBaseData {
        public int ButtonNo { get; protected set; }

        public MouseData(int buttonNo, string name) {
            this.ButtonNo = buttonNo;
            this.Name = name;
            this.FindName = string.Format("Mouse{0}", buttonNo);
        }
    }
}
