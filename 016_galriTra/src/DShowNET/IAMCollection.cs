using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DShowNET
{
	/// <summary>
	/// As a dual interface, its slots follow the seven of IUnknown and IDispatch, so method order
	/// must not change.
	/// </summary>
	[ComImport,
    ComVisible(true),
    Guid("56a868b9-0ad4-11ce-b03a-0020af0ba770"),
    InterfaceType(ComInterfaceType.InterfaceIsDual)
	]
	public interface IAMCollection
	{
		/// <summary>
		/// PreserveSig returns the HRESULT as an int instead of throwing; check for 0.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int get_Count( // this is a method but it also has the name of a property
			out int plCount);
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int Item(
			int lItem,
			[MarshalAs(UnmanagedType.IUnknown)]
			out object ppUnk);
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int get_NewEnum( // this is a method but it also has the name of a property
			[MarshalAs(UnmanagedType.IUnknown)]
			out object ppUnk);
	}
}
