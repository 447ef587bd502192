/*
 * Keeps the names of messages whose flag has been set; the message dialog checks it so that a
 * named message with a set flag is not shown again. GetFlag and SetFlag ignore null or whitespace
 * names, and ClearAllFlag empties the list.
 */
using System.Collections.Generic;

namespace Yukarinette.Data {
    /// <summary>
    /// メッセージフラグ設定データ
    /// </summary>
    public class DialogFlagData {
        /// <summary>
        /// メッセージフラグリスト
        /// </summary>
        public List<string> DialogFlagLIst { get; set; } = new List<string>();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DialogFlagData() { }

        /// <summary>
        /// メッセージフラグの取得
        /// </summary>
        public bool GetFlag(string name) {
            if(string.IsNullOrWhiteSpace(name)) {
                return false;
            }
            return DialogFlagLIst.Contains(name);
        }

        /// <summary>
        /// メッセージフラグの保持
        /// </summary>
        /// <param name="name"></param>
        public void SetFlag(string name) {
            if(string.IsNullOrWhiteSpace(name)) {
                return;
            }
            // There is no duplicate check, so setting a name twice stores it twice. GetFlag is
            // unaffected because Contains needs only one match.
            DialogFlagLIst.Add(name);
        }

        /// <summary>
        /// メッセージフラグの全削除
        /// </summary>
        public void ClearAllFlag() {
            DialogFlagLIst.Clear();
        }
    }
}
