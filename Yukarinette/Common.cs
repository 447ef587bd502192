/*
 * Shared static helpers for the rest of the program. The static constructor fills fixed extension
 * lists, colour brushes and two comparers once, and callers then read them through the members
 * below. Colours and titles are picked from the mode flags in YukarinetteCommon. When several
 * flags are set, the gynoid mode wins over tsuina, and tsuina wins over zunda. Other helpers
 * convert between multi-line config text and string arrays, check key codes and file extensions
 * before use, and decide whether to warn about a credits and filter combination.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace Yukarinette
{
	/// <summary>
	/// 汎用関数などをまとめるクラスです。
	/// </summary>
	public static class Common
	{
		/// <summary>
		/// 乱数ジェネレータです。
		/// </summary>
		private static Random _rnd;

		/// <summary>
		/// アルファベット順ソータを保持するオブジェクトです。
		/// </summary>
		private static AlphabetSort _asort;

		/// <summary>
		/// キーワード順ソータを保持するオブジェクトです。
		/// </summary>
		private static KeywordSort _ksort;

		/// <summary>
		/// 使用できる画像の拡張子リストです。
		/// </summary>
		private static string[] _imgext;

		/// <summary>
		/// キャラクター用ファイルの拡張子リストです。
		/// </summary>
		private static string[] _characterext;

		/// <summary>
		/// システムカラー(#fad4fa)です。
		/// </summary>
		private static SolidColorBrush _systemclr;

		/// <summary>
		/// Brush that SystemColor returns in zunda mode when neither the gynoid nor the tsuina flag
		/// is set.
		/// </summary>
		private static SolidColorBrush _zundaclr;

		/// <summary>
		/// Brush that SystemColor returns in tsuina mode when the gynoid flag is not set.
		/// </summary>
		private static SolidColorBrush _tsuinaclr;

		/// <summary>
		/// Brush that SystemColor returns whenever the gynoid flag is set, whatever the other mode
		/// flags are.
		/// </summary>
		private static SolidColorBrush _gynoidclr;

		/// <summary>
		/// クラスの静的初期化を行います。
		/// </summary>
		static Common()
		{
			// Every static field is assigned here once, before any member of the class is first
			// used. The same Random, comparers, lists and brushes are then shared by all callers.
			_rnd = new Random();
			_asort = new AlphabetSort();
			_ksort = new KeywordSort();
			// Extensions are kept in lower case because every check lowers the file's extension
			// before comparing. The order here is also the order used by GetImageFilter.
			_imgext = new string[] { ".png", ".jpg", ".jpeg", ".bmp", ".gif" };
			// Character files accept the same image extensions plus ".zip". Only
			// CheckCharacterFiles reads this list.
			_characterext = new string[] { ".png", ".jpg", ".jpeg", ".bmp", ".gif", ".zip" };
			_systemclr = new SolidColorBrush(Color.FromRgb(250, 212, 250));
			_zundaclr = new SolidColorBrush(Color.FromRgb(143, 188, 43));
			_tsuinaclr = new SolidColorBrush(Color.FromRgb(240, 190, 207));
			_gynoidclr = new SolidColorBrush(Color.FromRgb(181, 195, 255));
		}

		/// <summary>
		/// ずんだモードならtrueを返します。
		/// </summary>
		/// <returns>ずんだモードならtrue。</returns>
		public static bool IsZunda()
		{
			return YukarinetteCommon.IsZunda;
		}

		/// <summary>
		/// ついなモードならtrueを返します。
		/// </summary>
		/// <returns>ついなモードならtrue。</returns>
		public static bool IsTsuina()
		{
			return YukarinetteCommon.IsTsuina;
		}

		/// <summary>
		/// 梅花モードならtrueを返します。
		/// </summary>
		/// <returns>梅花モードならtrue。</returns>
		public static bool IsGynoid()
		{
			return YukarinetteCommon.IsGynoid;
		}

		/// <summary>
		/// アプリケーションディレクトリを取得します。
		/// </summary>
		/// <returns>アプリケーションディレクトリへのパスです。</returns>
		public static string AppDir()
		{
			return Directory.GetParent(Assembly.GetExecutingAssembly().Location).FullName;
		}

		/// <summary>
		/// カーソルやボタンやバーのカラーを返します。
		/// </summary>
		public static SolidColorBrush SystemColor
		{
			get
			{
				// The checks run in a fixed order, so the first true flag decides the colour. For
				// example, with both the tsuina and zunda flags set the result is the tsuina
				// brush. With no flag set, the default #fad4fa brush is returned.
				var clr = _systemclr;
				if (IsGynoid()) {
					clr = _gynoidclr;
				} else if (IsTsuina()) {
					clr = _tsuinaclr;
				} else if (IsZunda()) {
					clr = _zundaclr;
				}
				return clr;
			}
		}

		/// <summary>
		/// アプリケーションのタイトルを返します。
		/// </summary>
		public static string AppTitle
		{
			get
			{
				// Uses the same precedence as SystemColor, gynoid then tsuina then zunda, so the
				// title and the colour always agree for a given set of flags.
				if (IsGynoid()) {
					return $"梅花ねっと -Classynette-";
				} else if (IsTsuina()) {
					return $"ついなちゃんねっと -TuinaChannette-";
				} else if (IsZunda()) {
					return $"ずんだねっと -Zundanette-";
				}
				// Without a mode flag, the title comes from the AssemblyTitle attribute of the
				// running assembly.
				return ((AssemblyTitleAttribute)Assembly.GetExecutingAssembly().GetCustomAttribute(typeof(AssemblyTitleAttribute))).Title;
			}
		}

		/// <summary>
		/// アプリケーションのバージョンを返します。
		/// </summary>
		public static string AppVersion { get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); } }

		/// <summary>
		/// アプリケーションの著作権を返します。
		/// </summary>
		public static string AppCopylight
		{
			get
			{
				return ((AssemblyCopyrightAttribute)Assembly.GetExecutingAssembly().GetCustomAttribute(typeof(AssemblyCopyrightAttribute))).Copyright;
			}
		}

		/// <summary>
		/// アルファベット順のソートを行うコンバイナを返します。
		/// </summary>
		public static AlphabetSort AlphabetSort { get { return _asort; } }

		/// <summary>
		/// キーワード順のソートを行うコンバイナを返します。
		/// </summary>
		public static KeywordSort KeywordSort { get { return _ksort; } }

		/// <summary>
		/// メモリ開放を行います。
		/// </summary>
		public static void GC()
		{
			// Collecting, waiting for finalizers and collecting again lets the second pass reclaim
			// objects whose finalizers ran during the first pass.
			System.GC.Collect();
			System.GC.WaitForPendingFinalizers();
			System.GC.Collect();
		}

		/// <summary>
		/// 指定の文字列を引用符で括ります。
		/// </summary>
		/// <param name="text">括る文字列。</param>
		/// <returns>括られた文字列。</returns>
		public static string ArgumentText(string text)
		{
			// Any mix of single quotes, double quotes, ASCII spaces and full-width spaces is
			// trimmed from both ends before wrapping, so text that is already quoted is not quoted
			// twice. For example, "'a b' " becomes "\"a b\"".
			var t = text.Trim(new char[] { '\'', '"', ' ', '　' });
			return "\"" + t + "\"";
		}

		/// <summary>
		/// 文字列の最後に「。」を付けます。
		/// "。"や"."だけの場合は、それも除いた後に付けます。
		/// </summary>
		/// <param name="text">指定の文字列。</param>
		/// <returns>「。」を付加した文字列。</returns>
		public static string SpeakText(string text)
		{
			// Trailing "。", "." and "．" are removed one at a time until none is left, then exactly
			// one "。" is added. For example, "はい.。" becomes "はい" and then "はい。". An empty string
			// returns "。".
			var flag = true;
			while (flag) {
				flag = false;
				if (text.EndsWith("。") || text.EndsWith(".") || text.EndsWith("．")) {
					text = text.Substring(0, text.Length - 1);
					flag = true;
				}
			}

			return text + "。";
		}

		/// <summary>
		/// 文字列をConfigで使用できる文字列配列に変換します。
		/// </summary>
		/// <param name="str">変換する文字列。</param>
		/// <returns>Configで使用できる文字列配列。</returns>
		public static string[] StringToArray(string str)
		{
			// Empty or whitespace-only input gives an empty array. Otherwise the text is split on
			// '\n', and each line is trimmed, which also drops the '\r' of CRLF line ends. Blank
			// lines are dropped, so "a\r\n\r\n b" gives ["a", "b"].
			if (!(str.Trim().Length > 0)) {
				return new string[0];
			} else {
				var list = new List<string>();
				foreach (var s in str.Split('\n')) {
					var s2 = s.Trim();
					if (s2.Length > 0) {
						list.Add(s2);
					}
				}
				return list.ToArray();
			}
		}

		/// <summary>
		/// 文字列配列をConfigで使用できる文字列に変換します。
		/// </summary>
		/// <param name="strs">Configで使用できる文字列配列。</param>
		/// <returns>Configで使用できる文字列。</returns>
		public static string ArrayToString(string[] strs)
		{
			// This is the inverse of StringToArray. Entries are joined with Environment.NewLine,
			// and StringToArray trims the extra '\r' again. A round trip keeps every non-blank,
			// already-trimmed entry.
			if (strs.Length == 0) {
				return "";
			} else {
				var sb = new StringBuilder();
				sb.Append(strs[0]);
				for (var i = 1; i < strs.Length; i++) {
					sb.AppendLine();
					sb.Append(strs[i]);
				}
				return sb.ToString();
			}
		}

		/// <summary>
		/// 指定の文字列を指定回数分繰り返す。
		/// </summary>
		/// <param name="str">指定の文字列。</param>
		/// <param name="count">指定回数。</param>
		/// <returns>繰り返された文字列。</returns>
		public static string StrDup(string str, int count)
		{
			var sb = new StringBuilder();
			// Inserts count copies of str at position 0. StrDup("ab", 3) gives "ababab", and a
			// count of 0 gives "". StringBuilder.Insert throws ArgumentOutOfRangeException for a
			// negative count.
			sb.Insert(0, str, count);
			return sb.ToString();
		}

		/// <summary>
		/// 日本語対応しているフォント名を返します。
		/// </summary>
		/// <returns>日本語対応しているフォント名。</returns>
		public static string[] GetJapaneseFonts()
		{
			// FamilyNames is keyed by XmlLanguage, so this ja-jp key picks each family's Japanese
			// name. Families that have no Japanese name are left out, and the name that is
			// returned is the Japanese one.
			var jplang = XmlLanguage.GetLanguage(CultureInfo.GetCultureInfo("ja-jp").Name);
			var list = new List<string>();
			foreach (var family in Fonts.SystemFontFamilies) {
				var name = family.FamilyNames.FirstOrDefault(o => o.Key.Equals(jplang)).Value;
				if (name != null) {
					list.Add(name);
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// 既定の乱数生成器で乱数を取得します。
		/// </summary>
		/// <param name="end">取得する乱数の上限値。</param>
		/// <returns>乱数。</returns>
		public static int GetRandom(int end)
		{
			// The result lies in 0 ≤ n < end, and end = 0 returns 0. Random.Next throws for a
			// negative end.
			return _rnd.Next(end);
		}

		/// <summary>
		/// 既定の乱数生成器で乱数を取得します。
		/// </summary>
		/// <param name="start">取得する乱数の下限値。</param>
		/// <param name="end">取得する乱数の上限値。</param>
		/// <returns>乱数。</returns>
		public static int GetRandom(int start, int end)
		{
			// start is inclusive and end is exclusive, so GetRandom(1, 6) yields 1 to 5.
			return _rnd.Next(start, end);
		}

		/// <summary>
		/// 有効なKeyならtrue。
		/// </summary>
		/// <param name="key">有効なキーかどうか調べるキー。</param>
		/// <returns>指定のキーが有効なキーならtrue。そうでなければfalse。</returns>
		public static bool ValidKey(Key key)
		{
			// Linear search over a fixed list of accepted keys. Any key not in the list returns
			// false.
			foreach (var k in new Key[] { Key.Escape, Key.F1, Key.F2, Key.F3, Key.F4, Key.F5, Key.F6, Key.F7, Key.F8, Key.F9, Key.F11, Key.F12, Key.D1, Key.D2,
										Key.D3, Key.D4, Key.D5, Key.D6, Key.D7, Key.D8, Key.D9, Key.D0, Key.OemMinus, Key.Oem7, Key.Oem5, Key.Q, Key.W, Key.E,
										Key.R, Key.T, Key.Y, Key.U, Key.I, Key.O, Key.P, Key.Oem3, Key.Oem4, Key.A, Key.S, Key.D, Key.F, Key.G, Key.H, Key.J,
										Key.K, Key.L, Key.OemPlus, Key.Oem1, Key.Oem6, Key.Z, Key.X, Key.C, Key.V, Key.B, Key.N, Key.M, Key.OemComma, Key.OemPeriod,
										Key.Oem2, Key.Oem102, Key.Tab, Key.LeftShift, Key.LeftCtrl, Key.LWin, Key.LeftAlt, Key.ImeNonConvert,
										Key.Space, Key.ImeConvert, Key.RightAlt, Key.Apps, Key.RightCtrl, Key.RightShift, Key.Return, Key.Back, Key.Snapshot,
										Key.Scroll, Key.Pause, Key.Insert, Key.Home, Key.Prior, Key.Delete, Key.End, Key.Next, Key.Up, Key.Left, Key.Down,
										Key.Right, Key.NumLock, Key.Divide, Key.Multiply, Key.Subtract, Key.Add, Key.NumPad0, Key.NumPad1, Key.NumPad2, Key.NumPad3,
										Key.NumPad4, Key.NumPad5, Key.NumPad6, Key.NumPad7, Key.NumPad8, Key.NumPad9, Key.Decimal, Key.Return, Key.RWin }) {
				if (k == key) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// 指定のキー入力を文字列に変換します。
		/// </summary>
		/// <param name="keys">文字列に変換するキー入力。</param>
		/// <returns>指定のキー入力を表した文字列。</returns>
		public static string GetKeysString(Key[] keys)
		{
			// Labels are joined in array order, so [LeftCtrl, Oem4] becomes "LeftCtrl + [". An
			// empty array gives "".
			return string.Join(" + ", keys.Select(x => GetKeyString(x)));
		}

		/// <summary>
		/// 指定のキー入力を文字列に変換します。
		/// </summary>
		/// <param name="key">文字列に変換するキー入力。</param>
		/// <returns>指定のキー入力を表した文字列。</returns>
		private static string GetKeyString(Key key)
		{
			// The Oem labels follow the key caps of a Japanese keyboard layout, which is why
			// OemPlus shows ";" and Oem1 shows ":". Keys not listed fall back to their enum name,
			// for example Key.A gives "A" and Key.D1 gives "D1".
			switch (key) {
				case Key.Escape:
					return "ESC";
				case Key.OemMinus:
					return "-";
				case Key.Oem7:
					return "^";
				case Key.Oem5:
					return "￥";
				case Key.Oem3:
					return "@";
				case Key.Oem4:
					return "[";
				case Key.OemPlus:
					return ";";
				case Key.Oem1:
					return ":";
				case Key.Oem6:
					return "]";
				case Key.OemComma:
					return ",";
				case Key.OemPeriod:
					return ".";
				case Key.Oem2:
					return "/";
				case Key.Oem102:
					return "＼";
				case Key.LWin:
					return "LeftWin";
				case Key.RWin:
					return "RightWin";
				case Key.ImeNonConvert:
					return "無変換";
				case Key.ImeConvert:
					return "変換";
				case Key.Return:
					return "Enter";
				case Key.Back:
					return "BackSpace";
				case Key.Snapshot:
					return "PrtScr";
				case Key.Scroll:
					return "ScrLk";
				case Key.Divide:
					return "Num/";
				case Key.Multiply:
					return "Num*";
				case Key.Subtract:
					return "Num-";
				case Key.Add:
					return "Num+";
				case Key.NumPad0:
					return "Num0";
				case Key.NumPad1:
					return "Num1";
				case Key.NumPad2:
					return "Num2";
				case Key.NumPad3:
					return "Num3";
				case Key.NumPad4:
					return "Num4";
				case Key.NumPad5:
					return "Num5";
				case Key.NumPad6:
					return "Num6";
				case Key.NumPad7:
					return "Num7";
				case Key.NumPad8:
					return "Num8";
				case Key.NumPad9:
					return "Num9";
				case Key.Decimal:
					return "Num.";
				default:
					return key.ToString();
			}
		}

		// パスリストの配列より、画像ファイル以外が含まれていないかチェックする
		public static void CheckImageFiles(string[] filepaths)
		{
			foreach (var p in filepaths) {
				var notcheck = true;
				// The extension is lowered so ".PNG" matches ".png". A path with no extension
				// yields "", which matches nothing. The first path that fails throws, and no later
				// path is checked.
				var ext = Path.GetExtension(p).ToLower();
				foreach (var e in _imgext) {
					if (e == ext) {
						notcheck = false;
						break;
					}
				}
				if (notcheck) {
					throw new YukarinetteException($"\"{p}\"は立ち絵に使用できる画像ではありません。");
				}
			}
		}

		// パスリストの配列より、画像ファイルだけリストを作成して返す
		public static string[] GetImageFiles(string[] filepaths)
		{
			var list = new List<string>();
			foreach (var p in filepaths) {
				// Uses the same matching as CheckImageFiles, but paths that fail are dropped
				// without an error, and the input order is kept.
				var ext = Path.GetExtension(p).ToLower();
				foreach (var e in _imgext) {
					if (e == ext) {
						list.Add(p);
						break;
					}
				}
			}
			return list.ToArray();
		}

		// パスリストの配列より、キャラクター用ファイル以外が含まれていないかチェックする
		public static void CheckCharacterFiles(string[] filepaths)
		{
			foreach (var p in filepaths) {
				var notcheck = true;
				// Same check as CheckImageFiles, but against the character list, so ".zip" is also
				// accepted.
				var ext = Path.GetExtension(p).ToLower();
				foreach (var e in _characterext) {
					if (e == ext) {
						notcheck = false;
						break;
					}
				}
				if (notcheck) {
					throw new YukarinetteException($"\"{p}\"は立ち絵に使用できるファイルではありません。");
				}
			}
		}

		/// <summary>
		/// 画像ファイルの種類の文字列を返します。
		/// </summary>
		/// <returns>画像ファイルの種類の文字列。</returns>
		public static string GetImageFilter()
		{
			if (_imgext.Length == 0) {
				return "";
			}
			// Builds a file-dialog pattern from the list, giving "*.png;*.jpg;*.jpeg;*.bmp;*.gif".
			var sb = new StringBuilder(string.Format("*{0}", _imgext[0]));
			for (var i = 1; i < _imgext.Length; i++) {
				sb.Append(string.Format(";*{0}", _imgext[i]));
			}
			return sb.ToString();
		}

		/// <summary>
		/// Checks a file by fully decoding it. OnLoad makes EndInit read the whole file right away,
		/// and IgnoreImageCache forces a fresh read instead of reusing a cached copy.
		/// NotSupportedException and IOException are rethrown as YukarinetteException with a
		/// user-facing message. Other exceptions pass through unchanged.
		/// </summary>
		public static void CheckImage(string filepath)
		{
			System.Windows.Media.Imaging.BitmapImage image = null;
			try {
				image = new System.Windows.Media.Imaging.BitmapImage();
				image.BeginInit();
				image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
				image.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.IgnoreImageCache;
				image.UriSource = new Uri(filepath);
				image.EndInit();
			}catch(NotSupportedException) {
				throw new YukarinetteException($"\"{filepath}\"は未対応のフォーマットです。");
			} catch(IOException) {
				throw new YukarinetteException($"\"{filepath}\"の読み込みに失敗しました。アクセス権等が適切か確認してください。");
			} finally {
				if(image != null) {
					image.Freeze();
					image = null;
				}
			}
		}

		/// <summary>
		/// 現在使用中のモニターの拡大率を取得する
		/// </summary>
		/// <returns>x:横方向の拡大率(100％ = 1.0)y:縦方向の拡大率(100％ = 1.0)</returns>
		public static Point GetDpi()
		{
			// Returns (0, 0) when the main window has no presentation source yet. Otherwise M11
			// and M22 are the device scale factors: 1.0 at 96 DPI and 1.5 at 144 DPI.
			Point dpi = new Point();
			dpi.X = 0;
			dpi.Y = 0;

			var ps = PresentationSource.FromVisual(Application.Current.MainWindow);
			if (ps != null) {
				dpi.X = ps.CompositionTarget.TransformToDevice.M11;
				dpi.Y = ps.CompositionTarget.TransformToDevice.M22;
			}
			return dpi;
		}

		/// <summary>
		/// Grid のカラムと行の値を設定する
		/// </summary>
		/// <param name="elem">位置設定を行うオブジェクト</param>
		/// <param name="column">カラムの位置</param>
		/// <param name="row">行の位置</param>
		public static void SetGridPos(UIElement elem, int column, int row)
		{
			System.Windows.Controls.Grid.SetColumn(elem, column);
			System.Windows.Controls.Grid.SetRow(elem, row);
		}

		/// <summary>
		/// 字幕の確認用ダイアログを表示する
		/// </summary>
		public static void ShowCreditsConfirmDialog()
		{
			// The warning appears only when three things hold together: the simple credits type is
			// CREDITS, a plugin asks for detailed credits, and at least one live, enabled filter
			// would act.
			var credences_type = Data.ConfigManager.Instance.Data.SimpleCredites.Type == Data.SimpleCreditsData.SimpleCreditsType.CREDITS;
			var plugin_flag = Data.PluginManager.Instance.IsShowDetailCredites();
			var filter_flag = false;
			foreach (var filter_data in Data.ConfigManager.Instance.Data.Filters) {
				if (!filter_data.IsAlive) { continue; } // 初期化されていない場合
				if (!filter_data.IsEnabled) { continue; } // 無効時は確認部分に表示しない
				// A plugin filter counts right away, without looking at its values. An auto-chant
				// filter counts only if at least one of its values is enabled.
				if (filter_data.Type == Data.FilterData.FilterType.PLUGIN) {
					// プラグインの場合
					filter_flag = true;
					break;
				} else {
					// 自動詠唱の場合
					foreach (var value_data in filter_data.FilterValueData) {
						if (value_data.IsEnabled) {
							filter_flag = true;
							break;
						}
					}
				}
			}

			if (filter_flag && credences_type && plugin_flag) {
				YukarinetteMessageDialog.Instance.Show(YukarinetteMessageDialogKindType.WARNING,
								"FilterCreditsFlag", "フィルター動作確認",
								"簡易字幕と詳細字幕の両方が有効になっています。\nフィルター機能は詳細字幕のみに反映されるため注意してください。");
			}
		}
	}

	/// <summary>
	/// アルファベット順でソートを行うコンパレータです。
	/// </summary>
	public class AlphabetSort : IComparer<string>
	{
		/// <summary>
		/// アルファベット順でソートを行う比較イベントです。
		/// </summary>
		/// <param name="x">比較するオブジェクト1つ目。</param>
		/// <param name="y">比較するオブジェクト2つ目。</param>
		/// <returns>比較結果。</returns>
		public int Compare(string x, string y)
		{
			// string.CompareTo compares using the current culture, not ordinal code points.
			return x.CompareTo(y);
		}
	}

	/// <summary>
	/// Compares strings as integers, so "9" sorts before "10", the reverse of AlphabetSort.
	/// int.Parse throws FormatException for non-numeric text and OverflowException for values
	/// outside the int range.
	/// </summary>
	public class KeywordSort : IComparer<string>
	{
		/// <summary>
		/// 数値順でソートを行う比較イベントです。
		/// </summary>
		/// <param name="x">比較するオブジェクト1つ目。</param>
		/// <param name="y">比較するオブジェクト2つ目。</param>
		/// <returns>比較結果。</returns>
		public int Compare(string x, string y)
		{
			var n1 = int.Parse(x);
			var n2 = int.Parse(y);
			return n1.CompareTo(n2);
		}
	}
}
