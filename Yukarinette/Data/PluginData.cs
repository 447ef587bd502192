/*
 * Wraps one speech-synthesis plugin together with its saved per-plugin settings and drives its
 * recognition and speech calls. The constructor that takes a plugin copies saved settings from
 * ConfigManager by GUID and subscribes to FlagManager, so the global IsSpeech flag starts or stops
 * recognition. IsExecute and IsVisibly combine into IsEnabled; changing either schedules a
 * background task that starts or stops recognition and adds or removes the plugin in the credits
 * window while global speech is on. PluginManager calls BeforeSpeech, Speech and AfterSpeech in
 * that order; each builds texts with CreateSpeakTxt, and the phase matching the plugin's
 * CreditsMode shows credits and times the call to set the lip-sync interval. Every call into the
 * plugin is serialized by locking this instance.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Media;
using Yukarinette.Plugin.Voiceroid2;
using System.Windows;
using System.ComponentModel;
using System.Windows.Media.Animation;
using System.Diagnostics;
using Yukarinette.Utility;
using VoiceroidPlugin.Core;
using Yukarinette.Plugin.CCS;
using System.Windows.Interop;
using Yukarinette.Filter;
using System.Threading.Tasks;

namespace Yukarinette.Data
{
    public class PluginData : YukarinetteBaseData
    {
        /// <summary>
        /// Also raises IsEnabled because that value is derived from this one. The follow-up work
        /// runs on a thread-pool task, so the setter returns before the plugin has started or
        /// stopped.
        /// </summary>
        public bool IsExecute
        {
            get { return _IsExecute; }
            set
            {
                _IsExecute = value;
                NotifyPropertyChanged("IsExecute");
                NotifyPropertyChanged("IsEnabled");
                // This task also runs for the assignments made in the constructors, so applying
                // saved settings can start recognition at once when the global speech flag is
                // already on.
                Task.Run(new Action(() =>
                {
                    if (FlagManager.Instance.IsSpeech)
                    {
                        if (IsEnabled)
                        {
                            SpeechRecognitionStart();
                            CreditsWindowController.Instance.Window.SetPlugin(this);
                        }
                        else
                        {
                            SpeechRecognitionStop();
                            CreditsWindowController.Instance.Window.DeletePlugin(this);
                        }
                    }
                })).ContinueWith(t =>
                {
                    // t.Exception is an AggregateException; only its first inner exception is
                    // logged and shown on the console.
                    YukarinetteLogger.Instance.Error(t.Exception.InnerException);
                    YukarinetteConsoleMessage.Instance.WriteMessage(t.Exception.InnerException);
                }, TaskContinuationOptions.OnlyOnFaulted);
      
            }
        }
        private bool _IsExecute;

        /// <summary>
        /// Behaves like IsExecute: both must be true for IsEnabled, and setting either one queues
        /// the same start-or-stop task.
        /// </summary>
        public bool IsVisibly
        {
            get { return _IsVisibly; }
            set
            {
                _IsVisibly = value;
                NotifyPropertyChanged("IsVisibly");
                NotifyPropertyChanged("IsEnabled");
                Task.Run(new Action(() =>
                {
                    if (FlagManager.Instance.IsSpeech)
                    {
                        if (IsEnabled)
                        {
                            SpeechRecognitionStart();
                            CreditsWindowController.Instance.Window.SetPlugin(this);
                        }
                        else
                        {
                            SpeechRecognitionStop();
                            CreditsWindowController.Instance.Window.DeletePlugin(this);
                        }
                    }
                })).ContinueWith(t =>
                {
                    YukarinetteLogger.Instance.Error(t.Exception.InnerException);
                    YukarinetteConsoleMessage.Instance.WriteMessage(t.Exception.InnerException);
                }, TaskContinuationOptions.OnlyOnFaulted);
            }
        }
        private bool _IsVisibly;

        /// <summary>
        /// Per-plugin speech switch; unlike IsExecute it does not start or stop recognition, but
        /// BeforeSpeech, Speech and AfterSpeech return early while it is false.
        /// </summary>
        public bool IsSpeech
        {
            get { return _IsSpeech; }
            set
            {
                _IsSpeech = value;
                NotifyPropertyChanged("IsSpeech");
            }
        }
        private bool _IsSpeech;

        /// <summary>
        /// Copied from the plugin's Identifier and used as the key for finding this plugin's saved
        /// settings in ConfigManager.
        /// </summary>
        public string GUID { get; set; }
        public DetailCreditsCharacterData DetailCreditsCharacter { get; set; }

        /// <summary>
        /// These three are excluded from XML serialization; IsMisakura and IsOosaka pick text
        /// converters in CreateSpeakTxt, and IsHiragana switches the spoken text to the
        /// morphological reading.
        /// </summary>
        [XmlIgnore]
        public bool IsMisakura { get; set; }

        [XmlIgnore]
        public bool IsOosaka { get; set; }

        [XmlIgnore]
        public bool IsHiragana { get; set; }

        /// <summary>
        /// Jimaku is the text shown in the credits window, Syaberu the text passed to the plugin,
        /// and SyaberuLen the divisor that turns elapsed milliseconds into the lip-sync interval.
        /// </summary>
        struct SpeakTxt
        {
            public string Jimaku;
            public string Syaberu;
            public double SyaberuLen;
        }

        /// <summary>
        /// True while recognition runs for this plugin; IsSetting is its negation, so its
        /// notification is raised as well.
        /// </summary>
        public bool IsSpeeching
        {
            get { return _IsSpeeching; }
            set
            {
                _IsSpeeching = value;
                NotifyPropertyChanged("IsSpeeching");
                NotifyPropertyChanged("IsSetting");
            }
        }
        private bool _IsSpeeching;

        /// <summary>
        /// Times the single plugin call made in whichever phase shows credits, giving the numerator
        /// of the lip-sync interval.
        /// </summary>
        private Stopwatch _LipSyncStopwatch;

        /// <summary>
        /// プラグイン名
        /// </summary>
        public string Name
        {
            get { return _Plugin.Name; }
        }
        /// <summary>
        /// アイコン
        /// </summary>
        public ImageSource Icon
        {
            get { return _Plugin.Icon; }
        }

        /// <summary>
        /// Chooses which phase shows credits and measures lip sync: BEFORE, TRUE (Speech) or AFTER;
        /// with NONE no phase does, and ChatSpeech does nothing.
        /// </summary>
        public IYukarinetteInterface.PluginCreditsMode CreditsMode
        {
            get { return _Plugin.CreditsMode; }
        }

        public System.Version Version
        {
            get { return _Plugin.Version; }
        }

        /// <summary>
        /// No backing field; the IsExecute and IsVisibly setters raise its change notification.
        /// </summary>
        public bool IsEnabled 
        { 
            get 
            { 
                return IsExecute && IsVisibly; 
            } 
        }

        public bool IsSetting
        {
            get 
            { 
                return !IsSpeeching; 
            }
        }

        /// <summary>
        /// Together with IsGynoidTalk, selects the preset-text path in CreateSpeakTxt.
        /// </summary>
        public bool IsVoiceroid2 
        { 
            get 
            { 
                return _Plugin.IsVoiceroid2(); 
            } 
        }

        public bool IsGynoidTalk
        {
            get
            {
                return _Plugin.IsGynoidTalk();
            }
        }
        public bool IsCeVIO
        { 
            get 
            { 
                return _Plugin.IsCeVIO(); 
            } 
        }
        
        /// <summary>
        /// Voiceroid2 プラグインデータ（※プラグインがVoiceroid2じゃないとエラー）
        /// </summary>
        public Voiceroid2Data Voiceroid2Data
        {
            get
            {
                return _Plugin.GetVoiceroid2Data();
            }
        }

        /// <summary>
        /// CeVIO プラグインデータ（※プラグインがCeVIO以外はエラー）
        /// </summary>
        public CeVIOData CeVIOData
        {
            get
            {
                return _Plugin.GetCeVIOData();
            }
        }

        /// <summary>
        /// Null for instances built with the parameterless constructor, such as the saved entries
        /// searched in ConfigManager, so on those only the settings properties can be used.
        /// </summary>
        private IYukarinetteInterface _Plugin;

        /// <summary>
        /// Defaults are not executing, visible and speech on; the IsExecute and IsVisibly
        /// assignments each queue the background task described on IsExecute.
        /// </summary>
        public PluginData()
        {
            IsSpeeching = false;
            DetailCreditsCharacter = new DetailCreditsCharacterData();
            IsExecute = false;
            IsVisibly = true;
            IsSpeech = true;
            IsMisakura = false;
            IsOosaka = false;
            _LipSyncStopwatch = new Stopwatch();
        }

        /// <summary>
        /// _Plugin must be set before the saved IsExecute and IsVisibly are applied, because those
        /// setters can start recognition on the plugin.
        /// </summary>
        public PluginData(IYukarinetteInterface plugin)
            : this()
        {
            if (plugin == null)
            {
                throw new ArgumentNullException();
            }

            _Plugin = plugin;

            GUID = plugin.Identifier;

            // The plugin's Loaded runs before saved settings are applied, so it is initialized
            // before any recognition start.
            plugin.Loaded();

            // The first saved entry with the same GUID supplies the settings; without a match the
            // constructor defaults stay.
            var data = Array.Find(ConfigManager.Instance.Data.Plugins, p => p.GUID == GUID);
            if (data != null)
            {
                DetailCreditsCharacter = data.DetailCreditsCharacter;
                IsExecute = data.IsExecute;
                IsVisibly = data.IsVisibly;
                IsSpeech = data.IsSpeech;
            }

            // From here on, changes to the global IsSpeech flag start or stop this plugin's
            // recognition.
            FlagManager.Instance.PropertyChanged += FlagManager_PropertyChanged;
        }

        public void Closed()
        {
            // Takes the same lock as the speech calls, so closing waits for a running call;
            // exceptions are only logged, so PluginManager.Closed moves on to the next plugin.
            lock (this)
            {
                try
                {
                    _Plugin.Closed();
                }
                catch (Exception e)
                {
                    YukarinetteLogger.Instance.Error(e);
                }
            }
        }

        /// <summary>
        /// 音声認識開始
        /// </summary>
        private void SpeechRecognitionStart()
        {
            // Returns without locking when the plugin is disabled or already recognizing, so
            // repeated starts are ignored.
            if (IsEnabled == false || IsSpeeching == true)
            {
                return;
            }
            lock (this)
            {
                YukarinetteLogger.Instance.Debug("start.");
                try
                {
                    YukarinetteLogger.Instance.Info("plugin speech start. plugin=" + _Plugin.Name);
                    _Plugin.SpeechRecognitionStart();
                    // Set only after the plugin call returns, so a failed start leaves IsSpeeching
                    // false.
                    IsSpeeching = true;
                }
                catch (YukarinetteException e)
                {
                    IsSpeeching = false;
                    // Clearing IsExecute disables the plugin and queues the setter's task again,
                    // which finds IsEnabled false and removes the plugin from the credits window.
                    IsExecute = false;
                    YukarinetteLogger.Instance.Error(e);
                    YukarinetteConsoleMessage.Instance.WriteMessage(e);
                }
                catch (FileNotFoundException ex)
                {
                    // A missing file is handled only for the CeVIO plugin; for every other plugin
                    // the exception is rethrown out of this method.
                    if (_Plugin is CeVIOPlugin)
                    {
                        IsSpeeching = false;
                        IsExecute = false;
                        YukarinetteLogger.Instance.Error(ex);
                        YukarinetteConsoleMessage.Instance.WriteMessage(ex.Message);
                    }
                    else
                    {
                        throw ex;
                    }
                }
                YukarinetteLogger.Instance.Debug("end.");
            }

        }

        /// <summary>
        /// 音声認識停止
        /// </summary>
        private void SpeechRecognitionStop()
        {
            if (IsSpeeching == false)
            {
                return;
            }
            lock (this)
            {
                YukarinetteLogger.Instance.Debug("start.");
                try
                {

                    // Cleared before calling the plugin, so the plugin counts as stopped even if
                    // its stop call throws.
                    IsSpeeching = false;
                    YukarinetteLogger.Instance.Info("plugin speech stop. plugin=" + _Plugin.Name);
                    _Plugin.SpeechRecognitionStop();
                }
                catch (YukarinetteException e)
                {
                    IsSpeeching = false;
                    YukarinetteLogger.Instance.Error(e);
                    YukarinetteConsoleMessage.Instance.WriteMessage(e);
                }
                YukarinetteLogger.Instance.Debug("end.");
            }
        }

        /// <summary>
        /// プラグインの設定
        /// </summary>
        public void Setting()
        {
            // The settings call takes the instance lock, so it never overlaps recognition or
            // speech calls on this plugin.
            lock (this)
            {
                _Plugin.Setting();
            }
        }

        /// <summary>
        /// Builds display text, spoken text and lip-sync divisor. For VOICEROID2 or GynoidTalk a
        /// preset prefix is added and also appended between CRLFs. The text passes through the
        /// Osaka and then the Misakura converter and is analyzed with NMeCab, summing word lengths
        /// and joining readings. Example: words of length 2 and 3 give len 5 and SyaberuLen 7.5;
        /// empty analysis gives Math.Max(0,1) * 1.5 = 1.5, so the later division is never by zero.
        /// </summary>
        private SpeakTxt CreateSpeakTxt(FilterResult ret, bool ischat = false)
        {
            var jimaku = ret.FilterText;
            var presetText = "";
            var presetTextCr = "";
            if (IsVoiceroid2 || IsGynoidTalk)
            {
                // The preset is looked up from the unconverted filter text, before the Osaka or
                // Misakura conversion.
                presetText = _Plugin.GetVoiceroid2Data().GetPresetText(jimaku);

                presetTextCr = "\r\n" + presetText + "\r\n";
            }

            var tmpText = jimaku;
            // Osaka conversion runs first and Misakura conversion works on its result when both
            // are on.
            if (IsOosaka)
            {
                tmpText = OsakaConverter.Instance.Convert(tmpText);
            }
            if (IsMisakura)
            {
                tmpText = MisakuraConverter.Instance.Convert(tmpText);
            }

            var reading = "";
            int len = 0;
            // Readings and lengths come from the converted text, not the original filter text.
            foreach (YukarinetteWordDetailData data in NMeCabManager.Instance.Analysis(tmpText))
            {
                len += data.Length;
                reading += data.Reading;
            }

            // The credits show the converted text; the reading replaces it in spoken text only
            // when IsHiragana is on and the call is not a chat.
            return new SpeakTxt
            {
                Jimaku = tmpText,
                Syaberu = presetText + Common.SpeakText(IsHiragana && !ischat ? reading : tmpText) + presetTextCr,
                SyaberuLen = Math.Max(len, 1) * 1.5
            };
        }

        /// <summary>
        /// 音声合成開始前
        /// </summary>
        public void BeforeSpeech(FilterResult ret)
        {
            // Plugins that are disabled, not recognizing or have speech switched off are skipped
            // without taking the lock.
            if (IsEnabled == false || IsSpeeching == false || IsSpeech == false)
            {
                return;
            }

            lock (this)
            {
                try
                {
                    YukarinetteLogger.Instance.Info("plugin before speech start. plugin=" + Name);
                    var spTxt = CreateSpeakTxt(ret);

                    // Only in BEFORE mode does this phase show credits and time the call; other
                    // modes just pass the text to the plugin.
                    if (_Plugin.CreditsMode == IYukarinetteInterface.PluginCreditsMode.BEFORE)
                    {
                        CreditsWindowController.Instance.Window.StartCredits(this, spTxt.Jimaku);
                        _LipSyncStopwatch.Restart();
                        _Plugin.BeforeSpeech(spTxt.Syaberu);
                        _LipSyncStopwatch.Stop();
                        CreditsWindowController.Instance.Window.EndCredits(this);
                        // Interval = elapsed ms / SyaberuLen, truncated to uint; for example 900
                        // ms with SyaberuLen 4.5 gives 200.
                        DetailCreditsCharacter.LipSyncAnimation.Jikan = (uint)(_LipSyncStopwatch.ElapsedMilliseconds / spTxt.SyaberuLen);
                    }
                    else
                    {
                        _Plugin.BeforeSpeech(spTxt.Syaberu);
                    }
                }
                catch (YukarinetteException e)
                {
                    YukarinetteLogger.Instance.Error(e);
                    YukarinetteConsoleMessage.Instance.WriteMessage(e);
                    // Closes the credits if the plugin failed while they were shown; other
                    // exception types are not caught here and leave the method.
                    CreditsWindowController.Instance.Window.EndCredits(this);
                }

            }
        }

        /// <summary>
        /// 音声合成
        /// </summary>
        public void Speech(FilterResult ret)
        {
            // Same gates as BeforeSpeech; this phase shows credits and times the call only in TRUE
            // mode.
            if (IsEnabled == false || IsSpeeching == false || IsSpeech == false)
            {
                return;
            }

            lock (this)
            {
                try
                {
                    YukarinetteLogger.Instance.Info("plugin speech start. plugin=" + Name);
                    var spTxt = CreateSpeakTxt(ret);

                    if (_Plugin.CreditsMode == IYukarinetteInterface.PluginCreditsMode.TRUE)
                    {
                        CreditsWindowController.Instance.Window.StartCredits(this, spTxt.Jimaku);
                        _LipSyncStopwatch.Restart();
                        _Plugin.Speech(spTxt.Syaberu);
                        _LipSyncStopwatch.Stop();
                        CreditsWindowController.Instance.Window.EndCredits(this);
                        DetailCreditsCharacter.LipSyncAnimation.Jikan = (uint)(_LipSyncStopwatch.ElapsedMilliseconds / spTxt.SyaberuLen);
                    }
                    else
                    {
                        _Plugin.Speech(spTxt.Syaberu);
                    }

                }
                catch (YukarinetteException e)
                {
                    YukarinetteLogger.Instance.Error(e);
                    YukarinetteConsoleMessage.Instance.WriteMessage(e);
                    CreditsWindowController.Instance.Window.EndCredits(this);
                }

            }
        }

        /// <summary>
        /// 音声合成終了後
        /// </summary>
        public void AfterSpeech(FilterResult ret)
        {
            // Same gates as BeforeSpeech; this phase shows credits and times the call only in
            // AFTER mode.
            if (IsEnabled == false || IsSpeeching == false || IsSpeech == false)
            {
                return;
            }

            lock (this)
            {
                try
                {
                    YukarinetteLogger.Instance.Info("plugin after speech start. plugin=" + Name);
                    var spTxt = CreateSpeakTxt(ret);

                    if (_Plugin.CreditsMode == IYukarinetteInterface.PluginCreditsMode.AFTER)
                    {
                        CreditsWindowController.Instance.Window.StartCredits(this, spTxt.Jimaku);
                        _LipSyncStopwatch.Restart();
                        _Plugin.AfterSpeech(spTxt.Syaberu);
                        _LipSyncStopwatch.Stop();
                        CreditsWindowController.Instance.Window.EndCredits(this);
                        DetailCreditsCharacter.LipSyncAnimation.Jikan = (uint)(_LipSyncStopwatch.ElapsedMilliseconds / spTxt.SyaberuLen);
                    }
                    else
                    {
                        _Plugin.AfterSpeech(spTxt.Syaberu);
                    }
                }
                catch (YukarinetteException e)
                {
                    YukarinetteLogger.Instance.Error(e);
                    YukarinetteConsoleMessage.Instance.WriteMessage(e);
                    CreditsWindowController.Instance.Window.EndCredits(this);
                }

            }
        }

        /// <summary>
        /// チャットスピーチ
        /// </summary>
        public void ChatSpeech(FilterResult ret)
        {
            // Unlike the three phase methods, it checks neither IsEnabled, IsSpeeching nor
            // IsSpeech, and it calls only the one phase matching CreditsMode; with NONE nothing
            // happens.
            lock (this)
            {
                try
                {
                    YukarinetteLogger.Instance.Info("plugin speech start. plugin=" + Name);

                    if (_Plugin.CreditsMode != IYukarinetteInterface.PluginCreditsMode.NONE)
                    {
                        // Notes and movie results are shown in the credits window but not spoken,
                        // and an empty filter text is dropped.
                        if (ret.Type == FilterResult.FilterResultType.NOTHING)
                        {
                            CreditsWindowController.Instance.Window.StartNotesCredits(ret);
                            return;
                        }
                        if (ret.Type == FilterResult.FilterResultType.MOVIE)
                        {
                            CreditsWindowController.Instance.Window.StartMovieCredits(ret);
                            return;
                        }
                        if (ret.FilterText.Length == 0)
                        {
                            return;
                        }                        

                        // Passing true keeps the original text rather than the hiragana reading in
                        // the spoken text.
                        var spTxt = CreateSpeakTxt(ret, true);
                        CreditsWindowController.Instance.Window.StartCredits(this, spTxt.Jimaku);
                        _LipSyncStopwatch.Restart();
                        switch (_Plugin.CreditsMode)
                        {
                            case IYukarinetteInterface.PluginCreditsMode.BEFORE:
                                _Plugin.BeforeSpeech(spTxt.Syaberu);
                                break;
                            case IYukarinetteInterface.PluginCreditsMode.TRUE:
                                _Plugin.Speech(spTxt.Syaberu);
                                break;
                            case IYukarinetteInterface.PluginCreditsMode.AFTER:
                                _Plugin.AfterSpeech(spTxt.Syaberu);
                                break;
                        }
                        _LipSyncStopwatch.Stop();
                        CreditsWindowController.Instance.Window.EndCredits(this);
                        DetailCreditsCharacter.LipSyncAnimation.Jikan = (uint)(_LipSyncStopwatch.ElapsedMilliseconds / spTxt.SyaberuLen);

                    }
                }
                catch (YukarinetteException e)
                {
                    YukarinetteLogger.Instance.Error(e);
                    YukarinetteConsoleMessage.Instance.WriteMessage(e);
                    CreditsWindowController.Instance.Window.EndCredits(this);
                }

            }
        }

        private void FlagManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Runs on the thread pool so the thread raising the FlagManager event is not held up
            // by the plugin; unlike the IsExecute setter it does not update the credits window.
            Task.Run(new Action(() =>
            {
                if ("IsSpeech" == e.PropertyName)
                {
                    if (FlagManager.Instance.IsSpeech)
                    {
                        SpeechRecognitionStart();
                    }
                    else
                    {
                        SpeechRecognitionStop();
                    }
                }
            }));
        }
    }
}
