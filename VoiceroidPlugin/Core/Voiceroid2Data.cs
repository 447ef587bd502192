/*
 * Settings object for VOICEROID2-style engines, serialized under XML root Config2Data. It holds
 * executable and preset file paths, optional default preset JSON, a default preset name, a tag,
 * word-to-preset link rules, AutoExit and a version string. GetPresetText chooses the preset
 * prefix for a line of text. Copy makes an independent copy for dialog editing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace VoiceroidPlugin.Core
{
    /// <summary>
    /// 設定情報オブジェクトです。
    /// </summary>
    [XmlRoot("Config2Data")]
    public class Voiceroid2Data : INotifyPropertyChanged
    {
        public string Voiceroid2Path { get; set; } = string.Empty;

        public string Voiceroid2PresetPath { get; set; } = string.Empty;

        /// <summary>
        /// Empty means GynoidTalkVoicePreset uses its built-in table. Voiceroid2Manager.Load
        /// overwrites this field when Version differs from the assembly version.
        /// </summary>
        public string DefaultPresetJson { get; set; } = string.Empty;

        /// <summary>デフォルトのプリセット名。</summary>
        private string _DefaultPresetName = string.Empty;

        /// <summary>プリセット名への付加情報。</summary>
        public string PresetTag { get; set; } = "＞";

        /// <summary>プリセットへの紐付け情報。</summary>
        public List<PresetLinkData> PresetLinkList { get; set; } = new List<PresetLinkData>();

        public bool AutoExit { get; set; }

        /// <summary>バージョン番号。</summary>
        public string Version { get; set; } = string.Empty;

        /// <summary>PropertyChangedEventArgsの保持ディクショナリ。</summary>
        private Dictionary<string, PropertyChangedEventArgs> _PropertyChangedEventArgsDic = new Dictionary<string, PropertyChangedEventArgs>();

        /// <summary>
        /// デフォルトのプリセット名。
        /// </summary>
        public string DefaultPresetName
        {
            get { return _DefaultPresetName; }
            set
            {
                _DefaultPresetName = value;
                // Of the properties, only DefaultPresetName raises its own change notification.
                NotifyPropertyChanged();
            }
        }

        /// <summary>このオブジェクトが変更され発生するイベント。</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// オブジェクトをコピーする。
        /// </summary>
        /// <param name="data">コピー元のオブジェクト。</param>
        public void Copy(Voiceroid2Data data)
        {
            this.Voiceroid2Path = data.Voiceroid2Path;
            this.Voiceroid2PresetPath = data.Voiceroid2PresetPath;
            this.DefaultPresetJson = data.DefaultPresetJson;
            this.DefaultPresetName = data.DefaultPresetName;
            this.PresetTag = data.PresetTag;
            this.AutoExit = data.AutoExit;
            this.Version = data.Version;

            // Each link gets a new PresetLinkData, so editing the copy's rules leaves the source
            // unchanged.
            this.PresetLinkList.Clear();
            foreach (Voiceroid2Data.PresetLinkData eachData in data.PresetLinkList) {
                Voiceroid2Data.PresetLinkData linkData = new Voiceroid2Data.PresetLinkData();
                linkData.PresetName = eachData.PresetName;
                linkData.Words.Clear();
                foreach (string word in eachData.Words) {
                    // Empty words are dropped because IndexOf with an empty string returns 0,
                    // which would make that link match every text.
                    if (0 < word.Length) {
                        linkData.Words.Add(word);
                    }
                }
                this.PresetLinkList.Add(linkData);
            }

            // Raises a single notification named "Copy" rather than one per property.
            NotifyPropertyChanged("Copy");
        }

        /// <summary>
        /// 読み上げテキストに対するプリセット文字列を返す。
        /// </summary>
        /// <param name="text">読み上げテキスト。</param>
        /// <returns>プリセットテキスト。</returns>
        public string GetPresetText(string text)
        {
            // The first link, in list order, that has any word occurring in text wins. For
            // example, with tag ＞, link A holding "hello" and text "say hello", the result is
            // "A＞". With no match and DefaultPresetName B, the result is "B＞"; with no default, it
            // is just "＞".
            foreach (Voiceroid2Data.PresetLinkData link in this.PresetLinkList) {
                foreach (string linkWord in link.Words) {
                    if (0 <= text.IndexOf(linkWord)) {
                        return link.PresetName + this.PresetTag;
                    }
                }
            }
            if (this.DefaultPresetName.Length != 0) {
                return this.DefaultPresetName + this.PresetTag;
            }
            return this.PresetTag;
        }

        /// <summary>プロパティの変更を通知する。</summary>
        /// <param name="propertyName">プロパティ名。</param>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Reuses one cached event args object per property name.
            if (this._PropertyChangedEventArgsDic.ContainsKey(propertyName)) {
                PropertyChanged?.Invoke(this, _PropertyChangedEventArgsDic[propertyName]);
            }
            else {
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
                PropertyChanged?.Invoke(this, e);
                _PropertyChangedEventArgsDic[propertyName] = e;
            }
        }

        /// <summary>
        /// プリセットリンク情報。
        /// </summary>
        public class PresetLinkData
        {
            /// <summary>プリセット名。</summary>
            public string PresetName { get; set; } = string.Empty;
            /// <summary>単語群。検索ワードにどれか一つでも含まれるテキスト文章の場合。</summary>
            public List<string> Words { get; set; } = new List<string>();
        }
    }
}
