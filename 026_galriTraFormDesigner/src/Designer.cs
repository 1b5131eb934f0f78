using System;
using System.Drawing;
using System.Windows.Forms;
using galriTra.FormDesigner.Classes;
using galriTra.FormDesigner.Common;
using galriTra.FormDesigner.Controls;
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace.Talk.Form;
using lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines;

namespace galriTra.FormDesigner
{
	/// <summary>
	/// Lays a talk form out on its FormCtrl: the palette (Panel) picks what a click places — a
	/// group on the place under the groups, an element on a group's new line or in a cell — and
	/// the pointer selects groups and elements; Delete removes the selection.
	/// </summary>
	public class Designer : AbstractExecuter
	{
		private Context m_Context;
		private ObjectPanelForm m_Palette;
		private ObjectInspector m_Inspector;
		private EFormObject m_eTool = EFormObject.Select;

		public override void Init(FormCtrl form)
		{
			base.Init(form);
			m_Context = new Context(form);
			form.KeyDown += new KeyEventHandler(Form_KeyDown);
			form.VisibleChanged += new EventHandler(Form_VisibleChanged);
			form.Disposed += delegate
			{
				if (m_Palette != null) m_Palette.Dispose();
				if (m_Inspector != null) m_Inspector.Dispose();
			};
		}

		/// <summary>The palette floats beside the form while the form is shown.</summary>
		private void Form_VisibleChanged(object sender, EventArgs e)
		{
			Form owner = m_Form.FindForm();
			if (m_Form.Visible && owner != null && owner.Visible)
			{
				// Both float at the right of the window: the palette, under it the inspector.
				ObjectPanelForm p = Palette;
				ObjectInspector i = Inspector;
				if (p.Owner == null)
				{
					p.Owner = owner;
					p.StartPosition = FormStartPosition.Manual;
					p.AutoScale = false;
					p.Location = new Point(Math.Max(0, owner.Right - p.Width - 24), owner.Top + 120);
				}
				if (i.Owner == null)
				{
					i.Owner = owner;
					i.StartPosition = FormStartPosition.Manual;
					i.AutoScale = false;
					i.Location = new Point(Math.Max(0, owner.Right - i.Width - 24), p.Bottom + 8);
				}
				if (!p.Visible) p.Show();
				if (!i.Visible) i.Show();
				UpdateInspector();
			}
			else
			{
				if (m_Palette != null && !m_Palette.IsDisposed) m_Palette.Hide();
				if (m_Inspector != null && !m_Inspector.IsDisposed) m_Inspector.Hide();
			}
		}

		/// <summary>The object inspector of the designer (made when first asked for): the properties of the selection.</summary>
		public ObjectInspector Inspector
		{
			get
			{
				if (m_Inspector == null || m_Inspector.IsDisposed) m_Inspector = new ObjectInspector(this);
				return m_Inspector;
			}
		}

		/// <summary>Shows the selection's properties in the inspector: the selected elements', else the selected groups'.</summary>
		private void UpdateInspector()
		{
			if (m_Inspector == null || m_Inspector.IsDisposed) return;
			// The save and source dialogs list the identifiers of the group their element stands in.
			foreach (AbstractFormUICompositControl c in m_Context.m_SelectedControls)
			{
				AbstractDataObject_Control d = c.Data as AbstractDataObject_Control;
				DataGroup g = c.ParentGroup == null ? null : c.ParentGroup.Data;
				d.DataSave.SetOwner(g, d, d.HasCheck);
				if (d is DataGridControl) ((DataGridControl)d).Source.SetOwner(g, d, false);
			}
			foreach (FormGroup g in m_Context.m_SelectedGroups)
				g.Data.GroupSource.SetOwner(g.Data, null, false);
			if (m_Context.m_SelectedControls.Count > 0) m_Inspector.ShowObjectParams(m_Context.m_SelectedControls);
			else m_Inspector.ShowObjectParams(m_Context.m_SelectedGroups);
		}

		/// <summary>The palette of the designer (made when first asked for).</summary>
		public ObjectPanelForm Palette
		{
			get
			{
				if (m_Palette == null || m_Palette.IsDisposed) m_Palette = new ObjectPanelForm(this);
				return m_Palette;
			}
		}

		/// <summary>What a click on the form places (Select: nothing, the pointer).</summary>
		public EFormObject CurrentTool { get { return m_eTool; } }

		public CSelectionInfo SelectionInfo { get { return m_Context.m_LastSelectionInfo; } }

		public Context Context { get { return m_Context; } }

		/// <summary>Picks on the palette what a click places.</summary>
		public void SetSelection(EFormObject type)
		{
			m_eTool = type;
			m_Context.SetSelection(type, EDesignArea.Panel);
		}

		public void SetModifierFlag()
		{
			m_Form.IsModified = true;
		}

		/// <summary>The form's data (name and sheets) changed in the inspector: nothing more to show here.</summary>
		public void RefreshFormData()
		{
			SetModifierFlag();
		}

		/// <summary>The picture of a kind of form object on the palette.</summary>
		public static Bitmap GetIconByType(EFormObject type)
		{
			Bitmap b = XmlResource.GetImageByName("FORM_" + type.ToString().ToLowerInvariant());
			return b ?? new Bitmap(16, 16);
		}

		/// <summary>A click on the place for a new group: adds a group there.</summary>
		public FormGroup AddNewGroup(FormGroupPlace place)
		{
			DataGroup dg = new DataGroup(m_Form.Data, m_Context.m_GroupCollection.GetNewCaption());
			dg.Name = "group" + (m_Form.Groups.Count + 1);
			FormGroup g = new FormGroup(this, place.Location, dg);
			AddExistingGroup(g, place);
			return g;
		}

		/// <summary>Adds a group (a new one, or a copy) at the place (the end of the form).</summary>
		public void AddExistingGroup(FormGroup group, FormGroupPlace place)
		{
			m_Form.InsertGroup(group, m_Form.Groups.Count);
			m_Context.SetSelection(EFormObject.Group, EDesignArea.Designer, group);
			UpdateInspector();
		}

		/// <summary>Moves a group to the place (the end of the form).</summary>
		public void MoveGroup(FormGroup group, FormGroupPlace place)
		{
			m_Form.Groups.Remove(group);
			m_Form.InsertGroup(group, m_Form.Groups.Count);
		}

		/// <summary>A click on a group: its header selects it; its body places the picked element on a new line.</summary>
		public void GroupClicked(FormGroup group, bool header)
		{
			if (!header && PlacesElement())
			{
				FormRow row = group.AddRow();
				CellClicked((FormCell)row.Cells[0]);
				return;
			}
			m_Context.SetSelection(EFormObject.Group, EDesignArea.Designer, group);
			UpdateInspector();
		}

		/// <summary>A click on a line (beside its cells): the picked element goes into a new cell at its end.</summary>
		public void RowClicked(FormRow row)
		{
			if (PlacesElement()) CellClicked(row.AddCell());
		}

		/// <summary>A click on a cell: the picked element is placed in it; then the pointer is picked again.</summary>
		public IFormUIControl CellClicked(FormCell cell)
		{
			if (!PlacesElement()) return null;
			IFormUIControl ctrl = FormCell.CreateNewControl(cell, m_eTool);
			if (ctrl == null)
			{
				string s = Lang.Get("cli.modules.admin.scripts.formdesigner.notify.elementnotavailable", "Этот элемент нельзя разместить на форме");
				ClientStatic.Notify.ShowWarning(s);
				return null;
			}
			cell.AddControl(ctrl);
			SetModifierFlag();
			// The pointer is picked again (which drops the selection), then the new element is selected.
			if (m_Palette != null && !m_Palette.IsDisposed) m_Palette.SetObjectCreated();
			else SetSelection(EFormObject.Select);
			m_Context.SetSelection(ctrl.Type, EDesignArea.Designer, ctrl);
			UpdateInspector();
			return ctrl;
		}

		/// <summary>A click on an element selects it (with Ctrl: adds it to the selection or takes it out).</summary>
		public void SelectControl(IFormUIControl ctrl, bool multiple)
		{
			if (PlacesElement())
			{
				CellClicked((FormCell)ctrl.Parent);
				return;
			}
			if (multiple) m_Context.SetMultipleSelection(ctrl.Type, EDesignArea.Designer, ctrl);
			else m_Context.SetSelection(ctrl.Type, EDesignArea.Designer, ctrl);
			UpdateInspector();
		}

		private AbstractDataObject_Control m_Clipboard;

		/// <summary>Whether an element was cut or copied.</summary>
		public bool CanPaste { get { return m_Clipboard != null; } }

		/// <summary>Cuts or copies an element, or pastes the one cut or copied beside it (in its cell).</summary>
		public void ClipboardAction(EClipboardAction action, AbstractFormUICompositControl ctrl)
		{
			FormCell cell = (FormCell)ctrl.Parent;
			switch (action)
			{
				case EClipboardAction.caCopy:
				case EClipboardAction.caCut:
					m_Clipboard = (AbstractDataObject_Control)((AbstractDataObject_Control)ctrl.Data).GetAnotherExample();
					if (action == EClipboardAction.caCut)
					{
						m_Context.RemoveSelection(ctrl);
						cell.RemoveControl(ctrl);
						SetModifierFlag();
						UpdateInspector();
					}
					break;
				case EClipboardAction.caPaste:
					if (m_Clipboard == null) return;
					AbstractDataObject_Control data = (AbstractDataObject_Control)m_Clipboard.GetAnotherExample();
					cell.Data.ItemCollection.Insert(cell.Data.ItemCollection.IndexOf(ctrl.Data) + 1, data);
					IFormUIControl pasted = FormCell.CreateControl(cell, data);
					cell.Controls.Insert(cell.Controls.IndexOf(ctrl) + 1, pasted);
					cell.UpdateSize(pasted);
					SetModifierFlag();
					SelectControl(pasted, false);
					break;
			}
		}

		/// <summary>Removes the selected elements and groups.</summary>
		public void DeleteSelection()
		{
			foreach (IFormUIControl c in new System.Collections.ArrayList(m_Context.m_SelectedControls))
				((FormCell)c.Parent).RemoveControl(c);
			foreach (FormGroup g in new System.Collections.ArrayList(m_Context.m_SelectedGroups))
			{
				m_Form.RemoveGroup(g);
				g.Dispose();
			}
			m_Context.RemoveAllSelectedUIControls();
			m_Context.RemoveAllSelectedGroups();
			SetModifierFlag();
			UpdateInspector();
		}

		private bool PlacesElement()
		{
			return m_eTool != EFormObject.Select && m_eTool != EFormObject.Group;
		}

		private void Form_KeyDown(object sender, KeyEventArgs e)
		{
			KeyDown(e);
		}

		/// <summary>F10 shows or hides the palette, F11 the inspector (their captions name the keys); Delete removes the selection.</summary>
		public void KeyDown(KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete) DeleteSelection();
			else if (e.KeyCode == Keys.F10) Toggle(Palette);
			else if (e.KeyCode == Keys.F11) Toggle(Inspector);
			else return;
			e.Handled = true;
		}

		private void Toggle(Form f)
		{
			if (f.Visible) f.Hide();
			else if (m_Form.Visible) f.Show();
		}
	}
}
