/*
 * Checks that creating the engine with an empty or missing program path throws a
 * YukarinetteException with a separate message for each case, and that Speech returns quietly when
 * the program is not running.
 */
extern alias Tamiyasu;
using System.IO;
using Tamiyasu::Yukarinette.Plugin.Other;
using Xunit;

namespace Yukarinette.Tests
{
	public class TamiyasuTalkEngineTests
	{
		[Fact]
		public void StartingWithoutTheProgramTellsTheUserToCheckTheOptions()
		{
			using (var engine = new TamiyasuTalkEngine())
			{
				Assert.Contains("設定が行われていません", Assert.Throws<YukarinetteException>(() => engine.Create("")).Message);
				var missing = Path.Combine(TestHome.Path, "Tamiyasu", "vrx.exe");
				Assert.Contains("実行ファイルが見つかりません", Assert.Throws<YukarinetteException>(() => engine.Create(missing)).Message);

				// speaking while the program is not running says nothing and fails nothing
				engine.Speech(missing, "こんにちは");
			}
		}
	}
}
