/*
 * Holds the lip-sync mouth animation settings and turns them into timings. It yields an interval
 * between lip-sync updates, a per-step animation time and a middle-phase time, each optionally
 * scaled by a random jitter factor. Every setter raises PropertyChanged through the base class, so
 * bound views refresh. The two Get...Ms methods take the animation count and return 0 when it is
 * one or less, so callers can pass any count.
 */
using System;

namespace Yukarinette.Data {
    /// <summary>
    /// キャラクター動作設定データ.
    /// </summary>
    public class CharacterAnimationData : YukarinetteBaseData {
        /// <summary>
        /// リップシンク通信感覚(ms).
        /// </summary>
        private UInt32 _kankaku;
        /// <summary>
        /// 唇アニメーション時間(ms).
        /// </summary>
        private UInt32 _jikan;
        /// <summary>
        /// アニメーション中盤の際の割り振り(%).
        /// 50なら[唇閉じる->中盤[唇完全に開く=>並行移動=>唇ちょっとあける]->唇閉じる]のような動きになる.
        /// </summary>
        private UInt32 _chukan;
        /// <summary>
        /// リップシンク通信感覚(ms)のゆらぎの有無.
        /// </summary>
        private Boolean _kankaku_uragi;
        /// <summary>
        /// 唇アニメーション時間(ms)のゆらぎの有無.
        /// </summary>
        private Boolean _jikan_uragi;
        /// <summary>
        /// アニメーション中盤の際の割り振り(%)のゆらぎの有無.
        /// </summary>
        private bool _chukan_uragi;
        /// <summary>
        /// 加速モード.
        /// [唇閉じる=>唇完全に開く=>唇ちょっとあける=>並行移動=>唇閉じる=>唇完全に開く=>唇ちょっとあける...→唇閉じる]が1サイクル
        /// のように変更.
        /// </summary>
        private Boolean _accelerator;
        public UInt32 Kankaku {
            get { return this._kankaku; }
            set {
                this._kankaku = value;
                NotifyPropertyChanged();
            }
        }
        public UInt32 Jikan {
            get { return this._jikan; }
            set {
                this._jikan = value;
                NotifyPropertyChanged();
            }
        }
        public UInt32 Chukan {
            get { return this._chukan; }
            set {
                this._chukan = value;
                NotifyPropertyChanged();
            }
        }
        public Boolean KankakuUragi {
            get { return this._kankaku_uragi; }
            set {
                this._kankaku_uragi = value;
                NotifyPropertyChanged();
            }
        }
        public Boolean JikanUragi {
            get { return this._jikan_uragi; }
            set {
                this._jikan_uragi = value;
                NotifyPropertyChanged();
            }
        }
        public Boolean ChukanUragi {
            get { return this._chukan_uragi; }
            set {
                this._chukan_uragi = value;
                NotifyPropertyChanged();
            }
        }
        public Boolean Accelerator {
            get {
                return this._accelerator;
            }
            set {
                this._accelerator = value;
                NotifyPropertyChanged();
            }
        }
        public CharacterAnimationData() : this(false) { }
        /// <summary>
        /// With lipsync true the interval is 0 ms, the middle share is 0% and no jitter is applied.
        /// With false they are 5000 ms and 25%, with jitter on all three. Jikan is 200 ms either
        /// way, and Accelerator starts off.
        /// </summary>
        public CharacterAnimationData(bool lipsync) {
            this.Kankaku = (UInt32)(lipsync ? 0 : 5000);
            this.Jikan = 200;
            this.Chukan = (UInt32)(lipsync ? 0 : 25);
            this.KankakuUragi = !lipsync;
            this.JikanUragi = !lipsync;
            this.ChukanUragi = !lipsync;
            this.Accelerator = false;
        }

        /// <summary>
        /// 通信間隔から使用するTimespanを生成.
        /// </summary>
        public TimeSpan GetKankakuTimeSpan() {
            // Converts milliseconds to TimeSpan ticks at 10,000 ticks per ms, so 5000 ms becomes
            // 50,000,000 ticks, i.e. 5 s, before any jitter.
            double value = (this.Kankaku) * 10000.0;
            if (this.KankakuUragi) {
                // With jitter, a draw of 80 gives factor 0.8, so 5 s becomes 4 s.
                value *= this.UragiValue();
            }
            return new TimeSpan((Int64)value);
        }

        /// <summary>
        /// リップシンクアニメーションの時間(ミリ秒数)
        /// </summary>
        public Int32 GetJikanMs(Int32 animecount) {
            // This also guards the divisions below: animecount 1 would make animecount - 1 zero in
            // accelerator mode.
            if (animecount <= 1) {
                return 0;
            }
            double value = 0;
            if (this.Accelerator) {
                // This is integer division done before the value reaches the double, so remainders
                // are dropped: Jikan 200 gives 100 with animecount 3 and 66 with animecount 4.
                value = this.Jikan / (animecount - 1);
            } else {
                // The time left after the middle share is split into 2*animecount-3 steps. For
                // example, Jikan 200, Chukan 25 and animecount 3 give sum 3, and 200*75/300 = 50
                // ms.
                var sum = animecount * 2 - 3;
                value = this.Jikan * (100 - this.Chukan) / (sum * 100);
            }
            if (this.JikanUragi) {
                value *= this.UragiValue();
            }
            return (Int32)value;
        }

        /// <summary>
        /// リップシンクアニメーションの中間点(ミリ秒数)
        /// </summary>
        public Int32 GetChukanMs(Int32 animecount) {
            if (animecount <= 1) {
                return 0;
            }
            if (this.Accelerator) {
                return 0;
            }
            // This uses floating point, unlike GetJikanMs: Jikan 200 with Chukan 25 gives 50 ms.
            // Accelerator mode has no middle phase, so it already returned 0 above.
            var value = this.Jikan * (this.Chukan / 100.0);
            if (this.ChukanUragi) {
                value *= this.UragiValue();
            }
            return (Int32)value;
        }

        /// <summary>
        /// ランダム値を計算する.
        /// </summary>
        private double UragiValue() {
            // This is the factor around 1.0 used by all three jitter options: GetRandom(75, 125)
            // divided by 100, so a draw of 110 stretches a time by 10%.
            return Common.GetRandom(75, 125) / 100.0;
        }
    }
}
