/*
 * Declares the part of the word processor's COM automation model that WordConverter uses, marked
 * with TypeIdentifier so the runtime treats each type as equivalent to the same-GUID type from a
 * full interop assembly. Constructing Application goes through its CoClass, ApplicationClass,
 * whose GUID starts the program. From the application, Documents.Open yields a Document whose
 * PageSetup is read; PrintOut is then issued on the application, Close ends each document and Quit
 * ends the program. Every optional argument is a ref object marshalled as a VARIANT, and the enums
 * supply the boxed values placed in those arguments.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;
using System.Reflection;

namespace Microsoft.Office.Interop.Word
{
	// Hidden: true.
	[ TypeIdentifier( "00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.WdOriginalFormat" ) ]
	public enum WdOriginalFormat
	{
		/// <summary>
		/// WordConverter boxes 0 as the OriginalFormat argument of both Close and Quit.
		/// </summary>
		wdWordDocument = 0,
		wdOriginalDocumentFormat = 1,
		wdPromptUser = 2
	}
	// Hidden: true.
	[ TypeIdentifier( "00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.WdPaperSize" ) ]
	public enum WdPaperSize
	{
		/// <summary>
		/// The numbers must match the type library's values exactly, since PaperSize hands back the
		/// raw integer. WordConverter logs it through string concatenation, so 7 prints as
		/// wdPaperA4 and a value absent from this list prints as its bare number.
		/// </summary>
		wdPaper10x14 = 0,
		wdPaper11x17 = 1,
		wdPaperLetter = 2,
		wdPaperLetterSmall = 3,
		wdPaperLegal = 4,
		wdPaperExecutive = 5,
		wdPaperA3 = 6,
		wdPaperA4 = 7,
		wdPaperA4Small = 8,
		wdPaperA5 = 9,
		wdPaperB4 = 10,
		wdPaperB5 = 11,
		wdPaperCSheet = 12,
		wdPaperDSheet = 13,
		wdPaperESheet = 14,
		wdPaperFanfoldLegalGerman = 15,
		wdPaperFanfoldStdGerman = 16,
		wdPaperFanfoldUS = 17,
		wdPaperFolio = 18,
		wdPaperLedger = 19,
		wdPaperNote = 20,
		wdPaperQuarto = 21,
		wdPaperStatement = 22,
		wdPaperTabloid = 23,
		wdPaperEnvelope9 = 24,
		wdPaperEnvelope10 = 25,
		wdPaperEnvelope11 = 26,
		wdPaperEnvelope12 = 27,
		wdPaperEnvelope14 = 28,
		wdPaperEnvelopeB4 = 29,
		wdPaperEnvelopeB5 = 30,
		wdPaperEnvelopeB6 = 31,
		wdPaperEnvelopeC3 = 32,
		wdPaperEnvelopeC4 = 33,
		wdPaperEnvelopeC5 = 34,
		wdPaperEnvelopeC6 = 35,
		wdPaperEnvelopeC65 = 36,
		wdPaperEnvelopeDL = 37,
		wdPaperEnvelopeItaly = 38,
		wdPaperEnvelopeMonarch = 39,
		wdPaperEnvelopePersonal = 40,
		wdPaperCustom = 41
	}
	// Hidden: true.
	[ TypeIdentifier( "00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.WdSaveOptions" ) ]
	public enum WdSaveOptions
	{
		/// <summary>
		/// WordConverter passes 0 boxed in an object so that Close and Quit discard edits instead
		/// of saving them or showing a prompt; the two negative values are the other choices.
		/// </summary>
		wdDoNotSaveChanges = 0,
		wdSaveChanges = -1,
		wdPromptToSaveChanges = -2
	}
	/// <summary>
	/// <para>MSDN: A collection of all the Document objects that are currently open.</para>
	/// <para>Hidden: true.</para>
	/// </summary>
	[ ComImport ]
	[ DefaultMember( "Item" ) ]
	[ Guid( "0002096C-0000-0000-C000-000000000046" ) ]
	[ TypeIdentifier ]
	public interface Documents : System.Collections.IEnumerable
	{
		/// <summary>
		/// Every parameter is by ref, so FileName must sit in an object variable that holds the
		/// path string. C# lets COM calls pass Type.Missing without ref for the fifteen others,
		/// which leaves those arguments omitted.
		/// </summary>
		[ DispId( 19 ) ]
		[ return: MarshalAs( UnmanagedType.Interface ) ]
		Microsoft.Office.Interop.Word.Document Open( [ MarshalAs( UnmanagedType.Struct ), In ] ref object FileName, [ Optional, MarshalAs( UnmanagedType.Struct ), In ] ref object ConfirmConversions, [ Optional, MarshalAs( UnmanagedType.Struct ), In ] ref object ReadOnly, [ Optional, MarshalAs( UnmanagedType.Struct ), In ] ref object AddToRecentFiles, [ Optional, MarshalAs( UnmanagedType.Struct ), In ] ref object PasswordDocument, [ Optional, MarshalAs( UnmanagedType.Struct ), In ] ref object PasswordTemplate, [ Optional, MarshalAs( UnmanagedType.Struct ), In ] ref object Revert, [ Optional, MarshalAs( UnmanagedType.Struct ), In ] ref object WritePasswordDocument, [ Optional, MarshalAs( UnmanagedType.Struct ), In ] ref object WritePasswordTemplate, [ Optional, MarshalAs( UnmanagedType.Struct ), In ] ref object Format, [ Optional, MarshalAs( UnmanagedType.Struct ), In ] ref object Encoding, [ Optional, MarshalAs( UnmanagedType.Struct ), In ] ref object Visible, [ Optional, MarshalAs( UnmanagedType.Struct ), In ] ref object OpenAndRepair, [ Optional, MarshalAs( UnmanagedType.Struct ), In ] ref object DocumentDirection, [ Optional, MarshalAs( UnmanagedType.Struct ), In ] ref object NoEncodingDialog, [ Optional, MarshalAs( UnmanagedType.Struct ), In ] ref object XMLTransform );
	}
	/// <summary>
	/// <para>MSDN: Contains formatting settings that apply to a section of a document.</para>
	/// <para>Hidden: true.</para>
	/// </summary>
	[ ComImport ]
	[ Guid( "00020971-0000-0000-C000-000000000046" ) ]
	[ TypeIdentifier ]
	public interface PageSetup
	{
		/// <summary>
		/// WordConverter reads this only to log the opened document's paper size; the setter uses
		/// the same dispatch id 120 as the getter, as property accessors do.
		/// </summary>
		Microsoft.Office.Interop.Word.WdPaperSize PaperSize
		{
			[ DispId( 120 ) ]
			get;
			[ DispId( 120 ) ]
			[ param: In ]
			set;
		}
	}
}

namespace Microsoft.Office.Interop.Word
{
	/// <summary>
	/// <para>MSDN: Represents the Microsoft Word application.</para>
	/// <para>Hidden: true.</para>
	/// </summary>
	[ ComImport ]
	[ DefaultMember( "Name" ) ]
	[ Guid( "00020970-0000-0000-C000-000000000046" ) ]
	[ TypeIdentifier ]
	public interface _Application
	{
		/// <summary>
		/// Each access returns the collection of open documents; calling Open on it is the only way
		/// these declarations obtain a Document.
		/// </summary>
		Microsoft.Office.Interop.Word.Documents Documents
		{
			[ DispId( 6 ) ]
			[ return: MarshalAs( UnmanagedType.Interface ) ]
			get;
		}
		/// <summary>
		/// WordConverter sets this to false immediately after creating the application so the
		/// program runs without a window.
		/// </summary>
		bool Visible
		{
			[ DispId( 23 ) ]
			get;
			[ DispId( 23 ) ]
			[ param: In ]
			set;
		}
		/// <summary>
		/// All three arguments are boxed by the caller. WordConverter passes do-not-save (0),
		/// word-document format (0) and false for routing, then drops its reference so that a later
		/// Init creates a fresh instance.
		/// </summary>
		[ DispId( 1105 ) ]
		void Quit( [ Optional, MarshalAs( UnmanagedType.Struct ), In ] ref object SaveChanges, [ Optional, MarshalAs( UnmanagedType.Struct ), In ] ref object OriginalFormat, [ Optional, MarshalAs( UnmanagedType.Struct ), In ] ref object RouteDocument );
		/// <summary>
		/// Arguments bind by position across all nineteen slots, so a shifted argument takes on
		/// another parameter's meaning. WordConverter fills the first four (Background 0, Append 0,
		/// Range 0, OutputFileName the target path) and omits the rest.
		/// </summary>
		[ DispId( 448 ) ]
		void PrintOut( [ Optional, MarshalAs( UnmanagedType.Struct ), In ] ref object Background, [ Optional, MarshalAs( UnmanagedType.Struct ), In ] ref object Append, [ Optional, MarshalAs( UnmanagedType.Struct ), In ] ref object Range, [ Optional, MarshalAs( UnmanagedType.Struct ), In ] ref object OutputFileName, [ Optional, MarshalAs( UnmanagedType.Struct ), In ] ref object From, [ Optional, MarshalAs( UnmanagedType.Struct ), In ] ref object To, [ Optional, MarshalAs( UnmanagedType.Struct ), In ] ref object Item, [ Optional, MarshalAs( UnmanagedType.Struct ), In ] ref object Copies, [ Optional, MarshalAs( UnmanagedType.Struct ), In ] ref object Pages, [ Optional, MarshalAs( UnmanagedType.Struct ), In ] ref object PageType, [ Optional, MarshalAs( UnmanagedType.Struct ), In ] ref object PrintToFile, [ Optional, MarshalAs( UnmanagedType.Struct ), In ] ref object Collate, [ Optional, MarshalAs( UnmanagedType.Struct ), In ] ref object FileName, [ Optional, MarshalAs( UnmanagedType.Struct ), In ] ref object ActivePrinterMacGX, [ Optional, MarshalAs( UnmanagedType.Struct ), In ] ref object ManualDuplexPrint, [ Optional, MarshalAs( UnmanagedType.Struct ), In ] ref object PrintZoomColumn, [ Optional, MarshalAs( UnmanagedType.Struct ), In ] ref object PrintZoomRow, [ Optional, MarshalAs( UnmanagedType.Struct ), In ] ref object PrintZoomPaperWidth, [ Optional, MarshalAs( UnmanagedType.Struct ), In ] ref object PrintZoomPaperHeight );
	}
	/// <summary>
	/// <para>Represents a single Microsoft Word document.</para>
	/// <para>Hidden: true.</para>
	/// </summary>
	[ ComImport ]
	[ DefaultMember( "Name" ) ]
	[ Guid( "0002096B-0000-0000-C000-000000000046" ) ]
	[ TypeIdentifier ]
	public interface _Document
	{
		Microsoft.Office.Interop.Word.PageSetup PageSetup
		{
			[ return: MarshalAs( UnmanagedType.Interface ) ]
			[ DispId( 1101 ) ]
			get;
			[ param: MarshalAs( UnmanagedType.Interface ) ]
			[ param: In ]
			[ DispId( 1101 ) ]
			set;
		}
		/// <summary>
		/// Shares dispatch id 1105 with Quit but sits on a different interface, so the two do not
		/// clash. WordConverter calls it once PrintOut has returned, with the same three boxed
		/// values it later gives Quit.
		/// </summary>
		[ DispId( 1105 ) ]
		void Close( [ Optional, MarshalAs( UnmanagedType.Struct ), In ] ref object SaveChanges, [ Optional, MarshalAs( UnmanagedType.Struct ), In ] ref object OriginalFormat, [ Optional, MarshalAs( UnmanagedType.Struct ), In ] ref object RouteDocument );
	}
	/// <summary>
	/// <para>The word processor application; created through its coclass.</para>
	/// </summary>
	[ ComImport ]
	[ Guid( "00020970-0000-0000-C000-000000000046" ) ]
	[ CoClass( typeof( ApplicationClass ) ) ]
	public interface Application : _Application
	{
	}
	/// <summary>
	/// The word processor's coclass, ProgId "Word.Application"; creating it starts the program.
	/// </summary>
	[ ComImport ]
	[ Guid( "000209FF-0000-0000-C000-000000000046" ) ]
	[ ClassInterface( ClassInterfaceType.None ) ]
	public class ApplicationClass
	{
	}
	/// <summary>
	/// <para>Represents a single Microsoft Word document.</para>
	/// </summary>
	[ ComImport ]
	[ Guid( "0002096B-0000-0000-C000-000000000046" ) ]
	[ TypeIdentifier ]
	public interface Document : _Document
	{
	}
}
