/*
 * Checks the shared services that plug-ins call: every message dialog Show overload reaches one
 * callback, unlock modes follow marker files in the settings folder, plug-ins get identifiers, the
 * logger writes to log4net, and the console keeps early lines. The dialog callback and logger are
 * process-wide instances, so each test that sets one puts null back in a finally block. This
 * relies on TestHome turning off parallel test runs for the whole assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Yukarinette.Tests
{
	public class InterfaceTests
	{
		[Fact]
		public void EveryShowOverloadHandsTheCallbackItsKindNameAndButtons()
		{
			// Each call is recorded as "kind name type title message", with "-" for a null name,
			// so the expected list shows what each overload fills in for the arguments it leaves
			// out.
			var shown = new List<string>();
			YukarinetteMessageDialog.Instance.SetDialog((kind, name, type, title, message) =>
			{
				shown.Add($"{kind} {name ?? "-"} {type} {title} {message}");
				// The callback answers false for OK and true for any other button type, so each
				// return value shows which type the overload passed: the three OK calls give
				// false, while YESNO and CANCEL give true.
				return type != YukarinetteMessageDialogButtonType.OK;
			});
			try
			{
				Assert.False(YukarinetteMessageDialog.Instance.Show(YukarinetteMessageDialogKindType.ERROR, "t", "m"));
				Assert.False(YukarinetteMessageDialog.Instance.Show(YukarinetteMessageDialogKindType.WARNING, "Flag", "t", "m"));
				Assert.False(YukarinetteMessageDialog.Instance.Show("Flag", "t", "m"));
				Assert.True(YukarinetteMessageDialog.Instance.Show(YukarinetteMessageDialogButtonType.YESNO, "t", "m"));
				Assert.True(YukarinetteMessageDialog.Instance.Show("Flag", YukarinetteMessageDialogButtonType.CANCEL, "t", "m"));
			}
			finally
			{
				// Clearing the callback even when an assert fails stops the singleton from calling
				// into this test's list later, and it lets the final check see the unset state.
				YukarinetteMessageDialog.Instance.SetDialog(null);
			}
			// Traced from the calls: the overload with only a kind and text gets no name and OK,
			// the name-only overload gets INFO and OK, and both button-type overloads get
			// QUESTION.
			Assert.Equal(new[] {
				"ERROR - OK t m",
				"WARNING Flag OK t m",
				"INFO Flag OK t m",
				"QUESTION - YESNO t m",
				"QUESTION Flag CANCEL t m",
			}, shown);
			// with no dialog set (no program to show it), nothing is confirmed
			Assert.False(YukarinetteMessageDialog.Instance.Show(YukarinetteMessageDialogButtonType.YESNO, "t", "m"));
		}

		[Fact]
		public void UnlockModesFollowTheFilesInTheSettingFolder()
		{
			var zunda = Path.Combine(YukarinetteCommon.AppSettingFolder, "zunda.unlock");
			// The empty marker file turns on only its own flag, since the other two stay false.
			// The flag goes back to false once the file is deleted, so it is read from the folder
			// each time it is checked.
			Assert.False(YukarinetteCommon.IsZunda);
			File.Create(zunda).Dispose();
			try
			{
				Assert.True(YukarinetteCommon.IsZunda);
				Assert.False(YukarinetteCommon.IsTsuina);
				Assert.False(YukarinetteCommon.IsGynoid);
			}
			finally
			{
				File.Delete(zunda);
			}
			Assert.False(YukarinetteCommon.IsZunda);
			// The settings folder lies under the test home because TestHome points XDG_CONFIG_HOME
			// there before any test runs.
			Assert.StartsWith(TestHome.Path, YukarinetteCommon.AppSettingFolder);
		}

		[Fact]
		public void PluginsAreIdentifiedByTheirGuidElseByTheirName()
		{
			// One plug-in is identified by its GUID string and the other by its name.
			Assert.Equal("2CEB6A8C-B59F-4DC1-8D4C-79088882D9B7", new Yukarinette.Plugin.NonePlugin().Identifier);
			Assert.Equal("CeVIO", new Yukarinette.Plugin.CCS.CeVIOPlugin().Identifier);
		}

		[Fact]
		public void TheLoggerWritesThroughTheLog4netLoggerItIsGiven()
		{
			var appender = new log4net.Appender.MemoryAppender();
			log4net.Config.BasicConfigurator.Configure(log4net.LogManager.CreateRepository("tests"), appender);
			// The logger is bound to a logger in a fresh "tests" repository whose memory appender
			// keeps each event, so the output can be read back here.
			YukarinetteLogger.Instance.SetLogger(log4net.LogManager.GetLogger("tests", "Yukarinette"));
			try
			{
				YukarinetteLogger.Instance.Error("broken.");
			}
			finally
			{
				YukarinetteLogger.Instance.SetLogger(null);
			}
			var logged = appender.GetEvents();
			Assert.Single(logged);
			Assert.Equal(log4net.Core.Level.Error, logged[0].Level);
			// The rendered text begins with the calling method's name, here the test's own,
			// followed by the message.
			Assert.Equal("TheLoggerWritesThroughTheLog4netLoggerItIsGiven broken.", logged[0].RenderedMessage);
		}

		[Fact]
		public void ConsoleKeepsWhatIsWrittenBeforeTheSpeechPanelHandsItsTextBox()
		{
			// what ConfigManager and the plug-ins write from VMainWindow's constructor, before SpeechPanel calls Initialize
			var console = (YukarinetteConsoleMessage)Activator.CreateInstance(typeof(YukarinetteConsoleMessage), true);
			// The instance comes from the non-public constructor and has no text box yet, so the
			// line is held in the private _Pending list, read here by reflection. If that field is
			// renamed, pending is null and the assert fails.
			console.WriteMessage("設定ファイルが読み取れませんでした。初期値で動作します。");
			var pending = typeof(YukarinetteConsoleMessage).GetField("_Pending", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			Assert.Equal(new[] { "設定ファイルが読み取れませんでした。初期値で動作します。" }, (List<string>)pending?.GetValue(console));
		}
	}
}
