/*
 * A directory and a name, both marked with DataMember so that data-contract serialization writes
 * and reads them.
 */
using System.Runtime.Serialization;

namespace VoiceroidPlugin.Core.Data
{
    [DataContract]
    public class DefaultPresetData
    {
        [DataMember]
        public string Dir { get; set; }

        [DataMember]
        public string Name { get; set; }


        public DefaultPresetData(string dir, string name)
        {
            Dir = dir;
            Name = name;
        }
    }
}
