using System;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;
using lanvaria.Service.ScriptLogicSpace;
using lanvaria.Service.ScriptLogicSpace.Talk.Form.Routines;

namespace galriTra.Controls.FormObjectInspector.PropForms
{
	/// <summary>
	/// The values a list element of a talk form offers (a combo box's, a radio or check group's):
	/// added, removed, moved, each a constant typed in or an argument picked in ArgumentForm.
	/// </summary>
	public class FormElements : PropertyForm
	{
		private lanvariaLabel lblElements;
		private ListBox m_List;
		private lanvariaTextEdit2 m_tbValue;
		private lanvariaButton btnAdd;
		private lanvariaButton btnDelete;
		private lanvariaButton btnUp;
		private lanvariaButton btnDown;
		private lanvariaButton btnArgument;
		private ArgumentForm m_ArgForm;
		private EColorGroup m_eColorGroup;
		private FormComboBoxColection m_ItemCollection;
		private string m_sCaption = "";
		private CScriptHandle m_Script;
		private string m_LangPref = "cli.modules.admin.scripts.forms.elements.";

		public FormElements(EColorGroup eColorGroup)
		{
			m_ArgForm = new ArgumentForm(eColorGroup);
			InitializeComponent();
			SetLanguage();
			m_eColorGroup = eColorGroup;
			this.Tab.BackColor = ClientColors.c_MainColor[(int)m_eColorGroup];
			foreach (lanvariaButton b in new lanvariaButton[] { BtnOk, BtnCancel, btnAdd, btnDelete, btnUp, btnDown, btnArgument })
			{
				b.UseColorGroup = true;
				b.ColorGroup = m_eColorGroup;
			}
			UpdateSizes();
		}

		public FormComboBoxColection ItemCollection { set { m_ItemCollection = value; } }

		public string Caption { set { m_sCaption = value; } }

		public CScriptHandle ScriptH { set { m_Script = value; } }

		private void InitializeComponent()
		{
			lblElements = new lanvariaLabel();
			m_List = new ListBox();
			m_tbValue = new lanvariaTextEdit2();
			btnAdd = new lanvariaButton();
			btnDelete = new lanvariaButton();
			btnUp = new lanvariaButton();
			btnDown = new lanvariaButton();
			btnArgument = new lanvariaButton();
			MainPanel.SuspendLayout();
			SuspendLayout();
			lblElements.Location = new Point(24, 16);
			lblElements.Size = new Size(300, 16);
			m_List.Location = new Point(24, 40);
			m_List.Size = new Size(330, 210);
			m_List.SelectedIndexChanged += new EventHandler(m_List_SelectedIndexChanged);
			m_tbValue.Location = new Point(24, 260);
			m_tbValue.Size = new Size(330, 20);
			m_tbValue.TextChanged += new EventHandler(m_tbValue_TextChanged);
			Control[] buttons = { btnAdd, btnDelete, btnUp, btnDown, btnArgument };
			for (int i = 0; i < buttons.Length; i++)
			{
				buttons[i].Location = new Point(370, 40 + i * 32);
				buttons[i].Size = new Size(110, 24);
				MainPanel.Controls.Add(buttons[i]);
			}
			btnAdd.Click += new EventHandler(btnAdd_Click);
			btnDelete.Click += new EventHandler(btnDelete_Click);
			btnUp.Click += delegate { Move(-1); };
			btnDown.Click += delegate { Move(1); };
			btnArgument.Click += new EventHandler(btnArgument_Click);
			MainPanel.Controls.Add(lblElements);
			MainPanel.Controls.Add(m_List);
			MainPanel.Controls.Add(m_tbValue);
			Name = "FormElements";
			MainPanel.ResumeLayout(false);
			ResumeLayout(false);
		}

		private void SetLanguage()
		{
			lblElements.Text = Lang.Get(m_LangPref + "lblelements", "Элементы списка:");
			btnAdd.Text = Lang.Get("cli.buttons.add", "Добавить");
			btnDelete.Text = Lang.Get("cli.buttons.delete", "Удалить");
			btnUp.Text = Lang.Get("cli.buttons.up", "Вверх");
			btnDown.Text = Lang.Get("cli.buttons.down", "Вниз");
			btnArgument.Text = Lang.Get(m_LangPref + "argument", "Значение...");
		}

		/// <summary>Fills the dialog from ItemCollection (a copy the caller keeps when it is confirmed).</summary>
		public void PrepareShowing()
		{
			if (m_ItemCollection == null) return;
			this.Tab.Caption = m_sCaption;
			RefreshList(0);
		}

		private void RefreshList(int index)
		{
			m_List.Items.Clear();
			foreach (object o in m_ItemCollection) m_List.Items.Add(o == null ? "" : o.ToString());
			if (m_List.Items.Count > 0) m_List.SelectedIndex = Math.Max(0, Math.Min(index, m_List.Items.Count - 1));
			m_List_SelectedIndexChanged(null, EventArgs.Empty);
		}

		private CArgument Selected
		{
			get { return m_List.SelectedIndex < 0 ? null : m_ItemCollection[m_List.SelectedIndex] as CArgument; }
		}

		private void m_List_SelectedIndexChanged(object sender, EventArgs e)
		{
			CArgument a = Selected;
			// Only a constant is typed in; another argument is changed through its dialog.
			m_tbValue.Enabled = a != null && a.ArgType == EArgumentType.Const;
			m_tbValue.Text = a == null ? "" : a.ToString();
		}

		private void m_tbValue_TextChanged(object sender, EventArgs e)
		{
			CArgument a = Selected;
			if (a == null || a.ArgType != EArgumentType.Const || Convert.ToString(a.Value) == m_tbValue.Text) return;
			a.Value = m_tbValue.Text;
			m_List.Items[m_List.SelectedIndex] = m_tbValue.Text;
		}

		private void btnAdd_Click(object sender, EventArgs e)
		{
			CArgument arg = new CArgument(EArgumentType.Const);
			arg.VarType = EVarType.String;
			arg.Value = Lang.Get(m_LangPref + "newelement", "Элемент") + " " + (m_ItemCollection.Count + 1);
			m_ItemCollection.Add(arg);
			RefreshList(m_ItemCollection.Count - 1);
		}

		private void btnDelete_Click(object sender, EventArgs e)
		{
			int i = m_List.SelectedIndex;
			if (i < 0) return;
			m_ItemCollection.RemoveAt(i);
			RefreshList(i - 1);
		}

		private void Move(int delta)
		{
			int i = m_List.SelectedIndex, j = i + delta;
			if (i < 0 || j < 0 || j >= m_ItemCollection.Count) return;
			object o = m_ItemCollection[i];
			m_ItemCollection[i] = m_ItemCollection[j];
			m_ItemCollection[j] = o;
			RefreshList(j);
		}

		private void btnArgument_Click(object sender, EventArgs e)
		{
			int i = m_List.SelectedIndex;
			if (i < 0) return;
			m_ArgForm.Caption = Lang.Get(m_LangPref + "valuechoice", "Подстановка значения");
			m_ArgForm.allowarg = EArgumentType.ctConstant | EArgumentType.ctExpression | EArgumentType.Variable;
			m_ArgForm.allowvar = EVarType.D_STRING | EVarType.D_INTEGER;
			m_ArgForm.ScriptH = m_Script;
			m_ArgForm.SelectedArgument = Selected;
			m_ArgForm.ShowQueryField = false;
			m_ArgForm.PrepareShowing();
			m_ArgForm.ShowDialog(this.Owner);
			if (m_ArgForm.IsSelected)
			{
				m_ItemCollection[i] = m_ArgForm.SelectedArgument;
				RefreshList(i);
			}
		}
	}
}
