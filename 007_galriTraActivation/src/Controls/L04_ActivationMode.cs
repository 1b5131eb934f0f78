/*
 * A WinForms step page that asks whether the license certificate is obtained automatically or
 * manually. Two radio buttons share one CheckedChanged handler. The handler keeps them exclusive,
 * stores the matching EAActivationType and raises OnTypeSelected with CanProceed set to true.
 * Assigning ActivatedProductInfo reruns SetLanguage, so the second description can show that
 * product's ConceptName.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Activation.Components;

namespace galriTra.Activation.Controls
{
	public class L04_ActivationMode : System.Windows.Forms.UserControl
	{
		private galriTra.Activation.Components.OLabel lblH1;
		private galriTra.Activation.Components.ORadioButton rAuto;
		private galriTra.Activation.Components.ORadioButton rManual;
		private galriTra.Activation.Components.OLabel lblStageDescription1;
        private string m_LangPref = "activation.label.l04.";
		private galriTra.Activation.Components.OLabel lblStageDescription2;
		private galriTra.Activation.Components.OLabel lblAction;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Reads Auto before any button is clicked, even though neither radio button is checked at
		/// that point.
		/// </summary>
		private EAActivationType m_SelectedActivationType = EAActivationType.Auto;
		/// <summary>
		/// Null until a caller assigns ActivatedProductInfo; while it is null, SetLanguage
		/// substitutes an empty string for the product name.
		/// </summary>
		private AProductInfo m_ActivatedProductInfo=null;



		private bool m_IsSelfChange = false;


		/// <summary>
		/// Raised after every handled button change. It carries an EventArgsCanProceed, so
		/// subscribers can cast the args to learn whether the wizard may go on.
		/// </summary>
		public event System.EventHandler OnTypeSelected=null;


		public L04_ActivationMode()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
            // Runs while m_ActivatedProductInfo is still null, so the placeholder is filled with
            // "" until the property is set.
            SetLanguage();
			
			lblH1.Font = CGraphicA.GetFont("Tahoma",9,FontStyle.Bold);
			rAuto.Font = CGraphicA.GetFont(8.25f);
			rManual.Font = CGraphicA.GetFont(8.25f);

			lblH1.ForeColor = Color.Black;
			lblStageDescription1.ForeColor = Color.Black;
			lblStageDescription2.ForeColor = Color.Black;
			lblAction.ForeColor = Color.Black;

			rAuto.ButtonColor	= CGraphicA.ColorBorder;
			rAuto.ForeColor		= CGraphicA.ColorFore;
			rAuto.DisabledColor = Color.Gray;

			rManual.ButtonColor	= CGraphicA.ColorBorder;
			rManual.ForeColor	= CGraphicA.ColorFore;
			rManual.DisabledColor = Color.Gray;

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
            this.rAuto = new galriTra.Activation.Components.ORadioButton();
            this.rManual = new galriTra.Activation.Components.ORadioButton();
            this.lblStageDescription1 = new galriTra.Activation.Components.OLabel();
            this.lblStageDescription2 = new galriTra.Activation.Components.OLabel();
            this.lblAction = new galriTra.Activation.Components.OLabel();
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
            this.lblH1.Text = "#Выбор способа активации";
            // 
            // rAuto
            // 
            this.rAuto.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rAuto.AutoSize = true;
            this.rAuto.ButtonColor = System.Drawing.Color.FromArgb(((int)(((byte)(23)))), ((int)(((byte)(108)))), ((int)(((byte)(167)))));
            this.rAuto.DisabledColor = System.Drawing.Color.Gray;
            this.rAuto.DisabledForeColor = System.Drawing.Color.DimGray;
            this.rAuto.FillBackColor = true;
            this.rAuto.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.rAuto.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(56)))), ((int)(((byte)(52)))), ((int)(((byte)(49)))));
            this.rAuto.HintText = "#необходимо подключение к интернет";
            this.rAuto.Location = new System.Drawing.Point(10, 152);
            this.rAuto.Name = "rAuto";
            this.rAuto.Size = new System.Drawing.Size(336, 24);
            this.rAuto.TabIndex = 111;
            this.rAuto.Text = "#Автоматический";
            this.rAuto.CheckedChanged += new System.EventHandler(this.r_CheckedChanged);
            // 
            // rManual
            // 
            this.rManual.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rManual.AutoSize = true;
            this.rManual.ButtonColor = System.Drawing.Color.FromArgb(((int)(((byte)(23)))), ((int)(((byte)(108)))), ((int)(((byte)(167)))));
            this.rManual.DisabledColor = System.Drawing.Color.Gray;
            this.rManual.DisabledForeColor = System.Drawing.Color.DimGray;
            this.rManual.FillBackColor = true;
            this.rManual.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.rManual.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(56)))), ((int)(((byte)(52)))), ((int)(((byte)(49)))));
            this.rManual.HintText = "файл получается на сайте";
            this.rManual.Location = new System.Drawing.Point(10, 176);
            this.rManual.Name = "rManual";
            this.rManual.Size = new System.Drawing.Size(222, 24);
            this.rManual.TabIndex = 112;
            this.rManual.Text = "#Ручной";
            this.rManual.CheckedChanged += new System.EventHandler(this.r_CheckedChanged);
            // 
            // lblStageDescription1
            // 
            this.lblStageDescription1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblStageDescription1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblStageDescription1.Location = new System.Drawing.Point(8, 48);
            this.lblStageDescription1.Name = "lblStageDescription1";
            this.lblStageDescription1.Size = new System.Drawing.Size(360, 32);
            this.lblStageDescription1.TabIndex = 22;
            this.lblStageDescription1.Text = "#Для работы программы необходим файл лицензии бла бла бла...";
            // 
            // lblStageDescription2
            // 
            this.lblStageDescription2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblStageDescription2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblStageDescription2.Location = new System.Drawing.Point(8, 88);
            this.lblStageDescription2.Name = "lblStageDescription2";
            this.lblStageDescription2.Size = new System.Drawing.Size(360, 40);
            this.lblStageDescription2.TabIndex = 23;
            this.lblStageDescription2.Text = "#Он может быть получен в автоматическом режиме бла бла бла...";
            // 
            // lblAction
            // 
            this.lblAction.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblAction.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.lblAction.Location = new System.Drawing.Point(8, 128);
            this.lblAction.Name = "lblAction";
            this.lblAction.Size = new System.Drawing.Size(360, 16);
            this.lblAction.TabIndex = 24;
            this.lblAction.Text = "#Способ получения файла лицензии:";
            // 
            // L04_ActivationMode
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.lblH1);
            this.Controls.Add(this.rAuto);
            this.Controls.Add(this.rManual);
            this.Controls.Add(this.lblStageDescription1);
            this.Controls.Add(this.lblStageDescription2);
            this.Controls.Add(this.lblAction);
            this.Name = "L04_ActivationMode";
            this.Size = new System.Drawing.Size(384, 392);
            this.ResumeLayout(false);

		}
		#endregion

        private void SetLanguage()
        {
            lblH1.Text = lanvaria.Objects.Lang.Get(m_LangPref + "header", "Выбор способа активации");
            var strDescr = "Для работы программы необходим файл лицензионного сертификата, получаемый через интернет.";
            lblStageDescription1.Text = lanvaria.Objects.Lang.Get(m_LangPref + "description1",strDescr);
            strDescr =
                @"Он может быть получен системой в автоматическом режиме или вручную, если на компьютере с установленным сервером {0} отсутствует подключение к интернет.";
            strDescr = lanvaria.Objects.Lang.Get(m_LangPref + "description2", strDescr);
            // The localized template must keep {0} as its only format item, because String.Format
            // fills it with ConceptName or "".
            lblStageDescription2.Text = String.Format(strDescr, m_ActivatedProductInfo == null ? "" : m_ActivatedProductInfo.ConceptName);
            lblAction.Text = lanvaria.Objects.Lang.Get(m_LangPref + "action", "Способ получения файла лицензии:");
            rAuto.Text = lanvaria.Objects.Lang.Get(m_LangPref + "rauto", "Автоматический");
            rAuto.HintText = lanvaria.Objects.Lang.Get(m_LangPref + "rauto_hint", "необходимо подключение к интернет");

            rManual.Text = lanvaria.Objects.Lang.Get(m_LangPref + "rmanual", "Ручной");
            rManual.HintText = lanvaria.Objects.Lang.Get(m_LangPref + "rmanual_hint", "файл получается на сайте");
        }
		public EAActivationType SelectedActivationType
		{
			get{return m_SelectedActivationType;}
		}

		public AProductInfo ActivatedProductInfo
		{
			get{return m_ActivatedProductInfo;}
			set
			{
                m_ActivatedProductInfo = value;
			    // Rebuilds all texts so lblStageDescription2 picks up the new product's
			    // ConceptName.
			    SetLanguage();
			}
		}

		private void r_CheckedChanged(object sender, System.EventArgs e)
		{

			if(m_IsSelfChange)return;
			// Guards against the re-entrant CheckedChanged events raised by the unchecking loop
			// below.
			m_IsSelfChange = true;


			ORadioButton radioButton = sender as ORadioButton;

			// find and deactivate all other rButtons
			for(int i=0; i<this.Controls.Count; i++)
			{
				ORadioButton radioButton2Reset = this.Controls[i] as ORadioButton;
				if(radioButton2Reset!=null && radioButton2Reset != radioButton)
					radioButton2Reset.Checked = false;
			}

			m_IsSelfChange = false;

			// Any sender other than rAuto, rManual included, yields Manual.
			if(radioButton == rAuto)
				m_SelectedActivationType = EAActivationType.Auto;
			else
				m_SelectedActivationType = EAActivationType.Manual;

			if(OnTypeSelected!=null)
			{
				EventArgsCanProceed canProceedArgs = new EventArgsCanProceed();
				// Always true here: choosing either method allows the wizard to proceed.
				canProceedArgs.CanProceed = true;
				OnTypeSelected(this,canProceedArgs);
			}

		}

	}
}
