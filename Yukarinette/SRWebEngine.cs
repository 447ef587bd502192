/*
 * Opens a URI as an app window in the configured Chrome executable and returns without waiting.
 * The executable path is checked first, and a YukarinetteException is thrown if it is unset or the
 * file is missing.
 */
using System.Diagnostics;
using System.IO;
using System.Text;
using Yukarinette.Data;

namespace Yukarinette
{
	public static class SRWebEngine
	{
		/// <summary>
		/// WEBページを表示する
		/// </summary>
		/// <param name="uri">WEBページのuri</param>
		public static void Show(string uri)
		{
			YukarinetteLogger.Instance.Debug($"start. uri=" + uri);

			// 使用中の Google Chrome のパスを取得する
			var chromepath = ConfigManager.Instance.Data.ChromePath;
			if (string.IsNullOrEmpty(chromepath)) {
				//Google Chrome が設定されていない
				YukarinetteLogger.Instance.Error($"google chrome exe path is not setting.");
				throw new YukarinetteException("Google Chrome の設定が行われていません。オプションを確認してください。");
			}
			// Google Chrome の実行ファイルが存在しているか確認
			if (!File.Exists(chromepath)) {
				//Google Chrome の実行ファイルが存在しない
				YukarinetteLogger.Instance.Error($"google chrome exe path is noting.");
				throw new YukarinetteException("Google Chrome の実行ファイルが見つかりません。オプションを確認してください。");
			}

			// Google Chrome の起動オプションを初期化
			var options = new StringBuilder();

			// シークレットモードで起動する
			options.Append("--incognito ");
			// 余計な拡張機能も使用しない
			if (ConfigManager.Instance.Data.IsNoExtensions) {
				options.Append("--disable-extensions ");
			}
			// A null URI becomes empty, and double quotes are removed so the value cannot end the
			// quoted argument early.
			var safeuri = (uri ?? string.Empty).Replace("\"", string.Empty);
			options.Append("\"-app=http://").Append(safeuri).Append("/\" \"--unsafely-treat-insecure-origin-as-secure=http://").Append(safeuri).Append("\"");

			var si = new ProcessStartInfo() {
				FileName = chromepath,
				Arguments = options.ToString(),
				CreateNoWindow = true,
				UseShellExecute = false
			};

			// 実行してGoogle Chrome での音声認識開始
			var pro = Process.Start(si);
			// EnableRaisingEvents is required for Exited to fire, and the Process object is
			// disposed when Chrome exits.
			pro.EnableRaisingEvents = true;
			pro.Exited += (sender, e) => {
				pro.Dispose();
			};
			YukarinetteLogger.Instance.Info($"google chrome execute.");

			YukarinetteLogger.Instance.Debug($"end.");
		}
	}
}
