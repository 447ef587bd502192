/*
 * Holds the application's settings: culture, browser path, speech engine choice and port, and the
 * GostTalk lines and their delay. It also holds subtitle window behaviour, plugins, filters,
 * credit settings, dialog flags, settings-window geometry and the keyboard, joystick and mouse
 * voice lists. The constructor fills every collection and nested settings object, so a fresh
 * instance has no null members, and it loads the built-in GostTalk text as the default. Only some
 * properties raise PropertyChanged; the plain auto-properties change without notification, so
 * bindings to them are not told about updates.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;

namespace Yukarinette.Data {
    /// <summary>
    /// 設定保持クラス
    /// </summary>
    public class ConfigData : YukarinetteBaseData {
        /// <summary>
        /// The default is set both here and in the constructor, and neither raises a change
        /// notification.
        /// </summary>
        public string Cultures { get; set; } = "ja-JP";

        private String _ChromePath = String.Empty;
        /// <summary>
        /// Windows10 ユニバーサルで使用するブラウザのパス.
        /// </summary>
        public String ChromePath {
            get {
                return this._ChromePath;
            }
            set {
                // A null assignment is ignored and the previous path kept; since the field starts
                // as String.Empty, ChromePath never becomes null.
                if (value == null) {
                    return;
                }
                this._ChromePath = value;
                NotifyPropertyChanged("ChromePath");
            }
        }

        public Boolean IsNoExtensions { get; set; } = true;

        private bool _IsUse3rdPartyEngine;
        /// <summary>
        /// 標準搭載のwebspeech.jsを使用するかどうか.
        /// </summary>
        public bool IsUse3rdPartyEngine {
            get {
                return this._IsUse3rdPartyEngine;
            }
            set {
                this._IsUse3rdPartyEngine = value;
                NotifyPropertyChanged("IsUse3rdPartyEngine");
            }
        }

        /// <summary>
        /// Backing store for the GostTalk text as one newline-separated string, exposed through
        /// GostTalkOrig.
        /// </summary>
        private String _GostTalk;
        public String GostTalkOrig {
            get {
                return this._GostTalk;
            }
            set {
                // Null is ignored here as in ChromePath, so the constructor's default text
                // survives a null assignment.
                if (value == null) {
                    return;
                }
                this._GostTalk = value;
                NotifyPropertyChanged("GostTalkOrig");
            }
        }
        /// <summary>
        /// This array-shaped view only accepts input: reads always return a new empty array. A
        /// non-empty assignment is joined by Common.ArrayToString and stored through GostTalkOrig,
        /// which raises the GostTalkOrig notification.
        /// </summary>
        public string[] GostTalk {
            get {
                return new string[0];
            }
            set {
                // Null or empty arrays are dropped, so they can't clear the stored text.
                if (value == null || value.Length == 0) {
                    return;
                }
                this.GostTalkOrig = Common.ArrayToString(value);
            }
        }

        /// <summary>
        /// Builds the default GostTalk text. Each AppendLine ends its entry with
        /// Environment.NewLine, so the result has one entry per line and a trailing line break. It
        /// is static, so it can be called without an instance; the constructor stores the result
        /// through GostTalkOrig.
        /// </summary>
        public static String CreateGostTalk() {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("今日はいい天気ですね。");
            sb.AppendLine("みなさん明日の予定は決まりましたか？");
            sb.AppendLine("はい、そうだと思います。");
            sb.AppendLine("私はきのこの山を応援します。");
            sb.AppendLine("ちょっと触らないでください。");
            sb.AppendLine("私は毎日3回お風呂に入っています。");
            sb.AppendLine("あ、昨日はどうもありがとうございました。");
            sb.AppendLine("ちょっと視聴者、焼きそばパン買ってこいよ。");
            sb.AppendLine("せやなロイドは闇。");
            sb.AppendLine("私は巨乳です。");
            sb.AppendLine("プレズィー認識型ということで。");
            sb.AppendLine("明日は雨らしいので、傘の準備をお忘れなく。");
            sb.AppendLine("チンアナゴって可愛いですよね。名前はともかく。");
            sb.AppendLine("あー、隕石でも落ちてこないかなー。");
            sb.AppendLine("やっぱりボイスロイドはAHSだね。");
            sb.AppendLine("かっぽぎかっぽぎ。");
            sb.AppendLine("お前はもう、死んでいる。");
            sb.AppendLine("認識精度、J。");
            sb.AppendLine("うっ、急に耳鳴りが。");
            sb.AppendLine("ちょっとお部屋の掃除してきます。");
            sb.AppendLine("アルミ缶の上にあるみかん。");
            sb.AppendLine("あなたのボイスロイド中毒は重症です。");
            sb.AppendLine("私は朝に弱いんですよね。");
            sb.AppendLine("どうもNHKです。");
            sb.AppendLine("禁則事項です。");
            sb.AppendLine("そうですにゃん！");
            sb.AppendLine("私はシャウエッセン派です。");
            sb.AppendLine("マキマキの胸はずるいです。");
            sb.AppendLine("今何時ですか？");
            sb.AppendLine("え、私の趣味ですか。盆栽です。");
            sb.AppendLine("パトラッシュ。僕はもう疲れたよ。");
            sb.AppendLine("秋葉原にある、絵を売ってるお店って面白いですよね。");
            sb.AppendLine("そうだ、京都へ行こう。");
            sb.AppendLine("プレステよりもロクヨンでした。");
            sb.AppendLine("私の得意料理はオムライスです。");
            sb.AppendLine("世界には瓦割りする声優がいるらしいですよ。");
            sb.AppendLine("肉棒を欲している。");
            sb.AppendLine("お酒ははたちになってから。");
            sb.AppendLine("宇宙飛行士って朝と夜の間隔あるんですかね。");
            sb.AppendLine("子供はやはり3人は欲しいです。");
            sb.AppendLine("お前それサバンナでも同じこと言えるの？");
            sb.AppendLine("愛よりお金です。");
            sb.AppendLine("やっぱりイナバ、100人乗っても、ウルトラソウ！");
            sb.AppendLine("幸福なのは義務なんです。");
            sb.AppendLine("私の下着が欲しい？ちょっと近寄らないでくれますか。");
            sb.AppendLine("トイレにいっトイレ。");
            sb.AppendLine("私、昨日お風呂入っていないですが、大丈夫ですか。");
            sb.AppendLine("ずん子ちゃんは単位がやばいそうです。");
            sb.AppendLine("茜ちゃんはバカっぽいですけど、天然なので許してあげてください。");
            sb.AppendLine("まだまだ現役です。");
            sb.AppendLine("もうちょっとしたら大学にいかないと。");
            sb.AppendLine("ちっ、またウィンドウズアップデートか。");
            sb.AppendLine("ちょっと肩がこってきましたね。");
            sb.AppendLine("あん。");
            sb.AppendLine("私を呼ぶときは、イエスマム、だ！");
            sb.AppendLine("Tポイントカードはお持ちでしょうか？");
            sb.AppendLine("明日から本気出す。");
            sb.AppendLine("葵ちゃんってちょっと影うすいですけど、楽屋では結構毒舌です。");
            sb.AppendLine("今日のおすすめはこれだ！デーデン。");
            sb.AppendLine("コロンビア。");
            sb.AppendLine("パンツは白派ですか黒派ですか？");
            sb.AppendLine("働きたくないでござる。");
            sb.AppendLine("一緒にトレーニング。");
            sb.AppendLine("スマホと私どっちが大切なの！");
            sb.AppendLine("インドカレーって美味しいですよね。");
            sb.AppendLine("私の好物はジンニクです。嘘です。");
            sb.AppendLine("挿入。");
            sb.AppendLine("今日はこれからお仕事です。");
            sb.AppendLine("ボカロ界の双璧とかいったやつ。あとでオモテにでな。");
            sb.AppendLine("ゆかりねっとは愛と勇気と希望で出来ています。");
            sb.AppendLine("どこからでも切れます。");
            sb.AppendLine("なんで税金って高いんでしょうかね。");
            sb.AppendLine("私は本当は天使だったんです。");
            sb.AppendLine("通報しておきました。");
            sb.AppendLine("私、地震は苦手なんです。");
            sb.AppendLine("エッチなのはいけないと思います。");
            sb.AppendLine("私は変態です。");
            sb.AppendLine("電話に誰もでんわ。");
            sb.AppendLine("東北ずん子？知らない子ですね。");
            sb.AppendLine("ファイブミニって美味しいですよね。");
            sb.AppendLine("ちょっと美容体操してこないと。");
            sb.AppendLine("いつになったら中の人は帰ってくるんですかね。");
            sb.AppendLine("インシュレーターって知ってますか。");
            sb.AppendLine("あびゃー。");
            sb.AppendLine("今日を乗り切れば、明日は休みだ！");
            sb.AppendLine("今日はこれからデートです。");
            sb.AppendLine("ダイエットは明日から。ダイエットは明日から。");
            sb.AppendLine("もうだめぽ。");
            sb.AppendLine("お布団の魔力に中の人が負けました！");
            sb.AppendLine("さようなら視聴者さん。");
            sb.AppendLine("話をしよう。あれは確か…。確か…。");
            sb.AppendLine("I am a Pen.");
            sb.AppendLine("中の人早く帰ってこないかなー。");
            sb.AppendLine("ふふっふふーん。");
            sb.AppendLine("東京特許許可局。");
            sb.AppendLine("まだ、助かる、まだ、助かる。はい、ここ。マダガスカル。");
            sb.AppendLine("大丈夫です。履いてませんよ。");
            sb.AppendLine("ずん子ちゃんの妹、どうみてもガンキャノンですよね？");
            sb.AppendLine("次回、実況者死す！デュエルスタンバイ！");
            sb.AppendLine("しぼりたて。");
            sb.AppendLine("せやな。");
            sb.AppendLine("昔はお前のような視聴者だったんだがな。結月ゆかりさんが可愛くてな。");
            sb.AppendLine("しゅごいのおおおおおおおおおおおおおおおおお。");
            sb.AppendLine("すずきさんはイケメンです。");
            sb.AppendLine("念願のエンシェントソードを手に入れたぞ。");
            return sb.ToString();
        }
        /// <summary>
        /// 鼻歌再生するまでの時間(分)
        /// </summary>
        public UInt16 GostTalkTime {
            get {
                return this._GostTalkTime;
            }
            set {
                this._GostTalkTime = value;
                NotifyPropertyChanged("GostTalkTime");
            }
        }
        /// <summary>
        /// Backing field declared after its property; the constructor sets it to 11 minutes through
        /// the property, which also raises the GostTalkTime notification.
        /// </summary>
        private UInt16 _GostTalkTime;

        /// <summary>
        /// The default port is set only by this initializer, not by the constructor, and changes
        /// raise no notification.
        /// </summary>
        public UInt16 EnginePort { get; set; } = 49513;

        /// <summary>
        /// 字幕ウィンドウを親ウィンドウの前面に出し続けるかどうか
        /// </summary>
        public Boolean CreditsTopMost { get; set; }
        /// <summary>
        /// 親ウィンドウがアクティブになった時に字幕ウィンドウのクリックを行うかどうか
        /// </summary>
        public Boolean AutoClick { get; set; }

        /// <summary>
        /// プラグイン情報
        /// </summary>
        public PluginData[] Plugins { get; set; }
        /// <summary>
        /// フィルタリスト
        /// </summary>
        public List<FilterData> Filters { get; set; }
        /// <summary>
        /// シンプル公式連携設定
        /// </summary>
        public SimpleCreditsData SimpleCredites { get; set; }
        /// <summary>
        /// 詳細公式連携設定
        /// </summary>
        public DetailCreditsData DetailCredits { get; set; }
        /// <summary>
        /// ダイアログ表示フラグ
        /// </summary>
        public DialogFlagData DialogFlag { get; set; }

        /// <summary>
        /// 設定画面のサイズ
        /// </summary>
        public Rect VWindowSize { get; set; }
        /// <summary>
        /// 設定画面のステータス
        /// </summary>
        public WindowState VWindowState { get; set; }

        /// <summary>
        /// キーボード登録音声
        /// </summary>
        public KeySoundData[] KeyboardSounds { get; set; }
        /// <summary>
        /// ジョイスティック登録前音声
        /// </summary>
        public KeySoundData[] JoystickSounds { get; set; }
        /// <summary>
        /// マウス登録音声
        /// </summary>
        public KeySoundData[] MouseSounds { get; set; }

        /// <summary>
        /// 初期化
        /// </summary>
        public ConfigData() {
            // Re-assigns the value already given by the property initializer.
            this.Cultures = "ja-JP";
            // This goes through the setter, so the text is stored only because it is non-null. No
            // handler can be attached yet, because the base constructor clears PropertyChanged.
            this.GostTalkOrig = CreateGostTalk();
            this.GostTalkTime = 11;
            // Empty arrays and lists are used instead of null, so code can iterate Plugins,
            // Filters and the three sound lists without null checks.
            this.Plugins = new PluginData[0];
            this.Filters = new List<FilterData>();
            this.SimpleCredites = new SimpleCreditsData();
            this.DetailCredits = new DetailCreditsData();
            this.DialogFlag = new DialogFlagData();
            this.KeyboardSounds = new KeySoundData[0];
            this.JoystickSounds = new KeySoundData[0];
            this.MouseSounds = new KeySoundData[0];
            // Rect.Empty reports IsEmpty as true, which tells it apart from any real window
            // rectangle, including a zero-size one at the origin.
            this.VWindowSize = Rect.Empty;
            this.VWindowState = WindowState.Normal;
        }
    }
}
