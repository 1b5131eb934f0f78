using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra.Admin.Workplaces.PropertyPages
{
	/// <summary>
	/// The properties of a computer on the network map: its name and network address. Save takes them into the
	/// objects chosen (the name only when one is); Cancel leaves them.
	/// </summary>
	public class PropertyComputer : UserControl, IWPPropertyCtrl, IClientControl, IClientKeyDown
	{
		private static string m_LangPref = "cli.modules.admin.map.";
		private ClosingHandler m_Close;
		private ArrayList m_Objects;
		private readonly lanvariaButtonBar ButtonBar = new lanvariaButtonBar();
		private readonly Font m_Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
		private int m_Y = 16;
		private lanvariaTextEdit2 txtName;
		private lanvariaTextEdit2 txtAddress;

		public PropertyComputer()
		{
			BackColor = Color.White;
			Size = new Size(600, 400);
			txtName = AddEdit(Lang.Get(m_LangPref + "labels.name", "Название:"));
			txtAddress = AddEdit(Lang.Get(m_LangPref + "labels.address", "Адрес:"));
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

		/// <summary>The objects (CObjectWPComputer) the page shows.</summary>
		public ArrayList Objects
		{
			get { return m_Objects; }
			set
			{
				m_Objects = value;
				CObjectWPComputer o = m_Objects != null && m_Objects.Count > 0 ? m_Objects[0] as CObjectWPComputer : null;
				if (o == null) return;
				txtName.Text = o.Name;
				txtName.Enabled = m_Objects.Count == 1;
				txtAddress.Text = o.Address;
			}
		}

		public void SaveChanges()
		{
			if (m_Objects == null) return;
			foreach (object x in m_Objects)
			{
				CObjectWPComputer o = x as CObjectWPComputer;
				if (o == null) continue;
				if (m_Objects.Count == 1) o.Name = txtName.Text;
				o.Address = txtAddress.Text;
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
	}
}
