using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using galriTra;
using lanvaria;
using galriTra.CallCenter.Operators;
using galriTra.Controls;

namespace galriTra.CallCenter.Workplace.Controls
{
    /// <summary>
    /// Страница со сменой статусов
    /// </summary>
    public class StatePage : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown, ICCWorkplaceControl
    {
        private System.ComponentModel.Container components = null;
        private string m_LangPref = "cli.modules.cc.workplace.";
        private CCOperatorStatus m_StateControl;
        private galriTra.Controls.EColorGroup m_ColorGroup;

        /// <summary>
        /// конс
        /// </summary>
        public StatePage(galriTra.Controls.EColorGroup cg)
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            this.SetLanguage();

            m_StateControl = new CCOperatorStatus();
            // The table's own name title and button bar are hidden, and it gets a fixed localized
            // title text instead.
            m_StateControl.ShowTitleName = false;
            m_StateControl.DefaultTitleText = lanvaria.Objects.Lang.Get(this.m_LangPref + "label.statetabletitle", "Таблица смены статусов");
            m_StateControl.HideButtonBar = true;
            m_StateControl.Dock = DockStyle.Fill;
            // Setting Parent adds the status table to this page's controls, so it fills the page
            // and is disposed together with it.
            m_StateControl.Parent = this;
            m_StateControl.Visible = true;
            

            m_ColorGroup = cg;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            // 
            // StatePage
            // 
            this.Name = "StatePage";
            this.Size = new System.Drawing.Size(640, 376);

        }
        #endregion

        private void SetLanguage()
        {            
        }

        #region Перенаправление нажатия клавиш
        /// <summary>
        /// Перенаправление нажатия клавиш с верхней формы
        /// </summary>
        public void KeyDownFromMainForm(System.Windows.Forms.KeyEventArgs e)
        {
            // Keys from the main form go straight to the status table; this page handles none
            // itself.
            m_StateControl.KeyDownFromMainForm(e);            
        }
        #endregion          

        /// <summary>
        /// Показать клиента
        /// </summary>
        public void ClientShow()
        {
            // Showing and hiding are passed on to the status table unchanged.
            m_StateControl.ClientShow();
        }

        /// <summary>
        /// Скрыть клиента
        /// </summary>
        public void ClientHide()
        {
            m_StateControl.ClientHide();
        }

        /// <summary>
        /// Установка оператора
        /// </summary>
        public lanvaria.Objects.CCallCenterOperator Operator
        {
            get
            {
                // No copy is kept here. The operator is held by the status table, so reading
                // returns whatever it currently has.
                return m_StateControl.Operator;
            }
            set
            {
                m_StateControl.Operator = value;
            }
        }
    }
}
