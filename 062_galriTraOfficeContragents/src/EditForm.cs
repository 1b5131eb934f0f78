/*
 * Shows a property dialog with one tab, whose page is a CtrlEdit docked into the base form's
 * MainPanel and tinted by the colour group given to the constructor. Callers set IsEditNew, which
 * is passed through to the inner control, then call PrepareShowing with the contact row. After the
 * dialog closes they read the entered values through the CtrlEdit property. The tab, OK and Cancel
 * button colours are looked up in ClientColors arrays indexed by the colour group.
 */
using lanvaria.Data;
using System;
using System.Drawing;

namespace galriTra.Office.Contragents
{
    /// <summary>
    /// Summary description for EditForm.
    /// </summary>
    public class EditForm : galriTra.Controls.PropertyForm
    {
        private galriTra.Controls.EColorGroup m_ColorGroup;
        /// <summary>
        /// The page currently shown in MainPanel; it stays null until the first tab change and is
        /// used to hide the previous page.
        /// </summary>
        private System.Windows.Forms.Control m_CurrentCtrl;
        private CtrlEdit m_ctrlEdit;

        public CtrlEdit CtrlEdit
        {
            get
            {
                return m_ctrlEdit;
            }
        }

        public string Caption
        {
            get
            {
                // This reads and writes the tab strip's caption, not the window title.
                return Tab.Caption;
            }
            set
            {
                Tab.Caption = value;
            }
        }

        public bool IsEditNew
        {
            get
            {
                // Forwarded to the inner control; it must be set before PrepareShowing, because
                // that method reads it.
                return CtrlEdit.IsEditNew;
            }
            set
            {
                CtrlEdit.IsEditNew = value;
            }
        }

        private System.ComponentModel.Container components = null;

        //********************************************************************
        public EditForm(galriTra.Controls.EColorGroup eColorGroup)
        {
            InitializeComponent();
            m_ColorGroup = eColorGroup;
            // m_ColorGroup is assigned before InitCustom because InitCustom passes it to CtrlEdit
            // and uses it as an array index; InitCustom also relies on InitializeComponent having
            // already configured Tab, MainPanel and the buttons.
            InitCustom();
        }
        //********************************************************************
        private void InitCustom()
        {
            Tab.AddTab("Редактирование свойств");
            m_ctrlEdit = new CtrlEdit(m_ColorGroup);
            m_ctrlEdit.Dock = System.Windows.Forms.DockStyle.Fill;
            m_ctrlEdit.Visible = true;
            // Setting Parent places the control in MainPanel, and Dock Fill then fits its designed
            // 514 by 264 size to the panel's 508 by 264.
            m_ctrlEdit.Parent = MainPanel;


            //color 
            Tab.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
            BtnOk.BorderColor = ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
            BtnOk.BackColor = ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
            BtnOk.BackColor2 = ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];
            BtnOk.BackColor3 = ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];
            BtnCancel.BorderColor = ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
            BtnCancel.BackColor = ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
            BtnCancel.BackColor2 = ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];
            BtnCancel.BackColor3 = ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];

        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }


        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.Tab.Name = "Tab";
            this.Tab.Size = new System.Drawing.Size(506, 50);
            this.BtnOk.Location = new System.Drawing.Point(274, 333);
            this.BtnOk.Name = "BtnOk";
            this.BtnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.BtnCancel.Location = new System.Drawing.Point(386, 333);
            this.BtnCancel.Name = "BtnCancel";
            this.BVL.Location = new System.Drawing.Point(0, 316);
            this.BVL.Name = "BVL";
            this.BVL.Size = new System.Drawing.Size(508, 1);
            this.MainPanel.Name = "MainPanel";
            this.MainPanel.Size = new System.Drawing.Size(508, 264);
            this.AcceptButton = this.BtnOk;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.BtnCancel;
            this.ClientSize = new System.Drawing.Size(506, 374);
            this.KeyPreview = false;
            this.Name = "EditForm";
            this.ResumeLayout(false);

        }
        #endregion

        //override btn press
        #region btn press
        protected override void Tab_TabChange(object sender, System.EventArgs e)
        {
            // Only tab index 0 is mapped to a page, the edit control; the chosen page is
            // reattached to MainPanel and made visible.
            int SelectedIndex = Tab.ActiveTabIndex;
            System.Windows.Forms.Control Showing = null;
            switch (SelectedIndex)
            {
                case 0:
                    //edit ctrl
                    Showing = m_ctrlEdit;
                    break;
            }
            Showing.Visible = true;
            Showing.Parent = MainPanel;
            // The previous page is hidden only when it differs from the new one, so selecting the
            // same tab again leaves the edit control visible.
            if ((m_CurrentCtrl != null) && (m_CurrentCtrl != Showing))
            {
                m_CurrentCtrl.Hide();
            }
            m_CurrentCtrl = Showing;
        }
        #endregion
        public void PrepareShowing(CContragentContactRow ContactRow)
        {
            // Delegates entirely to the inner control, which loads the row or sets up a
            // new-contact state depending on IsEditNew.
            CtrlEdit.PrepareShowing(ContactRow);
        }
    }
}
