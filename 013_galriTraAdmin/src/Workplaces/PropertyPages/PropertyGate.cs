using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra.Admin.Workplaces.PropertyPages
{
	/// <summary>
	/// The properties of a SIP gate on the network map: its name, address, the SIP proxy with its login and password, and the registration expiry. Save takes them into the
	/// objects chosen (the name only when one is); Cancel leaves them.
	/// </summary>
	public class PropertyGate : UserControl, IWPPropertyCtrl, IClientControl, IClientKeyDown
	{
		private static string m_LangPref = "cli.modules.admin.map.";
		private ClosingHandler m_Close;
		private ArrayList m_Objects;
		private readonly lanvariaButtonBar ButtonBar = new lanvariaButtonBar();
		private readonly Font m_Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
		private int m_Y = 16;
		private CWPScript m_Script;
		private Hashtable m_ObjectLineHash;

		/// <summary>The map the gate is on.</summary>
		public CWPScript Script
		{
			get { return m_Script; }
			set { m_Script = value; }
		}

		/// <summary>The map's links by object id.</summary>
		public Hashtable ObjectLineHash
		{
			get { return m_ObjectLineHash; }
			set { m_ObjectLineHash = value; }
		}

		/// <summary>A new SIP stream of a gate, with its own id.</summary>
		public static CSipChannelStream StaticGetNewStream()
		{
			CSipChannelStream s = new CSipChannelStream();
			s.Id = Guid.NewGuid();
			s.Name = Lang.Get(m_LangPref + "newstream", "Новый поток");
			return s;
		}
		private lanvariaTextEdit2 txtName;
		private lanvariaTextEdit2 txtAddress;
		private lanvariaTextEdit2 txtProxy;
		private lanvariaTextEdit2 txtLogin;
		private lanvariaTextEdit2 txtPassword;
		private lanvariaTextEdit2 txtExpire;

		public PropertyGate()
		{
			BackColor = Color.White;
			Size = new Size(600, 400);
			txtName = AddEdit(Lang.Get(m_LangPref + "labels.name", "Название:"));
			txtAddress = AddEdit(Lang.Get(m_LangPref + "labels.address", "Адрес:"));
			txtProxy = AddEdit(Lang.Get(m_LangPref + "labels.sipproxy", "SIP-прокси:"));
			txtLogin = AddEdit(Lang.Get(m_LangPref + "labels.login", "Логин:"));
			txtPassword = AddEdit(Lang.Get(m_LangPref + "labels.password", "Пароль:"));
			txtExpire = AddEdit(Lang.Get(m_LangPref + "labels.regexpire", "Срок регистрации, с:"));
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

		/// <summary>The objects (CObjectWPSipGate) the page shows.</summary>
		public ArrayList Objects
		{
			get { return m_Objects; }
			set
			{
				m_Objects = value;
				CObjectWPSipGate o = m_Objects != null && m_Objects.Count > 0 ? m_Objects[0] as CObjectWPSipGate : null;
				if (o == null) return;
				txtName.Text = o.Name;
				txtName.Enabled = m_Objects.Count == 1;
				txtAddress.Text = o.Address;
				txtProxy.Text = o.SipProxyAddress;
				txtLogin.Text = o.SipProxyLogin;
				txtPassword.Text = o.SipProxyPassword;
				txtExpire.Text = o.RegistrationExpireTimeout.ToString();
			}
		}

		public void SaveChanges()
		{
			if (m_Objects == null) return;
			foreach (object x in m_Objects)
			{
				CObjectWPSipGate o = x as CObjectWPSipGate;
				if (o == null) continue;
				if (m_Objects.Count == 1) o.Name = txtName.Text;
				o.Address = txtAddress.Text;
				o.SipProxyAddress = txtProxy.Text;
				o.SipProxyLogin = txtLogin.Text;
				o.SipProxyPassword = txtPassword.Text;
				int expire;
				if (int.TryParse(txtExpire.Text, out expire) && expire > 0) o.RegistrationExpireTimeout = expire;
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
