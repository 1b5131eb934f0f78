using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra.Admin.Workplaces.PropertyPages
{
	/// <summary>
	/// The properties of an analog (FXS) phone on the network map: its name and the user it stands for by default, from the map's users. Save takes them into the
	/// objects chosen (the name only when one is); Cancel leaves them.
	/// </summary>
	public class PropertyAnalog : UserControl, IWPPropertyCtrl, IClientControl, IClientKeyDown
	{
		private static string m_LangPref = "cli.modules.admin.map.";
		private ClosingHandler m_Close;
		private ArrayList m_Objects;
		private readonly lanvariaButtonBar ButtonBar = new lanvariaButtonBar();
		private readonly Font m_Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
		private int m_Y = 16;
		private lanvariaTextEdit2 txtName;
		private lanvariaComboBox2 cbUser;
		private GuidStringItemCollection m_Groups;
		private CWPScript m_Script;

		public PropertyAnalog()
		{
			BackColor = Color.White;
			Size = new Size(600, 400);
			txtName = AddEdit(Lang.Get(m_LangPref + "labels.name", "Название:"));
			Controls.Add(new lanvariaLabel() { Text = Lang.Get(m_LangPref + "labels.defaultuser", "Пользователь:"), Location = new Point(16, m_Y + 4), AutoSize = true, Font = m_Font });
			cbUser = new lanvariaComboBox2() { Location = new Point(200, m_Y), Size = new Size(300, 20), Font = m_Font };
			Controls.Add(cbUser);
			m_Y += 28;
			ButtonBar.Dock = DockStyle.Bottom;
			ButtonBar.Size = new Size(600, 59);
			ButtonBar.ButtonHeight = 24;
			ButtonBar.MaxWidth = 110;
			ButtonBar.Font = ButtonBar.ShortCutFont = m_Font;
			ButtonBar.RightButtons.Add(new ButtonProperty(Lang.Get("cli.buttons.save", "Сохранить"), "F2", Keys.F2, 1));
			ButtonBar.RightButtons.Add(new ButtonProperty(Lang.Get("cli.buttons.cancel", "Отмена"), "Esc", Keys.Escape, 2));
			ButtonBar.OnButtonPressed += new ButtonPressed_handler(ButtonBar_OnButtonPressed);
			Controls.Add(ButtonBar);
		}

		private lanvariaTextEdit2 AddEdit(string caption)
		{
			Controls.Add(new lanvariaLabel() { Text = caption, Location = new Point(16, m_Y + 4), AutoSize = true, Font = m_Font });
			lanvariaTextEdit2 edit = new lanvariaTextEdit2() { Location = new Point(200, m_Y), Size = new Size(300, 20), Font = m_Font };
			Controls.Add(edit);
			m_Y += 28;
			return edit;
		}

		public event ClosingHandler OnCloseClick
		{
			add { m_Close += value; }
			remove { m_Close -= value; }
		}

		/// <summary>The objects (CObjectWPAnalogPhone) the page shows.</summary>
		public ArrayList Objects
		{
			get { return m_Objects; }
			set
			{
				m_Objects = value;
				CObjectWPAnalogPhone o = m_Objects != null && m_Objects.Count > 0 ? m_Objects[0] as CObjectWPAnalogPhone : null;
				if (o == null) return;
				txtName.Text = o.Name;
				txtName.Enabled = m_Objects.Count == 1;
				cbUser.Properties.Items.Clear();
				cbUser.Properties.Items.Add(new CGuidString(Guid.Empty, ""));
				cbUser.SelectedIndex = 0;
				if (m_Script != null && m_Script.Users != null)
					foreach (CGuidString u in m_Script.Users)
					{
						cbUser.Properties.Items.Add(u);
						if (o.DefaultUser != null && o.DefaultUser.Id == u.Id) cbUser.SelectedIndex = cbUser.Properties.Items.Count - 1;
					}
			}
		}

		public void SaveChanges()
		{
			if (m_Objects == null) return;
			foreach (object x in m_Objects)
			{
				CObjectWPAnalogPhone o = x as CObjectWPAnalogPhone;
				if (o == null) continue;
				if (m_Objects.Count == 1) o.Name = txtName.Text;
				CGuidString u = cbUser.SelectedItem as CGuidString;
				o.DefaultUser = u == null || u.Id == Guid.Empty ? null : u;
			}
		}

		private void ButtonBar_OnButtonPressed(object tag)
		{
			if ((int)tag == 1) SaveChanges();
			if (m_Close != null) m_Close((int)tag == 1);
		}

		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			ButtonBar.KeyDownFromMainForm(e);
		}

		public void ClientShow()
		{
		}

		public void ClientHide()
		{
		}

		/// <summary>The departments of the map.</summary>
		public GuidStringItemCollection Groups
		{
			get { return m_Groups; }
			set { m_Groups = value; }
		}

		/// <summary>The map, whose users the phone may stand for.</summary>
		public CWPScript Script
		{
			get { return m_Script; }
			set { m_Script = value; }
		}
	}
}
