using System;

namespace lanvaria.Service.ControlEvents
{
	/// <summary>The editor a parameter of a control event is edited with.</summary>
	public enum ECEEditorType
	{
		CheckCombo,
		Integer,
		Time,
		Combo
	}

	/// <summary>What fills the editor of a parameter: the operators, the tasks, the comparisons.</summary>
	public enum ECEFillEditorType
	{
		None,
		Operators,
		Tasks,
		CompareType
	}

	/// <summary>
	/// Marks a property of a control event as a parameter the user edits (CEParamPanel): its
	/// caption (a leading '#' is dropped), its editor and what fills the editor.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class CCEPropertyInfoAttribute : Attribute
	{
		public CCEPropertyInfoAttribute(string caption, ECEEditorType editortype, ECEFillEditorType filleditortype)
		{
			Caption = caption;
			EditorType = editortype;
			FillEditorType = filleditortype;
		}

		public CCEPropertyInfoAttribute(string caption, ECEEditorType editortype)
			: this(caption, editortype, ECEFillEditorType.None)
		{
		}

		public string Caption { get; set; }
		public ECEEditorType EditorType { get; set; }
		public ECEFillEditorType FillEditorType { get; set; }
	}
}
