/*
 * Holds CeVIO settings: an executable path, five numeric voice parameters, a cast name and a list
 * of per-component id/value pairs. The constructor sets the defaults. Copy pulls values from
 * another instance. GetCeVIOComponentData finds a component entry by id and creates it when it is
 * missing.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace VoiceroidPlugin.Core
{
    /// <summary>
    /// 設定情報オブジェクトです。
    /// </summary>
    public class CeVIOData : INotifyPropertyChanged
    {
        public string CeVIOPath { get; set; } = string.Empty;

        public uint Volume { get; set; }
        public uint Speed { get; set; }
        public uint Tone { get; set; }
        public uint Alpha { get; set; }
        public uint ToneScale { get; set; }

        public string Cast { get; set; }

        public List<CeVIOComponentData> ComponentList { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>PropertyChangedEventArgsの保持ディクショナリ。</summary>
        private Dictionary<string, PropertyChangedEventArgs> _PropertyChangedEventArgsDic = new Dictionary<string, PropertyChangedEventArgs>();

        /// <summary>
        /// The defaults are Volume 100, the other four parameters 50, a fixed cast and an empty
        /// component list. CeVIOPath stays empty, which makes CeVIOManager.SearchCeVIO look for an
        /// executable.
        /// </summary>
        public CeVIOData()
        {
            this.Volume = 100;
            this.Speed = 50;
            this.Tone = 50;
            this.Alpha = 50;
            this.ToneScale = 50;
            this.Cast = "さとうささら";
            this.ComponentList = new List<CeVIOComponentData>();
        }

        /// <summary>
        /// Scans the list in order and returns the first entry whose Id matches. If none matches
        /// and isnull is true, it returns null. Otherwise it appends a new entry with that Id and
        /// Value 0, so a plain lookup can grow the list.
        /// </summary>
        public CeVIOComponentData GetCeVIOComponentData(string id, bool isnull = false)
        {
            foreach (CeVIOComponentData data in this.ComponentList) {
                if (data.Id == id) {
                    return data;
                }
            }
            if (isnull) {
                return null;
            }
            CeVIOComponentData newData = new CeVIOComponentData();
            newData.Id = id;
            this.ComponentList.Add(newData);
            return newData;
        }

        public void Copy(CeVIOData data)
        {
            this.Volume = data.Volume;
            this.Speed = data.Speed;
            this.Tone = data.Tone;
            this.Alpha = data.Alpha;
            this.ToneScale = data.ToneScale;
            this.Cast = data.Cast;
            // The list is refilled with the source's own CeVIOComponentData objects, so both
            // instances share those entries afterwards. CeVIOPath is not copied.
            this.ComponentList.Clear();
            this.ComponentList.AddRange(data.ComponentList);
        }

        /// <summary>
        /// Caches one PropertyChangedEventArgs per property name, so repeated notifications for the
        /// same name reuse that object.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // PropertyChangedEventArgsの保持ディクショナリ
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
        /// One component setting, keyed by Id.
        /// </summary>
        public class CeVIOComponentData
        {
            public string Id { get; set; }
            public uint Value { get; set; }
        }
    }
}
