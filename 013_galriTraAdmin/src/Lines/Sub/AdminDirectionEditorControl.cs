using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra.Admin.Lines.Sub
{
	/// <summary>
	/// The editor of one call route, opened by ParentAdminLines: its name, code, call command,
	/// rule, whether it is on, and which external lines it takes, in their order. LoadFromCR shows
	/// CR; SaveToCR writes the fields back into CR.
	/// </summary>
	public class AdminDirectionEditorControl : UserControl, IClientControl
	{
		private static string m_LangPref = "cli.modules.admin.lines.";

		private EColorGroup m_ColorGroup = EColorGroup.Blue;
		private CCallRoute m_CR = null;

		private lanvariaLabel lblName;
		private lanvariaTextEdit2 txtName;
		private lanvariaLabel lblCode;
		private lanvariaTextEdit2 txtCode;
		private lanvariaLabel lblCommand;
		private lanvariaTextEdit2 txtCommand;
		private lanvariaLabel lblRule;
		private lanvariaTextEdit2 txtRule;
		private lanvariaCheckBox chkEnabled;
		private lanvariaLabel lblLines;
		private CheckedListBox listLines;

		public AdminDirectionEditorControl()
		{
			InitializeComponent();
			SetLanguage();
		}

		private void InitializeComponent()
		{
			lblName = new lanvariaLabel();
			txtName = new lanvariaTextEdit2();
			lblCode = new lanvariaLabel();
			txtCode = new lanvariaTextEdit2();
			lblCommand = new lanvariaLabel();
			txtCommand = new lanvariaTextEdit2();
			lblRule = new lanvariaLabel();
			txtRule = new lanvariaTextEdit2();
			chkEnabled = new lanvariaCheckBox();
			lblLines = new lanvariaLabel();
			listLines = new CheckedListBox();
			SuspendLayout();

			int y = 16;
			foreach (Control[] pair in new Control[][] { new Control[] { lblName, txtName }, new Control[] { lblCode, txtCode },
				new Control[] { lblCommand, txtCommand }, new Control[] { lblRule, txtRule } })
			{
				pair[0].Bounds = new Rectangle(16, y + 3, 160, 16);
				pair[1].Bounds = new Rectangle(184, y, 320, 20);
				Controls.Add(pair[0]);
				Controls.Add(pair[1]);
				y += 28;
			}
			chkEnabled.Bounds = new Rectangle(184, y, 320, 20);
			Controls.Add(chkEnabled);
			y += 32;
			lblLines.Bounds = new Rectangle(16, y, 488, 16);
			Controls.Add(lblLines);
			listLines.Bounds = new Rectangle(16, y + 20, 488, 200);
			listLines.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
			listLines.CheckOnClick = true;
			listLines.BorderStyle = BorderStyle.FixedSingle;
			Controls.Add(listLines);

			BackColor = Color.White;
			Name = "AdminDirectionEditorControl";
			Size = new Size(696, 368);
			ResumeLayout(false);
		}

		private void SetLanguage()
		{
			lblName.Text = Lang.Get(m_LangPref + "route.name", "Название:");
			lblCode.Text = Lang.Get(m_LangPref + "route.code", "Код:");
			lblCommand.Text = Lang.Get(m_LangPref + "route.command", "Команда вызова:");
			lblRule.Text = Lang.Get(m_LangPref + "route.rule", "Правило:");
			chkEnabled.Text = Lang.Get(m_LangPref + "route.enabled", "Направление включено");
			lblLines.Text = Lang.Get(m_LangPref + "route.lines", "Внешние линии направления:");
		}

		public EColorGroup ColorGroup
		{
			get { return m_ColorGroup; }
			set
			{
				m_ColorGroup = value;
				chkEnabled.ColorGroup = value;
			}
		}

		/// <summary>The route edited.</summary>
		public CCallRoute CR
		{
			get { return m_CR; }
			set { m_CR = value; }
		}

		/// <summary>Shows CR: its fields, and the external lines with its own checked, first and in its order.</summary>
		public void LoadFromCR()
		{
			txtName.Text = m_CR.Name;
			txtCode.Text = m_CR.RouteCode;
			txtCommand.Text = m_CR.CallCommand;
			txtRule.Text = m_CR.Direction;
			chkEnabled.Checked = m_CR.Enabled;

			listLines.Items.Clear();
			ExtLineItemCollection lines = ClientStatic.CP.Admin_LinesExt_GetAll();
			foreach (Guid id in m_CR.Lines)
			{
				CExtLine l = lines.GetById(id);
				if (l != null) listLines.Items.Add(l, true);
			}
			foreach (CExtLine l in lines)
			{
				if (!m_CR.Lines.Contains(l.ID)) listLines.Items.Add(l, false);
			}
		}

		/// <summary>Writes the fields and the checked lines into CR.</summary>
		public void SaveToCR()
		{
			m_CR.Name = txtName.Text.Trim();
			m_CR.RouteCode = txtCode.Text.Trim();
			m_CR.CallCommand = txtCommand.Text.Trim();
			m_CR.Direction = txtRule.Text.Trim();
			m_CR.Enabled = chkEnabled.Checked;
			List<Guid> ids = new List<Guid>();
			foreach (CExtLine l in listLines.CheckedItems) ids.Add(l.ID);
			m_CR.Lines = ids;
		}

		#region IClientControl members
		public void ClientShow()
		{
			txtName.Focus();
		}

		public void ClientHide()
		{
		}
		#endregion
	}
}
