/*
 * Shows a dialog where the user picks one of three script types with radio boxes and types a
 * script name. The constructor tints the tab, radio boxes, name border and both buttons from the
 * color group it is given, and loads the captions through Lang.Get under a shared key prefix. The
 * three boxes are kept mutually exclusive by hand in one shared handler. Every change to the name
 * or the type re-evaluates whether OK is enabled. Callers read the result through SelectedName and
 * SelectedType.
 */
using System;
using galriTra.Controls;
using System.ComponentModel;
using System.Windows.Forms;
using lanvaria.Objects;
using lanvaria.Service;
using System.Drawing;
using lanvaria.Service.ScriptLogicSpace;

namespace galriTra.Management.ScriptRedactors
{
    public class CreationForm : PropertyForm
    {
        /// <summary>
        /// Index into ClientColors.c_MainColor that picks the theme color for every tinted control.
        /// </summary>
        protected EColorGroup m_ColorGroup;
        /// <summary>
        /// Guard flag that is true while rBox_CheckedChanged rewrites the Checked states, so the
        /// events those writes raise return at once instead of re-entering the handler.
        /// </summary>
        private bool m_donttouch;
        /// <summary>
        /// Prefix for localization keys, so "header" is looked up as
        /// "cli.modules.admin.scripts.forms.create.header".
        /// </summary>
        private string m_LangPref = "cli.modules.admin.scripts.forms.create.";

        public CreationForm(EColorGroup cg)
        {
            // Must run first, because it creates the controls the following lines color and
            // caption.
            this.InitializeComponent();
            this.SetLanguage();
            m_ColorGroup = cg;
            Tab.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            rIVR.CyrcleColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            rIVR.MarkColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            rDialog.CyrcleColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            rDialog.MarkColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            rService.CyrcleColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            rService.MarkColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            NameEdit.Properties.Appearance.BorderColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            BtnOk.UseColorGroup = true;
            BtnOk.ColorGroup = m_ColorGroup;
            BtnCancel.UseColorGroup = true;
            BtnCancel.ColorGroup = m_ColorGroup;
            // OK stays disabled until UpdateOkVisible sees both a name and a checked type.
            BtnOk.Enabled = false;
            Tab.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "header","Создание");
            UpdateSizesLow();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.lblType         = new galriTra.Controls.lanvariaLabel();
            this.rIVR            = new galriTra.Controls.lanvariaRadioBox();
            this.rDialog         = new galriTra.Controls.lanvariaRadioBox();
            this.NameEdit        = new galriTra.Controls.lanvariaTextEdit2();
            this.rService        = new galriTra.Controls.lanvariaRadioBox();
            this.lblName         = new galriTra.Controls.lanvariaLabel();
            this.MainPanel.SuspendLayout();
            this.FormPanelMain.SuspendLayout();
            // 
            // Tab
            // 
            this.Tab.Name = "Tab";
            this.Tab.Size = new System.Drawing.Size(320, 48);
            // 
            //  BtnOk
            // 
            this.BtnOk.Location = new System.Drawing.Point(-16, 258);
            this.BtnOk.Name = "BtnOk";
            this.BtnOk.Size = new System.Drawing.Size(97, 24);
            // 
            // BtnCancel
            // 
            this.BtnCancel.Location = new System.Drawing.Point(96, 258);
            this.BtnCancel.Name = "BtnCancel";
            // 
            // BVL
            // 
            this.BVL.Location = new System.Drawing.Point(24, 234);
            this.BVL.Name = "BVL";
            this.BVL.Size = new System.Drawing.Size(178, 2);
            // 
            // MainPanel
            // 
            this.MainPanel.Controls.Add(this.rIVR);
            this.MainPanel.Controls.Add(this.lblType);
            this.MainPanel.Controls.Add(this.rDialog);
            this.MainPanel.Controls.Add(this.NameEdit);
            this.MainPanel.Controls.Add(this.rService);
            this.MainPanel.Controls.Add(this.lblName);
            this.MainPanel.Name = "MainPanel";
            this.MainPanel.Size = new System.Drawing.Size(322, 176);
            // 
            // FormPanelMain
            // 
            this.FormPanelMain.Name = "FormPanelMain";
            this.FormPanelMain.Size = new System.Drawing.Size(320, 296);
            // 
            // lblType
            // 
            this.lblType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lblType.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblType.Location = new System.Drawing.Point(40, 32);
            this.lblType.Name = "lblType";
            this.lblType.Size = new System.Drawing.Size(264, 16);
            this.lblType.TabIndex = 1;
            this.lblType.Text = "#Тип сценария:";
            // 
            // rIVR
            // 
            this.rIVR.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.rIVR.ColorGroup = galriTra.Controls.EColorGroup.Default;
            this.rIVR.CyrcleColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
            this.rIVR.Diameter = 13;
            this.rIVR.DisabledColor = System.Drawing.Color.LightGray;
            this.rIVR.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.rIVR.GrayText = "";
            this.rIVR.Location = new System.Drawing.Point(72, 56);
            this.rIVR.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
            this.rIVR.Name = "rIVR";
            this.rIVR.Size = new System.Drawing.Size(232, 24);
            this.rIVR.TabIndex = 2;
            this.rIVR.Text = "#IVR";
            this.rIVR.UseColorGroup = false;
            this.rIVR.CheckedChanged += new System.EventHandler(this.rBox_CheckedChanged);
            // 
            // rDialog
            // 
            this.rDialog.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.rDialog.ColorGroup = galriTra.Controls.EColorGroup.Default;
            this.rDialog.CyrcleColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
            this.rDialog.Diameter = 13;
            this.rDialog.DisabledColor = System.Drawing.Color.LightGray;
            this.rDialog.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.rDialog.GrayText = "";
            this.rDialog.Location = new System.Drawing.Point(72, 80);
            this.rDialog.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
            this.rDialog.Name = "rDialog";
            this.rDialog.Size = new System.Drawing.Size(232, 24);
            this.rDialog.TabIndex = 2;
            this.rDialog.Text = "#Диалоговый";
            this.rDialog.UseColorGroup = false;
            this.rDialog.CheckedChanged += new System.EventHandler(this.rBox_CheckedChanged);
            // 
            // NameEdit
            // 
            this.NameEdit.AutoSize = false;
            this.NameEdit.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.NameEdit.ColorGroup = galriTra.Controls.EColorGroup.Default;
            this.NameEdit.EditValue = "";
            this.NameEdit.Location = new System.Drawing.Point(70, 176);
            this.NameEdit.MainColor = System.Drawing.Color.Empty;
            this.NameEdit.Name = "NameEdit";
            this.NameEdit.SelectionLength = 0;
            this.NameEdit.SelectionStart = 0;
            this.NameEdit.Size = new System.Drawing.Size(320, 19);
            this.NameEdit.TabIndex = 0;
            this.NameEdit.UseColorGroup = false;
            this.NameEdit.EditValueChanged += new System.EventHandler(this.NameEdit_EditValueChanged);
            // 
            // rService
            // 
            this.rService.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.rService.ColorGroup = galriTra.Controls.EColorGroup.Default;
            this.rService.CyrcleColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
            this.rService.Diameter = 13;
            this.rService.DisabledColor = System.Drawing.Color.LightGray;
            this.rService.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.rService.GrayText = "";
            this.rService.Location = new System.Drawing.Point(72, 104);
            this.rService.MarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(74)))), ((int)(((byte)(67)))));
            this.rService.Name = "rService";
            this.rService.Size = new System.Drawing.Size(232, 24);
            this.rService.TabIndex = 2;
            this.rService.Text = "#Служебный";
            this.rService.UseColorGroup = false;
            this.rService.CheckedChanged += new System.EventHandler(this.rBox_CheckedChanged);
            // 
            // lblName
            // 
            this.lblName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lblName.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblName.Location = new System.Drawing.Point(48, 152);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(256, 16);
            this.lblName.TabIndex = 1;
            this.lblName.Text = "#Название сценария:";
            // 
            // CreationForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(422, 350);
            this.Name = "CreationForm";
            this.MainPanel.ResumeLayout(false);
            this.FormPanelMain.ResumeLayout(false);
        }

        private lanvariaLabel lblType;
        private lanvariaRadioBox rIVR;
        private lanvariaRadioBox rDialog;
        private lanvariaTextEdit2 NameEdit;
        private lanvariaRadioBox rService;
        private lanvariaLabel lblName;
        private System.ComponentModel.Container components;

        private void SetLanguage()
        {
            lblType.Text = lanvaria.Objects.Lang.Get(m_LangPref + "scripttype","Тип сценария:");
            rIVR.Text = lanvaria.Objects.Lang.Get(m_LangPref + "ivr","IVR");
            rDialog.Text = lanvaria.Objects.Lang.Get(m_LangPref + "dlg","Диалоговый");
            rService.Text = lanvaria.Objects.Lang.Get(m_LangPref + "svc","Служебный");
            lblName.Text = lanvaria.Objects.Lang.Get(m_LangPref + "scriptname","Название сценария:");
        }

        public string SelectedName
        {
            // Every dot in the typed name becomes an underscore, so "a.b" is returned as "a_b".
            // The setter stores the text unchanged.
            get { return NameEdit.Text.Replace(".","_"); }
            set { NameEdit.Text = value; }
        }

        public lanvaria.Service.ScriptLogicSpace.EScriptType SelectedType
        {
            set
            {
                // Setting Checked fires rBox_CheckedChanged, which unchecks the other two boxes. A
                // value outside these three cases leaves the boxes as they are.
                switch (value)
                {
                    case EScriptType.IVRScript:
                        rIVR.Checked = true;
                        break;
                    case EScriptType.DialogScript:
                        rDialog.Checked = true;
                        break;
                    case EScriptType.ServiceScript:
                        rService.Checked = true;
                        break;
                }
            }
            get
            {
                if (rIVR.Checked)
                    return EScriptType.IVRScript;
                if (rDialog.Checked)
                    return EScriptType.DialogScript;
                if (rService.Checked)
                    return EScriptType.ServiceScript;
                // With no box checked this falls back to IVRScript, although OK is disabled in
                // that state.
                return EScriptType.IVRScript;
            }
        }

        private void rBox_CheckedChanged(object sender, System.EventArgs e)
        {
            if (m_donttouch == true) return;
            lanvariaRadioBox me = sender as lanvariaRadioBox;

            // Clears all three boxes and then rechecks the sender, so exactly one stays checked.
            // The flag stops the CheckedChanged events these assignments raise from recursing.
            m_donttouch = true;
            rIVR.Checked = false;
            rDialog.Checked = false;
            rService.Checked = false;
            me.Checked = true;
            m_donttouch = false;

            UpdateOkVisible();
        }


        private void NameEdit_EditValueChanged(object sender, EventArgs e)
        {

            UpdateOkVisible();
        }

        private void UpdateOkVisible()
        {

            // OK is enabled only when the name is non-empty and one of the three type boxes is
            // checked.
            if (NameEdit.Text.Length > 0)
            {
                if (rIVR.Checked || rDialog.Checked || rService.Checked)
                {
                    BtnOk.Enabled = true;
                }
                else
                {
                    BtnOk.Enabled = false;
                }
            }
            else
            {
                BtnOk.Enabled = false;
            }
        }

    }
}
