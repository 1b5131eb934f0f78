/*
 * A wizard page where the user binds the product either to the computer or to a protection dongle.
 * Checking either radio button goes through r_CheckedChanged, which unchecks the other, records
 * the choice in m_SelectedRegType and shows the dongle panel only for the dongle choice. The page
 * then raises OnTypeSelected with an EventArgsCanProceed flag, so the host can enable or block its
 * next step. The check button asks the OnDongleRefresh subscriber for a dongle number, stores it
 * and raises the flag again. Assigning ActivatedProductInfo resets the page, and the error text's
 * link hands a help-file address to OnLinkClicked.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using lanvaria.Objects;
using galriTra.Activation.Components;

namespace galriTra.Activation.Controls
{
	/// <summary>
	/// Returns the dongle number found, or 0 when there is none. With several subscribers, only the
	/// last one's return value reaches btnCheckDongle_Click.
	/// </summary>
	public delegate int CheckDongleInvoker();

	public class L02_AttachMode : UserControl
	{
		EventHandler m_TypeSelected;
		CheckDongleInvoker m_DongleRefresh;
		LinkClickInvoker m_LinkClicked;

		ORadioButton rComp;
		OLabel lblH1;
		OBevel bvl1;
		ORadioButton rDongle;
		Panel pnlDongle;
		OLabel lblStageDescription;
		OLabel lblAction;
		OLabel lblInsertDongle;
		OButton btnCheckDongle;
		OLabel lblDongleResult;
		OLabel lblCheckDongle;
		OLabel lblDongleResDescr;
		OLabelHtml lblDongleErrorDescr;
		private Container components = null;
		/// <summary>
		/// Each Lang.Get key is this prefix plus a suffix such as "header". The second argument
		/// passed with each key is the Russian default text.
		/// </summary>
		string m_LangPref = "activation.label.l02.";
		public L02_AttachMode()
		{
			InitializeComponent();
			// This call comes after InitializeComponent so that it overwrites the designer's
			// placeholder texts, which start with "#".
			SetLanguage();

			lblH1.Font = CGraphicA.GetFont("Tahoma", 9, FontStyle.Bold);

			rComp.Font = CGraphicA.GetFont(8.25f);
			rDongle.Font = CGraphicA.GetFont(8.25f);

			// The dongle panel and all result labels start hidden. They appear only after the
			// dongle option is chosen or a check is run.
			pnlDongle.Visible = false;
			lblDongleResult.Visible = false;
			lblDongleResDescr.Visible = false;
			lblDongleErrorDescr.Visible = false;

			lblDongleErrorDescr.LinkClick += new OLabelHtml.LinkClickHandler(lblDongleErrorDescr_LinkClick);
			lblDongleErrorDescr.LinkColor = Color.Blue;

			lblH1.ForeColor = Color.Black;
			lblStageDescription.ForeColor = Color.Black;
			lblAction.ForeColor = Color.Black;
			lblInsertDongle.ForeColor = Color.Black;
			lblCheckDongle.ForeColor = Color.Black;
			lblDongleErrorDescr.ForeColor = Color.Black;

			bvl1.LineColor = Color.LightGray;
			
			rComp.ButtonColor = CGraphicA.ColorBorder;
			rComp.ForeColor = CGraphicA.ColorFore;
			rComp.DisabledColor = Color.Gray;

			rDongle.ButtonColor = CGraphicA.ColorBorder;
			rDongle.ForeColor = CGraphicA.ColorFore;
			rDongle.DisabledColor = Color.Gray;
		}

		
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.lblH1 = new OLabel();
			this.rComp = new ORadioButton();
			this.bvl1 = new OBevel();
			this.rDongle = new ORadioButton();
			this.pnlDongle = new System.Windows.Forms.Panel();
			this.lblInsertDongle = new OLabel();
			this.lblCheckDongle = new OLabel();
			this.btnCheckDongle = new OButton();
			this.lblDongleResult = new OLabel();
			this.lblDongleResDescr = new OLabel();
			this.lblDongleErrorDescr = new OLabelHtml();
			this.lblStageDescription = new OLabel();
			this.lblAction = new OLabel();
			this.pnlDongle.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblH1
			// 
			this.lblH1.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
				| AnchorStyles.Right);
			this.lblH1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblH1.Location = new System.Drawing.Point(8, 24);
			this.lblH1.Name = "lblH1";
			this.lblH1.Size = new System.Drawing.Size(360, 16);
			this.lblH1.TabIndex = 21;
			this.lblH1.Text = "#Выбор способа привязки продукта";
			// 
			// rComp
			// 
			this.rComp.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
				| AnchorStyles.Right);
			this.rComp.AutoSize = true;
			this.rComp.ButtonColor = System.Drawing.Color.FromArgb(((System.Byte)(23)), ((System.Byte)(108)), ((System.Byte)(167)));
			this.rComp.DisabledColor = System.Drawing.Color.Gray;
			this.rComp.DisabledForeColor = System.Drawing.Color.DimGray;
			this.rComp.FillBackColor = true;
			this.rComp.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.rComp.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(56)), ((System.Byte)(52)), ((System.Byte)(49)));
			this.rComp.HintText = "";
			this.rComp.Location = new System.Drawing.Point(10, 120);
			this.rComp.Name = "rComp";
			this.rComp.Size = new System.Drawing.Size(92, 24);
			this.rComp.TabIndex = 111;
			this.rComp.Text = "#Компьютер";
			this.rComp.CheckedChanged += new EventHandler(r_CheckedChanged);
			// 
			// bvl1
			// 
			this.bvl1.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
				| AnchorStyles.Right);
			this.bvl1.BevelType = EBevelType.LineBottom;
			this.bvl1.ForeColor = System.Drawing.Color.Gray;
			this.bvl1.LineColor = System.Drawing.Color.DarkGray;
			this.bvl1.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
			this.bvl1.LineMargin = 0;
			this.bvl1.Location = new System.Drawing.Point(8, 0);
			this.bvl1.Name = "bvl1";
			this.bvl1.Size = new System.Drawing.Size(352, 8);
			this.bvl1.TabIndex = 211;
			// 
			// rDongle
			// 
			this.rDongle.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
				| AnchorStyles.Right);
			this.rDongle.AutoSize = true;
			this.rDongle.ButtonColor = System.Drawing.Color.FromArgb(((System.Byte)(23)), ((System.Byte)(108)), ((System.Byte)(167)));
			this.rDongle.DisabledColor = System.Drawing.Color.Gray;
			this.rDongle.DisabledForeColor = System.Drawing.Color.DimGray;
			this.rDongle.FillBackColor = true;
			this.rDongle.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.rDongle.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(56)), ((System.Byte)(52)), ((System.Byte)(49)));
			this.rDongle.HintText = "поставляется опционально";
			this.rDongle.Location = new System.Drawing.Point(10, 144);
			this.rDongle.Name = "rDongle";
			this.rDongle.Size = new System.Drawing.Size(260, 24);
			this.rDongle.TabIndex = 112;
			this.rDongle.Text = "#Ключ защиты";
			this.rDongle.CheckedChanged += new EventHandler(r_CheckedChanged);
			// 
			// pnlDongle
			// 
			this.pnlDongle.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) 
				| AnchorStyles.Left) 
				| AnchorStyles.Right));
			this.pnlDongle.Controls.Add(this.bvl1);
			this.pnlDongle.Controls.Add(this.lblInsertDongle);
			this.pnlDongle.Controls.Add(this.lblCheckDongle);
			this.pnlDongle.Controls.Add(this.btnCheckDongle);
			this.pnlDongle.Controls.Add(this.lblDongleResult);
			this.pnlDongle.Controls.Add(this.lblDongleResDescr);
			this.pnlDongle.Controls.Add(this.lblDongleErrorDescr);
			this.pnlDongle.Location = new System.Drawing.Point(0, 176);
			this.pnlDongle.Name = "pnlDongle";
			this.pnlDongle.Size = new System.Drawing.Size(384, 216);
			this.pnlDongle.TabIndex = 201;
			// 
			// lblInsertDongle
			// 
			this.lblInsertDongle.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
				| AnchorStyles.Right);
			this.lblInsertDongle.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblInsertDongle.Location = new System.Drawing.Point(8, 24);
			this.lblInsertDongle.Name = "lblInsertDongle";
			this.lblInsertDongle.Size = new System.Drawing.Size(360, 40);
			this.lblInsertDongle.TabIndex = 212;
			this.lblInsertDongle.Text = "#Вставьте ключ защиты в USB-порт";
			// 
			// lblCheckDongle
			// 
			this.lblCheckDongle.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
				| AnchorStyles.Right);
			this.lblCheckDongle.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblCheckDongle.Location = new System.Drawing.Point(8, 64);
			this.lblCheckDongle.Name = "lblCheckDongle";
			this.lblCheckDongle.Size = new System.Drawing.Size(360, 24);
			this.lblCheckDongle.TabIndex = 213;
			this.lblCheckDongle.Text = "#Опросите ключ, нажав кнопку «Проверить ключ»";
			// 
			// btnCheckDongle
			// 
			this.btnCheckDongle.BorderColor = System.Drawing.Color.Gray;
			this.btnCheckDongle.Color1 = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.btnCheckDongle.Color2 = System.Drawing.Color.FromArgb(((System.Byte)(232)), ((System.Byte)(236)), ((System.Byte)(239)));
			this.btnCheckDongle.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnCheckDongle.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(56)), ((System.Byte)(52)), ((System.Byte)(49)));
			this.btnCheckDongle.HoverColor1 = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(238)));
			this.btnCheckDongle.HoverColor2 = System.Drawing.Color.FromArgb(((System.Byte)(233)), ((System.Byte)(237)), ((System.Byte)(223)));
			this.btnCheckDongle.Location = new System.Drawing.Point(10, 88);
			this.btnCheckDongle.Name = "btnCheckDongle";
			this.btnCheckDongle.ShowFocusRect = true;
			this.btnCheckDongle.Size = new System.Drawing.Size(112, 22);
			this.btnCheckDongle.TabIndex = 221;
			this.btnCheckDongle.Text = "#Проверить ключ";
			this.btnCheckDongle.Click += new EventHandler(btnCheckDongle_Click);
			// 
			// lblDongleResult
			// 
			this.lblDongleResult.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
				| AnchorStyles.Right);
			this.lblDongleResult.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblDongleResult.Location = new System.Drawing.Point(8, 120);
			this.lblDongleResult.Name = "lblDongleResult";
			this.lblDongleResult.Size = new System.Drawing.Size(360, 16);
			this.lblDongleResult.TabIndex = 231;
			this.lblDongleResult.Text = "#Ключ не обнаружен";
			// 
			// lblDongleResDescr
			// 
			this.lblDongleResDescr.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
				| AnchorStyles.Right);
			this.lblDongleResDescr.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblDongleResDescr.Location = new System.Drawing.Point(8, 136);
			this.lblDongleResDescr.Name = "lblDongleResDescr";
			this.lblDongleResDescr.Size = new System.Drawing.Size(360, 16);
			this.lblDongleResDescr.TabIndex = 232;
			this.lblDongleResDescr.Text = "#Номер ключа";
			// 
			// lblDongleErrorDescr
			// 
			this.lblDongleErrorDescr.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom) 
				| AnchorStyles.Left) 
				| AnchorStyles.Right;
			this.lblDongleErrorDescr.AutoHeight = false;
			this.lblDongleErrorDescr.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblDongleErrorDescr.LinkColor = System.Drawing.Color.DarkBlue;
			this.lblDongleErrorDescr.Location = new System.Drawing.Point(8, 136);
			this.lblDongleErrorDescr.Name = "lblDongleErrorDescr";
			this.lblDongleErrorDescr.Size = new System.Drawing.Size(360, 72);
			this.lblDongleErrorDescr.TabIndex = 233;
			this.lblDongleErrorDescr.TabStop = false;
			this.lblDongleErrorDescr.Text = "#Причина неудачи и рекомендации";
			// 
			// lblStageDescription
			// 
			this.lblStageDescription.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
				| AnchorStyles.Right);
			this.lblStageDescription.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblStageDescription.Location = new System.Drawing.Point(8, 48);
			this.lblStageDescription.Name = "lblStageDescription";
			this.lblStageDescription.Size = new System.Drawing.Size(360, 40);
			this.lblStageDescription.TabIndex = 22;
			this.lblStageDescription.Text = "#Данный продукт использует активацию бла бла бла";
			// 
			// lblAction
			// 
			this.lblAction.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
				| AnchorStyles.Right);
			this.lblAction.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblAction.Location = new System.Drawing.Point(8, 96);
			this.lblAction.Name = "lblAction";
			this.lblAction.Size = new System.Drawing.Size(360, 16);
			this.lblAction.TabIndex = 23;
			this.lblAction.Text = "#Выберите устройство, к которому будет произведена привязка";
			// 
			// L02_AttachMode
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.pnlDongle);
			this.Controls.Add(this.lblH1);
			this.Controls.Add(this.rComp);
			this.Controls.Add(this.rDongle);
			this.Controls.Add(this.lblStageDescription);
			this.Controls.Add(this.lblAction);
			this.Name = "L02_AttachMode";
			this.Size = new System.Drawing.Size(384, 392);
			this.pnlDongle.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		
		// set label text
		void SetLanguage()
		{
			lblH1.Text = Lang.Get( m_LangPref + "header", "Выбор способа привязки продукта" );

			string stageDesc = "Данный продукт использует активацию как способ защиты. Активация - это способ привязки программы к компьютеру или специальному электронному ключу защиты (USB).";
			lblStageDescription.Text = Lang.Get(m_LangPref + "description", stageDesc);

			lblAction.Text = Lang.Get(m_LangPref + "action", "Выберите устройство, к которому будет произведена привязка:" );

			rComp.Text = Lang.Get( m_LangPref + "rcomp", "Компьютер" );
			rDongle.Text = Lang.Get( m_LangPref + "rdongle", "Ключ защиты" );
			rDongle.HintText = Lang.Get( m_LangPref + "rdongle_hint", "поставляется опционально" );

			lblInsertDongle.Text = Lang.Get(m_LangPref + "insertdongle", "Вставьте ключ защиты в USB-порт компьютера с установленной серверной программной частью.");

			lblCheckDongle.Text = Lang.Get(m_LangPref + "checkdongle", "Опросите ключ, нажав на кнопку «Проверить ключ».");
			btnCheckDongle.Text = Lang.Get(m_LangPref + "btncheckdongle", "Проверить ключ");
		}

		public EARegType SelectedRegType
		{
			get
			{
				return m_SelectedRegType;
			}
		}

		EARegType m_SelectedRegType;
		/// <summary>
		/// Holds the number from the last dongle check. A value of 0 means no dongle, and while the
		/// dongle option is selected that blocks proceeding.
		/// </summary>
		int m_SelectedDongleId9;

		public int SelectedDongleId9
		{
			get { return m_SelectedDongleId9; }
			set { m_SelectedDongleId9 = value; }
		}

		AProductInfo m_ActivatedProductInfo;
		public AProductInfo ActivatedProductInfo
		{
			get
			{
				return m_ActivatedProductInfo;
			}
			set
			{
				m_ActivatedProductInfo = value;
				
				// A new product clears the earlier selection and check result, so a dongle number
				// from a previous product cannot carry over.
				pnlDongle.Visible = false;
				lblDongleResult.Visible = false;
				lblDongleResDescr.Visible = false;
				lblDongleErrorDescr.Visible = false;
				m_SelectedRegType = EARegType.None;
				m_SelectedDongleId9 = 0;

				// Re-running the handler shows the panel again and reports CanProceed false,
				// because the dongle number was just reset to 0. If the computer option is
				// checked, nothing is raised and the type stays None.
				if ( rDongle.Checked )
				{
					r_CheckedChanged( rDongle, null );
				}
			}
		}

		public event EventHandler OnTypeSelected
		{
			add { m_TypeSelected = (EventHandler) Delegate.Combine( m_TypeSelected, value ); }
			remove { m_TypeSelected = (EventHandler) Delegate.Remove( m_TypeSelected, value ); }
		}

		public event CheckDongleInvoker OnDongleRefresh
		{
			add { m_DongleRefresh = (CheckDongleInvoker) Delegate.Combine( m_DongleRefresh, value ); }
			remove { m_DongleRefresh = (CheckDongleInvoker) Delegate.Remove( m_DongleRefresh, value ); }
		}

		/// <summary>
		/// Unchecking the other radios inside r_CheckedChanged raises CheckedChanged again. This
		/// flag makes those nested calls return at once.
		/// </summary>
		bool m_IsSelfChange = false;

		public event LinkClickInvoker OnLinkClicked
		{
			add { m_LinkClicked = (LinkClickInvoker) Delegate.Combine( m_LinkClicked, value ); }
			remove { m_LinkClicked = (LinkClickInvoker) Delegate.Remove( m_LinkClicked, value ); }
		}

		void r_CheckedChanged(object sender, EventArgs e)
		{
			if ( m_IsSelfChange == true )
			{
				return;
			}
			m_IsSelfChange = true;
			ORadioButton newRd = sender as ORadioButton;
			// Only direct children of this control are scanned. Both radio buttons sit there
			// rather than inside pnlDongle.
			for(int i = 0; i < this.Controls.Count; i++)
			{
				ORadioButton r = this.Controls[i] as ORadioButton;
				if ( r != null && r != newRd )
				{
					r.Checked = false;
				}
			}
			m_IsSelfChange = false;

			// Any sender other than rDongle counts as Computer.
			if ( newRd == rDongle )
			{
				m_SelectedRegType = EARegType.Dongle;
			}
			else
			{
				m_SelectedRegType = EARegType.Computer;
			}

			pnlDongle.Visible = (m_SelectedRegType == EARegType.Dongle);
			if(m_TypeSelected != null)
			{
				// For example, choosing the dongle before any check gives CanProceed false. After
				// a check has returned 12345, choosing it again gives true.
				if(m_SelectedRegType == EARegType.Dongle && m_SelectedDongleId9 == 0)
				{
					EventArgsCanProceed eaCP = new EventArgsCanProceed();
					eaCP.CanProceed = false;
					m_TypeSelected(this, eaCP);
				}
				else
				{
					EventArgsCanProceed eaCP = new EventArgsCanProceed();
					eaCP.CanProceed = true;
					m_TypeSelected(this,eaCP);
				}
			}
		}

		private void btnCheckDongle_Click(object sender, EventArgs e)
		{
			lblDongleResult.Visible = false;
			lblDongleResDescr.Visible = false;
			lblDongleErrorDescr.Visible = false;

			// The host is blocked from proceeding while the check runs, so an earlier result is
			// not used.
			if(m_TypeSelected != null)
			{
				EventArgsCanProceed eaCP = new EventArgsCanProceed();
				eaCP.CanProceed = false;
				m_TypeSelected(this, eaCP);
			}

			// The button stays disabled during the synchronous callback and is enabled again after
			// both the found and not-found paths.
			btnCheckDongle.Enabled = false;
			if ( m_DongleRefresh != null )
			{
				int res = m_DongleRefresh();
				// The number is stored even when it is 0. If a check returns 0 after an earlier
				// 777, the stored 777 is cleared and CanProceed stays false.
				m_SelectedDongleId9 = res;
				if ( res != 0 )
				{
					lblDongleResult.Text = Lang.Get( m_LangPref + "donglefound", "Ключ найден." );
					lblDongleResult.ForeColor = Color.Green;
					lblDongleResult.Visible = true;

					// The {0} placeholder receives the number, so 12345 gives "Номер ключа:
					// 12345".
					string str = Lang.Get( m_LangPref + "dongleid", "Номер ключа: {0}" );
					str = String.Format( str, res );
					lblDongleResDescr.Text = str;
					lblDongleResDescr.ForeColor = Color.Green;
					lblDongleResDescr.Visible = true;

					if(m_TypeSelected != null)
					{
						EventArgsCanProceed eaCP = new EventArgsCanProceed();
						eaCP.CanProceed = true;
						m_TypeSelected(this, eaCP);
					}
				}
				else
				{
					lblDongleResult.Text = Lang.Get( m_LangPref + "donglenotfound", "Ключ не обнаружен." );
					lblDongleResult.ForeColor = Color.Red;
					lblDongleResult.Visible = true;
					
					// The manual-section name is wrapped in an anchor with an empty href so that
					// OLabelHtml shows it as a link. The click handler ignores which link was
					// clicked.
					string dongleincloses =  Lang.Get( m_LangPref + "dongleinmanual", "Ключ защиты" );
					dongleincloses = String.Format("<a href=''>{0}</a>", dongleincloses);
					string st = "Проверьте правильность установки ключа и его драйверов. Для более полной информации обратитесь в раздел справки «{0}».";
					st = Lang.Get( m_LangPref + "donglerror", st );
					st = String.Format( st, dongleincloses );

					lblDongleErrorDescr.Text = st;
					lblDongleErrorDescr.ForeColor = Color.Black;
					lblDongleErrorDescr.Visible = true;
				}
			}
			btnCheckDongle.Enabled = true;
		}

		private void lblDongleErrorDescr_LinkClick(object sender, galriTra.Activation.Components.OLabelHtml.LinkEventArgs e)
		{
			// This builds an mk:@MSITStore address into manual.chm in the startup folder, giving
			// "...\manual.chm::/Extra_Dongle.htm". Because href is a fixed non-empty value, ".htm"
			// is always appended. The address goes to the OnLinkClicked subscriber, which is left
			// to open it.
			string manualFile = Application.StartupPath + @"\manual.chm";
			string linkarg = @"mk:@MSITStore:" + manualFile + "::/";
			string href = "Extra_Dongle";
			if ( href != string.Empty )
			{
				linkarg += href;
				if ( linkarg.IndexOf( ".htm" ) < 0 )
				{
					linkarg += ".htm";
				}
			}
			if ( m_LinkClicked != null )
			{
				m_LinkClicked( linkarg );
			}
		}
	}
}
