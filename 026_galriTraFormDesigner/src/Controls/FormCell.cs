using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls.FormObjectInspector;
using lanvaria.Service.ScriptLogicSpace.Talk.Common;
using lanvaria.Service.ScriptLogicSpace.Talk.Form;
using lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines;

namespace galriTra.FormDesigner.Controls
{
	/// <summary>A cell of a line of a group: its elements side by side. In the designer a click with an element picked on the palette places it here.</summary>
	public class FormCell : AbstractFormHolder
	{
		public static readonly Point m_set_StartLocation = new Point(1, 1);
		private readonly FormRow m_Row;
		private readonly ArrayList m_Controls = new ArrayList();

		public FormCell(FormRow Parent, Point Location, DataCell Data) : base(Parent.Executer, Location)
		{
			m_Row = Parent;
			m_Data = Data;
			m_Type = EFormObject.Cell;
			m_Panel.Parent = Parent.Panel;
			m_Panel.Size = new Size(40, 24);
			foreach (object o in Data.ItemCollection.ToArray())
				if (o is AbstractDataObject_Control) AddControl(CreateControl(this, (AbstractDataObject_Control)o));
		}

		public new DataCell Data { get { return (DataCell)m_Data; } set { m_Data = value; } }

		public override IFormHolder Parent { get { return m_Row; } }

		/// <summary>The elements of the cell (IFormUIControl).</summary>
		public IList Controls { get { return m_Controls; } }

		/// <summary>The element of the form showing an element's data (none for a kind 026 has no element for).</summary>
		public static IFormUIControl CreateControl(FormCell cell, AbstractDataObject_Control data)
		{
			switch (data.m_Type)
			{
				case EFormObject.TextEdit: return new FormTextEdit(cell, data);
				case EFormObject.Combobox: return new FormComboBox(cell, data);
				case EFormObject.fSpin: return new FormSpin(cell, data);
				case EFormObject.Grid: return new FormGrid(cell, data);
				case EFormObject.FormImage: return new FormImage(cell, data);
				case EFormObject.Browser: return new FormBrowser(cell, data);
				case EFormObject._Button: return new FormButton(cell, data);
				default: return null;
			}
		}

		/// <summary>A new element of a kind placed in the cell (none for a kind 026 has no element for).</summary>
		public static IFormUIControl CreateNewControl(FormCell cell, EFormObject type)
		{
			switch (type)
			{
				case EFormObject.TextEdit: return new FormTextEdit(cell);
				case EFormObject.Combobox: return new FormComboBox(cell);
				case EFormObject.fSpin: return new FormSpin(cell);
				case EFormObject.Grid: return new FormGrid(cell);
				case EFormObject.FormImage: return new FormImage(cell);
				case EFormObject.Browser: return new FormBrowser(cell);
				case EFormObject._Button: return new FormButton(cell);
				default: return null;
			}
		}

		internal void AddControl(IFormUIControl ctrl)
		{
			if (ctrl == null) return;
			m_Controls.Add(ctrl);
			UpdateSize(ctrl);
		}

		internal void RemoveControl(IFormUIControl ctrl)
		{
			m_Controls.Remove(ctrl);
			Data.ItemCollection.Remove(ctrl.Data);
			ctrl.Dispose();
			UpdateSize(null);
		}

		/// <summary>Lays the elements out side by side and sizes the cell and its line.</summary>
		public override void UpdateSize(IFormControl sender)
		{
			int x = 1, h = 24;
			foreach (IFormUIControl c in m_Controls)
			{
				c.Location = new Point(x, 1);
				x += c.Size.Width + 2;
				h = Math.Max(h, c.Size.Height + 2);
			}
			m_Panel.Size = new Size(Math.Max(40, x), h);
			if (m_Row != null) m_Row.UpdateSize(this);
		}

		public override void Resize()
		{
			UpdateSize(null);
		}

		public override void UserPaintPanel_MouseDown(object sender, MouseEventArgs e)
		{
			Designer d = Executer as Designer;
			if (d != null && e.Button == MouseButtons.Left) d.CellClicked(this);
		}

		protected override void UserPaintPanel_Paint(object sender, PaintEventArgs e)
		{
			if (!(Executer is Designer) || Container == null) return;
			using (Pen p = new Pen(Container.ColorCellBorder))
			{
				p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
				e.Graphics.DrawRectangle(p, 0, 0, m_Panel.Width - 1, m_Panel.Height - 1);
			}
		}
	}
}
