/*
 * COM interface for a crossbar that connects output pins to input pins, each addressed by index
 * within the counts from get_PinCounts; every call returns its HRESULT as an int.
 */
using System;
using System.Runtime.InteropServices;

namespace DShowNET
{
    [ComImport, Guid("C6E13380-30AC-11d0-A18C-00A0C9118956"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    ComVisible(true)]
    public interface IAMCrossbar
	{
		[PreserveSig]
		int get_PinCounts(
			out int OutputPinCount,
			out int InputPinCount);

		[PreserveSig]
		int CanRoute(
			[In] int OutputPinIndex,
			[In] int InputPinIndex);

		[PreserveSig]
		int Route(
			[In] int OutputPinIndex,
			[In] int InputPinIndex);

		[PreserveSig]
		int get_IsRoutedTo(
			[In] int OutputPinIndex, 
			out int InputPinIndex);

		/// <summary>
		/// The bool flag chooses between input and output pins and is marshaled as a Win32 BOOL.
		/// </summary>
		[PreserveSig]
		int get_CrossbarPinInfo(
			[In, MarshalAs(UnmanagedType.Bool)] bool IsInputPin, 
			[In] int PinIndex, 
			out int PinIndexRelated, 
			out PhysicalConnectorType PhysicalType);
	}
}
