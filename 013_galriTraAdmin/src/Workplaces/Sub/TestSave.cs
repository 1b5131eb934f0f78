using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra.Admin.Workplaces.Sub
{
	/// <summary>
	/// The saving page of the network map: the map is checked before it is saved, and what the
	/// check finds is listed (a double click shows the object on the map). Save keeps the map;
	/// Exit leaves it unsaved (the editor reloads the stored one).
	/// </summary>
	public class TestSave : UserControl, IClientControl, IClientKeyDown
	{
		private static string m_LangPref = "cli.modules.admin.map.";
		private ClosingHandler m_Close;
		private handler_Locate m_Locate;
		private CWPScript m_Script;
		private readonly lanvariaLabel lblList = new lanvariaLabel();
		private readonly ListBox lstFound = new ListBox();
		private readonly lanvariaButtonBar ButtonBar = new lanvariaButtonBar();

		public TestSave()
		{
			Font f = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
			BackColor = Color.White;
			Size = new Size(600, 400);
			lblList.Text = Lang.Get(m_LangPref + "labels.testsave", "Проверка карты перед сохранением:");
			lblList.Location = new Point(16, 12);
			lblList.AutoSize = true;
			lblList.Font = f;
			lstFound.Location = new Point(16, 32);
			lstFound.Size = new Size(568, 300);
			lstFound.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			lstFound.Font = f;
			lstFound.DoubleClick += delegate { Locate(); };
			// The list ends above the button bar whatever size the page had before (its host makes
			// it 10 px high before docking it, which the anchors alone cannot undo).
			Layout += delegate { lstFound.Height = ButtonBar.Top - 9 - lstFound.Top; };
			ButtonBar.Dock = DockStyle.Bottom;
			ButtonBar.Size = new Size(600, 59);
			ButtonBar.ButtonHeight = 24;
			ButtonBar.MaxWidth = 110;
			ButtonBar.Font = ButtonBar.ShortCutFont = f;
			ButtonBar.RightButtons.Add(new ButtonProperty(Lang.Get("cli.buttons.save", "Сохранить"), "F2", Keys.F2, 1));
			ButtonBar.RightButtons.Add(new ButtonProperty(Lang.Get(m_LangPref + "buttons.exitnosave", "Выйти без сохранения"), "", Keys.None, 2));
			ButtonBar.OnButtonPressed += new ButtonPressed_handler(ButtonBar_OnButtonPressed);
			Controls.AddRange(new Control[] { lblList, lstFound, ButtonBar });
		}

		public event ClosingHandler OnCloseClick
		{
			add { m_Close += value; }
			remove { m_Close -= value; }
		}

		public event handler_Locate OnLocate
		{
			add { m_Locate += value; }
			remove { m_Locate -= value; }
		}

		/// <summary>The map to check and save.</summary>
		public CWPScript Script
		{
			get { return m_Script; }
			set { m_Script = value; }
		}

		/// <summary>An object found by the check, as the list shows it.</summary>
		private class Found
		{
			public CObjectWP Object;
			public string Text;
			public override string ToString() { return Text; }
		}

		/// <summary>Lists the objects without a name and the links that lack one of their ends.</summary>
		private void Check()
		{
			lstFound.Items.Clear();
			if (m_Script == null) return;
			string noname = Lang.Get(m_LangPref + "test.noname", "Объект без названия: {0}");
			foreach (CObjectWP o in m_Script.ObjectList)
				if (String.IsNullOrEmpty(o.Name == null ? null : o.Name.Trim()))
					lstFound.Items.Add(new Found() { Object = o, Text = String.Format(noname, o.Type) });
			string badlink = Lang.Get(m_LangPref + "test.badlink", "Связь без объекта на конце: {0}");
			foreach (CRelationLine l in m_Script.LineList)
				if (l.Object1 == null || l.Object2 == null)
					lstFound.Items.Add(new Found() { Object = l.Object1 ?? l.Object2, Text = String.Format(badlink, l.Object1 != null ? l.Object1.Name : l.Object2 != null ? l.Object2.Name : "") });
			if (lstFound.Items.Count == 0)
				lstFound.Items.Add(Lang.Get(m_LangPref + "test.ok", "Ошибок не найдено"));
		}

		private void Locate()
		{
			Found f = lstFound.SelectedItem as Found;
			if (f != null && f.Object != null && m_Locate != null) m_Locate(f.Object);
		}

		private void ButtonBar_OnButtonPressed(object tag)
		{
			if (m_Close != null) m_Close((int)tag == 1);
		}

		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			ButtonBar.KeyDownFromMainForm(e);
		}

		public void ClientShow()
		{
			Check();
		}

		public void ClientHide()
		{
		}
	}
}
