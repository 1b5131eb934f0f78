using System;

namespace galriTra.Controls
{
	public partial class OGrid2
	{
		/// <summary>How a column shows its values: a format string, and the kind of values it is for.</summary>
		public class FormatInfo
		{
			public string FormatString = "";
			public EFormatType FormatType = EFormatType.None;

			public static implicit operator FormatInfo(string format)
			{
				return new FormatInfo() { FormatString = format ?? "" };
			}
		}

		/// <summary>The value an editor leaves in a cell; a handler may replace it, or find it not valid (then the cell keeps its value).</summary>
		public class BaseContainerValidateEditorEventArgs : EventArgs
		{
			public object Value;
			public bool Valid = true;
			public string ErrorText = "";
			public BaseContainerValidateEditorEventArgs(object value) { Value = value; }
		}
		public delegate void BaseContainerValidateEditorEventHandler(object sender, BaseContainerValidateEditorEventArgs e);

		/// <summary>Raised when an editor closes with a value, before the value is written into the cell.</summary>
		public event BaseContainerValidateEditorEventHandler ValidatingEditor;

		/// <summary>Lets the ValidatingEditor handlers check and change the value; false when it is not valid.</summary>
		private bool ValidateEditor(ref object value)
		{
			if (ValidatingEditor == null) return true;
			BaseContainerValidateEditorEventArgs e = new BaseContainerValidateEditorEventArgs(value);
			ValidatingEditor(this, e);
			value = e.Value;
			return e.Valid;
		}
	}
}
