using System.Runtime.Serialization;

namespace VoiceroidPlugin.Core.Data
{
    [DataContractAttribute()]
    public class DefaultPresetData
    {
        [DataMemberAttribute()]
        public string Dir { get; set; }

        [DataMemberAttribute()]
        public string Name { get; set; }


        public DefaultPresetData(string dir, string name)

        {
            Dir = dir;
            Name = name;
        }
    }
}
