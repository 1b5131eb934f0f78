using System;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Activation.Components;

namespace galriTra.Activation.Controls
{
	/// <summary>
	/// Страница предупреждения об ошибке работы программы во время активации.
	/// </summary>
	public class L12_Exception : UserControl
	{
		private OLabel lblH1;
		private OLabel lblReason;
		private System.ComponentModel.Container components = null;

		private string m_LangPref = "activation.label.l12.";

		public L12_Exception()
		{
			InitializeComponent();
			SetLanguage();

			lblH1.Font = CGraphicA.GetFont("Tahoma", 9, FontStyle.Bold);
			lblReason.Font = CGraphicA.GetFont(8.25f);
			lblH1.ForeColor = Color.Black;
			lblReason.ForeColor = Color.Black;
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
			this.SuspendLayout();

			this.lblH1.Location = new Point(8, 24);
			this.lblH1.Size = new Size(496, 23);
			this.lblH1.Name = "lblH1";
			this.lblH1.Text = "#Ошибка";

			this.lblReason.Location = new Point(8, 56);
			this.lblReason.Size = new Size(496, 200);
			this.lblReason.Name = "lblReason";

			this.BackColor = Color.White;
			this.Controls.Add(this.lblH1);
			this.Controls.Add(this.lblReason);
			this.Name = "L12_Exception";
			this.Size = new Size(528, 432);
			this.ResumeLayout(false);
		}
		#endregion

		private void SetLanguage()
		{
			lblH1.Text = Lang.Get(m_LangPref + "header", "Ошибка при проведении активации");
		}

		public void SetException(Exception e)
		{
			string str = Lang.Get(m_LangPref + "reason", "Во время активации произошла ошибка программы:\n{0}");
			lblReason.Text = String.Format(str, e.Message);
			ClientStatic.LogCommon("activation", e.ToString());
		}
	}
}
