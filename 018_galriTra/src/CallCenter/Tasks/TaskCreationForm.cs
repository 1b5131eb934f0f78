/*
 * A dialog for creating a task: the user types a task name and picks one of four task types, which
 * are exposed as indices 0 to 3 through SelectedType. The constructor tints the radio boxes, the
 * name border and both buttons with the main colour of the given colour group. rBox_CheckedChanged
 * makes the four radio boxes exclusive by hand, using a re-entrancy flag. Each change to a box or
 * to the name goes through UpdateOkVisible, which keeps Ok disabled until the name is non-empty
 * and a type is checked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using galriTra.Controls;

namespace galriTra.CallCenter.Tasks
{
    public class TaskCreationForm : PropertyForm
    {
        private lanvariaTextEdit2 NameEdit;
		protected EColorGroup m_ColorGroup;
		private galriTra.Controls.lanvariaRadioBox rCallOut;
		private galriTra.Controls.lanvariaRadioBox rCallIn;
		private galriTra.Controls.lanvariaRadioBox rTextOut;
		private galriTra.Controls.lanvariaRadioBox rTextIn;
		private System.ComponentModel.Container components = null;
		private galriTra.Controls.lanvariaLabel lblType;
		private galriTra.Controls.lanvariaLabel lblName;
		/// <summary>
		/// Prefix for the language keys; each Lang.Get call appends a key such as "header" and
		/// passes the built-in text as the default.
		/// </summary>
		private string m_LangPref = "cli.modules.cc.tasks.createform.";
        public TaskCreationForm(EColorGroup cg)
        {
            InitializeComponent();
			// Overwrites the designer texts with localized ones, so it must run after
			// InitializeComponent has created the controls.
			SetLanguage();

            m_ColorGroup = cg;
            // The enum value is cast to int and used as an index into the c_MainColor array, so
            // every group value needs a matching entry.
            Tab.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            rCallOut.CyrcleColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            rCallOut.MarkColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            rCallIn.CyrcleColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            rCallIn.MarkColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            rTextOut.CyrcleColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            rTextOut.MarkColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			rTextIn.CyrcleColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			rTextIn.MarkColor = ClientColors.c_MainColor[(int)m_ColorGroup];
			
			NameEdit.Properties.Appearance.BorderColor = ClientColors.c_MainColor[(int)m_ColorGroup];

			BtnOk.UseColorGroup = true;
            BtnOk.ColorGroup = m_ColorGroup;

			BtnCancel.UseColorGroup = true;
			BtnCancel.ColorGroup = m_ColorGroup;

			// Ok starts disabled, because a fresh form has an empty name and no type checked.
			BtnOk.Enabled = false;

			Tab.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "header", "Создание");
			UpdateSizesLow();
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        //////////////////////////////////////////////////////////////////////////
        private void InitializeComponent()
        {
			this.lblType = new galriTra.Controls.lanvariaLabel();
			this.rCallOut = new galriTra.Controls.lanvariaRadioBox();
			this.rCallIn = new galriTra.Controls.lanvariaRadioBox();
			this.NameEdit = new galriTra.Controls.lanvariaTextEdit2();
			this.rTextOut = new galriTra.Controls.lanvariaRadioBox();
			this.lblName = new galriTra.Controls.lanvariaLabel();
			this.rTextIn = new galriTra.Controls.lanvariaRadioBox();
			this.MainPanel.SuspendLayout();
			this.FormPanelMain.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.NameEdit.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// Tab
			// 
			this.Tab.Name = "Tab";
			this.Tab.Size = new System.Drawing.Size(326, 48);
			// 
			// BtnOk
			// 
			this.BtnOk.Location = new System.Drawing.Point(-24, 264);
			this.BtnOk.Name = "BtnOk";
			// 
			// BtnCancel
			// 
			this.BtnCancel.Location = new System.Drawing.Point(128, 264);
			this.BtnCancel.Name = "BtnCancel";
			// 
			// BVL
			// 
			this.BVL.Location = new System.Drawing.Point(24, 256);
			this.BVL.Name = "BVL";
			this.BVL.Size = new System.Drawing.Size(88, 2);
			// 
			// MainPanel
			// 
			this.MainPanel.Controls.Add(this.rCallOut);
			this.MainPanel.Controls.Add(this.lblType);
			this.MainPanel.Controls.Add(this.rCallIn);
			this.MainPanel.Controls.Add(this.NameEdit);
			this.MainPanel.Controls.Add(this.rTextOut);
			this.MainPanel.Controls.Add(this.lblName);
			this.MainPanel.Controls.Add(this.rTextIn);
			this.MainPanel.Name = "MainPanel";
			this.MainPanel.Size = new System.Drawing.Size(326, 190);
			// 
			// FormPanelMain
			// 
			this.FormPanelMain.Name = "FormPanelMain";
			this.FormPanelMain.Size = new System.Drawing.Size(326, 302);
			this.FormPanelMain.Paint += new System.Windows.Forms.PaintEventHandler(this.FormPanelMain_Paint);
			// 
			// lblType
			// 
			this.lblType.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblType.Location = new System.Drawing.Point(40, 24);
			this.lblType.Name = "lblType";
			this.lblType.Size = new System.Drawing.Size(88, 16);
			this.lblType.TabIndex = 1;
			this.lblType.Text = "#Тип задачи:";
			// 
			// rCallOut
			// 
			this.rCallOut.ColorGroup = galriTra.Controls.EColorGroup.cgCommon;
			this.rCallOut.CyrcleColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
			this.rCallOut.Diameter = 13;
			this.rCallOut.DisabledColor = System.Drawing.Color.LightGray;
			this.rCallOut.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.rCallOut.GrayText = "";
			this.rCallOut.Location = new System.Drawing.Point(72, 48);
			this.rCallOut.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
			this.rCallOut.Name = "rCallOut";
			this.rCallOut.Size = new System.Drawing.Size(240, 24);
			this.rCallOut.TabIndex = 2;
			this.rCallOut.Text = "#Исходящее голосовое оповещение";
			this.rCallOut.UseColorGroup = false;
			this.rCallOut.CheckedChanged += new System.EventHandler(this.rBox_CheckedChanged);
			// 
			// rCallIn
			// 
			this.rCallIn.ColorGroup = galriTra.Controls.EColorGroup.cgCommon;
			this.rCallIn.CyrcleColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
			this.rCallIn.Diameter = 13;
			this.rCallIn.DisabledColor = System.Drawing.Color.LightGray;
			this.rCallIn.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.rCallIn.GrayText = "";
			this.rCallIn.Location = new System.Drawing.Point(72, 72);
			this.rCallIn.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
			this.rCallIn.Name = "rCallIn";
			this.rCallIn.Size = new System.Drawing.Size(240, 24);
			this.rCallIn.TabIndex = 2;
			this.rCallIn.Text = "#Прием звонков";
			this.rCallIn.UseColorGroup = false;
			this.rCallIn.CheckedChanged += new System.EventHandler(this.rBox_CheckedChanged);
			// 
			// NameEdit
			// 
			this.NameEdit.EditValue = "";
			this.NameEdit.ColorGroup = galriTra.Controls.EColorGroup.cgCommon;
			this.NameEdit.AutoSize = false;
			this.NameEdit.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			this.NameEdit.Location = new System.Drawing.Point(70, 184);
			this.NameEdit.MainColor = System.Drawing.Color.Empty;
			this.NameEdit.Name = "NameEdit";
			this.NameEdit.SelectionLength = 0;
			this.NameEdit.SelectionStart = 0;
			this.NameEdit.Size = new System.Drawing.Size(320, 19);
			this.NameEdit.TabIndex = 0;
			this.NameEdit.UseColorGroup = false;
			this.NameEdit.EditValueChanged += new System.EventHandler(this.NameEdit_EditValueChanged);
			// 
			// rTextOut
			// 
			this.rTextOut.ColorGroup = galriTra.Controls.EColorGroup.cgCommon;
			this.rTextOut.CyrcleColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
			this.rTextOut.Diameter = 13;
			this.rTextOut.DisabledColor = System.Drawing.Color.LightGray;
			this.rTextOut.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.rTextOut.GrayText = "";
			this.rTextOut.Location = new System.Drawing.Point(72, 96);
			this.rTextOut.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
			this.rTextOut.Name = "rSmsOut";
			this.rTextOut.Size = new System.Drawing.Size(248, 24);
			this.rTextOut.TabIndex = 2;
			this.rTextOut.Text = "#Рассылка текстовых сообщений";
			this.rTextOut.UseColorGroup = false;
			this.rTextOut.CheckedChanged += new System.EventHandler(this.rBox_CheckedChanged);
			// 
			// lblName
			// 
			this.lblName.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.lblName.Location = new System.Drawing.Point(48, 160);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(184, 16);
			this.lblName.TabIndex = 1;
			this.lblName.Text = "#Наименование задачи:";
			// 
			// rTextIn
			// 
			this.rTextIn.ColorGroup = galriTra.Controls.EColorGroup.cgCommon;
			this.rTextIn.CyrcleColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
			this.rTextIn.Diameter = 13;
			this.rTextIn.DisabledColor = System.Drawing.Color.LightGray;
			this.rTextIn.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.rTextIn.GrayText = "";
			this.rTextIn.Location = new System.Drawing.Point(72, 120);
			this.rTextIn.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
			this.rTextIn.Name = "rSmsIn";
			this.rTextIn.Size = new System.Drawing.Size(248, 24);
			this.rTextIn.TabIndex = 2;
			this.rTextIn.Text = "#Прием текстовых сообщений";
			this.rTextIn.UseColorGroup = false;
			this.rTextIn.CheckedChanged += new System.EventHandler(this.rBox_CheckedChanged);
			// 
			// TaskCreationForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(422, 350);
			this.Name = "TaskCreationForm";
			this.MainPanel.ResumeLayout(false);
			this.FormPanelMain.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.NameEdit.Properties)).EndInit();
			this.ResumeLayout(false);
		}
        //////////////////////////////////////////////////////////////////////////
        #endregion

		private void SetLanguage()
		{
			lblType.Text = lanvaria.Objects.Lang.Get(m_LangPref + "tasktype", "Тип задачи:");
			rCallOut.Text = lanvaria.Objects.Lang.Get(m_LangPref + "voiceout", "Исходящее голосовое оповещение");
			rCallIn.Text = lanvaria.Objects.Lang.Get(m_LangPref + "voicein", "Прием звонков");
			rTextOut.Text = lanvaria.Objects.Lang.Get(m_LangPref + "textout", "Рассылка текстовых сообщений");
			rTextIn.Text = lanvaria.Objects.Lang.Get(m_LangPref + "textin", "Обработка текстовых сообщений");

			lblName.Text = lanvaria.Objects.Lang.Get(m_LangPref + "taskname", "Наименование задачи:");

		}

        public string SelectedName
        {
            set { NameEdit.Text = value; }
            get { return NameEdit.Text; }
        }

        /// <summary>
        /// Maps 0 to outgoing calls, 1 to incoming calls, 2 to outgoing text and 3 to incoming
        /// text; the setter ignores any other value.
        /// </summary>
        public int SelectedType
        {
            set
            {
                switch(value)
                {
                    case 0:
						rCallOut.Checked = true;
						break;
                    case 1:
						rCallIn.Checked = true;
						break;
                    case 2:
						rTextOut.Checked = true;
						break;
                    case 3:
						rTextIn.Checked = true;
						break;
                }
            }
            get
            {
                if(rCallOut.Checked)
                {
                    return 0;
                }
                else if(rCallIn.Checked)
                {
                    return 1;
                }
                else if(rTextOut.Checked)
                {
                    return 2;
                }
                else if(rTextIn.Checked)
                {
                    return 3;
                }
                // With no box checked this also returns 0, so the result cannot be told apart from
                // rCallOut being checked.
                return 0;
            }
        }


		/// <summary>
		/// Set while the handler clears and re-checks the boxes, so that any CheckedChanged raised
		/// by those assignments returns at once instead of recursing.
		/// </summary>
		private bool m_donttouch = false;
		private void rBox_CheckedChanged(object sender, EventArgs e)
		{
			if (m_donttouch)
				return;

			lanvariaRadioBox rb = sender as lanvariaRadioBox;
			m_donttouch = true;
			// Clears all four boxes and then re-checks the sender, so exactly one stays checked;
			// even a box that raised the event by being unchecked ends up checked.
			rCallOut.Checked = false;
			rCallIn.Checked = false;
			rTextOut.Checked = false;
			rTextIn.Checked = false;

			rb.Checked = true;
			m_donttouch = false;

			UpdateOkVisible();

		}

		private void NameEdit_EditValueChanged(object sender, EventArgs e)
		{
			UpdateOkVisible();
		}

		private void UpdateOkVisible()
		{
			// For example, the name "A" with rTextIn checked enables Ok, while an empty name
			// disables it whatever is checked.
			if (NameEdit.Text.Length > 0 && (rCallOut.Checked || rCallIn.Checked || 
				rTextOut.Checked || rTextIn.Checked))
			{
				BtnOk.Enabled = true;
			}
			else
				BtnOk.Enabled = false;

		}

		private void FormPanelMain_Paint(object sender, PaintEventArgs e)
		{

		}
        
    }
}
