/*
 * A WinForms step page that lets the user pick between a new registration and an update of the
 * existing license. It keeps the choice as an integer code. The constructor builds the designer
 * controls, loads localized texts through SetLanguage and then restyles fonts and colors. The two
 * radio buttons share one CheckedChanged handler. The handler keeps them mutually exclusive,
 * records the code and swaps the description text to match the choice. Callers read or preset the
 * choice through SelectedOperationMode.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace galriTra.Activation.Controls
{
	/// <summary>
	/// Summary description for L3_OperationMode.
	/// </summary>
	public class L03_OperationMode : System.Windows.Forms.UserControl
	{
		private galriTra.Activation.Components.OLabel lblH1;
		private galriTra.Activation.Components.ORadioButton rConfirm;
		private galriTra.Activation.Components.ORadioButton rActivation;
		private galriTra.Activation.Components.OLabel lblDescr;
        private galriTra.Activation.Components.OBevel bvl1;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Holds 0 until a choice is made, 1 when rActivation is chosen and 2 when rConfirm is
		/// chosen; both the property setter and r_CheckedChanged write it.
		/// </summary>
		private int m_SelectedOperationMode = 0;

		/// <summary>
		/// Set while r_CheckedChanged unchecks the other buttons, so the CheckedChanged events that
		/// unchecking raises return at once instead of recursing.
		/// </summary>
		private bool m_IsSelfChange = false;

	    /// <summary>
	    /// Prefix for localization keys; for example "header" is appended to give
	    /// "activation.label.l03.header".
	    /// </summary>
	    private string m_LangPref = @"activation.label.l03.";


		public L03_OperationMode()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		    // Must follow InitializeComponent, because the labels and buttons it writes to are
		    // created there.
		    SetLanguage();           
			// Replaces the pixel-sized fonts set by the designer code with fonts from CGraphicA.
			lblH1.Font = CGraphicA.GetFont("Tahoma",9,FontStyle.Bold);
			rActivation.Font = CGraphicA.GetFont(8.25f);
			rConfirm.Font = CGraphicA.GetFont(8.25f);

			lblH1.ForeColor = Color.Black;
            lblDescr.ForeColor = Color.Gray;

			rActivation.ButtonColor	= CGraphicA.ColorBorder;
			rActivation.ForeColor	= CGraphicA.ColorFore;
			rActivation.DisabledColor = Color.Gray;

			rConfirm.ButtonColor	= CGraphicA.ColorBorder;
			rConfirm.ForeColor		= CGraphicA.ColorFore;
			rConfirm.DisabledColor	= Color.Gray;

		}

		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblH1 = new galriTra.Activation.Components.OLabel();
			this.rConfirm = new galriTra.Activation.Components.ORadioButton();
			this.rActivation = new galriTra.Activation.Components.ORadioButton();
			this.lblDescr = new galriTra.Activation.Components.OLabel();
            this.bvl1 = new galriTra.Activation.Components.OBevel();
            this.SuspendLayout();
            // 
            // lblH1
            // 
            this.lblH1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblH1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblH1.Location = new System.Drawing.Point(8, 24);
            this.lblH1.Name = "lblH1";
            this.lblH1.Size = new System.Drawing.Size(360, 16);
            this.lblH1.TabIndex = 21;
            this.lblH1.Text = "#Выбор операции";
            // 
            // rConfirm
            // 
            this.rConfirm.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rConfirm.AutoSize = true;
            this.rConfirm.ButtonColor = System.Drawing.Color.FromArgb(((int)(((byte)(23)))), ((int)(((byte)(108)))), ((int)(((byte)(167)))));
            this.rConfirm.DisabledColor = System.Drawing.Color.Gray;
            this.rConfirm.DisabledForeColor = System.Drawing.Color.DimGray;
            this.rConfirm.FillBackColor = true;
            this.rConfirm.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.rConfirm.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(56)))), ((int)(((byte)(52)))), ((int)(((byte)(49)))));
            this.rConfirm.HintText = "";
            this.rConfirm.Location = new System.Drawing.Point(10, 48);
            this.rConfirm.Name = "rConfirm";
            this.rConfirm.Size = new System.Drawing.Size(150, 24);
            this.rConfirm.TabIndex = 111;
            this.rConfirm.Text = "#Обновление лицензии";
            this.rConfirm.CheckedChanged += new System.EventHandler(this.r_CheckedChanged);
            // 
            // rActivation
            // 
            this.rActivation.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rActivation.AutoSize = true;
            this.rActivation.ButtonColor = System.Drawing.Color.FromArgb(((int)(((byte)(23)))), ((int)(((byte)(108)))), ((int)(((byte)(167)))));
            this.rActivation.DisabledColor = System.Drawing.Color.Gray;
            this.rActivation.DisabledForeColor = System.Drawing.Color.DimGray;
            this.rActivation.FillBackColor = true;
            this.rActivation.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.rActivation.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(56)))), ((int)(((byte)(52)))), ((int)(((byte)(49)))));
            this.rActivation.HintText = "#необходимо пройти все этапы активации";
            this.rActivation.Location = new System.Drawing.Point(10, 72);
            this.rActivation.Name = "rActivation";
            this.rActivation.Size = new System.Drawing.Size(369, 24);
            this.rActivation.TabIndex = 112;
            this.rActivation.Text = "#Новая регистрация";
            this.rActivation.CheckedChanged += new System.EventHandler(this.r_CheckedChanged);
            // 
            // lblDescr
            // 
            this.lblDescr.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblDescr.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblDescr.Location = new System.Drawing.Point(8, 128);
            this.lblDescr.Name = "lblDescr";
            this.lblDescr.Size = new System.Drawing.Size(352, 256);
            this.lblDescr.TabIndex = 22;
            this.lblDescr.Text = "#Для обновления действующей лицензии достаточно бла бла бла";
            // 
            // bvl1
            // 
            this.bvl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.bvl1.BevelType = galriTra.Activation.Components.EBevelType.LineBottom;
            this.bvl1.ForeColor = System.Drawing.Color.Gray;
            this.bvl1.LineColor = System.Drawing.Color.DarkGray;
            this.bvl1.LineDashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            this.bvl1.LineMargin = 0;
            this.bvl1.Location = new System.Drawing.Point(8, 104);
            this.bvl1.Name = "bvl1";
            this.bvl1.Size = new System.Drawing.Size(352, 8);
            this.bvl1.TabIndex = 113;
            // 
            // L03_OperationMode
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.bvl1);
            this.Controls.Add(this.lblH1);
            this.Controls.Add(this.rConfirm);
            this.Controls.Add(this.rActivation);
            this.Controls.Add(this.lblDescr);
            this.Name = "L03_OperationMode";
            this.Size = new System.Drawing.Size(384, 392);
            this.ResumeLayout(false);
        }
		#endregion
        
        private void SetLanguage()
        {
            lblH1.Text = lanvaria.Objects.Lang.Get(m_LangPref + "header", "Выбор операции");
			// The starting description is the update text, the same text r_CheckedChanged shows
			// for rConfirm, even though no button is checked yet.
			var strDescr = "Обновление подразумевает соединение с сервером активаций и получение нового сертификата (файла-лицензии) для текущей действующей регистрации. Пароль для проведения этой операции не требуется. ";
			strDescr += "Эта периодическая обязательная процедура может производиться системой автоматически (если настроен доступ сервера в интернет).\n\n";
            strDescr += "Несмотря на то, что лицензия может быть бессрочной, каждый сертификат имеет ограниченный период действия (от одного месяца до одного года в зависимости от типа лицензии и способа привязки программного комплекса), и его обновление необходимо для продолжения работы системы по истечению срока его действия. Ограничение текущего сертификата вы можете посмотреть в разделе «Информации о лицензии».";
            // Each Lang.Get call pairs a key built from m_LangPref with built-in Russian text as
            // the default.
            lblDescr.Text = lanvaria.Objects.Lang.Get(m_LangPref + "confirm_description", strDescr);

            rActivation.Text = lanvaria.Objects.Lang.Get(m_LangPref + "ractivation", "Новая регистрация");
            rActivation.HintText = lanvaria.Objects.Lang.Get(m_LangPref + "ractivation_hint", "необходимо пройти все этапы активации");

            rConfirm.Text = lanvaria.Objects.Lang.Get(m_LangPref + "rconfirm", "Обновление существующей лицензии");
            rConfirm.HintText = lanvaria.Objects.Lang.Get(m_LangPref + "rconfirm_hint", "");
        }

		public int SelectedOperationMode
		{
			get{return m_SelectedOperationMode;}
			set{
				m_SelectedOperationMode = value;
				// Only 1 and 2 check a button; any other value is stored but leaves the buttons
				// unchanged. When the checked button raises CheckedChanged, r_CheckedChanged
				// writes the code again and updates lblDescr.
				switch(value)
				{
					case 1:
						rActivation.Checked = true;
						break;
					case 2:
						rConfirm.Checked = true;
						break;
				}

			}
		}


		private void r_CheckedChanged(object sender, System.EventArgs e)
		{
			if(m_IsSelfChange)return;
			// Raised before the loop, because each Checked = false below can re-enter this
			// handler.
			m_IsSelfChange = true;


			galriTra.Activation.Components.ORadioButton radioButton = sender as galriTra.Activation.Components.ORadioButton;

			// find and deactivate all other rButtons
			for(int i=0; i<this.Controls.Count; i++)
			{
				galriTra.Activation.Components.ORadioButton radioButton2Reset = this.Controls[i] as galriTra.Activation.Components.ORadioButton;
				// Unchecks every ORadioButton child except the sender, which leaves at most the
				// sender checked.
				if(radioButton2Reset!=null && radioButton2Reset != radioButton)
					radioButton2Reset.Checked = false;
			}

			// Cleared before the description update, so later user clicks are handled again.
			m_IsSelfChange = false;

			// Only the sender decides the code: rActivation maps to 1, and any other sender maps
			// to 2 with the update description.
			if(radioButton == rActivation)
			{
				m_SelectedOperationMode = 1;
				var strDescr = "Повторная активация при текущей действующей лицензии дает возможность сменить регистрационный номер и привязать программный комплекс к другому объекту (серверу или ключу защиты). Требует повторного введения регистрационных данных и пароля. Процедура активации в любом случае производит обновление лицензионного сертификата.";
				lblDescr.Text = lanvaria.Objects.Lang.Get(m_LangPref + "activation_description", strDescr);
			}
			else
			{
				m_SelectedOperationMode = 2;
				var strDescr = "Обновление подразумевает соединение с сервером активаций и получения нового сертификата (файла-лицензии) для текущей действующей регистрации. Пароль для проведения этой операции не требуется. ";
				strDescr += "Эта периодическая обязательная процедура может производиться системой автоматически (если настроен доступ сервера в интернет).\n\n";
				strDescr += "Несмотря на то, что лицензия может быть бессрочной, каждый сертификат имеет ограниченный период действия (от одного месяца до одного года в зависимости от типа лицензии и способа привязки программного комплекса), и его обновление необходимо для продолжения работы системы по истечению срока его действия. Ограничение текущего сертификата вы можете посмотреть в разделе «Информации о лицензии».";
				lblDescr.Text = lanvaria.Objects.Lang.Get(m_LangPref + "confirm_description", strDescr);
			}

		}
	}
}
