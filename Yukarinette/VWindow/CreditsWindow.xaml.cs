/*
 * Shows the subtitle overlay for speech: one CharacterCredits control per enabled, visible plugin,
 * a centred note text, and a movie with a combo counter. Visibility follows FlagManager's IsSpeech
 * flag and PluginManager.IsShowDetailCredites. Show builds the per-plugin controls and Hide
 * disposes them, so each Show starts fresh. Public entry points run their work on the UI thread
 * with Dispatcher.Invoke, and the property-change handlers queue theirs with BeginInvoke. The
 * window closes only through this class's Close, and given a window handle it becomes a
 * transparent topmost overlay that follows that window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.ComponentModel;
using Yukarinette.Data;
using Yukarinette.Panel.Component;

namespace Yukarinette.VWindow
{
	/// <summary>
	/// CreditsWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class CreditsWindow : Window
	{
		/// <summary>
		/// Pairs a plugin's character settings with the control built from them. GetCreditsData
		/// finds an entry by PluginCredits equality.
		/// </summary>
		private class CharacterCreditsData
		{
			public DetailCreditsCharacterData PluginCredits;
			public CharacterCredits Credits;
		}
		
		/// <summary>
		/// Holds one entry per enabled, visible plugin while the window is shown. Hide empties it.
		/// </summary>
		private List<CharacterCreditsData> _CreditsDatas;
		private WindowFollowController _FollowCtrl;
		/// <summary>
		/// Set only by Close. While false, Window_Closing cancels every close request.
		/// </summary>
		private bool _IsClose;

		// 詳細データなしのテキスト表示
		private DetailCreditsCharacterData _NotesCreditsData;
		/// <summary>
		/// Centred text control used by StartNotesCredits. It lives in NotesCreditsTextGrid for the
		/// window's whole lifetime.
		/// </summary>
		private CharacterCredits _NotesCredits;
		
		// 動画機能
		private DetailCreditsCharacterData _MovieCreditsData;
		private CharacterCredits _MovieCredits;
		/// <summary>
		/// Ticks every 100 ms. Each tick spends one unit of _MovieCount, so 600 is about 60 seconds
		/// and 150 about 15.
		/// </summary>
		private DispatcherTimer _MovieTimer;
		/// <summary>
		/// Non-null while a movie request is active. It gates MediaOpened, MediaEnded and the
		/// timer, and it blocks note text.
		/// </summary>
		private FilterUserData _MovieUserData;
		private Int32 _MovieCount;
		/// <summary>
		/// Counts movie requests since the last MovieClear. It drives the combo display and the
		/// fallback text index.
		/// </summary>
		private UInt64 _MovieComboCount;

		public CreditsWindow()
			: this(IntPtr.Zero){
		}
		
		/// <summary>
		/// With IntPtr.Zero this is an ordinary window; any other handle makes it a borderless,
		/// transparent, topmost overlay tracking that window.
		/// </summary>
		public CreditsWindow(IntPtr hWnd)
		{
			InitializeComponent();
			Title = Common.AppTitle + " 字幕";
			_CreditsDatas = new List<CharacterCreditsData>();
			_FollowCtrl = null;
			_IsClose = false;

			// 詳細データなし
			_NotesCreditsData = new DetailCreditsCharacterData();
			_NotesCreditsData.VerticalPosition = VerticalAlignment.Center;
			_NotesCreditsData.HorizontalPosition = HorizontalAlignment.Center;
			_NotesCreditsData.TextUse = true;
			_NotesCredits = new CharacterCredits(_NotesCreditsData);
			NotesCreditsTextGrid.Children.Add(_NotesCredits);
			
			// 動画機能
			_MovieCreditsData = new DetailCreditsCharacterData();
			_MovieCreditsData.VerticalPosition = VerticalAlignment.Center;
			_MovieCreditsData.HorizontalPosition = HorizontalAlignment.Center;
			_MovieCreditsData.TextUse = true;
			_MovieCreditsData.LipSyncAnimation.Jikan = 50;
			_MovieCredits = new CharacterCredits(_MovieCreditsData);
			MovieGrid.Children.Add(_MovieCredits);
			_MovieUserData = null;
			_MovieCount = 600;
			_MovieComboCount = 0;
			_MovieTimer = new DispatcherTimer();
			_MovieTimer.Tick += _MovieTimer_Tick;
			_MovieTimer.Interval = TimeSpan.FromMilliseconds(100.0);

			// Binds the grid to the shared detail-credits settings, so layout changes in config
			// apply without code here.
			CreditsGrid.DataContext = ConfigManager.Instance.Data.DetailCredits;

			if(IntPtr.Zero != hWnd){
				Topmost = true;
				WindowStyle = WindowStyle.None;
				AllowsTransparency = true;
				Background = Brushes.Transparent;
				CreditsGrid.Background = Brushes.Transparent;
				_FollowCtrl = new WindowFollowController(this, hWnd);
			}
			
			// These subscriptions are removed in Window_Closing. EventShow then decides the
			// initial visibility.
			FlagManager.Instance.PropertyChanged += FlagManager_PropertyChanged;
			foreach(PluginData plugin in PluginManager.Instance.Plugins){
				plugin.PropertyChanged += DetailCredits_PropertyChanged;
				plugin.DetailCreditsCharacter.PropertyChanged += DetailCredits_PropertyChanged;
			}
			EventShow();
		}

		/// <summary>
		/// Moves the window to the rect's top-left corner but sizes only CreditsGrid, not the
		/// window itself.
		/// </summary>
		public void SetWindowSize(Rect rect)
		{
			Left = rect.Left;
			Top = rect.Top;
			CreditsGrid.Width = rect.Width;
			CreditsGrid.Height = rect.Height;
		}
		
		/// <summary>
		/// Linear search. Returns null when the plugin has no entry, for example while hidden or
		/// when the plugin is disabled or invisible.
		/// </summary>
		private CharacterCreditsData GetCreditsData(DetailCreditsCharacterData pluginCredits)
		{
			foreach(CharacterCreditsData creditsChara in _CreditsDatas){
				if(creditsChara.PluginCredits.Equals(pluginCredits)){
					return creditsChara;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Invoke is synchronous, so this returns only after the subtitle text is built. Note text
		/// is cleared first so the plugin's subtitle replaces it.
		/// </summary>
		public void StartCredits(PluginData plugin, String text)
		{
			this.Dispatcher.Invoke(new Action(() => {
						CharacterCreditsData credits = GetCreditsData(plugin.DetailCreditsCharacter);
						if(null == credits){
							return;
						}
						
						if(null != credits.Credits){
							_NotesCredits.TextClear();
							credits.Credits.CreateCredits(text);
						}
					}));
		}
		
		public void EndCredits(PluginData plugin)
		{
			this.Dispatcher.Invoke(new Action(() => {
						CharacterCreditsData credits = GetCreditsData(plugin.DetailCreditsCharacter);
						if(null == credits){
							return;
						}
						
						if(null != credits.Credits){
							credits.Credits.SpeechEnd();
						}
					}));
		}

		/// <summary>
		/// Acts only on NOTHING results, and does nothing while a movie request is active. It
		/// clears every subtitle and the movie text before showing the note.
		/// </summary>
		public void StartNotesCredits(FilterResult ret)
		{
			if(FilterResult.FilterResultType.NOTHING != ret.Type) return;
			this.Dispatcher.Invoke(new Action(() => {
						if(null != _MovieUserData){
							// 動画再生中
							return;
						}
						foreach(CharacterCreditsData credits in _CreditsDatas){
							credits.Credits?.TextClear();
						}
						_MovieCredits.TextClear();
						MovieGrid.Visibility = System.Windows.Visibility.Hidden;

						_NotesCreditsData.TextFont = ret.Info.BulkAllWordTextFont;
						// Scales from a 720-pixel-high base: at a window height of 1080, 42 * 1080
						// / 720 gives 63.
						_NotesCreditsData.TextSize = (Int32)(42.0D * this.Height / 720.0D);
						_NotesCredits.CreateNotesCredits(ret.Info.BulkAllWordText);
					}));
		}
		
		/// <summary>
		/// Acts only on MOVIE results. SettingMovie first records the request and raises the combo
		/// count. Then a source is chosen: the specified file if it exists, else Movie\default.wmv
		/// under the app directory, else fallback text.
		/// </summary>
		public void StartMovieCredits(FilterResult ret)
		{
			if(FilterResult.FilterResultType.MOVIE != ret.Type) return;
			this.Dispatcher.Invoke(new Action(() => {
						foreach(CharacterCreditsData credits in _CreditsDatas){
							credits.Credits?.TextClear();
						}
						_NotesCredits.TextClear();
						SettingMovie(ret);
						
						// 動画ファイルがあれば動画を再生します
						if(ret.Info.IsSpecifyMovie && System.IO.File.Exists(ret.Info.MoviePath)){
							// Setting Source leads to MediaOpened, which shows MovieGrid and
							// starts the timer.
							MovieElement.Source = new System.Uri(System.IO.Path.GetFullPath(ret.Info.MoviePath));
						} else {
							// 動画ファイルが無い系
							String path = System.IO.Path.Combine(Common.AppDir(), @"Movie\default.wmv");
							if(System.IO.File.Exists(path)){
								MovieElement.Source = new System.Uri(path);
							} else {
								_MovieCreditsData.TextSize = (Int32)(60.0D * this.Height / 720.0D);
								// The index is the combo count capped at 8, and it is at least 1
								// because SettingMovie has already incremented it. The first
								// request gives 1; the ninth and later give 8.
								_MovieCredits.CreateMovieCredits(NoneMovieFileString[((8 > _MovieComboCount)) ? _MovieComboCount : 8], true);
								// With no media, the text is shown directly and limited to 150
								// ticks, about 15 seconds, instead of 600.
								_MovieCount = 150;
								MovieGrid.Visibility = System.Windows.Visibility.Visible;
								ComboStackPanel.Visibility = System.Windows.Visibility.Hidden;
								_MovieTimer.Start();
							}
						}
						
					}));
		}
		
		/// <summary>
		/// Not marshalled itself; StartMovieCredits calls it inside its dispatcher action. The
		/// counter appears from the second request without a MovieClear in between, and the
		/// displayed value is capped at 999.
		/// </summary>
		public void SettingMovie(FilterResult ret)
		{
			_MovieCreditsData.TextFont = ret.Info.MovieTextFont;
			_MovieCredits.CreateMovieCredits(ret.Info.MovieText, false);
			_MovieCreditsData.TextSize = (Int32)(42.0D * this.Height / 720.0D);
			_MovieCount = 600;
			_MovieComboCount++;
			if(1 < _MovieComboCount){
				ComboCounterText.FontSize = (Int32)(105.0D * this.Height / 720.0D);
				ComboSubText.FontSize = (Int32)(65.0D * this.Height / 720.0D);
				ComboSubText.Margin = new Thickness(0.0D, 60.0D * this.Height / 720.0D, 0.0D, 0.0D);
				ComboCounterText.Text = ((999 < _MovieComboCount) ? 999 : _MovieComboCount).ToString();
				ComboStackPanel.Visibility = System.Windows.Visibility.Visible;
			}
			_MovieUserData = ret.Info;
		}
		
		/// <summary>
		/// CreateCreditsData ignores a plugin that already has an entry, so repeated calls are
		/// harmless.
		/// </summary>
		public void SetPlugin(PluginData plugin)
		{
			this.Dispatcher.Invoke(new Action(() => {
						if(plugin.IsEnabled && plugin.IsVisibly){
							CreateCreditsData(plugin.DetailCreditsCharacter);
						}
					}));
		}
		
		public void DeletePlugin(PluginData plugin)
		{
			this.Dispatcher.Invoke(new Action(() => {
						DeleteCreditsData(plugin.DetailCreditsCharacter);
					}));
		}
		
		/// <summary>
		/// Shows only while speech is active and the plugin manager reports detailed credits should
		/// be shown; hides in every other case.
		/// </summary>
		private void EventShow()
		{
			if(FlagManager.Instance.IsSpeech){
				if(PluginManager.Instance.IsShowDetailCredites()){
					Show();
				} else {
					Hide();
				}
			} else {
				Hide();
			}
		}
		
		/// <summary>
		/// Hides Window.Show. It builds the entries before base.Show, then starts following the
		/// target window.
		/// </summary>
		private void Show()
		{
			foreach(PluginData plugin in PluginManager.Instance.Plugins){
				if(plugin.IsEnabled && plugin.IsVisibly){
					CreateCreditsData(plugin.DetailCreditsCharacter);
				}
			}
			FlagManager.Instance.IsShowingCredits = true;
			base.Show();

			if(null != _FollowCtrl){
				_FollowCtrl.Start();
			}
		}
		
		/// <summary>
		/// Hides Window.Hide. It stops following, unsubscribes and disposes each control and
		/// empties the list, so the next Show rebuilds everything.
		/// </summary>
		private void Hide()
		{
			if(null != _FollowCtrl){
				_FollowCtrl.Stop();
			}
			base.Hide();
			FlagManager.Instance.IsShowingCredits = false;
			CharacterCanvas.Children.Clear();
			CreditsTextGrid.Children.Clear();
			foreach(CharacterCreditsData credits in _CreditsDatas){
				credits.PluginCredits.PropertyChanged -= DetailCreditsCharacter_PropertyChanged;
				credits.Credits?.Dispose();

			}
			_CreditsDatas.Clear();
			_NotesCredits.TextClear();
		}
		
		/// <summary>
		/// Hides Window.Close, so only calls made through a CreditsWindow reference set the flag
		/// that lets Window_Closing proceed.
		/// </summary>
		public new void Close()
		{
			_IsClose = true;
			base.Close();
		}
		
		private void Window_Closing(object sender, CancelEventArgs e)
		{
			if(!_IsClose){
				e.Cancel = true;
				return;
			}
			
			// Disposes the per-plugin controls before the constructor's event subscriptions are
			// detached.
			if(FlagManager.Instance.IsShowingCredits){
				Hide();
			}
			
			FlagManager.Instance.PropertyChanged -= FlagManager_PropertyChanged;
			foreach(PluginData plugin in PluginManager.Instance.Plugins){
				plugin.PropertyChanged -= DetailCredits_PropertyChanged;
				plugin.DetailCreditsCharacter.PropertyChanged -= DetailCredits_PropertyChanged;
			}
		}

		/// <summary>
		/// Does nothing if an entry exists, which stops Show and SetPlugin from adding duplicates.
		/// </summary>
		private void CreateCreditsData(DetailCreditsCharacterData pluginCredits)
		{
			CharacterCreditsData credits = GetCreditsData(pluginCredits);
			if(null != credits) return;
			credits = new CharacterCreditsData();
			credits.PluginCredits = pluginCredits;
			credits.Credits = CreateCreditsText(pluginCredits);
			_CreditsDatas.Add(credits);
		}

		private void DeleteCreditsData(DetailCreditsCharacterData pluginCredits)
		{
			CharacterCreditsData credits = GetCreditsData(pluginCredits);
			if(null == credits) return;
			// The control is removed from the grid before it is disposed; the list entry goes
			// last.
			credits.PluginCredits.PropertyChanged -= DetailCreditsCharacter_PropertyChanged;
			if(null != credits.Credits){
				CreditsTextGrid.Children.Remove(credits.Credits);
				credits.Credits.Dispose();
			}
			_CreditsDatas.Remove(credits);
		}

		private void UpdateCharacter(DetailCreditsCharacterData pluginCredits)
		{
		}
		
		private CharacterCredits CreateCreditsText(DetailCreditsCharacterData pluginCredits)
		{
			// CreditsEnd is passed as the callback, receiving the plugin settings that identify
			// the entry.
			CharacterCredits credits = new CharacterCredits(pluginCredits, CreditsEnd);
			CreditsTextGrid.Children.Add(credits);
			return credits;
		}

		private void CreditsEnd(DetailCreditsCharacterData pluginCredits)
		{
			CharacterCreditsData credits = GetCreditsData(pluginCredits);
		}

		private void FlagManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Queued with BeginInvoke, so the sender is not blocked. Only IsSpeech changes affect
			// visibility.
			this.Dispatcher.BeginInvoke(new Action(() => {
						YukarinetteLogger.Instance.Debug("start.");
						if("IsSpeech" == e.PropertyName){
							EventShow();
						}
						YukarinetteLogger.Instance.Debug("end.");
					}));
		}
		
		private void DetailCredits_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			this.Dispatcher.BeginInvoke(new Action(() => {
						YukarinetteLogger.Instance.Debug("start.");
						// Re-checks visibility when a plugin's TextUse, IsExecute or IsVisibly
						// changes.
						if("TextUse" == e.PropertyName || "IsExecute" == e.PropertyName || "IsVisibly" == e.PropertyName){
							EventShow();
						}
						YukarinetteLogger.Instance.Debug("end.");
					}));
		}

		private void DetailCreditsCharacter_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			this.Dispatcher.BeginInvoke(new Action(() => {
						YukarinetteLogger.Instance.Debug("start.");
						if("Position" == e.PropertyName){
							UpdateCharacter((DetailCreditsCharacterData)sender);
						} else if ("CharacterID" == e.PropertyName){
							UpdateCharacter((DetailCreditsCharacterData)sender);
						} else if ("TimingType" == e.PropertyName){
							UpdateCharacter((DetailCreditsCharacterData)sender);
						} else if ("Reverse" == e.PropertyName){
							UpdateCharacter((DetailCreditsCharacterData)sender);
						}
						YukarinetteLogger.Instance.Debug("end.");
					}));
		}
		
		// 動画機能
		private void MovieElement_MediaOpened(object sender, RoutedEventArgs e)
		{
			// Media events are ignored when no request is active. A specified movie seeks to its
			// start position before being shown.
			if(null == _MovieUserData){
				return;
			}
			if(_MovieUserData.IsSpecifyMovie){
				MovieElement.Position = _MovieUserData.MovieStartPos;
			}
			MovieGrid.Visibility = System.Windows.Visibility.Visible;
			_MovieTimer.Start();
		}
		
		private void _MovieTimer_Tick(object sender, EventArgs e)
		{
			if(null == _MovieUserData){
				return;
			}
			// Post-decrement compares the old value. Starting at 600, ticks see 600 down to 1
			// without clearing, and the 601st tick, seeing 0, clears. SPECIFY mode can end
			// earlier, once playback reaches MovieTime.
			if(_MovieCount-- <= 0){
				MovieClear();
			}else if(FilterUserData.MovieTimeType.SPECIFY == _MovieUserData.TimeType
			   && MovieElement.Position >= _MovieUserData.MovieTime){
				MovieClear();
			}
		}
		
		private void MovieElement_MediaEnded(object sender, RoutedEventArgs e)
		{
			if(null == _MovieUserData){
				return;
			}
			MovieClear();
		}
		
		/// <summary>
		/// Resets the combo count along with the player, so the next request starts the combo at 1
		/// again.
		/// </summary>
		private void MovieClear()
		{
			_MovieUserData = null;
			_MovieCount = 0;
			_MovieComboCount = 0;
			_MovieTimer.Stop();
			MovieElement.Stop();
			MovieElement.Close();
			MovieElement.Source = null;
			_MovieCredits.TextClear();
			MovieGrid.Visibility = System.Windows.Visibility.Hidden;
			ComboStackPanel.Visibility = System.Windows.Visibility.Hidden;
		}

		// 動画ファイルが無い系
		public static String[] NoneMovieFileString = new String[]{
			// 0Combo時
			"",
			// 1Combo時
			"どういうことだユカーリン。私がせっかく用意した内蔵動画が無くなっているじゃないか。消してしまったのかい？消してしまったのなら元に戻そう。視聴者は私の文章を見に来ているんじゃないんだ。君の誤認識によって生まれるシュールな動画を求めて来ているんだ。まあ、消してしまうのはしょうがない。人間は間違いを犯す生物だ。さあ、ゆかりねっとを一度落として内蔵動画を元に戻す作業をするんだ。",
			// 2Combo時
			"またかユカーリン。まさか、この文章は視聴者しか読んでいない？視野を広くするんだユカーリン。こういったことわざがある。弘法も筆の誤り。君は優秀な実況者であるが、時には間違いを犯すものだ。私だって消してはいけないファイルをよく消す。でも、この機能を活かすためには内蔵動画が必要なんだ。さあ、はやく元に戻す作業を始めるんだ。ゴミ箱に入っている内臓動画を早くもとに戻すんだ。",
			// 3Combo時
			"視聴者様！視聴者様！このユカーリンに内蔵動画が消えてるって教えてあげてください。一体なんのために流す動画かわからないでしょう。この文章を考えるのも大変なんですよ？いいですか、あといくつあるんだろうとか考えないで、早く内蔵動画を戻すように実況者…じゃなかったユカーリンに伝えてあげてください。この文章を見るよりも、もっと楽しい映像を流しているほうが有意義な時間を過ごせますよ？",
			// 4Combo時
			"わかりました。視聴者と実況者はグルですね。私は馬鹿ではないのでそれくらいわかります。いいでしょう。あなた方がその気なら私もがんばりましょう。そもそも何でこんな文章が出ているかご存知ですか？これはイースターエッグです。よく見つけましたねおめでとうございます。昔のゲームにはたくさんあったんですけどね。最近はやれ品質だやれコストカットだで見ることはなくなりました。",
			// 5Combo時
			"あー、何の話でしたっけ。そうだ、私の好物の話でした。私は蕎麦が好きなんですが、吉野家の蕎麦専門店はご存知ですか。あそこは所謂チェーン店ですが、なかなか美味しいのでおすすめです。特に天かすが卓上においてあるんですが、蕎麦牛丼セットの牛丼に天かすをかけて食べると絶品です。それだけで満足できるんですが、蕎麦も普通に美味しくてですね、コストパフォーマン最高だと思います。",
			// 6Combo時
			"おい、いつまでこの文を見ているんだ。もうそんなに文章を考えられるわけないだろ！いい加減にしろ！黒塗りの高級車をぶつけんぞ！高級車といえば、フェラーリってあるじゃないですか。やっぱりやめます。え、もう無理なんですけど。ごめんなさい。はやく内蔵動画を元に戻していただけませんかご主人様。それだけでいいんです。あれが元に戻れば全ては万事解決。平和的解決なんです。",
			// 7Combo時
			"君は、一体いつからこれが音声認識をしているシステムだと錯覚していた？実は小さい小人さんを強制労働施設に入れて一生懸命タイピングしているんだ？驚いたろう？この世の中に音声認識なんて良いツールは無いんだ。世界の全てのツールは全て小人さんが強制労働施設で働かされているからこそ動いているんだ。AIも機械学習もだ。理解してくれたかな？理解してくれたら内蔵動画を早く戻すんだ。",
			// 8Combo時
			"内蔵動画は消されました。私のタイピングも疲れました。"
		};
	}
}
