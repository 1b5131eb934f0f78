/*
 * Declares the contracts around a script redactor. One interface holds the colours, sizes, fonts
 * and default transfer line type used for drawing. Two parent interfaces share the object and line
 * buffers, the buffer offset and the current selection state. One interface serves an inspector,
 * and one gives the main editor's script type and base folder. The delegates carry object clicks,
 * selection changes, property page requests, and script open, save, delete and create events, and
 * EScriptEditorViewMode numbers the editor's views.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using lanvaria;
using lanvaria.Objects;
using lanvaria.Service;
using lanvaria.Service.ScriptLogicSpace;
namespace galriTra.Management.ScriptRedactors {
/// <summary>
/// The members are grouped as colours first, then integer limits and object dimensions, then the
/// two fonts and the default ETransferLineType.
/// </summary>
public interface IRedactorProperties { 
	 Color ColorBack {get; set;}
	 Color ColorObjectBorder  {get; set;}
	 Color ColorLineSign {get; set;}
	 Color ColorLineSignBack  {get; set;}
	 Color ColorTitleFont {get; set;}
	 Color ColorLineSignFont {get; set;}
	 Color ColorSelectedObjectBorder {get; set;}
	 Color ColorSelectionDashedRect {get; set;}
	 Color ColorMovingObjectBorder {get; set;}
	 Color ColorMovingTransferYes {get; set;}
	 Color ColorMovingTransferNo {get; set;}
	 Color ColorLineDefault {get; set;}
	 Color ColorLineTrue {get; set;}
	 Color ColorLineFalse {get; set;}
	 Color ColorLineNormal {get; set;}
	 Color ColorLineMenu {get; set;}
	 Color ColorBackObjGrad1 {get; set;}
	 Color ColorBackObjGrad2  {get; set;}
	 int SchemaMaxWidth  {get; set;}
	 int SchemaMaxHeight {get; set;}
	 int MaxTitleWidth {get; set;}
	 int ObjectSizeX  {get; set;}
	 int ObjectSizeY  {get; set;}
	 Font TitleFont  {get; set;}
	 Font LineSignFont  {get; set;}
	 ETransferLineType DefaultLineType  {get; set;}
}
/// <summary>
/// This interface and IRedactorMDIParent declare the same three buffers, BufferOffset,
/// EnableButtons and SetSelectionObjectActive, so one class can satisfy both with a single set of
/// those members.
/// </summary>
public interface IRedactorChangeParent {
 ERedactorObject GetCurrentElementTypeSelected();
 int GetCurrentObjectTypeSelected();
 int GetCurrentLineType();
 void SetSelectionObjectActive();
 void EnableButtons();
 /// <summary>
 /// The buffers are untyped ArrayLists, so callers must cast their elements.
 /// </summary>
 ArrayList Buffer  {get;}
 ArrayList Buffer2 {get;}
 ArrayList BufferLine {get;}
 CBufferOffset BufferOffset {get;}
 void SetTextProperty(string text);
}
public interface IRedactorForInspector {
	 lanvaria.Service.ScriptLogicSpace.EScriptType CurrentScriptType { get;}
	 ArrayList GetSelectedObjects();
	 CScriptHandle ScriptH { get;}
	 CTransferLine BuildTransferLine(CObject obj1, CObject obj2,ETransferLineSense sense, string title, string propname);
	 void RedrawFullSelf();
	 CObject ClearTransferLinesForMenuObject(CObjectHMenu obj);
 bool Modified {set;get;}
 void SetFocus();
 void ShowPropertiesPage(CObject obj,object propval, InspectorParams attr);
}
 public interface IRedactorMDIParent {
 ArrayList Buffer {get;}
 ArrayList Buffer2 {get;}
 ArrayList BufferLine {get;}
 CBufferOffset BufferOffset {get;}
 void EnableButtons();
 /// <summary>
 /// Here the line type is a read-only property, whereas IRedactorChangeParent exposes it through
 /// GetCurrentLineType.
 /// </summary>
 int LineType {get;}
 void SetSelectionObjectActive();
 int SelectedObjectIndex { get; }
 }
 public interface IScriptEditorMain {
  lanvaria.Service.ScriptLogicSpace.EScriptType CurrentEditedScriptType { get;}
  string ScriptBaseFolder { get;}
 }
 
 /// <summary>
 /// The values run from 0 to 3, sevmList to sevmProperties, so a default-initialised field is
 /// sevmList.
 /// </summary>
 public enum EScriptEditorViewMode {sevmList = 0,sevmEditor = 1,sevmParams = 2, sevmProperties = 3}
 /// <summary>
 /// The parameters match ShowPropertiesPage on IRedactorForInspector, so that method can be
 /// subscribed directly.
 /// </summary>
 public delegate void PropPage_handler(lanvaria.Objects.CObject obj,object propval, InspectorParams attr);
 public delegate void ClickedObject_handler(lanvaria.Objects.CObject obj);
 public delegate void DblClickedObject_handler(lanvaria.Objects.CObject obj);
 public delegate void ChangeSelection_handler(lanvaria.Objects.CObject obj); 
 /// <summary>
 /// It passes the whole selection as an ArrayList, the same type that GetSelectedObjects returns.
 /// </summary>
 public delegate void ChangeSelectionArray_handler(ArrayList selectedobjects); 
public delegate void handler_ChangeBaseDir(string newdir); 
/// <summary>
/// These two handlers return a string, and with several subscribers only the last handler's return
/// value reaches the caller.
/// </summary>
public delegate string handler_SaveLocal();
public delegate string handler_SaveAs(string name);
public delegate void handler_Exit();
public delegate void handler_Locate(lanvaria.Objects.CObject obj);
public delegate void handler_OpenScript(CScriptInfo si);
public delegate void handler_DeleteScript(CScriptInfo si);
 public delegate void handler_SaveServer(string localpath);
 public delegate void handler_CreateScript(lanvaria.Service.ScriptLogicSpace.EScriptType type, string name);
}
