using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace galriTra.Controls
{
	/// <summary>
	/// A SettingsList row with a caption, an optional check box enabling it, a drop-down list of
	/// items (typed text too when canedit) and an optional caption after it.
	/// </summary>
	public class ComboSetting : UserControl, ISettingItem
	{
		public event MethodInvoker OnModified;

		protected lanvariaLabel Label = new lanvariaLabel();
		protected lanvariaLabel Label2 = new lanvariaLabel();
		protected lanvariaCheckBox CheckBox = new lanvariaCheckBox();
		protected lanvariaComboBox2 Combo = new lanvariaComboBox2();
		private bool m_UseCheck;
		private bool m_Checked;
		private Color m_ColorBack = Color.White;
		private Color m_ColorElementDisabledBack = Color.White;

		public ComboSetting(string caption1, string caption2, string caption3, bool usecheck, bool ischecked, object val, bool locateunderlabel, int offset, int width, ArrayList items, bool canedit)
		{
			Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
			Size = new Size(608, 24);
			Label.Font = Label2.Font = Font;
			CheckBox.Size = new Size(20, 20);
			Combo.Height = 19;
			Controls.AddRange(new Control[] { CheckBox, Combo, Label, Label2 });
			SettingsLayout.Place(this, Label, Label2, CheckBox, Combo, caption1, caption2, usecheck, locateunderlabel, offset, width);

			if (items != null) foreach (object o in items) Combo.Properties.Items.Add(o);
			Combo.Properties.TextEditStyle = canedit ? TextEditStyles.Standard : TextEditStyles.DisableTextEditor;
			Value = val;

			m_UseCheck = usecheck;
			CheckBox.Visible = usecheck;
			if (usecheck) { CheckBox.Checked = ischecked; CheckBox_CheckedChanged(CheckBox, null); }
			CheckBox.CheckedChanged += CheckBox_CheckedChanged;
			Combo.EditValueChanged += delegate { Modified(); };
			Combo.TextChanged += delegate { Modified(); };
		}

		/// <summary>The picked item, or the typed text when it is not one of the items.</summary>
		public object Value
		{
			get
			{
				int i = Combo.Properties.Items.IndexOf(Combo.Text);
				if (Combo.SelectedIndex >= 0) return Combo.Properties.Items[Combo.SelectedIndex];
				return i >= 0 ? Combo.Properties.Items[i] : Combo.Text;
			}
			set
			{
				int i = value == null ? -1 : Combo.Properties.Items.IndexOf(value);
				if (i >= 0) Combo.SelectedIndex = i;
				else Combo.Text = value == null ? "" : value.ToString();
			}
		}

		public bool Checked
		{
			get { return m_Checked; }
			set
			{
				if (!m_UseCheck) return;
				CheckBox.Checked = value;
				CheckBox_CheckedChanged(CheckBox, null);
			}
		}

		public Control MainControl { get { return Combo; } }

		public Color ColorLabelText { set { Label.ForeColor = value; Label2.ForeColor = value; } }
		public Color ColorElementBorder
		{
			set
			{
				Combo.BorderColor = value;
				CheckBox.SelColor = CheckBox.MarkColor = CheckBox.RectColor = value;
				CheckBox.GrayColor = Color.FromArgb(50, value.R, value.G, value.B);
			}
		}
		public Color ColorElementText { set { Combo.ForeColor = value; CheckBox.ForeColor = value; } }
		public Color ColorBack { set { m_ColorBack = value; BackColor = value; CheckBox.BackColor = value; } }
		public Color ColorElementDisabledBack { set { m_ColorElementDisabledBack = value; Combo.DisabledBackColor = value; CheckBox.DisabledColor = value; } }
		public Color ColorElementBack
		{
			set
			{
				if (value == Color.Empty)
				{
					ColorElementBack = Color.White;
					ColorBack = m_ColorBack;
					ColorElementDisabledBack = m_ColorElementDisabledBack;
					return;
				}
				Combo.BackColor = value;
				CheckBox.BackColor = value;
			}
		}

		private void CheckBox_CheckedChanged(object sender, EventArgs e)
		{
			Combo.Enabled = CheckBox.Checked;
			m_Checked = CheckBox.Checked;
			Modified();
		}

		private void Modified()
		{
			if (OnModified != null) OnModified();
		}
	}

	/// <summary>
	/// A SettingsList row choosing a file or folder on the server (lanvariaFileFolderList). The
	/// items are, in order: choose folders, on server, use relative path, file filter, box height.
	/// </summary>
	public class FileFolderSetting : UserControl, ISettingItem
	{
		public event MethodInvoker OnModified;

		protected lanvariaLabel Label = new lanvariaLabel();
		protected lanvariaLabel Label2 = new lanvariaLabel();
		protected lanvariaCheckBox CheckBox = new lanvariaCheckBox();
		protected lanvariaFileFolderList Box = new lanvariaFileFolderList();
		private bool m_UseCheck;
		private bool m_Checked;

		public FileFolderSetting(string caption1, string caption2, string caption3, bool usecheck, bool ischecked, object val, bool locateunderlabel, int offset, int width, bool canedit, ArrayList items)
		{
			Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
			Size = new Size(608, 24);
			Label.Font = Label2.Font = Font;
			CheckBox.Size = new Size(20, 20);
			Box.Height = 19;
			Controls.AddRange(new Control[] { CheckBox, Box, Label, Label2 });
			SettingsLayout.Place(this, Label, Label2, CheckBox, Box, caption1, caption2, usecheck, locateunderlabel, offset, width);

			if (items != null && items.Count >= 5)
			{
				Box.ChooseFolders = (bool)items[0];
				Box.UseServerCatalog = (bool)items[1];
				Box.UpdateToRelativePath = (bool)items[2];
				Box.FileSearchFilter = (string)items[3];
				if ((int)items[4] > 0) Box.PopupWindowHeight = (int)items[4];
			}
			Box.CanManualModify = canedit;
			Value = val;

			m_UseCheck = usecheck;
			CheckBox.Visible = usecheck;
			if (usecheck) { CheckBox.Checked = ischecked; CheckBox_CheckedChanged(CheckBox, null); }
			CheckBox.CheckedChanged += CheckBox_CheckedChanged;
			Box.TextChanged += delegate { Modified(); };
		}

		public object Value
		{
			get { return Box.Text; }
			set { Box.Text = value == null ? "" : value.ToString(); }
		}

		public bool Checked
		{
			get { return m_Checked; }
			set
			{
				if (!m_UseCheck) return;
				CheckBox.Checked = value;
				CheckBox_CheckedChanged(CheckBox, null);
			}
		}

		public Control MainControl { get { return Box; } }
		public Color ColorLabelText { set { Label.ForeColor = value; Label2.ForeColor = value; } }
		public Color ColorElementBorder { set { Box.BorderColor = value; CheckBox.SelColor = CheckBox.MarkColor = CheckBox.RectColor = value; } }
		public Color ColorElementText { set { Box.ForeColor = value; CheckBox.ForeColor = value; } }
		public Color ColorBack { set { BackColor = value; CheckBox.BackColor = value; } }
		public Color ColorElementDisabledBack { set { CheckBox.DisabledColor = value; } }
		public Color ColorElementBack { set { if (value != Color.Empty) { Box.BackColor = value; CheckBox.BackColor = value; } } }

		private void CheckBox_CheckedChanged(object sender, EventArgs e)
		{
			Box.Enabled = CheckBox.Checked;
			m_Checked = CheckBox.Checked;
			Modified();
		}

		private void Modified()
		{
			if (OnModified != null) OnModified();
		}
	}

	/// <summary>A FileFolderSetting for the files of a project; the sixth item is the project id.</summary>
	public class IvrFileFolderSetting : FileFolderSetting
	{
		public readonly Guid ProjectId;

		public IvrFileFolderSetting(string caption1, string caption2, string caption3, bool usecheck, bool ischecked, object val, bool locateunderlabel, int offset, int width, bool canedit, ArrayList items)
			: base(caption1, caption2, caption3, usecheck, ischecked, val, locateunderlabel, offset, width, canedit, items)
		{
			if (items != null && items.Count >= 6 && items[5] is Guid) ProjectId = (Guid)items[5];
		}
	}

	/// <summary>
	/// Places caption, check box, editor and trailing caption of a settings row as TextSetting
	/// does: the editor after the caption (or at offset), or under it; the check box left of it.
	/// </summary>
	internal static class SettingsLayout
	{
		public static void Place(Control row, Control label, Control label2, Control check, Control editor,
			string caption1, string caption2, bool usecheck, bool underlabel, int offset, int width)
		{
			label.Text = caption1;
			label2.Text = caption2;
			label2.Visible = caption2 != string.Empty;
			label.Left = 7;
			int w = underlabel ? 800 : (offset == -1 ? 300 : (usecheck ? offset - 36 : offset - 6));
			using (Graphics g = row.CreateGraphics())
				label.Width = (int)g.MeasureString(caption1, label.Font, Math.Max(1, w)).Width + 1;
			label.Height = 16;
			if (underlabel)
			{
				label.Top = 0;
				editor.Top = label.Bottom + 4;
				row.Height = editor.Bottom;
				editor.Left = offset == -1 ? label.Left : offset;
			}
			else
			{
				label.Top = 3;
				editor.Top = 0;
				row.Height = 20;
				int left = caption1 == string.Empty ? label.Left : label.Right + 4;
				editor.Left = offset == -1 ? left : offset;
			}
			check.Top = editor.Top;
			if (usecheck)
			{
				check.Left = editor.Left - check.Width - 6;
				int min = underlabel ? label.Left : (caption1 == string.Empty ? label.Left : label.Right + 4);
				if (check.Left < min) { int dif = min - check.Left; check.Left += dif; editor.Left += dif; }
			}
			if (width == -1)
			{
				editor.Width = row.Width - editor.Left - label.Left - (label2.Visible ? 6 + label2.Width : 0);
				editor.Anchor |= AnchorStyles.Right;
				label2.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			}
			else editor.Width = width;
			label2.Left = editor.Right + 6;
			label2.Top = editor.Top + 3;
		}
	}
}
