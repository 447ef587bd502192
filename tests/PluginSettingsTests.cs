/*
 * Runs each plug-in's settings manager through one shared scenario: find the program on a first
 * start, reload a saved path, and fall back to an empty path when the file is broken. Manager
 * wraps each plug-in's own load, save and path members in delegates, so CheckSettings can drive
 * them all the same way. The extern aliases are needed because three plug-in assemblies declare
 * the same type, Yukarinette.Plugin.Other.ConfigManager. The second preset test also checks that a
 * file from another version gets this version's default presets while keeping the user's links.
 */
extern alias Seyanaroid;
extern alias Softalk;
extern alias Tamiyasu;
using System;
using System.IO;
using VoiceroidPlugin.Core;
using Xunit;

namespace Yukarinette.Tests
{
	/// <summary>
	/// The plug-ins' settings: a first start finds the program, a saved path is loaded again,
	/// and a broken settings file gives way to new settings.
	/// </summary>
	public class PluginSettingsTests
	{
		/// <summary>One plug-in's manager seen through its load, save and program path.</summary>
		private class Manager
		{
			/// <summary>
			/// Load and Save work on the plug-in's settings file, while GetPath and SetPath read
			/// and write the program path in the manager's data.
			/// </summary>
			public Action Load, Save;
			public Func<string> GetPath;
			public Action<string> SetPath;
		}

		/// <summary>
		/// create is called twice, so the second manager knows only what the first one saved, and a
		/// stale object cannot hide a failed save.
		/// </summary>
		private static void CheckSettings(string settingFile, string exeName, Func<Manager> create)
		{
			// Deletes the settings file, so the first Load has nothing to read and must search.
			var setting = TestHome.PluginSetting(settingFile);
			// The program is placed in Desktop/tools, and TestHome made that folder the desktop
			// through XDG_DESKTOP_DIR.
			var exe = TestHome.Write(Path.Combine("Desktop", "tools", exeName));
			try
			{
				var first = create();
				first.Load();
				Assert.Equal(exe, first.GetPath());

				// The saved path is not created on disk, so a manager that returns it must have
				// read it from the file rather than found it by searching.
				first.SetPath(@"C:\TTS\" + exeName);
				first.Save();
				var again = create();
				again.Load();
				Assert.Equal(@"C:\TTS\" + exeName, again.GetPath());

				// Breaking the file and deleting the program together mean the empty path can come
				// from neither the file nor a search. Reusing again also shows that a reload
				// replaces data already loaded.
				File.WriteAllText(setting, "<broken");
				File.Delete(exe);
				again.Load();
				Assert.Equal("", again.GetPath());
			}
			finally
			{
				// Removing the program keeps later tests that search the desktop from finding it.
				// File.Delete does not throw when the file is already gone.
				File.Delete(exe);
			}
		}

		[Fact]
		public void SofTalkSettings()
		{
			CheckSettings("SoftalkPlugin.dll.config", "SofTalk.exe", () =>
			{
				var m = new Softalk::Yukarinette.Plugin.Other.ConfigManager();
				return new Manager { Load = m.Load, Save = m.Save, GetPath = () => m.Data.SoftalkPath, SetPath = p => m.Data.SoftalkPath = p };
			});
		}

		[Fact]
		public void TamiyasuTalkSettings()
		{
			CheckSettings("TamiyasuTalkPlugin.dll.config", "vrx.exe", () =>
			{
				var m = new Tamiyasu::Yukarinette.Plugin.Other.ConfigManager();
				return new Manager { Load = m.Load, Save = m.Save, GetPath = () => m.Data.TamiyasuTalkPath, SetPath = p => m.Data.TamiyasuTalkPath = p };
			});
		}

		[Fact]
		public void SeyanaroidSettings()
		{
			CheckSettings("YukarinetteSeyanaroidPlugin.dll.config", "せやなロイド琴葉茜.exe", () =>
			{
				var m = new Seyanaroid::Yukarinette.Plugin.Other.ConfigManager();
				return new Manager { Load = m.Load, Save = m.Save, GetPath = () => m.Data.SeyanaroidPath, SetPath = p => m.Data.SeyanaroidPath = p };
			});
		}

		[Fact]
		public void VoiceroidPlusSettings()
		{
			CheckSettings("YukariPlugin.dll.config", "VOICEROID.exe", () =>
			{
				var m = new VoiceroidManager("VOICEROID+ 結月ゆかりEX", "YukariPlugin.dll.config");
				// This manager is given its candidate program paths rather than searching. The
				// single path here is where CheckSettings writes the program.
				var paths = new[] { Path.Combine(TestHome.Path, "Desktop", "tools", "VOICEROID.exe") };
				return new Manager { Load = () => m.Load(paths), Save = m.Save, GetPath = () => m.Data.VoiceroidPath, SetPath = p => m.Data.VoiceroidPath = p };
			});
		}

		[Fact]
		public void Voiceroid2SettingsKeepThePresetLinks()
		{
			CheckSettings("Voiceroid2Plugin.dll.config", "VoiceroidEditor.exe", () =>
			{
				var m = new Voiceroid2Manager("VOICEROID2", "Voiceroid2Plugin.dll.config");
				var paths = new[] { Path.Combine(TestHome.Path, "Desktop", "tools", "VoiceroidEditor.exe") };
				// Load also takes a second path list, empty here, and the preset type it uses to
				// build default preset information.
				return new Manager { Load = () => m.Load(paths, new string[0], typeof(Voiceroid2VoicePreset)), Save = m.Save, GetPath = () => m.Data.Voiceroid2Path, SetPath = p => m.Data.Voiceroid2Path = p };
			});

			// a file of another version gets the default preset information of this version
			var manager = new Voiceroid2Manager("VOICEROID2", "Voiceroid2Plugin.dll.config");
			// Empty path lists mean nothing is found or searched for. Traced: a link is added and
			// Version is set to "0.0", then the data is saved and reloaded. The link survives,
			// DefaultPresetJson is filled with this version's defaults, and Version becomes the
			// assembly version.
			manager.Load(new string[0], new string[0], typeof(Voiceroid2VoicePreset));
			manager.Data.PresetLinkList.Add(new Voiceroid2Data.PresetLinkData { PresetName = "琴葉 茜", Words = { "せやな" } });
			manager.Data.Version = "0.0";
			manager.Save();
			manager.Load(new string[0], new string[0], typeof(Voiceroid2VoicePreset));
			Assert.Equal("琴葉 茜", manager.Data.PresetLinkList[0].PresetName);
			Assert.Contains("akane_west_emo_44", manager.Data.DefaultPresetJson);
			Assert.Equal(typeof(Voiceroid2Manager).Assembly.GetName().Version.ToString(), manager.Data.Version);
		}

		[Fact]
		public void CeVIOSettings()
		{
			CheckSettings("CeVIOPlugin.dll.config", "CeVIO Creative Studio.exe", () =>
			{
				var m = new CeVIOManager();
				var paths = new[] { Path.Combine(TestHome.Path, "Desktop", "tools", "CeVIO Creative Studio.exe") };
				// This manager loads by name and searches for its program in a separate call, so
				// the Load delegate makes both calls in that order.
				return new Manager { Load = () => { m.Load("CeVIO"); m.SearchCeVIO(paths); }, Save = m.Save, GetPath = () => m.Data.CeVIOPath, SetPath = p => m.Data.CeVIOPath = p };
			});
		}
	}
}
