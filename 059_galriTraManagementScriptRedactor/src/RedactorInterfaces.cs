/*
 * Defines the editor's view-mode values, the delegate signatures its parts use for events, and the
 * interfaces through which those parts reach each other. The events cover selection, property
 * pages, clicks and script file actions. IRedactorChangeParent and IRedactorMDIParent both expose
 * the same four buffers plus selection and button refresh calls, so either host can serve copy and
 * paste. IRedactorProperties carries drawing colours, sizes and fonts. IRedactorForInspector lets
 * property forms read the selection, build transfer lines, redraw and mark the script modified.
 */
using System;
using System.Drawing;
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;
using System.Collections;

namespace galriTra.Management.ScriptRedactors
{
	//Типы состояний редактора скриптов
	public enum EScriptEditorViewMode: int
	{
		/// <summary>
		/// Values are fixed integers, so a mode can be stored or compared as an int and keep its
		/// meaning if members are reordered.
		/// </summary>
		sevmList = 0,
		sevmEditor = 1,
		sevmParams = 2,
		sevmProperties = 3
	}

	#region Event

	public delegate void ChangeSelection_handler(CObject obj);
	public delegate void ChangeSelectionArray_handler(ArrayList selectedobjects);
	public delegate void PropPage_handler(CObject obj, object propval, InspectorParams attr);
	public delegate void ClickedObject_handler(CObject obj);
	public delegate void DblClickedObject_handler(CObject obj);
	public delegate void handler_OpenScript(CScriptInfo si);
	public delegate void handler_SaveServer(string localpath);
	/// <summary>
	/// Unlike the other file handlers this returns a string, so a subscriber must hand back a
	/// result, such as the saved path, to the raiser.
	/// </summary>
	public delegate string handler_SaveLocal();
	/// <summary>
	/// Takes the new name and returns a string to the caller, in the same way as the local save
	/// handler.
	/// </summary>
	public delegate string handler_SaveAs(string name);
	public delegate void handler_DeleteScript(CScriptInfo si);
	public delegate void handler_CreateScript(EScriptType type, string name);
	public delegate void handler_ChangeBaseDir(string newdir);
	public delegate void handler_Exit();
	public delegate void handler_Locate(CObject obj);

	#endregion Event

	#region Interface

	public interface IRedactorChangeParent
	{
		ERedactorObject GetCurrentElementTypeSelected();
		int GetCurrentObjectTypeSelected();
		int GetCurrentLineType();
		
		void SetSelectionObjectActive();
		void EnableButtons();

		/// <summary>
		/// Buffer, Buffer2 and BufferLine are untyped ArrayLists, so callers must cast each element
		/// on read.
		/// </summary>
		ArrayList Buffer{get;}
		ArrayList Buffer2{get;}
		ArrayList BufferLine{get;}
		CBufferOffset BufferOffset{get;}

		void SetTextProperty(string text);
	}

	public interface IRedactorProperties
	{
		Color ColorBack{get;set;}
		Color ColorObjectBorder{get;set;}
		Color ColorLineSign{get;set;}
		Color ColorLineSignBack{get;set;}
		Color ColorTitleFont{get;set;}
		Color ColorLineSignFont{get;set;}
		Color ColorSelectedObjectBorder{get;set;}
		Color ColorSelectionDashedRect{get;set;}
		Color ColorMovingObjectBorder{get;set;}
		Color ColorMovingTransferYes{get;set;}
		Color ColorMovingTransferNo{get;set;}
		Color ColorLineDefault{get;set;}
		Color ColorLineTrue{get;set;}
		Color ColorLineFalse{get;set;}
		Color ColorLineNormal{get;set;}
		Color ColorLineMenu{get;set;}
		Color ColorBackObjGrad1{get;set;}
		Color ColorBackObjGrad2{get;set;}

		int SchemaMaxWidth{get;set;}
		int SchemaMaxHeight{get;set;}
		int MaxTitleWidth{get;set;}
		int ObjectSizeX{get;set;}
		int ObjectSizeY{get;set;}

		System.Drawing.Font TitleFont{get;set;}
		System.Drawing.Font LineSignFont{get;set;}

		ETransferLineType DefaultLineType{get;set;}
	}

	public interface IRedactorForInspector
	{
		ArrayList GetSelectedObjects();
		/// <summary>
		/// Joins two objects with a line in the given direction; the title and property name are
		/// passed through unchanged.
		/// </summary>
		CTransferLine BuildTransferLine(CObject obj1, CObject obj2, ETransferLineSense sense, string title, string propname);
		void RedrawFullSelf();
		CObject ClearTransferLinesForMenuObject(CObjectHMenu obj);

		/// <summary>
		/// Inspector forms set this after editing so the host knows the script has unsaved changes.
		/// </summary>
		bool Modified{get;set;}

		EScriptType CurrentScriptType{get;}
		CScriptHandle ScriptH{get;}

		void SetFocus();

		void ShowPropertiesPage(CObject obj, object propval, InspectorParams attr);
	}

	public interface IRedactorMDIParent
	{
		int LineType{get;}
		int SelectedObjectIndex{get;}

		ArrayList Buffer{get;}
		ArrayList Buffer2{get;}
		ArrayList BufferLine{get;}
		CBufferOffset BufferOffset{get;}

		void SetSelectionObjectActive();
		void EnableButtons();

	}

	/// <summary>
	/// Gives dialogs the script root folder and the type of the script being edited without a
	/// reference to the full editor.
	/// </summary>
	public interface IScriptEditorMain
	{
		string ScriptBaseFolder{get;}
		EScriptType CurrentEditedScriptType{get;}
	}

	#endregion Interface
}
