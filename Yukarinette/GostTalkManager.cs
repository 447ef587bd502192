/*
 * Periodically shows and speaks a randomly chosen ghost-talk phrase on a speech panel. Start
 * splits the configured phrase text into lines and starts a DispatcherTimer. Each tick stops the
 * timer, shows a phrase different from the last one, and has the plugin manager speak it on a
 * background task, which restarts the timer when speech ends. Stop clears the timer so that
 * pending task cannot restart it. Access to the timer is serialised with lock(this).
 */
using System;
using System.Windows.Threading;
using Yukarinette.Data;
using Yukarinette.Panel;

namespace Yukarinette
{
	/// <summary>
	/// 雑談を行うマネージャです。
	/// </summary>
	public class GostTalkManager
	{
		/// <summary>
		/// 会話を行うパネルです。
		/// </summary>
		private SpeechingPanel mPanel;

		/// <summary>
		/// 語録メッセージの配列です。
		/// </summary>
		private string[] mGostTalkMessage;

		/// <summary>
		/// 各トークメッセージを取得するためのタイマーです。
		/// </summary>
		private DispatcherTimer mTimer;

		/// <summary>
		/// 乱数を生成します。
		/// </summary>
		private Random mRand;

		/// <summary>
		/// 前回選択した語録の番号です。
		/// </summary>
		private int mRandNum;

		/// <summary>
		/// 雑談を行うマネージャのインスタンスを初期化します。
		/// </summary>
		/// <param name="panel">会話を行うパネル。</param>
		public GostTalkManager(SpeechingPanel panel)
		{
			YukarinetteLogger.Instance.Debug($"start.");

			mPanel = panel;
			mTimer = null;

			// 乱数を作成
			mRand = new Random();
			// An arbitrary non-negative starting value for the previous index. The first tick
			// avoids it only if it happens to fall within the phrase count.
			mRandNum = mRand.Next();

			YukarinetteLogger.Instance.Debug($"end.");
		}

		/// <summary>
		/// 定期的に通知を行うタイマーを起動します。
		/// </summary>
		public void Start()
		{
			lock (this) {
				YukarinetteLogger.Instance.Debug($"start.");

				// 語録メッセージを分解する
				mGostTalkMessage = Common.StringToArray(ConfigManager.Instance.Data.GostTalkOrig);

				// 語録メッセージを表示するタイマーを起動する
				mTimer = new DispatcherTimer(DispatcherPriority.Normal);
				// GostTalkTime is read as whole seconds, so a value of 30 gives a 30-second gap
				// between phrases.
				mTimer.Interval = new TimeSpan(0, 0, ConfigManager.Instance.Data.GostTalkTime);
				mTimer.Tick += Timer_Tick;
				mTimer.Start();

				YukarinetteLogger.Instance.Debug($"end.");
			}
		}

		/// <summary>
		/// 起動している定期通知用タイマーを停止します。
		/// </summary>
		public void Stop()
		{
			lock (this) {
				YukarinetteLogger.Instance.Debug($"start.");

				// 語録メッセージを表示するタイマーを停止する
				if (mTimer != null) {
					mTimer.Stop();
					// Setting the timer to null also prevents the background task in Timer_Tick
					// from restarting it after a speech that is still running.
					mTimer = null;
				}

				YukarinetteLogger.Instance.Debug($"end.");
			}
		}

		/// <summary>
		/// Timerの時間が過ぎた時に、定期通知メッセージを会話パネルに通知し、読み上げを行います。
		/// </summary>
		/// <param name="sender">イベントの送信オブジェクト。</param>
		/// <param name="e">イベントのデータ。</param>
		private void Timer_Tick(object sender, EventArgs e)
		{
			YukarinetteLogger.Instance.Debug($"start.");

			// 一旦、タイマーは停止
			lock (this) {
				if (mTimer != null) {
					// The timer is stopped so no new tick fires while the phrase is being spoken.
					// The gap is counted again from the moment Start is called after speech.
					mTimer.Stop();
				}
			}

			var randnum = 0;
			// With no phrases, a placeholder message is shown and the method returns without
			// restarting the timer, so ghost talk stays paused until Start is called again.
			if (mGostTalkMessage.Length == 0) {
				mPanel.GostTalkMessage("(語録がない…。これは放送事故の予感！！)");
				YukarinetteLogger.Instance.Debug($"end.");
				return;
			} else if (1 < mGostTalkMessage.Length) {
				randnum = mRand.Next(mGostTalkMessage.Length);
				// The index is drawn again until it differs from the previous one. For example,
				// with 3 phrases and a previous index of 1, the result is 0 or 2.
				while (mRandNum == randnum) {
					randnum = mRand.Next(mGostTalkMessage.Length);
				}
				mRandNum = randnum;
			}
			var gostmsg = mGostTalkMessage[randnum];
			YukarinetteLogger.Instance.Info($"gost talk. message=" + gostmsg);
			mPanel.GostTalkMessage(gostmsg);

			// ゴーストの声を再生する
			System.Threading.Tasks.Task.Run(() => {
				Yukarinette.Data.PluginManager.Instance.GostSpeech(gostmsg);
				lock (this) {
					if (mTimer != null) {
						mTimer.Start();
					}
				}
			});

			YukarinetteLogger.Instance.Debug($"end.");
		}
	}
}
