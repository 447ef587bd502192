/*
 * Settings object serialized under XML root ConfigData, holding a path and an AutoExit flag.
 */
using System.Xml.Serialization;

namespace VoiceroidPlugin.Core
{
    /// <summary>
    /// 設定情報オブジェクトです。
    /// </summary>
    [XmlRoot("ConfigData")]
    public class VoiceroidData
    {
        public string VoiceroidPath { get; set; } = string.Empty;

        public bool AutoExit { get; set; }
    }
}
