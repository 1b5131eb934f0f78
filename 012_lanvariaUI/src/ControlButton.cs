using System.Drawing;

namespace lanvaria.UI
{
	/// <summary>
	/// The button drawn inside the right edge of an OTextBox: its images per state and its width.
	/// Images may be null; OTextBox then falls back to ButtonUp. Every change is reported through
	/// FieldChange, so the owning box repaints.
	/// </summary>
	public class ControlButton
	{
		public enum EChangedField
		{
			ButtonUp,
			ButtonHover,
			ButtonDown,
			Width
		}

		public delegate void ChangeHandler(object sender, EChangedField field);

		public event ChangeHandler FieldChange;

		private Bitmap m_ButtonUp;
		private Bitmap m_ButtonHover;
		private Bitmap m_ButtonDown;
		private int m_Width;

		public ControlButton()
		{
		}

		public Bitmap ButtonUp
		{
			get { return m_ButtonUp; }
			set { m_ButtonUp = value; Changed(EChangedField.ButtonUp); }
		}

		public Bitmap ButtonHover
		{
			get { return m_ButtonHover; }
			set { m_ButtonHover = value; Changed(EChangedField.ButtonHover); }
		}

		public Bitmap ButtonDown
		{
			get { return m_ButtonDown; }
			set { m_ButtonDown = value; Changed(EChangedField.ButtonDown); }
		}

		public int Width
		{
			get { return m_Width; }
			set { m_Width = value; Changed(EChangedField.Width); }
		}

		private void Changed(EChangedField field)
		{
			if (FieldChange != null)
				FieldChange(this, field);
		}
	}
}
