/*
 * Pairs a word with a sequence of modifier buttons. It converts between this form, which holds
 * button objects, and KeySoundData, which holds button names. IsMatchModButton tests whether the
 * held buttons begin with exactly this modifier sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Yukarinette.Data {
    /// <summary>
    /// 修飾キー保持データ
    /// </summary>
    public class ModButtonData {
        public string Word { get; set; } = "";
        public ButtonBaseData[] ModButtons { get; set; } = new ButtonBaseData[0];

        /// <summary>
        /// KeySoundDataを呼び出し元へ渡す為に生成する
        /// </summary>
        public KeySoundData CreateKeySoundData(string targetBtn) {
            var modBtns = new List<string>();
            foreach (var modBtn in this.ModButtons) {
                // Only each button's Name is kept; LoadKeySoundData later resolves those strings
                // back to button objects.
                modBtns.Add(modBtn.Name);
            }
            return new KeySoundData() {
                MainButton = targetBtn,
                Word = this.Word,
                ModButtons = modBtns.ToArray()
            };
        }

        /// <summary>
        /// 外部からのKeySoundDataをここに展開する
        /// </summary>
        public void LoadKeySoundData(KeySoundData soundData) {
            this.Word = soundData.Word;
            var modBtns = new List<ButtonBaseData>();
            foreach (var modBtn in soundData.ModButtons) {
                // Lookups go keyboard, then joystick, then mouse, and the first non-null result
                // wins. Names that none of the three controllers return are dropped without
                // notice.
                ButtonBaseData btnData = Controller.KeyboardController.Instance.GetButtonBaseData(modBtn);
                if (btnData != null) {
                    modBtns.Add(btnData);
                    continue;
                }
                btnData = Controller.JoystickController.Instance.GetButtonBaseData(modBtn);
                if (btnData != null) {
                    modBtns.Add(btnData);
                    continue;
                }
                btnData = Controller.MouseController.Instance.GetButtonBaseData(modBtn);
                if (btnData != null) {
                    modBtns.Add(btnData);
                    continue;
                }
            }
            this.ModButtons = modBtns.ToArray();
        }

        /// <summary>
        /// 修飾キーの同期状態をチェックする
        /// </summary>
        /// <returns>-1は完全一致しない. 0は登録する修飾なし. 1以上はmodButtonsの個数分かっていう一致</returns>
        public int IsMatchModButton(List<ButtonBaseData> btns) {
            // modButtonが0なら0で固定
            if (this.ModButtons.Length == 0) {
                return 0;
            }
            // Fewer held buttons than required modifiers can never match.
            if (btns.Count < this.ModButtons.Length) {
                return -1;
            }
            var maxLen = this.ModButtons.Length;
            for (int i = 0; i < maxLen; ++i) {
                // Buttons are compared position by position with !=, so order matters: required
                // [A, B] against held [A, B, C] returns 2, and against [B, A] returns -1. Held
                // buttons past the required count are ignored.
                if (btns[i] != this.ModButtons[i]) {
                    return -1;
                }
            }
            return maxLen;
        }

        /// <summary>
        /// 文字列出力
        /// </summary>
        public override string ToString() {
            // Produces the word alone, or a form like 'word : [A][B]' when modifiers exist.
            var sb = new StringBuilder();
            sb.Append(this.Word);
            if (this.ModButtons.Length != 0) {
                sb.Append(" : ");
                foreach (var btn in this.ModButtons) {
                    sb.Append("[").Append(btn.Name).Append("]");
                }
            }
            return sb.ToString();
        }
    }
}
