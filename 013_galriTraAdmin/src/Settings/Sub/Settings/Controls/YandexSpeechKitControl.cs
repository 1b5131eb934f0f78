/*
 * Shows a speech provider's logo next to a localized registration link, and clicking either opens
 * the provider's page in a browser. The constructor localizes the link text, lays out provider 0
 * through SetView, then shrinks the control and hides the separator line. SetView stores the
 * address that Link later opens. As a settings item the control returns no value and no main
 * control, and only ColorLabelText and ColorBack among its color setters change anything.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Controls;

namespace galriTra.Admin.Settings.Sub.Settings.Controls
{
	public class YandexSpeechKitControl : UserControl, ISettingItem
	{
		#region [v]

		readonly private static String m_LangPref = "cli.modules.admin.settings.sys.speechkit.";

		private String m_LinkAddress = "";
		Container components = null;
		private lanvariaBevel Bevel;
		private PictureBox logoProvider;
		private lanvariaLabel linkProvider;

		protected EColorGroup m_ColorGroup;

		#endregion [v]

		#region [STARTUP]

		/// <summary>
		/// A height of 30 cuts off the bevel, which the designer places at y 32, and the bevel is
		/// hidden as well, leaving a single row of logo and link.
		/// </summary>
		public YandexSpeechKitControl(EColorGroup cg)
		{
			//
			// Required for Windows Form Designer support
			// 
			this.InitializeComponent();
			SetLanguage();
			SetView(0);
			this.Height = 30;
			Bevel.Visible = false;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) { if (components != null) { components.Dispose(); } }
			base.Dispose(disposing);
		}

		#endregion [STARTUP]

		#region Class Members Code
		private void InitializeComponent()
		{
			this.logoProvider = new System.Windows.Forms.PictureBox();
			this.Bevel = new galriTra.Controls.lanvariaBevel();
			this.linkProvider = new galriTra.Controls.lanvariaLabel();
			((System.ComponentModel.ISupportInitialize)(this.logoProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// logoProvider
			// 
			this.logoProvider.Cursor = System.Windows.Forms.Cursors.Hand;
			this.logoProvider.Location = new System.Drawing.Point(300, 0);
			this.logoProvider.Name = "logoProvider";
			this.logoProvider.Size = new System.Drawing.Size(100, 26);
			this.logoProvider.TabIndex = 5;
			this.logoProvider.TabStop = false;
			this.logoProvider.Click += new System.EventHandler(this.pbLogo_Click);
			// 
			// Bevel
			// 
			this.Bevel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.Bevel.BevelType = galriTra.Controls.EBevelType.Horizontal;
			this.Bevel.LineColor = System.Drawing.Color.Gray;
			this.Bevel.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.Bevel.LineMargin = 0;
			this.Bevel.Location = new System.Drawing.Point(7, 32);
			this.Bevel.Name = "Bevel";
			this.Bevel.Size = new System.Drawing.Size(642, 4);
			this.Bevel.TabIndex = 6;
			this.Bevel.Text = "lanvariaBevel1";
			// 
			// linkProvider
			// 
			this.linkProvider.AutoSize = true;
			this.linkProvider.Cursor = System.Windows.Forms.Cursors.Hand;
			this.linkProvider.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Pixel);
			this.linkProvider.ForeColor = System.Drawing.Color.Black;
			this.linkProvider.Location = new System.Drawing.Point(401, 11);
			this.linkProvider.Name = "linkProvider";
			this.linkProvider.Size = new System.Drawing.Size(72, 13);
			this.linkProvider.TabIndex = 4;
			this.linkProvider.Text = "Регистрация";
			this.linkProvider.Click += new System.EventHandler(this.lAddress_Click);
			// 
			// YandexSpeechKitControl
			// 
			this.Controls.Add(this.Bevel);
			this.Controls.Add(this.logoProvider);
			this.Controls.Add(this.linkProvider);
			this.Name = "YandexSpeechKitControl";
			this.Size = new System.Drawing.Size(656, 36);
			this.Click += new System.EventHandler(this.YandexSpeechKitControl_Click);
			((System.ComponentModel.ISupportInitialize)(this.logoProvider)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region MyRegion

		private void SetLanguage()
		{
			linkProvider.Text = Lang.Get(m_LangPref + "register", "Регистрация");
		}

		/// <summary>
		/// Stores the link address, sizes the logo box to the image and places the link 8 pixels
		/// right of it. For example, an image 100 pixels wide at x 300 ends at 400, so the link
		/// starts at 408. The address for type 0 is read through Lang.Get, so a translation can
		/// replace the built-in one.
		/// </summary>
		public void SetView(Int32 type)
		{
			Image img = null;

			switch (type)
			{
				case 0: //yandex
					m_LinkAddress = Lang.Get(m_LangPref + "yandexlink", "http://tts-registration.example");
					img = XmlResource.GetImageByName("ICON_speechkit_yandexsmall");
					break;
			}

			logoProvider.Image = img;
			logoProvider.Size = img.Size;
			linkProvider.Left = logoProvider.Right + 8;
		}

		/// <summary>
		/// Shared by the logo and link click handlers; opens whatever address the last SetView call
		/// stored.
		/// </summary>
		private void Link()
		{
			String adr = m_LinkAddress;
			ClientStatic.BrowseWeb(adr);
		}

		#endregion MyRegion

		private void YandexSpeechKitControl_Click(object sender, EventArgs e) {}

		private void pbLogo_Click(object sender, EventArgs e) { Link(); }

		private void lAddress_Click(object sender, EventArgs e) { Link(); }

		#region ISettingItem - реализация интерфейса

		//событие - сигнал об изменении настройки
		public event MethodInvoker OnModified;

		//цвет, примененный к тексту настройки
		public Color ColorLabelText { set { linkProvider.ForeColor = value; } }

		//цвет, примененный к неактивной области настройки
		public Color ColorElementDisabledBack { set{} }

		//ссылка на "главную" активную контрол (или на панель с активными контролами) - применяется для назначения правильного табстопа в панели с настройками
		public Control MainControl { get { return null; } }

		//значение, заключенное в настройке (значение напрямую зависит от конфигурации настройки)
		public object Value { get { return null; } set{ } }

		//цвет фона панели с настройкой
		public Color ColorBack { set { this.BackColor = value; } }

		public bool Checked { get { return false; } set { } }

		public Color ColorElementBorder { set { } }

		public Color ColorElementText { set { } }

		public Color ColorElementBack { set { } }

		#endregion ISettingItem - реализация интерфейса
	}
}
