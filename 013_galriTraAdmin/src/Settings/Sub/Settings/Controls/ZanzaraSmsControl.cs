/*
 * Shows a localized note that login and password come from a partner SMS provider, followed by
 * that provider's logo and site link. Clicking the logo or the link opens the site in a browser.
 * SetView picks one of three providers by index and stores the address that Link later opens,
 * replacing the designer's logo and link text. The constructor shows provider 0 and trims the
 * height so the separator below stays out of view. The item returns no setting value, and
 * ColorLabelText colors both labels.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Controls;

namespace galriTra.Admin.Settings.Sub.Settings.Controls
{
	public class ZanzaraSmsControl : UserControl, ISettingItem
	{
		#region [v]

		readonly private static String m_LangPref = "cli.modules.admin.settings.smslabel.";

		private String m_LinkAddress = "";
		Container components = null;
		private lanvariaLabel lHeader;
		private lanvariaBevel Bevel;
		private PictureBox logoProvider;
		private lanvariaLabel linkProvider;

		protected EColorGroup m_ColorGroup;

		#endregion [v]

		#region [STARTUP]

		/// <summary>
		/// A height of 20 stops above the bevel at y 22, and the bevel is hidden too, leaving one
		/// row of header, logo and link.
		/// </summary>
		public ZanzaraSmsControl(EColorGroup cg)
		{
			//
			// Required for Windows Form Designer support
			// 
			InitializeComponent();
			SetLanguage();
			SetView(0);
			this.Height = 20;
			Bevel.Visible = false;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) { if (components != null) { components.Dispose(); } }
			base.Dispose(disposing);
		}

		#endregion [STARTUP]

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ZanzaraSmsControl));
			this.lHeader = new galriTra.Controls.lanvariaLabel();
			this.logoProvider = new System.Windows.Forms.PictureBox();
			this.linkProvider = new galriTra.Controls.lanvariaLabel();
			this.Bevel = new galriTra.Controls.lanvariaBevel();
			this.SuspendLayout();
			// 
			// lHeader
			// 
			this.lHeader.AutoSize = true;
			this.lHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lHeader.ForeColor = System.Drawing.Color.Black;
			this.lHeader.Location = new System.Drawing.Point(7, 3);
			this.lHeader.Name = "lHeader";
			this.lHeader.Size = new System.Drawing.Size(280, 16);
			this.lHeader.TabIndex = 4;
			this.lHeader.Text = "#Логин и пароль можно получить у нашего партнера ";
			// 
			// logoProvider
			// 
			this.logoProvider.Cursor = System.Windows.Forms.Cursors.Hand;
			this.logoProvider.Image = ((System.Drawing.Image)(resources.GetObject("logoProvider.Image")));
			this.logoProvider.Location = new System.Drawing.Point(300, 0);
			this.logoProvider.Name = "logoProvider";
			this.logoProvider.Size = new System.Drawing.Size(100, 16);
			this.logoProvider.TabIndex = 5;
			this.logoProvider.TabStop = false;
			this.logoProvider.Click += new System.EventHandler(this.pbLogo_Click);
			// 
			// linkProvider
			// 
			this.linkProvider.AutoSize = true;
			this.linkProvider.Cursor = System.Windows.Forms.Cursors.Hand;
			this.linkProvider.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Pixel);
			this.linkProvider.ForeColor = System.Drawing.Color.Black;
			this.linkProvider.Location = new System.Drawing.Point(401, 3);
			this.linkProvider.Name = "linkProvider";
			this.linkProvider.Size = new System.Drawing.Size(85, 16);
			this.linkProvider.TabIndex = 4;
			this.linkProvider.Text = "www.zanzara.ru";
			this.linkProvider.Click += new System.EventHandler(this.lAddress_Click);
			// 
			// Bevel
			// 
			this.Bevel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.Bevel.BevelType = galriTra.Controls.EBevelType.Horizontal;
			this.Bevel.LineColor = System.Drawing.Color.Gray;
			this.Bevel.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.Bevel.LineMargin = 0;
			this.Bevel.Location = new System.Drawing.Point(7, 22);
			this.Bevel.Name = "Bevel";
			this.Bevel.Size = new System.Drawing.Size(642, 4);
			this.Bevel.TabIndex = 6;
			this.Bevel.Text = "lanvariaBevel1";
			// 
			// ZanzaraSmsControl
			// 
			this.Controls.Add(this.Bevel);
			this.Controls.Add(this.logoProvider);
			this.Controls.Add(this.lHeader);
			this.Controls.Add(this.linkProvider);
			this.Name = "ZanzaraSmsControl";
			this.Size = new System.Drawing.Size(656, 26);
			this.Click += new System.EventHandler(this.ZanzaraSmsControl_Click);
			this.ResumeLayout(false);

		}
		#endregion

		#region MyRegion

		/// <summary>
		/// The header text is looked up under the prefix plus "loginpasslink", with the built-in
		/// text as the fallback.
		/// </summary>
		private void SetLanguage()
		{
			lHeader.Text = Lang.Get(m_LangPref + "loginpasslink", "Логин и пароль можно получить у нашего партнера");
		}

		/// <summary>
		/// Cases 0, 1 and 2 each set the address, the visible link text and the logo image name
		/// together, so all three describe the same provider. After the switch the logo box takes
		/// the image size and the link moves 8 pixels past its right edge. For example, a
		/// 100-pixel-wide image at x 300 puts the link at 408.
		/// </summary>
		public void SetView(Int32 type)
		{
			Image img = null;

			switch (type)
			{
				case 0: //zanzara
					m_LinkAddress = "http://www.zanzara.ru/about/system/podkluchenie/";
					linkProvider.Text = "www.zanzara.ru";
					img = XmlResource.GetImageByName("ICON_sms_zanzara");
					break;
				case 1: //message group
					m_LinkAddress = "http://www.message-group.mobi/";
					linkProvider.Text = "www.message-group.mobi";
					img = XmlResource.GetImageByName("ICON_sms_messagegroup");
					break;
				case 2: //telsystems wmukraine
					m_LinkAddress = "http://sms.telsystems.com.ua/";
					linkProvider.Text = "sms.telsystems.com.ua";
					img = XmlResource.GetImageByName("ICON_sms_telsystemsukraine");
					break;
			}

			logoProvider.Image = img;
			logoProvider.Size = img.Size;
			linkProvider.Left = logoProvider.Right + 8;
		}

		/// <summary>
		/// Both click handlers route here, so the logo and the link open the same address.
		/// </summary>
		private void Link()
		{
			String adr = m_LinkAddress;
			ClientStatic.BrowseWeb(adr);
		}

		#endregion MyRegion

		private void ZanzaraSmsControl_Click(object sender, EventArgs e) {}

		private void pbLogo_Click(object sender, EventArgs e) { Link(); }

		private void lAddress_Click(object sender, EventArgs e) { Link(); }

		#region ISettingItem - реализация интерфейса

		//событие - сигнал об изменении настройки
		public event MethodInvoker OnModified;

		//цвет, примененный к тексту настройки
		public Color ColorLabelText { set { linkProvider.ForeColor = value; lHeader.ForeColor = value; } }

		//цвет, примененный к неактивной области настройки
		public Color ColorElementDisabledBack { set { } }

		//ссылка на "главную" активную контрол (или на панель с активными контролами) - применяется для назначения правильного табстопа в панели с настройками
		public Control MainControl { get { return null; } }

		//значение, заключенное в настройке (значение напрямую зависит от конфигурации настройки)
		public object Value { get { return null; } set { } }

		//цвет фона панели с настройкой
		public Color ColorBack { set { this.BackColor = value; } }

		public bool Checked { get { return false; } set { } }

		public Color ColorElementBorder { set { } }

		public Color ColorElementText { set { } }

		public Color ColorElementBack { set { } }

		#endregion ISettingItem - реализация интерфейса
	}
}
