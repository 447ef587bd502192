/*
 * Declares a COM interop view of the accessibility interface with this GUID, so managed code can
 * read and drive another program's UI elements through calls bound to fixed dispatch IDs.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Accessibility
{
	[Guid("618736E0-3C3D-11CF-810C-00AA00389B71")]
	[ComImport]
	[TypeIdentifier]
	public interface IAccessible
	{
		[DispId(-5001)]
		int accChildCount
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(-5001)]
			get;
		}
		[DispId(-5004)]
		[IndexerName("accValue")]
		string this[[In] [MarshalAs(UnmanagedType.Struct)] [Optional] object varChild]
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(-5004)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(-5004)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// Declared as a plain method marked SpecialName rather than as a property, so callers pass
		/// the child argument to get_accState directly.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Struct)]
		[SpecialName]
		[DispId(-5007)]
		object get_accState([In] [MarshalAs(UnmanagedType.Struct)] [Optional] object varChild);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(-5014)]
		void accSelect([In] int flagsSelect, [In] [MarshalAs(UnmanagedType.Struct)] [Optional] object varChild);
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(-5018)]
		void accDoDefaultAction([In] [MarshalAs(UnmanagedType.Struct)] [Optional] object varChild);
	}
}
