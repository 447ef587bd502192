/*
 * Loads voice presets by opening the file read-only, reading it as UTF-8 and deserializing the XML
 * as a VoicePreset array with XmlSerializer. Both streams are closed whether deserialization
 * returns or throws.
 */
using System.Text;
using System.IO;
using System.Xml.Serialization;
using VoiceroidPlugin.Core;
using VoiceroidPlugin.Core.Data;

namespace Yukarinette.Reader
{
    public static class PresetReader
    {
        /// <summary>
        /// プリセットデータを取得する
        /// </summary>
        public static VoicePreset[] ReadPreset(string filepath)
        {
            // FileMode.Open throws if the file is missing. There is no fallback, so the exception
            // reaches the caller.
            using (var fs = new FileStream(filepath, FileMode.Open, FileAccess.Read))
            using (var sr = new StreamReader(fs, Encoding.UTF8))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(VoicePreset[]));
                return (VoicePreset[])xmlSerializer.Deserialize(sr);
            }
        }
    }
}
