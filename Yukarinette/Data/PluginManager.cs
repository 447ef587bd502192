/*
 * Process-wide singleton that loads speech and filter plugins and sends recognized text to them.
 * LoadPlugin registers the built-in plugins and then scans the plugins folder for DLLs, wrapping
 * each speech plugin in PluginData and registering filter plugins with ConfigManager. Speech
 * queues text and, on a background task, joins what is pending, runs the filters and calls
 * BeforeSpeech, Speech and AfterSpeech on all plugins, one phase at a time. GostSpeech gives
 * filtered text to one randomly chosen eligible plugin, and Closed closes every plugin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using Yukarinette.Plugin.GynoidTalk;
using System.Threading.Tasks;

namespace Yukarinette.Data
{
    public class PluginManager
    {
        /// <summary>
        /// Created eagerly by the static constructor, before first use.
        /// </summary>
        public static PluginManager Instance { get; protected set; }
        static PluginManager()
        {
            Instance = new PluginManager();
        }

        /// <summary>
        /// Each access builds a new array from the list, so callers never see later additions
        /// through an array they already hold.
        /// </summary>
        public PluginData[] Plugins
        {
            get
            {
                return _Plugins.ToArray();
            }
        }
        /// <summary>
        /// Built-in plugins come first in the fixed order of LoadPlugin, then DLL plugins in the
        /// order Directory.GetFiles returns them.
        /// </summary>
        private List<PluginData> _Plugins;

        private List<IYukarinetteFilterInterface> _FilterPlugins;

        private String PluginDirPath;

        private System.Random _Rnd = new System.Random();

        /// <summary>
        /// Text waiting to be spoken; it has its own lock, so Speech callers only wait for the
        /// short add and not for a running batch.
        /// </summary>
        private List<string> _SpeechList;

        private PluginManager()
        {
            YukarinetteLogger.Instance.Debug("start.");

            _Plugins = new List<PluginData>();
            _FilterPlugins = new List<IYukarinetteFilterInterface>();
            _SpeechList = new List<string>();
            PluginDirPath = Path.Combine(Common.AppDir(), "plugins");
            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// プラグインの読み込み
        /// </summary>
        public void LoadPlugin()
        {
            YukarinetteLogger.Instance.Debug("start.");
            // Built-ins are registered even when the plugins folder is missing; a built-in whose
            // load throws a YukarinetteException is logged and left out.
            Loaded(new Yukarinette.Plugin.Voiceroid2.Voiceroid2Plugin());
            Loaded(new Yukarinette.Plugin.CCS.CeVIOPlugin());
            Loaded(new GynoidTalkPlugin());
            Loaded(new Yukarinette.Plugin.NonePlugin());
            Loaded(new Yukarinette.Plugin.YukariPlugin());
            Loaded(new Yukarinette.Plugin.MakiPlugin());
            Loaded(new Yukarinette.Plugin.ZunkoPlugin());
            Loaded(new Yukarinette.Plugin.KiritanPlugin());
            Loaded(new Yukarinette.Plugin.AkanePlugin());
            Loaded(new Yukarinette.Plugin.AoiPlugin());
            Loaded(new Yukarinette.Plugin.SeikaPlugin());
            Loaded(new Yukarinette.Plugin.YoshidaPlugin());
            Loaded(new Yukarinette.Plugin.MinasePlugin());
            Loaded(new Yukarinette.Plugin.AiPlugin());
            Loaded(new Yukarinette.Plugin.ShotaPlugin());

            // A missing plugins folder is only logged; the built-ins stay loaded.
            if (Directory.Exists(PluginDirPath) == false)
            {
                YukarinetteLogger.Instance.Info("folder not found. PluginDirPath=" + PluginDirPath);
                YukarinetteLogger.Instance.Debug("end.");
                return;
            }

            var pluginFiles = Directory.GetFiles(PluginDirPath, "*.dll");
            foreach (var pluginFile in pluginFiles)
            {
                try
                {
                    LoadPlugin(pluginFile);
                }
                catch (YukarinetteException e)
                {
                    YukarinetteLogger.Instance.Error(e);
                    YukarinetteConsoleMessage.Instance.WriteMessage(e);
                }
            }
            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// プラグインの読み込み
        /// </summary>
        private void LoadPlugin(string dllpath)
        {
            YukarinetteLogger.Instance.Debug("start.");

            if (File.Exists(dllpath) == false)
            {
                YukarinetteLogger.Instance.Info("file not found. dllpath=" + dllpath);
                YukarinetteLogger.Instance.Debug("end.");
                return;
            }

            // Pluginインターフェースを継承したクラスのインスタンスを取得して処理をまわす
            try
            {
                // Any exception while loading the assembly, enumerating its types or creating an
                // instance is shown on the console and ends the scan of that DLL only.
                foreach (var type in System.Reflection.Assembly.LoadFrom(dllpath).GetTypes())
                {
                    if (type.IsClass && type.IsPublic && !type.IsAbstract)
                    {
                        // Needs a public, non-abstract class that is a subclass of
                        // IYukarinetteInterface, created through its parameterless constructor;
                        // the speech test is checked before the filter test.
                        if (type.IsSubclassOf(typeof(IYukarinetteInterface)))
                        {
                            var instance = Activator.CreateInstance(type) as IYukarinetteInterface;
                            if (instance != null)
                            {
                                Loaded(instance);
                            }
                        }
                        else if (type.IsSubclassOf(typeof(IYukarinetteFilterInterface)))
                        {
                            var instance = Activator.CreateInstance(type) as IYukarinetteFilterInterface;
                            if (instance != null)
                            {
                                Loaded(instance);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                YukarinetteConsoleMessage.Instance.WriteMessage(e.Message);
            }
            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// プラグインの読み込み
        /// </summary>
        private void Loaded(IYukarinetteInterface instance)
        {
            YukarinetteLogger.Instance.Debug("start.");
            try
            {
                // The PluginData constructor calls the plugin's Loaded and applies saved settings;
                // on a YukarinetteException the plugin is not added.
                var plugin = new PluginData(instance);
                this._Plugins.Add(plugin);
                YukarinetteLogger.Instance.Info("plugin load ok. Name=" + plugin.Name);
            }
            catch (YukarinetteException e)
            {
                YukarinetteLogger.Instance.Error(e);
                YukarinetteConsoleMessage.Instance.WriteMessage(e);
            }

            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// プラグインの読み込み
        /// </summary>
        private void Loaded(IYukarinetteFilterInterface instance)
        {
            YukarinetteLogger.Instance.Debug("start.");
            try
            {
                // The filter's Loaded runs before registration, so a failing filter ends up
                // neither in the list nor in ConfigManager.
                instance.Loaded();
                this._FilterPlugins.Add(instance);
                ConfigManager.Instance.AddFilterPlugin(instance);
                YukarinetteLogger.Instance.Info("plugin load ok. Name=" + instance.Name);
            }
            catch (YukarinetteException e)
            {
                YukarinetteLogger.Instance.Error(e);
                YukarinetteConsoleMessage.Instance.WriteMessage(e);
            }

            YukarinetteLogger.Instance.Debug("end.");
        }


        /// <summary>
        /// プラグインの終了
        /// </summary>
        public void Closed()
        {
            YukarinetteLogger.Instance.Debug("start.");
            foreach (var plugin in _Plugins)
            {
                plugin.Closed();
            }
            foreach (var plugin in _FilterPlugins)
            {
                plugin.Closed();
            }
            YukarinetteLogger.Instance.Debug("end.");
        }

        /// <summary>
        /// 音声合成
        /// </summary>
        public void Speech(string text)
        {
            // While global speech is off or the mic is muted, text is dropped without being
            // queued.
            if (FlagManager.Instance.IsSpeech == false || FlagManager.Instance.IsMicMute)
            {
                return;
            }

            // Each call queues its text and starts a task; the first task to get the lock takes
            // everything queued, and later tasks find the list empty and return. For example, "a"
            // and "b" arriving while a batch is speaking are spoken together as "a b".
            lock (_SpeechList)
            {
                _SpeechList.Add(text);
            }

            System.Threading.Tasks.Task.Run(new Action(() =>
            {
                // Locking this serializes batches so one batch's three phases finish before the
                // next begins; GostSpeech takes the same lock.
                lock (this)
                {
                    string speechText = string.Empty;
                    lock (_SpeechList)
                    {
                        if (_SpeechList.Count == 0)
                        {
                            return;
                        }

                        speechText = string.Join(" ", _SpeechList);
                        _SpeechList.Clear();
                    }
                    YukarinetteLogger.Instance.Debug("start.");
                    // Mute is checked again because it can change while the task waits; text
                    // already taken from the list is then discarded.
                    if (FlagManager.Instance.IsMicMute)
                    {
                        YukarinetteLogger.Instance.Info("mic mute.");
                        YukarinetteLogger.Instance.Debug("end.");
                        return;
                    }
                    var filterRet = ConfigManager.Instance.FilterExec(speechText);

                    // Notes and movie results are shown in the credits window instead of being
                    // spoken, and an empty filter text ends the batch.
                    if (filterRet.Type == FilterResult.FilterResultType.NOTHING)
                    {
                        CreditsWindowController.Instance.Window.StartNotesCredits(filterRet);
                        return;
                    }
                    if (filterRet.Type == FilterResult.FilterResultType.MOVIE)
                    {
                        CreditsWindowController.Instance.Window.StartMovieCredits(filterRet);
                        return;
                    }
                    if (filterRet.FilterText.Length == 0)
                    {
                        return;
                    }


                    // Each Parallel.For returns only when all plugins are done, so every
                    // BeforeSpeech completes before any Speech starts; within a phase plugins run
                    // concurrently and each PluginData serializes itself with its own lock. An
                    // exception escaping a plugin surfaces as an AggregateException and skips the
                    // later phases of this batch.
                    System.Threading.Tasks.Parallel.For(0, Plugins.Length, ii =>
                    {
                        Plugins[ii].BeforeSpeech(filterRet);
                    });
  
                    System.Threading.Tasks.Parallel.For(0, Plugins.Length, ii =>
                    {
                        Plugins[ii].Speech(filterRet);
                    });
  
                    System.Threading.Tasks.Parallel.For(0, Plugins.Length, ii =>
                    {
                        Plugins[ii].AfterSpeech(filterRet);
                    });
     
                    YukarinetteLogger.Instance.Debug("end.");
                }
            }));
             
        }

        /// <summary>
        /// 独り言（スピーチ対象プラグインから1つ選択して実行）
        /// </summary>
        public void GostSpeech(string text)
        {
            // Runs on the caller's thread under the same lock as Speech batches, so it waits for
            // any batch in progress.
            lock (this)
            {
                YukarinetteLogger.Instance.Debug("start.");

                var plugins = new List<PluginData>();
                foreach (var plugin in _Plugins)
                {
                    // Same gates as the phase methods, plus a credits mode other than NONE, since
                    // only the phase matching that mode will be called.
                    if (plugin.IsEnabled 
                        && plugin.IsSpeeching 
                        && plugin.IsSpeech 
                        && plugin.CreditsMode != IYukarinetteInterface.PluginCreditsMode.NONE)
                    {
                        plugins.Add(plugin);
                    }
                }

                // With no eligible plugin it returns before filtering, so notes or movie results
                // are not shown either.
                if (plugins.Count == 0)
                {
                    return;
                }

                var filterRet = ConfigManager.Instance.FilterExec(text);
                if (filterRet.Type == FilterResult.FilterResultType.NOTHING)
                {
                    CreditsWindowController.Instance.Window.StartNotesCredits(filterRet);
                    return;
                }
                if (filterRet.Type == FilterResult.FilterResultType.MOVIE)
                {
                    CreditsWindowController.Instance.Window.StartMovieCredits(filterRet);
                    return;
                }
                if (filterRet.FilterText.Length == 0)
                {
                    return;
                }

                var randomPlugin = plugins[Common.GetRandom(plugins.Count)];
                // Only the phase matching the chosen plugin's credits mode runs, and it is the one
                // that shows credits and times lip sync.
                switch (randomPlugin.CreditsMode)
                {
                    case IYukarinetteInterface.PluginCreditsMode.BEFORE:
                        randomPlugin.BeforeSpeech(filterRet);
                        break;
                    case IYukarinetteInterface.PluginCreditsMode.TRUE:
                        randomPlugin.Speech(filterRet);
                        break;
                    case IYukarinetteInterface.PluginCreditsMode.AFTER:
                        randomPlugin.AfterSpeech(filterRet);
                        break;
                }

                YukarinetteLogger.Instance.Debug("end.");
            }
        }

        /// <summary>
        /// 詳細クレジット表示中？
        /// </summary>
        public bool IsShowDetailCredites()
        {
            // True as soon as any executing, visible plugin has detailed-credits text turned on;
            // IsSpeeching and IsSpeech are not considered.
            foreach (var plugin in Plugins)
            {
                if (plugin.DetailCreditsCharacter.TextUse
                    && plugin.IsExecute && plugin.IsVisibly)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
