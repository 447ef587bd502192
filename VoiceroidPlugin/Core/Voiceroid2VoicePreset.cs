/*
 * Lists preset names for the plugin settings. The constructor registers a table pairing default
 * preset folder names with display names. DefaultPresetStringList maps the subfolders of the Voice
 * folder next to the configured executable to display names through a JSON table, and
 * UserPresetStringList reads names from the user preset XML file. Both throw YukarinetteException
 * with a user-facing message when a path is missing or the data cannot be parsed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml.Serialization;
using VoiceroidPlugin.Core.Data;
using Yukarinette;

namespace VoiceroidPlugin.Core
{
    /// <summary>
    /// VOICEROID2プリセットクラス
    /// </summary>
    public class Voiceroid2VoicePreset : BaseVoicePreset
    {
        /// <summary>データクラスインスタンス</summary>
        private Voiceroid2Data _Data = null;

        public Voiceroid2VoicePreset(Voiceroid2Data data)
        {
            // Paths and the JSON setting are read from this object on each list call, not here, so
            // nothing is validated at construction.
            _Data = data;

            // 標準プリセットの表示順を登録
            _PresetList.Add(new DefaultPresetData("yukari_emo_44",      "結月ゆかり"));
            _PresetList.Add(new DefaultPresetData("akane_west_emo_44",  "琴葉 茜"));
            _PresetList.Add(new DefaultPresetData("aoi_emo_44",         "琴葉 葵"));
            _PresetList.Add(new DefaultPresetData("akari_44",           "紲星あかり"));
            _PresetList.Add(new DefaultPresetData("sora_44",            "桜乃そら"));
            _PresetList.Add(new DefaultPresetData("itako_44",           "東北イタコ"));
            _PresetList.Add(new DefaultPresetData("tsuina_44",          "ついなちゃん（標準語）"));
            _PresetList.Add(new DefaultPresetData("tsuina_west_44",     "ついなちゃん（関西弁）"));
            _PresetList.Add(new DefaultPresetData("yuzuru_emo_44",      "伊織 弓鶴"));
            _PresetList.Add(new DefaultPresetData("yukari_44",          "結月ゆかり(v1)"));
            _PresetList.Add(new DefaultPresetData("tamiyasu_44",        "民安ともえ(v1)"));
            _PresetList.Add(new DefaultPresetData("zunko_44",           "東北ずん子(v1)"));
            _PresetList.Add(new DefaultPresetData("akane_west_44",      "琴葉 茜(v1)"));
            _PresetList.Add(new DefaultPresetData("aoi_44",             "琴葉 葵(v1)"));
            _PresetList.Add(new DefaultPresetData("kiritan_44",         "東北きりたん(v1)"));
            _PresetList.Add(new DefaultPresetData("kou_44",             "水奈瀬コウ(v1)"));
            _PresetList.Add(new DefaultPresetData("seika_44",           "京町セイカ(v1)"));
            _PresetList.Add(new DefaultPresetData("yoshidakun_44",      "鷹の爪 吉田くん(v1)"));
            _PresetList.Add(new DefaultPresetData("shouta_44",          "月読ショウタ(v1)"));
            _PresetList.Add(new DefaultPresetData("ai_44",              "月読アイ(v1)"));
        }

        /// <summary>
        /// 標準プリセットの一覧を取得
        /// </summary>
        /// <returns>標準プリセットの名称一覧</returns>
        public override string[] DefaultPresetStringList()
        {
            // The executable path only serves to locate its folder; the Voice subfolder must exist
            // beside it.
            if (!File.Exists(_Data.Voiceroid2Path))
            {
                throw new YukarinetteException("標準プリセットの認識に失敗しました。\nVOICEROID2実行ファイルの設定を見直してください。");
            }
            string defaultPresetDir = Path.Combine(Path.GetDirectoryName(_Data.Voiceroid2Path), "Voice");
            if (!Directory.Exists(defaultPresetDir))
            {
                throw new YukarinetteException("標準プリセットの認識に失敗しました。\nVOICEROID2実行ファイルの設定を見直してください。");
            }

            DefaultPresetData[] defaultPresetDatas = null;

            try
            {
                string defaultPresetJson = _Data.DefaultPresetJson;
                // A null or empty setting falls back to DefaultPresetJson() from the base class.
                if (string.IsNullOrEmpty(defaultPresetJson))
                {
                    // 未設定ならデフォルト値を使用
                    defaultPresetJson = DefaultPresetJson();
                }

                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(defaultPresetJson)))
                {
                    // Any parse failure, including JSON that is not an array of DefaultPresetData,
                    // is rethrown below with the original exception attached as inner exception.
                    defaultPresetDatas = (DefaultPresetData[])new DataContractJsonSerializer(typeof(DefaultPresetData[])).ReadObject(stream);
                }
            }
            catch (Exception error)
            {
                throw new YukarinetteException("標準プリセットの認識に失敗しました。\n標準プリセット認識情報が不正なJSON形式になっています。", error);
            }

            List<string> result = new List<string>();
            // The result follows the order Directory.GetDirectories returns, not the table order,
            // and folders without an entry are skipped; names are compared case-sensitively and
            // the first match wins, so folders a_44 and z_44 with only a_44 in the table yield one
            // name.
            foreach (string dirPath in Directory.GetDirectories(defaultPresetDir))
            {
                string dirName = Path.GetFileName(dirPath);
                foreach (DefaultPresetData data in defaultPresetDatas)
                {
                    if (data.Dir == dirName)
                    {
                        result.Add(data.Name);
                        break;
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// ユーザープリセットの一覧を取得
        /// </summary>
        /// <returns>ユーザープリセットの名称一覧</returns>
        public override string[] UserPresetStringList()
        {
            if (!File.Exists(_Data.Voiceroid2PresetPath))
            {
                throw new YukarinetteException("ユーザープリセットの認識に失敗しました。\nユーザープリセットファイルの設定を見直してください。");
            }

            VoicePreset[] readData = null;

            try
            {
                // The file is read as UTF-8 and deserialized as an array of VoicePreset; a changed
                // or malformed structure surfaces as the exception below.
                using (StreamReader sr = new StreamReader(_Data.Voiceroid2PresetPath, Encoding.UTF8))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(VoicePreset[]));
                    readData = (VoicePreset[])serializer.Deserialize(sr);
                }
            }
            catch (Exception error)
            {
                throw new YukarinetteException("ユーザープリセットの認識に失敗しました。\nユーザープリセットファイルのデータ構造が変更されています。\nシステムの対応をお待ち下さい。", error);
            }

            List<string> result = new List<string>();
            // Names are returned in file order, duplicates included.
            foreach (VoicePreset data in readData)
            {
                result.Add(data.PresetName);
            }

            return result.ToArray();
        }
    }
}
