/*
 * A text box that shows its text as a row of one repeated character and puts a toggle button on
 * its right edge to reveal or hide the text. The constructor decodes two embedded images once for
 * all instances. It renders each image into 20x20 up, hover and pressed cells for two
 * ControlButton objects. UpdateButton then puts the button that matches PassVisible into
 * ButtonRight. Clicking that button flips PassVisible, which swaps the button, updates the copy
 * permission and repaints. Copying reaches the base class only while the text is visible.
 */
using System;
using System.Drawing;
using System.IO;

namespace lanvaria.UI
{
	/// <summary>
	/// Summary description for OPassBox.
	/// </summary>
	public class OPassBox : OTextBox
	{
		#region Init

		/// <summary>
		/// Encoded image bytes for the icon on ButtonHidePass, the button shown while the password
		/// is visible. They are decoded once into bmpHide.
		/// </summary>
		private static byte[] buffHide = {
137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82, 0, 0, 0, 14, 0, 0, 0, 10, 8, 6, 0, 0, 0, 132, 217, 111, 199, 0, 0, 0, 1, 115, 82, 71, 66, 0, 174, 206, 28, 233, 0, 0, 0, 4, 103, 65, 77, 65, 0, 0, 177, 143, 11, 252, 97, 5, 0, 0, 0, 32, 99, 72, 82, 77, 0, 0, 122, 38, 0, 0, 128, 132, 0, 0, 250, 0, 0, 0, 128, 232, 0, 0, 117, 48, 0, 0, 234, 96, 0, 0, 58, 152, 0, 0, 23, 112, 156, 186, 81, 60, 0, 0, 0, 234, 73, 68, 65, 84, 40, 83, 117, 209, 77, 75, 66, 65, 20, 128, 225, 43, 164, 144, 149, 40, 22, 149, 21, 153, 97, 246, 233, 7, 109, 34, 90, 181, 141, 66, 104, 235, 194, 77, 8, 133, 59, 55, 130, 255, 32, 251, 187, 185, 212, 247, 149, 35, 136, 217, 129, 135, 185, 119, 238, 156, 153, 115, 230, 166, 146, 191, 177, 197, 212, 102, 152, 50, 254, 98, 18, 214, 44, 79, 146, 29, 102, 207, 81, 193, 49, 14, 112, 136, 147, 152, 59, 99, 220, 199, 253, 114, 118, 154, 151, 44, 114, 168, 162, 142, 219, 224, 243, 5, 158, 48, 192, 215, 234, 177, 158, 116, 137, 2, 246, 208, 68, 3, 215, 232, 98, 132, 246, 106, 146, 167, 88, 134, 177, 139, 7, 156, 98, 136, 31, 188, 99, 59, 54, 172, 45, 146, 237, 227, 40, 94, 44, 217, 62, 63, 240, 29, 58, 140, 110, 236, 55, 195, 3, 230, 235, 221, 201, 18, 13, 55, 233, 97, 12, 123, 121, 69, 27, 101, 108, 196, 26, 251, 245, 46, 230, 97, 95, 38, 88, 218, 11, 30, 35, 233, 141, 177, 5, 47, 46, 131, 27, 20, 23, 73, 142, 125, 124, 226, 25, 87, 40, 193, 114, 228, 179, 21, 221, 193, 234, 254, 141, 60, 95, 188, 97, 127, 131, 236, 217, 138, 82, 203, 25, 51, 12, 105, 22, 126, 198, 197, 33, 202, 0, 0, 0, 0, 73, 69, 78, 68, 174, 66, 96, 130, 
		};

		/// <summary>
		/// Encoded image bytes for the icon on ButtonShowPass, the button shown while the text is
		/// masked. They are decoded once into bmpShow.
		/// </summary>
		private static byte[] buffShow = {
137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82, 0, 0, 0, 14, 0, 0, 0, 10, 8, 6, 0, 0, 0, 132, 217, 111, 199, 0, 0, 0, 1, 115, 82, 71, 66, 0, 174, 206, 28, 233, 0, 0, 0, 4, 103, 65, 77, 65, 0, 0, 177, 143, 11, 252, 97, 5, 0, 0, 0, 32, 99, 72, 82, 77, 0, 0, 122, 38, 0, 0, 128, 132, 0, 0, 250, 0, 0, 0, 128, 232, 0, 0, 117, 48, 0, 0, 234, 96, 0, 0, 58, 152, 0, 0, 23, 112, 156, 186, 81, 60, 0, 0, 0, 250, 73, 68, 65, 84, 40, 83, 93, 209, 93, 74, 66, 81, 20, 134, 97, 237, 70, 41, 68, 66, 12, 9, 133, 160, 188, 80, 81, 10, 52, 45, 177, 155, 64, 51, 41, 212, 82, 4, 201, 31, 40, 112, 8, 14, 195, 11, 103, 96, 26, 226, 133, 243, 18, 106, 10, 249, 126, 178, 78, 228, 217, 240, 176, 246, 223, 58, 103, 175, 189, 189, 158, 253, 230, 101, 24, 54, 199, 196, 95, 124, 99, 131, 31, 215, 222, 191, 97, 148, 94, 13, 15, 40, 34, 139, 107, 220, 161, 138, 178, 125, 112, 47, 255, 200, 38, 99, 196, 103, 12, 209, 195, 155, 245, 235, 196, 115, 156, 192, 231, 254, 115, 133, 137, 22, 226, 72, 227, 3, 239, 200, 224, 2, 47, 120, 116, 39, 61, 49, 113, 101, 147, 73, 226, 24, 5, 172, 49, 69, 202, 214, 244, 193, 38, 116, 23, 158, 28, 110, 108, 225, 144, 168, 26, 23, 152, 96, 134, 21, 116, 124, 173, 169, 93, 226, 86, 157, 8, 94, 109, 82, 231, 47, 225, 11, 115, 75, 92, 18, 239, 225, 183, 61, 13, 162, 46, 114, 215, 84, 184, 46, 35, 136, 16, 84, 219, 167, 37, 143, 136, 122, 162, 0, 186, 72, 56, 73, 78, 212, 141, 245, 209, 129, 234, 19, 149, 144, 71, 27, 3, 156, 186, 147, 156, 177, 138, 62, 131, 222, 77, 27, 245, 44, 122, 91, 157, 232, 224, 127, 210, 22, 147, 199, 30, 56, 183, 19, 165, 231, 0, 0, 0, 0, 73, 69, 78, 68, 174, 66, 96, 130, 
		};

		/// <summary>
		/// These are static, so the first constructor call decodes them and every later instance
		/// reuses them; the null checks below make the decoding happen only once.
		/// </summary>
		private static Bitmap bmpHide = null;
		private static Bitmap bmpShow = null;
		#endregion

		/// <summary>
		/// Create password box
		/// </summary>
		public OPassBox()
		{
			// This runs first so that, because m_PassVisible starts false, copying in the base
			// class is turned off from the very start.
			SetBaseAllowCopy();

			//init buttons
			if (bmpHide == null)
			{
				MemoryStream stream = new MemoryStream(buffHide);
				bmpHide = System.Drawing.Image.FromStream(stream) as System.Drawing.Bitmap;
				stream.Close();
			}

			if (bmpShow == null)
			{
				MemoryStream stream = new MemoryStream(buffShow);
				bmpShow = System.Drawing.Image.FromStream(stream) as System.Drawing.Bitmap;
				stream.Close();
			}

			// Disposes the bitmaps of whatever right button is already in place, because
			// UpdateButton at the end of the constructor replaces ButtonRight.
			if( this.ButtonRight != null )
			{
				if (this.ButtonRight.ButtonUp != null)
				{
					this.ButtonRight.ButtonUp.Dispose();
				}

				if (this.ButtonRight.ButtonDown != null)
				{
					this.ButtonRight.ButtonDown.Dispose();
				}
				if (this.ButtonRight.ButtonHover != null)
				{
					this.ButtonRight.ButtonHover.Dispose();
				}
			}

			// Each setter calls UpdateButton. With m_PassVisible still false, ButtonRight becomes
			// the new, still empty, show button.
			this.ButtonShowPass = new ControlButton();
			this.ButtonHidePass = new ControlButton();
			
			System.Drawing.Graphics g;
			System.Drawing.Bitmap bmp;

			bmp = bmpShow;
			// Each state gets its own 20x20 cell with the icon centred in it. For example, an icon
			// 12 pixels wide is drawn at x = (20-12)/2 = 4.
			System.Drawing.Bitmap cell = new Bitmap(20,20);

			g = System.Drawing.Graphics.FromImage(cell);
			g.DrawImage(bmp,(cell.Width-bmp.Width)/2, (cell.Height-bmp.Height)/2, bmp.Width, bmp.Height);
			g.Dispose();
			this.ButtonShowPass.ButtonUp = cell;
			//-------------------
			bmp = bmpShow;
			cell = new Bitmap(20,20);

			g = System.Drawing.Graphics.FromImage(cell);
			// Drawing the icon twice at the same spot blends its semi-transparent pixels again, so
			// the hover state looks more solid than the up state.
			g.DrawImage(bmp,(cell.Width-bmp.Width)/2, (cell.Height-bmp.Height)/2, bmp.Width, bmp.Height);
			g.DrawImage(bmp,(cell.Width-bmp.Width)/2, (cell.Height-bmp.Height)/2, bmp.Width, bmp.Height);
			g.Dispose();
			this.ButtonShowPass.ButtonHover = cell;
			//-------------------
			bmp = bmpShow;
			cell = new Bitmap(20,20);

			g = System.Drawing.Graphics.FromImage(cell);
			// The pressed state uses the same double draw, moved one pixel right and down, so the
			// icon looks pushed in.
			g.DrawImage(bmp,(cell.Width-bmp.Width)/2+1, (cell.Height-bmp.Height)/2+1, bmp.Width, bmp.Height);
			g.DrawImage(bmp,(cell.Width-bmp.Width)/2+1, (cell.Height-bmp.Height)/2+1, bmp.Width, bmp.Height);
			g.Dispose();
			this.ButtonShowPass.ButtonDown = cell;
			//-------------------
			//-------------------
			bmp = bmpHide;
			cell = new Bitmap(20,20);

			g = System.Drawing.Graphics.FromImage(cell);
			g.DrawImage(bmp,(cell.Width-bmp.Width)/2, (cell.Height-bmp.Height)/2, bmp.Width, bmp.Height);
			g.Dispose();
			this.ButtonHidePass.ButtonUp = cell;
			//-------------------
			bmp = bmpHide;
			cell = new Bitmap(20,20);

			g = System.Drawing.Graphics.FromImage(cell);
			g.DrawImage(bmp,(cell.Width-bmp.Width)/2, (cell.Height-bmp.Height)/2, bmp.Width, bmp.Height);
			g.DrawImage(bmp,(cell.Width-bmp.Width)/2, (cell.Height-bmp.Height)/2, bmp.Width, bmp.Height);
			g.Dispose();
			this.ButtonHidePass.ButtonHover = cell;
			//-------------------
			bmp = bmpHide;
			cell = new Bitmap(20,20);

			g = System.Drawing.Graphics.FromImage(cell);
			g.DrawImage(bmp,(cell.Width-bmp.Width)/2+1, (cell.Height-bmp.Height)/2+1, bmp.Width, bmp.Height);
			g.DrawImage(bmp,(cell.Width-bmp.Width)/2+1, (cell.Height-bmp.Height)/2+1, bmp.Width, bmp.Height);
			g.Dispose();
			this.ButtonHidePass.ButtonDown = cell;
			//-------------------



			UpdateButton();
		}

		/// <summary>
		/// Assigning through the property re-runs UpdateButton, so a replacement button takes
		/// effect at once if it is the active one.
		/// </summary>
		ControlButton m_ButtonShowPass;

		public ControlButton ButtonShowPass
		{
			get { return this.m_ButtonShowPass;}
			set 
			{
				this.m_ButtonShowPass = value;
				UpdateButton();
				this.Invalidate();
			}
		}

		ControlButton m_ButtonHidePass;

		public ControlButton ButtonHidePass
		{
			get { return this.m_ButtonHidePass;}
			set 
			{
				this.m_ButtonHidePass = value;
				UpdateButton();
				this.Invalidate();
			}
		}

		#region Properties
		/// <summary>
		/// This starts false, so a new box is masked and has copying disabled.
		/// </summary>
		bool m_PassVisible = false;
		/// <summary>
		/// Visible password or ***** instead
		/// </summary>
		[System.ComponentModel.Category("Behavior"),System.ComponentModel.DefaultValue(false)]
		public bool PassVisible
		{
			get{return this.m_PassVisible;}
			set
			{
				this.m_PassVisible = value;
				// The field is set before these calls because SetBaseAllowCopy and UpdateButton
				// both read it. Refresh repaints immediately rather than just invalidating.
				SetBaseAllowCopy();
				UpdateButton();
				this.Refresh();
			}
		}

		/// <summary>
		/// Setting this to '\0' turns masking off; see GetVisibleString.
		/// </summary>
		char m_PasswordChar = '●';

		/// <summary>
		/// Symbol of masked password
		/// </summary>
		[System.ComponentModel.Category("Behavior"),System.ComponentModel.DefaultValue('●')]
		public char PasswordChar
		{
			get{return m_PasswordChar;}
			set
			{
				this.m_PasswordChar = value;
				this.Invalidate();
			}
		}
		#endregion

		#region IM logic
		/// <summary>
		/// Chooses which button fills the right slot: the hide button while the text is visible,
		/// the show button while it is masked.
		/// </summary>
		void UpdateButton()
		{
			if (this.m_PassVisible)
			{
				this.ButtonRight = m_ButtonHidePass;
			}
			else
			{
				this.ButtonRight = m_ButtonShowPass;
			}
		}

		/// <summary>
		/// For example, masked Text "abc" comes back as "●●●". Only the length of the text shows
		/// through.
		/// </summary>
		protected override string GetVisibleString()
		{
			// do not show full password
			if (this.m_PassVisible || m_PasswordChar == 0x00)
			{
				return Text;
			}
			else
			{
				return new String(m_PasswordChar, Text.Length);
			}
		}

		/// <summary>
		/// PassVisible is flipped before the base handler runs, so anything the base handler
		/// triggers already sees the new state.
		/// </summary>
		protected override void OnButtonRightClick(EventArgs e)
		{
			PassVisible = !PassVisible;

			base.OnButtonRightClick (e);
		}

		protected override int GetAutoHeight()
		{
			return base.GetAutoHeight ();
		}
		#endregion

		#region Copy and Paste

		/// <summary>
		/// The copy setting the caller asked for. It is kept apart from base.AllowCopy, which is
		/// the setting actually in force.
		/// </summary>
		private bool m_AllowCopy = true;

		public override bool AllowCopy
		{
			get
			{
				// This returns the requested value, not the one in force, so true here does not
				// mean copying works while the text is masked.
				return m_AllowCopy;
			}
			set
			{
				m_AllowCopy = value;
				SetBaseAllowCopy();
			}
		}

		/// <summary>
		/// Lock copy of password if Visible = False
		/// Else copy as usual
		/// </summary>
		private void SetBaseAllowCopy()
		{
			// The caller's choice is passed to the base only when the text is visible; while
			// masked, copying is forced off whatever m_AllowCopy holds.
			if (this.m_PassVisible)
			{
				base.AllowCopy = m_AllowCopy;
			}
			else
			{
				base.AllowCopy = false;
			}
		}

		#endregion

	}
}
