using System;
using System.Drawing;
using System.Windows.Forms;
using galriTra.FormDesigner.Common;
using galriTra.FormDesigner.Controls.Collections;
using lanvaria.Service.ScriptLogicSpace.Talk.Form;
using lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines;

namespace galriTra.FormDesigner.Controls
{
	/// <summary>
	/// A group of a form: a header with its caption and a triangle that opens and closes it, and
	/// under it its lines. In the designer a click on the header selects it; a click on its body
	/// with an element picked on the palette places the element on a new line.
	/// </summary>
	public class FormGroup : AbstractFormHolder, ISelectable
	{
		public static readonly Point m_set_StartLocation = new Point(0, 0);
		public const int m_set_nHeaderHeight = 22;
		private readonly FormRowCollection m_Rows;
		private bool m_bSelected;
		private bool m_bLocked;
		private float m_fFontSize = 8.25f;

		public FormGroup(AbstractExecuter Exc, Point Location, DataGroup Data) : base(Exc, Location)
		{
			m_Data = Data;
			m_Type = EFormObject.Group;
			m_Panel.Parent = Container;
			m_Panel.Width = Container == null ? 300 : Container.ClientSize.Width;
			m_Rows = new FormRowCollection(this);
			foreach (object o in Data.ItemCollection.ToArray())
				if (o is DataLine) m_Rows.Add(new FormRow(this, Point.Empty, (DataLine)o));
			UpdateSize(null);
		}

		public new DataGroup Data { get { return (DataGroup)m_Data; } set { m_Data = value; } }

		public FormRowCollection Rows { get { return m_Rows; } }

		public float FontSize { get { return m_fFontSize; } set { m_fFontSize = value; } }

		public bool Opened { get { return Data.Opened; } }

		public bool Selected { get { return m_bSelected; } set { m_bSelected = value; m_Panel.Invalidate(); } }

		public bool Locked { get { return m_bLocked; } set { m_bLocked = value; } }

		public void Collapse()
		{
			Data.Opened = false;
			UpdateSize(null);
		}

		public void Expand()
		{
			Data.Opened = true;
			UpdateSize(null);
		}

		/// <summary>Adds a new line with one cell at the end of the group.</summary>
		public FormRow AddRow()
		{
			DataLine dl = new DataLine(Data);
			Data.ItemCollection.Add(dl);
			FormRow row = new FormRow(this, Point.Empty, dl);
			m_Rows.Add(row);
			row.AddCell();
			return row;
		}

		public void RemoveRow(FormRow row)
		{
			m_Rows.Remove(row);
			Data.ItemCollection.Remove(row.Data);
			row.Dispose();
			UpdateSize(null);
		}

		public override void UpdateSize(IFormControl sender)
		{
			if (m_Rows == null) return;
			m_Rows.RefreshAfter(-1);
			int h = m_set_nHeaderHeight;
			foreach (FormRow r in m_Rows)
			{
				r.Panel.Visible = Data.Opened;
				if (Data.Opened) h = Math.Max(h, r.Location.Y + r.Size.Height + 2);
			}
			if (Data.Opened && Executer is Designer) h += 14;
			m_Panel.Height = h;
			m_Panel.Invalidate();
			if (Container != null) Container.UpdateLayout();
		}

		public override void Resize()
		{
			UpdateSize(null);
		}

		protected override void UserPaintPanel_Paint(object sender, PaintEventArgs e)
		{
			if (Container == null) return;
			Graphics g = e.Graphics;
			Color back = Data.BackColor == null ? Container.ColorGroupOpenBack : Data.BackColor.Colour;
			using (Brush br = new SolidBrush(back)) g.FillRectangle(br, m_Panel.ClientRectangle);
			Point[] tri = Data.Opened
				? new Point[] { new Point(6, 8), new Point(14, 8), new Point(10, 14) }
				: new Point[] { new Point(7, 6), new Point(13, 11), new Point(7, 16) };
			using (Brush br = new SolidBrush(Container.ColorGroupTriangle)) g.FillPolygon(br, tri);
			using (Brush br = new SolidBrush(Container.ColorGroupText)) g.DrawString(Data.Caption, m_Panel.Font, br, 20, 4);
			using (Pen p = new Pen(m_bSelected ? Container.ColorCellSelectedBorder : Container.ColorCellBorder))
				g.DrawRectangle(p, 0, 0, m_Panel.Width - 1, m_Panel.Height - 1);
		}

		public override void UserPaintPanel_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left) return;
			if (e.Y < m_set_nHeaderHeight && e.X < 18)
			{
				if (Data.Opened) Collapse(); else Expand();
				return;
			}
			Designer d = Executer as Designer;
			if (d != null) d.GroupClicked(this, e.Y < m_set_nHeaderHeight);
		}

		public override void Dispose()
		{
			foreach (FormRow r in m_Rows) r.Dispose();
			base.Dispose();
		}
	}
}
