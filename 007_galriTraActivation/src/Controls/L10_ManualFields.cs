using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Activation.Components;

namespace galriTra.Activation.Controls
{
	/// <summary>
	/// Страница ручной активации: файл лицензии, полученный на сайте активации, загружается с
	/// диска и проверяется окном активации через OnCheckFile (пустая строка - файл принят, иначе
	/// текст ошибки).
	/// </summary>
	public class L10_ManualFields : UserControl
	{
		public event EventHandler OnFilled;
		public event CheckFileInvoker OnCheckFile;
		public event LinkClickInvoker OnLinkClicked;

		private OLabel lblH1;
		private OLabelHtml lblInfo;
		private OLabel lblFile;
		private OTextBox txtFile;
		private OButton btnBrowse;
		private OLabel lblResult;
		private System.ComponentModel.Container components = null;

		private string m_LangPref = "activation.label.l10.";
		/// <summary>
		/// Null until a file is loaded, then the check's answer.
		/// </summary>
		private string m_CheckResult = null;

		public L10_ManualFields()
		{
			InitializeComponent();
			SetLanguage();

			lblH1.Font = CGraphicA.GetFont("Tahoma", 9, FontStyle.Bold);
			lblInfo.Font = CGraphicA.GetFont(8.25f);
			lblInfo.LinkClick += new OLabelHtml.LinkClickHandler(lblInfo_LinkClick);
			lblInfo.LinkColor = Color.Blue;
			txtFile.UsedFont = CGraphicA.GetFont(8.25f);
			txtFile.BorderColor = CGraphicA.ColorBorder;
			lblH1.ForeColor = Color.Black;
			lblInfo.ForeColor = Color.Black;
			lblFile.ForeColor = Color.Black;
			lblResult.Visible = false;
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
			this.lblInfo = new OLabelHtml();
			this.lblFile = new OLabel();
			this.txtFile = new OTextBox();
			this.btnBrowse = new OButton();
			this.lblResult = new OLabel();
			this.SuspendLayout();

			this.lblH1.Location = new Point(8, 24);
			this.lblH1.Size = new Size(360, 16);
			this.lblH1.Name = "lblH1";
			this.lblH1.Text = "#Активация в ручном режиме";

			this.lblInfo.AutoHeight = false;
			this.lblInfo.Location = new Point(8, 48);
			this.lblInfo.Size = new Size(360, 168);
			this.lblInfo.Name = "lblInfo";
			this.lblInfo.TabStop = false;
			this.lblInfo.Text = "#Получите файл лицензии на сайте";

			this.lblFile.Location = new Point(8, 227);
			this.lblFile.Size = new Size(360, 16);
			this.lblFile.Name = "lblFile";
			this.lblFile.Text = "#Файл лицензии:";

			this.txtFile.Location = new Point(8, 248);
			this.txtFile.Size = new Size(256, 19);
			this.txtFile.Name = "txtFile";
			this.txtFile.ReadOnly = true;
			this.txtFile.TabIndex = 101;

			this.btnBrowse.BorderColor = Color.Gray;
			this.btnBrowse.Color1 = Color.FromArgb(255, 255, 255);
			this.btnBrowse.Color2 = Color.FromArgb(232, 236, 239);
			this.btnBrowse.HoverColor1 = Color.FromArgb(255, 255, 238);
			this.btnBrowse.HoverColor2 = Color.FromArgb(233, 237, 223);
			this.btnBrowse.ForeColor = Color.FromArgb(56, 52, 49);
			this.btnBrowse.Location = new Point(272, 246);
			this.btnBrowse.Size = new Size(96, 22);
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.TabIndex = 102;
			this.btnBrowse.Text = "#Обзор...";
			this.btnBrowse.Click += new EventHandler(btnBrowse_Click);

			this.lblResult.Location = new Point(8, 280);
			this.lblResult.Size = new Size(360, 48);
			this.lblResult.Name = "lblResult";

			this.BackColor = Color.White;
			this.Controls.Add(this.lblH1);
			this.Controls.Add(this.lblInfo);
			this.Controls.Add(this.lblFile);
			this.Controls.Add(this.txtFile);
			this.Controls.Add(this.btnBrowse);
			this.Controls.Add(this.lblResult);
			this.Name = "L10_ManualFields";
			this.Size = new Size(384, 392);
			this.ResumeLayout(false);
		}
		#endregion

		private void SetLanguage()
		{
			lblH1.Text = Lang.Get(m_LangPref + "header", "Активация в ручном режиме");
			string str = "Для ручной активации на компьютере с доступом в интернет откройте сайт активации <a href=\"1\">activate.vendor.example</a>, введите регистрационный номер и пароль из лицензионного договора и сохраните полученный файл лицензии.<br><br>Затем укажите этот файл ниже.";
			lblInfo.Text = Lang.Get(m_LangPref + "info", str);
			lblFile.Text = Lang.Get(m_LangPref + "file", "Файл лицензии:");
			btnBrowse.Text = Lang.Get(m_LangPref + "browse", "Обзор...");
		}

		/// <summary>
		/// The answer of the check of the loaded file: null when no file was loaded, "" when the
		/// file was accepted, otherwise the reason it was not.
		/// </summary>
		public string CheckResult
		{
			get { return m_CheckResult; }
		}

		/// <summary>
		/// Reads the file and hands its bytes to the check; with no check attached it is not
		/// accepted. A file that cannot be read counts as not accepted, with the read error as the reason.
		/// </summary>
		public void LoadFile(string path)
		{
			txtFile.Text = path;
			try
			{
				byte[] bytes = File.ReadAllBytes(path);
				m_CheckResult = OnCheckFile != null ? OnCheckFile(bytes) : Lang.Get(m_LangPref + "nocheck", "Файл лицензии нечем проверить.");
			}
			catch (Exception e)
			{
				m_CheckResult = e.Message;
			}
			if (m_CheckResult == "")
			{
				lblResult.Text = Lang.Get(m_LangPref + "fileok", "Файл лицензии принят.");
				lblResult.ForeColor = Color.Green;
			}
			else
			{
				lblResult.Text = Lang.Get(m_LangPref + "filebad", "Файл лицензии не принят.");
				lblResult.ForeColor = Color.Red;
			}
			lblResult.Visible = true;

			if (OnFilled != null)
			{
				// A file that was not accepted still lets the wizard go on, to the page that
				// explains the error.
				EventArgsCanProceed ea = new EventArgsCanProceed();
				ea.CanProceed = true;
				OnFilled(this, ea);
			}
		}

		private void btnBrowse_Click(object sender, EventArgs e)
		{
			using (OpenFileDialog dlg = new OpenFileDialog())
			{
				dlg.Filter = Lang.Get(m_LangPref + "filter", "Файлы лицензии (*.code)|*.code|Все файлы (*.*)|*.*");
				if (dlg.ShowDialog(this) == DialogResult.OK)
				{
					LoadFile(dlg.FileName);
				}
			}
		}

		private void lblInfo_LinkClick(object sender, OLabelHtml.LinkEventArgs e)
		{
			string url = e.Href;
			if (e.Href == "1")
				url = "http://activate.vendor.example";
			if (OnLinkClicked != null)
				OnLinkClicked(url);
		}
	}
}
