using System;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.UI;

namespace galriTra.Controls
{
	/// <summary>
	/// The client's popup box: a text box whose right button opens Properties.PopupControl in a
	/// borderless popup under it; the popup closes when it loses focus, and Properties.Closed is
	/// raised. EditValue is the value the box stands for, shown as its text.
	/// </summary>
	public class PopupContainerEdit2 : OTextBox
	{
		public CProperties Properties;
		protected EColorGroup m_ColorGroup = EColorGroup.cgCommon;
		private object m_EditValue;
		private Form m_Popup;

		public new event EventHandler EditValueChanged;
		/// <summary>Raised before the popup opens; setting Cancel keeps it closed.</summary>
		public event System.ComponentModel.CancelEventHandler QueryPopUp;
		/// <summary>Whether the box draws the frame of its drop-down button.</summary>
		public bool UseBorder = true;

		public PopupContainerEdit2()
		{
			Properties = new CProperties(this);
			ButtonRight = new ControlButton();
			ButtonRight.ButtonUp = (Bitmap)CGraphic.GetTriangePicture(false, ClientColors.c_MainColor[(int)m_ColorGroup]);
			ButtonRight.Width = 16;
			ButtonRightClick += delegate { if (IsPopupOpen) ClosePopup(); else ShowPopup(); };
		}

		public object EditValue
		{
			get { return m_EditValue; }
			set
			{
				if (Equals(m_EditValue, value)) return;
				m_EditValue = value;
				Text = value == null || value is System.Collections.ICollection ? "" : value.ToString();
				if (EditValueChanged != null) EditValueChanged(this, EventArgs.Empty);
			}
		}

		public bool IsPopupOpen
		{
			get { return m_Popup != null && m_Popup.Visible; }
		}

		public void ShowPopup()
		{
			Control content = Properties.PopupControl;
			if (QueryPopUp != null)
			{
				System.ComponentModel.CancelEventArgs ce = new System.ComponentModel.CancelEventArgs();
				QueryPopUp(this, ce);
				if (ce.Cancel) return;
			}
			if (content == null) return;
			if (m_Popup == null)
			{
				m_Popup = new Form();
				m_Popup.FormBorderStyle = FormBorderStyle.None;
				m_Popup.ShowInTaskbar = false;
				m_Popup.StartPosition = FormStartPosition.Manual;
				m_Popup.TopMost = true;
				m_Popup.Deactivate += delegate { if (Properties.CloseOnLostFocus) ClosePopup(); };
			}
			content.Parent = m_Popup;
			content.Dock = DockStyle.Fill;
			content.Visible = true;
			int width = Properties.PopupFormWidth > 0 ? Properties.PopupFormWidth : Width;
			m_Popup.Bounds = new Rectangle(PointToScreen(new Point(0, Height)), new Size(width, Math.Max(20, content.Height)));
			m_Popup.Show(FindForm());
			content.Focus();
		}

		public void ClosePopup()
		{
			if (!IsPopupOpen) return;
			m_Popup.Hide();
			Properties.OnClosed();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && m_Popup != null) m_Popup.Dispose();
			base.Dispose(disposing);
		}
	}
}
