/*
 * Defines the fixed choice lists for the settings screen's combo boxes. Each class holds a static
 * Items array whose entries pair a value with the Japanese label to show. The value is a setting
 * enum from Yukarinette.Data, a VerticalAlignment, or a culture-name string. The array is built
 * once by the static initializer, and every read returns that same instance, so the order written
 * here is the order of the choices. Setters are private, so an entry can only be filled in by the
 * object initializers inside its own class.
 */
using System.Windows;
using Yukarinette.Data;

namespace Yukarinette.Panel
{
    // 縦配置用コンボボックス
    public class ComboBoxVerticalItem
    {
        // 項目用配列
        public static ComboBoxVerticalItem[] Items { get; } = new ComboBoxVerticalItem[]
        {
            new ComboBoxVerticalItem{Value = VerticalAlignment.Top, Display = "上"},
            new ComboBoxVerticalItem{Value = VerticalAlignment.Bottom, Display = "下"},
        };

        /// <summary>
        /// Value is what the setting receives; only Top and Bottom are offered, so no other
        /// VerticalAlignment member can be picked from this list.
        /// </summary>
        public VerticalAlignment Value { get; private set; }
        /// <summary>
        /// Display is only the text shown for Value; it has no effect on what is stored.
        /// </summary>
        public string Display { get; private set; }
    }

    // 制作者表示配置用コンボボックス
    public class ComboBoxCreditsTimingItem
    {
        // 項目用配列
        public static ComboBoxCreditsTimingItem[] Items { get; } = new ComboBoxCreditsTimingItem[]
        {
            new ComboBoxCreditsTimingItem{Value = DetailCreditsCharacterData.CreditsTimingType.ALL, Display = "一気に表示"},
            new ComboBoxCreditsTimingItem{Value = DetailCreditsCharacterData.CreditsTimingType.CUT, Display = "単語で区切りながら表示"},
        };

        /// <summary>
        /// Per their labels, ALL shows the credits at once and CUT shows them while splitting by
        /// word.
        /// </summary>
        public DetailCreditsCharacterData.CreditsTimingType Value { get; private set; }
        public string Display { get; private set; }
    }

    // キャラクター配置用コンボボックス
    public class ComboBoxCharacterPositionItem
    {
        // 項目用配列
        public static ComboBoxCharacterPositionItem[] Items { get; } = new ComboBoxCharacterPositionItem[]
        {
            new ComboBoxCharacterPositionItem{Value = DetailCreditsCharacterData.CharacterPositionType.LB, Display = "画面左下"},
            new ComboBoxCharacterPositionItem{Value = DetailCreditsCharacterData.CharacterPositionType.RB, Display = "画面右下"},
            new ComboBoxCharacterPositionItem{Value = DetailCreditsCharacterData.CharacterPositionType.LT, Display = "画面左上"},
            new ComboBoxCharacterPositionItem{Value = DetailCreditsCharacterData.CharacterPositionType.RT, Display = "画面右上"},
        };

        /// <summary>
        /// Four corner positions in the order left-bottom, right-bottom, left-top, right-top, so
        /// index 0 is 画面左下.
        /// </summary>
        public DetailCreditsCharacterData.CharacterPositionType Value { get; private set; }
        public string Display { get; private set; }
    }

    // キャラクター表示タイミング用コンボボックス
    public class ComboBoxCharacterTimingItem
    {
        // 項目用配列
        public static ComboBoxCharacterTimingItem[] Items { get; } = new ComboBoxCharacterTimingItem[]
        {
            new ComboBoxCharacterTimingItem{Value = DetailCreditsCharacterData.CharacterTimingType.ALWAYS, Display = "常に表示"},
            new ComboBoxCharacterTimingItem{Value = DetailCreditsCharacterData.CharacterTimingType.SYNCHRO, Display = "字幕にアクセルシンクロ"},
        };

        /// <summary>
        /// ALWAYS and SYNCHRO are the only character timing values this list offers.
        /// </summary>
        public DetailCreditsCharacterData.CharacterTimingType Value { get; private set; }
        public string Display { get; private set; }
    }

    // フィルターの種類用コンボボックス
    public class ComboBoxFilterTypeItem
    {
        // 項目用配列
        public static ComboBoxFilterTypeItem[] Items { get; } = new ComboBoxFilterTypeItem[]
        {
            new ComboBoxFilterTypeItem{Value = FilterData.FilterType.USER, Display = "ユーザー定義フィルター"},
            new ComboBoxFilterTypeItem{Value = FilterData.FilterType.PROGRAM, Display = "外部プログラムフィルター"},
        };

        /// <summary>
        /// USER is labeled as a user-defined filter and PROGRAM as an external-program filter.
        /// </summary>
        public FilterData.FilterType Value { get; private set; }
        public string Display { get; private set; }
    }

    // 動画時間用コンボボックス
    public class ComboBoxMovieTimeTypeItem
    {
        // 項目用配列
        public static ComboBoxMovieTimeTypeItem[] Items { get; } = new ComboBoxMovieTimeTypeItem[]
        {
            new ComboBoxMovieTimeTypeItem{Value = FilterUserData.MovieTimeType.MOVIE, Display = "動画が終了するまで"},
            new ComboBoxMovieTimeTypeItem{Value = FilterUserData.MovieTimeType.SPECIFY, Display = "指定時間"},
        };

        /// <summary>
        /// Per the labels, MOVIE runs until the video ends and SPECIFY uses a given time.
        /// </summary>
        public FilterUserData.MovieTimeType Value { get; private set; }
        public string Display { get; private set; }
    }

    // Culture用コンボボックス
    public class ComboBoxCulturesItem
    {
        // 項目用配列
        public static ComboBoxCulturesItem[] Items { get; } = new ComboBoxCulturesItem[]
        {
            new ComboBoxCulturesItem{Value = "ja-JP", Display = "日本語(ja-JP)"},
            new ComboBoxCulturesItem{Value = "en-US", Display = "英語(en-US)"},
            new ComboBoxCulturesItem{Value = "zh-CN", Display = "中国語:中国(zh-CN)"},
            new ComboBoxCulturesItem{Value = "zh-SG", Display = "中国語:シンガポール(zh-SG)"},
            new ComboBoxCulturesItem{Value = "zh-TW", Display = "中国語:台湾(zh-TW)"},
            new ComboBoxCulturesItem{Value = "ko-KR", Display = "韓国語(ko-KR)"},
            new ComboBoxCulturesItem{Value = "ar-AE", Display = "アラビア語(ar-AE)"},
            new ComboBoxCulturesItem{Value = "nl-NL", Display = "オランダ語(nl-NL)"},
            new ComboBoxCulturesItem{Value = "fr-FR", Display = "フランス語(fr-FR)"},
            new ComboBoxCulturesItem{Value = "de-DE", Display = "ドイツ語(de-DE)"},
            new ComboBoxCulturesItem{Value = "el-GR", Display = "ギリシャ語(el-GR)"},
            new ComboBoxCulturesItem{Value = "it-IT", Display = "イタリア語(it-IT)"},
            new ComboBoxCulturesItem{Value = "pt-PT", Display = "ポルトガル語(pt-PT)"},
            new ComboBoxCulturesItem{Value = "ru-RU", Display = "ロシア語(ru-RU)"},
            new ComboBoxCulturesItem{Value = "es-ES", Display = "スペイン語(es-ES)"},
            new ComboBoxCulturesItem{Value = "sv-SE", Display = "スウェーデン語(sv-SE)"},
            new ComboBoxCulturesItem{Value = "th-TH", Display = "タイ語(th-TH)"},
            new ComboBoxCulturesItem{Value = "tr-TR", Display = "トルコ語(tr-TR)"},
            new ComboBoxCulturesItem{Value = "uk-UA", Display = "ウクライナ語(uk-UA)"},
            new ComboBoxCulturesItem{Value = "vi-VN", Display = "ベトナム語(vi-VN)"},
        };

        /// <summary>
        /// Value is a plain culture-name string such as "ja-JP", not a CultureInfo, and nothing
        /// here checks it. The list has 20 entries, and each Display repeats its code in
        /// parentheses.
        /// </summary>
        public string Value { get; private set; }
        public string Display { get; private set; }
    }
}
