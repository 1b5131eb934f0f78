using System;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Controls;

namespace galriTra.CallCenter.Tasks
{
	/// <summary>
	/// What the edit pages of a task share (CCTasksControl sets EditMode, projectID and TaskInfo
	/// and takes SaveClick and CancelClick): the Save (F2) and Cancel (Esc) buttons, and a column
	/// of labelled fields.
	/// </summary>
	public class CCTaskEditPage : UserControl, IClientControl, IClientKeyDown
	{
		protected string m_LangPref = "cli.modules.cc.tasks.";
		protected lanvariaButtonBar buttonBar;
		protected Panel pnlFields;
		private bool m_EditMode;
		private int m_Top = 12;

		public event EventHandler SaveClick;
		public event EventHandler CancelClick;

		public Guid projectID;

		public CCTaskEditPage()
		{
			pnlFields = new Panel();
			pnlFields.Dock = DockStyle.Fill;
			pnlFields.AutoScroll = true;
			buttonBar = new lanvariaButtonBar();
			buttonBar.Dock = DockStyle.Bottom;
			buttonBar.RightButtons.Add(new ButtonProperty(Lang.Get("cli.buttons.save", "Сохранить"), "F2", Keys.F2, (int)ButtonTag.Save));
			buttonBar.RightButtons.Add(new ButtonProperty(Lang.Get("cli.buttons.cancel", "Отмена"), "Esc", Keys.Escape, (int)ButtonTag.Cancel));
			buttonBar.OnButtonPressed += new ButtonPressed_handler(buttonBar_OnButtonPressed);
			BackColor = Color.White;
			Controls.Add(pnlFields);
			Controls.Add(buttonBar);
		}

		/// <summary>Whether the task may be changed (false: only viewed; Save then acts as Cancel).</summary>
		public bool EditMode
		{
			get { return m_EditMode; }
			set
			{
				m_EditMode = value;
				pnlFields.Enabled = value;
			}
		}

		/// <summary>Adds a field under the previous one, with its caption on the left.</summary>
		protected T AddField<T>(string langkey, string caption, T field, int height) where T : Control
		{
			lanvariaLabel lbl = new lanvariaLabel();
			lbl.Text = Lang.Get(m_LangPref + langkey, caption);
			lbl.ForeColor = Color.Gray;
			lbl.Location = new Point(20, m_Top + 3);
			lbl.Size = new Size(230, 16);
			field.Location = new Point(260, m_Top);
			field.Size = new Size(320, height);
			pnlFields.Controls.Add(lbl);
			pnlFields.Controls.Add(field);
			m_Top += height + 8;
			return field;
		}

		protected lanvariaCheckBox AddCheck(string langkey, string caption)
		{
			lanvariaCheckBox c = new lanvariaCheckBox();
			c.Text = "";
			return AddField(langkey, caption, c, 20);
		}

		protected NumericUpDown AddNumber(string langkey, string caption, int max)
		{
			NumericUpDown n = new NumericUpDown();
			n.Maximum = max;
			return AddField(langkey, caption, n, 20);
		}

		/// <summary>Checks the items of the list whose IDs are given and unchecks the others.</summary>
		protected static void CheckIds(lanvariaCheckBoxList list, System.Collections.Generic.IList<Guid> ids)
		{
			for (int i = 0; i < list.Items.Count; i++) list.Items[i].Checked = ids.Contains(list.Items[i].ID);
			list.Redraw();
		}

		/// <summary>The IDs of the checked items, in their order.</summary>
		protected static void ReadIds(lanvariaCheckBoxList list, System.Collections.Generic.List<Guid> ids)
		{
			ids.Clear();
			for (int i = 0; i < list.Items.Count; i++)
				if (list.Items[i].Checked) ids.Add(list.Items[i].ID);
		}

		private void buttonBar_OnButtonPressed(object Tag)
		{
			switch ((int)Tag)
			{
				case (int)ButtonTag.Save:
					if (m_EditMode) { if (SaveClick != null) SaveClick(null, null); }
					else if (CancelClick != null) CancelClick(null, null);
					break;
				case (int)ButtonTag.Cancel:
					if (CancelClick != null) CancelClick(null, null);
					break;
			}
		}

		public virtual void ClientShow()
		{
		}

		public virtual void ClientHide()
		{
		}

		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			buttonBar.KeyDownFromMainForm(e);
		}
	}
}
