/*
 * A property form that edits a list column through a single CtrlEdit panel. The constructor first
 * sets up the inherited layout, then stores the colour group and parent list data. It then builds
 * CtrlEdit and colours the tab and the OK and Cancel buttons from ClientColors for that group.
 * IsEditNew, CanSetDefault and PrepareShowing forward to CtrlEdit, and tab changes keep it as the
 * visible panel inside MainPanel.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using lanvaria.Objects;

namespace galriTra.CallCenter.Lists.Forms
{
    /// <summary>
    /// Форма, на базе lanvariaTabPanel с закладками для настройки колонки списка.
    /// </summary>
    public class EditColumnForm : galriTra.Controls.PropertyForm
    {
        public CtrlEdit CtrlEdit
        {
            get { return m_ctrlEdit; }
        }

        private System.ComponentModel.Container components = null;
        private galriTra.Controls.EColorGroup m_ColorGroup;

        /// <summary>
        /// Панель указывающая на текущую видимую панель.
        /// </summary>
        private Control m_CurrentCtrl = null;

        /// <summary>
        /// Панель с общими настройками.
        /// </summary>
        private CtrlEdit m_ctrlEdit = null;

        private CCListDataExtended m_Parent = null;

        /// <summary>
        /// Заголовок формы
        /// </summary>
        public string Caption
        {
            // The form title is the caption of the inherited tab strip.
            get { return this.Tab.Caption; }
            set { this.Tab.Caption = value; }
        }

        /// <summary>
        /// Устанавливает режим редактирования "Новая запись", 
        /// что соответсветственно задействует/блокирует
        /// доступ к каким-либо элементам управления.
        /// </summary>
        public bool IsEditNew
        {
            // Forwarded to CtrlEdit, which exists once the constructor has run.
            get { return CtrlEdit.IsEditNew; }
            set { CtrlEdit.IsEditNew = value; }
        }

        public bool CanSetDefault
        {
            set { CtrlEdit.CanSetDefault = value; }
        }

        private lanvaria.Objects.ETaskListType m_eTaskListType;

        public ETaskListType Type
        {
            get { return m_eTaskListType; }
            set
            {
                m_eTaskListType = value;
                // Setting the type stores it and shows CtrlEdit; the value itself is not passed on
                // to the editor here.
                CtrlEdit.Show();
            }
        }

        public EditColumnForm(galriTra.Controls.EColorGroup eColorGroup, CCListDataExtended Parent)
        {
            InitializeComponent();

            SetLanguage();
            this.UpdateSizes();
            // Parent and colour group must be stored before InitCustom, because CtrlEdit is
            // constructed from both.
            m_Parent = Parent;

            m_ColorGroup = eColorGroup;
            InitCustom();
        }

        private void InitCustom()
        {
            //закладка основные настройки
            m_ctrlEdit = new CtrlEdit(m_ColorGroup, m_Parent);
            m_ctrlEdit.Dock = DockStyle.Fill;
            m_ctrlEdit.Visible = true;
            m_ctrlEdit.Parent = this.MainPanel;


            //иниц. цветов
            Tab.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];

            // Each colour array is indexed by the group's integer value, so the group given to the
            // constructor decides the tab and button colours.
            this.BtnOk.BorderColor = ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
            BtnOk.BackColor = ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
            BtnOk.BackColor2 = ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];
            BtnOk.BackColor3 = ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];

            this.BtnCancel.BorderColor = ClientColors.c_ButtonBorderColor[(int)m_ColorGroup];
            BtnCancel.BackColor = ClientColors.c_ButtonBackColor[(int)m_ColorGroup];
            BtnCancel.BackColor2 = ClientColors.c_ButtonBackTopColor[(int)m_ColorGroup];
            BtnCancel.BackColor3 = ClientColors.c_ButtonBackTopDownColor[(int)m_ColorGroup];
        }

        #region Cleanup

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

        #endregion

        #region Инициализация компонентов, созданных дизайнером

        private void InitializeComponent()
        {
            this.SuspendLayout();

            // Tab
            //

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
            // 
            // MainPanel
            // 
            this.MainPanel.Name = "MainPanel";
            this.MainPanel.Size = new System.Drawing.Size(508, 264);

            //
            // EditColumnForm
            //
            this.AcceptButton = this.BtnOk;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.BtnCancel;
            this.ClientSize = new System.Drawing.Size(506, 374);
            this.KeyPreview = false;
            this.Name = "EditColumnForm";
            this.ResumeLayout(false);
        }

        #endregion

        private void SetLanguage()
        {
        }

        string m_LangPref = "cli.modules.cc.lists.editcolform.";

        #region Переключение вкладок

        /// <summary>
        /// Places the panel for the active tab into MainPanel and makes it visible, then hides the
        /// panel shown before.
        /// </summary>
        protected override void Tab_TabChange(object sender, System.EventArgs e)
        {
            int tab = this.Tab.ActiveTabIndex;
            Control tabControl = null;

            // Only tab index 0 is mapped, to the general settings panel.
            switch (tab)
            {
                    // Основные настройки
                case 0:
                    tabControl = m_ctrlEdit;
                    break;
            }

            tabControl.Visible = true;
            tabControl.Parent = MainPanel;

            // The previous panel is hidden only when it differs from the new one, so reselecting
            // the same tab leaves it visible.
            if (this.m_CurrentCtrl != null && this.m_CurrentCtrl != tabControl)
            {
                m_CurrentCtrl.Hide();
            }

            m_CurrentCtrl = tabControl;
        }

        #endregion

        /// <summary>
        /// Подготавливает форму к отображению.
        /// </summary>
        public void PrepareShowing()
        {
            // Preparation before display is delegated entirely to CtrlEdit.
            CtrlEdit.PrepareShowing();
        }
    }
}
