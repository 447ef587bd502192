/*
 * Holds one process-wide list of the buttons currently held across all input controllers, kept
 * ordered by No. The polling loops add a button on press and remove it on release, each under a
 * lock on the list.
 */
using Yukarinette.Data;
using System.Collections.Generic;

namespace Yukarinette.Controller
{
    /// <summary>
    /// キーのコントローラー
    /// </summary>
    public class KeyController
    {
        #region プロパティ
        /// <summary>
        /// インスタンス
        /// </summary>
        public static KeyController Instance { get; protected set; } = new KeyController();
        /// <summary>
        /// 押しているボタンのリスト
        /// </summary>
        public List<ButtonBaseData> PressButtons { get; protected set; } = new List<ButtonBaseData>();
        #endregion


        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        KeyController()
        {
        }
        #endregion


        #region メソッド
        /// <summary>
        /// 追加
        /// </summary>
        public void Add(ButtonBaseData btn)
        {
            lock (PressButtons)
            {
                if (PressButtons.Count == 0)
                {
                    PressButtons.Add(btn);
                }
                else
                {
                    // Inserts before the first entry with a larger No, so equal Nos keep arrival
                    // order. With Nos [1, 5], adding 3 gives [1, 3, 5], and adding 5 then appends
                    // after the existing 5.
                    for (int i = 0; i < PressButtons.Count; i++)
                    {
                        if (PressButtons[i].No > btn.No)
                        {
                            PressButtons.Insert(i, btn);
                            return;
                        }
                    }

                    PressButtons.Add(btn);
                }
            }
        }

        /// <summary>
        /// 削除
        /// </summary>
        public void Remove(ButtonBaseData btn)
        {
            lock (PressButtons)
            {
                // Removes the first matching entry. Removing a button that is not in the list does
                // nothing.
                PressButtons.Remove(btn);
            }
        }
        #endregion
    }
}
