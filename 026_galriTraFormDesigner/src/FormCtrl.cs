using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using galriTra.Controls.FormObjectInspector;
using IDataObject = lanvaria.Service.ScriptLogicSpace.Talk.Common.IDataObject;
using galriTra.FormDesigner.Common;
using galriTra.FormDesigner.Controls;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Service.ScriptLogicSpace.Talk.Common;
using lanvaria.Service.ScriptLogicSpace.Talk.Form;

namespace galriTra.FormDesigner
{
	/// <summary>
	/// The surface a talk form is laid out on (with a Designer) or filled in on (with a Runner):
	/// the form's groups one under another, in the designer with a place under them for a new
	/// group; and the colours its parts are drawn in.
	/// </summary>
	public class FormCtrl : UserControl, IForm, IClientKeyDown, IClientControl
	{
		private readonly AbstractExecuter m_Executer;
		private DataForm m_Data;
		private readonly ArrayList m_Groups = new ArrayList();
		private FormGroupPlace m_Place;
		private bool m_bModified;
		private bool m_bLayout;

		public FormCtrl(Designer designer) : this((AbstractExecuter)designer) { }

		public FormCtrl(Runner runner) : this((AbstractExecuter)runner) { }

		private FormCtrl(AbstractExecuter executer)
		{
			m_Executer = executer;
			AutoScroll = true;
			BackColor = Color.White;
			ColorBack = Color.White;
			ColorGroupOpenBack = Color.FromArgb(243, 247, 249);
			ColorGroupTriangle = Color.FromArgb(66, 92, 114);
			ColorCellSelectedBack = Color.FromArgb(205, 219, 231);
			ColorCellAddBack = Color.FromArgb(226, 233, 240);
			ColorCellAddSelectedBack = Color.FromArgb(205, 219, 231);
			ColorElementDisabledBack = Color.FromArgb(236, 238, 243);
			ColorCellBorder = Color.FromArgb(175, 192, 205);
			ColorCellSelectedBorder = Color.FromArgb(120, 133, 144);
			ColorElementBorder = Color.FromArgb(23, 108, 167);
			ColorText = Color.FromArgb(77, 73, 72);
			ColorGroupText = Color.FromArgb(20, 21, 22);
			ColorElementText = Color.FromArgb(20, 21, 22);
			ColorElementDisabledText = Color.FromArgb(170, 170, 170);
			ColorElementSubscriptionText = Color.FromArgb(77, 73, 72);
		}

		public Designer Designer { get { return m_Executer as Designer; } }

		public Runner Runner { get { return m_Executer as Runner; } }

		public CScriptHandle Script { get; set; }

		public EColorGroup ColorGroup { get; set; }

		/// <summary>The form shown: setting it lays out its groups (null: an empty form).</summary>
		public DataForm SelectedObject
		{
			get { return m_Data; }
			set { SetData(value); }
		}

		/// <summary>The form shown (as SelectedObject).</summary>
		public new DataForm Data
		{
			get { return m_Data; }
			set { SetData(value); }
		}

		IDataObject IForm.Data
		{
			get { return m_Data; }
			set { SetData(value as DataForm); }
		}

		/// <summary>Whether the form was changed in the designer since it was set.</summary>
		public bool IsModified { get { return m_bModified; } set { m_bModified = value; } }

		public bool HasScroll { get { return VerticalScroll.Visible; } }

		public int ScrollPos
		{
			get { return -AutoScrollPosition.Y; }
			set { AutoScrollPosition = new Point(0, value); }
		}

		/// <summary>The groups shown (FormGroup), top to bottom.</summary>
		public IList Groups { get { return m_Groups; } }

		private void SetData(DataForm data)
		{
			m_bLayout = true;
			foreach (FormGroup g in m_Groups) g.Dispose();
			m_Groups.Clear();
			if (m_Place != null) m_Place.Dispose();
			m_Place = null;
			m_Data = data ?? new DataForm();
			foreach (object o in m_Data.ItemCollection)
				if (o is DataGroup) m_Groups.Add(new FormGroup(m_Executer, Point.Empty, (DataGroup)o));
			if (m_Executer is Designer) m_Place = new FormGroupPlace((Designer)m_Executer, Point.Empty);
			m_bModified = false;
			m_bLayout = false;
			UpdateLayout();
		}

		internal void InsertGroup(FormGroup group, int index)
		{
			if (index < 0 || index > m_Groups.Count) index = m_Groups.Count;
			m_Groups.Insert(index, group);
			m_Data.ItemCollection.Remove(group.Data);
			m_Data.ItemCollection.Insert(Math.Min(index, m_Data.ItemCollection.Count), group.Data);
			m_bModified = true;
			UpdateLayout();
		}

		internal void RemoveGroup(FormGroup group)
		{
			m_Groups.Remove(group);
			m_Data.ItemCollection.Remove(group.Data);
			m_bModified = true;
			UpdateLayout();
		}

		/// <summary>Places the groups one under another and the place for a new group under them.</summary>
		public void UpdateLayout()
		{
			if (m_bLayout) return;
			int y = AutoScrollPosition.Y;
			int w = Math.Max(100, ClientSize.Width);
			foreach (FormGroup g in m_Groups)
			{
				g.Panel.Location = new Point(0, y);
				g.Panel.Width = w;
				y += g.Size.Height + galriTra.FormDesigner.Controls.Collections.FormGroupCollection.m_set_nVerticalGroupDelimeter;
			}
			if (m_Place != null)
			{
				m_Place.Panel.Location = new Point(0, y);
				m_Place.Panel.Width = w;
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			UpdateLayout();
		}

		/// <summary>The main window's keys while the form is shown: the designer's (F10 the palette, F11 the inspector, Delete).</summary>
		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			if (Designer != null) Designer.KeyDown(e);
		}

		/// <summary>Its page shown: the designer's VisibleChanged shows the palette and the inspector.</summary>
		public void ClientShow()
		{
		}

		/// <summary>Its page or screen hidden (told before it is hidden): the designer's palette and inspector go with it.</summary>
		public void ClientHide()
		{
			if (Designer != null) { Designer.Palette.Hide(); Designer.Inspector.Hide(); }
		}

		public void MouseWheelFromMainForm(MouseEventArgs e)
		{
			ScrollPos = Math.Max(0, ScrollPos - e.Delta);
		}

		public Color ColorBack { get { return BackColor; } set { BackColor = value; } }
		public Color ColorGroupOpenBack { get; set; }
		public Color ColorGroupTriangle { get; set; }
		public Color ColorCellSelectedBack { get; set; }
		public Color ColorCellAddBack { get; set; }
		public Color ColorCellAddSelectedBack { get; set; }
		public Color ColorElementDisabledBack { get; set; }
		public Color ColorCellBorder { get; set; }
		public Color ColorCellSelectedBorder { get; set; }
		public Color ColorElementBorder { get; set; }
		public Color ColorText { get; set; }
		public Color ColorGroupText { get; set; }
		public Color ColorElementText { get; set; }
		public Color ColorElementDisabledText { get; set; }
		public Color ColorElementSubscriptionText { get; set; }
	}
}
