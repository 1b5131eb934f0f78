using System;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra.CallCenter.Resources
{
	/// <summary>Asks how many of an operator's abonents in a state go to another operator.</summary>
	public class MoveAbonentsQueryForm : lanvariaForm
	{
		private string m_LangPref = "cli.modules.cc.resources.moveabonents.";
		private lanvariaLabel lblText;
		private NumericUpDown numCount;
		private lanvariaButton btnOk, btnCancel;

		public MoveAbonentsQueryForm()
		{
			Text = Lang.Get(m_LangPref + "header", "Передача абонентов");
			ClientSize = new Size(420, 130);
			StartPosition = FormStartPosition.CenterParent;
			lblText = new lanvariaLabel();
			lblText.Location = new Point(12, 12);
			lblText.Size = new Size(396, 40);
			numCount = new NumericUpDown();
			numCount.Location = new Point(12, 58);
			numCount.Size = new Size(120, 20);
			numCount.Minimum = 1;
			btnOk = new lanvariaButton();
			btnOk.Text = Lang.Get("cli.buttons.ok", "ОК");
			btnOk.Location = new Point(220, 94);
			btnOk.Size = new Size(90, 24);
			btnOk.Click += delegate { DialogResult = DialogResult.OK; };
			btnCancel = new lanvariaButton();
			btnCancel.Text = Lang.Get("cli.buttons.cancel", "Отмена");
			btnCancel.Location = new Point(318, 94);
			btnCancel.Size = new Size(90, 24);
			btnCancel.Click += delegate { DialogResult = DialogResult.Cancel; };
			Controls.AddRange(new Control[] { lblText, numCount, btnOk, btnCancel });
		}

		/// <summary>Shows the operators and state, and lets choose 1 … abons abonents (all of them at first).</summary>
		public void PrepareShow(CGuidString from, CGuidString to, CIntString state, int abons)
		{
			string s = Lang.Get(m_LangPref + "text", "Сколько абонентов в состоянии «{2}» передать от «{0}» к «{1}»?");
			lblText.Text = string.Format(s, from.Name, to.Name, state.Name);
			numCount.Maximum = Math.Max(1, abons);
			numCount.Value = numCount.Maximum;
		}

		/// <summary>How many abonents to move.</summary>
		public int SelectedCount
		{
			get { return (int)numCount.Value; }
			set { numCount.Value = Math.Max(numCount.Minimum, Math.Min(numCount.Maximum, value)); }
		}
	}
}
