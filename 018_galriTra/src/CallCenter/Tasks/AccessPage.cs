/*
 * Wraps a PolicyPage with a button bar holding Save (F2) and Cancel (Esc). Button presses only
 * raise SaveClick or CancelClick; the owner does the saving by calling SaveSettings. The show,
 * hide, setup, prepare and header calls pass straight to the policy page. Save's enabled state is
 * set by EditMode and then narrowed by Task, so EditMode must be assigned before Task.
 */
using System;
using System.Windows.Forms;
using lanvaria.Objects;
using lanvaria.Service;
using lanvaria.Service.TaskManagerSpace;
using galriTra.Controls;

namespace galriTra.CallCenter.Tasks
{
    public class AccessPage : System.Windows.Forms.UserControl, IClientControl, IClientKeyDown
    {
		public event EventHandler SaveClick;
		public event EventHandler CancelClick;

		private System.ComponentModel.Container components = null;
		private lanvariaButtonBar buttonBar;
		private EColorGroup m_ColorGroup=EColorGroup.cgCommon;
		private string m_LangPref="cli.modules.cc.tasks.";
		private PolicyPage policyControl;

        public AccessPage(EColorGroup colorgroup)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			string key="";
			key=Lang.Get("cli.buttons.save","Сохранить");
			// These ButtonTag values are what buttonBar_OnButtonPressed switches on and what
			// ChangeButtonEnable uses to find the Save button.
			this.buttonBar.RightButtons.Add(new ButtonProperty(key,"F2",Keys.F2,(int)ButtonTag.Save));

			key=Lang.Get("cli.buttons.cancel","Отмена");
			this.buttonBar.RightButtons.Add(new ButtonProperty(key,"Esc",Keys.Escape,(int)ButtonTag.Cancel));

			m_ColorGroup=colorgroup;
			buttonBar.ColorGroup=m_ColorGroup;
			policyControl.ColorGroup=m_ColorGroup;
		}

		/// <summary>
		/// Clean up any resources being used.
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

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.buttonBar = new galriTra.Controls.lanvariaButtonBar();
			this.policyControl = new galriTra.Controls.PolicyPage();
			this.SuspendLayout();
			// 
			// buttonBar
			// 
			this.buttonBar.BackColor = System.Drawing.Color.White;
			this.buttonBar.ButtonHeight = 24;
			this.buttonBar.ColorGroup = galriTra.Controls.EColorGroup.cgCommon;
			this.buttonBar.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.buttonBar.Location = new System.Drawing.Point(0, 421);
			this.buttonBar.MaxWidth = 110;
			this.buttonBar.Name = "buttonBar";
			this.buttonBar.ShortCutFont = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.buttonBar.Size = new System.Drawing.Size(640, 59);
			this.buttonBar.TabIndex = 2;
			this.buttonBar.OnButtonPressed += new galriTra.Controls.ButtonPressed_handler(this.buttonBar_OnButtonPressed);
			// 
			// policyControl
			// 
			this.policyControl.ColorGroup = galriTra.Controls.EColorGroup.Gray;
			this.policyControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.policyControl.Location = new System.Drawing.Point(0, 0);
			this.policyControl.Name = "policyControl";
			this.policyControl.Size = new System.Drawing.Size(640, 421);
			this.policyControl.TabIndex = 3;
			// 
			// AccessPage
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.policyControl);
			this.Controls.Add(this.buttonBar);
			this.Name = "AccessPage";
			this.Size = new System.Drawing.Size(640, 480);
			this.ResumeLayout(false);

		}
		#endregion


		private void SetLanguage()
		{
		}

		#region Buttons and Handlers

		private void buttonBar_OnButtonPressed(object Tag)
		{
			switch ((int)Tag)
			{
				case (int)ButtonTag.Save:
					// Both events are raised with a null sender and null args, so handlers must
					// not rely on either.
					if (SaveClick!=null) SaveClick(null,null);
					break;
				case (int)ButtonTag.Cancel:
					if (CancelClick!=null) CancelClick(null,null);
					break;
			}
		}
		#endregion

		public void ClientShow()
		{
			policyControl.ClientShow();
		}

		public void ClientHide()
		{
			policyControl.ClientHide();
		}

		/// <summary>
		/// Forwards key presses from the main form so the button bar can act on its F2 and Esc
		/// shortcuts.
		/// </summary>
		public void KeyDownFromMainForm(System.Windows.Forms.KeyEventArgs e)
		{
			buttonBar.KeyDownFromMainForm(e);
		}

		public bool SaveSettings()
		{
			return policyControl.SaveSettings();
		}

		public void SetHeader(string text)
		{
			policyControl.SetHeader(text);
		}


		public void SetUpdate()
		{
			policyControl.SetUpdate();
		}

		private bool m_EditMode;
		public bool EditMode
		{
			// Enables Save exactly when value is true, ignoring the task's privileges. Setting
			// Task afterwards applies those privileges.
			set
			{
				this.m_EditMode=value;
				policyControl.EditMode=value;
				bool buttonsVisible=value;
				this.buttonBar.ChangeButtonEnable((int)ButtonTag.Save,buttonsVisible && value);

			}
		}

		private lanvaria.Service.TaskManagerSpace.CommonTask m_Task;

		public lanvaria.Service.TaskManagerSpace.CommonTask Task
		{
			get
			{ 
				return m_Task;
			}
			// Save stays enabled only in edit mode with a task that is newly created or grants the
			// task-edit privilege. A null task disables it.
			set 
			{ 
				this.m_Task = value;
				bool enableEdit=m_EditMode;
				enableEdit &= (m_Task!=null && (m_Task.IsJustCreated || m_Task.UserPrivileges.Contains(PolicyConstants.PrivilegeId_TaskEdit)));
				this.buttonBar.ChangeButtonEnable((int)ButtonTag.Save,enableEdit);
			}
		}

		public void SetupObject(Guid objectid, int objecttype,bool isjustcreated)
		{
			policyControl.SetupObject(objectid, objecttype,isjustcreated);
		}

		public void Prepare()
		{
			policyControl.Prepare();
		}
    }
}
