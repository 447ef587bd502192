/*
 * Abstract base for input-device controllers that expose a connection flag and a set of named
 * buttons, and that start or stop their work when the shared key-speech flag changes. Each
 * instance subscribes to FlagManager in its constructor, so an "IsKeySpeech" change calls the
 * subclass's Start when the flag is true and the shared Stop when it is false. Stop and the
 * subclass code run by Start coordinate through the protected _loop and _start fields.
 */
using Yukarinette.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Threading;
using System.Runtime.CompilerServices;

namespace Yukarinette.Controller
{
    public abstract class DeviceBaseController : INotifyPropertyChanged, IDisposable
    {
        public abstract void Initialize();

        public abstract void Save();

        public abstract void Load();

        public abstract void Dispose();

        public abstract void Start();

        public bool IsConnected
        {
            get
            {
                return _IsConnected;
            }
            set
            {
                _IsConnected = value;
                NotifyPropertyChanged();
            }
        }
        private bool _IsConnected;

        /// <summary>
        /// Starts as an empty array, so GetButtonBaseData on a controller whose subclass never
        /// fills it returns null instead of throwing.
        /// </summary>
        public ButtonBaseData[] Buttons { get; protected set; } = new ButtonBaseData[0];


        /// <summary>
        /// Stop clears this flag and then waits on _start, so these two fields are the handshake
        /// between Stop and the code a subclass runs from Start.
        /// </summary>
        protected bool _loop;
        protected bool _start;
        protected bool _dispose;

        /// <summary>
        /// One PropertyChangedEventArgs per property name, created on first notification and reused
        /// afterwards, so repeated changes allocate nothing.
        /// </summary>
        private Dictionary<string, PropertyChangedEventArgs> _PropertyChangedEventArgsDic = new Dictionary<string, PropertyChangedEventArgs>();

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With CallerMemberName the name defaults to the caller, so the IsConnected setter raises
        /// "IsConnected" without passing it.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (_PropertyChangedEventArgsDic.ContainsKey(propertyName))
            {
                this.PropertyChanged?.Invoke(this, _PropertyChangedEventArgsDic[propertyName]);
            }
            else
            {
                var e = new PropertyChangedEventArgs(propertyName);
                this.PropertyChanged?.Invoke(this, e);
                // The args are cached even when no handler is attached yet, so later subscribers
                // receive the same instance.
                _PropertyChangedEventArgsDic[propertyName] = e;
            }
        }

        public DeviceBaseController()
        {
            // Subscribing here means every controller reacts to key-speech changes from
            // construction onward, before any call to Initialize or Load.
            FlagManager.Instance.PropertyChanged += FlagManager_PropertyChanged;
        }

        private void FlagManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the IsKeySpeech property matters; changes to any other FlagManager property are
            // ignored.
            if ("IsKeySpeech" == e.PropertyName)
            {
                if (FlagManager.Instance.IsKeySpeech)
                {
                    Start();
                }
                else
                {
                    Stop();
                }
            }
        }

        public ButtonBaseData GetButtonBaseData(string name)
        {
            foreach (var buton in Buttons)
            {
                // Linear search comparing names with ordinal string equality; when names repeat
                // the first match wins, and null is returned when nothing matches.
                if (buton.Name == name)
                {
                    return buton;
                }
            }
            return null;
        }

        /// <summary>
        /// Blocks the calling thread for at most 1000 polls of 10 ms, about 10 seconds, waiting for
        /// _start to clear, then returns either way; when reached from the FlagManager handler it
        /// blocks the thread that raised that event.
        /// </summary>
        public void Stop()
        {
            _loop = false;
            int count = 0;
            while (_start && count++ < 1000)
            {
                System.Threading.Thread.Sleep(10);
            }
        }

    }
}
