/*
 * Defines a user-configured filter over recognised text: a list of FilterUserWordData entries,
 * each a plain string or a regular expression, plus one ExecType. The ExecType decides what a
 * match does: mask it, replace it, replace or clear the whole text, or mark the result as a movie.
 * Exec walks the words in list order and passes the same FilterResult to one Exec helper per word.
 * It stops early once a helper has emptied the text or set a terminal result type. CreateMaskStr
 * and CreateGroupRegexStr build replacement text, reusing StringBuilder and Regex instances kept
 * in fields between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml.Serialization;

namespace Yukarinette.Data {
    /// <summary>
    /// ユーザー指定フィルタ
    /// </summary>
    public class FilterUserData : YukarinetteBaseData {
        /// <summary>
        /// Selects which helper Exec runs for every word: DELETE masks matches, CHANGE replaces
        /// them, ALLCHANGE replaces the whole text, ALLDELETE clears it, and MOVIE marks the result
        /// as MOVIE.
        /// </summary>
        public enum FilterExecType {
            DELETE,
            CHANGE,
            ALLCHANGE,
            ALLDELETE,
            MOVIE
        }
        public enum MovieTimeType {
            MOVIE,
            SPECIFY
        }

        /// <summary>
        /// 実行フィルタタイプ
        /// </summary>
        private FilterUserData.FilterExecType _ExecType;
        public FilterExecType ExecType {
            get {
                return this._ExecType;
            }
            set {
                this._ExecType = value;
                this.NotifyPropertyChanged("ExecType");
            }
        }

        /// <summary>
        /// Order matters: Exec applies the entries first to last, each on the text left by the
        /// previous one.
        /// </summary>
        public List<FilterUserWordData> Words { get; set; }
        public string BulkWord { get; set; }
        public bool BulkWordFlag { get; set; }
        public string BulkAllWord { get; set; }
        public bool BulkAllWordFlag { get; set; }

        public string BulkAllWordText { get; set; }
        public string BulkAllWordTextFont { get; set; }

        /// <summary>
        /// CreateMaskStr repeats this string once per masked character, so a multi-character mask
        /// multiplies the output length.
        /// </summary>
        public string MaskString { get; set; }

        /// <summary>
        /// IsKeepMaskLength makes the mask as long as the matched text instead of a random length.
        /// IsKeepFirstString leaves the first character of a match unmasked.
        /// </summary>
        public bool IsKeepMaskLength { get; set; }
        public bool IsKeepFirstString { get; set; }
        /// <summary>
        /// 音声非出力時の動画使用
        /// </summary>
        private bool _IsSpecifyMovie;
        public bool IsSpecifyMovie {
            get {
                return this._IsSpecifyMovie;
            }
            set {
                this._IsSpecifyMovie = value;
                this.NotifyPropertyChanged("IsSpecifyMovie");
            }
        }
        /// <summary>
        /// 音声非出力時の動画
        /// </summary>
        public string MoviePath { get; set; }
        /// <summary>
        /// 音声非出力時の動画の開始位置
        /// </summary>
        public TimeSpan MovieStartPos { get; set; }

        /// <summary>
        /// 音声非出力時の動画に付加する文字
        /// </summary>
        public string MovieText { get; set; }
        /// <summary>
        /// 音声非出力時の動画に付加する文字に使用するフォント
        /// </summary>
        public string MovieTextFont { get; set; }
        /// <summary>
        /// 動画再生中の表示モード
        /// </summary>
        public FilterUserData.MovieTimeType _TimeType;
        public FilterUserData.MovieTimeType TimeType {
            get {
                return this._TimeType;
            }
            set {
                this._TimeType = value;
                this.NotifyPropertyChanged("TimeType");
            }
        }
        /// <summary>
        /// 音声非出力時の動画の表示最大時間
        /// </summary>
        public TimeSpan MovieTime { get; set; }

        /// <summary>
        /// このユーザーデータを使用するかどうか
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// 編集中に使用するフィルタ後の入力文字.
        /// </summary>
        public string TempFilterText { get; set; }

        private StringBuilder _TmpMaskStr;
        private StringBuilder _TmpRegexStr;
        private Dictionary<string, Regex> _GroupRegexList;

        public FilterUserData() {
            this.ExecType = FilterExecType.DELETE;
            this.Words = new List<FilterUserWordData>();
            this.BulkWord = "";
            this.BulkWordFlag = false;
            this.BulkAllWord = "";
            this.BulkAllWordFlag = false;
            this.BulkAllWordText = "音声認識が粛清されました。";
            // Both font defaults take the first entry of the Japanese font list, or an empty
            // string when the list is empty.
            var fonts = Common.GetJapaneseFonts();
            this.BulkAllWordTextFont = fonts.Length != 0 ? fonts[0] : "";
            this.MaskString = "*";
            this.IsKeepMaskLength = true;
            this.IsKeepFirstString = true;

            this.IsSpecifyMovie = false;
            this.MoviePath = "";
            this.MovieStartPos = new TimeSpan(0);
            this.TimeType = FilterUserData.MovieTimeType.MOVIE;
            this.MovieTime = new TimeSpan(0);
            this.MovieText = "音声認識が乱れています。しばらくお待ち下さい。";
            this.MovieTextFont = fonts.Length != 0 ? fonts[0] : "";
            this.IsEnabled = true;
            this.TempFilterText = "";
            this._TmpMaskStr = new StringBuilder();
            this._TmpRegexStr = new StringBuilder();
            this._GroupRegexList = new Dictionary<string, Regex>();
            // Pre-seeds the cache used by CreateGroupRegexStr with patterns for $0 to $6. The
            // lookbehind skips a $ preceded by a backslash, so \$1 stays literal. Keys for other
            // group names are added, compiled, on first use.
            this._GroupRegexList.Add(@"(?<!\\)\$0", new Regex(@"(?<!\\)\$0"));
            this._GroupRegexList.Add(@"(?<!\\)\$1", new Regex(@"(?<!\\)\$1"));
            this._GroupRegexList.Add(@"(?<!\\)\$2", new Regex(@"(?<!\\)\$2"));
            this._GroupRegexList.Add(@"(?<!\\)\$3", new Regex(@"(?<!\\)\$3"));
            this._GroupRegexList.Add(@"(?<!\\)\$4", new Regex(@"(?<!\\)\$4"));
            this._GroupRegexList.Add(@"(?<!\\)\$5", new Regex(@"(?<!\\)\$5"));
            this._GroupRegexList.Add(@"(?<!\\)\$6", new Regex(@"(?<!\\)\$6"));
        }

        /// <summary>
        /// フィルタワードデータの作成
        /// </summary>
        public FilterUserWordData CreateFilterWord(){
            // The new entry has empty Text, which Exec skips until it is filled in.
            var newData = new FilterUserWordData();
            this.Words.Add(newData);
            return newData;
        }

        /// <summary>
        /// フィルタワードデータの削除
        /// </summary>
        public void DeleteFilterWord(FilterUserWordData word) {
            this.Words.Remove(word);
        }

        /// <summary>
        /// フィルタワードデータの移動
        /// </summary>
        public void MoveFilterUserWordData(FilterUserWordData word, int index) {
            // The word is removed first, so index counts positions in the list without it: moving
            // the second of three entries to index 2 puts it last. An index past the shortened
            // list's end makes Insert throw ArgumentOutOfRangeException.
            this.Words.Remove(word);
            this.Words.Insert(index, word);
        }

        /// <summary>
        /// フィルタ実行
        /// </summary>
        public FilterResult Exec(FilterResult ret) {
            // A disabled filter passes the result through untouched.
            if (!this.IsEnabled) {
                return ret;
            }
            foreach (FilterUserWordData word in this.Words) {
                // Empty patterns are skipped; an empty oldValue would make String.Replace throw,
                // and an empty regex would match at every position.
                if (word.Text.Length == 0) {
                    continue;
                }
                switch (this.ExecType) {
                    case FilterExecType.DELETE:
                        this.ExecDelete(ret, word);
                        break;
                    case FilterExecType.CHANGE:
                        // An emptied text ends the loop, so later words are not applied.
                        if (this.ExecChange(ret, word).FilterText.Length == 0) {
                            return ret;
                        }
                        break;
                    case FilterExecType.ALLDELETE:
                        // The type is checked after the call, so a result that already arrived as
                        // NOTHING also stops at the first non-empty word.
                        if (this.ExecAllDelete(ret, word).Type == FilterResult.FilterResultType.NOTHING) {
                            return ret;
                        }
                        break;
                    case FilterExecType.ALLCHANGE:
                        if (this.ExecAllChange(ret, word).FilterText.Length == 0) {
                            return ret;
                        }
                        break;
                    case FilterExecType.MOVIE:
                        // Once the result is MOVIE, the remaining words are not applied.
                        if (this.ExecMovie(ret, word).Type == FilterResult.FilterResultType.MOVIE) {
                            return ret;
                        }
                        break;
                }
            }
            return ret;
        }

        /// <summary>
        /// マスク文字を生成
        /// </summary>
        private string CreateMaskStr(string text) {
            this._TmpMaskStr.Clear();
            // The random length is 3 plus GetRandom(3), independent of how long the match is.
            int len = this.IsKeepMaskLength ? text.Length : Common.GetRandom(3) + 3;
            // With the first character kept, 'abcd' and mask '*' give 'a***'. A one-character
            // match is masked whole, because the test needs a length above 1.
            if (this.IsKeepFirstString && 1 < text.Length) {
                return text.Substring(0, 1) + this._TmpMaskStr.Insert(0, this.MaskString, len - 1).ToString();
            }
            // StringBuilder.Insert with a count repeats MaskString len times into the cleared
            // buffer. An empty text with IsKeepMaskLength gives an empty string.
            return this._TmpMaskStr.Insert(0, this.MaskString, len).ToString();
        }

        /// <summary>
        /// 正規表現検索の置換で使用する文字列を生成
        /// </summary>
        private string CreateGroupRegexStr(string text, Match m, string[] mnames) {
            // Substitutes each group of the match into the template in the order GetGroupNames
            // returns them, then unescapes \$. For example, pattern ([a-z]+)(\d+) matching
            // 'abc123' with template '$2-$1' yields '123-abc', while '\$1' comes out as a literal
            // '$1'.
            var maxLen = mnames.Length;
            for (int i = 0; i < maxLen; ++i) {
                var key = @"(?<!\\)\$" + mnames[i];
                Regex regex = null;
                if (this._GroupRegexList.ContainsKey(key)) {
                    regex = this._GroupRegexList[key];
                } else {
                    // A group name without a cached pattern gets one compiled once and stored
                    // under the same key.
                    regex = new Regex(key, RegexOptions.Compiled);
                    this._GroupRegexList.Add(key, regex);
                }
                text = regex.Replace(text, m.Groups[mnames[i]].Value);
            }
            return text.Replace(@"\$", "$");    // エスケープされた「$」を「$」に置換して終了
        }

        /// <summary>
        ///文字を削除する
        /// </summary>
        private FilterResult ExecDelete(FilterResult ret, FilterUserWordData word) {
            if (word.IsRegex) {
                if (word.TextRegex == null) {
                    return ret;
                }
                this._TmpRegexStr.Clear();
                var lastIndex = 0;
                foreach (Match m in word.TextRegex.Matches(ret.FilterText)) {
                    // Zero-length matches are skipped; with a random mask length, they would
                    // otherwise insert masks between characters.
                    if (m.Length == 0) {
                        continue;
                    }
                    // Copies the unmatched text since the previous match, then the mask for this
                    // match; lastIndex then moves past the match.
                    this._TmpRegexStr.Append(ret.FilterText.Substring(lastIndex, m.Index - lastIndex) + this.CreateMaskStr(m.Value));
                    lastIndex = m.Index + m.Length;
                }
                // Appends the tail after the last match, or the whole text when nothing matched.
                this._TmpRegexStr.Append(ret.FilterText.Substring(lastIndex));
                ret.FilterText = this._TmpRegexStr.ToString();
            } else {
                // The mask is built once and used for every occurrence, so with a random length
                // all occurrences get the same length.
                ret.FilterText = ret.FilterText.Replace(word.Text, this.CreateMaskStr(word.Text));
            }
            return ret;
        }

        /// <summary>
        /// 文字を置換する
        /// </summary>
        private FilterResult ExecChange(FilterResult ret, FilterUserWordData word) {
            // BulkWordFlag makes every word use the shared BulkWord instead of its own ChangeText.
            var changeStr = this.BulkWord;
            if (!this.BulkWordFlag) {
                changeStr = word.ChangeText;
            }
            if (word.IsRegex) {
                if (word.TextRegex == null) {
                    return ret;
                }
                this._TmpRegexStr.Clear();
                var lastIndex = 0;
                foreach (Match m in word.TextRegex.Matches(ret.FilterText)) {
                    // Each match expands the template with its own groups; unlike ExecDelete,
                    // zero-length matches are not skipped here.
                    this._TmpRegexStr.Append(ret.FilterText.Substring(lastIndex, m.Index - lastIndex) + this.CreateGroupRegexStr(changeStr, m, word.TextRegex.GetGroupNames()));
                    lastIndex = m.Index + m.Length;
                }
                this._TmpRegexStr.Append(ret.FilterText.Substring(lastIndex));
                // Leading and trailing whitespace is trimmed, and if nothing is left, Exec stops
                // after this word.
                ret.FilterText = this._TmpRegexStr.ToString().Trim();
            } else {
                ret.FilterText = ret.FilterText.Replace(word.Text, changeStr).Trim();
            }
            return ret;
        }

        /// <summary>
        /// マッチングした全文を削除する
        /// </summary>
        private FilterResult ExecAllDelete(FilterResult ret, FilterUserWordData word) {
            if (word.IsRegex) {
                if (word.TextRegex == null) {
                    return ret;
                }
                // Any match clears the text, sets NOTHING and records this filter in Info as the
                // one that fired.
                if (word.TextRegex.IsMatch(ret.FilterText)) {
                    ret.Type = FilterResult.FilterResultType.NOTHING;
                    ret.FilterText = "";
                    ret.Info = this;
                }
            } else {
                if (0 <= ret.FilterText.IndexOf(word.Text)) {
                    ret.Type = FilterResult.FilterResultType.NOTHING;
                    ret.FilterText = "";
                    ret.Info = this;
                }
            }
            return ret;
        }

        /// <summary>
        /// マッチングした全文を置換する
        /// </summary>
        private FilterResult ExecAllChange(FilterResult ret, FilterUserWordData word) {
            // The replacement is the shared BulkAllWord or the word's AllChangeText, trimmed
            // before use.
            var semmentText = this.BulkAllWord;
            if (!this.BulkAllWordFlag) {
                semmentText = word.AllChangeText;
            }
            semmentText = semmentText.Trim();
            if (word.IsRegex) {
                if (word.TextRegex == null) {
                    return ret;
                }
                // Only the first match is used: its groups fill the template, and the result
                // replaces the whole text, not just the match.
                var m = word.TextRegex.Match(ret.FilterText);
                if (m.Success) {
                    ret.FilterText = this.CreateGroupRegexStr(semmentText, m, word.TextRegex.GetGroupNames());
                }
            } else {
                // The result type is left as it was and only the text changes; Exec stops if the
                // replacement is blank.
                if (0 <= ret.FilterText.IndexOf(word.Text)) {
                    ret.FilterText = semmentText.Trim();
                }
            }
            return ret;
        }

        /// <summary>
        /// マッチングしたら動画再生して音声無し
        /// </summary>
        private FilterResult ExecMovie(FilterResult ret, FilterUserWordData word) {
            // A regex word needs a valid TextRegex that matches; a plain word needs the text to
            // contain word.Text.
            if (word.IsRegex ? word.TextRegex != null && word.TextRegex.IsMatch(ret.FilterText) : 0 <= ret.FilterText.IndexOf(word.Text)) {
                // On a hit, the text is cleared and Info records this filter.
                ret.Type = FilterResult.FilterResultType.MOVIE;
                ret.FilterText = "";
                ret.Info = this;
            }
            return ret;
        }
    }

    /// <summary>
    /// フィルタで使用するユーザー指定データ
    /// </summary>
    public class FilterUserWordData : YukarinetteBaseData {
        /// <summary>
        /// XmlSerializer skips this property; it is rebuilt from Text whenever the Text setter
        /// runs.
        /// </summary>
        [XmlIgnore]
        public Regex TextRegex { get; protected set; }

        public bool IsRegex { get; set; }

        /// <summary>
        /// The field is initialised without the setter, so a new entry has TextRegex null until
        /// Text is assigned.
        /// </summary>
        private string _Text = "";
        public string Text {
            get {
                return this._Text;
            }
            set {
                this._Text = value;
                try {
                    // The pattern is compiled on every assignment, even when IsRegex is false. An
                    // invalid pattern leaves TextRegex null, and the filter's regex branches then
                    // leave the text unchanged.
                    this.TextRegex = new Regex(value, RegexOptions.Compiled);
                } catch (Exception) {
                    this.TextRegex = null;
                }
            }
        }
        public string ChangeText { get; set; } = "";
        public string AllChangeText { get; set; } = "";
    }
}
