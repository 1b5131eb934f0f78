using System;
using System.Drawing;
using System.Windows.Forms;
using galriTra.FormDesigner.Controls.Collections;
using lanvaria.Service.ScriptLogicSpace.Talk.Form;
using lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines;

namespace galriTra.FormDesigner.Controls
{
	/// <summary>A line of a group: its cells left to right.</summary>
	public class FormRow : AbstractFormHolder
	{
		private readonly FormGroup m_Group;
		private readonly FormCellCollection m_Cells;

		public FormRow(FormGroup Parent, Point Location, DataLine Data) : base(Parent.Executer, Location)
		{
			m_Group = Parent;
			m_Data = Data;
			m_Type = EFormObject.Line;
			m_Panel.Parent = Parent.Panel;
			m_Panel.Size = new Size(44, 26);
			m_Cells = new FormCellCollection(this);
			foreach (object o in Data.ItemCollection.ToArray())
				if (o is DataCell) m_Cells.Add(new FormCell(this, FormCell.m_set_StartLocation, (DataCell)o));
			UpdateSize(null);
		}

		public new DataLine Data { get { return (DataLine)m_Data; } set { m_Data = value; } }

		public override IFormHolder Parent { get { return m_Group; } }

		public FormCellCollection Cells { get { return m_Cells; } }

		/// <summary>Where the first line of a group starts (under its header).</summary>
		public Point Set_StartLocation { get { return new Point(4, FormGroup.m_set_nHeaderHeight + 2); } }

		/// <summary>Adds a new cell at the end of the line.</summary>
		public FormCell AddCell()
		{
			DataCell dc = new DataCell(Data);
			Data.ItemCollection.Add(dc);
			FormCell cell = new FormCell(this, FormCell.m_set_StartLocation, dc);
			m_Cells.Add(cell);
			UpdateSize(cell);
			return cell;
		}

		public override void UpdateSize(IFormControl sender)
		{
			if (m_Cells == null) return;
			m_Cells.RefreshAfter(-1);
			int w = 2, h = 26;
			foreach (FormCell c in m_Cells)
			{
				w = Math.Max(w, c.Location.X + c.Size.Width + 2);
				h = Math.Max(h, c.Size.Height + 2);
			}
			m_Panel.Size = new Size(w, h);
			if (m_Group != null) m_Group.UpdateSize(this);
		}

		public override void Resize()
		{
			UpdateSize(null);
		}

		public override void UserPaintPanel_MouseDown(object sender, MouseEventArgs e)
		{
			Designer d = Executer as Designer;
			if (d != null && e.Button == MouseButtons.Left) d.RowClicked(this);
		}
	}
}
