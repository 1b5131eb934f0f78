/*
 * Wraps an InformationControl in a page with Save (F2) and Cancel (Esc) buttons along the bottom.
 * The constructor creates the control, docks it into MainPanel and gives it the page's colour
 * group. Operator, ClientShow and ClientHide pass straight through to that control. Button presses
 * are turned into the SaveClick and CancelClick events, which subscribers attach through public
 * accessors over private events.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using lanvaria.Objects;
using galriTra.Controls;
using galriTra.Controls.OptionListSpace;

namespace galriTra.CallCenter.Operators.Controls
{
    public class InformationPage : System.Windows.Forms.UserControl, IClientControl
    {
        private System.ComponentModel.Container components = null;
        private EColorGroup m_ColorGroup = EColorGroup.Green;
        private string m_LangPref = "cli.modules.cc.operators.";
        public lanvaria.Objects.CCallCenterOperator Operator
        {
            get { return (m_InfoCtrl != null) ? m_InfoCtrl.Operator : null; }
            set { if (m_InfoCtrl != null) m_InfoCtrl.Operator = value; }
        }

        /// <summary>
        /// Both events are raised with a null sender and null arguments, so handlers cannot rely on
        /// either.
        /// </summary>
        private event EventHandler SaveClickEvent;
        private event EventHandler CancelClickEvent;
        public event EventHandler SaveClick { add { SaveClickEvent += value; } remove { SaveClickEvent -= value; } }
        public event EventHandler CancelClick { add { CancelClickEvent += value; } remove { CancelClickEvent -= value; } }
        private galriTra.Controls.lanvariaButtonBar ButtonBar;
        private System.Windows.Forms.Panel MainPanel;

        public InformationPage()
        {
            InitializeComponent();
            SetLanguage();

            String str = "";
            str = Lang.Get("cli.buttons.save", "Сохранить");
            // The numbers 1 and 2 given to the buttons match the cases in
            // ButtonBar_OnButtonPressed: 1 is save and 2 is cancel.
            ButtonBar.RightButtons.Add(new ButtonProperty(str, "F2", Keys.F2, 1));
            str = Lang.Get("cli.buttons.cancel", "Отмена");
            ButtonBar.RightButtons.Add(new ButtonProperty(str, "Esc", Keys.Escape, 2));
            ButtonBar.OnButtonPressed += new ButtonPressed_handler(ButtonBar_OnButtonPressed);

            // The control and, below, the button bar get the colour group from m_ColorGroup's
            // initializer, which replaces the Black set in InitializeComponent.
            m_InfoCtrl = new InformationControl(m_ColorGroup);
            m_InfoCtrl.Dock = DockStyle.Fill;
            m_InfoCtrl.Parent = this.MainPanel;
            m_InfoCtrl.Visible = true;

            ButtonBar.ColorGroup = m_ColorGroup;
        }

        protected override void Dispose( bool disposing )
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
		private void InitializeComponent()
		{
            this.ButtonBar = new galriTra.Controls.lanvariaButtonBar();
            this.MainPanel = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // ButtonBar
            // 
            this.ButtonBar.BackColor = System.Drawing.Color.White;
            this.ButtonBar.ButtonHeight = 24;
            this.ButtonBar.ColorGroup = galriTra.Controls.EColorGroup.Black;
            this.ButtonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ButtonBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.ButtonBar.Location = new System.Drawing.Point(0, 269);
            this.ButtonBar.MaxWidth = 110;
            this.ButtonBar.Name = "ButtonBar";
            this.ButtonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.ButtonBar.Size = new System.Drawing.Size(568, 59);
            this.ButtonBar.TabIndex = 0;
            // 
            // MainPanel
            // 
            this.MainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MainPanel.Location = new System.Drawing.Point(0, 0);
            this.MainPanel.Name = "MainPanel";
            this.MainPanel.Size = new System.Drawing.Size(568, 269);
            this.MainPanel.TabIndex = 1;
            // 
            // InformationPage
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.MainPanel);
            this.Controls.Add(this.ButtonBar);
            this.Name = "InformationPage";
            this.Size = new System.Drawing.Size(568, 328);
            this.ResumeLayout(false);

		}
        #endregion

        private void SetLanguage()
        {
        }

        #region [ButtonBar]
        /// <summary>
        /// The tag is unboxed as int, and any value other than 1 or 2 is ignored.
        /// </summary>
        private void ButtonBar_OnButtonPressed(object Tag)
        {
            switch ((int)Tag)
            {
                case 1:
                    if (SaveClickEvent != null)
                        SaveClickEvent(null, null);
                    break;
                case 2:
                    if (CancelClickEvent != null)
                        CancelClickEvent(null, null);
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Created in the constructor; the null checks below leave Operator and the Client methods
        /// doing nothing if it is unset.
        /// </summary>
        InformationControl m_InfoCtrl;
        public void ClientShow()
        {
            if (m_InfoCtrl != null)
                m_InfoCtrl.ClientShow();
        }
        public void ClientHide()
        {
            if (m_InfoCtrl != null)
                m_InfoCtrl.ClientHide();
        }
    }

}
