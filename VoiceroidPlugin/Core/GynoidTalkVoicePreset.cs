/*
 * Lists GynoidTalk voice presets. Default presets come from matching the subfolders of the Voice
 * folder beside the executable against a folder-to-name table. That table is the stored JSON when
 * set, otherwise the three built-in entries. User presets are the names read from an XML preset
 * file. Both lists throw YukarinetteException when their inputs are missing or unreadable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml.Serialization;
using Yukarinette;
using VoiceroidPlugin.Core.Data;

namespace VoiceroidPlugin.Core
{
    /// <summary>
    /// ガイノイドTalkのボイスプリセット制御。
    /// </summary>
    public class GynoidTalkVoicePreset : BaseVoicePreset
    {
        /// <summary>設定情報</summary>
        private Voiceroid2Data _Data;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="data">設定情報。</param>
        public GynoidTalkVoicePreset(Voiceroid2Data data)
        {
            // Kept as a reference, so each call reads the settings' current paths and JSON.
            _Data = data;
            // デフォルトのプリセット認識情報を作る
            _PresetList.Add(new DefaultPresetData("hime_44", "鳴花ヒメ"));
            _PresetList.Add(new DefaultPresetData("mikoto_44", "鳴花ミコト"));
            _PresetList.Add(new DefaultPresetData("flower_44", "flower"));
        }

        /// <summary>
        /// 標準のボイスプリセットを文字列リストで返す。
        /// </summary>
        /// <returns>標準のボイスプリセット。</returns>
        public override string[] DefaultPresetStringList()
        {
            // 独自規格
            if (!File.Exists(_Data.Voiceroid2Path)) {
                throw new YukarinetteException("標準プリセットの認識に失敗しました。\nガイノイドTalk実行ファイルの設定を見直してください。");
            }

            // プリセットファイルが在るはずのフォルダパス
            string presetDirPath = Path.Combine(Path.GetDirectoryName(_Data.Voiceroid2Path), "Voice");
            if (!Directory.Exists(presetDirPath)) {
                throw new YukarinetteException("標準プリセットの認識に失敗しました。\nガイノイドTalk実行ファイルの設定を見直してください。");
            }

            DefaultPresetData[] presetDatas;
            try {
                string json = _Data.DefaultPresetJson;
                // Empty stored JSON means the built-in table is used.
                if (string.IsNullOrEmpty(json)) {
                    json = this.DefaultPresetJson();
                }
                // JSON読み込み
                using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json))) {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(DefaultPresetData[]));
                    presetDatas = (DefaultPresetData[])serializer.ReadObject(stream);
                }
            } catch (Exception ex) {
                // Any deserialization error, such as malformed JSON, is wrapped in
                // YukarinetteException with the original as inner exception.
                throw new YukarinetteException("標準プリセットの認識に失敗しました。\n標準プリセット認識情報が不正なJSON形式になっています。", ex);
            }

            List<string> list = new List<string>();
            // Names follow the folder order from GetDirectories. Folders with no table entry are
            // skipped, and the first matching entry wins. For example, folders hime_44 and extra
            // yield only the name mapped to hime_44.
            foreach (string dirPath in Directory.GetDirectories(presetDirPath)) {
                string dirName = Path.GetFileName(dirPath);
                foreach (DefaultPresetData presetData in presetDatas) {
                    if (presetData.Dir == dirName) {
                        list.Add(presetData.Name);
                        break;
                    }
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Reads the preset file as an XML array of VoicePreset.
        /// </summary>
        public override string[] UserPresetStringList()
        {
            if (!File.Exists(_Data.Voiceroid2PresetPath)) {
                throw new YukarinetteException("ユーザープリセットの認識に失敗しました。\nユーザープリセットファイルの設定を見直してください。");
            }

            VoicePreset[] presets;
            try {
                using (StreamReader stream = new StreamReader(_Data.Voiceroid2PresetPath, Encoding.UTF8)) {
                    XmlSerializer serializer = new XmlSerializer(typeof(VoicePreset[]));
                    presets = (VoicePreset[])serializer.Deserialize(stream);
                }
            } catch (Exception ex) {
                // Any read or XML failure is reported as a changed file structure.
                throw new YukarinetteException("ユーザープリセットの認識に失敗しました。\nユーザープリセットファイルのデータ構造が変更されています。\nシステムの対応をお待ち下さい。", ex);
            }

            List<string> list = new List<string>();
            // Names are returned in file order, and duplicates are kept.
            foreach (VoicePreset preset in presets) {
                list.Add(preset.PresetName);
            }

            return list.ToArray();
        }
    }
}
