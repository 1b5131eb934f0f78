using System;
using System.Security;
using System.Runtime.InteropServices;
using System.Reflection;

namespace Microsoft.Office.Interop.Excel
{
	/// <summary>
	/// <para>Outer interface indicating all workbooks currently open in the application.</para>
	/// <para>remarks: Use the Workbooks collection to access individual Workbook objects.</para>
	/// </summary>
	[ ComImport ]
	[ Guid( "000208DB-0000-0000-C000-000000000046" ) ]
	[ DefaultMember( "_Default" ) ]
	[ TypeIdentifier ]
	public interface Workbooks : System.Collections.IEnumerable
	{
		/// <summary>
		/// Late-bound workbook open; only Filename is required, and each optional argument left out
		/// keeps the application's default.
		/// </summary>
		[ DispId( 1923 ), LCIDConversion( 15 ) ]
		[ return: MarshalAs( UnmanagedType.Interface ) ]
		Workbook Open( [ In, MarshalAs( UnmanagedType.BStr ) ] string Filename, [ Optional, In, MarshalAs( UnmanagedType.Struct ) ] object UpdateLinks, [ Optional, In, MarshalAs( UnmanagedType.Struct ) ] object ReadOnly, [ Optional, In, MarshalAs( UnmanagedType.Struct ) ] object Format, [ Optional, In, MarshalAs( UnmanagedType.Struct ) ] object Password, [ Optional, In, MarshalAs( UnmanagedType.Struct ) ] object WriteResPassword, [ Optional, In, MarshalAs( UnmanagedType.Struct ) ] object IgnoreReadOnlyRecommended, [ Optional, In, MarshalAs( UnmanagedType.Struct ) ] object Origin, [ Optional, In, MarshalAs( UnmanagedType.Struct ) ] object Delimiter, [ Optional, In, MarshalAs( UnmanagedType.Struct ) ] object Editable, [ Optional, In, MarshalAs( UnmanagedType.Struct ) ] object Notify, [ Optional, In, MarshalAs( UnmanagedType.Struct ) ] object Converter, [ Optional, In, MarshalAs( UnmanagedType.Struct ) ] object AddToMru, [ Optional, In, MarshalAs( UnmanagedType.Struct ) ] object Local, [ Optional, In, MarshalAs( UnmanagedType.Struct ) ] object CorruptLoad );
	}

	/// <summary>
	/// <para>MSDN: The interface over the Application object.</para>
	/// <para>Hidden: true.</para>
	/// </summary>
	[ ComImport ]
	[ Guid( "000208D5-0000-0000-C000-000000000046" ) ]
	[ DefaultMember( "_Default" ) ]
	[ TypeIdentifier ]
	public interface _Application
	{
		/// <summary>
		/// Declares just the members this program uses; as a type-equivalent interface, the DispIds
		/// must match the installed type library.
		/// </summary>
		Microsoft.Office.Interop.Excel.Workbooks Workbooks
		{
			[ DispId( 572 ) ]
			[ return: MarshalAs( UnmanagedType.Interface ) ]
			get;
		}
		/// <summary>
		/// Quit takes no arguments here, unlike the word processor's Quit, so unsaved workbooks may
		/// cause a prompt.
		/// </summary>
		[ DispId( 302 ) ]
		void Quit();
		/// <summary>
		/// Setting false keeps the spreadsheet application hidden during automation.
		/// </summary>
		bool Visible
		{
			[ DispId( 558 ), LCIDConversion( 0 ) ]
			get;
			[ DispId( 558 ), LCIDConversion( 0 ) ]
			[ param: In ]
			set;
		}
	}

	/// <summary>
	/// <para>Outer interface indicating the open workbook object in the application.</para>
	/// <para>remarks: A workbook is a collection of worksheets and chart sheets; a macro sheet or DialogSheet object can also be considered a workbook.</para>
	/// </summary>
	[ ComImport ]
	[ Guid( "000208DA-0000-0000-C000-000000000046" ) ]
	[ TypeIdentifier ]
	public interface _Workbook
	{
		/// <summary>
		/// All three arguments are optional; omitting SaveChanges leaves saving to the
		/// application's default behaviour.
		/// </summary>
		[ DispId( 277 ), LCIDConversion( 3 ) ]
		void Close( [ Optional, In, MarshalAs( UnmanagedType.Struct ) ] object SaveChanges, [ Optional, In, MarshalAs( UnmanagedType.Struct ) ] object Filename, [ Optional, In, MarshalAs( UnmanagedType.Struct ) ] object RouteWorkbook );
		/// <summary>
		/// Prints the workbook; PrToFileName gives the output file when PrintToFile is true.
		/// </summary>
		[ DispId( 1772 ), LCIDConversion( 8 ) ]
		void PrintOut( [ Optional, In, MarshalAs( UnmanagedType.Struct ) ] object From, [ Optional, In, MarshalAs( UnmanagedType.Struct ) ] object To, [ Optional, In, MarshalAs( UnmanagedType.Struct ) ] object Copies, [ Optional, In, MarshalAs( UnmanagedType.Struct ) ] object Preview, [ Optional, In, MarshalAs( UnmanagedType.Struct ) ] object ActivePrinter, [ Optional, In, MarshalAs( UnmanagedType.Struct ) ] object PrintToFile, [ Optional, In, MarshalAs( UnmanagedType.Struct ) ] object Collate, [ Optional, In, MarshalAs( UnmanagedType.Struct ) ] object PrToFileName );
	}

	/// <summary>
	/// <para>The spreadsheet application; created through its coclass.</para>
	/// </summary>
	[ ComImport ]
	[ Guid( "000208D5-0000-0000-C000-000000000046" ) ]
	[ CoClass( typeof( ApplicationClass ) ) ]
	public interface Application : _Application
	{
	}
	/// <summary>
	/// The spreadsheet application's coclass, ProgId "Excel.Application".
	/// </summary>
	[ ComImport ]
	[ Guid( "00024500-0000-0000-C000-000000000046" ) ]
	[ ClassInterface( ClassInterfaceType.None ) ]
	public class ApplicationClass
	{
	}
	/// <summary>
	/// <para>Represents one open workbook.</para>
	/// </summary>
	[ ComImport ]
	[ Guid( "000208DA-0000-0000-C000-000000000046" ) ]
	[ TypeIdentifier ]
	public interface Workbook : _Workbook
	{
	}
}
