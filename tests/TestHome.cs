using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
	/// <summary>
	/// Declaring this attribute lets the compiler accept [ModuleInitializer], which runs Initialize
	/// before any test.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace Yukarinette.Tests
{
	/// <summary>
	/// The tests run with a settings folder (YukarinetteCommon.AppSettingFolder) and a desktop of their own,
	/// where the plug-ins search for their programs.
	/// </summary>
	internal static class TestHome
	{
		/// <summary>
		/// A new folder is made for each run, so files left by earlier runs are never seen.
		/// </summary>
		public static readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "yukarinette-tests-" + Guid.NewGuid().ToString("N"));

		[ModuleInitializer]
		internal static void Initialize()
		{
			Directory.CreateDirectory(Path);
			// These variables are set before any settings path is read, so AppSettingFolder and
			// the desktop search both resolve under this folder.
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", System.IO.Path.Combine(Path, ".config"));
			Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", System.IO.Path.Combine(Path, "Desktop"));
		}

		/// <summary>A plug-in's settings file, removed so that each test starts with none.</summary>
		public static string PluginSetting(string fileName)
		{
			var path = System.IO.Path.Combine(YukarinetteCommon.AppSettingFolder, "plugins", fileName);
			File.Delete(path);
			return path;
		}

		/// <summary>Writes a file, with its folders, under the test home.</summary>
		public static string Write(string relativePath, string text = "")
		{
			var path = System.IO.Path.Combine(Path, relativePath);
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
			return path;
		}
	}
}
