/*
 * Wraps a Microsoft Active Accessibility IAccessible object from oleacc.dll so that the controls
 * of another window can be read and operated. Create gets the accessible object for a window
 * handle. Children then returns each direct child wrapped in a new MSAA, so callers walk a control
 * tree one level at a time. Value, IsEnabled, DefaultAction and SetFocus act on the wrapped object
 * itself, passing child id 0 (VARCHILD_SELF). A native call that fails raises YukarinetteException
 * with the returned code.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Yukarinette;

namespace VoiceroidPlugin.Core
{
	/// <summary>
	/// Microsoft Active Accessibility に関する処理を処理を行います。
	/// </summary>
	public class MSAA
	{
		#region 定数

		/// <summary>
		/// オブジェクトを識別するId
		/// </summary>
		private const uint OBJID_WINDOW = 0x00000000;

		/// <summary>
		/// 自身を取得
		/// </summary>
		private const int VARCHILD_SELF = 0x00000000;

		/// <summary>
		/// IAccessible を GUID に変換
		/// </summary>
		private const string IACCESSIBLE_GUID = "{618736e0-3c3d-11cf-810c-00aa00389b71}";

		/// <summary>
		/// 成功
		/// </summary>
		private const int S_OK = 0;

		/// <summary>
		/// 無効
		/// </summary>
		private const int ACC_STATE_DISABLE = 0x00000001;

		#endregion

		#region フィールド

		/// <summary>
		/// This object is the only state, and every member passes VARCHILD_SELF to it so that calls
		/// target the object itself rather than one of its simple children.
		/// </summary>
		private Accessibility.IAccessible _Accessible;

		#endregion

		#region メソッド

		[DllImport("oleacc.dll")]
		private static extern int AccessibleObjectFromWindow(
			IntPtr hwnd,
			uint dwObjectID,
			ref Guid riid,
			[In] [Out] [MarshalAs(UnmanagedType.IUnknown)] ref object ppvObject);

		[DllImport("oleacc.dll")]
		private static extern int AccessibleChildren(
			Accessibility.IAccessible paccContainer,
			int iChildStart,
			int cChildren,
			[In] [Out] [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] object[] rgvarChildren,
			out int pcObtained);

		#endregion

		#region コンストラクタ

		/// <summary>
		/// インスタンスを初期化します。
		/// </summary>
		/// <param name="accessible"></param>
		private MSAA(Accessibility.IAccessible accessible)
		{
			_Accessible = accessible;
		}

		/// <summary>
		/// インスタンスを初期化します。
		/// </summary>
		/// <param name="hWnd"></param>
		/// <returns></returns>
		public static MSAA Create(int hWnd)
		{
			IntPtr wnd = new IntPtr(hWnd);            
			Guid guid = new Guid(IACCESSIBLE_GUID);
			object accessible = null;

			// The IID passed asks for the IAccessible interface, so the object placed in
			// accessible can be cast to it below.
			int result = AccessibleObjectFromWindow(wnd, OBJID_WINDOW, ref guid, ref accessible);

			if (result != S_OK)
			{
				// Any non-zero result is turned into an exception whose message carries the code.
				throw new YukarinetteException("Windowの認識に失敗しました。(" + result.ToString() + ")");
			}

			return new MSAA((Accessibility.IAccessible)accessible);
		}

		#endregion

		#region プロパティ

		/// <summary>
		/// 値
		/// </summary>
		public string Value
		{
			get
			{
				// Reads and writes the object's own accValue; for a text control this is its text.
				return _Accessible.accValue[VARCHILD_SELF];
			}
			set
			{
				_Accessible.accValue[VARCHILD_SELF] = value;
			}
		}

		/// <summary>
		/// 入力可能な状態
		/// </summary>
		public bool IsEnabled
		{
			// accState is a bit set and only bit 0x1 is tested. For example, a state of 0x41 gives
			// 0x41 & 1 = 1 and reads as disabled, while 0x40 gives 0 and reads as enabled.
			get { return ((int)_Accessible.accState[VARCHILD_SELF] & ACC_STATE_DISABLE) == 0; }
		}

		/// <summary>
		/// 子要素一覧
		/// </summary>
		public List<MSAA> Children
		{
			get
			{
				int cObtained = 0;

				// The array is sized from accChildCount and filled from child index 0. cObtained
				// may be smaller than that size, so only the first cObtained entries are wrapped.
				object[] children = new object[_Accessible.accChildCount];

				int result = AccessibleChildren(_Accessible, VARCHILD_SELF, _Accessible.accChildCount, children, out cObtained);

				if (result != S_OK)
				{
					throw new YukarinetteException("Windowの認識に失敗しました。(" + result.ToString() + ")");
				}

				var ret = new List<MSAA>();

				for (int i = 0; i < cObtained; i++)
				{
					// The cast requires each returned child to be an accessible object; a child
					// reported only as an integer id makes it throw InvalidCastException.
					ret.Add(new MSAA((Accessibility.IAccessible)children[i]));
				}

				return ret;
			}
		}
		#endregion

		#region パブリックメソッド

		/// <summary>
		/// デフォルトのアクションを実行します。
		/// </summary>
		public void DefaultAction()
		{
			// Performs the control's default action, such as pressing a button.
			_Accessible.accDoDefaultAction(VARCHILD_SELF);
		}

		/// <summary>
		/// フォーカスを設定します。
		/// </summary>
		public void SetFocus()
		{
			// SELFLAG_TAKEFOCUS でフォーカスを Select
			_Accessible.accSelect(1, VARCHILD_SELF);
		}
		#endregion
	}
}
