using System;
using System.Drawing;
using System.Windows.Forms;

namespace galriTra.Controls
{
	/// <summary>
	/// The borderless base form of the client: no system frame, the client font and icon, and a
	/// caption set through SetCaption (shown in the task bar, and drawn by the form's own header).
	/// </summary>
	public class lanvariaForm : Form
	{
		public lanvariaForm()
		{
			FormBorderStyle = FormBorderStyle.None;
			StartPosition = FormStartPosition.CenterScreen;
			BackColor = Color.White;
			Font = CGraphic.GetFont(CGraphic.DefaultFontSize);
		}

		/// <summary>The caption of the window.</summary>
		public void SetCaption(string caption)
		{
			Text = caption;
		}
	}
}
