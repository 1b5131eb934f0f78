using System;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra.Office.Redirection
{
	/// <summary>
	/// The "Rule" page of a forwarding rule being edited (RedirectionControl): its name, the
	/// number calls go to, a description, the forwarding state it is for, and whether it is on.
	/// The edits reach the rule on ApplyChanges; F2 saves, Esc cancels, as on the "Callers" page.
	/// </summary>
	public class RedirectionRuleEditor : UserControl, IClientKeyDown
	{
		private readonly lanvariaTextEdit2 txeCaption = new lanvariaTextEdit2();
		private readonly lanvariaTextEdit2 txeNumber = new lanvariaTextEdit2();
		private readonly lanvariaTextEdit2 txeDescription = new lanvariaTextEdit2();
		private readonly ComboBox cbxState = new ComboBox();
		private readonly lanvariaCheckBox chkOnlyForState = new lanvariaCheckBox();
		private readonly lanvariaCheckBox chkEnabled = new lanvariaCheckBox();
		private readonly lanvariaButtonBar buttonBar = new lanvariaButtonBar();
		private CRedirectRule m_RedirectRule;

		public event EventHandler CancelClick;
		public event EventHandler SaveRedirectRule;

		public RedirectionRuleEditor()
		{
			BackColor = Color.White;
			int y = 16;
			AddRow(Lang.Get("cli.modules.office.redirect.table.name2", "Название"), txeCaption, ref y);
			AddRow(Lang.Get("cli.modules.office.redirect.table.onnumber", "На номер"), txeNumber, ref y);
			AddRow(Lang.Get("cli.modules.office.redirect.table.description", "Описание"), txeDescription, ref y);
			cbxState.DropDownStyle = ComboBoxStyle.DropDownList;
			cbxState.Items.AddRange(new object[]
			{
				Lang.Get("cli.modules.office.redirect.state.off", "Выключено"),
				Lang.Get("cli.modules.office.redirect.state.on", "Включено"),
				Lang.Get("cli.modules.office.redirect.state.busy", "Занято"),
			});
			AddRow(Lang.Get("cli.modules.office.redirect.labels.state", "Состояние"), cbxState, ref y);
			chkOnlyForState.Text = Lang.Get("cli.modules.office.redirect.labels.onlyforstate", "Только в этом состоянии");
			chkOnlyForState.SetBounds(140, y, 300, 20);
			chkEnabled.Text = Lang.Get("cli.modules.office.redirect.labels.enabled", "Правило включено");
			chkEnabled.SetBounds(140, y + 26, 300, 20);
			Controls.Add(chkOnlyForState);
			Controls.Add(chkEnabled);

			buttonBar.Dock = DockStyle.Bottom;
			buttonBar.ButtonHeight = 24;
			buttonBar.Height = 40;
			buttonBar.RightButtons.Add(new ButtonProperty(Lang.Get("cli.buttons.save", "Сохранить"), "F2", Keys.F2, 1));
			buttonBar.RightButtons.Add(new ButtonProperty(Lang.Get("cli.buttons.cancel", "Отменить"), "Esc", Keys.Escape, 2));
			buttonBar.OnButtonPressed += buttonBar_OnButtonPressed;
			Controls.Add(buttonBar);
		}

		private void AddRow(string caption, Control edit, ref int y)
		{
			lanvariaLabel l = new lanvariaLabel();
			l.Text = caption + ":";
			l.SetBounds(16, y + 3, 120, 18);
			edit.SetBounds(140, y, 300, 22);
			Controls.Add(l);
			Controls.Add(edit);
			y += 30;
		}

		/// <summary>The rule edited; setting it shows its values.</summary>
		public CRedirectRule RedirectRule
		{
			get { return m_RedirectRule; }
			set
			{
				m_RedirectRule = value;
				if (value == null) return;
				txeCaption.Text = value.Caption;
				txeNumber.Text = value.NumberDestination;
				txeDescription.Text = value.Description;
				cbxState.SelectedIndex = (int)value.CurrentState;
				chkOnlyForState.Checked = value.OnlyForRedirectState;
				chkEnabled.Checked = value.Enabled;
			}
		}

		/// <summary>Writes the page's values into the rule.</summary>
		public void ApplyChanges()
		{
			if (m_RedirectRule == null) return;
			m_RedirectRule.Caption = txeCaption.Text.Trim();
			m_RedirectRule.NumberDestination = txeNumber.Text.Trim();
			m_RedirectRule.Description = txeDescription.Text.Trim();
			if (cbxState.SelectedIndex >= 0) m_RedirectRule.CurrentState = (ERedirectState)cbxState.SelectedIndex;
			m_RedirectRule.OnlyForRedirectState = chkOnlyForState.Checked;
			m_RedirectRule.Enabled = chkEnabled.Checked;
		}

		private void buttonBar_OnButtonPressed(object tag)
		{
			if ((int)tag == 1)
			{
				if (SaveRedirectRule != null) SaveRedirectRule(this, EventArgs.Empty);
			}
			else if (CancelClick != null) CancelClick(this, EventArgs.Empty);
		}

		public void KeyDownFromMainForm(KeyEventArgs e)
		{
			buttonBar.KeyDownFromMainForm(e);
		}
	}
}
