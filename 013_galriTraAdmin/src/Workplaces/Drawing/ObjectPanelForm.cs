using System;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;

namespace galriTra.Admin.Workplaces.Drawing
{
	/// <summary>
	/// The map editor's tool window of the objects: the kind of object (or link) the next drawing
	/// on the map makes, or the selection arrow.
	/// </summary>
	public class ObjectPanelForm : Form
	{
		private static string m_LangPref = "cli.modules.admin.map.";
		private readonly WPEditorControl m_Editor;
		private EObjectWPPanelType m_CurrentType = EObjectWPPanelType.pt_Select;
		private readonly FlowLayoutPanel m_Buttons = new FlowLayoutPanel();

		public ObjectPanelForm(WPEditorControl editor)
		{
			m_Editor = editor;
			ShowInTaskbar = false;
			Text = Lang.Get(m_LangPref + "objects.caption", "Объекты");
			m_Buttons.Dock = DockStyle.Fill;
			m_Buttons.FlowDirection = FlowDirection.TopDown;
			m_Buttons.WrapContents = false;
			Controls.Add(m_Buttons);
			Add(EObjectWPPanelType.pt_Select, "select", "Выбор");
			Add(EObjectWPPanelType.ptRegion, "region", "Регион");
			Add(EObjectWPPanelType.ptRoom, "room", "Комната");
			Add(EObjectWPPanelType.ptServer, "server", "Сервер");
			Add(EObjectWPPanelType.ptSipGate, "sipgate", "SIP-шлюз");
			Add(EObjectWPPanelType.ptComputer, "computer", "Компьютер");
			Add(EObjectWPPanelType.ptAnalogPhone, "analogphone", "Аналоговый телефон");
			Add(EObjectWPPanelType.ptUSBPhone, "usbphone", "USB-телефон");
			Add(EObjectWPPanelType.ptIpPhone, "ipphone", "IP-телефон");
			Add(EObjectWPPanelType.ptVirtualPhone, "virtualphone", "Виртуальный телефон");
			Add(EObjectWPPanelType.ptGeneralLine, "generalline", "Связь");
			ClientSize = new Size(100, m_Buttons.Controls.Count * 30 + 4); // a button is 24 px high with its margins of 3 above and below
		}

		private void Add(EObjectWPPanelType type, string key, string caption)
		{
			RadioButton b = new RadioButton();
			b.Appearance = Appearance.Button;
			b.Text = Lang.Get(m_LangPref + "objects." + key, caption);
			b.Tag = type;
			b.Size = new Size(90, 24);
			b.AutoEllipsis = true;
			b.Checked = type == m_CurrentType;
			b.CheckedChanged += delegate { if (b.Checked) m_CurrentType = type; };
			m_Buttons.Controls.Add(b);
		}

		/// <summary>What the next drawing on the map makes.</summary>
		public EObjectWPPanelType CurrentType
		{
			get { return m_CurrentType; }
			set
			{
				m_CurrentType = value;
				foreach (RadioButton b in m_Buttons.Controls)
					b.Checked = (EObjectWPPanelType)b.Tag == value;
			}
		}

		/// <summary>Back to the selection arrow.</summary>
		public void SetSelection()
		{
			CurrentType = EObjectWPPanelType.pt_Select;
		}

		/// <summary>An object of the kind was drawn: the next drawing starts from the selection arrow again.</summary>
		public void SetObjectCreated()
		{
			SetSelection();
		}

		/// <summary>The window stays for the editor: closing it hides it.</summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				Hide();
			}
			base.OnFormClosing(e);
		}
	}
}
