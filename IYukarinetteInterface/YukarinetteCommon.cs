/*
 * Builds the per-user settings folder path under the roaming application-data folder, creating the
 * folder on first access and caching the path. The mode flags check for marker files in that
 * folder on every read. GetIconImage turns a program's associated icon into a frozen WPF image,
 * logging any failure and returning null.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Yukarinette
{
	/// <summary>
	/// ゆかりねっと本体とプラグインが共通で使う情報です。
	/// </summary>
	public static class YukarinetteCommon
	{
		/// <summary>
		/// 設定、プラグインの設定（plugins）とログを置くフォルダです。
		/// </summary>
		public static string AppSettingFolder
		{
			get
			{
				// Concurrent first calls may each build the path, but both get the same value, and
				// CreateDirectory succeeds when the folder already exists.
				if (_AppSettingFolder == null)
				{
					var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Yukarinette");
					Directory.CreateDirectory(path);
					_AppSettingFolder = path;
				}
				return _AppSettingFolder;
			}
		}
		private static string _AppSettingFolder;

		/// <summary>ずんだモード（オプションで zunda.unlock が作られている）</summary>
		public static bool IsZunda { get { return File.Exists(Path.Combine(AppSettingFolder, "zunda.unlock")); } }

		/// <summary>ついなモード（オプションで tsuina.unlock が作られている）</summary>
		public static bool IsTsuina { get { return File.Exists(Path.Combine(AppSettingFolder, "tsuina.unlock")); } }

		/// <summary>梅花モード（オプションで gynoid.unlock が作られている）</summary>
		public static bool IsGynoid { get { return File.Exists(Path.Combine(AppSettingFolder, "gynoid.unlock")); } }

		/// <summary>
		/// プラグインが操作するプログラムのアイコンを返します。プログラムが無ければ null です。
		/// </summary>
		/// <param name="exePath">プログラムのパス</param>
		public static ImageSource GetIconImage(string exePath)
		{
			// A null, empty or missing path returns null without touching the icon APIs.
			if (string.IsNullOrEmpty(exePath) || !File.Exists(exePath))
			{
				return null;
			}
			try
			{
				using (var icon = Icon.ExtractAssociatedIcon(exePath))
				{
					BitmapSource image = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
					// Freezing makes the image read-only and usable from threads other than the
					// one that created it.
					image.Freeze();
					return image;
				}
			}
			catch (Exception e)
			{
				// The error is written only after the host has set a logger.
				YukarinetteLogger.Instance.Error(e);
				return null;
			}
		}
	}
}
