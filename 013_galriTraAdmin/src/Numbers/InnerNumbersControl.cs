/*
 * Hosts a tab header and a container panel in which either a list of inner numbers or an editor
 * for one number is shown. Load calls HeaderSelect(false), which rebuilds the header for list
 * mode. The tab-change handler reads m_IsShowInfo to decide which child to place in the panel.
 * Double-clicking a list entry stores the chosen plan and switches to edit mode. Cancel, or a save
 * that passes the list's check, switches back to list mode. Key presses from the main form go to
 * whichever child is active.
 */
namespace galriTra.Admin.Numbers
{
	#region using

	using System;
	using System.Windows.Forms;
	using lanvaria.Objects;

	#endregion

	public class InnerNumbersControl
		: UserControl, IClientKeyDown, IClientControl
	{
		#region Constants

		/// <summary>
		/// Prefix for every localisation key here; the second argument of each Lang.Get call is the
		/// fallback text.
		/// </summary>
		private static string m_LangPref = "cli.modules.admin.numbers.";

		#endregion

		#region Fields

		private galriTra.Controls.EColorGroup m_ColorGroup = galriTra.Controls.EColorGroup.Green;
		private System.ComponentModel.Container components = null;
		private galriTra.Controls.lanvariaTabPanel atpHeader;
		/// <summary>
		/// True while the editor is shown; HeaderSelect sets it and atpHeader_TabChange reads it to
		/// pick the child.
		/// </summary>
		private bool m_IsShowInfo = false;
		private Panel pnlContainer;

        /// <summary>
        /// Plan picked by a list double-click, passed to the editor when it is next shown.
        /// </summary>
        private lanvaria.Objects.CNumberPlan m_NumberPlan = null;


        /// <summary>
        /// Child currently shown in pnlContainer and the target of forwarded key presses.
        /// </summary>
        System.Windows.Forms.UserControl m_ActiveControl;
        private galriTra.Admin.Numbers.Sub.InnerNumberEditor numberEditor;
		private galriTra.Admin.Numbers.Sub.InnerNumbersList numberList;

        
		#endregion

		#region Construction

		public InnerNumbersControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			this.SetLanguage();

			// The colour group enum is cast to an int index into the main colour table.
			this.atpHeader.BackColor = galriTra.ClientColors.c_MainColor[(int)this.m_ColorGroup];
		}
		#endregion

		#region Methods

		public void KeyDownFromMainForm(System.Windows.Forms.KeyEventArgs e)
		{
			// If the active child does not implement IClientKeyDown, the key is ignored.
			IClientKeyDown keyDown = this.m_ActiveControl as IClientKeyDown;
			if (keyDown != null)
				keyDown.KeyDownFromMainForm(e);
			keyDown = null;
		}

		/// <summary>
		/// Очищает все используемые ресурсы.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Component Designer generated code
		/// <summary>
		/// Обязательный метод для поддержки конструктора - не изменяйте
		/// содержимое данного метода при помощи редактора кода.
		/// </summary>
		private void InitializeComponent()
		{
			 this.atpHeader = new galriTra.Controls.lanvariaTabPanel();
			 this.pnlContainer = new System.Windows.Forms.Panel();
			 this.SuspendLayout();
			 // 
			 // atpHeader
			 // 
			 this.atpHeader.ActiveTabIndex = -1;
			 this.atpHeader.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(120)), ((System.Byte)(133)), ((System.Byte)(144)));
			 this.atpHeader.Caption = "#Внутренние номера";
			 this.atpHeader.Dock = System.Windows.Forms.DockStyle.Top;
			 this.atpHeader.Location = new System.Drawing.Point((System.Int32)0, (System.Int32)0);
			 this.atpHeader.Name = "atpHeader";
			 this.atpHeader.Size = new System.Drawing.Size((System.Int32)640, (System.Int32)84);
			 this.atpHeader.TabIndex = 0;
			 this.atpHeader.TabChange += new System.EventHandler(this.atpHeader_TabChange);
			 // 
			 // pnlContainer
			 // 
			 this.pnlContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			 this.pnlContainer.Location = new System.Drawing.Point((System.Int32)0, (System.Int32)84);
			 this.pnlContainer.Name = "pnlContainer";
			 this.pnlContainer.Size = new System.Drawing.Size((System.Int32)640, (System.Int32)396);
			 this.pnlContainer.TabIndex = 1;
			 // 
			 // InnerNumbersControl
			 // 
			 this.BackColor = System.Drawing.Color.White;
			 this.Controls.Add(this.pnlContainer);
			 this.Controls.Add(this.atpHeader);
			 this.Name = "InnerNumbersControl";
			 this.Size = new System.Drawing.Size((System.Int32)640, (System.Int32)480);
			 this.Load += new System.EventHandler(this.InnerNumbersControl_Load);
			 this.ResumeLayout(false);
		}
		#endregion


		private void SetLanguage()
		{
			atpHeader.Caption = lanvaria.Objects.Lang.Get(m_LangPref + "tab.headernumbers", "Внутренние номера");
		}
		private void HeaderSelect(bool b)
		{
			m_IsShowInfo = b;
			atpHeader.ClearTabs();
			if (b)
			{
				atpHeader.Caption = Lang.Get(m_LangPref + "tab.headernumberedit"
					, "Редактирование номера");

				string sNumber = Lang.Get(m_LangPref + "tab.number", "Номер");
				atpHeader.AddTab(sNumber);
			}
			else
			{
				atpHeader.Caption = Lang.Get(m_LangPref + "tab.headernumbers"
					, "Внутренние номера");

				string sNumbers = Lang.Get(m_LangPref + "tab.numbers", "Номера");
				atpHeader.AddTab(sNumbers);
			}
			// In the designer, no tab is made active.
			if (this.DesignMode )
				return;

			atpHeader.ActiveTabIndex = 0;
		}

		private void atpHeader_TabChange(object sender, EventArgs e)
		{
			// Keeps the previous child so it can be hidden once the new one is shown.
			UserControl preview = m_ActiveControl;
			if (m_IsShowInfo)
			{
				// The editor is created once and reused, so its events are subscribed only at
				// creation and never twice.
				if (numberEditor == null)
				{
					numberEditor = new galriTra.Admin.Numbers.Sub.InnerNumberEditor();
					numberEditor.ControlType = EInnerNumbersControlsType.AllNumbers;
					numberEditor.CancelClick += new EventHandler(numberEditor_CancelClick);
					numberEditor.SaveClick += new EventHandler(numberEditor_SaveClick);
				}
				numberEditor.Dock = DockStyle.Fill;
				numberEditor.Parent = pnlContainer;
				m_ActiveControl = numberEditor;

				// Needs numberList to exist; this holds because Load opens the list first and edit
				// mode starts only from a list double-click.
				numberEditor.Departments = numberList.GetDepartments();
				numberEditor.NumberPlan = m_NumberPlan;
			}
			else
			{
				if (numberList == null)
				{
					numberList = new galriTra.Admin.Numbers.Sub.InnerNumbersList();
					numberList.ControlType = EInnerNumbersControlsType.AllNumbers;
					numberList.InnerNumbersListDblClick += new galriTra.Admin.Numbers.Sub.InnerNumbersListEventHandler(numberList_InnerNumbersListDblClick);
				}
				numberList.Dock = DockStyle.Fill;
				numberList.Parent = pnlContainer;
				m_ActiveControl = numberList;
			}
			// Nothing is shown or hidden when the same child stays active; otherwise the new child
			// is shown before the old one is hidden.
			if (m_ActiveControl != preview)
			{
				if (m_ActiveControl != null)
					m_ActiveControl.Show();
				if (m_ActiveControl is IClientControl)
					(m_ActiveControl as IClientControl).ClientShow();
				if (preview is IClientControl)
					(preview as IClientControl).ClientHide();
				if (preview != null)
					preview.Hide();
			}
		}

        private void numberList_InnerNumbersListDblClick(lanvaria.Objects.CNumberPlan numberPlan)
        {
            this.m_NumberPlan = numberPlan;

            this.HeaderSelect(true);
        }

		private void InnerNumbersControl_Load(object sender, EventArgs e)
		{
			this.HeaderSelect(false);
		}
        
		private void numberEditor_CancelClick(object sender, EventArgs e)
		{
			this.HeaderSelect(false);
		}

		private void numberEditor_SaveClick(object sender, EventArgs e)
		{
			// If the list rejects the plan, the editor stays open and nothing is saved.
			if (this.numberList.CheckNumberPlan(numberEditor.NumberPlan))
			{
				// These early returns also leave the editor open.
				if (ClientStatic.CP is null)
					return;
				
				if (numberEditor.NumberPlan is null)
					return;

				if (numberEditor.NumberPlan.CanEditNumber())
				{
					lanvaria.Objects.CNumberPlan n = numberEditor.NumberPlan;

					ClientStatic.CP.Admin_Numbers_Save(n);
					// After saving, the list is pointed at the saved number's prefix.
					this.numberList.LocatedNumber = n.Prefix;
				}
				else
				{
					string sAccessDins = "Изменение номера запрещено";
					sAccessDins = Lang.Get(m_LangPref + "notify.modifyrestricted", sAccessDins);
					ClientStatic.Notify.ShowWarning(sAccessDins);
				}

				// Both after a save and after the warning, the view goes back to the list.
				this.HeaderSelect(false);
			}
		}
		#region IClientControl Members

		public void ClientShow()
		{
			
		}

		public void ClientHide()
		{
			
		}

		#endregion
    }
}
