using System;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;
using lanvaria.Objects;

namespace galriTra.Office.Redirection
{
	/// <summary>The dialog of an extra number a forwarding rule applies to: the number and its name.</summary>
	public class ExtraNumberForm : Form
	{
		private readonly lanvariaLabel lblInfo = new lanvariaLabel();
		private readonly lanvariaTextEdit2 txeNumber = new lanvariaTextEdit2();
		private readonly lanvariaTextEdit2 txeName = new lanvariaTextEdit2();
		private readonly lanvariaButton btnOk = new lanvariaButton();
		private readonly lanvariaButton btnCancel = new lanvariaButton();

		public ExtraNumberForm()
		{
			Text = Lang.Get("cli.modules.office.redirect.extranumber", "Дополнительный номер");
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = MaximizeBox = ShowInTaskbar = false;
			BackColor = Color.White;
			ClientSize = new Size(360, 150);
			lblInfo.SetBounds(12, 10, 336, 18);
			Label ln = new Label() { Text = Lang.Get("cli.modules.office.redirect.table.number", "Номер") + ":", Bounds = new Rectangle(12, 42, 100, 18) };
			Label lm = new Label() { Text = Lang.Get("cli.modules.office.redirect.table.name", "Наименование") + ":", Bounds = new Rectangle(12, 74, 100, 18) };
			txeNumber.SetBounds(118, 40, 230, 22);
			txeName.SetBounds(118, 72, 230, 22);
			btnOk.Text = Lang.Get("cli.buttons.ok", "OK");
			btnOk.SetBounds(168, 112, 86, 26);
			btnOk.DialogResult = DialogResult.OK;
			btnCancel.Text = Lang.Get("cli.buttons.cancel", "Отменить");
			btnCancel.SetBounds(262, 112, 86, 26);
			btnCancel.DialogResult = DialogResult.Cancel;
			Controls.AddRange(new Control[] { lblInfo, ln, lm, txeNumber, txeName, btnOk, btnCancel });
			AcceptButton = btnOk;
			CancelButton = btnCancel;
		}

		public string ExtraNumberLabelCaption
		{
			get { return lblInfo.Text; }
			set { lblInfo.Text = value; }
		}

		public string ExtraNumberNumber
		{
			get { return txeNumber.Text.Trim(); }
			set { txeNumber.Text = value; }
		}

		public string ExtraNumberName
		{
			get { return txeName.Text.Trim(); }
			set { txeName.Text = value; }
		}
	}
}
