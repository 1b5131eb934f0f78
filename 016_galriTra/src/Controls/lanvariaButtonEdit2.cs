using System;
using System.Drawing;
using lanvaria.UI;

namespace galriTra.Controls
{
	/// <summary>
	/// A text box with a "..." button at its right; pressing it raises ButtonPressed (and
	/// Properties.ButtonPressed), where the owner opens its picker.
	/// </summary>
	public partial class lanvariaButtonEdit2 : lanvariaTextEdit2
	{
		public event ButtonPressedEventHandler ButtonPressed;

		public lanvariaButtonEdit2()
		{
			Bitmap bmp = new Bitmap(16, 16);
			using (Graphics g = Graphics.FromImage(bmp))
			using (SolidBrush b = new SolidBrush(Color.DimGray))
				for (int i = 0; i < 3; i++) g.FillRectangle(b, 3 + i * 4, 10, 2, 2);
			ButtonRight = new ControlButton();
			ButtonRight.ButtonUp = bmp;
			ButtonRight.Width = 18;
			ButtonRightClick += delegate { PerformButtonPress(); };
		}

		/// <summary>Raises ButtonPressed as a press of the button does.</summary>
		public void PerformButtonPress()
		{
			if (!Enabled) return;
			if (ButtonPressed != null) ButtonPressed(this, new ButtonPressedEventArgs(null));
			Properties.DoButtonPressed();
		}
	}
}
