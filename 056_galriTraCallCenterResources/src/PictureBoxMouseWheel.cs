/*
 * Makes a picture box raise a custom event on mouse wheel messages: the window procedure builds
 * mouse arguments from each one and calls subscribers before normal handling.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace galriTra.CallCenter.Resources
{
	public class PictureBoxMouseWheel : PictureBox
	{
		private MouseEventHandler _MouseWheelCustom;
		public event MouseEventHandler MouseWheelCustom
		{
			add
			{
				lock (this)
				{
					_MouseWheelCustom = (MouseEventHandler)Delegate.Combine(_MouseWheelCustom, value);
				}
			}
			remove
			{
				lock (this)
				{
					_MouseWheelCustom = (MouseEventHandler)Delegate.Remove(_MouseWheelCustom, value);
				}
			}
		}

		public PictureBoxMouseWheel()
		{
			SetStyle(ControlStyles.Selectable | ControlStyles.UserMouse, true);
		}

		protected override void WndProc(ref Message m)
		{
			// отлов события прокрутки колеса мыши
			try
			{
				if (m.Msg == 522)
				{
					// The delta is the high 16 bits; the signed shift keeps its sign, so a WParam
					// of 0xFF880000 gives -120.
					int delta = (int)m.WParam.ToInt64() >> 0x10;
					// Point(int) takes X from the low 16 bits and Y from the high 16 bits.
					Point point = new Point((int)m.LParam.ToInt64());
					MouseEventArgs e = new MouseEventArgs(MouseButtons.None, 0, point.X, point.Y, delta);
					if (_MouseWheelCustom != null)
					{
						this._MouseWheelCustom(this, e);
					}
				}
			}
			catch (Exception ex) { Application.OnThreadException(ex); }

			// This runs even after a handler throws, so default processing still happens.
			base.WndProc(ref m);
		}
	}
}
