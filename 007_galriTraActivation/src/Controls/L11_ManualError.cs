using System;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Activation.Components;

namespace galriTra.Activation.Controls
{
	/// <summary>
	/// Страница ошибки ручной активации: файл лицензии не принят.
	/// </summary>
	public class L11_ManualError : UserControl
	{
		private OLabel lblH1;
		private OLabel lblReason;
		private OLabelHtml lblInfo;
		private System.ComponentModel.Container components = null;

		private string m_LangPref = "activation.label.l11.";

		public L11_ManualError()
		{
			InitializeComponent();
			SetLanguage();

			lblH1.Font = CGraphicA.GetFont("Tahoma", 9, FontStyle.Bold);
			lblReason.Font = CGraphicA.GetFont(8.25f);
			lblInfo.Font = CGraphicA.GetFont(8.25f);
			lblH1.ForeColor = Color.Black;
			lblReason.ForeColor = Color.Black;
			lblInfo.ForeColor = Color.Black;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.lblH1 = new OLabel();
			this.lblReason = new OLabel();
			this.lblInfo = new OLabelHtml();
			this.SuspendLayout();

			this.lblH1.Location = new Point(8, 24);
			this.lblH1.Size = new Size(496, 23);
			this.lblH1.Name = "lblH1";
			this.lblH1.Text = "#Активация в ручном режиме";

			this.lblReason.Location = new Point(8, 56);
			this.lblReason.Size = new Size(496, 48);
			this.lblReason.Name = "lblReason";
			this.lblReason.Text = "#Файл лицензии не принят";

			this.lblInfo.AutoHeight = false;
			this.lblInfo.Location = new Point(8, 112);
			this.lblInfo.Size = new Size(496, 160);
			this.lblInfo.Name = "lblInfo";
			this.lblInfo.TabStop = false;

			this.BackColor = Color.White;
			this.Controls.Add(this.lblH1);
			this.Controls.Add(this.lblReason);
			this.Controls.Add(this.lblInfo);
			this.Name = "L11_ManualError";
			this.Size = new Size(528, 432);
			this.ResumeLayout(false);
		}
		#endregion

		private void SetLanguage()
		{
			lblH1.Text = Lang.Get(m_LangPref + "header", "Активация в ручном режиме");
			lblInfo.Text = Lang.Get(m_LangPref + "action", "Проверьте, что выбран файл, полученный для этой регистрации и этого способа привязки, и повторите попытку.");
		}

		public void SetReason(string reason)
		{
			string str = Lang.Get(m_LangPref + "reason", "Файл лицензии не принят.\nПодробно: {0}.");
			lblReason.Text = String.Format(str, reason);
		}
	}
}
