/*
 * Checks how voice presets are built from an editor installation. Installed fakes one: an
 * executable, one folder per voice under Voice beside it, and a user preset file. Default preset
 * names come from the voice folders, or from DefaultPresetJson when it is set, and user presets
 * come from the XML file. Broken or missing inputs must surface as YukarinetteException. The last
 * test covers choosing the preset prefix for a spoken text.
 */
using System.IO;
using VoiceroidPlugin.Core;
using Xunit;

namespace Yukarinette.Tests
{
	public class PresetTests
	{
		/// <summary>
		/// One preset in the layout that the XML serializer reads. Installed and the reader test
		/// share it.
		/// </summary>
		private const string UserPresets =
			"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<ArrayOfVoicePreset xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">" +
			"<VoicePreset><PresetName>ゆかりさん（低め）</PresetName><VoiceName>yukari_emo_44</VoiceName></VoicePreset></ArrayOfVoicePreset>";

		/// <summary>An editor installed with the voices given, and a user preset file.</summary>
		private static Voiceroid2Data Installed(string product, params string[] voices)
		{
			// The Voice folders go next to the executable, in the same product folder. When they
			// are removed, the default list reports a problem with the executable setting.
			var data = new Voiceroid2Data { Voiceroid2Path = TestHome.Write(Path.Combine(product, "Editor.exe")) };
			foreach (var voice in voices)
			{
				Directory.CreateDirectory(Path.Combine(TestHome.Path, product, "Voice", voice));
			}
			data.Voiceroid2PresetPath = TestHome.Write(Path.Combine(product, "user.vpc"), UserPresets);
			return data;
		}

		[Fact]
		public void ThePresetReaderReadsAPresetFileThatIsOpenForReadingOnly()
		{
			var path = TestHome.Write(Path.Combine("reader", "user.vpc"), UserPresets);
			// The file is held open with read sharing while ReadPreset runs, so the reader must
			// manage with read access only.
			using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				Assert.Equal("ゆかりさん（低め）", Yukarinette.Reader.PresetReader.ReadPreset(path)[0].PresetName);
			}
		}

		[Fact]
		public void Voiceroid2PresetsAreTheInstalledVoicesAndTheUserPresets()
		{
			// Two voice folders are installed but only one default name comes back, because
			// "unknown_44" has no known display name and is dropped.
			var data = Installed("VOICEROID2", "akane_west_emo_44", "unknown_44");
			var preset = new Voiceroid2VoicePreset(data);
			Assert.Equal(new[] { "琴葉 茜" }, preset.DefaultPresetStringList());
			Assert.Equal(new[] { "ゆかりさん（低め）" }, preset.UserPresetStringList());

			// the user's own list of default presets replaces the built-in one
			data.DefaultPresetJson = "[{\"Dir\":\"akane_west_emo_44\",\"Name\":\"茜ちゃん\"}]";
			// The preset was built before the JSON was set, so the list is read from the data at
			// each call rather than when the preset is built.
			Assert.Equal(new[] { "茜ちゃん" }, preset.DefaultPresetStringList());
		}

		[Fact]
		public void GynoidTalkPresetsAreTheInstalledVoicesAndTheUserPresets()
		{
			var preset = new GynoidTalkVoicePreset(Installed("GynoidTalk", "mikoto_44"));
			Assert.Equal(new[] { "鳴花ミコト" }, preset.DefaultPresetStringList());
			Assert.Equal(new[] { "ゆかりさん（低め）" }, preset.UserPresetStringList());
		}

		[Fact]
		public void PresetErrorsAreReportedAsYukarinetteExceptions()
		{
			var data = Installed("VOICEROID2-broken", "yukari_emo_44");
			// Both preset types share one data object, so breaking it once tests both.
			var presets = new BaseVoicePreset[] { new Voiceroid2VoicePreset(data), new GynoidTalkVoicePreset(data) };
			// Malformed JSON makes the default list fail and malformed XML makes the user list
			// fail. The exception message names which of the two it was.
			data.DefaultPresetJson = "{not json";
			File.WriteAllText(data.Voiceroid2PresetPath, "<ArrayOfVoicePreset><broken");
			foreach (var preset in presets)
			{
				Assert.Contains("JSON", Assert.Throws<YukarinetteException>(() => preset.DefaultPresetStringList()).Message);
				Assert.Contains("データ構造", Assert.Throws<YukarinetteException>(() => preset.UserPresetStringList()).Message);
			}

			// With the Voice folder and the preset file gone, the messages point instead at the
			// executable setting and the user preset file setting.
			Directory.Delete(Path.Combine(TestHome.Path, "VOICEROID2-broken", "Voice"), true);
			File.Delete(data.Voiceroid2PresetPath);
			foreach (var preset in presets)
			{
				Assert.Contains("実行ファイルの設定", Assert.Throws<YukarinetteException>(() => preset.DefaultPresetStringList()).Message);
				Assert.Contains("ユーザープリセットファイルの設定", Assert.Throws<YukarinetteException>(() => preset.UserPresetStringList()).Message);
			}
		}

		[Fact]
		public void ThePresetTextIsTheFirstLinkedPresetElseTheDefaultPreset()
		{
			var data = new Voiceroid2Data();
			data.PresetLinkList.Add(new Voiceroid2Data.PresetLinkData { PresetName = "琴葉 茜", Words = { "せやな", "ほんま" } });
			data.PresetLinkList.Add(new Voiceroid2Data.PresetLinkData { PresetName = "琴葉 葵", Words = { "ほんま" } });
			// The text contains a word from each link, and the first link in list order wins. The
			// result is the preset name followed by "＞". With no match and no default name, only
			// "＞" is left.
			Assert.Equal("琴葉 茜＞", data.GetPresetText("ほんまにそうやな"));
			Assert.Equal("＞", data.GetPresetText("こんにちは"));
			data.DefaultPresetName = "結月ゆかり";
			Assert.Equal("結月ゆかり＞", data.GetPresetText("こんにちは"));
		}
	}
}
