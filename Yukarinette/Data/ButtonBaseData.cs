/*
 * Abstract base for one button's speech settings. Each instance takes a sequential No from a
 * static counter and holds an ordered list of ModButtonData entries, each carrying a Word.
 * AddModButton and RemoveModButton edit that list, and IsRegister reports whether it has any
 * entries. Speech scores every entry against a given list of buttons and passes the best entry's
 * Word to PluginManager.
 */
using System.Collections.Generic;
using System.Linq;

namespace Yukarinette.Data{
    /// <summary>
    /// 基底クラス
    /// </summary>
    public abstract class ButtonBaseData{
        /// <summary>
        /// Shared by all subclasses. It starts at 1 and each instance's No initializer
        /// post-increments it, so the first instance created gets No 1, the second gets 2, and so
        /// on for the life of the process.
        /// </summary>
        private static int KeyNumber = 1;
        public int No { get; private set; } = KeyNumber++;

        /// <summary>
        /// メニューに表示するボタンの名前
        /// </summary>
        public string Name { get; protected set; } = "";

        /// <summary>
        /// 実行をするボタンの名前
        /// </summary>
        public string FindName { get; protected set; } = "";

        /// <summary>
        /// ボタン動作時発声情報リスト
        /// </summary>
        public List<ModButtonData> ModButtons { get; protected set; } = new List<ModButtonData>();

        /// <summary>
        /// 直前にこのボタンが押下されていない場合のみ実行
        /// </summary>
        public bool IsRelease { get; set; } = true;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ButtonBaseData() { }

        /// <summary>
        /// モディファイアボタン追加
        /// </summary>
        /// <returns></returns>
        public ModButtonData AddModButton() {
            var data = new ModButtonData();
            ModButtons.Add(data);
            return data;
        }

        /// <summary>
        /// モディファイアボタン削除
        /// </summary>
        /// <param name="mod"></param>
        public void RemoveModButton(ModButtonData mod) {
            ModButtons.Remove(mod);
        }

        /// <summary>
        /// モディファイアボタン設定の有無を判定
        /// </summary>
        /// <returns></returns>
        public bool IsRegister() {
            return ModButtons.Any();
        }

        /// <summary>
        /// モディファイアキーを一番含んでいるワードを発声する
        /// </summary>
        /// <param name="btns"></param>
        public void Speech(List<ButtonBaseData> btns) {

            // -1 means no entry has scored yet. With an empty ModButtons list, or when every score
            // is -1 or lower, nothing is spoken. The strict < keeps the earliest entry on ties:
            // scores 2, 3, 3 pick the second entry's Word.
            var max = -1;
            var matchWord = "";

            // Locks on the passed list itself, so the scoring is serialised with any other code
            // that locks the same list.
            lock(btns) {
                foreach(var mod in ModButtons) {
                    var ret = mod.IsMatchModButton(btns);
                    if(max < ret) {
                        max = ret;
                        matchWord = mod.Word;
                    }
                }
            }

            if(max > -1) {
                PluginManager.Instance.Speech(matchWord);
            }
        }
    }
}
