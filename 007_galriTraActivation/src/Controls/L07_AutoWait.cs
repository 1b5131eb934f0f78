using System;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Activation.Components;

namespace galriTra.Activation.Controls
{
	/// <summary>
	/// Страница ожидания ответа сервера активаций. Пока она видна, точки в строке ожидания бегут
	/// по таймеру.
	/// </summary>
	public class L07_AutoWait : UserControl
	{
		private OLabel lblH1;
		private OLabel lblWait;
		private Timer tmrDots;
		private System.ComponentModel.IContainer components = null;

		private string m_LangPref = "activation.label.l07.";
		private string m_WaitText = "";
		private int m_Dots = 0;

		public L07_AutoWait()
		{
			InitializeComponent();
			SetLanguage();

			lblH1.Font = CGraphicA.GetFont("Tahoma", 9, FontStyle.Bold);
			lblWait.Font = CGraphicA.GetFont(8.25f);
			lblH1.ForeColor = Color.Black;
			lblWait.ForeColor = Color.Black;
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
			this.components = new System.ComponentModel.Container();
			this.lblH1 = new OLabel();
			this.lblWait = new OLabel();
			this.tmrDots = new Timer(this.components);
			this.SuspendLayout();

			this.lblH1.Location = new Point(8, 24);
			this.lblH1.Size = new Size(360, 16);
			this.lblH1.Name = "lblH1";
			this.lblH1.Text = "#Активация в автоматическом режиме";

			this.lblWait.Location = new Point(8, 56);
			this.lblWait.Size = new Size(360, 48);
			this.lblWait.Name = "lblWait";
			this.lblWait.Text = "#Соединение с сервером активаций";

			this.tmrDots.Interval = 500;
			this.tmrDots.Tick += new EventHandler(tmrDots_Tick);

			this.BackColor = Color.White;
			this.Controls.Add(this.lblH1);
			this.Controls.Add(this.lblWait);
			this.Name = "L07_AutoWait";
			this.Size = new Size(384, 392);
			this.VisibleChanged += new EventHandler(L07_AutoWait_VisibleChanged);
			this.ResumeLayout(false);
		}
		#endregion

		private void SetLanguage()
		{
			lblH1.Text = Lang.Get(m_LangPref + "header", "Активация в автоматическом режиме");
			m_WaitText = Lang.Get(m_LangPref + "wait", "Идёт соединение с сервером активаций. Пожалуйста, подождите");
			lblWait.Text = m_WaitText;
		}

		private void L07_AutoWait_VisibleChanged(object sender, EventArgs e)
		{
			m_Dots = 0;
			lblWait.Text = m_WaitText;
			tmrDots.Enabled = Visible;
		}

		private void tmrDots_Tick(object sender, EventArgs e)
		{
			m_Dots = (m_Dots + 1) % 4;
			lblWait.Text = m_WaitText + new string('.', m_Dots);
		}
	}
}
