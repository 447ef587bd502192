/*
 * Turns a recognised sentence into みさくら語 by running eight regex replacements in a fixed order.
 * Pattern j is always paired with replacement j.
 */
using System.Text.RegularExpressions;

namespace Yukarinette.Filter
{
    /// <summary>
    /// みさくら語に変換します。
    /// </summary>
    public class MisakuraConverter
    {
        public static MisakuraConverter Instance { get; protected set; } = new MisakuraConverter();
        private MisakuraConverter()
        {
        }

        private Regex[] _Regs =
        {
            new Regex(@"(駄目|ダメ|だめ)", RegexOptions.Compiled),
            new Regex(@"(下さい|ください)", RegexOptions.Compiled),
            new Regex(@"(凄|すご)", RegexOptions.Compiled),
            new Regex(@"(気持ちいい|きもちいい)", RegexOptions.Compiled),
            new Regex(@"す", RegexOptions.Compiled),
            new Regex(@"さ", RegexOptions.Compiled),
            new Regex(@"ざ", RegexOptions.Compiled),
            new Regex(@"(ぉ|ぅ)?(。|！|!)", RegexOptions.Compiled),
        };
        private string[] _Reps =
        {
            "らめ",
            "くらしゃい",
            "しゅご",
            "きもちいぃ",
            "しゅ",
            "しゃ",
            "じゃ",
            "ぉぉっ！！",
        };

        public string Convert(string str)
        {
            // Replacements run in array order, each on the output of the one before. For example,
            // "ダメです。" becomes "らめです。", then "らめでしゅ。", then "らめでしゅぉぉっ！！".
            for (int i = _Regs.Length, j = 0; j < i; j++)
            {
                str = _Regs[j].Replace(str, _Reps[j]);
            }

            return str;
        }

    }
}
