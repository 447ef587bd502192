/*
 * Base for voice preset sources. Subclasses fill _PresetList with folder-to-name entries and
 * supply the default and user preset name lists. DefaultPresetJson turns that built-in table into
 * JSON that the settings dialog can edit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;
using Yukarinette;
using VoiceroidPlugin.Core.Data;

namespace VoiceroidPlugin.Core
{
    /// <summary>
    /// ボイスプリセットを制御する基底クラス。
    /// </summary>
    public abstract class BaseVoicePreset
    {
        /// <summary>標準プリセット認識情報。</summary>
        protected List<DefaultPresetData> _PresetList = new List<DefaultPresetData>();

        /// <summary>
        /// Subclasses return preset display names, or throw when their inputs are not usable.
        /// </summary>
        public abstract string[] DefaultPresetStringList();

        public string DefaultPresetJson()
        {
            using (MemoryStream stream = new MemoryStream()) {
                using (StreamReader reader = new StreamReader(stream)) {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(List<DefaultPresetData>));
                    serializer.WriteObject(stream, _PresetList);
                    // The reader shares the stream that was just written, so Position must go back
                    // to 0 or ReadToEnd returns nothing.
                    stream.Position = 0;
                    // The Replace puts a line break between adjacent objects, so the editing text
                    // box shows one preset entry per line.
                    return reader.ReadToEnd().Replace("},{", "},\n{");
                }
            }
        }

        public abstract string[] UserPresetStringList();

    }
}
