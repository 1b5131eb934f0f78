using System.Drawing;

namespace galriTra.Controls
{
	public partial class lanvariaComboBox2
	{
		/// <summary>The size of the combo's text box (the script editor's dialogs set it as the combo's size).</summary>
		public Size lanvariaTextBoxSize
		{
			get { return Size; }
			set { Size = value; }
		}
	}
}
