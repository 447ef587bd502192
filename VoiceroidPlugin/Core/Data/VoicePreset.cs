/*
 * Holds a preset's name, type, dialect and voice name as plain settable strings, with no logic.
 */
namespace VoiceroidPlugin.Core.Data
{
    public class VoicePreset
    {
        public string PresetName { get; set; }
        public string Type { get; set; }
        public string Dialect { get; set; }
        public string VoiceName { get; set; }

        public VoicePreset() { }
    }
}
