/*
 * Implements the inner-numbers admin screen: a header tab panel over a container panel that shows
 * either a list of numbers or an editor for one number. On load, HeaderSelect(false) sets the
 * header to list mode, and the TabChange handler, which reads m_IsShowInfo, creates the list or
 * editor on first use, docks it in the container, shows it and hides the previous child.
 * Double-clicking a number stores its plan and switches to editor mode. Cancel or save switches
 * back. Key presses from the main form are passed to whichever child is active.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using lanvaria;
using lanvaria.Objects;
using galriTra;
using galriTra.Controls;
using galriTra.Admin.Numbers.Sub;

namespace galriTra.Admin.Numbers
{
	public class InnerNumbersControl : System.Windows.Forms.UserControl, IClientKeyDown,IClientControl
	{
		private galriTra.Controls.lanvariaTabPanel	atpHeader;
		private System.Windows.Forms.Panel pnlContainer;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

        /// <summary>
        /// True while the editor is shown; HeaderSelect writes it and atpHeader_TabChange reads it
        /// to pick which child to display.
        /// </summary>
        private bool m_IsShowInfo = false;

        /// <summary>
        /// Plan chosen by a list double-click; the next editor-mode tab change hands it to the
        /// editor.
        /// </summary>
        private CNumberPlan m_NumberPlan = null;
        /// <summary>
        /// Child currently shown in pnlContainer, null until the first tab change; compared with
        /// the previous child to decide whether show/hide calls are needed.
        /// </summary>
        private UserControl m_ActiveControl = null;
        /// <summary>
        /// Editor and list are created once and reused, so their event handlers are attached only
        /// once.
        /// </summary>
        private InnerNumberEditor  numberEditor = null;
        private InnerNumbersList   numberList = null;

        private static string m_LangPref = "cli.modules.admin.numbers.";
        private EColorGroup m_ColorGroup = EColorGroup.Admin;

		public InnerNumbersControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
            // Runs after InitializeComponent so the localized caption replaces the designer's
            // literal caption.
            SetLanguage();
            // The header colour is looked up in ClientColors.c_MainColor by the numeric value of
            // m_ColorGroup (Admin).
            this.atpHeader.BackColor = ClientColors.c_MainColor[(int)m_ColorGroup];
		}

        

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
            this.atpHeader = new galriTra.Controls.lanvariaTabPanel();
            this.pnlContainer = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // atpHeader
            // 
            this.atpHeader.ActiveTabIndex = -1;
            this.atpHeader.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(133)))), ((int)(((byte)(144)))));
            this.atpHeader.Caption = "#Внутренние номера";
            this.atpHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.atpHeader.Location = new System.Drawing.Point(0, 0);
            this.atpHeader.Name = "atpHeader";
            this.atpHeader.Size = new System.Drawing.Size(640, 84);
            this.atpHeader.TabIndex = 0;
            this.atpHeader.TabChange += new System.EventHandler(this.atpHeader_TabChange);
            // 
            // pnlContainer
            // 
            this.pnlContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlContainer.Location = new System.Drawing.Point(0, 84);
            this.pnlContainer.Name = "pnlContainer";
            this.pnlContainer.Size = new System.Drawing.Size(640, 396);
            this.pnlContainer.TabIndex = 1;
            // 
            // InnerNumbersControl
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pnlContainer);
            this.Controls.Add(this.atpHeader);
            this.Name = "InnerNumbersControl";
            this.Size = new System.Drawing.Size(640, 480);
            this.Load += new System.EventHandler(this.InnerNumbersControl_Load);
            this.ResumeLayout(false);

        }
		#endregion

        private void SetLanguage()
        {
            this.atpHeader.Caption = Lang.Get(m_LangPref + "tab.headernumbers", "Внутренние номера");
        }

        /// <summary>
        /// Rebuilds the header for list mode (false) or editor mode (true): stores the mode, clears
        /// the tabs, sets the caption and adds a single tab.
        /// </summary>
        private void HeaderSelect( bool b )
        {
            m_IsShowInfo = b;
            this.atpHeader.ClearTabs();
            if(b)
            {
                this.atpHeader.Caption = Lang.Get(m_LangPref + "tab.headernumberedit", "Редактирование номера");
                String s = Lang.Get(m_LangPref + "tab.number", "Номер");
                this.atpHeader.AddTab(s);
            }
            else
            {
                this.atpHeader.Caption = Lang.Get(m_LangPref + "tab.headernumbers", "Внутренние номера");
                String s = Lang.Get(m_LangPref + "tab.numbers", "Номера");
                this.atpHeader.AddTab(s);
            }
            // In the designer the tab is not selected, so no list or editor is created there.
            if(this.DesignMode) return;
            atpHeader.ActiveTabIndex = 0;
        }

        private void atpHeader_TabChange(object sender, System.EventArgs e)
        {
            UserControl prevCont = this.m_ActiveControl;
            if (m_IsShowInfo)
            {
                // -------------    Активен редактор
                if( this.numberEditor == null )
                {
                    //  Если редактор еще не создавался
                    this.numberEditor = new InnerNumberEditor();
                    this.numberEditor.ControlType = EInnerNumbersControlsType.AllNumbers;
                    // События редактора
                    this.numberEditor.CancelClick += new EventHandler(numberEditor_CancelClick);
                    this.numberEditor.SaveClick += new EventHandler(numberEditor_SaveClick);
                }
                // Свойства редактора
                this.numberEditor.Dock = DockStyle.Fill;
                this.numberEditor.Parent = this.pnlContainer;
                m_ActiveControl = this.numberEditor;
                // Relies on numberList already existing; editor mode is only reached through the
                // list's double-click, after loading has shown the list.
                numberEditor.Departments = numberList.GetDepartments();
                numberEditor.NumberPlan = m_NumberPlan;

            }
            else
            {
                // -------------    Активен список
                if( this.numberList == null )
                {
                    this.numberList = new InnerNumbersList();
                    this.numberList.ControlType = EInnerNumbersControlsType.AllNumbers;
                    this.numberList.InnerNumbersListDblClick += new InnerNumbersListEventHandler(numberList_InnerNumbersListDblClick);
                }
                this.numberList.Dock = DockStyle.Fill;
                this.numberList.Parent = this.pnlContainer;
                m_ActiveControl = this.numberList;
            }
            // Runs only when the child changed, so reselecting the same child does not call
            // ClientShow again. The new child is shown before the old one is hidden.
            if (m_ActiveControl != prevCont)
            {
                if (m_ActiveControl != null)
                {
                    this.m_ActiveControl.Show();
                }
                if (m_ActiveControl is IClientControl)
                {
                    (this.m_ActiveControl as IClientControl).ClientShow();
                }
                if (prevCont is IClientControl)
                {
                    (prevCont as IClientControl).ClientHide();
                }
                if (prevCont != null)
                {
                    prevCont.Hide();
                }
            }
        }

        /// <summary>
        /// A double-click in the list opens the editor for the clicked plan.
        /// </summary>
        private void numberList_InnerNumbersListDblClick(CNumberPlan numberPlan)
        {
            m_NumberPlan = numberPlan;
            this.HeaderSelect(true);
        }

        private void InnerNumbersControl_Load(object sender, System.EventArgs e)
        {
            this.HeaderSelect(false);
        }

        private void numberEditor_CancelClick(object sender, System.EventArgs e)
        {
            HeaderSelect(false);
        }

        private void numberEditor_SaveClick(object sender, System.EventArgs e)
        {
            // If the list rejects the edited plan, nothing happens and the editor stays open.
            if (numberList.CheckNumberPlan(numberEditor.NumberPlan))
            {
                // With no client connection or no plan, returns without leaving the editor.
                if (ClientStatic.CP == null || numberEditor.NumberPlan == null)
                {
                    return;
                }
                if (numberEditor.NumberPlan.CanEditNumber() == true)
                {
                    CNumberPlan numberPlan = numberEditor.NumberPlan;
                    ClientStatic.CP.Admin_Numbers_Save(numberPlan);
                    // Passes the saved prefix to the list as LocatedNumber.
                    numberList.LocatedNumber = numberPlan.Prefix;
                }
                else
                {
                    String notAllowUpd = "Изменение номера запрещено";
                    notAllowUpd = Lang.Get(m_LangPref + "notify.modifyrestricted", notAllowUpd);
                    ClientStatic.Notify.ShowWarning(notAllowUpd);
                }
                // After a save or a refused edit, goes back to the list.
                HeaderSelect(false);
            }
        }

        #region IClientKeyDown Members

        /// <summary>
        /// Forwards the key event to the active child when it implements IClientKeyDown; otherwise
        /// the key is ignored.
        /// </summary>
        public void KeyDownFromMainForm(KeyEventArgs e)
        {
            IClientKeyDown clientControl = this.m_ActiveControl as IClientKeyDown;
            if (clientControl != null)
            {
                clientControl.KeyDownFromMainForm(e);
            }
            clientControl = null;
        }

        #endregion

        #region IClientControl Members

        /// <summary>
        /// Both IClientControl methods are empty; this control does nothing itself when shown or
        /// hidden.
        /// </summary>
        public void ClientShow()
        {
        }

        public void ClientHide()
        {
        }

        #endregion
    }


    /// <summary>
    /// Passed to the list and editor as ControlType; this screen always uses AllNumbers.
    /// </summary>
    public enum EInnerNumbersControlsType
    {
        AllNumbers = 0,
        UserOnly = 1
    }
}
