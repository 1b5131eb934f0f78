using System;

namespace galriTra.Controls
{
	/// <summary>A value an editor is to take: a handler may put another in its place (Handled).</summary>
	public class ConvertEditValueEventArgs : EventArgs
	{
		public ConvertEditValueEventArgs(object value)
		{
			Value = value;
		}

		public object Value { get; set; }
		public bool Handled { get; set; }
	}

	public delegate void ConvertEditValueEventHandler(object sender, ConvertEditValueEventArgs e);

	public partial class lanvariaButtonEdit2
	{
		/// <summary>
		/// Raised when the editor's value is written or its text is typed: the handler may turn
		/// the text into the value the editor keeps (an argument of a script, for instance).
		/// </summary>
		public event ConvertEditValueEventHandler ParseEditValue;

		protected override void OnTextChanged(EventArgs e)
		{
			if (ParseEditValue != null)
			{
				// A written value shows as its text: the value itself is handed on; typed text is handed on as text.
				object v = (m_EditValue != null && m_EditValue.ToString() == Text) ? m_EditValue : Text;
				ConvertEditValueEventArgs ce = new ConvertEditValueEventArgs(v);
				ParseEditValue(this, ce);
				if (ce.Handled) m_EditValue = ce.Value;
			}
			base.OnTextChanged(e);
		}
	}
}
