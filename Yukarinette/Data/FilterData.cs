/*
 * Describes one text filter and runs it on a FilterResult. A USER filter passes the text through
 * its ordered FilterUserData entries. A PROGRAM filter starts an external process with the text
 * substituted into its arguments and takes the trimmed standard output. A PLUGIN filter hands the
 * text and its NMeCab analysis to an IYukarinetteFilterInterface instance. Exec changes and
 * returns the same FilterResult object it was given. Name, Type and IsEnabled raise change
 * notifications through the base class, and the move methods reorder FilterValueData, which is the
 * order Exec walks it in.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Xml.Serialization;

namespace Yukarinette.Data {
    public class FilterData: YukarinetteBaseData {
        /// <summary>
        /// フィルター種別
        /// </summary>
        public enum FilterType {
            USER,
            PLUGIN,
            PROGRAM,
        }

        /// <summary>
        /// 一覧上の名前
        /// </summary>
        private string _Name;
        public string Name {
            get {
                return _Name;
            }
            set {
                _Name = value;
                NotifyPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// フィルター種別
        /// </summary>
        private FilterType _Type;
        public FilterType Type {
            get {
                return _Type;
            }
            set {
                _Type = value;
                NotifyPropertyChanged(nameof(Type));
            }
        }

        /// <summary>
        /// フィルター用ユーザーデータリスト
        /// </summary>
        public List<FilterUserData> FilterValueData { get; set; }

        /// <summary>
        /// プログラム発声の時に使用するデータ
        /// </summary>
        public string CurrentDirectory { get; set; }

        /// <summary>
        /// プログラム発声の時に使用するデータ
        /// </summary>
        public string ProgramPath { get; set; }

        /// <summary>
        /// プログラム発声の時に使用するデータ
        /// </summary>
        public string ProgramArgs { get; set; }

        /// <summary>
        /// プラグインの時に使用するデータ
        /// </summary>
        public string PluginIdentifier { get; set; }

        /// <summary>
        /// データ有効
        /// </summary>
        private bool _IsEnabled;
        public bool IsEnabled {
            get {
                return _IsEnabled;
            }
            set {
                _IsEnabled = value;
                NotifyPropertyChanged(nameof(IsEnabled));
            }
        }

        /// <summary>
        /// フィルタープラグインのインスタンス
        /// </summary>
        [XmlIgnore]
        public IYukarinetteFilterInterface FilterPlugin { get; set; }

        /// <summary>
        /// フィルタープラグインのGUID
        /// </summary>
        public string FilterPluginGUID { get; set; }

        /// <summary>
        /// 生きているかのフラグ
        /// </summary>
        public bool IsAlive {
            // Only a PLUGIN filter can be dead, which happens when no plugin instance is attached.
            // FilterPlugin is marked XmlIgnore, so after XmlSerializer loads a filter it stays
            // null until set again, and Exec then returns its input unchanged.
            get {
                if(Type == FilterType.PLUGIN) {
                    if(FilterPlugin == null) {
                        return false;
                    }
                } 
                return true;
            }
        }

        /// <summary>
        /// フィルタープラグイン用ユーザーデータ
        /// </summary>
        public FilterUserData FilterPluginUserData {
            get;
            set;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FilterData() {
            _Name = "";
            _Type = FilterType.USER;
            CurrentDirectory = "";
            ProgramPath = "";
            // "@1" is the placeholder Exec replaces with the text, so a new PROGRAM filter passes
            // the text as its only argument.
            ProgramArgs = "@1";
            PluginIdentifier = "";
            FilterValueData = new List<FilterUserData>();
            IsEnabled = true;
            FilterPlugin = null;
            FilterPluginGUID = "";
            FilterPluginUserData = null;
        }

        /// <summary>
        /// コンストラクタプラグイン用
        /// </summary>
        /// <param name="instance"></param>
        public FilterData(IYukarinetteFilterInterface instance) : this() {
            // The parameterless constructor runs first, then the name, type and plugin fields are
            // overwritten. The GUID comes from the plugin's Identifier. The fresh
            // FilterPluginUserData is what Exec attaches as Info when the plugin returns NOTHING
            // or MOVIE.
            _Name = instance.Name;
            _Type = FilterType.PLUGIN;
            FilterPlugin = instance;
            FilterPluginGUID = instance.Identifier;
            FilterPluginUserData = new FilterUserData();
        }

        /// <summary>
        /// ユーザー用フィルター追加
        /// </summary>
        /// <returns></returns>
        public FilterUserData CreateFilterUserData() {
            var userData = new FilterUserData();
            FilterValueData.Add(userData);
            return userData;
        }
        /// <summary>
        /// ユーザー用フィルター削除
        /// </summary>
        /// <param name="data"></param>
        public void DeleteFilterUserData(FilterUserData data) {
            FilterValueData.Remove(data);
        }
        /// <summary>
        /// ユーザー用フィルターを最上位へ移動
        /// </summary>
        /// <param name="data"></param>
        public void MoveTopMostFilterUserData(FilterUserData data) {
            // If data is not in the list, Remove does nothing and Insert still adds it at the top.
            FilterValueData.Remove(data);
            FilterValueData.Insert(0, data);
        }
        /// <summary>
        /// ユーザー用フィルターを上位へ移動
        /// </summary>
        /// <param name="data"></param>
        public void MoveUpFilterUserData(FilterUserData data) {
            // The index is read before removal, and removal shifts later items left by one.
            // Inserting at index - 1 therefore lands just before the old predecessor: in [A,B,C],
            // moving C (index 2) gives [A,C,B]. data must be in the list, because IndexOf gives -1
            // and Insert(-2) throws.
            var index = FilterValueData.IndexOf(data);
            if(index == 0) {
                return;
            }
            FilterValueData.Remove(data);
            FilterValueData.Insert(index - 1, data);
        }
        /// <summary>
        /// ユーザー用フィルターを下位へ移動
        /// </summary>
        /// <param name="data"></param>
        public void MoveDownFilterUserData(FilterUserData data) {
            // Example: in [A,B,C], moving A (index 0) removes it to give [B,C], then inserting at
            // 1 gives [B,A,C]. The last item is left where it is.
            var index = FilterValueData.IndexOf(data);
            if(index == FilterValueData.Count - 1) {
                return;
            }
            FilterValueData.Remove(data);
            FilterValueData.Insert(index + 1, data);
        }
        /// <summary>
        /// ユーザー用フィルターを最下位へ移動
        /// </summary>
        /// <param name="data"></param>
        public void MoveDownMostFilterUserData(FilterUserData data) {
            FilterValueData.Remove(data);
            FilterValueData.Add(data);
        }
        /// <summary>
        /// ユーザー用フィルター移動
        /// </summary>
        /// <param name="data"></param>
        /// <param name="index"></param>
        public void MoveFilterUserData(FilterUserData data,int index) {
            // index is applied after the removal, so it counts positions in the list without data.
            // It must be between 0 and the remaining count or Insert throws.
            FilterValueData.Remove(data);
            FilterValueData.Insert(index, data);
        }

        /// <summary>
        /// オブジェクトのコピー
        /// </summary>
        /// <param name="filter"></param>
        public void Copy(FilterData filter) {
            // Only the configuration fields are copied; FilterPlugin, FilterPluginGUID and
            // FilterPluginUserData keep their current values. Going through the property setters
            // raises change notifications. FilterValueData is refilled from the source's entries
            // rather than replaced, so this object keeps its own list instance.
            Name = filter.Name;
            Type = filter.Type;
            CurrentDirectory = filter.CurrentDirectory;
            ProgramPath = filter.ProgramPath;
            ProgramArgs = filter.ProgramArgs;
            PluginIdentifier = filter.PluginIdentifier;
            FilterValueData.Clear();
            FilterValueData.AddRange(filter.FilterValueData);
            IsEnabled = filter.IsEnabled;
        }

        /// <summary>
        /// フィルター本体
        /// </summary>
        /// <param name="ret"></param>
        /// <returns></returns>
        public FilterResult Exec(FilterResult ret) {
            // A dead or disabled filter hands back the input untouched.
            if(!IsAlive) {
                return ret;
            }

            if(!IsEnabled) {
                return ret;
            }

            if(Type == FilterType.USER) {
                // Entries run in list order, each changing ret in place. The loop stops as soon as
                // one sets the type to MOVIE or NOTHING or empties the text, so later entries
                // never see it.
                foreach(var info in FilterValueData) {
                    info.Exec(ret);
                    if(ret.Type == FilterResult.FilterResultType.MOVIE || ret.Type == FilterResult.FilterResultType.NOTHING) {
                        return ret;
                    }
                    if(ret.FilterText.Length == 0) {
                        return ret;
                    }
                }
            } else if(Type == FilterType.PROGRAM) {
                try {
                    var sb_stdout = new StringBuilder();
                    var sb_stderr = new StringBuilder();
                    // Every "@1" in ProgramArgs is replaced by the text after Common.ArgumentText.
                    // UseShellExecute must be false for standard output and error to be
                    // redirected.
                    using(var proc = Process.Start(new ProcessStartInfo() {
                        WorkingDirectory = CurrentDirectory,
                        FileName = ProgramPath,
                        Arguments = ProgramArgs.Replace("@1", Common.ArgumentText(ret.FilterText)),
                        RedirectStandardError = true,
                        RedirectStandardOutput = true,
                        CreateNoWindow = true,
                        UseShellExecute = false,
                    })) {
                        // Output is read asynchronously line by line. The handler appends lines
                        // without separators, so multi-line output is joined into one string. The
                        // null Data sent at end of stream appends nothing.
                        proc.OutputDataReceived += (sender, e) => {
                            sb_stdout.Append(e.Data);
                        };
                        proc.BeginOutputReadLine();

                        proc.ErrorDataReceived += (sender, e) => {
                            sb_stderr.Append(e.Data);
                        };
                        proc.BeginErrorReadLine();

                        // Waits up to 10 seconds. A process that has not exited by then is killed
                        // and FilterText is left unchanged.
                        if(proc.WaitForExit(10000)) {
                            // 非同期の出力読み取りが終わるまで待つ
                            proc.WaitForExit();
                            var stdout = sb_stdout.ToString().Trim();
                            // The trimmed output replaces the text; a program that prints nothing
                            // leaves FilterText empty.
                            ret.FilterText = stdout.Length > 0 ? stdout : "";
                        } else {
                            proc.Kill();
                        }
                    }
                } catch(Exception e) {
                    // Any exception, such as a program that cannot be started, is written to the
                    // console, and ret is returned with its text unchanged.
                    YukarinetteConsoleMessage.Instance.WriteMessage($"外部プログラムフィルターエラー：{e.Message}");
                }
            } else if(Type == FilterType.PLUGIN) {
                try {
                    var pluginRet = FilterPlugin.Filtering(ret.FilterText, NMeCabManager.Instance.Analysis(ret.FilterText));
                    // NOTHING and MOVIE both clear the text and attach FilterPluginUserData as
                    // Info. A NORMAL result with null or blank text clears the text; otherwise its
                    // text replaces FilterText.
                    if(pluginRet.Type == YukarinetteFilterPluginResult.FilterResultType.NOTHING) {
                        ret.Type = FilterResult.FilterResultType.NOTHING;
                        ret.FilterText = "";
                        ret.Info = FilterPluginUserData;
                        return ret;
                    } else if(pluginRet.Type == YukarinetteFilterPluginResult.FilterResultType.MOVIE) {
                        ret.Type = FilterResult.FilterResultType.MOVIE;
                        ret.FilterText = "";
                        ret.Info = FilterPluginUserData;
                        return ret;
                    } else if(pluginRet.Type == YukarinetteFilterPluginResult.FilterResultType.NORMAL) {
                        if(pluginRet.Text == null || pluginRet.Text.Trim().Length == 0) {
                            ret.FilterText = "";
                            return ret;
                        }else {
                            ret.FilterText = pluginRet.Text;
                        }
                    }
                } catch(YukarinetteException e) {
                    // Only YukarinetteException is caught here; any other exception from the
                    // plugin reaches the caller of Exec.
                    YukarinetteConsoleMessage.Instance.WriteMessage($"プラグインフィルターエラー：{e.Message}");
                }
            }

            return ret;
        }
    }
}
