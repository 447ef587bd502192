/*
 * Shows one character's subtitle. Text appears either all at once or word by word, each word held
 * for its reading length times the lip-sync time. Two DispatcherTimers share the control: one
 * feeds the queued words and the other clears the text after the display time and reports it
 * through _CreditsEnd. Every entry point first calls TextClear, so a new sentence cancels any
 * pending words or clear.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Threading;
using Yukarinette.Data;

namespace Yukarinette.Panel.Component
{
    /// <summary>
    /// キャラクター1人分の字幕（詳細字幕）
    /// </summary>
    public partial class CharacterCredits : UserControl, IDisposable
    {
        /// <summary>字幕の設定</summary>
        private DetailCreditsCharacterData _Data;
        /// <summary>字幕を消した時の通知先</summary>
        private Action<DetailCreditsCharacterData> _CreditsEnd;
        /// <summary>発話の終わりから字幕を消すまでのタイマー</summary>
        private DispatcherTimer _ClearTimer;
        /// <summary>単語で区切りながら表示するタイマー</summary>
        private DispatcherTimer _WordTimer;
        /// <summary>まだ表示していない単語</summary>
        private Queue<YukarinetteWordDetailData> _Words;

        /// <summary>
        /// プレビュー用（DataContext に字幕の設定を渡します）
        /// </summary>
        public CharacterCredits()
            : this(null, null)
        {
            // The parameterless constructor passes null settings, so only this fixed preview text
            // is shown; styling comes from a DataContext set from outside.
            CreditsTextBlock.Text = "字幕のプレビュー";
        }

        public CharacterCredits(DetailCreditsCharacterData data)
            : this(data, null)
        {
        }

        public CharacterCredits(DetailCreditsCharacterData data, Action<DetailCreditsCharacterData> creditsEnd)
        {
            InitializeComponent();
            _Data = data;
            _CreditsEnd = creditsEnd;
            _Words = new Queue<YukarinetteWordDetailData>();
            _ClearTimer = new DispatcherTimer();
            _ClearTimer.Tick += ClearTimer_Tick;
            _WordTimer = new DispatcherTimer();
            _WordTimer.Tick += WordTimer_Tick;
            // With null settings the DataContext is left as it is, so it can be inherited or set
            // from outside.
            if (null != data)
            {
                DataContext = data;
            }
        }

        /// <summary>
        /// 発話の字幕を表示します。
        /// </summary>
        public void CreateCredits(string text)
        {
            TextClear();
            if (!_Data.TextUse)
            {
                return;
            }
            // With CUT timing the sentence is fed word by word; with any other timing the whole
            // sentence is shown at once.
            if (DetailCreditsCharacterData.CreditsTimingType.CUT == _Data.TextTimingType)
            {
                ShowWords(text);
                return;
            }
            CreditsTextBlock.Text = text;
        }

        /// <summary>
        /// 発話しない文章（フィルターの音符など）を表示し、表示時間の後で消します。
        /// </summary>
        public void CreateNotesCredits(string text)
        {
            TextClear();
            CreditsTextBlock.Text = text;
            SpeechEnd();
        }

        /// <summary>
        /// 動画に重ねる文章を表示します。消すのは動画を止めた時です。
        /// </summary>
        /// <param name="text">文章</param>
        /// <param name="isNoneMovie">動画ファイルが無いかどうか（文章を単語で区切りながら流します）</param>
        public void CreateMovieCredits(string text, bool isNoneMovie)
        {
            TextClear();
            if (isNoneMovie)
            {
                ShowWords(text);
                return;
            }
            CreditsTextBlock.Text = text;
        }

        /// <summary>
        /// 発話が終わった時に、表示時間の後で字幕を消します。
        /// </summary>
        public void SpeechEnd()
        {
            _ClearTimer.Stop();
            // Restarting with Stop first means a second call pushes the clear back to a full
            // display time from now.
            _ClearTimer.Interval = _Data.GetTextTimeSpan();
            _ClearTimer.Start();
        }

        /// <summary>
        /// 字幕を消します。
        /// </summary>
        public void TextClear()
        {
            _ClearTimer.Stop();
            // Stopping the word timer and emptying the queue also ends a word-by-word display in
            // progress.
            _WordTimer.Stop();
            _Words.Clear();
            CreditsTextBlock.Text = "";
        }

        public void Dispose()
        {
            TextClear();
            // Unhooking the handlers lets the timers no longer call back into a disposed control.
            _ClearTimer.Tick -= ClearTimer_Tick;
            _WordTimer.Tick -= WordTimer_Tick;
        }

        private void ClearTimer_Tick(object sender, EventArgs e)
        {
            TextClear();
            // The owner is told which character's subtitle was cleared.
            _CreditsEnd?.Invoke(_Data);
        }

        /// <summary>
        /// 文章を単語で区切りながら表示します。
        /// </summary>
        private void ShowWords(string text)
        {
            foreach (var word in NMeCabManager.Instance.Analysis(text))
            {
                _Words.Enqueue(word);
            }
            // Calling the tick directly shows the first word at once instead of after a timer
            // interval.
            WordTimer_Tick(null, null);
        }

        /// <summary>
        /// 次の単語を表示し、その読みの長さだけ待ちます（1文字の時間は口パクの時間）。
        /// </summary>
        private void WordTimer_Tick(object sender, EventArgs e)
        {
            _WordTimer.Stop();
            if (0 == _Words.Count)
            {
                return;
            }
            var word = _Words.Dequeue();
            CreditsTextBlock.Text += word.Surface;
            // Words with no reading length still wait one unit. For example, a 3-long word with
            // Jikan 100 waits 300 ms, and a 0-long word waits 100 ms.
            _WordTimer.Interval = TimeSpan.FromMilliseconds(Math.Max(1, word.Length) * _Data.LipSyncAnimation.Jikan);
            _WordTimer.Start();
        }
    }
}
